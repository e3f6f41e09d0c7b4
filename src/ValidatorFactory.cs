/*
 * Chooses the validator for an option member. A validator attribute on the member comes first.
 * After that, enums get an EnumValidator, and comparable types with public static MinValue and
 * MaxValue fields get a RangeValidator. Everything else gets a DefaultValidator.
 */
using System;
using System.Reflection;

namespace Microsoft.Speech.Tools
{
    /// <summary>
    /// Creator helper class to make a validator of the appropriate type.
    /// </summary>
    public class ValidatorFactory
    {
        /// <summary>
        /// Creates the correct validator based on the type.
        /// </summary>
        /// <param name="memberInfo">The member whose attributes may supply a validator.</param>
        /// <param name="memberType">The target type to validate.</param>
        /// <returns>A validator of the appropriate type.</returns>
        public static IValidator GetValidator(MemberInfo memberInfo, Type memberType)
        {
            foreach (object attribute in memberInfo.GetCustomAttributes(true))
            {
                if (attribute is IValidator)
                {
                    return (IValidator)attribute;
                }
            }

            if (memberType.IsEnum)
            {
                return new EnumValidator(memberType);
            }
            else if (typeof(IComparable).IsAssignableFrom(memberType))
            {
                // For int or double the range exists. A string is IComparable but has no such
                // fields, so it falls through to the default.
                var range = new RangeValidator(memberType);

                if (range.HasMinAndMaxValueSet)
                {
                    return range;
                }
            }

            // Default should be everything else that you can't validate.
            return new DefaultValidator(memberType);
        }
    }
}
