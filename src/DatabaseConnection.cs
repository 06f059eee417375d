using System.Data.Common;
using log4net;

namespace DBUtility
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;

    using global::DBUtility.DatabaseHandler;

    /// <summary>
    /// Encapsulates low level database connectivity as well as DBUtility-specific knowledge about the database.
    /// </summary>
    public class DatabaseConnection
    {
        #region Fields

        /// <summary>
        /// A timeout of zero means commands never time out, so long upgrade statements are not cut
        /// off part-way; this does not cover the time it takes to open the connection.
        /// </summary>
        private const int DefaultCommandTimeout = 0; // infinity

        private static readonly ILog Logger = LogManager.GetLogger(typeof (DatabaseConnection));

        #endregion

        #region Constructors and Finalizers

        /// <summary>
        /// Constructs a new instance of the <see cref="DatabaseConnection"/> class.
        /// </summary>
        /// <param name="pHandler">The database handler .</param>
        /// <param name="pFactory">The database provider factory.</param>
        /// <param name="pConnection">The database connection to encapsulate.</param>
        public DatabaseConnection(IDatabaseHandler pHandler, DbProviderFactory pFactory, DbConnection pConnection)
        {
            // The handler, factory and connection must all be non-null here; DatabaseType,
            // CreateCommand and the Execute methods dereference them without checks.
            Handler = pHandler;
            Factory = pFactory;
            Connection = pConnection;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the database handler, which is specific to a given <see cref="DatabaseType"/>.
        /// </summary>
        public IDatabaseHandler Handler { get; private set; }

        /// <summary>
        /// Gets the database provider factory.
        /// </summary>
        public DbProviderFactory Factory { get; private set; }

        /// <summary>
        /// Gets the underlying database connection object.
        /// </summary>
        public DbConnection Connection { get; private set; }

        /// <summary>
        /// Gets the database type.
        /// </summary>
        public DatabaseType DatabaseType
        {
            get
            {
                // The type always comes from the handler, so a connection wrapper cannot disagree
                // with the handler that formats its statements.
                return Handler.DatabaseType;
            }
        }

        /// <summary>
        /// Gets or sets a script log.
        /// </summary>
        public ILog ScriptLog { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Closes the database connection.
        /// </summary>
        public void Close()
        {
            // Close may be called more than once; after the first call Connection is null, and any
            // later Execute call on this instance will fail.
            if (Connection != null)
            {
                Connection.Close();
                Connection = null;
            }
        }

        /// <summary>
        /// Executes a database command and returns true if any rows are present in the response.
        /// </summary>
        /// <param name="pQuery">The query to execute.</param>
        /// <returns>A value indicating whether the response has rows or not.</returns>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification="JQD - Not required right now, but may be a good idea in the future.")]
        public bool ExecuteHasRows(string pQuery)
        {
            // Each call creates and disposes its own command, so no command state is shared
            // between calls.
            using (DbCommand dbCommand = CreateCommand())
            {
                dbCommand.Connection = Connection;
                dbCommand.CommandText = pQuery;

                // The reader is disposed before the method returns, which frees the connection for
                // the next command; only the presence of rows is read, never their values.
                using (DbDataReader reader = dbCommand.ExecuteReader())
                {
                    return reader.HasRows;
                }
            }
        }

        /// <summary>
        /// Executes a database command and discards the output.
        /// </summary>
        /// <param name="pQuery">The query to execute.</param>
        public void ExecuteNonQuery(string pQuery)
        {
            // Null, empty and whitespace-only statements are skipped silently, in both script and
            // database mode.
            if (String.IsNullOrWhiteSpace(pQuery))
            {
                return;
            }

            // A non-null ScriptLog switches this connection into dry-run mode: statements are only
            // written to the log and never reach the database.
            if (ScriptLog != null)
            {
                ExecuteNonQueryScript(pQuery);
            }
            else
            {
                ExecuteNonQueryDatabase(pQuery);
            }
        }

        ///<summary>
        /// Determines if a speficied table exists in the current database.
        ///</summary>
        ///<param name="pTableName">The table to check for.</param>
        ///<returns>A value indicating whether the table exists.</returns>
        public bool TableExists(string pTableName)
        {
            // The table name is placed into the handler's query template with invariant culture
            // and no escaping, so it must already be a valid identifier for the current database
            // type.
            string command = String.Format(
                CultureInfo.InvariantCulture,
                Handler.GetTypedResource(SqlCommand.TableExists),
                pTableName);

            bool exists = ExecuteHasRows(command);

            Logger.Debug("DatabaseConnection.TableExists(): " + pTableName + " exists: " + exists);

            return exists;
        }

        /// <summary>
        /// Creates a <see cref="DbCommand"/> instance using the assigned <see cref="Factory"/>.
        /// </summary>
        /// <returns>A newly minted <see cref="DbCommand"/> instance.</returns>
        public DbCommand CreateCommand()
        {
            // Every command is built through this method so that it gets the unlimited timeout.
            DbCommand command = Factory.CreateCommand();

            Logger.Debug("DatabaseConnection.CreateCommand(): Setting CommandTimeout to: " + DefaultCommandTimeout);

            command.CommandTimeout = DefaultCommandTimeout;

            return command;
        }

        #endregion

        #region Non Public Methods

        /// <summary>
        /// Executes a database command and discards the output against the script log.
        /// </summary>
        /// <param name="pQuery">The query to execute.</param>
        private void ExecuteNonQueryScript(string pQuery)
        {
            // Nothing is executed here; the statement is only formatted for a script and logged at
            // Info level.
            ScriptLog.Info(Handler.FormatStatementForScript(pQuery));
        }

        /// <summary>
        /// Executes a database command and discards the output against the database.
        /// </summary>
        /// <param name="pQuery">The query to execute.</param>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification="JQD - Not required right now, but may be a good idea in the future.")]
        private void ExecuteNonQueryDatabase(string pQuery)
        {
            using (DbCommand dbCommand = CreateCommand())
            {
                // The statement is formatted for the database before it is logged, so the log
                // shows exactly the text that is sent.
                string formattedStatement = Handler.FormatStatementForDatabase(pQuery);

                Logger.Info("Executing statement: " + Environment.NewLine + formattedStatement);

                dbCommand.Connection = Connection;
                dbCommand.CommandText = formattedStatement;
                dbCommand.ExecuteNonQuery();
            }
        }

        #endregion
    }
}
