using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using DBUtility.DatabaseHandler;
using DBUtility.Exception;
using DBUtility.Resources;
using log4net;
using Microsoft.Win32;

namespace DBUtility
{
    /// <summary>
    /// Resolves the directory containing the upgrade scripts.
    /// </summary>
    public static class ScriptsDirectoryResolver
    {
        private const string EftAppDataPath = @"SOFTWARE\CaldaVel Inc.\EFT Server 4.0\Config";
        private const string EftAppDataKey = "AppDataPath";
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ScriptsDirectoryResolver));

        /// <summary>
        /// Returns the scripts directory.
        /// </summary>
        /// <param name="pOptions">DBUtility options.</param>
        /// <param name="pDatabaseHandler">Database handler.</param>
        /// <returns>Scripts directory.</returns>
        public static string ResolveScriptsDirectory(DBUtilityOptions pOptions, IDatabaseHandler pDatabaseHandler)
        {
            if (null == pOptions)
            {
                throw new ArgumentNullException("pOptions");
            }

            // Using the scriptDir, check the scripts directory and direct subdirectories
            string lBaseDirectory = pOptions.GetOption(DBUtilityOption.ScriptDir);

            // An explicit script directory is tried first; a null option still gets checked,
            // resolving the subdirectory relative to the working directory.
            string lResult = CheckDirectory(lBaseDirectory, pDatabaseHandler);
            if (null != lResult)
            {
                return lResult;
            }

            // Error: The scripts directory is either invalid or unspecified
            if (null != lBaseDirectory)
            {
                // Only print an error message if the base directory was specified
                throw new DBUtilityException(DBUtilityErrorType.InvalidCommandLineArguments, String.Format(CultureInfo.CurrentCulture, DBUtilityStrings.InvalidScriptsDirErrorMessage, DBUtilityOption.ScriptDir.GetCommandLineArgument()));
            }

            // The scripts directory was not specified, attempt to read the value from the registry
            Logger.Debug("ScriptsDirectory.CheckDirectory(): Attempting to locate the EFT application data path by " +
                         "reading the registry key:  " + EftAppDataPath + ":" + EftAppDataKey);

            // A missing key here means the application data path cannot be found, so resolution
            // fails with a general error instead of an argument error.
            RegistryKey lRegKey = Registry.LocalMachine.OpenSubKey(EftAppDataPath);
            if (null == lRegKey)
            {
                Logger.Debug("ScriptsDirectory.CheckDirectory(): Failed to locate registry subkey: " + EftAppDataPath);
                throw new DBUtilityException(DBUtilityErrorType.GeneralError, String.Format(CultureInfo.CurrentCulture, DBUtilityStrings.UnableToResolveScriptsDirErrorMessage, DBUtilityOption.ScriptDir.GetCommandLineArgument()));
            }

            // Every failure inside this block, including the not-found error thrown just below and
            // a non-string registry value failing the cast, ends up in the catch and is rethrown
            // as the same general error.
            try
            {
                lBaseDirectory = (string) lRegKey.GetValue(EftAppDataKey);

                lResult = CheckDirectory(lBaseDirectory, pDatabaseHandler);
                if (null != lResult)
                {
                    return lResult;
                }

                // Reached when the registry value exists but no scripts subdirectory sits beneath
                // it, or the value is null.
                Logger.Debug("ScriptsDirectory.CheckDirectory(): Failed to read the registry key: " + EftAppDataPath + ":" + EftAppDataKey);
                throw new DBUtilityException(DBUtilityErrorType.GeneralError, String.Format(CultureInfo.CurrentCulture, DBUtilityStrings.UnableToResolveScriptsDirErrorMessage, DBUtilityOption.ScriptDir.GetCommandLineArgument()));
            }
            catch (System.Exception lException)
            {
                Logger.Debug("ScriptsDirectory.CheckDirectory(): Encountered exception while reading the registry key: " + EftAppDataPath + ":" + EftAppDataKey, lException);
                throw new DBUtilityException(DBUtilityErrorType.GeneralError, String.Format(CultureInfo.CurrentCulture, DBUtilityStrings.UnableToResolveScriptsDirErrorMessage, DBUtilityOption.ScriptDir.GetCommandLineArgument()));
            }
            finally
            {
                lRegKey.Close();
            }
        }

        /// <summary>
        /// Check the specified base directory to see if the database-specific scripts subdirectory exists
        /// beneath it.
        /// </summary>
        /// <param name="pBaseDirectory">Base directory to check.</param>
        /// <param name="pDatabaseHandler">Database handler.</param>
        /// <returns>Fully qualified path to scripts subdirectory if found, null otherwise.</returns>
        private static string CheckDirectory(string pBaseDirectory, IDatabaseHandler pDatabaseHandler)
        {
            Logger.Debug(@"ScriptsDirectory.CheckDirectory(): Checking base directory: " + pBaseDirectory);

            // Attempt to resolve the scripts directory
            string lResult = pDatabaseHandler.ScriptsSubdirectory + Path.DirectorySeparatorChar;
            // With a null base the result stays relative, for example "Sub/" when the handler's
            // subdirectory is "Sub".
            if (null != pBaseDirectory)
            {
                // Ensure there is no excess whitespace, and the directory ends with a single trailing separator
                pBaseDirectory = pBaseDirectory.Trim();
                // An empty or all-whitespace base gets no separator, so it also yields the
                // relative "Sub/" form; "/data" becomes "/data/Sub/" and "/data/" is not
                // doubled.
                if (pBaseDirectory.Length > 0 && !pBaseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    pBaseDirectory += Path.DirectorySeparatorChar;
                }

                // Build the scripts directory
                lResult = pBaseDirectory + pDatabaseHandler.ScriptsSubdirectory + Path.DirectorySeparatorChar;
            }

            Logger.Debug("ScriptsDirectory.CheckDirectory(): Checking scripts directory: " + lResult);

            // The returned path always ends with a separator, so callers that append one plus a
            // file name produce a doubled separator, which path handling accepts.
            if (Directory.Exists(lResult))
            {
                Logger.InfoFormat(DBUtilityStrings.UsingScriptsDirectoryMessage, lResult);
                return lResult;
            }

            Logger.Debug("ScriptsDirectory.CheckDirectory(): Invalid scripts directory: " + lResult);
            return null;
        }
    }
}
