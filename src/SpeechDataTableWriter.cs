/*
 * Writes rows of cells to a file, one line per row, with the separator between cells. It can
 * optionally put a backslash before characters that would confuse parsing. The writer is created
 * internally with its separator, target file and escape flag, and Dispose closes the file.
 */
using System;
using System.Globalization;
using System.IO;

namespace Microsoft.Speech.Tools
{
    public class SpeechDataTableWriter : IDisposable
    {
        private bool escapeDelimiter;

        private char separator;

        private StreamWriter writer;

        internal SpeechDataTableWriter(char separator, string fileName, bool escapeDelimiter)
        {
            this.separator = separator;
            this.escapeDelimiter = escapeDelimiter;
            this.writer = new StreamWriter(fileName);
        }

        public void Write(SpeechDataRow row)
        {
            this.Write(row.Cells);
        }

        /// <summary>
        /// A null cell writes nothing but still gets its separator, so columns stay aligned: with a
        /// tab, ("a", null, 3) gives a, tab, tab, 3. IFormattable values use the invariant culture,
        /// so 1.5 is always written as 1.5.
        /// </summary>
        public void Write(params object[] cells)
        {
            for (int i = 0; i < cells.Length; i++)
            {
                if (i != 0)
                {
                    this.writer.Write(this.separator);
                }

                if (cells[i] != null)
                {
                    if (cells[i] is IFormattable)
                    {
                        // This call resolves to the private string overload, so escaping applies
                        // to every cell.
                        this.Write(((IFormattable)cells[i]).ToString(null, CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        this.Write(cells[i].ToString());
                    }
                }
            }

            this.writer.WriteLine();
        }

        public void Dispose()
        {
            if (this.writer != null)
            {
                this.writer.Dispose();
                this.writer = null;
            }
        }

        /// <summary>
        /// With escaping on, a backslash is written before each backslash, double quote and
        /// separator. With a comma separator, a,"b becomes a\,\"b.
        /// </summary>
        private void Write(string value)
        {
            if (this.escapeDelimiter)
            {
                foreach (char target in value)
                {
                    if (target == '\\' || target == '"' || target == this.separator)
                    {
                        this.writer.Write('\\');
                    }
                
                    this.writer.Write(target);
                }
            }
            else
            {
                this.writer.Write(value);
            }
        }
    }
}
