using System;
using System.IO;
using DBUtility.DatabaseHandler;

namespace DBUtility.Utilities
{
    /// <summary>
    /// Writes the commands of SQL files into a new script file, each formatted for a script by the
    /// database handler.
    /// </summary>
    internal class ScriptCreationExecutor : IDisposable
    {
        private readonly StreamWriter _scriptFile;
        private readonly IDatabaseHandler _handler;

        public ScriptCreationExecutor(string pScriptFile, IDatabaseHandler pHandler)
        {
            _handler = pHandler;
            _scriptFile = File.CreateText(pScriptFile);
        }

        public void ExecuteSqlFile(string pSqlFile)
        {
            using (SQLCommandReader commands = new SQLCommandReader(pSqlFile, true))
            {
                foreach (string command in commands)
                {
                    _scriptFile.WriteLine(_handler.FormatStatementForScript(command));
                }
            }
        }

        public void Dispose()
        {
            _scriptFile.Dispose();
        }
    }
}
