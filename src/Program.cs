/*
 * Runs the utility on the command-line arguments and returns its result code as the process exit
 * code, logging the code both as a DBUtilityErrorType and as a number.
 */
using DBUtility.Exception;
using DBUtility.Resources;
using log4net;

namespace DBUtility
{
    internal class Program
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Program));

        private static int Main(string[] pArgs)
        {
            DBUtility lDBUtility = new DBUtility();
            int lReturnCode = (int)lDBUtility.Process(pArgs);
            Logger.DebugFormat(DBUtilityStrings.ProgramExitMessage, (DBUtilityErrorType)lReturnCode, lReturnCode);
            return lReturnCode;
        }
    }
}
