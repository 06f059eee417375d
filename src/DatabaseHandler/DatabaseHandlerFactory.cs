using log4net;

namespace DBUtility.DatabaseHandler
{
    /// <summary>
    /// Instantiates correct instances of the <see cref="IDatabaseHandler"/> based on the specified <see cref="DatabaseType"/>.
    /// </summary>
    public static class DatabaseHandlerFactory
    {
        #region Fields

        /// <summary>
        /// Logger for this factory; an unknown database type is reported here rather than thrown.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof (DatabaseHandlerFactory));

        #endregion

        #region Public Methods

        /// <summary>
        /// Instantiates an instance of the <see cref="IDatabaseHandler"/> based on the specified <see cref="DatabaseType"/>.
        /// </summary>
        /// <param name="pDatabaseType">The type of database.</param>
        /// <returns>An implementation of <see cref="IDatabaseHandler"/>.</returns>
        public static IDatabaseHandler GetDatabaseHandler(DatabaseType pDatabaseType)
        {
            // Only Oracle and SQLServer are mapped to handlers.
            switch (pDatabaseType)
            {
                case DatabaseType.Oracle:
                    return new OracleDatabaseHandler();
                case DatabaseType.SQLServer:
                    return new SQLServerDatabaseHandler();
                default:
                    Logger.Error("DatabaseHandler.GetDatabaseHandler(): Unhandled database type: " + pDatabaseType);
                    // Callers get null, not an exception, for any other type, and must check the
                    // result before using it.
                    return null;
            }
        }

        #endregion
    }
}
