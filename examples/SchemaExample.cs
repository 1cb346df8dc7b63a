using System;
using System.Data;
using System.Linq;
using Devart.Data.Oracle;
using Devart.Data.Oracle.AnalysisServices;

namespace Examples
{
  /// <summary>
  /// The data source view designer's part: it opens the connection, hands it to OracleSchema and asks
  /// for a collection; an empty restriction argument is null.
  /// </summary>
  public static class SchemaExample
  {
    public static int Run(string[] args)
    {
      using (OracleConnection connection = new OracleConnection())
      using (OracleSchema schema = new OracleSchema())
      {
        connection.ConnectionString = args[1];
        connection.Open();
        schema.DbConnection = connection;
        string[] restrictions = args.Length > 3 ? args.Skip(3).Select(a => a == "" ? null : a).ToArray() : null;
        DataTable table = schema.GetSchema(args[2], restrictions);
        if (table == null)
        {
          Console.WriteLine("(null)");
          return 0;
        }
        Console.WriteLine(string.Join(" | ", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
        foreach (DataRow row in table.Rows)
        {
          Console.WriteLine(string.Join(" | ", row.ItemArray));
        }
      }
      return 0;
    }
  }
}
