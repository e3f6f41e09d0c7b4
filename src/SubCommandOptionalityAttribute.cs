/*
 * Marks a field or property with the sub-commands that require it and the sub-commands that accept
 * it as optional.
 */
using System;

namespace Microsoft.Speech.Tools
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class SubCommandOptionalityAttribute : Attribute
    {
        public object[] RequiredBy
        {
            get;
            set;
        }

        public object[] OptionalBy
        {
            get;
            set;
        }

        /// <summary>
        /// RequiredBy is checked first, so a target found in both lists counts as Required. A
        /// target found in neither list, or with both lists null, is Unused.
        /// </summary>
        public Optionality CheckOptionality(object target)
        {
            if (RequiredBy != null && Array.Exists(RequiredBy, s => s.Equals(target)))
            {
                return Optionality.Required;
            }

            if (OptionalBy != null && Array.Exists(OptionalBy, s => s.Equals(target)))
            {
                return Optionality.Optional;
            }

            return Optionality.Unused;
        }
    }
}
