using System;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using DBUtility.Exception;
using DBUtility.Resources;
using DBUtility.Utilities;

using log4net;

namespace DBUtility
{
    /// <summary>
    /// Represents the version of the database.  Temporary as the actual release will have several tables supporting this.
    /// </summary>
    public class DatabaseVersion : IEquatable<DatabaseVersion>, IComparable
    {
        /// <summary>
        /// Temporary constant representing the initial version of the database.
        /// Used before any database upgrade scripts exist.
        /// In time this will reference the first database script released by Microsoft.Practices.ESB.
        /// </summary>
        private const string InitialDatabaseVersionString = "0.0.0.0";

        /// <summary>
        /// Table name for storing the current schema version.
        /// </summary>
        private const string VersionTableName = "TBL_SCHEMA_VERSION";

        /// <summary>
        /// Table name for old ESB database, we need to support this for upgrade scenarios.
        /// </summary>
        private const string InitializedTableName = "TBL_ACTIONS";

        /// <summary>
        /// The logger for the database version.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DatabaseVersion));

        /// <summary>
        /// The initial database version.
        /// Uses the initial version string to assign a default database version that 
        /// represents no database upgrade scripts being available.
        /// Represents the initial version of the database used before any database upgrade scripts exist.
        /// In time this will reference the first database script released by Microsoft.Practices.ESB.
        /// </summary>
        /// <remarks>
        /// Does not break when FxCop finds unsealed properties in static constructors.
        /// http://blogs.msdn.com/fxcop/archive/2006/08/16/700788.aspx
        /// </remarks>
        private static readonly DatabaseVersion InitialDatabaseVersion = new DatabaseVersion(InitialDatabaseVersionString);

        // Don't want to inherit from Version.  DatabaseVersion is a separate concept.
        // Currently I am using the Version class to represent the versioning information.
        /// <summary>
        /// Represents the version of the database.
        /// </summary>
        private readonly Version _version = new Version(InitialDatabaseVersionString);

        /// <summary>
        /// Instantiate a DatabaseVersion.
        /// </summary>
        /// <param name="pVersion">A string representation of the version of the database.</param>
        public DatabaseVersion(string pVersion)
        {
            _version = new Version(pVersion);
        }

        /// <summary>
        /// Instantiate a DatabaseVersion.
        /// </summary>
        /// <param name="pVersion">A string representation of the version of the database.</param>
        public DatabaseVersion(Version pVersion)
        {
            // Null is rejected with ArgumentException, not ArgumentNullException, so callers
            // catching only the null-specific type will not see it.
            if (pVersion == null)
            {
                throw new ArgumentException("pVersion cannot be null");
            }

            // The Version is stored as given rather than cloned; System.Version is immutable, so
            // sharing it cannot change this instance later.
            _version = pVersion;
        }

        /// <summary>
        /// Instantiate a DatabaseVersion.
        /// </summary>
        /// <param name="pVersion">A string representation of the version of the database.</param>
        public DatabaseVersion(DatabaseVersion pVersion)
        {
            // Copying a null DatabaseVersion is rejected up front so the clone below never
            // dereferences null.
            if (pVersion == null)
            {
                throw new ArgumentException("pVersion cannot be null");
            }

            // Cloning gives the copy its own Version; DefaultUpgradeEnvironment relies on this
            // copy to start IntermediateVersion from StartingVersion without sharing the starting
            // instance.
            _version = (Version) pVersion._version.Clone();
        }

        /// <summary>
        /// Accesses the <see cref="DatabaseVersion.InitialDatabaseVersion"/> field.
        /// </summary>
        public static DatabaseVersion InitialVersion
        {
            // Every caller receives the same shared instance; it is only safe because
            // DatabaseVersion exposes no way to change its version after construction.
            get { return InitialDatabaseVersion; }
        }

