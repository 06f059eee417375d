using System.Collections.Generic;
using log4net;

namespace DBUtility.Upgrade
{
    /// <summary>
    /// Runs the upgraders in order from a database's version up to the required version, and
    /// records each step's version in the database.
    /// </summary>
    internal class UpgradeProcessor
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(UpgradeProcessor));

        /// <summary>
        /// The upgraders in the order they run; each one upgrades from the version the one before
        /// it upgrades to.
        /// </summary>
        private readonly List<IUpgrader> _upgraders = new List<IUpgrader>
                                                          {
                                                              new UnicodeMigrationUpgrader(),
                                                              new DBOSchemaUpgrader()
                                                          };

        /// <summary>
        /// The version that the last upgrader upgrades to.
        /// </summary>
        public DatabaseVersion RequiredVersion
        {
            get { return _upgraders[_upgraders.Count - 1].UpgradesTo; }
        }

        /// <summary>
        /// Runs the upgraders from the environment's starting version to its ending version. The
        /// version table is created with the first step's version when it was missing at the
        /// start, and updated after every other step. In script mode these calls only write SQL,
        /// so the table's existence is read once, here.
        /// </summary>
        public void Upgrade(IUpgradeEnvironment pUpgradeEnvironment)
        {
            bool versionTableExists = DatabaseVersion.VersionTableExists(pUpgradeEnvironment.DatabaseConnection);

            foreach (IUpgrader upgrader in UpgradePath(pUpgradeEnvironment.StartingVersion, pUpgradeEnvironment.EndingVersion))
            {
                Logger.Info("Running upgrade " + upgrader);
                upgrader.Upgrade(pUpgradeEnvironment);

                if (versionTableExists)
                {
                    DatabaseVersion.UpdateDatabaseVersion(pUpgradeEnvironment.DatabaseConnection, upgrader.UpgradesTo);
                }
                else
                {
                    DatabaseVersion.CreateVersionTable(pUpgradeEnvironment.DatabaseConnection, upgrader.UpgradesTo);
                    versionTableExists = true;
                }

                pUpgradeEnvironment.IntermediateVersion = upgrader.UpgradesTo;
            }
        }

        /// <summary>
        /// Verifies every upgrader on the path from the starting to the ending version.
        /// </summary>
        /// <returns>True when any of them finds that a manual upgrade is required.</returns>
        public bool VerifyStateForUpgrade(IUpgradeEnvironment pUpgradeEnvironment)
        {
            bool result = false;
            foreach (IUpgrader upgrader in UpgradePath(pUpgradeEnvironment.StartingVersion, pUpgradeEnvironment.EndingVersion))
            {
                result |= upgrader.VerifyStateForUpgrade(pUpgradeEnvironment);
            }

            return result;
        }

        /// <summary>
        /// The upgraders that lead from one version to another; none when no upgrader starts from
        /// the first version.
        /// </summary>
        private IEnumerable<IUpgrader> UpgradePath(DatabaseVersion pFrom, DatabaseVersion pTo)
        {
            DatabaseVersion version = pFrom;
            foreach (IUpgrader upgrader in _upgraders)
            {
                if (version == pTo)
                {
                    yield break;
                }

                if (upgrader.UpgradesFrom == version)
                {
                    yield return upgrader;
                    version = upgrader.UpgradesTo;
                }
            }
        }
    }
}
