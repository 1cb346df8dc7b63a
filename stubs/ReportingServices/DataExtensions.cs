// Stand-in for the report server's wrappers of System.Data objects (Microsoft.ReportingServices.DataExtensions),
// which are not served: each call passes through to the wrapped object.
using System;
using System.Collections;
using System.Globalization;
using Microsoft.ReportingServices.DataProcessing;

namespace Microsoft.ReportingServices.DataExtensions
{
    /// <summary>
    /// Unlike the report server's ConnectionWrapper, this one has no Close, BeginTransaction or
    /// ConnectionTimeout.
    /// </summary>
    public abstract class ConnectionWrapper : DataProcessing.IDbConnection
    {
        private readonly System.Data.IDbConnection underlyingConnection;

        protected ConnectionWrapper(System.Data.IDbConnection underlyingConnection)
        {
            this.underlyingConnection = underlyingConnection;
        }

        public System.Data.IDbConnection UnderlyingConnection
        {
            get
            {
                return this.underlyingConnection;
            }
        }

        /// <summary>
        /// Set-only in this stub; the report server's connection wrapper also reads the connection
        /// string back.
        /// </summary>
        public string ConnectionString
        {
            set
            {
                this.underlyingConnection.ConnectionString = value;
            }
        }

        public abstract string LocalizedName { get; }

        public void Open()
        {
            this.underlyingConnection.Open();
        }

        public abstract DataProcessing.IDbCommand CreateCommand();

        public void Dispose()
        {
            this.underlyingConnection.Dispose();
        }
    }

    /// <summary>
    /// The report server's CommandWrapper also has CommandTimeout, Transaction and Cancel, which
    /// this stub leaves out, and its CommandText can be read as well as set.
    /// </summary>
    public abstract class CommandWrapper : DataProcessing.IDbCommand
    {
        public enum ServerType
        {
            Oracle,
        }

        /// <summary>The parameters that the server adds; each is added to the underlying command too.</summary>
        protected ParameterCollectionWrapper m_parameterCollection;
        private readonly System.Data.IDbCommand underlyingCommand;

        protected CommandWrapper(System.Data.IDbCommand underlyingCommand)
        {
            this.underlyingCommand = underlyingCommand;
            this.m_parameterCollection = new ParameterCollectionWrapper(underlyingCommand.Parameters);
        }

        public System.Data.IDbCommand UnderlyingCommand
        {
            get
            {
                return this.underlyingCommand;
            }
        }

        public string CommandText
        {
            set
            {
                this.underlyingCommand.CommandText = value;
            }
        }

        public DataProcessing.CommandType CommandType
        {
            get
            {
                return (DataProcessing.CommandType)this.underlyingCommand.CommandType;
            }
            set
            {
                this.underlyingCommand.CommandType = (System.Data.CommandType)value;
            }
        }

        public DataProcessing.IDataParameterCollection Parameters
        {
            get
            {
                return this.m_parameterCollection;
            }
        }

        public abstract DataProcessing.IDataParameter CreateParameter();

        public abstract DataProcessing.IDataReader ExecuteReader(DataProcessing.CommandBehavior behavior);

        protected System.Data.CommandBehavior ConvertCommandBehavior(DataProcessing.CommandBehavior behavior)
        {
            return (System.Data.CommandBehavior)behavior;
        }

        /// <summary>Saves the underlying command's parameters and text; the count is the number of those parameters.</summary>
        protected void SaveCommandObject(out ArrayList parameters, out int sysParameterCount, out string commandText)
        {
            parameters = new ArrayList();
            foreach (object parameter in this.underlyingCommand.Parameters)
            {
                parameters.Add(parameter);
            }
            sysParameterCount = parameters.Count;
            commandText = this.underlyingCommand.CommandText;
        }

        protected void RestoreCommandObject(ArrayList parameters, int sysParameterCount, string commandText)
        {
            this.underlyingCommand.Parameters.Clear();
            for (int i = 0; i < sysParameterCount; i++)
            {
                this.underlyingCommand.Parameters.Add(parameters[i]);
            }
            this.underlyingCommand.CommandText = commandText;
        }

        /// <summary>
        /// For a stored procedure the values joined by commas, as one string; for a text command each
        /// value as a literal (strings quoted, numbers invariant), joined by ", ".
        /// </summary>
        protected static string GenerateStringFromMultiValue(ParameterMultiValueWrapper parameter, bool forStoredProcedure, ServerType serverType)
        {
            string[] values = new string[parameter.Values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                object value = parameter.Values[i];
                values[i] = !forStoredProcedure && value is string ? "'" + ((string)value).Replace("'", "''") + "'" : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return string.Join(forStoredProcedure ? "," : ", ", values);
        }
    }

    public abstract class CommandWrapperExtension : CommandWrapper
    {
        protected CommandWrapperExtension(System.Data.IDbCommand underlyingCommand)
            : base(underlyingCommand)
        {
        }

        protected abstract bool RewriteMultiValueParameters(int sysParameterCount, ServerType serverType);
    }

    public sealed class ParameterCollectionWrapper : DataProcessing.IDataParameterCollection
    {
        private readonly ArrayList parameters = new ArrayList();
        private readonly System.Data.IDataParameterCollection underlyingParameters;

        internal ParameterCollectionWrapper(System.Data.IDataParameterCollection underlyingParameters)
        {
            this.underlyingParameters = underlyingParameters;
        }

        public int Add(DataProcessing.IDataParameter parameter)
        {
            this.underlyingParameters.Add(((ParameterWrapper)parameter).UnderlyingObject);
            return this.parameters.Add(parameter);
        }

        public IEnumerator GetEnumerator()
        {
            return this.parameters.GetEnumerator();
        }
    }

    public class ParameterWrapper : DataProcessing.IDataParameter
    {
        private readonly System.Data.IDataParameter underlyingParameter;

        public ParameterWrapper(System.Data.IDataParameter underlyingParameter)
        {
            this.underlyingParameter = underlyingParameter;
        }

        public object UnderlyingObject
        {
            get
            {
                return this.underlyingParameter;
            }
        }

        public string ParameterName
        {
            get
            {
                return this.underlyingParameter.ParameterName;
            }
            set
            {
                this.underlyingParameter.ParameterName = value;
            }
        }

        /// <summary>
        /// Write-only in this stub, while the report server's parameter also returns its Value.
        /// </summary>
        public object Value
        {
            set
            {
                this.underlyingParameter.Value = value;
            }
        }
    }

    public class ParameterMultiValueWrapper : ParameterWrapper, IDataMultiValueParameter
    {
        public ParameterMultiValueWrapper(System.Data.IDataParameter underlyingParameter)
            : base(underlyingParameter)
        {
        }

        public object[] Values { get; set; }
    }

    /// <summary>
    /// The report server's reader also has GetFieldType and GetOrdinal, which this wrapper lacks.
    /// </summary>
    public sealed class DataReaderWrapper : DataProcessing.IDataReader
    {
        private readonly System.Data.IDataReader underlyingReader;

        public DataReaderWrapper(System.Data.IDataReader underlyingReader)
        {
            this.underlyingReader = underlyingReader;
        }

        public int FieldCount
        {
            get
            {
                return this.underlyingReader.FieldCount;
            }
        }

        public string GetName(int fieldIndex)
        {
            return this.underlyingReader.GetName(fieldIndex);
        }

        public object GetValue(int fieldIndex)
        {
            return this.underlyingReader.GetValue(fieldIndex);
        }

        public bool Read()
        {
            return this.underlyingReader.Read();
        }

        public void Dispose()
        {
            this.underlyingReader.Dispose();
        }
    }
}
