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
        case "schema":
          return SchemaExample.Run(args);
        default:
          Console.Error.WriteLine("usage: schema \"<connection string>\" <collection> [restriction ...]");
          return 1;
      }
    }
  }
}
