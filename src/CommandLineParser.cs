/*
 * Turns the program's argument array into a DBUtilityOptions object. The constructor registers one
 * Mono.Options handler for each DBUtilityOption, and each handler stores its value under that
 * option. Pause, Verbose and Help ignore any value and store the text of true, so they act as
 * switches. Parse runs the option set, which calls those handlers in argument order, then hands
 * every argument no handler claimed to DBUtilityOptions.Initialize. Every handler writes into the
 * one DBUtilityOptions object created in the constructor, so values pile up across calls and a
 * second action is refused.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using DBUtility.Exception;
using DBUtility.Resources;
using log4net;
using Mono.Options;

namespace DBUtility
{
    /// <summary>
    /// Represents the command line options for the upgradeprep utility.
    /// </summary>
    internal class CommandLineParser
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CommandLineParser));
        /// <summary>
        /// Built once by the constructor and reused by every Parse call. Its handlers close over
        /// this instance, so when they run they write into the current DBUtilityOptions property.
        /// </summary>
        private readonly OptionSet _optSet;

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "JRD - Follows the examples shown in NDesk documentation.")]
        public CommandLineParser()
        {
            // Created before the option set is configured because the handlers read this property
            // whenever the option set calls them during Parse.
            DBUtilityOptions = new DBUtilityOptions();

            // Configure the command line options
            _optSet = new OptionSet
            {
                {DBUtilityOption.LogFile.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.LogFile, v)},
                {DBUtilityOption.Action.GetCommandLineOption(), HandleActionOption},
                {DBUtilityOption.ScriptDir.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.ScriptDir, v)},
                {DBUtilityOption.ServerName.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.ServerName, v)},
                {DBUtilityOption.Port.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.Port, v)},
                {DBUtilityOption.InstanceName.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.InstanceName, v)},
                {DBUtilityOption.DatabaseName.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.DatabaseName, v)},
                {DBUtilityOption.UserName.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.UserName, v)},
                {DBUtilityOption.Password.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.Password, v)},
                {DBUtilityOption.AuthenticationType.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.AuthenticationType, v)},
                {DBUtilityOption.DatabaseType.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.DatabaseType, v)},
                {DBUtilityOption.ApplicationName.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.ApplicationName, v)},
                {DBUtilityOption.ConnectionTimeout.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.ConnectionTimeout, v)},
                {DBUtilityOption.ScriptFile.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.ScriptFile, v)},
                {DBUtilityOption.ErrorFile.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.ErrorFile, v)},
                {DBUtilityOption.OptionsFile.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.OptionsFile, v)},
                {DBUtilityOption.ResultFile.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.ResultFile, v)},
                {DBUtilityOption.InstallerDir.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.InstallerDir, v)},
                {DBUtilityOption.InstallationDir.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.InstallationDir, v)},
                {DBUtilityOption.AppDataDir.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.AppDataDir, v)},
                {DBUtilityOption.BackupDir.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.BackupDir, v)},
                {DBUtilityOption.ConnectionString.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.ConnectionString, v)},
                {DBUtilityOption.Pause.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.Pause, true.ToString())},
                {DBUtilityOption.Verbose.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.Verbose, true.ToString())},
                {DBUtilityOption.Help.GetCommandLineOption(), v => DBUtilityOptions.SetOption(DBUtilityOption.Help, true.ToString())},
            };
        }

        /// <summary>
        /// Assigned only in the constructor and filled by Parse. If Parse fails, it keeps whatever
        /// values the handlers stored before the failure.
        /// </summary>
        public DBUtilityOptions DBUtilityOptions { get; private set; }

        /// <summary>
        /// Parses the command line options.
        /// </summary>
        /// <param name="pArgs">Command line arguments.</param>
        public void Parse(string[] pArgs)
        {
            Logger.Debug("CommandLineParser.Parse(): Parsing arguments...");
            try
            {
                // Returns the arguments that matched no registered option, such as a bare word
                // that is not an option's value. Every matching handler has already run by the
                // time this returns.
                List<string> lLeftoverArguments = _optSet.Parse(pArgs);
				// Runs after all the handlers, so Initialize sees every option given on the
				// command line as well as the leftovers.
				DBUtilityOptions.Initialize(lLeftoverArguments);
            }
            catch (OptionException lException)
            {

                // Re-throw anything we caught as DBUtilityException
                throw new DBUtilityException(DBUtilityErrorType.InvalidCommandLineArguments, String.Format(CultureInfo.CurrentCulture, DBUtilityStrings.CommandLineParseErrorMessage, lException.Message), lException);
            }
        }

        /// <summary>
        /// Handles the action options passed in from the command line.
        /// </summary>
        /// <param name="pArgument"></param>
        private void HandleActionOption(string pArgument)
        {
            // The action can be stored only once. When an argument list names two actions, this
            // handler runs a second time while GetDBUtilityAction no longer returns None. Parsing
            // then stops with InvalidCommandLineArguments instead of overwriting the first action.
            if (DBUtilityOptions.GetDBUtilityAction() != DBUtilityAction.None)
            {
                throw new DBUtilityException(DBUtilityErrorType.InvalidCommandLineArguments, DBUtilityStrings.DuplicateActionErrorMessage);
            }

            DBUtilityOptions.SetOption(DBUtilityOption.Action, pArgument);
        }
    }
}
