/*
 * Lets any object be configured from the command line without subclassing: the constructor stores
 * the object, and ObjectBeingConfigured hands it back to CommandLine, which reads the option
 * attributes from that object's type.
 */
namespace Microsoft.Speech.Tools
{
    /// <summary>
    /// Small wrapper over command line that doesn't require implementing abstract members of the CommandLine class
    /// </summary>
    public class CommandLineParser : CommandLine
    {
        /// <summary>
        /// Creates a new instance of CommandLineParser
        /// </summary>
        /// <param name="configurationObject">The object being configured</param>
        public CommandLineParser(object configurationObject)
        {
            this.configuredObject = configurationObject;
        }

        internal override object ObjectBeingConfigured
        {
            get { return this.configuredObject; }
        }

        /// <summary>
        /// Holds the object being configured
        /// </summary>
        private object configuredObject;
    }
}
