/*
 * Tests SQLCommandReader directly: it reads a file into commands split at semicolons that end a
 * line, with or without stripping comments. Read collapses all whitespace runs in each command to
 * one space, so the expected commands can be written on one line.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DBUtility.Utilities;
using Xunit;

namespace DBUtility.Tests
{
    public class SQLCommandReaderTests
    {
        [Fact]
        public void ACommandEndsAtASemicolonThatEndsALineOrAtTheEnd()
        {
            // The semicolon inside the first line does not end a command. The lone ";" line and
            // the blank lines yield no empty command, and the last command ends at end of file
            // without a semicolon.
            Assert.Equal(
                new[] { "SELECT 1; SELECT 2 FROM T", "INSERT INTO T VALUES (1)" },
                Read("SELECT 1; SELECT 2\nFROM T;  \n;\n\nINSERT INTO T VALUES (1)\n", false));
        }

        [Fact]
        public void CommentsAreStripped()
        {
            // Semicolons ending comments do not split commands, and a command holding only a
            // comment is dropped.
            Assert.Equal(
                new[] { "SELECT 1 FROM T", "SELECT 2" },
                Read("-- a heading;\nSELECT 1 -- the first;\n/* a block\n   comment; */ FROM T; /* trailing */\n/* only a comment */;\nSELECT 2;\n", true));
        }

        private static string[] Read(string pText, bool pStripComments)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, pText);
            using (SQLCommandReader reader = new SQLCommandReader(file, pStripComments))
            {
                return reader.Cast<string>().Select(c => Regex.Replace(c, @"\s+", " ")).ToArray();
            }
        }
    }
}
