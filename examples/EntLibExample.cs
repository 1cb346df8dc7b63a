using System;
using System.Configuration;
using System.Data;
using Devart.Data.Oracle.EnterpriseLibrary;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Configuration;

namespace Examples
{
  /// <summary>
  /// The data block's part: it finds the assembler that OracleDatabase's attribute names, assembles the
  /// database for a named connection string and runs the query through it.
  /// </summary>
  public static class EntLibExample
  {
    public static int Run(string[] args)
    {
      DatabaseAssemblerAttribute attribute = (DatabaseAssemblerAttribute)Attribute.GetCustomAttribute(typeof(OracleDatabase), typeof(DatabaseAssemblerAttribute));
      IDatabaseAssembler assembler = (IDatabaseAssembler)Activator.CreateInstance(attribute.AssemblerType);
      Database database = assembler.Assemble("Oracle", new ConnectionStringSettings("Oracle", args[1], "Devart.Data.Oracle"), null);
      using (IDataReader reader = database.ExecuteReader(CommandType.Text, args[2]))
      {
        Program.Print(reader.FieldCount, reader.GetName, reader.GetValue, reader.Read);
      }
      return 0;
    }
  }
}
