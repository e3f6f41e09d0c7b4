/*
 * A start and end position in a source file. ToolsException implements it and copies it from inner
 * exceptions.
 */
namespace Microsoft.Speech.Tools
{
    public interface ISourceSpanInfo
    {
        string SourceUri { get; set; }

        int LineNumber { get; set; }

        int LinePosition { get; set; }

        int EndLineNumber { get; set; }

        int EndLinePosition { get; set; }
    }
}
