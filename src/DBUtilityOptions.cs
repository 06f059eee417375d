/*
 * Holds the tool's options as a case-insensitive map from name to value: every key is upper-cased
 * with the invariant culture on write and on lookup. Options arrive in three stages. First come
 * values set through SetOption before Initialize. Next comes an optional Java properties options
 * file whose keys never replace existing ones. Last come extra arguments in key=value form, which
 * overwrite any earlier value. GetDBUtilityAction turns the action option into a DBUtilityAction,
 * and the rest of the tool reads options through HasOption and GetOption.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using DBUtility.Exception;
using DBUtility.Resources;
using Kajabity.Tools.Java;
using log4net;

namespace DBUtility
{
    public class DBUtilityOptions
    {
        /// <summary>
        /// Returned when the action option is missing or empty.
        /// </summary>
        private const DBUtilityAction DefaultDbUtilityAction = DBUtilityAction.None;

        /// <summary>
        /// Every write goes through the private SetOption, which upper-cases the key, so "Action"
        /// and "ACTION" name one entry.
        /// </summary>
        private readonly Dictionary<string, string> _options = new Dictionary<string, string>();

        private static readonly ILog Logger = LogManager.GetLogger(typeof(DBUtilityOptions));

        /// <summary>
        /// Options parsed from the command line are set before this, file options are loaded next
        /// and extra arguments last, so a value given on the command line overrides the same key
        /// from the options file.
        /// </summary>
        public void Initialize(IList<string> pExtraOptions)
        {
            ProcessOptionsFile();

            ProcessExtraOptions(pExtraOptions);

            Logger.Debug("DBUtilityOptions.Initialize(): Loaded Options: " + ToString());
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "JQ - Possibility of thrown exception makes a method better-suited for this.")]
        public DBUtilityAction GetDBUtilityAction()
        {
            string actionValue = GetOption(DBUtilityOption.Action);
            Logger.Debug("DBUtilityOptions.DBUtilityAction(): _actionValue: " + actionValue);

            // Missing and empty both give None, so an empty action value is not a parse error.
            if (String.IsNullOrEmpty(actionValue))
            {
                return DefaultDbUtilityAction;
            }

            try
            {
                // Parsing ignores case, so "checkversion" resolves to CheckVersion; any other text
                // becomes InvalidCommandLineArguments with the parse exception inside.
                return (DBUtilityAction)
                            Enum.Parse(typeof(DBUtilityAction), actionValue, true);
            }
            catch (System.Exception e)
            {
                throw new DBUtilityException(DBUtilityErrorType.InvalidCommandLineArguments,
                                             string.Format(CultureInfo.CurrentCulture,
                                                           DBUtilityStrings.InvalidActionErrorMessage,
                                                           actionValue, DBUtilityOption.Action.GetCommandLineArgument()),
                                             e);
            }
        }

        public bool HasOption(DBUtilityOption pOption)
        {
            // The key is the option's command-line argument without its equals sign, upper-cased
            // to match how SetOption stores it.
            bool hasOption = _options.ContainsKey(pOption.GetCommandLineArgumentWithoutEquals().ToUpper(CultureInfo.InvariantCulture));
            Logger.Debug("DBUtilityOptions.HasOption(): Has " + pOption + "=" + hasOption);
            return hasOption;
        }

        public string GetOption(DBUtilityOption pOption)
        {
            // Returns null for an absent option, which is distinct from the empty string stored
            // for an option given without a value.
            return HasOption(pOption) ? _options[pOption.GetCommandLineArgumentWithoutEquals().ToUpper(CultureInfo.InvariantCulture)] : null;
        }

        public void SetOption(DBUtilityOption pOption, string pValue)
        {
            SetOption(pOption.GetCommandLineArgumentWithoutEquals(), pValue);
        }

        /// <summary>
        /// Lists the pairs as KEY=value joined by ", " in the dictionary's enumeration order, for
        /// the debug log.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            foreach (KeyValuePair<string, string> pair in _options)
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(pair.Key);
                sb.Append("=");
                sb.Append(pair.Value);
            }

            return sb.ToString();
        }

        #region Private Methods

        /// <summary>
        /// Loads the file named by the options file option. A named file that does not exist, or
        /// one the properties parser rejects, is an InvalidCommandLineArguments error, while other
        /// I/O failures propagate unchanged.
        /// </summary>
        private void ProcessOptionsFile()
        {
            if (!HasOption(DBUtilityOption.OptionsFile))
            {
                Logger.Debug("DBUtilityOptions.ProcessOptionsFile(): Options file not specified on command line, skipping processing of options from file.");
                return;
            }

            string optionsFile = GetOption(DBUtilityOption.OptionsFile);
            FileInfo optionsFileFileInfo = new FileInfo(optionsFile);
            if (!optionsFileFileInfo.Exists)
            {
                throw new DBUtilityException(DBUtilityErrorType.InvalidCommandLineArguments,
                                             string.Format(CultureInfo.CurrentCulture,
                                                           DBUtilityStrings.InvalidOptionErrorMessage,
                                                           DBUtilityOption.OptionsFile.GetCommandLineArgument(), DBUtilityStrings.UnableToReadFileErrorMessage));
            }

            Logger.Debug("DBUtilityOptions.ProcessOptionsFile(): Loading options from file: " + optionsFile);

            JavaProperties optionsFileProperties = new JavaProperties();
            try
            {
                using (FileStream fileStream = new FileStream(optionsFile, FileMode.Open, FileAccess.Read))
                {
                    optionsFileProperties.Load(fileStream);
                }
            }
            catch (ParseException e)
            {
                throw new DBUtilityException(DBUtilityErrorType.InvalidCommandLineArguments,
                                             string.Format(CultureInfo.CurrentCulture,
                                                           DBUtilityStrings.FailedToLoadPropertiesErrorMessage,
                                                           optionsFile, e.Message), e);
            }

            // File keys are compared upper-cased, so a file key in any letter case is skipped when
            // that option is already set.
            foreach (DictionaryEntry pair in optionsFileProperties)
            {
                // An option already parsed from the command line wins over the file.
                if (_options.ContainsKey(((string)pair.Key).ToUpper(CultureInfo.InvariantCulture)))
                {
                    continue;
                }

                Logger.Debug("DBUtilityOptions.ProcessOptionsFile(): Incorporating option from file: " + pair.Key + "=" + pair.Value);
                SetOption((string)pair.Key, (string)pair.Value);
            }
        }

        /// <summary>
        /// Splits each extra argument at its first equals sign. "flag" and "key=" store an empty
        /// value, "key=a=b" stores "a=b" under KEY, and an argument starting with "=" has no name
        /// and is skipped.
        /// </summary>
        private void ProcessExtraOptions(IEnumerable<string> pExtraOptions)
        {
            foreach (string extraOption in pExtraOptions)
            {
                Logger.Debug("DBUtilityOptions.ProcessExtraOptions(): Processing unrecognized argument: " + extraOption);

                int equalsIndex = extraOption.IndexOf('=');
                if (equalsIndex == 0)
                {
                    continue;
                }

                if (equalsIndex < 0)
                {
                    SetOption(extraOption, string.Empty);
                    Logger.Debug("DBUtilityOptions.ProcessExtraOptions(): Setting extra option: " + extraOption);
                }
                else
                {
                    string extraKey = extraOption.Substring(0, equalsIndex);
                    if (equalsIndex == extraOption.Length - 1)
                    {
                        SetOption(extraKey, string.Empty);
                        Logger.Debug("DBUtilityOptions.ProcessExtraOptions(): Setting extra option: " + extraKey);
                    }
                    else
                    {
                        string extraValue = extraOption.Substring(equalsIndex + 1);

                        SetOption(extraKey, extraValue);
                        Logger.Debug("DBUtilityOptions.ProcessExtraOptions(): Setting extra option: " + extraKey + " to " + extraValue);
                    }
                }
            }
        }

        private void SetOption(string pOption, string pValue)
        {
            Logger.Debug("DBUtilityOptions.SetOption(): Setting " + pOption + "=" + pValue);
            // The indexer replaces any earlier value for the same key instead of throwing on a
            // duplicate.
            _options[pOption.ToUpper(CultureInfo.InvariantCulture)] = pValue;
        }

        #endregion Private Methods
    }
}
