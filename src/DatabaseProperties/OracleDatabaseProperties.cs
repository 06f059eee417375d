namespace DBUtility.DatabaseProperties
{
    using System;
    using System.Data.Common;
    using System.Globalization;
    using System.Text;

    using global::DBUtility.Exception;
    using global::DBUtility.Resources;

    using log4net;

    /// <summary>
    /// Encapsulates low level Oracle database connection properties.
    /// </summary>
    internal class OracleDatabaseProperties : AbstractDatabaseProperties
    {
        #region Fields

        private const string OracleProviderName = "Oracle.DataAccess.Client";
        private const int DefaultPort = 1521;

        private static readonly ILog Logger = LogManager.GetLogger(typeof (OracleDatabaseProperties));

        private string _schemaName;

        #endregion

        #region Constructors and Finalizers

        /// <summary>
        /// Constructs a new instance of the <see cref="OracleDatabaseProperties"/>.
        /// </summary>
        public OracleDatabaseProperties()
        {
            // The provider name is fixed at construction; ConnectToDatabaseServer may still switch
            // it to ODBC or OLE DB based on the connection string.
            ProviderName = OracleProviderName;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes properties based on the user specified options.
        /// </summary>
        /// <param name="pOptions">User specified options.</param>
        public override void InitializeProperties(DBUtilityOptions pOptions)
        {
            Logger.Debug("OracleDatabaseProperties.InitializeProperties(): BEGIN.");

            if (pOptions == null)
            {
                throw new ArgumentNullException("pOptions");
            }

            // Call base implementation first which handles things like username, password, etc.
            base.InitializeProperties(pOptions);

            // If the user manually specified a complete connection string, it might not conform to the standard,
            // so we can't verify the schema or IN-related isssues
            if (ConnectionString != null)
            {
                // A user-supplied connection string skips the schema check and the required
                // instance, user and password options.
                return;
            }

            // Specify null for a default schema
            _schemaName = pOptions.GetOption(DBUtilityOption.DatabaseName);

            // Schema names longer than 30 characters are rejected; null means the default schema
            // is used.
            if ((_schemaName != null) && (_schemaName.Length > 30))
            {
                throw new DBUtilityException(
                    DBUtilityErrorType.InvalidCommandLineArguments,
                    String.Format(
                        CultureInfo.CurrentCulture,
                        DBUtilityStrings.SchemaNameTooLongErrorMessage,
                        DBUtilityOption.DatabaseName.GetCommandLineArgument(),
                        30));
            }

            // For Oracle, the instance, user and password are mandatory, unlike in the base class,
            // and they must be set before the connection string is built.
            InstanceName = GetRequiredOption(pOptions, DBUtilityOption.InstanceName);
            UserName = GetRequiredOption(pOptions, DBUtilityOption.UserName);
            Password = GetRequiredOption(pOptions, DBUtilityOption.Password);
            InitializeConnectionString();
        }

        #endregion

        #region Non Public Methods

        /// <summary>
        /// Constructs a connection string from the current non-null properties.
        /// </summary>
        /// <returns>A connection string from the current non-null properties.</returns>
        protected override string ConstructConnectionString()
        {
            Logger.Debug("OracleDatabaseProperties.ConstructConnectionString(): BEGIN");

            // ReSharper disable AssignNullToNotNullAttribute
            string host = ServerName;
            // When no port option is given and the server name has no colon, port 1521 is used.
            string portString = DefaultPort.ToString(CultureInfo.InvariantCulture);

            if (Port == null)
            {
                // With no port option, a "host:port" server name is split at the first colon only;
                // for example "db1:1522" gives the host "db1" and the port "1522".
                string[] serverNameParts = ServerName.Split(new[]
                {
                    ':'
                }, 2);

                if (serverNameParts.Length == 2)
                {
                    host = serverNameParts[0];
                    portString = serverNameParts[1];
                }
            }
            else
            {
                // An explicit port option takes priority over any port written in the server name,
                // and the server name is then used unchanged as the host.
                portString = Port.Value.ToString(CultureInfo.CurrentCulture);
            }

            var sb =
                new StringBuilder(
                    "Data Source=(DESCRIPTION=");
            sb.AppendFormat(
                "(ADDRESS_LIST=(ADDRESS=(PROTOCOL=TCP)(HOST={0})(PORT={1})))",
                host,
                portString);
            // The instance name is used as the Oracle service name. It is inserted without
            // escaping, so characters that are special in a descriptor will change its structure;
            // the user name and password are quoted where a connection string needs it.
            sb.AppendFormat("(CONNECT_DATA=(SERVICE_NAME={0})));", InstanceName);
            sb.Append("Persist Security Info=true");
            DbConnectionStringBuilder.AppendKeyValuePair(sb, "User Id", UserName);
            DbConnectionStringBuilder.AppendKeyValuePair(sb, "Password", Password);
            return sb.ToString();
            // ReSharper restore AssignNullToNotNullAttribute
        }

        #endregion
    }
}
