// Stand-in for the report server's data processing interfaces (Microsoft.ReportingServices.DataProcessing),
// which are not served: only the members that the data extension and the server's calls use.
using System;
using System.Collections;

namespace Microsoft.ReportingServices.DataProcessing
{
    // The values are those of System.Data's CommandType and CommandBehavior.
    public enum CommandType
    {
        Text = 1,
        StoredProcedure = 4,
    }

    public enum CommandBehavior
    {
        SingleResult = 1,
    }

    public interface IDbConnection : IDisposable
    {
        string ConnectionString { set; }

        string LocalizedName { get; }

        void Open();

        IDbCommand CreateCommand();
    }

    public interface IDbConnectionExtension : IDbConnection
    {
        string UserName { set; }

        string Password { set; }
    }

    public interface IDbCommand
    {
        string CommandText { set; }

        CommandType CommandType { get; set; }

        IDataParameterCollection Parameters { get; }

        IDataParameter CreateParameter();

        IDataReader ExecuteReader(CommandBehavior behavior);
    }

    public interface IDbCommandAnalysis
    {
        IDataParameterCollection GetParameters();
    }

    public interface IDataParameter
    {
        string ParameterName { get; set; }

        object Value { set; }
    }

    public interface IDataMultiValueParameter : IDataParameter
    {
        object[] Values { get; set; }
    }

    public interface IDataParameterCollection : IEnumerable
    {
        int Add(IDataParameter parameter);
    }

    public interface IDataReader : IDisposable
    {
        int FieldCount { get; }

        string GetName(int fieldIndex);

        object GetValue(int fieldIndex);

        bool Read();
    }
}
