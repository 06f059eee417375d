/*
 * Exercises CreateScript, which joins the create_*.sql files from the database type's folder under
 * -scriptdir into one script file. The tests check the order and delimiters of the joined
 * statements and that an existing script file is left as it was. They also check the argument
 * errors for a missing -scriptfile or scripts folder, and that a missing create file leaves no
 * partial output.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace DBUtility.Tests
{
    public class CreateScriptTests
    {
        private readonly string _directory = Helpers.NewDirectory();

        [Fact]
        public void TheCreateFilesAreWrittenInOrderEachStatementWithItsDelimiter()
        {
            // Helpers.ScriptDir is the Scripts folder next to the test binaries; its SQLServer
            // subfolder is read.
            Tuple<int, string> result = Helpers.Run(_directory, "-action=CreateScript", "-databasetype=SQLServer", "-scriptdir=" + Helpers.ScriptDir, "-scriptfile=create.sql");
            Assert.Equal(0, result.Item1);

            string script = File.ReadAllText(Path.Combine(_directory, "create.sql"));
            // No "--" anywhere means comments are stripped while the files are joined.
            Assert.DoesNotContain("--", script);
            string[] order = { "CREATE TABLE TBL_ACTIONS", "ALTER TABLE TBL_ACTIONS ADD CONSTRAINT PK_ACTIONS", "CREATE INDEX", "CREATE PROCEDURE", "CREATE VIEW" };
            // Each statement kind must be found, and comparing the positions with their sorted
            // copy requires them in this order.
            int[] positions = order.Select(s => script.IndexOf(s, StringComparison.Ordinal)).ToArray();
            Assert.DoesNotContain(-1, positions);
            Assert.Equal(positions.OrderBy(p => p), positions);
            // The optional semicolon lets the pattern count every GO line whether or not a
            // semicolon precedes it. That gives seven delimited statements, and the next assertion
            // then requires that no semicolon precedes GO.
            Assert.Equal(7, Regex.Matches(script, @";?\r?\nGO\r?\n").Count);
            Assert.DoesNotMatch(@";\r?\nGO", script);

            // A second run with the same -scriptfile fails with exit code 1 and leaves the first
            // file exactly as it was.
            Tuple<int, string> again = Helpers.Run(_directory, "-action=CreateScript", "-databasetype=SQLServer", "-scriptdir=" + Helpers.ScriptDir, "-scriptfile=create.sql");
            Assert.Equal(1, again.Item1);
            Assert.Contains("The script file \"create.sql\" already exists.", again.Item2);
            Assert.Equal(script, File.ReadAllText(Path.Combine(_directory, "create.sql")));
        }

        [Fact]
        public void AMissingScriptFileOrScriptsFolderIsAnArgumentError()
        {
            Tuple<int, string> noScriptFile = Helpers.Run(_directory, "-action=CreateScript", "-databasetype=Oracle", "-scriptdir=" + Helpers.ScriptDir);
            Assert.Equal(3, noScriptFile.Item1);
            Assert.Contains("Missing required option: -scriptfile", noScriptFile.Item2);

            // _directory has no Oracle subfolder, so it fails the -scriptdir check.
            Tuple<int, string> noFolder = Helpers.Run(_directory, "-action=CreateScript", "-databasetype=Oracle", "-scriptdir=" + _directory, "-scriptfile=create.sql");
            Assert.Equal(3, noFolder.Item1);
            Assert.Contains("The directory given for -scriptdir holds no scripts folder", noFolder.Item2);
        }

        [Fact]
        public void AMissingCreateFileLeavesNoPartialScript()
        {
            // A private Oracle folder, copied from the shipped one without create_4_indexes.sql.
            string scripts = Path.Combine(_directory, "Oracle");
            Directory.CreateDirectory(scripts);
            foreach (string file in Directory.GetFiles(Path.Combine(Helpers.ScriptDir, "Oracle"), "create_*.sql").Where(f => !f.EndsWith("create_4_indexes.sql", StringComparison.Ordinal)))
            {
                File.Copy(file, Path.Combine(scripts, Path.GetFileName(file)));
            }

            Tuple<int, string> result = Helpers.Run(_directory, "-action=CreateScript", "-databasetype=Oracle", "-scriptdir=" + _directory, "-scriptfile=create.sql");

            Assert.Equal(1, result.Item1);
            Assert.Contains("create_4_indexes.sql", result.Item2);
            // Nothing is written when one input is missing, not even the statements from the files
            // before it.
            Assert.False(File.Exists(Path.Combine(_directory, "create.sql")));
        }
    }
}
