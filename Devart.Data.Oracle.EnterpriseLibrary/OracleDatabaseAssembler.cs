/*
 * Turns a configured connection entry into an Enterprise Library Database backed by Devart's
 * OracleDatabase, through the IDatabaseAssembler contract.
 */
using System.Configuration;
using System.Data.Common;
using Devart.Data.Oracle;
using Devart.Data;
using Microsoft.Practices.EnterpriseLibrary.Common;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Configuration;

namespace Devart.Data.Oracle.EnterpriseLibrary
{
  public class OracleDatabaseAssembler : IDatabaseAssembler
  {
    /// <summary>
    /// Reads only the connection string; name and configurationSource do not affect the result.
    /// </summary>
    public Database Assemble(string name, ConnectionStringSettings connectionStringSettings, IConfigurationSource configurationSource)
    {
      // A null connectionStringSettings throws NullReferenceException here.
      return new OracleDatabase(connectionStringSettings.ConnectionString);
    }
  }
}
