using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using DBUtility.DatabaseProperties;
using DBUtility.Resources;

namespace DBUtility.DatabaseHandler
{
    /// <summary>
    /// The database handler for Oracle.
    /// </summary>
    public class OracleDatabaseHandler : AbstractDatabaseHandler
    {
        public OracleDatabaseHandler()
            : base(DatabaseType.Oracle, new OracleDatabaseProperties(), "/", 1)
        {
        }

        /// <summary>
        /// The login owns the schema, so it must be able to create tables.
        /// </summary>
        public override bool ValidateCurrentUser(DatabaseConnection pDatabaseConnection, DatabaseVersion pCurrentVersion)
        {
            return ValidateUserPrivileges(pDatabaseConnection, new List<List<string>> { new List<string> { "CREATE TABLE" } });
        }

        /// <summary>
        /// Checks the session's privileges: every inner list must be met by one of its privileges.
        /// Writes a PASS or FAIL line for each inner list to the script log.
        /// </summary>
        /// <returns>True when any inner list is not met.</returns>
        public static bool ValidateUserPrivileges(DatabaseConnection pDatabaseConnection, List<List<string>> pPrivilegeList)
        {
            HashSet<string> privileges = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (DbCommand command = CreateTypedCommand(pDatabaseConnection, "SessionPrivileges"))
            {
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        privileges.Add(reader.GetString(0));
                    }
                }
            }

            bool hasFailure = false;
            foreach (List<string> alternatives in pPrivilegeList)
            {
                string check = string.Format(
                    CultureInfo.CurrentCulture,
                    DBUtilityStrings.UpgradePreview_PrivilegeCheck,
                    string.Join(" or ", alternatives));
                hasFailure |= CommentCheck(alternatives.Exists(privileges.Contains), check);
            }

            return hasFailure;
        }
    }
}
