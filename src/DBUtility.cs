/*
 * Runs a command-line tool that checks a database's version, upgrades its schema, or writes
 * create, upgrade or preview scripts, and reports the outcome as a DBUtilityErrorType. Process
 * calls SubprocessWrapper, which runs Subprocess and turns every exception into an error type
 * after HandleException logs it, writes the error file and may print usage. Subprocess sets up
 * console logging and parses the arguments into DBUtilityOptions. It then configures verbose and
 * file logging, and HandleAction dispatches to one handler per action. The instance fields carry
 * state from Subprocess to the later steps: the pause flag to Process, and the help flag, action
 * and error file name to HandleException.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using DBUtility.DatabaseHandler;
using DBUtility.Exception;
using DBUtility.Resources;
using DBUtility.Utilities;
using Kajabity.Tools.Java;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using ParseException = Kajabity.Tools.Java.ParseException;

namespace DBUtility
{
    /// <summary>
    /// Provides a facility to create, upgrade, and check the state of a database.
    /// </summary>
    internal class DBUtility
    {
        #region Constants

        /// <summary>
        /// Name given to the rolling file appender that InitializeLogging adds.
        /// </summary>
        private const string AppenderName = "dbutility-file-appender";
        /// <summary>
        /// Console lines carry only the message and a newline, while the file pattern adds an ISO
        /// 8601 timestamp and a padded level.
        /// </summary>
        private const string ConsoleLayoutPattern = "%m%n";
        private const string FileLayoutPatern = "%d{ISO8601} %-5p %m%n";
        /// <summary>
        /// The log file rolls over at DefaultMaxFileSize and keeps at most this many backups.
        /// </summary>
        private const int DefaultMaxBackupIndex = 10;
        private const string DefaultMaxFileSize = "10MB";

        #endregion Constants

        #region Fields

        private static readonly ILog Logger = LogManager.GetLogger(typeof(DBUtility));

        /// <summary>
        /// Set by Subprocess; when true, HandleException shows usage without logging the
        /// command-line error or writing the error file.
        /// </summary>
        private bool _helpOptionSpecified;
        /// <summary>
        /// Read by Process after the run; it stays false if argument parsing throws before
        /// Subprocess records it.
        /// </summary>
        private bool _pauseOptionSpecified;
        /// <summary>
        /// Selects the action-specific usage text in DisplayUsage.
        /// </summary>
        private DBUtilityAction _currentAction;

        /// <summary>
        /// Guard flags that let each appender be added at most once per instance.
        /// </summary>
        private bool _fileLoggingInitialized;
        private bool _consoleLoggingInitialized;
        /// <summary>
        /// Null means no error file was requested, and WriteLastError then does nothing.
        /// </summary>
        private string _errorFilename;

        /// <summary>
        /// Kept so EnableVerboseLogging can lower its threshold after the appender has been
        /// attached.
        /// </summary>
        private ConsoleAppender _consoleAppender;

        #endregion Fields

        /// <summary>
        /// Provides a wrapper the to main process of this code that is easy to test which
        /// also returns a specific error type.
        /// </summary>
        /// <param name="pArgs">the arguments</param>
        /// <returns>the type of any error that was thrown</returns>
        public DBUtilityErrorType Process(string[] pArgs)
        {
            // The pause comes after all error handling, so the error and usage output are on
            // screen before the prompt.
            DBUtilityErrorType returnCode = SubprocessWrapper(pArgs);

            if (_pauseOptionSpecified)
            {
                Pause();
            }

            return returnCode;
        }

        /// <summary>
        /// Provides a facility to test all of the code which would otherwise be in the main method.
        /// This will execute and handle any exceptions, and return the error type that occurred.
        /// </summary>
        /// <param name="pArgs">the arguments</param>
        /// <returns>the type of any error that was thrown</returns>
        public DBUtilityErrorType SubprocessWrapper(string[] pArgs)
        {
            try
            {
                Subprocess(pArgs);
                return DBUtilityErrorType.Success;
            }
            catch (DBUtilityException dbuException)
            {
                HandleException(dbuException);
                return dbuException.ErrorType;
            }
            catch (System.Exception e)
            {
                // Any other exception is wrapped as GeneralError with the original as its inner
                // exception, so HandleException can show both messages.
                HandleException(new DBUtilityException(DBUtilityErrorType.GeneralError, DBUtilityStrings.UnhandledExceptionErrorMessage, e));
                return DBUtilityErrorType.GeneralError;
            }
        }

        private static void HandleAction(DBUtilityOptions pOptions)
        {
            Logger.Debug("DBUtility.HandleAction(): Handling action: " + pOptions.GetDBUtilityAction());

            // GetDBUtilityAction parses the action text again here and throws
            // InvalidCommandLineArguments for text that names no action.
            switch (pOptions.GetDBUtilityAction())
            {
                case DBUtilityAction.CheckVersion:
                    HandleActionCheckVersion(pOptions);
                    break;

                case DBUtilityAction.UpgradeSchema:
                    HandleActionUpgradeSchema(pOptions);
                    break;

                case DBUtilityAction.CreateScript:
                    HandleActionCreateScript(pOptions);
                    break;

                case DBUtilityAction.UpgradeScript:
                    HandleActionUpgradeScript(pOptions);
                    break;

                case DBUtilityAction.UpgradePreview:
                    HandleActionUpgradePreview(pOptions);
                    break;

                // Reached when the action option is present but has an empty value, since
                // Subprocess has already checked that the option exists and GetDBUtilityAction
                // maps an empty value to None.
                case DBUtilityAction.None:
                    throw new DBUtilityException(DBUtilityErrorType.InvalidCommandLineArguments,
                                                 string.Format(
                                                     CultureInfo.CurrentCulture,
                                                     DBUtilityStrings.MissingRequiredOptionErrorMessage,
                                                     DBUtilityOption.Action.GetCommandLineArgument()));
                default:
                    throw new DBUtilityException(DBUtilityErrorType.GeneralError, "Unhandled Action: " + pOptions.GetDBUtilityAction());
            }
        }

        /// <summary>
        /// Reads the state without the explicit connect and disconnect the other database actions
        /// use, then records it. The recorded state comes from manager.DatabaseState, not from the
        /// return value of IsDatabaseValid.
        /// </summary>
        private static void HandleActionCheckVersion(DBUtilityOptions pOptions)
        {
            Logger.Info(DBUtilityStrings.CheckingVersionMessage);

            IDatabaseHandler handler = ResolveDatabaseHandler(pOptions);
            handler.InitializeProperties(pOptions);

            DatabaseManager manager = DatabaseManager.NewInstance(handler, pOptions);
            manager.IsDatabaseValid();

            RecordDatabaseState(pOptions, manager.DatabaseState, false);
        }

        /// <summary>
        /// Applies an upgrade only when the database is older than required. ProcessDatabaseState
        /// throws for the error, uninitialized and newer states, and a current database is left as
        /// it is.
        /// </summary>
        private static void HandleActionUpgradeSchema(DBUtilityOptions pOptions)
        {
            Logger.Info(DBUtilityStrings.UpgradingSchemaMessage);

            IDatabaseHandler handler = ResolveDatabaseHandler(pOptions);
            handler.InitializeProperties(pOptions);

            DatabaseManager manager = DatabaseManager.NewInstance(handler, pOptions);
            manager.ConnectToDatabaseServer();

            try
            {
                ProcessDatabaseState(manager);

                if (DatabaseState.VersionOlder.Equals(manager.DatabaseState))
                {
                    manager.UpgradeDatabase();
                }
            }
            finally
            {
                // The connection is released even when the state check or the upgrade throws.
                manager.DisconnectFromDatabaseServer();
            }

            // Reached only when no step threw, and records the state as the manager holds it after
            // the upgrade.
            RecordDatabaseState(pOptions, manager.DatabaseState, false);
        }

        /// <summary>
        /// Builds a full create script from SQL files without connecting to a database, so handler
        /// properties are not initialized here.
        /// </summary>
        private static void HandleActionCreateScript(DBUtilityOptions pOptions)
        {
            Logger.Info(DBUtilityStrings.GenerateCreateScriptMessage);

            // The script file must be named and must not exist yet, so an earlier script is never
            // overwritten.
            CheckRequiredOption(pOptions, DBUtilityOption.ScriptFile);
            string scriptFile = pOptions.GetOption(DBUtilityOption.ScriptFile);

            IDatabaseHandler handler = ResolveDatabaseHandler(pOptions);
            string scriptsDirectory = ScriptsDirectoryResolver.ResolveScriptsDirectory(pOptions, handler);

            if (File.Exists(scriptFile))
            {
                throw new DBUtilityException(
                    DBUtilityErrorType.GeneralError,
                    string.Format(
                        CultureInfo.CurrentCulture,
                        DBUtilityStrings.ScriptFileAlreadyExistsErrorMessage, scriptFile));
            }

            // The files run in this fixed order, so tables exist before the keys, indexes,
            // procedures and views that a later file defines.
            string[] executionOrder =
            {
                "create_1_tables.sql",
                "create_2_primary_keys.sql",
                "create_3_foreign_keys.sql",
                "create_4_indexes.sql",
                "create_5_sprocs.sql",
                "create_6_views.sql"
            };

            try
            {
                using (ScriptCreationExecutor scriptCreationExecutor = new ScriptCreationExecutor(scriptFile, handler))
                {
                    foreach (string file in executionOrder)
                    {
                        // Each name is appended directly to scriptsDirectory with no separator
                        // inserted, so the resolved directory must end with one.
                        scriptCreationExecutor.ExecuteSqlFile(scriptsDirectory + file);
                    }
                }
            }
            catch (System.Exception)
            {
                // The catch sits outside the using block, so the executor is disposed before the
                // partly written script is deleted and the exception rethrown. The existence check
                // above means the deleted file is one this run created.
                if (File.Exists(scriptFile))
                {
                    File.Delete(scriptFile);
                }
                throw;
            }
        }

        /// <summary>
        /// Checks the manager's current state. Error, Uninitialized and VersionNewer throw
        /// DatabaseInErrorState. VersionOlder logs a warning with the current and required
        /// versions, VersionCurrent logs at info, and any other value is a GeneralError.
        /// </summary>
        private static void ProcessDatabaseState(DatabaseManager pDatabaseManager)
        {
            string message;

            switch (pDatabaseManager.DatabaseState)
            {
                case DatabaseState.Error:
                    throw new DBUtilityException(DBUtilityErrorType.DatabaseInErrorState, DBUtilityStrings.InErrorStateMessage);

                case DatabaseState.Uninitialized:
                    throw new DBUtilityException(DBUtilityErrorType.DatabaseInErrorState, DBUtilityStrings.InUninitializedStateMessage);

                case DatabaseState.VersionOlder:
                    message = string.Format(
                                CultureInfo.CurrentCulture,
                                DBUtilityStrings.InOlderStateMessage,
                                pDatabaseManager.CurrentVersion,
                                pDatabaseManager.RequiredVersion);
                    Logger.Warn(message);
                    break;

                case DatabaseState.VersionCurrent:
                    message = string.Format(
                                CultureInfo.CurrentCulture,
                                DBUtilityStrings.InCurrentStateMessage, pDatabaseManager.CurrentVersion);
                    Logger.Info(message);
                    break;

                case DatabaseState.VersionNewer:
                    throw new DBUtilityException(DBUtilityErrorType.DatabaseInErrorState,
                                                string.Format(
                                                    CultureInfo.CurrentCulture,
                                                    DBUtilityStrings.InNewerStateMessage, pDatabaseManager.CurrentVersion, pDatabaseManager.RequiredVersion));

                default:
                    throw new DBUtilityException(DBUtilityErrorType.GeneralError, "Unhandled DatabaseState: " + pDatabaseManager.DatabaseState);
            }
        }

        /// <summary>
        /// Works like the schema upgrade but writes the upgrade steps to the script log instead of
        /// applying them. For a current database nothing is generated, but the state is still
        /// recorded.
        /// </summary>
        private static void HandleActionUpgradeScript(DBUtilityOptions pOptions)
        {
            Logger.Info(DBUtilityStrings.GenerateUpgradeScriptMessage);

            CheckRequiredOption(pOptions, DBUtilityOption.ScriptFile);
            string scriptFile = pOptions.GetOption(DBUtilityOption.ScriptFile);

            if (File.Exists(scriptFile))
            {
                throw new DBUtilityException(
                    DBUtilityErrorType.GeneralError,
                    string.Format(
                        CultureInfo.CurrentCulture,
                        DBUtilityStrings.ScriptFileAlreadyExistsErrorMessage, scriptFile));
            }

            // The script log is opened on the script file before any database work, and only after
            // the check that the file does not exist.
            ScriptLog.Initialize(scriptFile);

            IDatabaseHandler handler = ResolveDatabaseHandler(pOptions);
            handler.InitializeProperties(pOptions);

            DatabaseManager manager = DatabaseManager.NewInstance(handler, pOptions);
            manager.ConnectToDatabaseServer();

            try
            {
                ProcessDatabaseState(manager);

                if (DatabaseState.VersionOlder.Equals(manager.DatabaseState))
                {
                    manager.GenerateUpgradeScript(ScriptLog.Log);
                }
            }
            finally
            {
                manager.DisconnectFromDatabaseServer();
            }

            RecordDatabaseState(pOptions, manager.DatabaseState, false);
        }

        /// <summary>
        /// Unlike the other database actions, no ProcessDatabaseState check runs here, so a preview
        /// is attempted in any state. The flag that PreviewDatabaseUpgrade returns is recorded with
        /// the state.
        /// </summary>
        private static void HandleActionUpgradePreview(DBUtilityOptions pOptions)
        {
            Logger.Info(DBUtilityStrings.UpgradePreviewMessage);

            CheckRequiredOption(pOptions, DBUtilityOption.ScriptFile);
            string scriptFile = pOptions.GetOption(DBUtilityOption.ScriptFile);

            if (File.Exists(scriptFile))
            {
                throw new DBUtilityException(
                    DBUtilityErrorType.GeneralError,
                    string.Format(
                        CultureInfo.CurrentCulture,
                        DBUtilityStrings.ScriptFileAlreadyExistsErrorMessage, scriptFile));
            }

            ScriptLog.Initialize(scriptFile);

            IDatabaseHandler handler = ResolveDatabaseHandler(pOptions);
            handler.InitializeProperties(pOptions);

            DatabaseManager manager = DatabaseManager.NewInstance(handler, pOptions);
            manager.ConnectToDatabaseServer();

            // Declared outside the try so the value is still available after the finally block
            // disconnects.
            bool hasPrerequisitesFailure;
            try
            {
                hasPrerequisitesFailure = manager.PreviewDatabaseUpgrade();
            }
            finally
            {
                manager.DisconnectFromDatabaseServer();
            }

            RecordDatabaseState(pOptions, manager.DatabaseState, hasPrerequisitesFailure);
        }

        /// <summary>
        /// Does nothing unless a result file option is given; otherwise any existing file is
        /// replaced. It holds two keys in Java properties format: DatabaseState as the enum's
        /// integer value in invariant culture (a state whose value is 2 is written as "2") and
        /// HasPrerequisitesFailure as "True" or "False".
        /// </summary>
        private static void RecordDatabaseState(DBUtilityOptions pOptions, DatabaseState pDatabaseState, bool pHasPrerequisitesFailure)
        {
            if (!pOptions.HasOption(DBUtilityOption.ResultFile))
            {
                Logger.Debug("DBUtility.RecordDatabaseState(): No result file specified on command line, database state will not be recorded.");
                return;
            }

            string resultFile = pOptions.GetOption(DBUtilityOption.ResultFile);
            if (File.Exists(resultFile))
            {
                Logger.Debug("DBUtility.RecordDatabaseState(): Deleting existing result file: " + resultFile);
                File.Delete(resultFile);
            }

            JavaProperties properties = new JavaProperties();
            properties.SetProperty("DatabaseState", ((int) pDatabaseState).ToString(CultureInfo.InvariantCulture));
            properties.SetProperty("HasPrerequisitesFailure", pHasPrerequisitesFailure.ToString());

            using (FileStream outStream = new FileStream(resultFile, FileMode.Create))
            {
                properties.Store(outStream, null);
            }

            Logger.Debug("DBUtility.RecordDatabaseState(): Recorded database state to result file: " + resultFile);
        }

        #region Utility Methods

        /// <summary>
        /// Checks presence only, so an option given with an empty value passes.
        /// </summary>
        private static void CheckRequiredOption(DBUtilityOptions pOptions, DBUtilityOption pOption)
        {
            if (!pOptions.HasOption(pOption))
            {
                throw new DBUtilityException(DBUtilityErrorType.InvalidCommandLineArguments,
                                             string.Format(
                                                 CultureInfo.CurrentCulture,
                                                 DBUtilityStrings.MissingRequiredOptionErrorMessage,
                                                 pOption.GetCommandLineArgument()));
            }
        }

        /// <summary>
        /// Parses the required database type option ignoring case; text that names no type becomes
        /// InvalidCommandLineArguments, with the parse exception as its inner exception.
        /// </summary>
        private static DatabaseType ResolveDatabaseType(DBUtilityOptions pOptions)
        {
            CheckRequiredOption(pOptions, DBUtilityOption.DatabaseType);

            DatabaseType type;
            string typeOption = pOptions.GetOption(DBUtilityOption.DatabaseType);

            try
            {
                type = (DatabaseType)Enum.Parse(typeof(DatabaseType), typeOption, true);
            }
            catch (System.Exception e)
            {
                throw new DBUtilityException(DBUtilityErrorType.InvalidCommandLineArguments,
                    string.Format(CultureInfo.CurrentCulture,
                        DBUtilityStrings.InvalidTypeErrorMessage, typeOption, DBUtilityOption.DatabaseType.GetCommandLineArgument()),
                    e);
            }

            Logger.Debug("DBUtility.ResolveDatabaseType(): Resolved database type: " + type);

            return type;
        }

        /// <summary>
        /// Every database action resolves its handler through here, so a missing or unknown type
        /// fails before any connection is made.
        /// </summary>
        private static IDatabaseHandler ResolveDatabaseHandler(DBUtilityOptions pOptions)
        {
            DatabaseType databaseType = ResolveDatabaseType(pOptions);
            return DatabaseHandlerFactory.GetDatabaseHandler(databaseType);
        }

        private static void Pause()
        {
            Console.WriteLine(DBUtilityStrings.ConsolePausePrompt);
            // Passing true keeps the pressed key from being echoed to the console.
            Console.ReadKey(true);
        }

        #endregion Utility Methods

        /// <summary>
        /// Console logging comes first so that parse errors reach the console. The pause flag and
        /// error file name are saved before the help, argument and action checks, so Process and
        /// HandleException can use them when those checks throw.
        /// </summary>
        private void Subprocess(string[] pArgs)
        {
            // Setup the console log.
            InitializeConsoleLog();

            CommandLineParser parser = new CommandLineParser();

            parser.Parse(pArgs);

            DBUtilityOptions options = parser.DBUtilityOptions;

            if (options.HasOption(DBUtilityOption.Verbose))
            {
                // Verbose mode is applied before the log file is added, but only the console
                // threshold is changed; the file appender has its own ALL threshold.
                EnableVerboseLogging();
            }

            _pauseOptionSpecified = options.HasOption(DBUtilityOption.Pause);

            if (options.HasOption(DBUtilityOption.LogFile))
            {
                InitializeLogging(options.GetOption(DBUtilityOption.LogFile));
            }

            if (options.HasOption(DBUtilityOption.ErrorFile))
            {
                _errorFilename = options.GetOption(DBUtilityOption.ErrorFile);
                Logger.Debug("DBUtility.Subprocess(): Error file: " + _errorFilename);
            }

            Logger.Debug("DBUtility.Subprocess(): Current action option: " + options.GetOption(DBUtilityOption.Action));

            // Stored before the help and no-arguments check so that DisplayUsage can show the
            // usage for the action named on the command line.
            _currentAction = options.GetDBUtilityAction();
            Logger.Debug("DBUtility.Subprocess(): Resolved action: " + _currentAction);

            _helpOptionSpecified = options.HasOption(DBUtilityOption.Help);

            // An empty argument list and the help option both end here as an
            // InvalidCommandLineArguments error, which HandleException turns into a usage display.
            // With help given, no error is logged or written.
            if (pArgs.Length == 0 || _helpOptionSpecified)
            {
                throw new DBUtilityException(DBUtilityErrorType.InvalidCommandLineArguments, DBUtilityStrings.NoArgumentsErrorMessage);
            }

            CheckRequiredOption(options, DBUtilityOption.Action);

            HandleAction(options);
        }

        /// <summary>
        /// Builds one message from the exception and, when present, its inner exception's message
        /// through ExceptionSubmessageLogFormat. Command-line errors print usage, and unless help
        /// was requested they are first logged and written to the error file. All other errors are
        /// only logged at error level and written to the error file. The full exception goes to the
        /// debug log in every case.
        /// </summary>
        private void HandleException(DBUtilityException pException)
        {
            string message = pException.Message;
            string submessage = null;
            if (pException.InnerException != null)
            {
                submessage = pException.InnerException.Message;
            }

            string exceptionText = message;
            if (submessage != null)
            {
                exceptionText = string.Format(
                    CultureInfo.CurrentCulture,
                    DBUtilityStrings.ExceptionSubmessageLogFormat, message, submessage);
            }

            Logger.Debug(exceptionText, pException);

            if (DBUtilityErrorType.InvalidCommandLineArguments.Equals(pException.ErrorType))
            {
                if (!_helpOptionSpecified)
                {
                    Console.WriteLine();

                    Logger.Error(exceptionText);

                    WriteLastError(exceptionText);
                }

                Console.WriteLine();
                DisplayUsage();
                Console.WriteLine();
            }
            else
            {
                Console.WriteLine();

                Logger.Error(exceptionText);
                WriteLastError(exceptionText);
            }
        }

        /// <summary>
        /// Replaces the error file with a single message line; a failed delete or write is logged
        /// and swallowed, so it does not hide the error being reported.
        /// </summary>
        private void WriteLastError(string pError)
        {
            if (_errorFilename == null)
            {
                Logger.Debug("DBUtility.WriteLastError(): Error file is not set, skipping error file write.");
                return;
            }

            // Delete the file if it already exists.
            FileInfo errorFile = new FileInfo(_errorFilename);
            if (errorFile.Exists)
            {
                Logger.Debug("DBUtility.WriteLastError(): Removing existing error file \"" + errorFile.FullName + "\"");
                try
                {
                    errorFile.Delete();
                }
                catch (System.Exception e)
                {
                    Logger.Error("Failed to delete existing error file \"" + errorFile.FullName + "\"", e);
                    // If the old file cannot be deleted, nothing new is written.
                    return;
                }
            }

            // A file that cannot be created, for example in a missing directory, is logged like a
            // failed write, so the error itself is still reported.
            try
            {
                using (StreamWriter sw = new StreamWriter(_errorFilename))
                {
                    sw.WriteLine(pError);
                }
            }
            catch (System.Exception e)
            {
                Logger.Error("Failed to write error \"" + pError + "\" to error file \"" + errorFile.FullName + "\"", e);
            }
        }

        /// <summary>
        /// Looks up the usage text under "Usage_" plus the action name, for example
        /// "Usage_CheckVersion". It fills {0} with the executable's file name and {1} with the
        /// assembly version. With no such resource it logs an error and prints nothing.
        /// </summary>
        private void DisplayUsage()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            ResourceManager resourceManager = new ResourceManager("DBUtility.Resources.DBUtilityStrings", assembly);

            string key = string.Format(CultureInfo.InvariantCulture, "Usage_{0}", _currentAction);

            string usage = resourceManager.GetString(key);
            if (usage == null)
            {
                Logger.Error("Failed to locate usage resource for key: " + key);
                return;
            }

            Version version = assembly.GetName().Version;
            string executableName = Path.GetFileName(assembly.Location);

            Console.Write(usage, executableName, version);
        }

        private void EnableVerboseLogging()
        {
            Logger.Debug("Enabling verbose logging.");

            if (_consoleAppender == null)
            {
                // Subprocess always initializes the console log first, so this branch only guards
                // other call orders.
                Logger.Error("EnableVerboseLogging: Called before console appender initialized.");
                return;
            }

            Hierarchy rootLogger = (Hierarchy)LogManager.GetRepository();

            // The root level is already ALL from InitializeConsoleLog, so lowering the console
            // threshold from INFO to ALL is enough to show debug output.
            _consoleAppender.Threshold = rootLogger.LevelMap["ALL"];
        }

        private void InitializeConsoleLog()
        {
            if (_consoleLoggingInitialized)
            {
                Logger.Debug("DBUtility.InitializeConsoleLog(): Console logging is already initialized...");
                return;
            }

            _consoleLoggingInitialized = true;

            Hierarchy rootLogger = (Hierarchy)LogManager.GetRepository();

            log4net.Repository.Hierarchy.Logger root = rootLogger.Root;

            // The root accepts every level, so each appender's threshold alone decides what it
            // writes; the console shows INFO and above until verbose mode lowers it.
            root.Level = rootLogger.LevelMap["ALL"];

            _consoleAppender = new ConsoleAppender
                                   {
                                       Layout = new PatternLayout(ConsoleLayoutPattern),
                                       Threshold = rootLogger.LevelMap["INFO"]
                                   };

            root.AddAppender(_consoleAppender);

            // A repository configured in code must be marked as configured, or it logs nothing.
            rootLogger.Configured = true;
        }

        /// <summary>
        /// Adds a rolling file appender that writes every level to the given path, made absolute
        /// against the current directory. It appends to an existing file and rolls at 10MB, keeping
        /// up to 10 backups.
        /// </summary>
        private void InitializeLogging(string pLogFile)
        {
            if (pLogFile == null)
            {
                Logger.Error("pLogFile == null");
                return;
            }

            if (_fileLoggingInitialized)
            {
                Logger.Debug("File logging has already been initialized...");
                return;
            }

            _fileLoggingInitialized = true;

            Hierarchy rootLogger = (Hierarchy)LogManager.GetRepository();

            log4net.Repository.Hierarchy.Logger root = rootLogger.Root;

            // Build a rolling file appender programmatically.
            RollingFileAppender roller = new RollingFileAppender
                                             {
                                                 Name = AppenderName,
                                                 Layout = new PatternLayout(FileLayoutPatern),
                                                 Threshold = rootLogger.LevelMap["ALL"],
                                                 AppendToFile = true,
                                                 File = Path.GetFullPath(pLogFile),
                                                 MaxSizeRollBackups = DefaultMaxBackupIndex,
                                                 MaximumFileSize = DefaultMaxFileSize
                                             };

            // log4net applies the configured properties and opens the file only in
            // ActivateOptions, so this call must come before the appender is attached.
            roller.ActivateOptions();

            root.AddAppender(roller);
        }
    }
}
