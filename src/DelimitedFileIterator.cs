/*
 * Enumerates a text file one line at a time, splitting each line into cells on a separator
 * character and returning them as SpeechDataRow objects. The constructor opens the file through
 * Reset. MoveNext reads the next line and calls ReadCell repeatedly; each call moves a shared
 * index past one cell and its separator. With escaping on, a backslash makes the next character
 * literal and double quotes protect separators.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Microsoft.Speech.Tools
{
    class DelimitedFileIterator : IEnumerator<SpeechDataRow>
    {
        bool escapeDelimiterCharacter;
        char separator;
        string fileName;
        StreamReader file;
        SpeechDataRow current;

        internal DelimitedFileIterator(char separator, string fileName, bool escapeDelimiterCharacter)
        {
            this.separator = separator;
            this.fileName = fileName;
            this.escapeDelimiterCharacter = escapeDelimiterCharacter;
            Reset();
        }

        #region IEnumerator Members

        public SpeechDataRow Current
        {
            get { return current; }
        }

        object IEnumerator.Current
        {
            get { return current; }
        }

        public void Dispose()
        {
            if (file != null)
            {
                file.Dispose();
                file = null;
            }
        }

        /// <summary>
        /// An empty line gives a row with no cells, and a trailing separator adds no empty last
        /// cell: "a,b," gives two cells, while ",a" gives "" and "a".
        /// </summary>
        public bool MoveNext()
        {
            string line = file.ReadLine();
            if (line == null)
            {
                current = null;
                return false;
            }

            List<string> result = new List<string>();
            int i = 0;
            while (i < line.Length)
            {
                string cell = ReadCell(line, ref i);
                result.Add(cell);
            }

            current = new SpeechDataRow(result.ToArray());
            return true;
        }

        public void Reset()
        {
            Dispose();
            // Reset reopens the file from the start after closing any earlier reader.
            file = new StreamReader(fileName);
            current = null;
        }

        /// <summary>
        /// With escaping on and a comma separator, the line a\,b,"c,d" gives the cells a,b and
        /// "c,d": the backslash is dropped, the quotes are kept, and the comma between them is not
        /// a split.
        /// </summary>
        private string ReadCell(string line, ref int index)
        {
            bool inString = false;
            bool escaped = false;
            StringBuilder sb = new StringBuilder();
            while (index < line.Length)
            {
                if (escaped)
                {
                    sb.Append(line[index]);
                    escaped = false;
                }
                else
                {
                    if (!inString && line[index] == separator)
                    {
                        ++index; // consume, but don't include in result
                        return sb.ToString();
                    }
                    else if (escapeDelimiterCharacter && line[index] == '\\')
                    {
                        escaped = true;
                    }
                    else
                    {
                        sb.Append(line[index]);
                        if (escapeDelimiterCharacter && line[index] == '"')
                        {
                            inString = !inString;
                        }
                    }
                }
                ++index; // consume char
            }
            // no more delimeter
            return sb.ToString();
        }
        #endregion
    }
}
