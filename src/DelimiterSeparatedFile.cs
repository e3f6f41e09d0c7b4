/*
 * Describes a delimited text file by its delimiter, path and escaping flag. Each GetEnumerator
 * call opens a new DelimitedFileIterator on the file, and GetWriter creates a
 * SpeechDataTableWriter with the same three settings.
 */
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Speech.Tools
{
    public class DelimiterSeparatedFile : ISpeechDataTable
    {
        char delimiterCharacter;
        bool escapeDelimiterCharacter;

        string fileName;

        /// <summary>
        /// Escaping defaults to off.
        /// </summary>
        public DelimiterSeparatedFile(char delimiter, string fileName) :
            this(delimiter, fileName, false)
        {
        }

        public DelimiterSeparatedFile(char delimiter, string fileName, bool escapeDelimiterCharacter)
        {
            this.delimiterCharacter = delimiter;
            this.fileName = fileName;
            this.escapeDelimiterCharacter = escapeDelimiterCharacter;
        }

        #region ISpeechDataTable Members

        public IEnumerator<SpeechDataRow> GetEnumerator()
        {
            // The caller must dispose the returned enumerator to close the file; foreach does this
            // automatically.
            return new DelimitedFileIterator(delimiterCharacter, fileName, escapeDelimiterCharacter); 
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator(); 
        }

        public SpeechDataTableWriter GetWriter()
        {
            return new SpeechDataTableWriter(delimiterCharacter, fileName, escapeDelimiterCharacter);
        }
        #endregion
    }
}
