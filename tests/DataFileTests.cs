/*
 * Tests of comma and tab separated files: reading with and without escaping, and writing through
 * GetWriter and reading back.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Microsoft.Speech.Tools.Tests
{
    public class DataFileTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates an empty file; each test overwrites it and Dispose deletes it.
        /// </summary>
        private readonly string path = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(this.path);
        }

        [Fact]
        public void CsvCellsKeepEscapedCommasAndQuotedText()
        {
            // With escaping on, the quoted cell keeps its comma and its quotes, "a\,b\\" becomes
            // "a,b\", and ",x," reads as "|x", an empty cell then x.
            File.WriteAllText(this.path, "name,note\nann,\"hello, world\"\nbob,a\\,b\\\\\n\n,x,\n");

            Assert.Equal(
                new[] { "name|note", "ann|\"hello, world\"", "bob|a,b\\", string.Empty, "|x" },
                this.Read(new CsvFile(this.path, true)));
            // Without escaping, commas inside quotes still split cells and backslashes stay as
            // they are.
            Assert.Equal(
                new[] { "name|note", "ann|\"hello| world\"", "bob|a\\|b\\\\", string.Empty, "|x" },
                this.Read(new CsvFile(this.path)));
        }

        [Fact]
        public void TabFilesWrittenThroughTheWriterReadBack()
        {
            var file = new TabFile(this.path, true);
            using (SpeechDataTableWriter writer = file.GetWriter())
            {
                // With escaping on, the embedded tab, the quote and the backslash are each written
                // with a backslash in front, null becomes an empty cell and 1.5 is written as
                // "1.5".
                writer.Write("a\tb", null, 1.5, "q\"\\");
                writer.Write(new SpeechDataRow(new[] { "x", "y" }));
            }

            Assert.Equal("a\\\tb\t\t1.5\tq\\\"\\\\", File.ReadLines(this.path).First());
            Assert.Equal(new[] { "a\tb||1.5|q\"\\", "x|y" }, this.Read(file));
            // Reading without escaping splits at the escaped tab and keeps every backslash.
            Assert.Equal(new[] { "a\\|b||1.5|q\\\"\\\\", "x|y" }, this.Read(new TabFile(this.path)));
        }

        /// <summary>
        /// Joins each row's cells with '|' so that a whole row compares as one string.
        /// </summary>
        private string[] Read(DelimiterSeparatedFile file)
        {
            return file.Select(row => string.Join("|", row.Cells)).ToArray();
        }
    }
}
