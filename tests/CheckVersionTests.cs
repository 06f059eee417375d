/*
 * Runs the CheckVersion action against freshly created SQL Server databases in four states. For
 * each state it checks the console message, the exit code and the properties written to the result
 * file. A second test gives a wrong password and checks that the error file is replaced. Every run
 * goes through Helpers.Run in this instance's own directory, so relative file names such as
 * result.properties and error.txt resolve there.
 */
using System;
using System.IO;
using Xunit;

namespace DBUtility.Tests
{
    public class CheckVersionTests
    {
        /// <summary>
        /// xUnit makes a fresh instance for every test, so each test gets its own new directory and
        /// the tests never share files.
        /// </summary>
        private readonly string _directory = Helpers.NewDirectory();

        [Fact]
        public void EachStateIsReportedAndRecorded()
        {
            AssertState(Helpers.Database("sqlserver", false), "The database is not initialized.", 2);
            AssertState(Helpers.Database("sqlserver", true), "The database is older than required: version 0.0.0.0, required version 2.0.0.0.", 3);
            AssertState(Helpers.Database("sqlserver", true, false, "2.0.0.0"), "The database is current: version 2.0.0.0.", 4);
            AssertState(Helpers.Database("sqlserver", true, false, "3.0.0.0"), "The database is newer than this program supports: version 3.0.0.0, required version 2.0.0.0.", 5);
        }

        [Fact]
        public void AFailedConnectionReplacesTheErrorFile()
        {
            string errorFile = Path.Combine(_directory, "error.txt");
            File.WriteAllText(errorFile, "an older error");
            // Only the password is changed, so the connection fails while the rest of the string
            // stays valid.
            string connectionString = Helpers.Database("sqlserver", true).Replace("Password=secret", "Password=wrong");

            // The relative -errorfile is resolved against the working directory, which is
            // _directory.
            Tuple<int, string> result = Helpers.Run(_directory, "-action=CheckVersion", "-databasetype=SQLServer", "-connectionstring=" + connectionString, "-errorfile=error.txt");

            Assert.Equal(4, result.Item1);
            string error = File.ReadAllText(errorFile);
            // The message repeats the connection string with the password replaced by eight
            // asterisks.
            Assert.StartsWith("Failed to connect to the database with the connection string: " + connectionString.Replace("Password=wrong", "Password=********"), error);
            // The earlier content is gone, so the file is overwritten, not appended to.
            Assert.DoesNotContain("an older error", error);

            // The error file's directory does not exist, yet the exit code stays 4 and the message
            // still reaches the console output.
            Tuple<int, string> noDirectory = Helpers.Run(_directory, "-action=CheckVersion", "-databasetype=SQLServer", "-connectionstring=" + connectionString, "-errorfile=missing/error.txt");
            Assert.Equal(4, noDirectory.Item1);
            Assert.Contains("Failed to connect to the database", noDirectory.Item2);
        }

        private void AssertState(string pConnectionString, string pMessage, int pState)
        {
            // Deleting first means each of the four calls reads only what its own run wrote;
            // File.Delete does nothing when the file is missing.
            File.Delete(Path.Combine(_directory, "result.properties"));
            Tuple<int, string> result = Helpers.Run(_directory, "-action=CheckVersion", "-databasetype=SQLServer", "-connectionstring=" + pConnectionString, "-resultfile=result.properties");

            // CheckVersion exits with 0 in every state; the state is carried by the message and
            // the result file.
            Assert.Equal(0, result.Item1);
            Assert.Contains(pMessage, result.Item2);
            string[] recorded = File.ReadAllLines(Path.Combine(_directory, "result.properties"));
            Assert.Contains("DatabaseState=" + pState, recorded);
            Assert.Contains("HasPrerequisitesFailure=False", recorded);
        }
    }
}