        /// <summary>
        /// This operator compares the left DatabaseVersion to the right DatabaseVersionand returns true if they are 
        /// the same version.
        /// </summary>
        /// <param name="pDatabaseVersion1">
        /// The left operand.
        /// </param>
        /// <param name="pDatabaseVersion2">
        /// The right operand.
        /// </param>
        /// <returns>
        /// True if the databases are equal; otherwise, false.
        /// </returns>
        public static bool operator ==(DatabaseVersion pDatabaseVersion1, DatabaseVersion pDatabaseVersion2)
        {
            // simple check for references comparing equal
            if (ReferenceEquals(pDatabaseVersion1, pDatabaseVersion2))
            {
                // Also covers both operands being null, so null == null is true.
                return true;
            }

            // check for one of the operands being null
            if (((object) pDatabaseVersion1 == null) || ((object) pDatabaseVersion2 == null))
            {
                // The casts to object avoid calling this operator recursively, which would
                // overflow the stack.
                return false;
            }

            return pDatabaseVersion1._version == pDatabaseVersion2._version;
        }

        /// <summary>
        /// This operator compares the left DatabaseVersion to the right DatabaseVersion and returns true if the left
        /// DatabaseVersion is more recent than the right DatabaseVersion.
        /// </summary>
        /// <param name="pDatabaseVersion1">
        /// The left operand.
        /// </param>
        /// <param name="pDatabaseVersion2">
        /// The right operand.
        /// </param>
        /// <returns>
        /// True if the left DatabaseVersion is more recent than the right DatabaseVersion.
        /// </returns>
        public static bool operator >(DatabaseVersion pDatabaseVersion1, DatabaseVersion pDatabaseVersion2)
        {
            // simple check for references comparing equal
            if (ReferenceEquals(pDatabaseVersion1, pDatabaseVersion2))
            {
                // Same reference, including both null, is never strictly greater.
                return false;
            }

            if ((object) pDatabaseVersion1 == null)
            {
                // A null left side is treated as older than any version, so it is never greater.
                return false;
            }

            if ((object) pDatabaseVersion2 == null)
            {
                // Any real version is treated as newer than null; this ordering matches CompareTo,
                // which puts null first.
                return true;
            }

            return pDatabaseVersion1._version > pDatabaseVersion2._version;
        }

        /// <summary>
        /// This operator compares the left DatabaseVersion to the right DatabaseVersion and returns true if the left
        /// DatabaseVersion is more recent than or equal to the right DatabaseVersion.
        /// </summary>
        /// <param name="pDatabaseVersion1">
        /// The left operand.
        /// </param>
        /// <param name="pDatabaseVersion2">
        /// The right operand.
        /// </param>
        /// <returns>
        /// True if the left DatabaseVersion is more recent than or equal to the right DatabaseVersion.
        /// </returns>
        public static bool operator >=(DatabaseVersion pDatabaseVersion1, DatabaseVersion pDatabaseVersion2)
        {
            // simple check for references comparing equal
            if (ReferenceEquals(pDatabaseVersion1, pDatabaseVersion2))
            {
                // Same reference, including both null, counts as equal and therefore satisfies >=.
                return true;
            }

            if ((object) pDatabaseVersion1 == null)
            {
                // Null left with a non-null right is older, so >= is false.
                return false;
            }

            if ((object) pDatabaseVersion2 == null)
            {
                // Non-null left with a null right is newer, so >= is true.
                return true;
            }

            return pDatabaseVersion1._version >= pDatabaseVersion2._version;
        }

        /// <summary>
        /// This operator compares the left DatabaseVersion to the right DatabaseVersionand returns true if they are not
        /// the same version.
        /// </summary>
        /// <param name="pDatabaseVersion1">
        /// The left operand.
        /// </param>
        /// <param name="pDatabaseVersion2">
        /// The right operand.
        /// </param>
        /// <returns>
        /// True if the databases are not equal; otherwise, false.
        /// </returns>
        public static bool operator !=(DatabaseVersion pDatabaseVersion1, DatabaseVersion pDatabaseVersion2)
        {
            // Defined through == so the null handling of both operators stays identical.
            return !(pDatabaseVersion1 == pDatabaseVersion2);
        }

