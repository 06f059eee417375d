using System.Collections.Generic;
using DBUtility.DatabaseHandler;
using DBUtility.Resources;
using DBUtility.Utilities;
using log4net;

namespace DBUtility.Upgrade
{
    /// <summary>
    /// Represents the upgrader for migrating a database currently encoded using the SQL Server Standard Code Pages to Unicode.
    /// Only SQL Server database instances require an upgrade, Oracle supports Unicode natively.
    /// </summary>
    internal class UnicodeMigrationUpgrader : AbstractUpgrader
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof (UnicodeMigrationUpgrader));
        private static readonly string[] SqlFiles = new[] { @"upgrade_0.0.0.0-1.0.0.0.sql" };

        public UnicodeMigrationUpgrader() : base("0.0.0.0", "1.0.0.0", DBUtilityStrings.UnicodeMigrationUpgraderDescription)
        {
        }

        #region AbstractUpgrader Members

        public override void Upgrade(IUpgradeEnvironment pUpgradeEnvironment)
        {
            foreach (string sqlFile in SqlFiles)
            {
                string lFileName = pUpgradeEnvironment.ScriptsDirectory + System.IO.Path.DirectorySeparatorChar + sqlFile;
                Logger.Info("Executing commands from " + lFileName + ".");
                // The reader is opened with comment stripping and throws FileNotFoundException if
                // the file is missing. The using block closes the file even when a command fails.
                using (SQLCommandReader lCommands = new SQLCommandReader(lFileName, true))
                {
                    foreach (string lCommand in lCommands)
                    {
                        // Each command runs as soon as it is read. An exception here ends the
                        // loop, and the earlier commands in the file have already been executed.
                        pUpgradeEnvironment.DatabaseConnection.ExecuteNonQuery(lCommand);
                    }
                }
            }
        }

        public override bool VerifyStateForUpgrade(IUpgradeEnvironment pUpgradeEnvironment)
        {
            if (pUpgradeEnvironment.DatabaseConnection.DatabaseType.Equals(DatabaseType.SQLServer))
            {
                ScriptLog.Comment(DBUtilityStrings.UpgradePreview_PassNoChecksRequired);
                Logger.Debug("UnicodeMigrationUpgrader.VerifyStateForUpgrade(): Database type is SQL Server, no additional checks are required.");
                // False means no configuration error, so SQL Server databases pass without any
                // privilege queries.
                return false;
            }

            bool lHasConfigurationError = false;

            List<List<string>> lPrivilegeList = new List<List<string>>
                                                    {
                                                        new List<string>
                                                            {
                                                                "CREATE SESSION"
                                                            },
                                                        new List<string>
                                                            {
                                                                "CREATE VIEW"
                                                            }
                                                    };
            // Because the flag starts as false, the |= leaves the result equal to whatever the
            // privilege validator returns for the two single-privilege groups.
            lHasConfigurationError |= OracleDatabaseHandler.ValidateUserPrivileges(pUpgradeEnvironment.DatabaseConnection, lPrivilegeList);

            return lHasConfigurationError;
        }

        #endregion
    }
}
