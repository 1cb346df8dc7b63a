/*
 * Tests the reporting-services wrappers, where OracleConnectionWrapper creates CommandWrapper
 * commands over an OracleCommand, run against the TestDatabase file. Command opens the connection
 * and makes a command, Add attaches a possibly multi-valued parameter, and FirstColumn drains the
 * reader. One test expands a multi-value parameter for a single run, then expects the original
 * command text and parameter list back. Others check that stored-procedure discovery lists only
 * the input argument, that text-query discovery names each bind once, and that credentials set on
 * the wrapper reach the provider connection.
 */
using System.Collections.Generic;
using System.Linq;
using Devart.Data.Oracle;
using Devart.Data.Oracle.ReportingServices;
using Microsoft.ReportingServices.DataExtensions;
using Microsoft.ReportingServices.DataProcessing;
using Xunit;

namespace Tests
{
    public class ReportingServicesTests
    {
        /// <summary>
        /// Each call assigns a fresh database and opens the connection, so it runs once per test;
        /// later commands in a test come from CreateCommand on the already open connection.
        /// </summary>
        private static IDbCommand Command(OracleConnectionWrapper connection, CommandType commandType, string commandText)
        {
            connection.ConnectionString = TestDatabase.Create();
            connection.Open();
            IDbCommand command = connection.CreateCommand();
            command.CommandType = commandType;
            command.CommandText = commandText;
            return command;
        }

        /// <summary>
        /// Value holds a single value and Values the list; with no extra arguments Values is null,
        /// as in Add(cmd, "MINNO", 7300), while Add(cmd, "DEPTS", null, 10, 20) makes a two-item
        /// list.
        /// </summary>
        private static void Add(IDbCommand command, string name, object value, params object[] values)
        {
            IDataMultiValueParameter parameter = (IDataMultiValueParameter)command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            parameter.Values = values.Length > 0 ? values : null;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Collects column 0 of each row and disposes the reader before returning, so the same
        /// command can be executed again.
        /// </summary>
        private static List<object> FirstColumn(IDbCommand command)
        {
            List<object> result = new List<object>();
            using (IDataReader reader = command.ExecuteReader(CommandBehavior.SingleResult))
            {
                while (reader.Read())
                {
                    result.Add(reader.GetValue(0));
                }
            }
            return result;
        }

        [Fact]
        public void TextQueryExpandsMultiValueParameterAndRestoresCommand()
        {
            using (OracleConnectionWrapper connection = new OracleConnectionWrapper())
            {
                // DEPTNO in (10, 20) and EMPNO > 7300 keeps employees 7782 and 7839 of department
                // 10 and 7369 of department 20; department 30 drops out.
                string text = "select ENAME from EMP where DEPTNO in (:DEPTS) and EMPNO > :MINNO order by ENAME";
                IDbCommand command = Command(connection, CommandType.Text, text);
                Add(command, "DEPTS", null, 10, 20);
                Add(command, "MINNO", 7300);

                Assert.Equal(new object[] { "CLARK", "KING", "SMITH" }, FirstColumn(command));
                // After execution the underlying command holds the original text and the two named
                // parameters, not the expanded form.
                OracleCommand underlying = (OracleCommand)((CommandWrapper)command).UnderlyingCommand;
                Assert.Equal(text, underlying.CommandText);
                Assert.Equal(new[] { "DEPTS", "MINNO" }, underlying.Parameters.Cast<OracleParameter>().Select(p => p.ParameterName));

                // A name at the end of the text is expanded too.
                IDbCommand last = connection.CreateCommand();
                last.CommandText = "select ENAME from EMP where DEPTNO = :DEPTS";
                Add(last, "DEPTS", null, 20);
                Assert.Equal(new object[] { "SMITH" }, FirstColumn(last));
            }
        }

        [Fact]
        public void StoredProcedureListsInArgumentAndReturnsCursorRows()
        {
            using (OracleConnectionWrapper connection = new OracleConnectionWrapper())
            {
                // Discovery on EMPS_OF reads the USER_ARGUMENTS rows: the IN argument DEPTS is
                // listed, the REF CURSOR output RC is not.
                IDbCommand command = Command(connection, CommandType.StoredProcedure, "EMPS_OF");
                IEnumerable<IDataParameter> found = ((IDbCommandAnalysis)command).GetParameters().Cast<IDataParameter>();
                Assert.Equal(new[] { "DEPTS" }, found.Select(p => p.ParameterName));

                // Departments 10 and 30 give employees 7782, 7839 and 7499, returned ordered by
                // name.
                Add(command, "DEPTS", null, 10, 30);
                Assert.Equal(new object[] { "ALLEN", "CLARK", "KING" }, FirstColumn(command));

                // Without multi-value parameters the bound cursor is still taken off after each run.
                IDbCommand single = connection.CreateCommand();
                single.CommandType = CommandType.StoredProcedure;
                single.CommandText = "EMPS_OF";
                ((IDbCommandAnalysis)single).GetParameters();
                // The procedure body finds ',' || DEPTNO || ',' inside ',' || :DEPTS || ',', so
                // the string "20" becomes ",20," and selects only department 20.
                Add(single, "DEPTS", "20");
                Assert.Equal(new object[] { "SMITH" }, FirstColumn(single));
                Assert.Equal(new object[] { "SMITH" }, FirstColumn(single));
                OracleCommand underlying = (OracleCommand)((CommandWrapper)single).UnderlyingCommand;
                Assert.Equal(new[] { "DEPTS" }, underlying.Parameters.Cast<OracleParameter>().Select(p => p.ParameterName));
            }
        }

        [Fact]
        public void TextQueryListsEachBindOnceAndLeavesNoParameters()
        {
            using (OracleConnectionWrapper connection = new OracleConnectionWrapper())
            {
                // The ':QUOTED' inside a string literal is not a bind, and DEPTNO, used twice, is
                // listed once, in order of first appearance.
                IDbCommand command = Command(connection, CommandType.Text, "select ':QUOTED' from EMP where DEPTNO = :DEPTNO and ENAME <> :NAME or DEPTNO > :DEPTNO");
                IEnumerable<IDataParameter> found = ((IDbCommandAnalysis)command).GetParameters().Cast<IDataParameter>();

                Assert.Equal(new[] { "DEPTNO", "NAME" }, found.Select(p => p.ParameterName));
                // Discovery reports parameters without adding any to the underlying command.
                Assert.Empty(((CommandWrapper)command).UnderlyingCommand.Parameters);
            }
        }

        [Fact]
        public void CredentialsReachProviderConnection()
        {
            using (OracleConnectionWrapper connection = new OracleConnectionWrapper())
            {
                // UserName and Password are set apart from the connection string and read back as
                // UserId and Password on the provider connection; LocalizedName gives the provider
                // name.
                connection.ConnectionString = "Data Source=:memory:";
                connection.UserName = "scott";
                connection.Password = "tiger";

                OracleConnection underlying = (OracleConnection)connection.UnderlyingConnection;
                Assert.Equal("scott", underlying.UserId);
                Assert.Equal("tiger", underlying.Password);
                Assert.Equal("Devart.Data.Oracle", connection.LocalizedName);
            }
        }
    }
}
