using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace DBUtility
{
    /// <summary>
    /// Provides the logger utility class for user messages and script files.
    /// </summary>
    public static class ScriptLog
    {
        /// <summary>
        /// The logger name must match ScriptLogName, since the appender is attached to this logger
        /// instance.
        /// </summary>
        private static readonly ILog ScriptLogger = LogManager.GetLogger(ScriptLogName);
        private static readonly ILog Logger = LogManager.GetLogger(typeof (ScriptLog));
        private const string ScriptLogName = "SCRIPT_LOG";
        private const string AppenderName = "dbutility-script-appender";
        /// <summary>
        /// Each message is written alone on its own line with no level or timestamp, so the file
        /// reads as a runnable script.
        /// </summary>
        private const string FileLayoutPattern = "%message%newline";
        private static bool _initialized;

        public static ILog Log
        {
            get { return ScriptLogger; }
        }

        /// <summary>
        /// Initializes the log file from a definable root directory for executing upgrade scripts on the DB.
        /// </summary>
        /// <param name="pFileName">The path and file name of the log file.</param>
        public static void Initialize(string pFileName)
        {
            // A null file name leaves the script log unconfigured, and messages sent to it reach
            // only whatever appenders log4net already has.
            if (null == pFileName)
            {
                Logger.Error("pFileName == null");
                return;
            }

            // Only the first successful call takes effect; later file names are ignored, which
            // prevents a second appender writing duplicate lines.
            if (_initialized)
            {
                Logger.Debug("ScriptLog.Initialize(): Upgrade preview log has already been initialized...");
                return;
            }

            _initialized = true;

            // Create a root appender for the logger
            Hierarchy lHierarchy = (Hierarchy) LogManager.GetRepository();

            // Configure the file appender; log4net would take a relative name from the program's
            // folder, not from the working directory where the callers check that it exists.
            FileAppender lFileAppender = new FileAppender
                                             {
                                                 Name = AppenderName,
                                                 Layout = new PatternLayout(FileLayoutPattern),
                                                 Threshold = lHierarchy.LevelMap["ALL"],
                                                 AppendToFile = true,
                                                 File = System.IO.Path.GetFullPath(pFileName)
                                             };
            // The appender must be activated before being attached, so the file is opened before
            // anything is written to it.
            lFileAppender.ActivateOptions();

            // Attach the appender to the logger
            log4net.Repository.Hierarchy.Logger lLogger = (log4net.Repository.Hierarchy.Logger) ScriptLogger.Logger;
            lLogger.AddAppender(lFileAppender);
        }

        /// <summary>
        /// Writes a comment to the script file, prefixed appropriately with the comment delimiter
        /// for single-line comments.
        /// </summary>
        /// <param name="pComment">SQL Server or Oracle comment to be added to the script file.</param>
        public static void Comment(string pComment)
        {
            // A null or empty comment still writes a bare "--" line, which keeps blank separator
            // lines in the script.
            if (string.IsNullOrEmpty(pComment))
            {
                ScriptLogger.Info("--");
                return;
            }

            char[] lCommentSplitters = new char[] { '\r', '\n' };
            // Multi-line text becomes one "-- " line per non-empty line; blank lines inside the
            // text are dropped, so "a\r\n\r\nb" yields two lines.
            string[] lComments = pComment.Split(lCommentSplitters, System.StringSplitOptions.RemoveEmptyEntries);

            foreach (string lComment in lComments)
            {
                ScriptLogger.Info("-- " + lComment);
            }
        }

        /// <summary>
        /// Writes a SQL statement to the script log, using the standard SQL or PL/SQL delimiter.
        /// </summary>
        /// <param name="pStatement">SQL Server or Oracle statement to be added to the script file.</param>
        public static void Statement(string pStatement)
        {
            ScriptLogger.Info(pStatement);
        }
    }
}
