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
    /// Encapsulates low level SQL Server database connection properties.
    /// </summary>
    internal class SQLServerDatabaseProperties : AbstractDatabaseProperties
    {
        #region Fields

        private const string SQLServerProviderName = "System.Data.SqlClient";

        private static readonly ILog Logger = LogManager.GetLogger(typeof (SQLServerDatabaseProperties));

        private string _databaseName;

        private AuthenticationType _authenticationType;

        private string _applicationName;

        #endregion

        #region Constructors and Finalizers

        /// <summary>
        /// Constructs a new instance of the <see cref="SQLServerDatabaseProperties"/>.
        /// </summary>
        public SQLServerDatabaseProperties()
        {
            ProviderName = SQLServerProviderName;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes properties based on the user specified options.
        /// </summary>
        /// <param name="pOptions">User specified options.</param>
        public override void InitializeProperties(DBUtilityOptions pOptions)
        {
            Logger.Debug("SQLServerDatabaseProperties.InitializeProperties(): BEGIN.");

            if (pOptions == null)
            {
                throw new ArgumentNullException("pOptions");
            }

            // Call base implementation first which handles things like username, password, etc.
            base.InitializeProperties(pOptions);

            // A user-supplied connection string is used as it is.
            if (ConnectionString != null)
            {
                return;
            }

            // Specify null for the login's default database
            _databaseName = pOptions.GetOption(DBUtilityOption.DatabaseName);

            // SQL Server authentication is the default; None is no way to log in.
            string authenticationType = pOptions.GetOption(DBUtilityOption.AuthenticationType);
            _authenticationType = AuthenticationType.SQLServer;
            if (!String.IsNullOrEmpty(authenticationType)
                && (!Enum.TryParse(authenticationType, true, out _authenticationType)
                    || !Enum.IsDefined(typeof (AuthenticationType), _authenticationType)
                    || _authenticationType == AuthenticationType.None))
            {
                throw new DBUtilityException(
                    DBUtilityErrorType.InvalidCommandLineArguments,
                    String.Format(
                        CultureInfo.CurrentCulture,
                        DBUtilityStrings.InvalidTypeErrorMessage,
                        authenticationType,
                        DBUtilityOption.AuthenticationType.GetCommandLineArgument()));
            }

            // Windows authentication logs in as the current user, so it takes no user or password.
            if (_authenticationType == AuthenticationType.SQLServer)
            {
                UserName = GetRequiredOption(pOptions, DBUtilityOption.UserName);
                Password = GetRequiredOption(pOptions, DBUtilityOption.Password);
            }

            _applicationName = pOptions.GetOption(DBUtilityOption.ApplicationName);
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
            Logger.Debug("SQLServerDatabaseProperties.ConstructConnectionString(): BEGIN");

            // The data source is server[\instance][,port].
            var sb = new StringBuilder("Data Source=");
            sb.Append(ServerName);
            if (!String.IsNullOrEmpty(InstanceName))
            {
                sb.Append('\\').Append(InstanceName);
            }

            if (Port != null)
            {
                sb.Append(',').Append(Port.Value.ToString(CultureInfo.InvariantCulture));
            }

            sb.Append(';');
            if (!String.IsNullOrEmpty(_databaseName))
            {
                sb.AppendFormat("Initial Catalog={0};", _databaseName);
            }

            if (_authenticationType == AuthenticationType.SQLServer)
            {
                DbConnectionStringBuilder.AppendKeyValuePair(sb, "User ID", UserName);
                DbConnectionStringBuilder.AppendKeyValuePair(sb, "Password", Password);
                sb.Append(';');
            }
            else
            {
                sb.Append("Integrated Security=SSPI;");
            }

            if (!String.IsNullOrEmpty(_applicationName))
            {
                sb.AppendFormat("Application Name={0};", _applicationName);
            }

            sb.AppendFormat(CultureInfo.InvariantCulture, "Connect Timeout={0}", ConnectionTimeoutSeconds);
            return sb.ToString();
        }

        #endregion
    }
}
