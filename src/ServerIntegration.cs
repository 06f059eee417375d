using System;

using DBUtility.DatabaseHandler;
using DBUtility.Upgrade;

using log4net;


namespace DBUtility
{
    /// <summary>
    /// Utility class used by the BizTalk installer to validate and upgrade databases.
    /// </summary>
    public class ServerIntegration
    {
        /// <summary>
        /// The result of the last method call.
        /// </summary>
        private string _resultString;

        /// <summary>
        /// Whether an exception occurred during the last method call.
        /// </summary>
        private bool _exceptionOccurred;

        /// <summary>
        /// Instantiates a new instance of a <see cref="ServerIntegration"/> class.
        /// </summary>
        public ServerIntegration()
        {
        }

        /// <summary>
        /// Accesses the result of the last method call.
        /// </summary>
        public string ResultString
        {
            get { return this._resultString; }
        }

        /// <summary>
        /// Indicates whether an exception occurred during the last method call.
        /// </summary>
        public bool ExceptionOccurred
        {
            get { return this._exceptionOccurred; }
        }

        /// <summary>
        /// Indicates whether the specified database is valid.
        /// </summary>
        /// <param name="pConnectionString">
        /// An IDBC connection string for the database instance.
        /// </param>
        /// <param name="pDatabaseType">
        /// The appropriate <see cref="DatabaseType"/> for the specified connection string.
        /// </param>
        /// <returns>
        /// True if the database is valid, otherwise false.
        /// </returns>
        public bool IsDatabaseValid(string pConnectionString, DatabaseType pDatabaseType)
        {
            // Initialize the results.
            this._resultString = string.Empty;
            // Both results are reset on every call, so they only ever describe the most recent
            // call.
            this._exceptionOccurred = false;

            // Validate the fields.
            if (string.IsNullOrEmpty(pConnectionString))
            {
                // An empty connection string is reported without setting ExceptionOccurred, so
                // callers can tell bad input apart from a failure.
                this._resultString = "ServerIntegration.IsDatabaseValid(): Invalid argument: pConnectionString";
                return false;
            }

            try
            {
                // Add the options.
                DBUtilityOptions dbUtilityOptions = new DBUtilityOptions();
                dbUtilityOptions.SetOption(DBUtilityOption.ConnectionString, pConnectionString);

                IDatabaseHandler databaseHandler = DatabaseHandlerFactory.GetDatabaseHandler(pDatabaseType);
                // The handler must be initialized with the options before the manager is built
                // from it.
                databaseHandler.InitializeProperties(dbUtilityOptions);

                DatabaseManager databaseManager = DatabaseManager.NewInstance(databaseHandler, dbUtilityOptions);

                bool isValid = databaseManager.IsDatabaseValid();

                // Assign the result.
                this._resultString = databaseManager.GetDatabaseStateAsDisplayString();

                // Return the result.
                return isValid;
            }
            catch (System.Exception e)
            {
                this._exceptionOccurred = true;
                // Exceptions are turned into a false result with the full exception text, so
                // callers must check ExceptionOccurred to tell a failure apart from an invalid
                // database.
                this._resultString = e.ToString();
                return false;
            }
        }

        /// <summary>
        /// Determines the required version of the database supported by the database manager.
        /// </summary>
        /// <returns>
        /// The version of the database required by the database manager as a string value.
        /// e.g. "1.0.0.0".
        /// </returns>
        public string ResolveRequiredDatabaseVersion()
        {
            // Initialize the results.
            this._resultString = string.Empty;
            this._exceptionOccurred = false;

            try
            {
                UpgradeProcessor upgradeProcessor = new UpgradeProcessor();
                // The required version comes from the upgraders known to a new UpgradeProcessor,
                // not from any database.
                return upgradeProcessor.RequiredVersion.ToString();

            }
            catch (System.Exception e)
            {
                this._exceptionOccurred = true;
                this._resultString = e.ToString();
                // On failure null is returned and the exception text is kept in ResultString.
                return null;
            }
        }
    }
}
