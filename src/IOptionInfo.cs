/*
 * The settings an option attribute carries: a display name, an XML form and an optional index.
 */
namespace Microsoft.Speech.Tools
{
    public interface IOptionInfo
    {
        string DisplayName { get; set; }

        XmlFormType XmlForm { get; set; }

        int? Index { get; set; }
    }
}
