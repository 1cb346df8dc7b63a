// Stand-in for the Enterprise Library data block's configuration types, which are not served:
// only what OracleDatabaseAssembler and OracleDatabase use.
using System;
using System.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
  /// <summary>The source of the block's settings; the assembler is handed one and reads nothing from it.</summary>
  public interface IConfigurationSource
  {
  }
}

namespace Microsoft.Practices.EnterpriseLibrary.Data.Configuration
{
  using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;

  /// <summary>Builds a database for one named connection string.</summary>
  public interface IDatabaseAssembler
  {
    Database Assemble(string name, ConnectionStringSettings connectionStringSettings, IConfigurationSource configurationSource);
  }

  /// <summary>Names the assembler by which the block builds a database type.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class DatabaseAssemblerAttribute : Attribute
  {
    public DatabaseAssemblerAttribute(Type assemblerType)
    {
      this.AssemblerType = assemblerType;
    }

    public Type AssemblerType { get; private set; }
  }
}
