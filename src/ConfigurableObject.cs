/*
 * Maps the members of a configured object that carry OptionAttribute onto XML and back. GetOptions
 * reflects over the type hierarchy to build an ordered OptionInfo array. InitializeFields caches
 * that array in the options field, and both saving and loading work from it. Loading runs through
 * InitializeAndLoad or LoadFile into LoadXml, which matches root attributes and child elements to
 * options by name and turns their text into values through Parse and the option's validator.
 * Saving writes attribute options first, then elements, lists and keyed maps, and recurses into
 * nested ConfigurationFile values. OnSave runs before a save and OnLoadComplete after a load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

using DrawingPoint = System.Drawing.Point;
using DrawingSize = System.Drawing.Size;

namespace Microsoft.Speech.Tools
{
    public class ConfigurableObject
    {
        /// <summary>
        /// Element name for each entry of a keyed map; list items instead reuse the option's own
        /// name as their element name.
        /// </summary>
        private const string ArrayItemXmlElementName = "Item";
        /// <summary>
        /// Attribute on each map entry that holds its key; it is also the property name read off
        /// each key/value pair when saving.
        /// </summary>
        private const string DictionaryKeyAttributeName = "Key";
        /// <summary>
        /// Attribute that carries the assembly-qualified name of the concrete class behind an
        /// interface-typed option, so CreatePlugin can instantiate that class when loading.
        /// </summary>
        private const string TypeAttributeName = "Type";

        /// <summary>
        /// Options of ObjectBeingConfigured, sorted by Index; null until InitializeFields or
        /// SetOptions fills it, and once filled InitializeFields leaves it unchanged.
        /// </summary>
        private OptionInfo[] options;

        public ConfigurableObject()
        {
            UseRelativePaths = true;
        }

        #region Public Properties
        /// <summary>
        /// Name of the source file this configurable object was loaded from
        /// This information is used when reporting errors while loading configuration files
        /// </summary>
        public string SourceUri { get; set; }

        /// <summary>
        /// Configurafile objects try to save file paths so that they are relative to the 
        /// path of the configuration file by default. Setting this property to false 
        /// will always save file paths in their absolute path. Some objects, 
        /// such as LibraryCommandSource which need to save an arbitrary configuration
        /// using this object, must set this property to false.
        /// </summary>
        public bool UseRelativePaths { get; set; }

        #endregion

        #region Internal Properties

        /// <summary>
        /// This property identifies the object whose options are configurable
        /// By default it is set to this object. Sub-classes may override this
        /// to specify a different object 
        /// </summary>
        internal virtual object ObjectBeingConfigured
        {
            // Overriding this changes whose members GetOptions reflects over and which object each
            // OptionInfo is bound to for reading and writing values.
            get { return this; }
        }

        /// <summary>
        /// Flags read by ExtractOptionInfos (lower-case attribute names) and copied to nested
        /// configuration files on load; they must be set before the option table is first built,
        /// because InitializeFields builds it only once.
        /// </summary>
        internal XmlParseOptions XmlParseOptions { get; set; }
        /// <summary>
        /// Expected local name of the root element; when empty, LoadXml adopts the name of the
        /// first root it sees, and after that any other root name is rejected.
        /// </summary>
        protected internal string RootElementName { get; set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Saves the current options into the XmlWriter
        /// See property OptionInfo.XmlForm for allowed forms of writing xml output
        /// </summary>
        /// <param name="writer"></param>
        public void SaveXml(XmlWriter writer, Uri baseUri)
        {
            // The hook runs before the options are built and read, so a subclass can bring its
            // members up to date before they are written.
            OnSave(baseUri);

            InitializeFields();

            // Attributes must be written before any child content of the current element, so
            // non-attribute options are deferred to a second pass; null values are skipped and
            // produce no XML at all.
            List<OptionInfo> elementOptions = new List<OptionInfo>();
            foreach (OptionInfo option in this.options)
            {
                object value = option.GetValue();
                if (value != null)
                {
                    if (option.XmlForm == XmlFormType.Attribute)
                    {
                        writer.WriteAttributeString(option.Name, SimpleTypeToString(option.Type, value));
                    }
                    else
                    {
                        elementOptions.Add(option);
                    }
                }
            }

            foreach (OptionInfo option in elementOptions)
            {
                object value = option.GetValue();

                if ((option.XmlForm != XmlFormType.Element &&
                     option.XmlForm != XmlFormType.Content &&
                     option.XmlForm != XmlFormType.RawElement))
                {
                    throw new NotSupportedException("Interal Error: Unknown XmlForm");
                }

                // Each non-null list item becomes its own sibling element named after the option
                // (for Element form), with no wrapping element, which matches how LoadXml hands
                // every such child to ProcessArrayItem.
                if (option.IsArray)
                {
                    // E.g. Attribute option, option.Type: Plugin[]
                    IEnumerable values = (IEnumerable) value;
                    foreach (object val in values)
                    {
                        if (val != null)
                        {
                            WriteValueToXml(writer, baseUri, option, val);
                        }
                    }
                }
                else if (option.IsDictionary)
                {
                    // A map gets one wrapper element named after the option when the form is
                    // Element, with one Item child per entry inside it.
                    WriteStartElement(writer, option);
                    IEnumerable values = (IEnumerable)value;
                    foreach (object valuePair in values)
                    {
                        if (valuePair != null)
                        {
                            // <Option>
                            //   <Item Key="Key1">Value1</Item>
                            //   <Item Key="Key2">Value2</Item>
                            // </Option>
                            writer.WriteStartElement(ArrayItemXmlElementName);

                            // Key value is always serializable to simple types,
                            // i.e. does not need WriteValueToXml()
                            object keyValue = valuePair.GetType().GetProperty(DictionaryKeyAttributeName).GetValue(valuePair, null);
                            // The key is formatted with the option's KeyType rather than the
                            // runtime type of the key; GetKeyFromXml parses it back with that same
                            // type.
                            writer.WriteAttributeString(DictionaryKeyAttributeName, SimpleTypeToString(option.KeyType, keyValue));

                            // Value is either ConfigurationFile (no conversion) or a plugin (type is saved)
                            // Use the same code as for List items
                            object kvValue = valuePair.GetType().GetProperty("Value").GetValue(valuePair, null);
                            // The entry value goes through the Type overload, not the OptionInfo
                            // overload, so it gets no element of its own inside Item, and the
                            // RawElement and ICustomConfiguration branches do not apply to it.
                            WriteValueToXml(writer, baseUri, option.Type, kvValue);
                            
                            writer.WriteEndElement();
                        }
                    }
                    WriteEndElement(writer, option);
                }
                else
                {
                    // For single values the OptionInfo overload chooses between raw XElement
                    // output, custom persistence and a wrapped element.
                    WriteValueToXml(writer, baseUri, option, value);
                }
            }
        }
        #endregion

        #region Internal Methods

        internal static Uri MakeBaseUri(string filename)
        {
            string path = Path.GetDirectoryName(Path.GetFullPath(filename)) + @"\";
            return new Uri(path);
        }

        /// <summary>
        /// Converts date time value to string 
        /// </summary>
        /// <returns>String representation of dateTime</returns>
        internal static string DateTimeToString(DateTime dateTime)
        {
            // Converts to UTC before formatting, so the saved text does not depend on the
            // machine's time zone; the invariant round-trip format ends in "Z", so Parse reads it
            // back as the same instant on any culture and a later save does not shift it again.
            return TimeZoneInfo.ConvertTimeToUtc(dateTime).ToString("o", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes the content of the element the caller has opened, or of the current element when
        /// no wrapper was written.
        /// </summary>
        internal virtual void WriteValueToXml(XmlWriter writer, Uri baseUri, Type type, object value)
        {
            // For an interface-typed value only the Type attribute is written and none of the
            // object's own state; CreatePlugin rebuilds it later with its public parameterless
            // constructor.
            if (type.IsInterface)
            {
                // For interface objects we need to save the actual type explicitly to load later using Activator
                writer.WriteAttributeString(TypeAttributeName, value.GetType().AssemblyQualifiedName);
                return;
            }

            if (type == typeof(System.Xml.Linq.XElement))
            {
                // The XElement is copied node for node into the current element and keeps its own
                // element name.
                writer.WriteNode(((System.Xml.Linq.XElement)value).CreateReader(), false);
                return;
            }

            // Check if the object is also a ConfigurationFile instance
            ConfigurationFile objAsConfigurationFile = value as ConfigurationFile;
            if (objAsConfigurationFile != null)
            {
                // A nested configuration inherits this object's relative-path setting and writes
                // into the current element against the same baseUri.
                objAsConfigurationFile.UseRelativePaths = UseRelativePaths;
                objAsConfigurationFile.SaveXml(writer, baseUri);
            }
            else
            {
                // Any other value becomes text through SimpleTypeToString, which Parse reads back
                // on load.
                writer.WriteString(SimpleTypeToString(type, value));
            }
        }

        internal void Initialize()
        {
            // Nothing to do
        }

        /// <summary>
        /// Builds the option table if needed and resets every option before loading, so the file is
        /// applied to freshly reset options rather than on top of an earlier load.
        /// </summary>
        internal void InitializeAndLoad(string filename)
        {
            this.InitializeFields();
            ClearFields();
            LoadFile(filename);
        }

        internal void LoadFile(string filename)
        {
            // CreateExceptionAtNode takes line numbers from nodes that implement IXmlLineInfo, so
            // errors can point into this document.
            XmlDocument document = new LineInfoXmlDocument();
            // With a null resolver the document does not fetch external DTDs or entities while
            // loading.
            document.XmlResolver = null;
            document.Load(filename);
            // The base URI passed down is the directory that contains the file.
            this.LoadXml(document.DocumentElement, MakeBaseUri(filename));
        }

        internal void InitializeAndLoad(
            XmlElement rootElement,
            Uri baseUri)
        {
            // An ICustomConfiguration receives the whole element and parses it itself, bypassing
            // the option table, ClearFields, LoadXml and OnLoadComplete.
            ICustomConfiguration customConfig = this as ICustomConfiguration;

            // Not a very pretty solution:
            // When configuration is being loaded from an arbitrary XML definition
            // already provided in an XElement, we just delegate to custom
            // configuration.
            // LibraryCommandSource relies on this delegation because it has to
            // load the definition for the library it is designed to wrap into
            // its own configuration. For libraries like DynamicCommandSource 
            // this configuration must be an arbitrary XML from which the library
            // can parse out its own configuration.
            if (customConfig != null)
            {
                // The element is re-parsed from its outer XML into a new XElement; XElement.Parse
                // without load options keeps no line information.
                customConfig.Initialize(XElement.Parse(rootElement.OuterXml));
            }
            else
            {
                this.InitializeFields();
                ClearFields();
                LoadXml(rootElement, baseUri);
            }
        }

        internal void LoadXml(XmlElement rootElement, Uri baseUri)
        {
            // The root check is an ordinal compare on the local name, so case matters and any
            // namespace prefix is ignored.
            if (String.IsNullOrEmpty(this.RootElementName))
            {
                this.RootElementName = rootElement.LocalName;
            }
            else if (String.Compare(rootElement.LocalName, this.RootElementName, StringComparison.Ordinal) != 0)
            {
                throw CreateExceptionAtNode(
                        string.Format(CultureInfo.InvariantCulture, "The root element should be named {0}. In element <{1}>.", this.RootElementName, rootElement.LocalName),
                        rootElement,
                        null);
            }

            if (rootElement.HasAttributes)
            {
                foreach (XmlAttribute attribute in rootElement.Attributes)
                {
                    // xml:space and xmlns are skipped because Save writes xml:space itself and
                    // neither one names an option; every other attribute must match an option or
                    // the load fails.
                    if (!attribute.Name.Equals("xml:space", StringComparison.Ordinal) &&
                        !attribute.Name.Equals("xmlns", StringComparison.Ordinal))
                    {
                        OptionInfo option = GetOptionForXmlNode(attribute);

                        // Attribute values always go through Parse, so attribute-form options are
                        // limited to the types Parse can convert.
                        object value = Parse(option, attribute.Value);
                        option.SetValue(value);
                    }
                }
            }

            // When there is a Content option, GetOptions has already ensured there is no Element
            // or RawElement option, so the whole root is handed to it and child elements are not
            // matched one by one.
            OptionInfo contentElement = null;
            foreach (OptionInfo option in this.options)
            {
                if (option.XmlForm == XmlFormType.Content)
                {
                    contentElement = option;
                    break;
                }
            }
            if (contentElement != null)
            {
                object value = GetValueFromXml(contentElement, rootElement, baseUri);
                contentElement.SetValue(value);
            }
            else
            {
                // Non-element children such as text, comments and whitespace are ignored.
                foreach (XmlNode node in rootElement.ChildNodes)
                {
                    XmlElement element = node as XmlElement;
                    if (element != null)
                    {
                        OptionInfo option = GetOptionForXmlNode(element);
                        // A list option gets one call per repeated child element, and each call
                        // appends one item.
                        if (option.IsArray)
                        {
                            ProcessArrayItem(element, option, baseUri);
                        }
                        else if (option.IsDictionary)
                        {
                            ProcessDictionary(element, option, baseUri);
                        }
                        else
                        {
                            object value = GetValueFromXml(option, element, baseUri);
                            option.SetValue(value);
                        }
                    }
                }
            }
            // Runs only after every attribute and child element has been applied.
            OnLoadComplete(baseUri);
        }

        /// <summary>
        /// Picks the reading strategy from the option's declared type, checked in order: interface,
        /// nested configuration, XElement, Size, Point, and finally plain text through Parse.
        /// </summary>
        internal virtual object GetValueFromXml(OptionInfo option, XmlElement element, Uri baseUri)
        {
            Type type = option.Type;
            if (type.IsInterface)
            {
                return CreatePlugin(type, element);
            }

            if (typeof(ConfigurationFile).IsAssignableFrom(type))
            {
                // Passing true allows creation through a non-public parameterless constructor.
                ConfigurationFile configFile = (ConfigurationFile)Activator.CreateInstance(type, true);

                // For consistency, always pass our own XmlParseOptions settings to this configuration
                configFile.XmlParseOptions = this.XmlParseOptions;
                configFile.InitializeAndLoad(element, baseUri);
                return configFile;
            }

            if (type == typeof(System.Xml.Linq.XElement))
            {
                // RawElement keeps the element itself; the other forms take only its inner XML,
                // which XElement.Parse accepts only when it holds exactly one root element.
                return System.Xml.Linq.XElement.Parse(option.XmlForm == XmlFormType.RawElement ? element.OuterXml : element.InnerXml);
            }

            if (type == typeof(DrawingSize))
            {
                int width;
                int height;
                ReadSizeOrPoint(type, element, out width, out height);
                return new DrawingSize(width, height);
            }
            else if (type == typeof(DrawingPoint))
            {
                int x;
                int y;
                ReadSizeOrPoint(type, element, out x, out y);
                return new DrawingPoint(x, y);
            }
            else
            {
                // InnerText joins all descendant text, so any nested markup is flattened before
                // parsing.
                string stringValue = element.InnerText;
                return Parse(option, stringValue);
            }
        }

        internal object Parse(
            OptionInfo option,
            string stringValue)
        {
            return Parse(option.Type,
                option.Name,
                stringValue,
                option);
        }
        
        /// <summary>
        /// Converts the text to the type, then runs the option's validator on the result. A
        /// conversion exception or a failed validation becomes a ToolsException that names the
        /// value and the option, followed by the validator's prompt.
        /// </summary>
        internal object Parse(
            Type type,
            string optionName,
            string stringValue,
            OptionInfo option)
        {
            Object objValue = null;
            Exception conversionError = null;
            try
            {
                if (type.IsEnum)
                {
                    // Case-insensitive; a comma list such as "A, B" combines flag values, and a
                    // numeric string parses even when no member has that value, which is why the
                    // validator runs afterwards.
                    objValue = Enum.Parse(type, stringValue, true /*ignore case*/);
                }
                else if (type == typeof(System.Globalization.CultureInfo))
                {
                    // NOTE:
                    // This code is to handle the issue in .NET for Win 7,
                    // where new CultureInfo(String) with an invalid String 
                    // parameter will throw a System.ArgumentException 
                    // exception in .NET Framework 3.5 or earlier versions and 
                    // a System.Globalization.CultureNotFoundException in 
                    // .NET Framework 4 and later versions.
                    // On systems older than version 6 an invalid language code
                    // yields null; otherwise the exception is rethrown.
                    try
                    {
                        objValue = new CultureInfo(stringValue);
                    }
                    catch (ArgumentException)
                    {
                        if (System.Environment.OSVersion.Version.Major < 6)
                        {
                            // Returning here skips validation, and the caller stores null for the
                            // option.
                            return null;
                        }
                        throw;
                    }
                }
                else if (type == typeof(Guid))
                {
                    objValue = new Guid(stringValue);
                }
                else if (type == typeof(Uri))
                {
                    objValue = new Uri(stringValue);
                }
                else
                {
                    // Other types are converted with the invariant culture, so "1.5" parses the
                    // same on every machine; an empty string fails for numeric types.
                    objValue = Convert.ChangeType(stringValue, type, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception exception)
            {
                conversionError = exception;
            }

            // The validator sees the converted object rather than the text, and runs only when
            // conversion succeeded.
            bool bValid = conversionError == null && (option.Validator == null || option.Validator.Validate(objValue));

            if (bValid)
            {
                return objValue;
            }
            else
            {
                string promptMessage = (option.Validator == null) ? string.Empty : option.Validator.PromptMessage;
                promptMessage = (promptMessage == null) ? string.Empty : promptMessage;
                string message = string.Format(CultureInfo.InvariantCulture, "The value '{0}' for parameter '{1}' is invalid. {2}", stringValue, optionName, promptMessage);
                // For a conversion failure, the exception's message is appended and the exception
                // is kept as the inner exception.
                if (conversionError != null)
                {
                    throw new ToolsException(
                        string.Format(
                        CultureInfo.InvariantCulture, "{0} : {1}", 
                        message,
                        conversionError.Message),
                        conversionError);
                }
                else
                {
                    throw new ToolsException(message);
                }
            }
        }

        /// <summary>
        /// Called before each load so values and set-flags from an earlier load are reset.
        /// </summary>
        internal void ClearFields()
        {
            foreach (OptionInfo optionInfo in this.options)
            {
                optionInfo.Reset();
            }
        }

        /// <summary>
        /// Installs a prepared option table; InitializeFields then leaves it as set.
        /// </summary>
        internal void SetOptions(OptionInfo[] options)
        {
            this.options = options;
        }

        // Support internal for testing
        internal OptionInfo[] GetOptions<T>() where T : Attribute
        {
            // Collects every public or non-public instance field and property in the hierarchy
            // that carries attribute T, sorts them by Index, and enforces the rules for Content
            // options.
            List<OptionInfo> options = new List<OptionInfo>();

            // Each member (field or property) may have one attribute of interest.
            // After this call to ExtractOptionInfos, either a new OptionInfo object is added to 'options'
            // or no progress has been made because attribute is not direct child of interest.
            int baseIndex = 10000;
            // Options without an explicit Index are numbered from 10000 upward in discovery order,
            // so they sort after explicit indexes below 10000; DeclaredOnly makes each type
            // contribute only its own members, so inherited members are not counted twice.
            var bindingFlags = BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;


            // First we collect the type hierarchy that we need to analyze to gather members with certain custom
            // attribute.

            Type t = ObjectBeingConfigured.GetType();
            // Pushing each type from the most derived up to object lets the pop loop visit base
            // classes first.
            Stack<Type> hierarchy = new Stack<Type>();

            while (t != null)
            {
                hierarchy.Push(t);
                t = t.BaseType;
            }

            // Now we process the stack, top being base type.
            // We need to do this because in the past this used to be done with a recursion, and recursion meant
            // base type is processed first.
            // This makes sure we enumerate the options starting at base type with bindingFlags.Public | bindingFlags.NonPublic | bindingFlags.Instance.

            while (hierarchy.Count > 0)
            {
                t = hierarchy.Pop();

                // Within one type, fields are visited before properties, and that sets the
                // fallback numbering order.
                foreach (var field in t.GetFields(bindingFlags))
                {
                    ExtractOptionInfos<T>(field, options, ref baseIndex);
                }
                foreach (var prop in t.GetProperties(bindingFlags))
                {
                    ExtractOptionInfos<T>(prop, options, ref baseIndex);
                }
            }

            // Index always has a value here because ExtractOptionInfos assigns one to every option
            // it adds. Example: two base-class fields with no Index get 10000 and 10001, and a
            // derived field with Index 1 sorts ahead of both.
            options.Sort((OptionInfo o1, OptionInfo o2) => o1.Index.Value.CompareTo(o2.Index.Value));

            // Counts element-like options so that a Content option must be the only non-attribute
            // option; attribute options may still sit alongside it.
            int xmlItems = 0;
            int contentItems = 0;
            foreach (OptionInfo option in options)
            {
                switch (option.XmlForm)
                {
                    case XmlFormType.Element: ++xmlItems; break;
                    case XmlFormType.RawElement: ++xmlItems; break;
                    case XmlFormType.Content: ++contentItems; break;
                    default: /* nothing to do for XmlFormType.Attribute */ break;
                }
            }

            if (contentItems > 1)
            {
                throw new ToolsException("Type contains more than one XmlFormType.Content property");
            }

            if ((contentItems == 1) && (xmlItems > 0))
            {
                throw new ToolsException("Type contains a mix of XmlFormType.Content and XmlFormType.Element");
            }

            return options.ToArray();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Builds a ToolsException that carries SourceUri and, when the node has line information,
        /// its line number and position.
        /// </summary>
        protected Exception CreateExceptionAtNode(string message, XmlNode node, Exception innerException)
        {
            ToolsException exception = (innerException == null) ? 
                new ToolsException(message) : 
                new ToolsException(message, innerException);

            if (!String.IsNullOrEmpty(this.SourceUri))
            {
                exception.SourceUri = this.SourceUri;
            }

            IXmlLineInfo lineInfo = node as IXmlLineInfo;
            if (lineInfo != null && lineInfo.HasLineInfo())
            {
                exception.LineNumber = lineInfo.LineNumber;
                exception.LinePosition = lineInfo.LinePosition;
            }

            return exception;
        }

        protected virtual void OnLoadComplete(Uri baseUri)
        {
        }

        protected virtual void OnSave(Uri baseUri)
        {
        }
        #endregion

        /// <summary>
        /// Adds at most one option per member: the first custom attribute whose exact type is T. A
        /// subclass of T does not match, because the test is type equality.
        /// </summary>
        private void ExtractOptionInfos<T>(MemberInfo mi, List<OptionInfo> options, ref int baseIndex) where T : Attribute
        {
            object[] objs = mi.GetCustomAttributes(true);
            foreach (object obj in objs)
            {
                if (obj.GetType() == typeof(T))
                {
                    // Normalize attribue to member
                    var option = mi is FieldInfo ?
                        new OptionInfo(this.ObjectBeingConfigured, (FieldInfo)mi) :
                        new OptionInfo(this.ObjectBeingConfigured, (PropertyInfo)mi);

                    // Attributes that implement IOptionInfo supply the display name, XML form and
                    // an optional explicit index; otherwise these keep the values OptionInfo
                    // starts with.
                    if (obj is IOptionInfo)
                    {
                        IOptionInfo optionInfo = obj as IOptionInfo;
                        option.DisplayName = optionInfo.DisplayName;
                        option.XmlForm = optionInfo.XmlForm;
                        option.Index = optionInfo.Index;
                    }

                    if (!option.Index.HasValue)
                    {
                        option.Index = baseIndex;
                        ++baseIndex;
                    }

                    // With UseLowerCaseAttributes set, attribute-form options get a lower-cased
                    // DisplayName.
                    if ((this.XmlParseOptions & XmlParseOptions.UseLowerCaseAttributes) != 0 &&
                        option.XmlForm == XmlFormType.Attribute)
                    {
                        option.DisplayName = option.Name.ToLowerInvariant();
                    }

                    // Content form takes the whole element, which cannot also be split into list
                    // items or keyed entries.
                    if (option.XmlForm == XmlFormType.Content)
                    {
                        if (option.IsArray || option.IsDictionary)
                        {
                            throw new ToolsException("Internal error: Cannot apply XmlFormType.Content to Dictionaries or Lists");
                        }
                    }

                    // RawElement values are written and read as whole XElements named after the
                    // option, so only XElement members qualify.
                    if (option.XmlForm == XmlFormType.RawElement)
                    {
                        if (option.IsDictionary)
                        {
                            throw new ToolsException("Internal error: Cannot apply XmlFormType.RawElement to Dictionaries");
                        }
                        if (option.Type != typeof(XElement))
                        {
                            throw new ToolsException("Internal error: XmlFormType.RawElement must be used with members of type XElement");
                        }
                    }

                    options.Add(option);
                    return;
                }
            }
        }

        /// <summary>
        /// Only Element form gets a wrapper element; Content and RawElement write straight into the
        /// current element.
        /// </summary>
        private void WriteStartElement(XmlWriter writer, OptionInfo optionInfo)
        {
            if (optionInfo.XmlForm == XmlFormType.Element)
            {
                writer.WriteStartElement(optionInfo.Name);
            }
        }

        private void WriteEndElement(XmlWriter writer, OptionInfo optionInfo)
        {
            if (optionInfo.XmlForm == XmlFormType.Element)
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes one option value in one of three ways: as a raw XElement, through custom
        /// persistence, or inside a wrapper element.
        /// </summary>
        private void WriteValueToXml(XmlWriter writer, Uri baseUri, OptionInfo optionInfo, object value)
        {
            // For XmlFormType.RawElement there is nothing to do - just write the inner value directly
            if (optionInfo.XmlForm == XmlFormType.RawElement)
            {
                XElement xValue = (XElement)value;
                // The raw element takes the place of the option's element, so its name must equal
                // the option name for LoadXml to match it on reload.
                if (xValue.Name.LocalName != optionInfo.Name)
                {
                    throw new ToolsException(string.Format(CultureInfo.InvariantCulture, "Internal error: For XmlFormType='RawElement' element name '{0}' is different from option name '{1}'", xValue.Name.LocalName, optionInfo.Name));
                }
                writer.WriteNode(xValue.CreateReader(), false);
                return;
            }

            // For some custom objects we manage Xml creation entirely in an object-specific manner:
            // e.g. for DynamicCommandSource we look back into its configured options and derive our own layout
            // based on that instead of scanning the List<CommandSourceDescription> Sources list
            ICustomConfiguration customConfig = value as ICustomConfiguration;
            if (customConfig != null)
            {
                // An ICustomConfiguration value writes its own XElement in place of the wrapper
                // element.
                writer.WriteNode(customConfig.Persist().CreateReader(), false);
                return;
            }

            WriteStartElement(writer, optionInfo);
            WriteValueToXml(writer, baseUri, optionInfo.Type, value);
            WriteEndElement(writer, optionInfo);
        }

        /// <summary>
        /// Resolves the Type attribute to a class, requires that class to implement the option's
        /// interface, and creates it with its public parameterless constructor; each failure is
        /// reported at the element.
        /// </summary>
        private object CreatePlugin(Type interfaceType, XmlElement element)
        {
            string assemblyQualifiedType = element.GetAttribute(TypeAttributeName);
            if (string.IsNullOrEmpty(assemblyQualifiedType))
            {
                throw CreateExceptionAtNode(string.Format(CultureInfo.InvariantCulture, "Xml element <{0}> for interface object should have a '{1}' attribute.", element.Name, TypeAttributeName),
                    element, null);
            }

            // With throwOnError false an unknown type gives null, so the error can be raised with
            // line information.
            Type type = Type.GetType(assemblyQualifiedType, false);

            if (type == null)
            {
                throw CreateExceptionAtNode(string.Format(CultureInfo.InvariantCulture, "Could not load type {0} referenced by xml element {1}. See fusion log for more details.", assemblyQualifiedType, element.Name),
                    element, null);
            }

            if (!interfaceType.IsAssignableFrom(type))
            {
                throw CreateExceptionAtNode(string.Format(CultureInfo.InvariantCulture, "Type {0} referenced by xml element <{1}> does not implement interface {2}.", assemblyQualifiedType, element.Name, interfaceType.Name),
                    element, null);
            }

            try
            {
                return Activator.CreateInstance(type);
            }
            catch (Exception exception)
            {
                throw CreateExceptionAtNode(string.Format(CultureInfo.InvariantCulture, "Error instantiating object of type {0} referenced by xml element <{1}>.", assemblyQualifiedType, element.Name),
                    element, exception);
            }
        }

        private void ReadSizeOrPoint(Type type, XmlElement element, out int x, out int y)
        {
            // text may either be in the form of "{X=14, Y=90}" for points or "{Width=53, Height=21}" for size
            string[] values = element.InnerText.Split(new char[] { ',', '=', '{', '}' });
            // Splitting "{X=14, Y=90}" on , = { and } gives "", "X", "14", " Y", "90", "": six
            // parts, with the numbers at positions 2 and 4. The names are not checked, so either
            // spelling works for both Size and Point.
            if (values.Length != 6 ||
                !int.TryParse(values[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out x) ||
                !int.TryParse(values[4], NumberStyles.Integer, CultureInfo.InvariantCulture, out y))
            {
                throw CreateExceptionAtNode(string.Format(CultureInfo.InvariantCulture, "Invalid format for {0} in element <{1}>:{2}. Acceptable formats are {{X=<int>,Y=<int>}} and {{Width=<int>,Height=<int>}}.",
                    type, element.Name, element.InnerText), element, null);
            }

            x = int.Parse(values[2], CultureInfo.InvariantCulture);
            y = int.Parse(values[4], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Builds the option table on first use only.
        /// </summary>
        private void InitializeFields()
        {
            if (options != null)
            {
                return;
            }
            options = GetOptions<OptionAttribute>();
        }

        /// <summary>
        /// DateTime is checked first, because it is also IFormattable and must get the UTC
        /// conversion; other IFormattable values use the invariant culture so that Parse can read
        /// them back, and everything else falls back to ToString().
        /// </summary>
        private string SimpleTypeToString(Type type, object value)
        {
            if (type == typeof(DateTime))
            {
                return DateTimeToString((DateTime)value);
            }

            IFormattable formattableObj = value as IFormattable;
            if (formattableObj != null)
            {
                return formattableObj.ToString(null, CultureInfo.InvariantCulture);
            }
            return value.ToString();
        }
        
        /// <summary>
        /// Fills the option's dictionary from each Item child of the option's element; each value
        /// is read before its key, so a bad value is reported before a bad key.
        /// </summary>
        private void ProcessDictionary(XmlElement element, OptionInfo option, Uri baseUri)
        {
            IDictionary dictionaryValue = option.GetDictionaryValue();

            // Note on SetValue(value):
            // Dictionaries are immutable as far as OptionInfo is concerned, but not its underlying Dictionary object,
            // which is set only once by OptionInfo constructor.
            // The above call to option.GetDictionaryValue() will create underlying dictionary object (if necessary),
            // so there is no need for additional SetValue() here.

            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement itemElement = node as XmlElement;
                if (itemElement != null)
                {
                    // Any child element not named Item stops the load; text and comments between
                    // items are skipped.
                    if (String.Compare(itemElement.LocalName, ArrayItemXmlElementName, StringComparison.Ordinal) != 0)
                    {
                        throw CreateExceptionAtNode(string.Format(
                            CultureInfo.InvariantCulture, "All sub-elements of arrays should be named {0}. In element <{1}>.", ArrayItemXmlElementName, element.LocalName),
                            element, null);
                    }
                    object value = GetValueFromXml(option, itemElement, baseUri);
                    object key = GetKeyFromXml(option, itemElement);

                    dictionaryValue.Add(key, value);
                }
            }
        }

        /// <summary>
        /// Appends one item per call.
        /// </summary>
        private void ProcessArrayItem(XmlElement itemElement, OptionInfo option, Uri baseUri)
        {
            IList listValue = option.GetArrayValue();

            // Note on SetValue(value):
            // Lists are immutable as far as OptionInfo is concerned, but not its underlying List object,
            // which is set only once by OptionInfo constructor.
            // The above call to option.GetArrayValue() will create underlying list object (if necessary),
            // so there is no need for additional SetValue() here.

            if (itemElement != null)
            {
                // The item must carry the option's name, because LoadXml matched it to the option
                // by that name.
                if (String.Compare(itemElement.LocalName, option.Name, StringComparison.Ordinal) != 0)
                {
                    throw CreateExceptionAtNode(string.Format(
                        CultureInfo.InvariantCulture, "All sub-elements of dictionaries should be named {0}. In element <{1}>.", option.Name, itemElement.LocalName),
                        itemElement, null);
                }
                object value = GetValueFromXml(option, itemElement, baseUri);
                listValue.Add(value);
            }
        }

        /// <summary>
        /// Finds an option by an ordinal, case-sensitive compare of the node's local name with
        /// Name; fails for an unknown name, and for a repeat of an option already set unless that
        /// option is a list.
        /// </summary>
        private OptionInfo GetOptionForXmlNode(XmlNode node)
        {
            OptionInfo optionInfo = null;
            foreach (OptionInfo info in this.options)
            {
                if (string.Compare(node.LocalName, info.Name, StringComparison.Ordinal) == 0)
                {
                    optionInfo = info;
                    break;
                }
            }

            if (optionInfo == null)
            {
                string format = (node is XmlAttribute) ? 
                    "Attribute '{0}'" : 
                    "Element <{0}>";
                string nodeAsString = string.Format(CultureInfo.InvariantCulture, format, node.LocalName);

                throw CreateExceptionAtNode(
                        string.Format(CultureInfo.InvariantCulture, "{0} does not match any options in type {1}.", nodeAsString, GetType().Name),
                        node, null);
            }
            else if (optionInfo.WasSet && (!optionInfo.IsArray))
            {
                throw CreateExceptionAtNode(
                        string.Format(CultureInfo.InvariantCulture, "Element <{0}> cannot appear more than once.", node.LocalName),
                        node, null);
            }
            return optionInfo;
        }

        /// <summary>
        /// Returns the single child element whose qualified name equals elementName, or null when
        /// there is none; a second match is an error.
        /// </summary>
        private XmlElement SelectSingleNode(XmlElement rootElement, string elementName)
        {
            XmlElement result = null;
            foreach (XmlNode node in rootElement.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element != null && String.Compare(element.Name, elementName, StringComparison.Ordinal) == 0)
                {
                    if (result != null)
                    {
                        throw CreateExceptionAtNode(
                            string.Format(CultureInfo.InvariantCulture,"Duplicate configuration elements found: <{0}>", elementName),
                            element, null);
                    }
                    else
                    {
                        result = element;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Keys come from the Key attribute and are parsed with KeyType; interface and configurable
        /// key types are refused, and a missing or empty Key attribute is an error.
        /// </summary>
        private object GetKeyFromXml(OptionInfo option, XmlElement itemElement)
        {
            Type type = option.KeyType;
            // does not make sense to support interface keys
            if (type.IsInterface ||
                typeof(ConfigurableObject).IsAssignableFrom(type))
            {
                throw CreateExceptionAtNode(
                    string.Format(CultureInfo.InvariantCulture, "Only simple types are supported for dictionary keys: {0}", option.Name),
                    itemElement, null);
            }

            string attributeValue = itemElement.GetAttribute(DictionaryKeyAttributeName);
            
            if (string.IsNullOrEmpty(attributeValue))
            {
                throw CreateExceptionAtNode(
                                string.Format (CultureInfo.InvariantCulture, "{0} attribute expected in dictionary XML: {1}.", DictionaryKeyAttributeName, itemElement.OuterXml),
                                itemElement, null);
            }

            // The option's validator also runs on the key, because Parse validates with
            // option.Validator.
            return Parse(type, option.Name, attributeValue, option);
        }
    }
}
