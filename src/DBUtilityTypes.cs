/*
 * Declares the shared enums and interface contracts for the DBUtility namespaces. IDatabaseHandler
 * exposes an IDatabaseProperties, and both are initialized from a DBUtilityOptions. The SqlCommand
 * values are keys for the handler's typed resource lookup. An IUpgrader runs against an
 * IUpgradeEnvironment, which bundles the connection, the handler, the versions and the working
 * directories.
 */
using DBUtility.DatabaseHandler;
using DBUtility.DatabaseProperties;
using DBUtility.Exception;
using DBUtility.Upgrade;

using System;
namespace DBUtility
{
	[System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SP0100:AdvancedNamingRules", Justification = "JRD - Microsoft uses SQL Server as the capitalization, so shaddap!")]
	public enum DatabaseType
	{
		/// <summary>
		/// None is the first member and so has value zero, which makes it the default of any
		/// uninitialized DatabaseType field.
		/// </summary>
		None,

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "SQL", Justification = "JRD - Microsoft uses SQL Server as the capitalization, so shaddap!")]
		SQLServer,

		Oracle
	}

	/// <summary>
	/// This enum shares its name with the ADO.NET SqlCommand class, so files that import
	/// System.Data.SqlClient must qualify one of them.
	/// </summary>
	public enum SqlCommand
	{
		DBExists,

		TableExists,

		CreateVersionTable,

		InsertVersion,

		UpdateVersion,

		SelectVersion
	}
}

namespace DBUtility.DatabaseHandler
{
	public interface IDatabaseHandler
	{
		// Properties
		DatabaseType DatabaseType { get; }
		IDatabaseProperties DatabaseProperties { get; }
		string ScriptsSubdirectory { get; }

		// Methods
		void InitializeProperties(DBUtilityOptions pOptions);
		string GetTypedResource(SqlCommand pCommand);
		/// <summary>
		/// This overload looks up a resource by a free string id, while the one above takes a fixed
		/// SqlCommand key.
		/// </summary>
		string GetTypedResource(string pId);
		string FormatStatementForScript(string pStatement);
		string FormatStatementForDatabase(string pStatement);

		Tuple<Utilities.DatabaseSize, string> ResolveDatabaseSize(DatabaseConnection pDatabaseConnection);

		[System.Diagnostics.CodeAnalysis.SuppressMessage(
			"Microsoft.Design",
			"CA1006:DoNotNestGenericTypesInMemberSignatures",
			Justification = "KLP - Not an awful violation of this rule since we're only adding the possibility of a null.")]
		Tuple<DateTime?, string> ResolveOldestTransaction(DatabaseConnection pDatabaseConnection);
		bool ValidateCurrentUser(DatabaseConnection pDatabaseConnection, DatabaseVersion pCurrentVersion);
	}
}

namespace DBUtility.DatabaseProperties
{
	/// <summary>
	/// With no access modifier this enum is internal to the assembly, and None (zero) is its
	/// default value.
	/// </summary>
	enum AuthenticationType
	{
		None,
		SQLServer,
		Windows
	}

	public interface IDatabaseProperties
	{
		String ProviderName { get; }
		String ConnectionString { get; }
		String DisplayableConnectionString { get; }
		String UserName { get; }

		void InitializeProperties(DBUtilityOptions pOptions);
	}
}

namespace DBUtility.Exception
{
	public enum DBUtilityErrorType
	{
		/// <summary>
		/// Success is listed first, so it holds the default value zero.
		/// </summary>
		Success,
		GeneralError,
		DatabaseInErrorState,
		InvalidCommandLineArguments,
		DatabaseConnectionFailed,
		DatabaseUpgradeFailed
	}
}

namespace DBUtility.Upgrade
{
	/// <summary>
	/// This contract is internal, while the environment it consumes is public.
	/// </summary>
	internal interface IUpgrader
	{
		DatabaseVersion UpgradesFrom { get; }
		DatabaseVersion UpgradesTo { get; }
		string Description { get; }

		void Upgrade(IUpgradeEnvironment pUpgradeEnvironment);
		bool VerifyStateForUpgrade(IUpgradeEnvironment pUpgradeEnvironment);
	}

	public interface IUpgradeEnvironment
	{
		DatabaseConnection DatabaseConnection { get; }
		IDatabaseHandler DatabaseHandler { get; }
		DatabaseVersion StartingVersion { get; }
		DatabaseVersion EndingVersion { get; }
		/// <summary>
		/// This is the only settable member, so the current position in a multi-step upgrade can be
		/// recorded here between steps.
		/// </summary>
		DatabaseVersion IntermediateVersion { get; set; }
		string ScriptsDirectory { get; }
		string InstallDirectory { get; }
		string AppDataDirectory { get; }
		string TempDirectory { get; }
		string BackupDirectory { get; }
	}
}
