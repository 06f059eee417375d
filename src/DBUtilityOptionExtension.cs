using System;
using System.Globalization;
using System.Reflection;
using System.Resources;

using log4net;

namespace DBUtility
{
    /// <summary>
    /// Extension method for <see cref="DBUtilityOption"/>.
    /// </summary>
    /// <seealso cref="http://msdn.microsoft.com/en-us/library/bb383977.aspx"/>
    public static class DBUtilityOptionExtension
    {
        /// <summary>
        /// Property representing the fully qualified name of the class
        /// for logging purposes.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DBUtilityOptionExtension));

        /// <summary>
        /// Resource manager for resolution of localized string resource.
        /// </summary>
        private static readonly ResourceManager ResourceManager =
            new ResourceManager("DBUtility.Resources.DBUtilityStrings", Assembly.GetExecutingAssembly());

        /// <summary>
        /// For internal framework purposes only.  Use public GetConfiguration method instead.
        /// </summary>
        public static string GetCommandLineArgument(this DBUtilityOption pOption)
        {
            /// $CodeCoverage:ignore
            return "-" + GetCommandLineArgumentWithoutEquals(pOption);
        }

        /// <summary>
        /// For internal framework purposes only.  Use public GetConfiguration method instead.
        /// </summary>
        public static string GetCommandLineArgumentWithoutEquals(this DBUtilityOption pOption)
        {
            // Options that take a value are stored with a trailing "=" in the resources; stripping
            // it gives the bare switch name.
            string result = GetCommandLineOption(pOption);
            if (result.EndsWith("=", StringComparison.OrdinalIgnoreCase))
            {
                // Only one trailing "=" is removed.
                return result.Substring(0, result.Length - 1);
            }

            return result;
        }

        /// <summary>
        /// For internal framework purposes only.  Use public GetConfiguration method instead.
        /// </summary>
        public static string GetCommandLineOption(this DBUtilityOption pOption)
        {
            try
            {
                // The resource key is "Option_" plus the enum name, so renaming an enum member
                // without renaming its resource breaks the lookup; a missing key returns null, and
                // the callers above then fail on it.
                return ResourceManager.GetString("Option_" + pOption, CultureInfo.CurrentUICulture);
            }
            catch (System.Exception e)
            {
                Logger.Error(
                    "DBUtilityOptionExtension.GetCommandLineOption(): Failed to retrieve command line argument for: " 
                    + pOption, 
                    e);
                // Rethrown after logging so the caller still sees the original failure and stack
                // trace.
                throw;
            }
        }
    }
}
