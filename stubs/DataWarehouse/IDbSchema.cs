// Stand-in for the Analysis Services data source view designer's schema interface
// (Microsoft.DataWarehouse.Design), which is not served: only the members that OracleSchema implements.
using System;
using System.Data;
using System.Data.Common;

namespace Microsoft.DataWarehouse.Design
{
  public interface IDbSchema : IDisposable
  {
    DataTable GetSchema();

    DataTable GetSchema(string collectionName);

    DataTable GetSchema(string collectionName, string[] restrictionValues);

    DbConnection DbConnection { get; set; }
  }
}
