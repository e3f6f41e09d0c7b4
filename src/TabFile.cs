/*
 * A delimiter-separated file fixed to the tab character. The second constructor also passes on the
 * escape flag.
 */
namespace Microsoft.Speech.Tools
{
    public class TabFile : DelimiterSeparatedFile
    {
        public TabFile(string fileName)
            : base('\t', fileName)
        {
        }

        public TabFile(string fileName, bool escapeTabs)
            : base('\t', fileName, escapeTabs)
        {
        }
    }
}
