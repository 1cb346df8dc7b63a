using System;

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
        case "report":
          return ReportExample.Run(args);
        case "schema":
          return SchemaExample.Run(args);
        default:
          Console.Error.WriteLine("usage: entlib \"<connection string>\" \"<sql>\"");
          Console.Error.WriteLine("       report \"<connection string>\" <user> <password> text|proc \"<command text>\" [name=v1,v2 ...]");
          Console.Error.WriteLine("       schema \"<connection string>\" <collection> [restriction ...]");
          return 1;
      }
    }

    /// <summary>Prints the column names, then each row, of a System.Data or a report server reader.</summary>
    public static void Print(int fieldCount, Func<int, string> getName, Func<int, object> getValue, Func<bool> read)
    {
      string[] values = new string[fieldCount];
      for (int i = 0; i < values.Length; i++)
      {
        values[i] = getName(i);
      }
      Console.WriteLine(string.Join(" | ", values));
      while (read())
      {
        for (int i = 0; i < values.Length; i++)
        {
          values[i] = Convert.ToString(getValue(i));
        }
        Console.WriteLine(string.Join(" | ", values));
      }
    }
  }
}
