/*
 * Checks how the command line itself is handled: usage text with and without an action, unknown or
 * repeated actions, and an action written without its leading dash. All the asserted exit codes
 * are 3, which the output names InvalidCommandLineArguments. The action-specific help case checks
 * only its output.
 */
using System;
using Xunit;

namespace DBUtility.Tests
{
    public class CommandLineTests
    {
        private readonly string _directory = Helpers.NewDirectory();

        [Fact]
        public void UsageIsShownWithoutArgumentsOnHelpAndForAnAction()
        {
            Tuple<int, string> none = Helpers.Run(_directory);
            Assert.Equal(3, none.Item1);
            Assert.Contains("No arguments were given.", none.Item2);
            // The usage header carries the program's four-part version number.
            Assert.Matches(@"DBUtility\.exe \d+\.\d+\.\d+\.\d+", none.Item2);
            Assert.Contains("Usage: DBUtility.exe -action=<action> [options]", none.Item2);

            Tuple<int, string> help = Helpers.Run(_directory, "-help");
            Assert.Equal(3, help.Item1);
            // -help alone shows usage without the complaint that no arguments were given.
            Assert.DoesNotContain("No arguments", help.Item2);
            Assert.Contains("Usage: DBUtility.exe -action=<action> [options]", help.Item2);

            Tuple<int, string> actionHelp = Helpers.Run(_directory, "-action=UpgradeSchema", "-help");
            Assert.Contains("Usage: DBUtility.exe -action=UpgradeSchema [options]", actionHelp.Item2);
            // Help for one action lists that action's own options, such as -installationdir for
            // UpgradeSchema.
            Assert.Contains("-installationdir=<dir>", actionHelp.Item2);
        }

        [Fact]
        public void ActionErrorsAreArgumentErrors()
        {
            Tuple<int, string> bogus = Helpers.Run(_directory, "-action=Bogus", "-verbose");
            Assert.Equal(3, bogus.Item1);
            Assert.Contains("Invalid action \"Bogus\" given for -action.", bogus.Item2);
            Assert.Contains("Usage: DBUtility.exe -action=<action> [options]", bogus.Item2);
            Assert.Contains("Exiting with InvalidCommandLineArguments (3).", bogus.Item2);

            // A repeated -action is rejected even when both values are valid actions.
            Tuple<int, string> duplicate = Helpers.Run(_directory, "-action=CheckVersion", "-action=CreateScript");
            Assert.Equal(3, duplicate.Item1);
            Assert.Contains("The action may be given only once.", duplicate.Item2);
        }

        [Fact]
        public void AnActionWithoutADashIsTaken()
        {
            // "action=CheckVersion" without a dash is still taken as the action. So the run gets
            // as far as the missing -databasetype check and shows CheckVersion's own usage.
            Tuple<int, string> result = Helpers.Run(_directory, "action=CheckVersion");
            Assert.Equal(3, result.Item1);
            Assert.Contains("Missing required option: -databasetype", result.Item2);
            Assert.Contains("Usage: DBUtility.exe -action=CheckVersion [options]", result.Item2);
        }
    }
}
