// Stand-in for the Oracle provider's parameter, on Microsoft.Data.Sqlite, whose own parameter holds
// no direction but Input.
using System.Data;
using Microsoft.Data.Sqlite;

namespace Devart.Data.Oracle
{
    public enum OracleDbType
    {
        VarChar,
        Cursor,
    }

    public class OracleParameter : SqliteParameter
    {
        private ParameterDirection direction = ParameterDirection.Input;

        public OracleDbType OracleDbType { get; set; }

        public override ParameterDirection Direction
        {
            get
            {
                return this.direction;
            }
            set
            {
                this.direction = value;
            }
        }
    }
}
