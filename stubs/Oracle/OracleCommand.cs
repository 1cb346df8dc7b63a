// Stand-in for the Oracle provider's command, on Microsoft.Data.Sqlite. SQLite has no stored
// procedures, so a StoredProcedure command takes its arguments from the USER_ARGUMENTS table and
// runs the SELECT that USER_SOURCE holds for the procedure.
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Devart.Data.Oracle
{
    public class OracleCommand : SqliteCommand
    {
        // Quoted literals are matched first so that a colon inside them is not taken for a bind.
        private static readonly Regex Binds = new Regex(@"'(?:[^']|'')*'|""[^""]*""|:(?<name>\w+)");
        private CommandType commandType = CommandType.Text;

        public override CommandType CommandType
        {
            get
            {
                return this.commandType;
            }
            set
            {
                this.commandType = value;
            }
        }

        /// <summary>Setting it to true adds one parameter for each distinct :name of the command text.</summary>
        public bool ParameterCheck
        {
            set
            {
                if (!value)
                {
                    return;
                }
                List<string> names = new List<string>();
                foreach (Match match in Binds.Matches(this.CommandText))
                {
                    string name = match.Groups["name"].Value;
                    if (match.Groups["name"].Success && !names.Contains(name))
                    {
                        names.Add(name);
                        OracleParameter parameter = new OracleParameter();
                        parameter.ParameterName = name;
                        this.Parameters.Add(parameter);
                    }
                }
            }
        }

        public override SqliteParameter CreateParameter()
        {
            return new OracleParameter();
        }

        public override SqliteDataReader ExecuteReader(CommandBehavior behavior)
        {
            // The statement runs as a command of its own, so that this command's text and parameters
            // can change while the reader is open, as the server allows.
            SqliteCommand select = new SqliteCommand(this.CommandText, this.Connection);
            if (this.commandType != CommandType.StoredProcedure)
            {
                foreach (SqliteParameter parameter in this.Parameters)
                {
                    select.Parameters.Add(parameter);
                }
                return select.ExecuteReader(behavior);
            }

            OracleCommand arguments = new OracleCommand();
            arguments.Connection = this.Connection;
            arguments.CommandText = this.CommandText;
            OracleCommandBuilder.DeriveParameters(arguments);

            select.CommandText = "select TEXT from USER_SOURCE where NAME = @name";
            select.Parameters.AddWithValue("@name", this.CommandText);
            select.CommandText = (string)select.ExecuteScalar();
            select.Parameters.Clear();
            foreach (OracleParameter argument in arguments.Parameters)
            {
                // As on the server, every argument must be bound by name.
                if (!this.Parameters.Contains(argument.ParameterName))
                {
                    throw new SqliteException("wrong number or types of arguments in call to " + this.CommandText, 6550);
                }
                if (argument.Direction != ParameterDirection.Output)
                {
                    select.Parameters.AddWithValue(argument.ParameterName, this.Parameters[argument.ParameterName].Value);
                }
            }
            return select.ExecuteReader(behavior);
        }
    }
}
