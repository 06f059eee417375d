using System;
using System.Collections;
using System.Globalization;
using System.IO;
using DBUtility.Resources;

namespace DBUtility.Utilities
{
    /// <summary>
    /// Represents a file containing SQL commands delimited by a TERMINATOR (semicolon) followed by one or
    /// more new line characters, i.e "...;<\r\n>*" or "...;<\n>*".
    /// </summary>
    /// <remarks>
    /// Notes:
    /// <list type="bullet">
    /// <item> Only a single line of single-line or multi-line comments are supported.
    ///   <list type="bullet">
    ///   <item>eg. This is supported:
    ///     X /* Multi-line comment with a single multi-line comment start marker, and a single multi-line comment end marker.*/
    ///   </item>
    ///   <item>eg. This is not supported:
    ///     X /* Multi-line comment with multiple multi-line comment start markers, and a single multi-line comment end marker.
    ///        *  Subsequent multi-line comment start markers do not begin a nested comment.
    ///        *  /*
    ///        */
    ///   </item>
    ///   <item>eg. This is not supported:
    ///     X /* Multi-line comment with a single multi-line comment start marker, and multiple multi-line comment end markers.
    ///        *  Subsequent multi-line comment end markers do not begin a new comment.
    ///        */
    ///        */
    ///   </item>
    ///   </list>
    /// </item>
    /// </list>
    /// </remarks>
    internal class SQLCommandReader : IDisposable, IEnumerable
    {
        /// <summary>
        /// One reader is shared by every enumerator this instance hands out, so enumerating twice
        /// continues from where the previous pass stopped instead of restarting at the top of the
        /// file.
        /// </summary>
        private readonly StreamReader _sqlFile;
        private readonly bool _stripComments;

        public SQLCommandReader(string pFilename, bool pStripComments)
        {
            _stripComments = pStripComments;

            // A missing file is reported through a localized FileNotFoundException that carries
            // the file name, rather than surfacing the raw error from File.OpenText.
            if (File.Exists(pFilename))
            {
                _sqlFile = File.OpenText(pFilename);
            }
            else
                throw new FileNotFoundException(String.Format(CultureInfo.CurrentCulture, DBUtilityStrings.FileNotFoundErrorMessage, pFilename));
        }

        #region IDisposable Members

        /// <summary>
        /// Closes the underlying file, after which any enumerator obtained from GetEnumerator can
        /// no longer read.
        /// </summary>
        public void Dispose()
        {
            _sqlFile.Dispose();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Returning the concrete enumerator type lets foreach bind to it directly; the non-generic
        /// IEnumerable path delegates here.
        /// </summary>
        public SQLCommandEnumerator GetEnumerator()
        {
            return new SQLCommandEnumerator(_sqlFile, _stripComments);
        }
    }
}
