/*
 * An attribute that marks a field or property as a configuration option. Through IOptionInfo it
 * carries a display name, the XML form the option takes and an optional index.
 */
using System;

namespace Microsoft.Speech.Tools
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class OptionAttribute : Attribute, IOptionInfo
    {
        private string displayName;

        private XmlFormType xmlForm;

        /// <summary>
        /// Every constructor that takes no XmlFormType sets it to Element. Index stays null unless
        /// the index constructor or the setter provides one.
        /// </summary>
        public OptionAttribute()
        {
            this.xmlForm = XmlFormType.Element;
        }

        public OptionAttribute(XmlFormType xmlForm)
        {
            this.xmlForm = xmlForm;
        }

        public OptionAttribute(string displayName)
        {
            this.displayName = displayName;
            this.xmlForm = XmlFormType.Element;
        }

        /// <summary>
        /// This is the only constructor that sets Index.
        /// </summary>
        public OptionAttribute(XmlFormType xmlForm, int index)
        {
            this.xmlForm = xmlForm;
            this.Index = index;
        }

        public OptionAttribute(XmlFormType xmlForm, string displayName)
        {
            this.displayName = displayName;
            this.xmlForm = xmlForm;
        }

        public string DisplayName
        {
            get
            {
                return this.displayName;
            }

            set
            {
                this.displayName = value;
            }
        }

        public XmlFormType XmlForm
        {
            get
            {
                return this.xmlForm;
            }

            set
            {
                this.xmlForm = value;
            }
        }

        /// <summary>
        /// Gets or sets the index for the option, if needed.
        /// </summary>
        public int? Index { get; set; }
    }
}
