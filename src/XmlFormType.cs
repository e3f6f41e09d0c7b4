/*
 * How an option appears in XML; OptionAttribute defaults it to Element.
 */
namespace Microsoft.Speech.Tools
{
    public enum XmlFormType
    {
        Element,

        Attribute,

        Content,

        RawElement
    }
}
