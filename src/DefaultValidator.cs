/*
 * Validator that accepts every value and gives an empty prompt, so Parse's error text adds no
 * extra hint.
 */
using System;

namespace Microsoft.Speech.Tools
{
    public class DefaultValidator : IValidator
    {
        Type type;

        public DefaultValidator( Type type )
        {
            this.type = type;
        }

        public string PromptMessage
        {
            get
            {
                return string.Empty;
            }
        }

        public bool Validate(object objToValidate)
        {
            return true;
        }
    }
}
