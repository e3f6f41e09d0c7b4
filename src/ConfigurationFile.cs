/*
 * Adds a remembered file name to the XML mapping so a configuration can be opened from a file and
 * saved back to it. Open records the name and SourceUri, then loads through InitializeAndLoad.
 * SaveAs sets a new name and a default root name, and Save writes the root element with
 * xml:space="preserve" and lets SaveXml fill it.
 */
using System;
using System.IO;
using System.Xml;

namespace Microsoft.Speech.Tools
{
    public abstract class ConfigurationFile : ConfigurableObject
    {
        /// <summary>
        /// Root name SaveAs uses when none was loaded or set.
        /// </summary>
        const string DefaultRootElementName = "Configuration";

        /// <summary>
        /// Set by the file-name Open overloads and by SaveAs; Save refuses to run while it is null,
        /// and the XmlReader overload leaves it unset.
        /// </summary>
        string fileName;

        public void Open(string filename)
        {
            Open(filename, XmlParseOptions.None);
        }

        public void Open(string filename, XmlParseOptions xmlParseOptions)
        {
            XmlParseOptions = xmlParseOptions;

            fileName = filename;
            FileInfo fi = new FileInfo(fileName);
            // Only the bare file name, without its directory, is kept for error messages.
            SourceUri = fi.Name;

            InitializeAndLoad(filename);
        }

        /// <summary>
        /// Loads a configuration file from a given Xml reader instance.
        /// Reader is expected to contain the root configuration element that being loaded.
        /// </summary>
        /// <param name="xmlReader"></param>
        public void Open(XmlReader xmlReader, string filename, XmlParseOptions xmlParseOptions)
        {
            XmlParseOptions = xmlParseOptions;

            XmlDocument doc = new LineInfoXmlDocument();

            // ReadNode consumes the reader's current node, which must be an element for the cast
            // to succeed.
            XmlElement rootElement = (XmlElement)doc.ReadNode(xmlReader);
            InitializeAndLoad(rootElement, MakeBaseUri(filename));
        }

        public virtual void SaveAs(string filename)
        {
            this.fileName = filename ?? throw new ToolsException("File name must be specified for SaveAs()");
            FileInfo fi = new FileInfo(fileName);
            SourceUri = fi.Name;

            if (RootElementName == null)
            {
                RootElementName = DefaultRootElementName;
            }

            Save();
        }

        public void Save()
        {
            if (fileName == null)
            {
                throw new ToolsException("File name unknown. Open() or SaveAs() must be called before Save()");
            }

            var settings = new XmlWriterSettings { Indent = true };

            using (XmlWriter writer = XmlWriter.Create(this.fileName, settings))
            {
                Uri baseUri = MakeBaseUri(fileName);
                // write root node
                writer.WriteStartElement(this.RootElementName);
                // LoadXml skips this attribute when the file is read back.
                writer.WriteAttributeString("xml", "space", null, "preserve");

                SaveXml(writer, baseUri);

                writer.WriteEndElement();
            }
        }
    }
}
