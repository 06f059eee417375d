using System;
using System.Globalization;
using DBUtility.DatabaseProperties;
using DBUtility.Resources;
using DBUtility.Upgrade;

namespace DBUtility.DatabaseHandler
{
    /// <summary>
    /// The database handler for SQL Server.
    /// </summary>
    public class SQLServerDatabaseHandler : AbstractDatabaseHandler
    {
        /// <summary>
        /// The size query gives 8-KB pages.
        /// </summary>
        private const long PageBytes = 8192;

        public SQLServerDatabaseHandler()
            : base(DatabaseType.SQLServer, new SQLServerDatabaseProperties(), "GO", PageBytes)
        {
        }

        /// <summary>
        /// Below the DBO schema upgrade's version that upgrade is still to run, and it needs a
        /// member of db_owner; from that version on nothing is checked.
        /// </summary>
        public override bool ValidateCurrentUser(DatabaseConnection pDatabaseConnection, DatabaseVersion pCurrentVersion)
        {
            if (pCurrentVersion >= DBOSchemaUpgrader.DBOUpgradesTo)
            {
                ScriptLog.Comment(DBUtilityStrings.UpgradePreview_PassNoChecksRequired);
                return false;
            }

            bool isOwner = Convert.ToInt32(ExecuteScalar(pDatabaseConnection, "UserCheck"), CultureInfo.InvariantCulture) == 1;
            return CommentCheck(isOwner, DBUtilityStrings.UpgradePreview_DbOwnerCheck);
        }
    }
}
