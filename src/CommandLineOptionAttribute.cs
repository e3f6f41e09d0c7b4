/*
 * Marks a field or property as a command line option and carries the metadata CommandLine uses for
 * validation and help. CommandLine reads only HelpMessage, Required and HelpValueType from it, and
 * those three keep their values in private fields. The remaining properties are plain settings
 * with no logic of their own here.
 */
using System;

namespace Microsoft.Speech.Tools
{
    /// <summary>
    /// An attribute used to attach command line usage information.  This attribute is currently
    /// only supported on members.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class CommandLineOptionAttribute : Attribute, IOptionInfo
    {
        /// <summary>
        /// Gets or sets the usage information associated with the command line option.
        /// </summary>
        public string HelpMessage
        {
            // Appended after the availability note in the PARAMETERS section and used as the
            // right-hand column of short help; a null message adds nothing to the text.
            get { return this.helpMessage; }
            set { this.helpMessage = value; }
        }

        /// <summary>
        /// Gets or sets a boolean indicating if this command line option is required
        /// </summary>
        public bool Required
        {
            // Defaults to false. When true, an unset option fails validation, and any
            // SubCommandOptionality rule on it is ignored both for checks and for syntax display.
            get { return this.required; }
            set { this.required = value; }
        }

        /// <summary>
        /// Gets or sets the HelpValueType associated with the command line option.
        /// If this name is not specified, the command line parser will attempt to
        /// derive it by reflecting on the type of value the command line option supports.
        /// </summary>
        public string HelpValueType
        {
            // When set, the string is shown verbatim in place of derived type text, so any
            // brackets or trailing "..." must be part of it.
            get { return this.helpValueType; }
            set { this.helpValueType = value; }
        }

        /// <summary>
        /// Gets or sets an explicit name for this command line option. If this name is not
        /// specified, it will be derived from the name of the field or property this
        /// attribute was found on.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the form used when serializing this option into xml.
        /// </summary>
        public XmlFormType XmlForm { get; set; }

        /// <summary>
        /// Gets or sets the value used to sort command line options.
        /// </summary>
        /// <remarks>
        /// This is optional.
        /// </remarks>
        public Nullable<int> Index { get; set; }

        /// <summary>
        /// Backing property for HelpMessage
        /// </summary>
        private string helpMessage;

        /// <summary>
        /// Backing property for HelpValueType
        /// </summary>
        private string helpValueType;

        /// <summary>
        /// Backing property for Required.
        /// </summary>
        private bool required;
    }
}
