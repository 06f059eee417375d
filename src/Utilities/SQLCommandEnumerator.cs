using System;
using System.Collections;
using System.IO;
using System.Text;

namespace DBUtility.Utilities
{
    /// <summary>
    /// Enumerates the commands of a SQL file. A command ends at a semicolon that ends a line, or at
    /// the end of the file; it is given trimmed and without that semicolon, and empty commands are
    /// skipped.
    /// </summary>
    internal class SQLCommandEnumerator : IEnumerator
    {
        private const string LineCommentStart = "--";
        private const string BlockCommentStart = "/*";
        private const string BlockCommentEnd = "*/";
        private const string Terminator = ";";

        /// <summary>
        /// The reader belongs to the <see cref="SQLCommandReader"/> and is shared, so the
        /// enumerator cannot be reset.
        /// </summary>
        private readonly StreamReader _sqlFile;
        private readonly bool _stripComments;
        private bool _inBlockComment;

        public SQLCommandEnumerator(StreamReader pSqlFile, bool pStripComments)
        {
            _sqlFile = pSqlFile;
            _stripComments = pStripComments;
        }

        public object Current { get; private set; }

        public bool MoveNext()
        {
            StringBuilder command = new StringBuilder();
            string line;
            while ((line = _sqlFile.ReadLine()) != null)
            {
                if (_stripComments)
                {
                    line = StripComments(line);
                }

                string trimmedLine = line.TrimEnd();
                if (!trimmedLine.EndsWith(Terminator, StringComparison.Ordinal))
                {
                    command.AppendLine(line);
                    continue;
                }

                command.AppendLine(trimmedLine.Substring(0, trimmedLine.Length - Terminator.Length));
                if (SetCurrent(command))
                {
                    return true;
                }

                command.Length = 0;
            }

            return SetCurrent(command);
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }

        private bool SetCurrent(StringBuilder pCommand)
        {
            Current = pCommand.ToString().Trim();
            return ((string)Current).Length > 0;
        }

        /// <summary>
        /// Removes "--" comments and "/* */" comments, which do not nest and may span lines.
        /// </summary>
        private string StripComments(string pLine)
        {
            StringBuilder result = new StringBuilder();
            int position = 0;
            while (position < pLine.Length)
            {
                if (_inBlockComment)
                {
                    int end = pLine.IndexOf(BlockCommentEnd, position, StringComparison.Ordinal);
                    if (end < 0)
                    {
                        break;
                    }

                    _inBlockComment = false;
                    position = end + BlockCommentEnd.Length;
                }
                else if (string.CompareOrdinal(pLine, position, LineCommentStart, 0, LineCommentStart.Length) == 0)
                {
                    break;
                }
                else if (string.CompareOrdinal(pLine, position, BlockCommentStart, 0, BlockCommentStart.Length) == 0)
                {
                    _inBlockComment = true;
                    position += BlockCommentStart.Length;
                }
                else
                {
                    result.Append(pLine[position++]);
                }
            }

            return result.ToString();
        }
    }
}
