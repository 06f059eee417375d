using Chillitom;

using DBUtility.DatabaseHandler;

namespace DBUtility.Upgrade
{
    /// <summary>
    /// Default implementation of the upgrade environment.
    /// </summary>
    internal class DefaultUpgradeEnvironment : IUpgradeEnvironment
    {
        /// <summary>
        /// Instantiates a new instance of a <see cref="DefaultUpgradeEnvironment"/> class.
        /// </summary>
        /// <param name="pDatabaseConnection">
        /// Represents access to the database to be upgraded.
        /// </param>
        /// <param name="pDatabaseHandler">
        /// Represents access to for the database to be upgraded.
        /// </param>
        /// <param name="pStartingVersion">
        /// The version of the database and file system before the upgrade.
        /// </param>
        /// <param name="pEndingVersion">
        /// The version of the database and file system after the upgrade.
        /// </param>
        /// <param name="pScriptsDirectory">
        /// The directory used to locate the scripts for the upgrades.
        /// </param>
        /// <param name="pInstallDirectory">
        /// The root directory of the installation where redundant data will be archived to.
        /// </param>
        /// <param name="pAppDataDirectory">
        /// The directory where application data is stored.
        /// </param>
        /// <param name="pTempDirectory">
        /// The directory where temporary working files are stored. 
        /// </param>
        /// <param name="pBackupDirectory">
        /// The directory where database backups are stored.
        /// </param>
        public DefaultUpgradeEnvironment(DatabaseConnection pDatabaseConnection, 
                                         IDatabaseHandler pDatabaseHandler,
                                         DatabaseVersion pStartingVersion, 
                                         DatabaseVersion pEndingVersion,
                                         string pScriptsDirectory,
                                         string pInstallDirectory,
                                         string pAppDataDirectory,
                                         string pTempDirectory,
                                         string pBackupDirectory)
        {
            // Values are stored without null checks; the copy of StartingVersion below is what
            // throws when it is null.
            this.DatabaseConnection = pDatabaseConnection;
            this.DatabaseHandler = pDatabaseHandler;

            this.StartingVersion = pStartingVersion;
            this.EndingVersion = pEndingVersion;

            this.ScriptsDirectory = pScriptsDirectory;
            this.InstallDirectory = pInstallDirectory;
            this.AppDataDirectory = pAppDataDirectory;
            this.TempDirectory = pTempDirectory;
            this.BackupDirectory = pBackupDirectory;

            // Define the initial value of the intermediate version as the starting value.
            this.IntermediateVersion = new DatabaseVersion(pStartingVersion);
        }

        /// <summary>
        /// Accesses the database to be upgraded.
        /// </summary>
        public DatabaseConnection DatabaseConnection { get; private set; }

        /// <summary>
        /// Accesses the database handler for the database to be upgraded.
        /// </summary>
        public IDatabaseHandler DatabaseHandler { get; private set; }

        /// <summary>
        /// Accesses the version of the database to be upgraded.
        /// </summary>
        public DatabaseVersion StartingVersion { get; private set; }

        /// <summary>
        /// Accesses the version of the upgraded database.
        /// </summary>
        public DatabaseVersion EndingVersion { get; private set; }

        /// <summary>
        /// Accesses the current intermediate version of the database during an
        /// update operation.
        /// </summary>
        public DatabaseVersion IntermediateVersion { get; set; }

        /// <summary>
        /// Accesses the directory used to locate the scripts for the upgrades.
        /// </summary>
        public string ScriptsDirectory { get; private set; }

        /// <summary>
        /// Accesses the root directory of the installation where redundant data will be archived to.
        /// </summary>
        public string InstallDirectory { get; private set; }

        /// <summary>
        /// Accesses the directory where application data is stored.
        /// </summary>
        public string AppDataDirectory { get; private set; }

        /// <summary>
        /// Accesses the directory where database backups are stored.
        /// </summary>
        public string BackupDirectory { get; private set; }

        /// <summary>
        /// Accesses the directory where temporary working files are stored.
        /// </summary>
        public string TempDirectory { get; private set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Note that this use of the ToStringBuilder has been specifically limited to postpone 
            // arbitrary use elsewhere.
            var builder = new ToStringBuilder<DefaultUpgradeEnvironment>()
                .Include(e => e.DatabaseConnection)
                .Include(e => e.DatabaseHandler)
                .Include(e => e.StartingVersion)
                .Include(e => e.EndingVersion)
                .Include(e => e.IntermediateVersion)
                .Include(e => e.ScriptsDirectory)
                .Include(e => e.InstallDirectory)
                .Include(e => e.AppDataDirectory)
                .Include(e => e.TempDirectory)
                .Include(e => e.BackupDirectory)
                .MultiLine(true)
                .Compile();

            // The builder is compiled on every call, so ToString is meant for logging, not
            // frequent use.
            return builder.Stringify(this);
        }
    }
}
