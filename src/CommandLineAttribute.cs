using System;

namespace Microsoft.Speech.Tools
{
    /// <summary>
    /// Attribute used to attach general command line usage information to a Type.  The type could
    /// be an override of the base CommandLine class or an instance of a command line option such
    /// as StringOption.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class CommandLineAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the description of the command line.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the synopsis of the command line.
        /// </summary>
        public string Synopsis { get; set; }
    }
}
