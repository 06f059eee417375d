using DBUtility.Resources;
using DBUtility.Utilities;

using log4net;

namespace DBUtility.Upgrade
{
    /// <summary>
    /// Perform upgrade from v1.0 to v2.0.
    /// </summary>
    internal class DBOSchemaUpgrader : AbstractUpgrader
    {
        /// <summary>
        /// The version this upgrader upgrades to.
        /// </summary>
        private static readonly DatabaseVersion UpgradesToVersion = new DatabaseVersion("2.0.0.0");

        /// <summary>
        /// The logger for this class.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DBOSchemaUpgrader));

        /// <summary>
        /// Instantiates a new instance of a <see cref="DBOSchemaUpgrader"/> class.
        /// </summary>
        public DBOSchemaUpgrader() 
            : base("1.0.0.0", UpgradesToVersion.ToString(), DBUtilityStrings.UpgraderDescription_DBOSchema)
        {
        }

        /// <summary>
        /// Accesses the version this upgrader upgrades to.
        /// </summary>
        public static DatabaseVersion DBOUpgradesTo
        {
            // Exposes the shared instance used as this upgrader's target so other code can compare
            // against it without building a new one.
            get { return UpgradesToVersion; }
        }

        /// <summary>
        /// Perform the update.
        /// </summary>
        /// <param name="pUpgradeEnvironment">
        /// The upgrade environment.
        /// </param>
        public override void Upgrade(IUpgradeEnvironment pUpgradeEnvironment)
        {
            string upgradeFile = pUpgradeEnvironment.ScriptsDirectory + System.IO.Path.DirectorySeparatorChar + "upgrade_1.0.0.0-2.0.0.0" + ".sql";
            Logger.Info("Executing commands from " + upgradeFile + ".");

            using (SQLCommandReader sqlCommandReader = new SQLCommandReader(upgradeFile, true))
            {
                foreach (string commandText in sqlCommandReader)
                {
                    // Commands run one at a time in file order; a failing command throws and stops
                    // the rest, with no rollback of earlier ones.
                    pUpgradeEnvironment.DatabaseConnection.ExecuteNonQuery(commandText);
                }
            }
        }

        /// <summary>
        /// Verify that the state of the current database and file system are in
        /// a state ready for upgrade.
        /// </summary>
        /// <param name="pUpgradeEnvironment">
        /// The upgrade environment.
        /// </param>
        /// <returns>
        /// True if the database requires manual upgrades, False otherwise.
        /// </returns>
        public override bool VerifyStateForUpgrade(IUpgradeEnvironment pUpgradeEnvironment)
        {
            // This upgrade needs no manual preparation, so verification always reports that no
            // manual upgrade is required.
            ScriptLog.Comment(DBUtilityStrings.UpgradePreview_PassNoChecksRequired);
            return false;
        }
    }
}
