/*
 * Tests the UpgradeScript action, which writes an upgrade script for a SQL Server database to a
 * file instead of running it. Each test builds a database through Helpers, runs the tool through
 * Script and checks the exit code, the file's text and the database state.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace DBUtility.Tests
{
    public class UpgradeScriptTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own directory for its
        /// script files.
        /// </summary>
        private readonly string _directory = Helpers.NewDirectory();

        [Fact]
        public void TheUpgradeOfALegacyDatabaseIsWrittenNotRun()
        {
            string database = Helpers.Database("sqlserver", true);

            Assert.Equal(0, Script(database, "upgrade.sql").Item1);

            string script = File.ReadAllText(Path.Combine(_directory, "upgrade.sql"));
            Assert.Contains("DROP TABLE TBL_ACTIONS_COPY" + Environment.NewLine + "GO", script);
            Assert.Contains("CREATE TABLE TBL_SCHEMA_VERSION (VERSION NVARCHAR(32) NOT NULL)" + Environment.NewLine + "GO", script);
            Assert.Contains("INSERT INTO TBL_SCHEMA_VERSION (VERSION) VALUES ('1.0.0.0')", script);
            Assert.Contains("CREATE VIEW VW_ACTIONS", script);
            Assert.Contains("UPDATE TBL_SCHEMA_VERSION SET VERSION = '2.0.0.0'" + Environment.NewLine + "GO", script);
            // Only TBL_ACTIONS is left, so the written statements were not executed.
            Assert.Equal("TBL_ACTIONS\n", Helpers.Sql(database, "SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME LIKE 'TBL%'"));

            // Writing to the same file name again must fail with exit code 1 rather than overwrite
            // the file.
            Tuple<int, string> again = Script(database, "upgrade.sql");
            Assert.Equal(1, again.Item1);
            Assert.Contains("The script file \"upgrade.sql\" already exists.", again.Item2);
        }

        [Fact]
        public void TheScriptOfACurrentDatabaseHoldsNoStatements()
        {
            Assert.Equal(0, Script(Helpers.Database("sqlserver", true, false, "2.0.0.0"), "current.sql").Item1);
            // The file may hold only non-word characters such as whitespace, so no statement was
            // written.
            Assert.Matches(@"^\W*$", File.ReadAllText(Path.Combine(_directory, "current.sql")));
        }

        private Tuple<int, string> Script(string pConnectionString, string pScriptFile)
        {
            // Item1 is checked as the exit code and Item2 as the tool's message text.
            return Helpers.Run(_directory, "-action=UpgradeScript", "-databasetype=SQLServer", "-scriptdir=" + Helpers.ScriptDir, "-connectionstring=" + pConnectionString, "-scriptfile=" + pScriptFile);
        }
    }
}
