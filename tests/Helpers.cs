using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DBUtility.Tests
{
    /// <summary>
    /// Runs DBUtility.exe under Mono as a new process, in a fresh working directory, and reaches
    /// the database stand-in (stubs/standin) for fresh databases.
    /// </summary>
    internal static class Helpers
    {
        public static readonly string ScriptDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts");

        private static readonly string Standin = FindStandin();
        private static int _databaseCount;

        static Helpers()
        {
            Shell("bash", Standin, "start");
        }

        public static string NewDirectory()
        {
            string directory = Path.Combine(Path.GetTempPath(), "dbutility-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            return directory;
        }

        /// <summary>
        /// Runs the program in the given directory; gives its exit code and its console output.
        /// </summary>
        public static Tuple<int, string> Run(string pDirectory, params string[] pArgs)
        {
            return Execute(pDirectory, "mono", new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DBUtility.exe") }.Concat(pArgs).ToArray());
        }

        /// <summary>
        /// Creates a fresh stand-in database: "sqlserver" or "oracle", optionally with the legacy
        /// tables, a limited login, and a version table holding the given version. Gives its
        /// connection string.
        /// </summary>
        public static string Database(string pType, bool pLegacy, bool pLimited = false, string pVersion = null)
        {
            string name = "t" + Process.GetCurrentProcess().Id + "_" + ++_databaseCount;
            Shell("bash", Standin, "create", name, pType, pLegacy ? "legacy" : "", pLimited ? "limited" : "");
            if (pVersion != null)
            {
                Sql(name, "CREATE TABLE TBL_SCHEMA_VERSION (VERSION VARCHAR(32) NOT NULL); INSERT INTO TBL_SCHEMA_VERSION VALUES ('" + pVersion + "')");
            }

            return Shell("bash", Standin, "connstr", name, pType).Trim();
        }

        /// <summary>
        /// Runs SQL as the stand-in's root in the database of the connection string.
        /// </summary>
        public static string Sql(string pConnectionStringOrName, string pSql)
        {
            string name = pConnectionStringOrName.Split(';').Select(p => p.Split('=')).Where(p => p[0] == "Database").Select(p => p[1]).FirstOrDefault() ?? pConnectionStringOrName;
            return Shell("bash", Standin, "sql", name, pSql);
        }

        public static string Shell(string pFile, params string[] pArgs)
        {
            Tuple<int, string> result = Execute(Path.GetTempPath(), pFile, pArgs.Where(a => a.Length > 0).ToArray());
            Assert.True(result.Item1 == 0, result.Item2);
            return result.Item2;
        }

        private static Tuple<int, string> Execute(string pDirectory, string pFile, string[] pArgs)
        {
            ProcessStartInfo info = new ProcessStartInfo(pFile, string.Join(" ", pArgs.Select(a => "\"" + a.Replace("\"", "\\\"") + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                WorkingDirectory = pDirectory
            };
            using (Process process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return Tuple.Create(process.ExitCode, output + error.Result);
            }
        }

        private static string FindStandin()
        {
            for (DirectoryInfo directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); directory != null; directory = directory.Parent)
            {
                string standin = Path.Combine(directory.FullName, "stubs", "standin", "standin.sh");
                if (File.Exists(standin))
                {
                    return standin;
                }
            }

            throw new FileNotFoundException("stubs/standin/standin.sh");
        }
    }
}
