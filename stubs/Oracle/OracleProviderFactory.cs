// Stand-in for the Oracle provider's factory: it creates the SQLite-backed OracleConnection.
using System.Data.Common;

namespace Devart.Data.Oracle
{
    public sealed class OracleProviderFactory : DbProviderFactory
    {
        public static readonly OracleProviderFactory Instance = new OracleProviderFactory();

        public override DbConnection CreateConnection()
        {
            return new OracleConnection();
        }
    }
}
