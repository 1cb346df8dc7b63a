/*
 * Adapts a DbConnection's schema collections to the collection names and column names expected by
 * IDbSchema callers. A caller first assigns the DbConnection property; every GetSchema overload
 * throws InvalidOperationException while it is null. The two-argument GetSchema does the work:
 * ConvertRestrictions reorders the caller's restriction array into the provider's positional
 * layout, the provider's GetSchema is queried, and the columns of the returned table are renamed
 * in place. Unique keys are read from the provider's Indexes or IndexColumns collections. Dispose
 * only clears the stored reference.
 */
using System.Data;
using System.Data.Common;
using System.Security.Permissions;
using Microsoft.DataWarehouse.Design;
using Devart.Data.Oracle;

namespace Devart.Data.Oracle.AnalysisServices
{
  public class OracleSchema : IDbSchema
  {
    /// <summary>
    /// Shared by every GetSchema call and set only through the DbConnection property; this class
    /// does not own it, so Dispose never closes it.
    /// </summary>
    private DbConnection dbConnection;

    /// <summary>
    /// Maps caller restriction positions to provider positions; e.g. Tables {"S","T"} becomes
    /// {null,"S","T",null}. Null or empty input, and any collection not listed below, yield null,
    /// so restrictions are dropped for those collections.
    /// </summary>
    private static string[] ConvertRestrictions(string collectionName, string[] restrictionValues)
    {
      if (restrictionValues == null || restrictionValues.Length == 0)
        return null;

      // Too few values make an index read throw; e.g. Tables with one value fails at
      // restrictionValues[1], and the catch turns that into a generic exception.
      try
      {
        if(collectionName == "Tables")
          return new string[] { null, restrictionValues[0], restrictionValues[1], null };
        if(collectionName == "Views")
          return new string[] { null, restrictionValues[0], restrictionValues[1] };
        if (collectionName == "Columns")
          return new string[] { null, restrictionValues[0], restrictionValues[1], restrictionValues[2] };
        // The caller gives schema, key name, table; the provider receives table in the third slot
        // and the key name in the fifth.
        if (collectionName == "UniqueKeys")
          return new string[] { null, restrictionValues[0], restrictionValues[2], null, restrictionValues[1] };
        if(collectionName == "UniqueKeyColumns")
          return new string[] { null, restrictionValues[0], restrictionValues[2], null, restrictionValues[1] };
        // Passed through as the same array, with no reordering.
        if(collectionName == "ForeignKeys" || collectionName == "ForeignKeyColumns")
          return restrictionValues; 
      }
      catch(System.Exception)
      {
        throw new System.Exception("The number of restrictions is not valid.");
      }
      
      return null;
    }

    [StrongNameIdentityPermission(SecurityAction.InheritanceDemand, PublicKey = "0024000004800000" +
      "940000000602000000240000525341310004000001000100272736AD6E5F9586BAC2D531EABC3ACC666C" +
      "2F8EC879FA94F8F7B0327D2FF2ED523448F83C3D5C5DD2DFC7BC99C5286B2C125117BF5CBE242B9D417507" +
      "32B2BDFFE649C6EFB8E5526D526FDD130095ECDB7BF210809C6CDAD8824FAA9AC0310AC3CBA2AA0523567B" +
      "2DFA7FE250B30FACBD62D4EC99B94AC47C7D3B28F1F6E4C8")]
    public void Dispose()
    {
      // Only drops the reference; the connection itself is not closed or disposed here.
      this.dbConnection = null;
    }

    [StrongNameIdentityPermission(SecurityAction.InheritanceDemand, PublicKey = "0024000004800000" +
      "940000000602000000240000525341310004000001000100272736AD6E5F9586BAC2D531EABC3ACC666C" +
      "2F8EC879FA94F8F7B0327D2FF2ED523448F83C3D5C5DD2DFC7BC99C5286B2C125117BF5CBE242B9D417507" +
      "32B2BDFFE649C6EFB8E5526D526FDD130095ECDB7BF210809C6CDAD8824FAA9AC0310AC3CBA2AA0523567B" +
      "2DFA7FE250B30FACBD62D4EC99B94AC47C7D3B28F1F6E4C8")]
    public DataTable GetSchema()
    {
      if(this.dbConnection == null)
      {
        throw new System.InvalidOperationException("The DbConnection is not initialized.");
      }

      // Returns the provider's list of metadata collections without renaming anything.
      return this.dbConnection.GetSchema();
    }

