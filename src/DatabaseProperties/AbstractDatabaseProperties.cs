namespace DBUtility.DatabaseProperties
{
    using System;
    using System.Globalization;
    using System.Text.RegularExpressions;

    using global::DBUtility.Exception;
    using global::DBUtility.Resources;

    using log4net;

    /// <summary>
    /// Encapsulates low level database connection properties.
    /// </summary>
    public abstract class AbstractDatabaseProperties : IDatabaseProperties
    {
        #region Fields

        /// <summary>
        /// The limits allow a connection timeout from 0 to 3600 seconds inclusive, with 30 seconds
        /// as the default.
        /// </summary>
        private const long MinInitialConnectTimeoutSeconds = 0;
        private const long MaxInitialConnectTimeoutSeconds = 3600;
        private const long DefaultInitialConnectTimeoutSeconds = 30;

        private static readonly ILog Logger = LogManager.GetLogger(typeof (AbstractDatabaseProperties));

        #endregion

        #region Non Public Methods

        /// <summary>
        /// Constructs a connection string from the current intrinsic information.
        /// </summary>
        /// <returns>A connection string constructed from the current intrinsic information.</returns>
        protected abstract string ConstructConnectionString();

        #endregion

        #region Constructors and Finalizers

        /// <summary>
        /// Constructs a new instance of the <see cref="AbstractDatabaseProperties"/>.
        /// </summary>
        protected AbstractDatabaseProperties()
        {
            // The default applies whenever no timeout option is given, including when a full
            // connection string is supplied.
            ConnectionTimeoutSeconds = DefaultInitialConnectTimeoutSeconds;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the provider name.
        /// </summary>
        public string ProviderName { get; protected set; }

        /// <summary>
        /// Gets the server name.
        /// </summary>
        public string ServerName { get; private set; }

        /// <summary>
        /// Gets the port number.
        /// </summary>
        public int? Port { get; private set; }

        /// <summary>
        /// Gets the user name.
        /// </summary>
        public string UserName { get; protected set; }

        /// <summary>
        /// Gets the password.
        /// </summary>
        public string Password { get; protected set; }

        /// <summary>
        /// Gets the instance name.
        /// </summary>
        public string InstanceName { get; protected set; }

        /// <summary>
        /// Gets the connection string.
        /// </summary>
        public string ConnectionString { get; private set; }

        /// <summary>
        /// Gets the connection timeout in seconds.
        /// </summary>
        public long ConnectionTimeoutSeconds { get; private set; }

        /// <summary>
        /// Gets a connection string which can be returned to the user (no password).
        /// </summary>
        public string DisplayableConnectionString
        {
            get
            {
                if (ConnectionString == null)
                {
                    return null;
                }

                // A connection string given whole has no password option, so the value of its
                // Password or Pwd keyword is masked instead.
                if (Password == null)
                {
                    return Regex.Replace(ConnectionString, @"((?:^|;)\s*(?:Password|Pwd)\s*=\s*)(""(?:[^""]|"""")*""|'(?:[^']|'')*'|\{(?:[^}]|\}\})*\}|[^;]*)", "$1********", RegexOptions.IgnoreCase);
                }

                // Every occurrence of the password text is masked, wherever it appears in the
                // string. An empty password gives an empty search string, which Replace rejects
                // with an exception.
                return ConnectionString.Replace(Password, "********");
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes properties based on the user specified options.
        /// </summary>
        /// <param name="pOptions">User specified options.</param>
        public virtual void InitializeProperties(DBUtilityOptions pOptions)
        {
            Logger.Debug("AbstractDatabaseProperties.InitializeProperties(): BEGIN.");

            if (pOptions == null)
            {
                throw new ArgumentNullException("pOptions");
            }

            // The ConnectionString option is an optional override
            if (pOptions.HasOption(DBUtilityOption.ConnectionString))
            {
                // A full connection string skips every other option, so server, port, timeout and
                // credentials stay unset.
                ConnectionString = pOptions.GetOption(DBUtilityOption.ConnectionString);
                Logger.Debug(
                    "AbstractDatabaseProperties.InitializeProperties(): A full connection string has been specified, skipping verification of specific connection arguments.");
                return;
            }

            ServerName = GetRequiredOption(pOptions, DBUtilityOption.ServerName);

            string portString = pOptions.GetOption(DBUtilityOption.Port);

            if (!String.IsNullOrEmpty(portString))
            {
                try
                {
                    // The port is parsed with the current culture. The DBUtilityException from the
                    // range check is caught by the general catch below and thrown again wrapped,
                    // with the same message.
                    Port = Int32.Parse(portString, CultureInfo.CurrentCulture);

                    // Valid ports run from 0 to 65535 inclusive.
                    if ((Port < 0) || (Port > 65535))
                    {
                        throw new DBUtilityException(
                            DBUtilityErrorType.InvalidCommandLineArguments,
                            String.Format(
                                CultureInfo.CurrentCulture,
                                DBUtilityStrings.InvalidPortErrorMessage,
                                portString,
                                DBUtilityOption.Port.GetCommandLineArgument()));
                    }
                }
                catch (Exception e)
                {
                    throw new DBUtilityException(
                        DBUtilityErrorType.InvalidCommandLineArguments,
                        String.Format(
                            CultureInfo.CurrentCulture,
                            DBUtilityStrings.InvalidPortErrorMessage,
                            portString,
                            DBUtilityOption.Port.GetCommandLineArgument()),
                        e);
                }
            }

            InstanceName = pOptions.GetOption(DBUtilityOption.InstanceName);
            UserName = pOptions.GetOption(DBUtilityOption.UserName);
            Password = pOptions.GetOption(DBUtilityOption.Password);

            string connectTimeout = pOptions.GetOption(DBUtilityOption.ConnectionTimeout);

            if (!String.IsNullOrEmpty(connectTimeout))
            {
                try
                {
                    // The value is parsed as an Int32, so values beyond the Int32 range fail
                    // parsing, and either failure is reported with the same message.
                    ConnectionTimeoutSeconds = Int32.Parse(connectTimeout, CultureInfo.CurrentCulture);

                    if ((ConnectionTimeoutSeconds < MinInitialConnectTimeoutSeconds)
                        || (ConnectionTimeoutSeconds > MaxInitialConnectTimeoutSeconds))
                    {
                        throw new DBUtilityException(
                            DBUtilityErrorType.InvalidCommandLineArguments,
                            String.Format(
                                CultureInfo.CurrentCulture,
                                DBUtilityStrings.InvalidConnectionTimeoutErrorMessage,
                                connectTimeout,
                                DBUtilityOption.ConnectionTimeout.GetCommandLineArgument(),
                                MinInitialConnectTimeoutSeconds,
                                MaxInitialConnectTimeoutSeconds));
                    }
                }
                catch (Exception e)
                {
                    throw new DBUtilityException(
                        DBUtilityErrorType.InvalidCommandLineArguments,
                        String.Format(
                            CultureInfo.CurrentCulture,
                            DBUtilityStrings.InvalidConnectionTimeoutErrorMessage,
                            connectTimeout,
                            DBUtilityOption.ConnectionTimeout.GetCommandLineArgument(),
                            MinInitialConnectTimeoutSeconds,
                            MaxInitialConnectTimeoutSeconds),
                        e);
                }
            }
        }

        #endregion

        #region Non Public Methods

        /// <summary>
        /// Returns the value of the specified option.
        /// </summary>
        /// <param name="pOptions">The options to check.</param>
        /// <param name="pOption">The option to retrieve.</param>
        /// <returns>The value of the specified option.</returns>
        /// <exception cref="DBUtilityException">Thrown if the specified option is missing.</exception>
        protected static string GetRequiredOption(DBUtilityOptions pOptions, DBUtilityOption pOption)
        {
            if (pOptions == null)
            {
                throw new ArgumentNullException("pOptions");
            }

            string result = pOptions.GetOption(pOption);

            // An empty value counts as missing, just like an absent option.
            if (String.IsNullOrEmpty(result))
            {
                throw new DBUtilityException(
                    DBUtilityErrorType.InvalidCommandLineArguments,
                    String.Format(
                        CultureInfo.CurrentCulture,
                        DBUtilityStrings.MissingRequiredOptionErrorMessage,
                        pOption.GetCommandLineArgument()));
            }

            return result;
        }

        /// <summary>
        /// Constructs a connection string if one hasn't been explicitly set from command line options.
        /// </summary>
        protected void InitializeConnectionString()
        {
            // A connection string from the options is never replaced; one is built only when none
            // was set.
            if (ConnectionString == null)
            {
                ConnectionString = ConstructConnectionString();
                Logger.Debug("AbstractDatabaseProperties.InitializeConnectionString(): Constructed connection string: " + DisplayableConnectionString);
            }
            else
            {
                Logger.Debug("AbstractDatabaseProperties.InitializeConnectionString(): Connection string has already been constructed: " + DisplayableConnectionString);
            }
        }

        #endregion
    }
}
