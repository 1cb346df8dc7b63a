/*
 * Exercises OracleSchema from the analysis-services assembly against a SQLite file made by
 * TestDatabase.Create. One test opens a connection, hands it to the schema and reads each
 * collection. It checks column layout and row values, and that a schema restriction matching no
 * owner yields empty tables. The other test checks the errors raised before a connection is
 * assigned and when a restriction array is too short.
 */
using System;
using System.Data;
using System.Linq;
using Devart.Data.Oracle;
using Devart.Data.Oracle.AnalysisServices;
using Xunit;

namespace Tests
{
  public class AnalysisServicesTests
  {
    /// <summary>
    /// Reads one column of every row as strings through Convert.ToString, so numeric columns such
    /// as Ordinal compare as "1", "2", "3".
    /// </summary>
    private static string[] Column(DataTable table, string name)
    {
      return table.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[name])).ToArray();
    }

    [Fact]
    public void DesignerReadsSchemaOfUsersTables()
    {
      using (OracleConnection connection = new OracleConnection())
      using (OracleSchema schema = new OracleSchema())
      {
        connection.ConnectionString = TestDatabase.Create();
        connection.Open();
        schema.DbConnection = connection;

        DataTable tables = schema.GetSchema("Tables");
        Assert.Equal(new[] { "SchemaName", "TableName", "TableType" }, tables.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        // Table order is not asserted, so names are sorted before comparing; the view EMP_DEPT is
        // expected only under Views, not here.
        Assert.Equal(new[] { "DEPT", "EMP" }, Column(tables, "TableName").OrderBy(n => n));
        Assert.Equal(new[] { "SCOTT", "SCOTT" }, Column(tables, "SchemaName"));
        Assert.Equal(new[] { "TABLE", "TABLE" }, Column(tables, "TableType"));

        // Restrictions are positional: schema, table, then a null column name that leaves columns
        // unfiltered; rows are expected in their declared order.
        DataTable columns = schema.GetSchema("Columns", new[] { "SCOTT", "EMP", null });
        Assert.Equal(new[] { "EMPNO", "ENAME", "DEPTNO" }, Column(columns, "ColumnName"));
        Assert.Equal(new[] { "NUMBER(4)", "VARCHAR2(10)", "NUMBER(2)" }, Column(columns, "NativeDataType"));
        Assert.Equal(new[] { "1", "2", "3" }, Column(columns, "Ordinal"));
        Assert.Equal(new[] { "4", "10", "2" }, Column(columns, "DataSize"));

        DataTable keys = schema.GetSchema("UniqueKeys", new[] { "SCOTT", "EMP_ENAME_UK", "EMP" });
        Assert.Equal(new[] { "EMP_ENAME_UK" }, Column(keys, "ColumnName"));
        Assert.Equal(new[] { "EMP" }, Column(keys, "TableName"));

        DataTable foreignKeys = schema.GetSchema("ForeignKeys", new[] { null, "SCOTT", "EMP" });
        Assert.Equal(new[] { "DEPT" }, Column(foreignKeys, "ReferencedTableName"));
        Assert.Equal(new[] { "DEPTNO" }, Column(foreignKeys, "ReferencedColumnName"));
        // ForeignKeyColumns is expected to give null rather than an empty table.
        Assert.Null(schema.GetSchema("ForeignKeyColumns", new[] { "SCOTT", "EMP" }));
        Assert.Equal(new[] { "EMP_DEPT" }, Column(schema.GetSchema("Views"), "Name"));

        // An owner restriction that matches nothing empties both Tables and Columns instead of
        // throwing.
        Assert.Empty(schema.GetSchema("Tables", new[] { "OTHER", null }).Rows);
        Assert.Empty(schema.GetSchema("Columns", new[] { "OTHER", "EMP", null }).Rows);
      }
    }

    [Fact]
    public void RejectsMissingConnectionAndTooFewRestrictions()
    {
      using (OracleSchema schema = new OracleSchema())
      {
        // With no DbConnection set, GetSchema fails with InvalidOperationException whether or not
        // a collection is named.
        Assert.Throws<InvalidOperationException>(() => schema.GetSchema());
        Assert.Throws<InvalidOperationException>(() => schema.GetSchema("Tables"));

        schema.DbConnection = new OracleConnection();
        // The connection is assigned but never opened; two restrictions for UniqueKeys still raise
        // a plain Exception with this message, while the first test passes three.
        Exception error = Assert.Throws<Exception>(() => schema.GetSchema("UniqueKeys", new[] { "SCOTT", "EMP_ENAME_UK" }));
        Assert.Equal("The number of restrictions is not valid.", error.Message);
      }
    }
  }
}
