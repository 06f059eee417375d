// A small stand-in that replaces the outside library Kajabity.Tools.Java (which is not served
// by any package registry), written from the program's calls.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;

namespace Kajabity.Tools.Java
{
    /// <summary>
    /// A Hashtable of string keys and values read from and written to Java .properties format.
    /// </summary>
    [Serializable]
    public class JavaProperties : Hashtable
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        /// <summary>
        /// Reads ISO-8859-1 properties from the stream, leaving the stream open.
        /// </summary>
        public void Load(Stream pStream)
        {
            var reader = new StreamReader(pStream, Latin1, false, 1024, true);
            string line;
            int lineNumber = 0;
            while ((line = reader.ReadLine()) != null)
            {
                lineNumber++;
                int startLine = lineNumber;
                line = line.TrimStart(' ', '\t', '\f');
                if (line.Length == 0 || line[0] == '#' || line[0] == '!')
                {
                    continue;
                }

                while (EndsWithOddBackslashes(line))
                {
                    line = line.Substring(0, line.Length - 1);
                    string next = reader.ReadLine();
                    if (next == null)
                    {
                        break;
                    }

                    lineNumber++;
                    line += next.TrimStart(' ', '\t', '\f');
                }

                int i = 0;
                while (i < line.Length && line[i] != '=' && line[i] != ':' && !IsSpace(line[i]))
                {
                    i += line[i] == '\\' ? 2 : 1;
                }

                int keyEnd = Math.Min(i, line.Length);
                while (i < line.Length && IsSpace(line[i]))
                {
                    i++;
                }

                if (i < line.Length && (line[i] == '=' || line[i] == ':'))
                {
                    i++;
                }

                while (i < line.Length && IsSpace(line[i]))
                {
                    i++;
                }

                this[Unescape(line.Substring(0, keyEnd), startLine)] = Unescape(line.Substring(i), startLine);
            }
        }

        /// <summary>
        /// Sets a property value.
        /// </summary>
        public void SetProperty(string pKey, string pValue)
        {
            this[pKey] = pValue;
        }

        /// <summary>
        /// Writes the properties in ISO-8859-1, with an optional comment line first.
        /// </summary>
        public void Store(Stream pStream, string pComments)
        {
            var writer = new StreamWriter(pStream, Latin1, 1024, true);
            if (pComments != null)
            {
                writer.Write("#" + pComments + "\n");
            }

            foreach (DictionaryEntry entry in this)
            {
                writer.Write(Escape((string)entry.Key, true) + "=" + Escape((string)entry.Value, false) + "\n");
            }

            writer.Flush();
        }

        private static bool IsSpace(char pChar)
        {
            return pChar == ' ' || pChar == '\t' || pChar == '\f';
        }

        private static bool EndsWithOddBackslashes(string pLine)
        {
            int count = 0;
            for (int i = pLine.Length - 1; i >= 0 && pLine[i] == '\\'; i--)
            {
                count++;
            }

            return count % 2 == 1;
        }

        private static string Unescape(string pText, int pLineNumber)
        {
            var sb = new StringBuilder(pText.Length);
            for (int i = 0; i < pText.Length; i++)
            {
                char c = pText[i];
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }

                if (++i == pText.Length)
                {
                    break;
                }

                c = pText[i];
                if (c == 'u')
                {
                    int code;
                    if (i + 4 >= pText.Length
                        || !int.TryParse(pText.Substring(i + 1, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                    {
                        throw new ParseException(string.Format(CultureInfo.InvariantCulture,
                            "Malformed \\uXXXX escape on line {0}: four hex digits are required.", pLineNumber));
                    }

                    sb.Append((char)code);
                    i += 4;
                }
                else
                {
                    int control = "tnrf".IndexOf(c);
                    sb.Append(control >= 0 ? "\t\n\r\f"[control] : c);
                }
            }

            return sb.ToString();
        }

        private static string Escape(string pText, bool pIsKey)
        {
            var sb = new StringBuilder(pText.Length * 2);
            for (int i = 0; i < pText.Length; i++)
            {
                char c = pText[i];
                int control = "\t\n\r\f".IndexOf(c);
                if (control >= 0)
                {
                    sb.Append('\\').Append("tnrf"[control]);
                }
                else if ("\\=:#!".IndexOf(c) >= 0 || (c == ' ' && (pIsKey || i == 0)))
                {
                    sb.Append('\\').Append(c);
                }
                else if (c < 0x20 || c > 0x7E)
                {
                    sb.Append("\\u").Append(((int)c).ToString("X4", CultureInfo.InvariantCulture));
                }
                else
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }
    }
}
