/*
 * An XML element that stores the line and position its reader reported when the element was built,
 * and exposes them through IXmlLineInfo. LineInfoXmlDocument creates these elements while it loads
 * a document.
 */
using System.Xml;

namespace Microsoft.Speech.Tools
{
    internal class LineInfoXmlElement : XmlElement, IXmlLineInfo
    {
        private bool hasLineInfo;

        private int lineNumber;

        private int linePosition;

        internal LineInfoXmlElement(string prefix, string localName, string namespaceURI, XmlDocument parent, IXmlLineInfo lineInfo)
            : base(prefix, localName, namespaceURI, parent)
        {
            // This takes a snapshot of the reader's current position. A null reader, or one
            // without line info, leaves HasLineInfo false and both numbers at 0.
            this.hasLineInfo = lineInfo != null && lineInfo.HasLineInfo();

            if (this.hasLineInfo)
            {
                this.lineNumber = lineInfo.LineNumber;
                this.linePosition = lineInfo.LinePosition;
            }
        }

        public int LineNumber
        {
            get
            {
                return this.lineNumber;
            }
        }

        public int LinePosition
        {
            get
            {
                return this.linePosition;
            }
        }

        public bool HasLineInfo()
        {
            return this.hasLineInfo;
        }
    }
}
