/*
 * Holds one table row as an array of cell strings. Cells returns that same array, not a copy.
 */
namespace Microsoft.Speech.Tools
{
    public class SpeechDataRow
    {
        private string[] cells;

        public SpeechDataRow(string[] cells)
        {
            this.cells = cells;
        }

        public string[] Cells
        {
            get
            {
                return cells;
            }
        }
    }
}
