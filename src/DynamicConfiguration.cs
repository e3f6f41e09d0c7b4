/*
 * Lets a subclass supply, per option name, a factory that builds nested configuration objects
 * chosen by an attribute on the element rather than by the option's declared type. Options with no
 * factory fall back to the base class's reading.
 */
using System;
using System.Xml;
using System.Globalization;

namespace Microsoft.Speech.Tools
{
    public abstract class DynamicConfiguration : ConfigurationFile
    {
        internal override object GetValueFromXml(OptionInfo option, XmlElement element, Uri baseUri)
        {
            try
            {
                // The factory's CategoryName is the attribute whose value picks what to create;
                // the optional version attribute is passed along with that value.
                ICategoryFactory<ConfigurationFile> categoryFactory =
                    GetFactory(option.Name);
                if (categoryFactory != null)
                {
                    string categoryName = categoryFactory.CategoryName;
                    string categoryToken = element.GetAttribute(categoryName);
                    if (string.IsNullOrEmpty(categoryToken))
                    {
                        throw CreateExceptionAtNode(
                            string.Format(
                            CultureInfo.InvariantCulture,
                            "Xml element {0} for interface object should have a non-empty '{1}' attribute",
                            element.Name,
                            categoryName),
                            element,
                            null);
                    }
                    string categoryVersion = element.GetAttribute("version");

                    // A subclass can reject the token here before anything is created.
                    VerifyToken(categoryName, categoryToken, element);

                    ConfigurationFile command = categoryFactory.CreateInstance(
                        new VersionedCategoryToken(categoryToken, categoryVersion));
                    if (command == null)
                    {
                        throw CreateExceptionAtNode(
                            string.Format(
                            CultureInfo.InvariantCulture,
                            "Error instantiating object with {0} = {1} referenced by xml element {2}.",
                            categoryName,
                            categoryToken,
                            element.Name),
                            element,
                            null);
                    }
                    // The created object gets this object's parse options and then loads the
                    // element itself.
                    command.XmlParseOptions = this.XmlParseOptions;
                    command.InitializeAndLoad(element, baseUri);
                    return command;
                }
            }
            catch (ToolsException)
            {
                // A ToolsException already carries its location and is rethrown as is; any other
                // exception is wrapped with the element's position.
                throw;
            }
            catch (Exception e)
            {
                throw CreateExceptionAtNode(
                    string.Format(
                    CultureInfo.InvariantCulture,
                    "Error in xml element {0}: {1}.",
                    element.Name,
                    e.Message),
                    element,
                    e);
            }
            return base.GetValueFromXml(option, element, baseUri);
        }

        /// <summary>
        /// Null means no factory for this element name, so the base reading is used.
        /// </summary>
        protected virtual ICategoryFactory<ConfigurationFile> GetFactory(string elementName)
        {
            return null;
        }

        protected virtual void VerifyToken(
            string attributeName,
            string token,
            XmlElement element)
        {
        }
    }
}
