using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace DBUtility.Tests
{
    public class UpgradeSchemaTests
    {
        private readonly string _directory = Helpers.NewDirectory();

        [Fact]
        public void ALegacySQLServerDatabaseIsUpgradedToCurrent()
        {
            // Legacy tables but no version table, so the upgrade starts from 0.0.0.0.
            string database = Helpers.Database("sqlserver", true);

            Tuple<int, string> result = Upgrade("SQLServer", database, "-resultfile=result.properties", "-logfile=upgrade.log");

            Assert.Equal(0, result.Item1);
            // Helpers.Sql returns the value followed by a newline.
            Assert.Equal("2.0.0.0\n", Helpers.Sql(database, "SELECT VERSION FROM TBL_SCHEMA_VERSION"));
            // TBL_ACTIONS holds three rows after the upgrade.
            Assert.Equal("3\n", Helpers.Sql(database, "SELECT COUNT(*) FROM TBL_ACTIONS"));
            // All varchar columns of TBL_ACTIONS end up in the single character set utf8mb3.
            Assert.Equal("utf8mb3\n", Helpers.Sql(database, "SELECT DISTINCT CHARACTER_SET_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = 'TBL_ACTIONS' AND DATA_TYPE = 'varchar'"));
            // Exactly one view whose name starts with VW exists afterwards, VW_ACTIONS.
            Assert.Equal("VW_ACTIONS\n", Helpers.Sql(database, "SELECT TABLE_NAME FROM information_schema.VIEWS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME LIKE 'VW%'"));
            // The result file records state 4, the current state, as in CheckVersionTests.
            Assert.Contains("DatabaseState=4", File.ReadAllLines(Path.Combine(_directory, "result.properties")));

            string log = File.ReadAllText(Path.Combine(_directory, "upgrade.log"));
            // The log names the two scripts in version order.
            Assert.True(log.IndexOf("upgrade_0.0.0.0-1.0.0.0.sql", StringComparison.Ordinal) < log.IndexOf("upgrade_1.0.0.0-2.0.0.0.sql", StringComparison.Ordinal));
            // The log shows CREATE TABLE TBL_SCHEMA_VERSION exactly once.
            Assert.Single(Regex.Matches(log, "CREATE TABLE TBL_SCHEMA_VERSION"));
            Assert.Contains("The database upgrade succeeded.", log);
            // Debug lines go to the log file but not to the console when -verbose is not given.
            Assert.Contains("DEBUG DatabaseManager.RefreshDatabaseState()", log);
            Assert.DoesNotContain("DatabaseManager.RefreshDatabaseState()", result.Item2);
        }

        [Fact]
        public void ALegacyOracleDatabaseIsUpgradedToCurrent()
        {
            string database = Helpers.Database("oracle", true);

            Tuple<int, string> result = Upgrade("Oracle", database);

            Assert.Equal(0, result.Item1);
            // The console reports the state found before the upgrade.
            Assert.Contains("The database is older than required: version 0.0.0.0, required version 2.0.0.0.", result.Item2);
            Assert.Equal("2.0.0.0\n", Helpers.Sql(database, "SELECT VERSION FROM TBL_SCHEMA_VERSION"));
            // TBL_ACTIONS has a primary key after the upgrade.
            Assert.Equal("PRIMARY\n", Helpers.Sql(database, "SELECT DISTINCT INDEX_NAME FROM information_schema.STATISTICS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = 'TBL_ACTIONS' AND INDEX_NAME = 'PRIMARY'"));
        }

        [Fact]
        public void A1000DatabaseRunsOnlyTheSecondUpgrade()
        {
            string database = Helpers.Database("sqlserver", true, false, "1.0.0.0");

            // With -verbose, the script name, the starting version and the executed SQL reach the
            // console.
            Tuple<int, string> result = Upgrade("SQLServer", database, "-verbose");

            Assert.Equal(0, result.Item1);
            Assert.DoesNotContain("upgrade_0.0.0.0-1.0.0.0.sql", result.Item2);
            Assert.Contains("upgrade_1.0.0.0-2.0.0.0.sql", result.Item2);
            Assert.Contains("StartingVersion = 1.0.0.0", result.Item2);
            Assert.Contains("UPDATE TBL_SCHEMA_VERSION SET VERSION = '2.0.0.0'", result.Item2);
            Assert.Equal("2.0.0.0\n", Helpers.Sql(database, "SELECT VERSION FROM TBL_SCHEMA_VERSION"));
        }

        [Fact]
        public void AVersionThatNoUpgraderStartsFromIsLeftAlone()
        {
            string database = Helpers.Database("sqlserver", true, false, "1.5.0.0");

            Tuple<int, string> result = Upgrade("SQLServer", database);

            Assert.Equal(5, result.Item1);
            Assert.Contains("The database is not current after the upgrade.", result.Item2);
            Assert.Equal("1.5.0.0\n", Helpers.Sql(database, "SELECT VERSION FROM TBL_SCHEMA_VERSION"));
        }

        [Fact]
        public void OnlyAnOlderDatabaseIsUpgraded()
        {
            Tuple<int, string> uninitialized = Upgrade("SQLServer", Helpers.Database("sqlserver", false));
            Assert.Equal(2, uninitialized.Item1);
            Assert.Contains("The database is not initialized.", uninitialized.Item2);

            Tuple<int, string> newer = Upgrade("SQLServer", Helpers.Database("sqlserver", true, false, "3.0.0.0"));
            Assert.Equal(2, newer.Item1);
            Assert.Contains("The database is newer than this program supports", newer.Item2);

            string current = Helpers.Database("sqlserver", true, false, "2.0.0.0");
            Tuple<int, string> result = Upgrade("SQLServer", current);
            Assert.Equal(0, result.Item1);
            // No "Executing" line appears, so no script ran for the current database.
            Assert.DoesNotContain("Executing", result.Item2);
            // DESCRIPTION still reports latin1, not the utf8mb3 a legacy database ends with after
            // an upgrade.
            Assert.Equal("latin1\n", Helpers.Sql(current, "SELECT MIN(CHARACTER_SET_NAME) FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = 'TBL_ACTIONS' AND COLUMN_NAME = 'DESCRIPTION'"));
        }

        private Tuple<int, string> Upgrade(string pType, string pConnectionString, params string[] pOptions)
        {
            // Every run gets the shipped scripts and an explicit connection string; the extra
            // options follow these.
            string[] args = { "-action=UpgradeSchema", "-databasetype=" + pType, "-scriptdir=" + Helpers.ScriptDir, "-connectionstring=" + pConnectionString };
            return Helpers.Run(_directory, args.Concat(pOptions).ToArray());
        }
    }
}
