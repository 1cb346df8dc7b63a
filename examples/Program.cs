using System;
using System.Data;

namespace Examples
{
  /// <summary>Does each host's part for one library; the first argument names the mode.</summary>
  public static class Program
  {
    public static int Main(string[] args)
    {
      switch (args.Length > 0 ? args[0] : "")
      {
        case "entlib":
          return EntLibExample.Run(args);
        case "schema":
          return SchemaExample.Run(args);
        default:
          Console.Error.WriteLine("usage: entlib \"<connection string>\" \"<sql>\"");
          Console.Error.WriteLine("       schema \"<connection string>\" <collection> [restriction ...]");
          return 1;
      }
    }

    /// <summary>Prints the column names, then each row.</summary>
    public static void Print(IDataReader reader)
    {
      string[] values = new string[reader.FieldCount];
      for (int i = 0; i < values.Length; i++)
      {
        values[i] = reader.GetName(i);
      }
      Console.WriteLine(string.Join(" | ", values));
      while (reader.Read())
      {
        for (int i = 0; i < values.Length; i++)
        {
          values[i] = Convert.ToString(reader.GetValue(i));
        }
        Console.WriteLine(string.Join(" | ", values));
      }
    }
  }
}
