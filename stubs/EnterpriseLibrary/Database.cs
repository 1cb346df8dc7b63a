// Stand-in for the Enterprise Library data block's Database, which is not served: it makes its
// connections with the given provider factory and runs commands on them.
using System.Data;
using System.Data.Common;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
  public abstract class Database
  {
    private readonly string connectionString;
    private readonly DbProviderFactory dbProviderFactory;

    protected Database(string connectionString, DbProviderFactory dbProviderFactory)
    {
      this.connectionString = connectionString;
      this.dbProviderFactory = dbProviderFactory;
    }

    public virtual DbConnection CreateConnection()
    {
      DbConnection connection = this.dbProviderFactory.CreateConnection();
      connection.ConnectionString = this.connectionString;
      return connection;
    }

    /// <summary>Runs the command on a new open connection, which closes with the reader.</summary>
    public virtual IDataReader ExecuteReader(CommandType commandType, string commandText)
    {
      DbConnection connection = this.CreateConnection();
      connection.Open();
      DbCommand command = connection.CreateCommand();
      command.CommandType = commandType;
      command.CommandText = commandText;
      return command.ExecuteReader(CommandBehavior.CloseConnection);
    }
  }
}
