/*
 * Exposes a category item's token and version as strings.
 */
namespace Microsoft.Speech.Tools
{
    public interface ICategoryItemMetadata
    {
        string Token
        {
            get;
        }

        string Version
        {
            get;
        }
    }
}
