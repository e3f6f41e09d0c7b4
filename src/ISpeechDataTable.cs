/*
 * A table of rows that can be enumerated, and written through a SpeechDataTableWriter.
 */
using System.Collections.Generic;

namespace Microsoft.Speech.Tools
{
    public interface ISpeechDataTable : IEnumerable<SpeechDataRow>
    {
        SpeechDataTableWriter GetWriter();
    }
}