        /// <summary>
        /// This operator compares the left DatabaseVersion to the right DatabaseVersion and returns true if the left
        /// DatabaseVersion is older than the right DatabaseVersion.
        /// </summary>
        /// <param name="pDatabaseVersion1">
        /// The left operand.
        /// </param>
        /// <param name="pDatabaseVersion2">
        /// The right operand.
        /// </param>
        /// <returns>
        /// True if the left DatabaseVersion is older than the right DatabaseVersion.
        /// </returns>
        public static bool operator <(DatabaseVersion pDatabaseVersion1, DatabaseVersion pDatabaseVersion2)
        {
            // simple check for references comparing equal
            if (ReferenceEquals(pDatabaseVersion1, pDatabaseVersion2))
            {
                // Same reference, including both null, is never strictly less.
                return false;
            }

            if ((object) pDatabaseVersion1 == null)
            {
                // Null sorts before every real version, the mirror of the > operator.
                return true;
            }

            if ((object) pDatabaseVersion2 == null)
            {
                // Non-null left is never less than a null right.
                return false;
            }

            return pDatabaseVersion1._version < pDatabaseVersion2._version;
        }

        /// <summary>
        /// This operator compares the left DatabaseVersion to the right DatabaseVersion and returns true if the left
        /// DatabaseVersion is older than or equal to the right DatabaseVersion.
        /// </summary>
        /// <param name="pDatabaseVersion1">
        /// The left operand.
        /// </param>
        /// <param name="pDatabaseVersion2">
        /// The right operand.
        /// </param>
        /// <returns>
        /// True if the left DatabaseVersion is older than or equal to the right DatabaseVersion.
        /// </returns>
        public static bool operator <=(DatabaseVersion pDatabaseVersion1, DatabaseVersion pDatabaseVersion2)
        {
            // simple check for references comparing equal
            if (ReferenceEquals(pDatabaseVersion1, pDatabaseVersion2))
            {
                return true;
            }

            // Null left is older than or equal to anything.
            if ((object) pDatabaseVersion1 == null)
            {
                return true;
            }

            // Non-null left with a null right is newer, so <= is false.
            if ((object) pDatabaseVersion2 == null)
            {
                return false;
            }

            return pDatabaseVersion1._version <= pDatabaseVersion2._version;
        }

        /// <summary>
        /// Works out whether the database has been initialized by the install process.
        /// Used to detect upgrade scenarios against versions of the database prior
        /// to the introduction of database upgrade.
        /// </summary>
        /// <param name="pDatabaseConnection">
        /// The database to retrieve the version from.
        /// </param>
        /// <returns>
        /// Whether the database has been initialized.
        /// </returns>
        public static bool IsDatabaseInitialized(DatabaseConnection pDatabaseConnection)
        {
            // Checked here as well as in VersionTableExists so the error names this method's
            // argument before any database access.
            if (pDatabaseConnection == null)
            {
                throw new ArgumentNullException("pDatabaseConnection");
            }

            // Look for the version table is enough.  We don't want to look for the whole object family
            // because if we release hotfixes that bring in new atomic objects then the install of one of the
            // objects may stop us detecting the versioning information.
            // Only works for ESB 7.1 and higher databases.  Earlier versions will be handled by legacy stuff.
            if (VersionTableExists(pDatabaseConnection))
            {
                // The version table is checked first; the legacy table is consulted only when it
                // is missing.
                return true;
            }

            // Check whether they've been using the old initialization system.
            return pDatabaseConnection.TableExists(InitializedTableName);
        }

        /// <summary>
        /// Retrieves the version of the database from the database.  If the version table is not present then
        /// the initial version of the database is returned.
        /// </summary>
        /// <param name="pDatabaseConnection">
        /// The database to retrieve the version from.
        /// </param>
        /// <returns>
        /// The version of the database.
        /// </returns>
        [SuppressMessage(
            "Microsoft.Security",
            "CA2100:Review SQL queries for security vulnerabilities",
            Justification = "JQD - Not required right now, but may be a good idea in the future.")]
        public static DatabaseVersion GetDatabaseVersion(DatabaseConnection pDatabaseConnection)
        {
            // Debug trace only; it does not affect the result.
            Logger.Debug("DatabaseVersion.GetDatabaseVersion(): BEGIN");

            if (pDatabaseConnection == null)
            {
                throw new ArgumentNullException("pDatabaseConnection");
            }

            // If the version table doesn't exist then we're probably at the base version of the database.
            DatabaseVersion databaseVersion = InitialVersion;
            if (!VersionTableExists(pDatabaseConnection))
            {
                // ReSharper disable once RedundantJumpStatement - Volatile code
                return databaseVersion;
            }

            // Retrieve the database version.
            using (DbCommand databaseCommand = pDatabaseConnection.CreateCommand())
            {
                // The command is bound explicitly to the wrapper's connection before the resource
                // SQL is loaded and run.
                databaseCommand.Connection = pDatabaseConnection.Connection;
                databaseCommand.CommandText =
                    pDatabaseConnection.Handler.GetTypedResource(SqlCommand.SelectVersion);

                using (DbDataReader databaseReader = databaseCommand.ExecuteReader())
                {
                    // Should only be one row.
                    if (databaseReader.Read())
                    {
                        // The first column of the first row is cast directly to string, so a
                        // non-string or DBNull value throws InvalidCastException; any rows after
                        // the first are ignored.
                        return new DatabaseVersion((string) databaseReader[0]);
                    }

                    // An existing but empty version table is an error, not the initial version,
                    // since it cannot be told apart from a damaged table.
                    throw new DBUtilityException(DBUtilityErrorType.GeneralError, 
                                                 DBUtilityStrings.NoRowsInVersionTableErrorMessage);
                }
            }
        }

