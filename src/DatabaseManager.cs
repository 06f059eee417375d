using System.Data.Common;
using System.IO;
using log4net;

namespace DBUtility
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;

    using global::DBUtility.DatabaseHandler;
    using global::DBUtility.Exception;
    using global::DBUtility.Resources;
    using global::DBUtility.Upgrade;

    /// <summary>
    /// Manages database versions and upgrades.
    /// </summary>
    internal class DatabaseManager
    {
        #region Fields

        /// <summary>
        /// This is the name of a subfolder of the installer directory; TempDirectory appends it
        /// with a directory separator.
        /// </summary>
        public static readonly string RelativeEftTempDir = "Temp";

        private static readonly ILog Logger = LogManager.GetLogger(typeof (DatabaseManager));

        private readonly IDatabaseHandler _databaseHandler;

        private readonly DBUtilityOptions _options;
        /// <summary>
        /// The processor is created with the manager, and it supplies RequiredVersion, the value
        /// every state comparison is made against.
        /// </summary>
        private readonly UpgradeProcessor _upgradeProcessor = new UpgradeProcessor();

        /// <summary>
        /// This is null until ConnectToDatabaseServer succeeds and again after
        /// DisconnectFromDatabaseServer; the upgrade and preview methods assume it is connected.
        /// </summary>
        private DatabaseConnection _databaseConnection;

        #endregion

        #region Constructors and Finalizers

        /// <summary>
        /// Constructs a new instance of the <see cref="DatabaseManager"/> class.
        /// </summary>
        /// <param name="pDatabaseHandler">The database handler.</param>
        /// <param name="pOptions">Command line options used to configure this instance.</param>
        private DatabaseManager(IDatabaseHandler pDatabaseHandler, DBUtilityOptions pOptions)
        {
            // Until RefreshDatabaseState runs, the state is Unknown and the version is the initial
            // version.
            DatabaseState = DatabaseState.Unknown;
            CurrentVersion = DatabaseVersion.InitialVersion;
            _databaseHandler = pDatabaseHandler;
            _options = pOptions;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the current database version.
        /// </summary>
        public DatabaseVersion CurrentVersion { get; private set; }

        /// <summary>
        /// Gets the required database version.
        /// </summary>
        public DatabaseVersion RequiredVersion
        {
            get
            {
                return _upgradeProcessor.RequiredVersion;
            }
        }

        /// <summary>
        /// Gets or sets the database state.
        /// </summary>
        public DatabaseState DatabaseState { get; private set; }

        #endregion

        #region Non Public Properties

        /// <summary>
        /// Gets the scripts directory which contains SQL upgrade scripts.
        /// </summary>
        private string ScriptsDirectory
        {
            get
            {
                return ScriptsDirectoryResolver.ResolveScriptsDirectory(_options, _databaseHandler);
            }
        }

        /// <summary>
        /// Gets the installer directory which contains various resources used by legacy VB upgrade scripts.
        /// </summary>
        private string InstallerDirectory
        {
            get
            {
                return ResolveDirectoryOption(DBUtilityOption.InstallerDir);
            }
        }

        /// <summary>
        /// Gets the installation directory which contains various resources used by legacy VB upgrade scripts.
        /// </summary>
        private string InstallationDirectory
        {
            get
            {
                return ResolveDirectoryOption(DBUtilityOption.InstallationDir);
            }
        }

        /// <summary>
        /// Gets the AppData directory which contains various resources used by legacy VB upgrade scripts.
        /// </summary>
        private string AppDataDirectory
        {
            get
            {
                return ResolveDirectoryOption(DBUtilityOption.AppDataDir);
            }
        }

        /// <summary>
        /// Gets the backup directory where legacy VB upgrade scripts can store backup versions of files they modify.
        /// </summary>
        private string BackupDirectory
        {
            get
            {
                return ResolveDirectoryOption(DBUtilityOption.BackupDir);
            }
        }

        /// <summary>
        /// Gets the temp directory which can be used by legacy VB upgrade scripts for unzipping content, etc.
        /// </summary>
        private string TempDirectory
        {
            get
            {
                // If no installer directory is given, the current directory is used, so the temp
                // path becomes that directory plus "/Temp". A trailing separator is already
                // removed from the option, which avoids a double separator.
                return InstallerDirectory + Path.DirectorySeparatorChar + RelativeEftTempDir;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Constructs a new instance of the <see cref="DatabaseManager"/> class.
        /// </summary>
        /// <param name="pDatabaseHandler">The database handler.</param>
        /// <param name="pOptions">Command line options used to configure this instance.</param>
        /// <returns>A new instance of <see cref="DatabaseManager"/>.</returns>
        public static DatabaseManager NewInstance(IDatabaseHandler pDatabaseHandler, DBUtilityOptions pOptions)
        {
            return new DatabaseManager(pDatabaseHandler, pOptions);
        }

        /// <summary>
        /// Gets a user-friendly descriptive string for the current database state.
        /// </summary>
        /// <returns>A user-friendly descriptive string for the current database state.</returns>
        public string GetDatabaseStateAsDisplayString()
        {
            string state;
            switch (DatabaseState)
            {
                case DatabaseState.Error:
                    state = DBUtilityStrings.InErrorStateMessage;
                    break;
                case DatabaseState.Uninitialized:
                    state = DBUtilityStrings.InUninitializedStateMessage;
                    break;
                case DatabaseState.VersionOlder:
                    state = String.Format(
                        CultureInfo.CurrentCulture,
                        DBUtilityStrings.InOlderStateMessage,
                        CurrentVersion,
                        RequiredVersion);
                    break;
                case DatabaseState.VersionCurrent:
                    state = String.Format(
                        CultureInfo.CurrentCulture,
                        DBUtilityStrings.InCurrentStateMessage,
                        CurrentVersion);
                    break;
                case DatabaseState.VersionNewer:
                    state = String.Format(
                        CultureInfo.CurrentCulture,
                        DBUtilityStrings.InNewerStateMessage,
                        CurrentVersion,
                        RequiredVersion);
                    break;
                default:
                    state = "Unrecognized DatabaseState: " + DatabaseState;
                    break;
            }

            return state;
        }

        /// <summary>
        /// Determines if the current database is valid.
        /// </summary>
        /// <returns><c>true</c> if the current database is valid, or <c>false</c> otherwise.</returns>
        public bool IsDatabaseValid()
        {
            // Connecting also refreshes DatabaseState and CurrentVersion, so the connection can be
            // closed right away and the cached state used afterwards.
            ConnectToDatabaseServer();
            DisconnectFromDatabaseServer();

            string state = GetDatabaseStateAsDisplayString();

            switch (DatabaseState)
            {
                case DatabaseState.Error:
                    Logger.Error(state);
                    break;
                case DatabaseState.Uninitialized:
                    Logger.Error(state);
                    break;
                case DatabaseState.VersionOlder:
                    Logger.Warn(state);
                    break;
                case DatabaseState.VersionCurrent:
                    Logger.Info(state);
                    break;
                case DatabaseState.VersionNewer:
                    Logger.Error(state);
                    break;
                default:
                    Logger.Error(state);
                    break;
            }

            var deploy900DatabaseVersion = new DatabaseVersion("9.1.0.0");
            return this.DatabaseState == DatabaseState.VersionCurrent ||
                   (this.DatabaseState == DatabaseState.VersionNewer &&
                    this.CurrentVersion >= deploy900DatabaseVersion);
        }

        /// <summary>
        /// Performs an upgrade of the current database.
        /// </summary>
        public void UpgradeDatabase()
        {
            IUpgradeEnvironment environment = CreateUpgradeEnvironment();

            // After the upgrade, the state is read again from the database rather than assumed,
            // and the upgrade only counts as successful if the database now reports exactly the
            // required version.
            _upgradeProcessor.Upgrade(environment);

            RefreshDatabaseState();

            if (DatabaseState != DatabaseState.VersionCurrent)
            {
                throw new DBUtilityException(
                    DBUtilityErrorType.DatabaseUpgradeFailed,
                    DBUtilityStrings.InvalidStateAfterUpgradeErrorMessage);
            }

            Logger.Info(DBUtilityStrings.DatabaseUpgradeSucceeded);
        }

        /// <summary>
        /// Generates an upgrade script for upgrading the database from its current version to the required version.
        /// </summary>
        /// <param name="pScriptLog">The log to write the SQL scripts to.</param>
        public void GenerateUpgradeScript(ILog pScriptLog)
        {
            IUpgradeEnvironment environment = CreateUpgradeEnvironment();

            // Setting ScriptLog puts the connection into script mode, so the same upgrade steps
            // write their SQL to the log instead of running it. The ScriptLog stays set on this
            // connection afterwards.
            environment.DatabaseConnection.ScriptLog = pScriptLog;

            _upgradeProcessor.Upgrade(environment);
        }

        /// <summary>
        /// Performs a "Preview Database Upgrade" operation and writes all relevant information to the log,
        /// including a list of SQL statements which would be required to upgrade the database.
        /// </summary>
        /// <returns><c>true</c> if a prerequisite of the upgrade fails, or <c>false</c> otherwise.</returns>
        /// <exception cref="DBUtilityException">Thrown if the state of the database is currently unknown.</exception>
        public bool PreviewDatabaseUpgrade()
        {
            // The steps run in this order so that the state header is written first and the SQL
            // listing comes last. Each step after the first checks the state itself and is skipped
            // when the state does not apply.
            PreviewHandleDatabaseState();
            bool result = PreviewHandleVerifyStateForUpgrade();
            PreviewHandleDatabaseSize();
            PreviewHandleDatabaseAge();
            PreviewHandleUpgradeScript();
            return result;
        }

        /// <summary>
        /// Closes the database connection.
        /// </summary>
        public void DisconnectFromDatabaseServer()
        {
            // Only attempt to close the connection once
            if (_databaseConnection != null)
            {
                // If Close throws a DbException, the field stays non-null, so a later call will
                // try to close again.
                try
                {
                    _databaseConnection.Close();
                    _databaseConnection = null;
                    Logger.Info("Successfully disconnected from the database.");
                }
                catch (DbException e)
                {
                    Logger.Error("Failed to close the database connection.", e);
                }
            }
        }

        /// <summary>
        /// Connects the associated <see cref="IDatabaseHandler"/> to a database server.
        /// </summary>
        public void ConnectToDatabaseServer()
        {
            // The connection string may be null or empty; the provider override below is then
            // skipped.
            string connectionString = _databaseHandler.DatabaseProperties.ConnectionString;

            try
            {
                string providerName = _databaseHandler.DatabaseProperties.ProviderName;

                if (!String.IsNullOrEmpty(connectionString))
                {
                    // A connection string in ODBC or OLE DB style takes priority over the
                    // handler's provider name; ODBC is checked first when both kinds of keyword
                    // appear.
                    if ((connectionString.IndexOf("DSN=", StringComparison.OrdinalIgnoreCase) != -1) ||
                        (connectionString.IndexOf("DRIVER=", StringComparison.OrdinalIgnoreCase) != -1))
                    {
                        Logger.Debug(
                            "DatabaseManager.ConnectToDatabaseServer(): Connection string contains ODBC-style parameters, using ODBC provider.");

                        providerName = "System.Data.Odbc";
                    }
                    else if (connectionString.IndexOf("PROVIDER=", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        Logger.Debug(
                            "DatabaseManager.ConnectToDatabaseServer(): Connection string contains OLEDB-style parameters, using OLEDB provider.");

                        providerName = "System.Data.OleDB";
                    }
                }

                Logger.Info("Connecting to database using provider: " + providerName);
                // Any failure, including an unknown provider name or an error while opening, is
                // wrapped as DatabaseConnectionFailed, and the message shows the connection string
                // with the password masked.
                DbProviderFactory factory = DbProviderFactories.GetFactory(providerName);

                Logger.Info(
                    "Connecting to database using connection string: " +
                    _databaseHandler.DatabaseProperties.DisplayableConnectionString);
                DbConnection connection = factory.CreateConnection();
                connection.ConnectionString = connectionString;
                connection.Open();

                // The connection is stored only after Open succeeds, so a failed connect leaves
                // the previous value in place.
                _databaseConnection = new DatabaseConnection(_databaseHandler, factory, connection);
            }
            catch (System.Exception ex)
            {
                throw new DBUtilityException(
                    DBUtilityErrorType.DatabaseConnectionFailed,
                    String.Format(
                        CultureInfo.CurrentCulture,
                        DBUtilityStrings.DatabaseConnectionFailedErrorMessage,
                        _databaseHandler.DatabaseProperties.DisplayableConnectionString),
                    ex);
            }

            // This runs outside the try block, so a failure to read the version sets the Error
            // state instead of being reported as a connection failure.
            RefreshDatabaseState();
        }

        #endregion

        #region Non Public Methods

        /// <summary>
        /// Refreshes the state by querying the database.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="JQD - Alex says <If it ain't broke...>; we only want to catch exceptions we know how to deal with, but in all cases here we want to change the state to Error and write to the log.")]
        private void RefreshDatabaseState()
        {
            try
            {
                // The inner try separates a FormatException from other failures. Any other
                // exception, or a rethrown one, reaches the outer catch and sets the Error state.
                try
                {
                    // Attempt to load the database version (many types of exceptions can occur here)
                    CurrentVersion = DatabaseVersion.GetDatabaseVersion(_databaseConnection);
                }
                catch (FormatException fe)
                {
                    // Oracle databases may hold a version string in an unexpected format; treat them as current
                    if (_databaseHandler.DatabaseType != DatabaseType.Oracle)
                    {
                        // For every database type except Oracle, an unparsable version counts as
                        // an error.
                        throw;
                    }

                    Logger.Warn("The version string was in an unexpected format.", fe);
                    DatabaseState = DatabaseState.VersionCurrent;
                    // For Oracle, the method returns early and skips the initialization check and
                    // the Debug log, leaving CurrentVersion at its previous value.
                    return;
                }

                // The version is read before the initialization check, so CurrentVersion is
                // assigned even when the state ends up Uninitialized.
                if (DatabaseVersion.IsDatabaseInitialized(_databaseConnection))
                {
                    // The sign of CompareTo sets the state: a negative result means Older, a
                    // positive one Newer, and zero Current.
                    int versionCompare = CurrentVersion.CompareTo(_upgradeProcessor.RequiredVersion);

                    if (versionCompare < 0)
                    {
                        DatabaseState = DatabaseState.VersionOlder;
                    }
                    else if (versionCompare > 0)
                    {
                        DatabaseState = DatabaseState.VersionNewer;
                    }
                    else
                    {
                        DatabaseState = DatabaseState.VersionCurrent;
                    }
                }
                else
                {
                    DatabaseState = DatabaseState.Uninitialized;
                }
            }
            catch (System.Exception e)
            {
                Logger.Error("Failed to load database version information.", e);
                DatabaseState = DatabaseState.Error;
            }

            Logger.Debug(
                "DatabaseManager.RefreshDatabaseState(): Database version: " + CurrentVersion + ", Database state: " +
                DatabaseState);
        }

        /// <summary>
        /// Creates an upgrade environment based on the current instance of the <see cref="DatabaseManager"/>.
        /// </summary>
        /// <returns>An upgrade environment based on the current instance of the <see cref="DatabaseManager"/>.</returns>
        private IUpgradeEnvironment CreateUpgradeEnvironment()
        {
            // The directory properties are resolved each time from the options, or from the
            // current directory when an option is not given.
            var environment = new DefaultUpgradeEnvironment(
                _databaseConnection,
                _databaseHandler,
                CurrentVersion,
                RequiredVersion,
                ScriptsDirectory,
                InstallationDirectory,
                AppDataDirectory,
                TempDirectory,
                BackupDirectory);

            Logger.Debug("DatabaseManager.CreateUpgradeEnvironment(): Upgrade environment: " + environment);
            return environment;
        }

        /// <summary>
        /// Resolves directory settings against the command line arguments passed to the application.
        /// </summary>
        /// <param name="pOption">The <see cref="DBUtilityOption"/> to resolve.</param>
        /// <returns>The value of the specified option, or an appropriate default value if not present.</returns>
        private string ResolveDirectoryOption(DBUtilityOption pOption)
        {
            if (_options.HasOption(pOption))
            {
                string result = _options.GetOption(pOption);

                // Only one trailing separator is removed; for example "/inst//" becomes
                // "/inst/".
                if (result.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    result = result.Substring(0, result.Length - 1);
                }

                return result;
            }

            // Every directory option that is not given falls back to the process's working
            // directory at the time of the call.
            return System.IO.Directory.GetCurrentDirectory();
        }

        /// <summary>
        /// Handles all actions of <see cref="PreviewDatabaseUpgrade"/> necessary to report the current database state.
        /// </summary>
        private void PreviewHandleDatabaseState()
        {
            // The current and required versions are printed only for the Older, Current and Newer
            // states, where a version was actually read.
            bool reportVersion = false;
            switch (DatabaseState)
            {
                case DatabaseState.Error:
                    ScriptLog.Comment(
                        String.Format(
                            CultureInfo.CurrentCulture,
                            DBUtilityStrings.UpgradePreview_DatabaseState,
                            DBUtilityStrings.UpgradePreview_DatabaseState_Error));
                    break;
                case DatabaseState.Uninitialized:
                    ScriptLog.Comment(
                        String.Format(
                            CultureInfo.CurrentCulture,
                            DBUtilityStrings.UpgradePreview_DatabaseState,
                            DBUtilityStrings.UpgradePreview_DatabaseState_Uninitialized));
                    break;
                case DatabaseState.VersionOlder:
                    {
                        ScriptLog.Comment(
                            String.Format(
                                CultureInfo.CurrentCulture,
                                DBUtilityStrings.UpgradePreview_UpgradeWarning1));
                        ScriptLog.Comment(
                            String.Format(
                                CultureInfo.CurrentCulture,
                                DBUtilityStrings.UpgradePreview_UpgradeWarning2));
                        ScriptLog.Comment(string.Empty);
                        ScriptLog.Comment(
                            String.Format(
                                CultureInfo.CurrentCulture,
                                DBUtilityStrings.UpgradePreview_UpgradeWarning3));
                        ScriptLog.Comment(string.Empty);
                        ScriptLog.Comment(
                            String.Format(
                                CultureInfo.CurrentCulture,
                                DBUtilityStrings.UpgradePreview_DatabaseState,
                                DBUtilityStrings.UpgradePreview_DatabaseState_Older));
                        reportVersion = true;
                        break;
                    }
                case DatabaseState.VersionCurrent:

                    ScriptLog.Comment(
                        String.Format(
                            CultureInfo.CurrentCulture,
                            DBUtilityStrings.UpgradePreview_DatabaseState,
                            DBUtilityStrings.UpgradePreview_DatabaseState_Current));
                    reportVersion = true;
                    break;
                case DatabaseState.VersionNewer:
                    ScriptLog.Comment(
                        String.Format(
                            CultureInfo.CurrentCulture,
                            DBUtilityStrings.UpgradePreview_DatabaseState,
                            DBUtilityStrings.UpgradePreview_DatabaseState_Newer));
                    reportVersion = true;
                    break;
                default:
                    // The Unknown state, before any refresh, ends up here, so a preview must
                    // follow a successful connect.
                    throw new DBUtilityException(
                        DBUtilityErrorType.GeneralError,
                        "Unrecognized DatabaseState: " + DatabaseState);
            }

            if (reportVersion)
            {
                ScriptLog.Comment(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        DBUtilityStrings.UpgradePreview_DatabaseVersion_Current,
                        CurrentVersion));
                ScriptLog.Comment(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        DBUtilityStrings.UpgradePreview_DatabaseVersion_Required,
                        RequiredVersion));
            }
        }

        /// <summary>
        /// Handles all actions of <see cref="PreviewDatabaseUpgrade"/> necessary to report on the database size.
        /// </summary>
        private void PreviewHandleDatabaseSize()
        {
            // The size is reported only for Older or Current databases. When the handler cannot
            // give a size, its fallback text is shown instead.
            if (!DatabaseState.VersionOlder.Equals(DatabaseState) && !DatabaseState.VersionCurrent.Equals(DatabaseState))
            {
                Logger.Debug(
                    "DatabaseManager.PreviewHandleDatabaseSize(): Database is not in the \"Older\" or \"Current\" state, skipping.");
                return;
            }

            Tuple<Utilities.DatabaseSize, string> maxSize = _databaseHandler.ResolveDatabaseSize(_databaseConnection);
            string sizeMessage = string.Format(
                CultureInfo.CurrentCulture,
                DBUtilityStrings.UpgradePreview_DatabaseSize,
                maxSize.Item1 == null ? maxSize.Item2 : maxSize.Item1.ToString());

            ScriptLog.Comment(string.Empty);
            ScriptLog.Comment(sizeMessage);
        }
        
        /// <summary>
        /// Handles all actions of <see cref="PreviewDatabaseUpgrade"/> necessary to report on the oldest transaction.
        /// </summary>
        private void PreviewHandleDatabaseAge()
        {
            if (!DatabaseState.VersionOlder.Equals(DatabaseState) && !DatabaseState.VersionCurrent.Equals(DatabaseState))
            {
                Logger.Debug(
                    "DatabaseManager.PreviewHandleDatabaseAge(): Database is not in the \"Older\" or \"Current\" state, skipping.");
                return;
            }

            // Item1 is null when no date is available; Item2 then supplies the text. The "D"
            // format writes a long date in the current culture.
            Tuple<DateTime?, string> oldestTransaction = _databaseHandler.ResolveOldestTransaction(_databaseConnection);
            string ageMessage = string.Format(
                CultureInfo.CurrentCulture,
                DBUtilityStrings.UpgradePreview_OldestTransaction,
                oldestTransaction.Item1 == null
                    ? oldestTransaction.Item2
                    : oldestTransaction.Item1.Value.ToString("D", CultureInfo.CurrentCulture));

            ScriptLog.Comment(string.Empty);
            ScriptLog.Comment(ageMessage);
        }

        /// <summary>
        /// Handles all actions of <see cref="PreviewDatabaseUpgrade"/> necessary to verify the current state of the database and confirm that the user can proceed.
        /// </summary>
        /// <returns><c>true</c> if a prerequisite fails, or <c>false</c> otherwise.</returns>
        private bool PreviewHandleVerifyStateForUpgrade()
        {
            // For Error, Uninitialized or Newer databases, the preview returns false without
            // checking the user or the upgrade state.
            if (!DatabaseState.VersionOlder.Equals(DatabaseState) && !DatabaseState.VersionCurrent.Equals(DatabaseState))
            {
                Logger.Debug(
                    "DatabaseManager.PreviewHandleVerifyStateForUpgrade(): Database is not in the \"Older\" or \"Current\" state, skipping.");
                return false;
            }

            // Both checks give true on a failure and always run; the results are combined with OR,
            // so the preview fails if either check fails.
            bool result = _databaseHandler.ValidateCurrentUser(_databaseConnection, CurrentVersion);

            IUpgradeEnvironment environment = CreateUpgradeEnvironment();
            // Script mode is switched on here before the verify step, so any SQL the verify step
            // issues through ExecuteNonQuery is logged rather than executed.
            environment.DatabaseConnection.ScriptLog = ScriptLog.Log;

            result |= _upgradeProcessor.VerifyStateForUpgrade(environment);

            return result;
        }

        /// <summary>
        /// Handles all actions of <see cref="PreviewDatabaseUpgrade"/> necessary to determine what steps would
        /// be required for the database to be upgraded.
        /// </summary>
        private void PreviewHandleUpgradeScript()
        {
            // The SQL listing is produced only for Older databases; a Current database has no
            // upgrade steps to show.
            if (!DatabaseState.VersionOlder.Equals(DatabaseState))
            {
                Logger.Debug(
                    "DatabaseManager.PreviewHandleUpgradeScript(): Database is not in the \"Older\" state, skipping.");
                return;
            }

            ScriptLog.Comment(string.Empty);
            ScriptLog.Comment(DBUtilityStrings.UpgradePreview_SQLCommands);
            ScriptLog.Comment(string.Empty);
            GenerateUpgradeScript(ScriptLog.Log);
        }

        #endregion
    }
}
