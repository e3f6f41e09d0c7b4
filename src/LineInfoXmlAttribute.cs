/*
 * An XML attribute that stores the line and position its reader reported when the attribute was
 * built, and exposes them through IXmlLineInfo. LineInfoXmlDocument creates these attributes while
 * it loads a document.
 */
using System.Xml;

namespace Microsoft.Speech.Tools
{
    internal class LineInfoXmlAttribute : XmlAttribute, IXmlLineInfo
    {
        private bool hasLineInfo;

        private int lineNumber;

        private int linePosition;

        internal LineInfoXmlAttribute(string prefix, string localName, string namespaceURI, XmlDocument parent, IXmlLineInfo lineInfo)
            : base(prefix, localName, namespaceURI, parent)
        {
            // The position is copied here rather than read later, because the reader moves on. If
            // there is no line info, both numbers stay 0.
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
