using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Configuration;

namespace Devart.Data.Oracle.EnterpriseLibrary
{
  /// <summary>
  /// The data block's database for Oracle: its connections come from the provider's factory. The
  /// attribute is how the block finds the assembler that builds it.
  /// </summary>
  [DatabaseAssembler(typeof(OracleDatabaseAssembler))]
  public class OracleDatabase : Database
  {
    public OracleDatabase(string connectionString)
      : base(connectionString, OracleProviderFactory.Instance)
    {
    }
  }
}
