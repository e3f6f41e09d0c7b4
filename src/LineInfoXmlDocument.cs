/*
 * An XmlDocument whose loaded elements and attributes remember their source line and position, so
 * that errors can point into the file.
 */
using System.Xml;

namespace Microsoft.Speech.Tools
{
    public class LineInfoXmlDocument : XmlDocument
    {
        private IXmlLineInfo lineInfo;

        public override void Load(XmlReader reader)
        {
            // The reader is kept so that the node-creation overrides can copy its position at the
            // moment each node is made. A reader without line info makes this null.
            this.lineInfo = reader as IXmlLineInfo;
            base.Load(reader);
        }

        public override XmlElement CreateElement(string prefix, string localName, string namespaceURI)
        {
            return new LineInfoXmlElement(prefix, localName, namespaceURI, this, lineInfo);
        }

        public override XmlAttribute CreateAttribute(string prefix, string localName, string namespaceURI)
        {
            return new LineInfoXmlAttribute(prefix, localName, namespaceURI, this, lineInfo);
        }
    }
}