        /// <summary>
        /// Update the version of the database in the database.
        /// If the version table is not present an exception is thrown.
        /// </summary>
        /// <param name="pDatabaseConnection">
        /// The database to retrieve the version from.
        /// </param>
        /// <param name="pVersion">
        /// <see cref="DatabaseVersion"/> containing the new version of the database.
        /// </param>
        public static void UpdateDatabaseVersion(DatabaseConnection pDatabaseConnection, DatabaseVersion pVersion)
        {
            Logger.Debug("DatabaseVersion.UpdateDatabaseVersion(): BEGIN");

            if (pDatabaseConnection == null)
            {
                throw new ArgumentNullException("pDatabaseConnection");
            }

            if (pVersion == null)
            {
                throw new ArgumentNullException("pVersion");
            }

            // PROCESS DATABASE SCRIPT: 
            string commandText = pDatabaseConnection.Handler.GetTypedResource(SqlCommand.UpdateVersion);

            commandText = string.Format(CultureInfo.InvariantCulture, commandText, pVersion);

            // db connection wrapper API to execute the non query.
            pDatabaseConnection.ExecuteNonQuery(commandText);
        }

        /// <summary>
        /// Check whether the Version Table exists.
        /// </summary>
        /// <param name="pDatabaseConnection">
        /// The database to check for the existence of the version table.
        /// Note that the connection to this database does not need to be open, but it must be valid.
        /// </param>
        /// <returns>
        /// True if the version table exists, otherwise False.
        /// </returns>
        public static bool VersionTableExists(DatabaseConnection pDatabaseConnection)
        {
            Logger.Debug("DatabaseVersion.VersionTableExists(): BEGIN");

            if (pDatabaseConnection == null)
            {
                throw new ArgumentNullException("pDatabaseConnection");
            }

            // Delegates entirely to the connection wrapper's table lookup by name.
            return pDatabaseConnection.TableExists(VersionTableName);
        }

        /// <summary>
        /// Creates the version table in the specified database and loads it with the initial version.
        /// </summary>
        /// <param name="pDatabaseConnection">
        /// The database to create the version table in.
        /// </param>
        /// <param name="pVersion">
        /// The version of the database to insert into the version table.
        /// </param>
        public static void CreateVersionTable(DatabaseConnection pDatabaseConnection, DatabaseVersion pVersion)
        {
            Logger.Debug("DatabaseVersion.CreateVersionTable(): BEGIN");

            if (pDatabaseConnection == null)
            {
                throw new ArgumentNullException("pDatabaseConnection");
            }

            if (pVersion == null)
            {
                throw new ArgumentNullException("pVersion");
            }

            // PROCESS DATABASE SCRIPT: 
            string commandText = pDatabaseConnection.Handler.GetTypedResource(SqlCommand.CreateVersionTable);

            // PROCESS DATABASE SCRIPT
            pDatabaseConnection.ExecuteNonQuery(commandText);

            // PROCESS DATABASE SCRIPT: 
            commandText = pDatabaseConnection.Handler.GetTypedResource(SqlCommand.InsertVersion);

            // Formatted the same way as UpdateDatabaseVersion; the table must have been created by
            // the previous command, so the order of these two statements matters.
            commandText = string.Format(CultureInfo.InvariantCulture, commandText, pVersion);

            // PROCESS DATABASE SCRIPT
            pDatabaseConnection.ExecuteNonQuery(commandText);
        }

