// Stand-in for the Oracle provider's command builder: a procedure's arguments are read from the
// USER_ARGUMENTS table of the SQLite file, named after the server's dictionary view.
using System.Data;
using Microsoft.Data.Sqlite;

namespace Devart.Data.Oracle
{
    public static class OracleCommandBuilder
    {
        public static void DeriveParameters(OracleCommand command)
        {
            command.Parameters.Clear();
            using (SqliteCommand arguments = new SqliteCommand("select ARGUMENT_NAME, DATA_TYPE, IN_OUT from USER_ARGUMENTS where OBJECT_NAME = @name order by POSITION", command.Connection))
            {
                arguments.Parameters.AddWithValue("@name", command.CommandText);
                using (SqliteDataReader reader = arguments.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        OracleParameter parameter = new OracleParameter();
                        parameter.ParameterName = reader.GetString(0);
                        // Every type but REF CURSOR becomes VarChar here, whereas the provider
                        // gives each Oracle argument type its own OracleDbType.
                        parameter.OracleDbType = reader.GetString(1) == "REF CURSOR" ? OracleDbType.Cursor : OracleDbType.VarChar;
                        string direction = reader.GetString(2);
                        parameter.Direction = direction == "OUT" ? ParameterDirection.Output : direction == "IN/OUT" ? ParameterDirection.InputOutput : ParameterDirection.Input;
                        command.Parameters.Add(parameter);
                    }
                }
            }
        }
    }
}
