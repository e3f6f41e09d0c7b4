/*
 * Records an allowed option value and its description; a class may carry several of these.
 */
using System;

namespace Microsoft.Speech.Tools
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class SubCommandOptionAttribute : Attribute
    {
        public SubCommandOptionAttribute(object value, string description)
        {
            // A value that is not IComparable is stored as null.
            this.OptionValue = value as IComparable;
            this.Description = description;
        }

        public IComparable OptionValue
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }
    }
}
