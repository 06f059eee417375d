using System;
using System.Data.Common;
using System.Globalization;
using DBUtility.DatabaseProperties;
using DBUtility.Resources;
using DBUtility.Utilities;
using log4net;

namespace DBUtility.DatabaseHandler
{
    /// <summary>
    /// What the SQL Server and Oracle handlers share: the typed resources, the statement formats
    /// and the preview's size and age queries.
    /// </summary>
    public abstract class AbstractDatabaseHandler : IDatabaseHandler
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AbstractDatabaseHandler));

        private readonly string _scriptDelimiter;
        private readonly long _sizeUnitBytes;

        /// <param name="pDatabaseType">The database type, which prefixes the typed resources.</param>
        /// <param name="pDatabaseProperties">The connection properties.</param>
        /// <param name="pScriptDelimiter">The line that ends each statement in a script.</param>
        /// <param name="pSizeUnitBytes">The bytes in one unit of the size query's result.</param>
        protected AbstractDatabaseHandler(DatabaseType pDatabaseType, IDatabaseProperties pDatabaseProperties, string pScriptDelimiter, long pSizeUnitBytes)
        {
            DatabaseType = pDatabaseType;
            DatabaseProperties = pDatabaseProperties;
            _scriptDelimiter = pScriptDelimiter;
            _sizeUnitBytes = pSizeUnitBytes;
        }

        public DatabaseType DatabaseType { get; private set; }

        public IDatabaseProperties DatabaseProperties { get; private set; }

        /// <summary>
        /// The scripts of each type are in a subdirectory named after the type.
        /// </summary>
        public string ScriptsSubdirectory
        {
            get { return DatabaseType.ToString(); }
        }

        public void InitializeProperties(DBUtilityOptions pOptions)
        {
            DatabaseProperties.InitializeProperties(pOptions);
        }

        public string GetTypedResource(SqlCommand pCommand)
        {
            return GetTypedResource(pCommand.ToString());
        }

        public string GetTypedResource(string pId)
        {
            return DBUtilityStrings.ResourceManager.GetString(DatabaseType + "_" + pId, DBUtilityStrings.Culture);
        }

        public string FormatStatementForScript(string pStatement)
        {
            return pStatement + Environment.NewLine + _scriptDelimiter;
        }

        public string FormatStatementForDatabase(string pStatement)
        {
            return pStatement;
        }

        public Tuple<DatabaseSize, string> ResolveDatabaseSize(DatabaseConnection pDatabaseConnection)
        {
            string reason = DBUtilityStrings.UpgradePreview_NoResult;
            try
            {
                object size = ExecuteScalar(pDatabaseConnection, "DatabaseSize");
                if (size != null && !(size is DBNull))
                {
                    return Tuple.Create(new DatabaseSize(Convert.ToInt64(size, CultureInfo.InvariantCulture) * _sizeUnitBytes), (string)null);
                }
            }
            catch (DbException e)
            {
                Logger.Warn("Failed to read the database size.", e);
                reason = e.Message;
            }

            return Tuple.Create((DatabaseSize)null, Unavailable(reason));
        }

        public Tuple<DateTime?, string> ResolveOldestTransaction(DatabaseConnection pDatabaseConnection)
        {
            try
            {
                object oldest = ExecuteScalar(pDatabaseConnection, "OldestTransaction");
                if (oldest == null || oldest is DBNull)
                {
                    return Tuple.Create((DateTime?)null, DBUtilityStrings.UpgradePreview_NoTransactions);
                }

                return Tuple.Create((DateTime?)Convert.ToDateTime(oldest, CultureInfo.InvariantCulture), (string)null);
            }
            catch (DbException e)
            {
                Logger.Warn("Failed to read the oldest transaction.", e);
                return Tuple.Create((DateTime?)null, Unavailable(e.Message));
            }
        }

        /// <summary>
        /// Checks that the login may run the upgrade from the given version, and writes a PASS or
        /// FAIL line for each check to the script log.
        /// </summary>
        /// <returns>True when a check fails.</returns>
        public abstract bool ValidateCurrentUser(DatabaseConnection pDatabaseConnection, DatabaseVersion pCurrentVersion);

        /// <summary>
        /// Writes the PASS or FAIL line of a check to the script log.
        /// </summary>
        /// <returns>True when the check failed.</returns>
        protected static bool CommentCheck(bool pPassed, string pCheck)
        {
            ScriptLog.Comment(string.Format(
                CultureInfo.CurrentCulture,
                pPassed ? DBUtilityStrings.UpgradePreview_CheckPassed : DBUtilityStrings.UpgradePreview_CheckFailed,
                pCheck));
            return !pPassed;
        }

        /// <summary>
        /// Runs the typed query with the given id and gives its first column of the first row.
        /// </summary>
        protected static object ExecuteScalar(DatabaseConnection pDatabaseConnection, string pId)
        {
            using (DbCommand command = CreateTypedCommand(pDatabaseConnection, pId))
            {
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Creates a command on the connection for the typed query with the given id.
        /// </summary>
        protected static DbCommand CreateTypedCommand(DatabaseConnection pDatabaseConnection, string pId)
        {
            DbCommand command = pDatabaseConnection.CreateCommand();
            command.Connection = pDatabaseConnection.Connection;
            command.CommandText = pDatabaseConnection.Handler.GetTypedResource(pId);
            return command;
        }

        private static string Unavailable(string pReason)
        {
            return string.Format(CultureInfo.CurrentCulture, DBUtilityStrings.UpgradePreview_Unavailable, pReason);
        }
    }
}