    [StrongNameIdentityPermission(SecurityAction.InheritanceDemand, PublicKey = "0024000004800000" +
      "940000000602000000240000525341310004000001000100272736AD6E5F9586BAC2D531EABC3ACC666C" +
      "2F8EC879FA94F8F7B0327D2FF2ED523448F83C3D5C5DD2DFC7BC99C5286B2C125117BF5CBE242B9D417507" +
      "32B2BDFFE649C6EFB8E5526D526FDD130095ECDB7BF210809C6CDAD8824FAA9AC0310AC3CBA2AA0523567B" +
      "2DFA7FE250B30FACBD62D4EC99B94AC47C7D3B28F1F6E4C8")]
    public DataTable GetSchema(string collectionName)
    {
      return GetSchema(collectionName, null);
    }

    [StrongNameIdentityPermission(SecurityAction.InheritanceDemand, PublicKey = "0024000004800000" +
      "940000000602000000240000525341310004000001000100272736AD6E5F9586BAC2D531EABC3ACC666C" +
      "2F8EC879FA94F8F7B0327D2FF2ED523448F83C3D5C5DD2DFC7BC99C5286B2C125117BF5CBE242B9D417507" +
      "32B2BDFFE649C6EFB8E5526D526FDD130095ECDB7BF210809C6CDAD8824FAA9AC0310AC3CBA2AA0523567B" +
      "2DFA7FE250B30FACBD62D4EC99B94AC47C7D3B28F1F6E4C8")]
    public DataTable GetSchema(string collectionName, string[] restrictionValues)
    {
      if(this.dbConnection == null)
      {
        throw new System.InvalidOperationException("The DbConnection is not initialized.");
      }

      DataTable result = null;
      // Converted before dispatch, so each branch below sees either the provider's layout or null.
      restrictionValues = ConvertRestrictions(collectionName, restrictionValues);

      if(collectionName == "Tables")
      {
        // With no restrictions, only the schema named by the connection's user id, upper-cased, is
        // listed; this cast throws if the connection is not an OracleConnection.
        result = this.dbConnection.GetSchema(collectionName, restrictionValues ?? new string[] { ((OracleConnection)dbConnection).UserId.ToUpper() });
        // Renaming changes the returned table itself; if a source column is absent, Columns[...]
        // returns null and this line throws NullReferenceException.
        result.Columns["Schema"].ColumnName = "SchemaName";
        result.Columns["Name"].ColumnName = "TableName";
        // The provider's rows carry no table type, so every row is tagged TABLE.
        result.Columns.Add("TableType", typeof (string));
        foreach(DataRow row in result.Rows)
          row["TableType"] = "TABLE";
        return result;
      }
      else if(collectionName == "Columns")
      {
        result = dbConnection.GetSchema(collectionName, restrictionValues);
        result.Columns["Schema"].ColumnName = "SchemaName";
        result.Columns["Table"].ColumnName = "TableName";
        result.Columns["Name"].ColumnName = "ColumnName";
        result.Columns["DataType"].ColumnName = "NativeDataType";
        result.Columns["Position"].ColumnName = "Ordinal";
        result.Columns["Length"].ColumnName = "DataSize";
        return result;
      }
      else if(collectionName == "UniqueKeys" || collectionName == "UniqueKeyColumns")
      {
        // No uniqueness filter is applied here; rows come straight from the index collections.
        string metaCollectionName = collectionName == "UniqueKeys" ? "Indexes" : "IndexColumns"; 
        result = this.dbConnection.GetSchema(metaCollectionName, restrictionValues);
        result.Columns["Schema"].ColumnName = "SchemaName";
        result.Columns["Table"].ColumnName = "TableName";
        result.Columns["Name"].ColumnName = "ColumnName";
        return result;
      }
      else if(collectionName == "ForeignKeys")
      {
        result = this.dbConnection.GetSchema(collectionName, restrictionValues);
        result.Columns["Schema"].ColumnName = "SchemaName";
        result.Columns["Name"].ColumnName = "ForeignKeyName";
        result.Columns["Table"].ColumnName = "TableName";
        result.Columns["ReferencedTable"].ColumnName = "ReferencedTableName";
        result.Columns["ReferencedKey"].ColumnName = "ReferencedColumnName";
        return result;
      }
      else if(collectionName == "ForeignKeyColumns")
      {
        // The caller gets null, not an empty table, and must check for it.
        return null;
      }
      // Any other collection, including Views, comes back with its provider column names
      // unchanged.
      return this.dbConnection.GetSchema(collectionName, restrictionValues);
    }        

    public DbConnection DbConnection
    {
      get
      {
        return this.dbConnection;
      }
      set
      {
        this.dbConnection = value;
      }
    }
  }
}