        /// <summary>
        /// Compare this instance to another version of the database.
        /// Intended for comparison when sorting, not for a return true/false equals comparison.
        /// </summary>
        /// <param name="pObj">
        /// The object with which to compare.
        /// </param>
        /// <returns>
        /// The result of the comparison: less than 0 (ie -1) denotes that this value precedes pObj,
        /// 0 means equivalence; and greater than 0 (ie 1) denotes that this value follows pObj.
        /// </returns>
        [SuppressMessage("Microsoft.Naming", 
                         "CA1725:ParameterNamesShouldMatchBaseDeclaration",
                         Justification = "JQD - Prefer in-house StyleCop rules over Microsoft's.",
                         MessageId = "0#")]
        public int CompareTo(object pObj)
        {
            // All subordinate objects come before a null object.
            if (pObj == null)
            {
                // Null sorts first, matching the null handling of the comparison operators.
                return 1;
            }

            DatabaseVersion databaseVersion = pObj as DatabaseVersion;
            if (databaseVersion == null)
            {
                // A non-DatabaseVersion argument throws rather than returning an ordering, so
                // mixed-type collections cannot be sorted.
                throw new ArgumentException("Object is not a DatabaseVersion");
            }

            // Delegates to System.Version ordering, so versions with fewer components sort before
            // longer ones with the same leading parts.
            return _version.CompareTo(databaseVersion._version);
        }

        /// <summary>Serves as a hash function for a particular type. </summary>
        /// <returns>A hash code for the current <see cref="T:System.Object"/>.</returns>
        /// <filterpriority>2</filterpriority>
        public override int GetHashCode()
        {
            // Hashes the wrapped Version so that equal versions produce equal hashes, consistent
            // with Equals.
            return _version.GetHashCode();
        }

        /// <summary>
        /// Indicates whether the current <see cref="DatabaseVersion"/> is equal to another DatabaseVersion.
        /// </summary>
        /// <param name="pOther">A DatabaseVersion to compare with this object.</param>
        /// <returns>
        /// True if the current <see cref="DatabaseVersion"/> is equal to the <paramref name="pOther"/> parameter;
        /// otherwise, False.
        /// </returns>
        [SuppressMessage("Microsoft.Naming", 
                         "CA1725:ParameterNamesShouldMatchBaseDeclaration",
                         Justification = "JQD - Prefer in-house StyleCop rules over Microsoft's.",
                         MessageId = "0#")]
        public bool Equals(DatabaseVersion pOther)
        {
            // Comparison with null here uses the overloaded ==, which handles a null operand
            // without dereferencing it.
            if (pOther == null)
            {
                return false;
            }

            return _version.Equals(pOther._version);
        }

        /// <summary>
        /// Determines whether the specified Object is equal to the current <see cref="DatabaseVersion"/>.
        /// </summary> 
        /// <returns>true if the specified Object is equal to the current
        /// <see cref="DatabaseVersion"/>; otherwise, false.</returns>
        /// <param name="pObj">The Object to compare with the current
        /// <see cref="T:System.Object"/>.</param>
        /// <filterpriority>2</filterpriority>
        /// <exclusion>true</exclusion>
        [SuppressMessage("Microsoft.Naming", 
                         "CA1725:ParameterNamesShouldMatchBaseDeclaration",
                         Justification = "JQD - Prefer in-house StyleCop rules over Microsoft's.",
                         MessageId = "0#")]
        public override bool Equals(object pObj)
        {
            if (pObj == null)
            {
                return false;
            }

            DatabaseVersion databaseVersion = pObj as DatabaseVersion;
            if (databaseVersion == null)
            {
                return false;
            }

            // Routes to the typed Equals so both overloads share one definition of equality.
            return Equals(databaseVersion);
        }

        /// <summary>
        /// Returns the <see cref="T:System.String"/> equivalent for this <see cref="DatabaseVersion"/>.
        /// </summary>
        /// <returns>
        /// The string for this version.
        /// </returns>
        public override string ToString()
        {
            return _version.ToString();
        }
    }
}
