/*
 * Builds an enterprise-library Database from a connection-string setting through
 * OracleDatabaseAssembler. It checks that the result is an OracleDatabase that runs a text query
 * against the TestDatabase file, reading the two department-10 rows in name order and then no
 * more.
 */
using System.Configuration;
using System.Data;
using Devart.Data.Oracle.EnterpriseLibrary;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace Tests
{
  public class EnterpriseLibraryTests
  {
    [Fact]
    public void AssembledDatabaseReadsRowsOfTheConnectionString()
    {
      ConnectionStringSettings settings = new ConnectionStringSettings("Oracle", TestDatabase.Create(), "Devart.Data.Oracle");
      Database database = new OracleDatabaseAssembler().Assemble("Oracle", settings, null);

      Assert.IsType<OracleDatabase>(database);
      using (IDataReader reader = database.ExecuteReader(CommandType.Text, "select ENAME from EMP where DEPTNO = 10 order by ENAME"))
      {
        Assert.True(reader.Read());
        Assert.Equal("CLARK", reader.GetString(0));
        Assert.True(reader.Read());
        Assert.Equal("KING", reader.GetString(0));
        Assert.False(reader.Read());
      }
    }
  }
}
