/*
 * Exposes a Devart OracleConnection to Reporting Services as a data extension. Password and user
 * ID are forwarded to the wrapped connection. Impersonate and IntegratedSecurity accept values
 * without storing them, and IntegratedSecurity always reads false. CreateCommand returns command
 * wrappers that can analyze parameters and expand multi-value parameters.
 */
using Devart.Common;
using Microsoft.ReportingServices.DataExtensions;
using Microsoft.ReportingServices.DataProcessing;
using Microsoft.ReportingServices.Diagnostics;

namespace Devart.Data.Oracle.ReportingServices
{
    [ExtensionLocalizedNameAttribute(typeof(OracleConnectionWrapper), "OracleProviderLocalizedName")]
    public class OracleConnectionWrapper : ConnectionWrapper, IDbConnectionExtension
    {
        public OracleConnectionWrapper()
            : base(new OracleConnection())
        {
          new ProviderVersionInformation();
        }

        public override string LocalizedName
        {
            get { return OracleProviderLocalizedName; }
        }

        /// <summary>Set Impersonate keyword</summary>
        public string Impersonate
        {
            // The value is discarded, so setting Impersonate has no effect on the connection.
            set { ; }
        }

        /// <summary>Set Integrated Security keyword</summary>
        public bool IntegratedSecurity
        {
            get
            {
                return false;
            }
            set { ; }
        }

        /// <summary>Set Password keyword</summary>
        public string Password
        {
            set
            {
                ((OracleConnection)UnderlyingConnection).Password = value;
            }
        }

        /// <summary>Set User ID</summary>
        public string UserName
        {
            set { ((OracleConnection)UnderlyingConnection).UserId = value; }
        }

        /// <summary>
        /// The localized name of the data service provider. 
        /// </summary>
        public static string OracleProviderLocalizedName
        {
            get
            {
                return "Devart.Data.Oracle";
            }
        }


        public override IDbCommand CreateCommand()
        {
            // Each command is created by the wrapped connection and wrapped for parameter
            // analysis.
            return new OracleCommandWrapperExtension(UnderlyingConnection.CreateCommand());
        }
    }
}
