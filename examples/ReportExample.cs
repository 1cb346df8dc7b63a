/*
 * Drives the Oracle report data extension as the report server would: arguments 1 to 3 are the
 * connection string, user and password, argument 4 picks the command type, 5 is the command text,
 * and each later name=values argument becomes one parameter, with the rows printed by
 * Program.Print.
 */
using System;
using Devart.Data.Oracle.ReportingServices;
using Microsoft.ReportingServices.DataProcessing;

namespace Examples
{
    /// <summary>
    /// The report server's part: it opens the data extension's connection with the data source's
    /// credentials, lets the query designer list the command's parameters, then binds the report's
    /// parameters (several values make a multi-value parameter) and runs the command.
    /// </summary>
    public static class ReportExample
    {
        public static int Run(string[] args)
        {
            using (IDbConnectionExtension connection = new OracleConnectionWrapper())
            {
                connection.ConnectionString = args[1];
                connection.UserName = args[2];
                connection.Password = args[3];
                connection.Open();
                Console.WriteLine("LocalizedName: " + connection.LocalizedName);

                IDbCommand command = connection.CreateCommand();
                // Anything but "proc", a misspelling included, runs as Text.
                command.CommandType = args[4] == "proc" ? CommandType.StoredProcedure : CommandType.Text;
                command.CommandText = args[5];
                // The cast throws InvalidCastException if the extension's command does not
                // implement IDbCommandAnalysis.
                foreach (IDataParameter found in ((IDbCommandAnalysis)command).GetParameters())
                {
                    Console.WriteLine("parameter: " + found.ParameterName);
                }

                for (int i = 6; i < args.Length; i++)
                {
                    IDataMultiValueParameter parameter = (IDataMultiValueParameter)command.CreateParameter();
                    // The name ends at the first '=', so "ids=1,2" gives name "ids" with values
                    // "1" and "2", and "a=b=c" gives name "a" with value "b=c"; an argument with
                    // no '=' throws ArgumentOutOfRangeException, as IndexOf returns -1.
                    parameter.ParameterName = args[i].Substring(0, args[i].IndexOf('='));
                    string[] values = args[i].Substring(args[i].IndexOf('=') + 1).Split(',');
                    // A single value, even the empty string of "x=", is bound as Value, not as a
                    // one-element Values array.
                    if (values.Length > 1)
                    {
                        parameter.Values = values;
                    }
                    else
                    {
                        parameter.Value = values[0];
                    }
                    command.Parameters.Add(parameter);
                }

                using (IDataReader reader = command.ExecuteReader(CommandBehavior.SingleResult))
                {
                    Program.Print(reader.FieldCount, reader.GetName, reader.GetValue, reader.Read);
                }
            }
            return 0;
        }
    }
}
