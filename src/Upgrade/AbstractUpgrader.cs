using System;

namespace DBUtility.Upgrade
{
    /// <summary>
    /// Represents the base class for upgrades.
    /// </summary>
    internal abstract class AbstractUpgrader : IUpgrader
    {
        /// <summary>
        /// Initializes an instance of the <see cref="AbstractUpgrader"/> class.
        /// </summary>
        /// <param name="pUpgradesFrom">
        /// String representing the version this upgrader upgrades from.
        /// </param>
        /// <param name="pUpgradesTo">
        /// String representing the version this upgrader upgrades to.
        /// </param>
        /// <param name="pDescription">
        /// Description of what the upgrader upgrades.
        /// </param>
        protected AbstractUpgrader(string pUpgradesFrom, string pUpgradesTo, string pDescription)
        {
            // Both version strings are parsed here, so a malformed version fails when the upgrader
            // is constructed, not when it runs.
            UpgradesFrom = new DatabaseVersion(pUpgradesFrom);
            UpgradesTo = new DatabaseVersion(pUpgradesTo);
            Description = pDescription;
        }

        /// <summary>
        /// Accesses the version of the database supported by the upgrader.
        /// </summary>
        public DatabaseVersion UpgradesFrom { get; private set; }

        /// <summary>
        /// Accesses the version of the database resulting from the upgrade.
        /// </summary>
        public DatabaseVersion UpgradesTo { get; private set; }

        /// <summary>
        /// Accesses the description of the upgrader.
        /// </summary>
        public string Description { get; private set; }
        
        /// <summary>
        /// Accesses the upgrade environment that encapsulations the environment in which the upgrade will be performed.
        /// </summary>
        public IUpgradeEnvironment UpgradeEnvironment { get; set; }

        /// <summary>
        /// Perform the update.
        /// </summary>
        /// <param name="pUpgradeEnvironment">
        /// The upgrade environment.
        /// </param>
        public abstract void Upgrade(IUpgradeEnvironment pUpgradeEnvironment);

        /// <summary>
        /// Verify that the state of the current database and file system are in
        /// a state ready for upgrade.
        /// </summary>
        /// <param name="pUpgradeEnvironment">
        /// The upgrade environment.
        /// </param>
        /// <returns>
        /// True if the database or file system requires manual upgrades, False otherwise.
        /// </returns>
        public abstract bool VerifyStateForUpgrade(IUpgradeEnvironment pUpgradeEnvironment);

        /// <summary>
        /// Returns a <see cref="string"/> that represents the upgrader.
        /// </summary>
        /// <returns>
        /// A <see cref="string"/> that represents the upgrader.
        /// </returns>
        public override string ToString()
        {
            // Null versions or a null description print as empty.
            return UpgradesFrom + " -> " + UpgradesTo + " - " + Description;
        }
    }
}
