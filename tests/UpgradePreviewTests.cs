/*
 * Runs UpgradePreview, which writes a commented report followed by the upgrade's SQL to
 * -scriptfile and records HasPrerequisitesFailure in -resultfile. The tests cover an older
 * database of each type, login checks that fail with a limited login and pass otherwise, and an
 * uninitialized database whose report stops at its state.
 */
using System;
using System.IO;
using Xunit;

namespace DBUtility.Tests
{
    public class UpgradePreviewTests
    {
        private readonly string _directory = Helpers.NewDirectory();

        [Fact]
        public void ThePreviewOfAnOlderSQLServerDatabaseChecksForDbOwner()
        {
            // The limited login fails the db_owner check, so HasPrerequisitesFailure is True, yet
            // Preview still requires exit code 0.
            string preview = Preview("SQLServer", Helpers.Database("sqlserver", true, true), "True");
            Assert.Contains("-- WARNING: this database must be upgraded", preview);
            Assert.Contains("-- Database state: Older", preview);
            Assert.Contains("-- Current database version: 0.0.0.0", preview);
            Assert.Contains("-- Required database version: 2.0.0.0", preview);
            Assert.Contains("-- FAIL: the login is a member of the db_owner role.", preview);
            Assert.Matches(@"-- Database size: [\d.,]+ KB", preview);
            // The oldest transaction is printed in the current culture's long date format, the
            // same format this line builds.
            Assert.Contains("-- Oldest transaction: " + new DateTime(2001, 2, 3).ToString("D"), preview);
            // The report comes before the upgrade's SQL, which includes the version update.
            Assert.True(preview.IndexOf("-- SQL commands of the upgrade:", StringComparison.Ordinal) < preview.IndexOf("UPDATE TBL_SCHEMA_VERSION SET VERSION = '2.0.0.0'", StringComparison.Ordinal));

            Assert.Contains("-- PASS: the login is a member of the db_owner role.", Preview("SQLServer", Helpers.Database("sqlserver", true), "False"));
        }

        [Fact]
        public void ThePreviewOfAnOlderOracleDatabaseChecksThePrivileges()
        {
            string preview = Preview("Oracle", Helpers.Database("oracle", true, true), "True");
            Assert.Contains("-- FAIL: the login holds the privilege CREATE TABLE.", preview);
            Assert.Contains("-- PASS: the login holds the privilege CREATE SESSION.", preview);
            // Oracle statements are delimited by a slash on its own line.
            Assert.Contains("CREATE TABLE TBL_SCHEMA_VERSION (VERSION VARCHAR2(32) NOT NULL)" + Environment.NewLine + "/", preview);
        }

        [Fact]
        public void ThePreviewOfAnUninitializedDatabaseStopsAtItsState()
        {
            string preview = Preview("SQLServer", Helpers.Database("sqlserver", false), "False");
            // The file holds only the state line; the trim removes a leading byte order mark and
            // the surrounding line breaks.
            Assert.Equal("-- Database state: Uninitialized", preview.Trim('\uFEFF', '\r', '\n'));
        }

        private string Preview(string pType, string pConnectionString, string pHasPrerequisitesFailure)
        {
            // A fresh name on every call lets one test run several previews in the same directory.
            string name = Guid.NewGuid().ToString("N");
            Tuple<int, string> result = Helpers.Run(_directory, "-action=UpgradePreview", "-databasetype=" + pType, "-scriptdir=" + Helpers.ScriptDir, "-connectionstring=" + pConnectionString, "-scriptfile=" + name + ".sql", "-resultfile=" + name + ".properties");

            Assert.Equal(0, result.Item1);
            Assert.Contains("HasPrerequisitesFailure=" + pHasPrerequisitesFailure, File.ReadAllLines(Path.Combine(_directory, name + ".properties")));
            return File.ReadAllText(Path.Combine(_directory, name + ".sql"));
        }
    }
}
