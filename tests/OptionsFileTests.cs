/*
 * Covers -optionsfile, a properties file whose keys are option names without dashes. One test
 * shows command-line values winning over the file's values. The other shows the argument errors
 * for a file that cannot be read or cannot be parsed.
 */
using System;
using System.IO;
using Xunit;

namespace DBUtility.Tests
{
    public class OptionsFileTests
    {
        private readonly string _directory = Helpers.NewDirectory();

        [Fact]
        public void TheCommandLineWinsOverTheOptionsFile()
        {
            string optionsFile = Path.Combine(_directory, "options.properties");
            // The file mixes a "#" comment with " = " and ":" separators, all of which properties
            // syntax accepts.
            File.WriteAllText(optionsFile, "# connection\naction = CheckVersion\ndatabasetype:Oracle\nservername=fromfile\ninstancename=FILE\nusername=scott\npassword=tiger\n");

            // The file is made immutable, which keeps even root from opening it for writing.
            Helpers.Shell("chattr", "+i", optionsFile);
            try
            {
                // -servername replaces the file's value, and so does instancename given without a
                // dash. The database type, user and password still come from the file.
                Tuple<int, string> result = Helpers.Run(_directory, "-optionsfile=options.properties", "-servername=cmdline", "instancename=ORCL");

                Assert.Equal(4, result.Item1);
                // No port is given anywhere, so 1521 appears. The password "tiger" has no
                // semicolon, so its mask is not quoted, unlike the Oracle case in
                // ConnectionPropertiesTests.
                Assert.Contains("(HOST=cmdline)(PORT=1521)))(CONNECT_DATA=(SERVICE_NAME=ORCL)));Persist Security Info=true;User Id=scott;Password=********", result.Item2);
                Assert.DoesNotContain("fromfile", result.Item2);
            }
            finally
            {
                Helpers.Shell("chattr", "-i", optionsFile);
            }
        }

        [Fact]
        public void AMissingOrMalformedOptionsFileIsAnArgumentError()
        {
            Tuple<int, string> missing = Helpers.Run(_directory, "-optionsfile=missing.properties", "-action=CheckVersion");
            Assert.Equal(3, missing.Item1);
            Assert.Contains("Invalid option -optionsfile: unable to read the file.", missing.Item2);

            File.WriteAllText(Path.Combine(_directory, "bad.properties"), "servername=\\u12\n");
            Tuple<int, string> malformed = Helpers.Run(_directory, "-optionsfile=bad.properties", "-action=CheckVersion");
            Assert.Equal(3, malformed.Item1);
            Assert.Contains("Failed to load the options file \"bad.properties\"", malformed.Item2);
        }
    }
}
