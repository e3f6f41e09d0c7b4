/*
 * Loads a configuration from an XML element and persists it back into one.
 */
using System.Xml.Linq;

namespace Microsoft.Speech.Tools
{
    public interface ICustomConfiguration
    {
        void Initialize(XElement rootElement);

        XElement Persist();
    }
}
