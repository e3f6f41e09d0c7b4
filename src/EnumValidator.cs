/*
 * Validates enum values and builds a prompt that lists the allowed names.
 */
using System;
using System.Text;

namespace Microsoft.Speech.Tools
{
    public class EnumValidator : IValidator
    {
        Type type;
        StringBuilder promptMessage;
        public EnumValidator( Type type )
        {
            // verify the type is an enumeration
            if( type.IsEnum )
            {
                this.type = type;
            }
        }

        public string PromptMessage
        {
            get 
            {
                // The prompt is built once and cached; for an enum with members Red and Blue it
                // ends "...following: Red, Blue".
                if( promptMessage == null )
                {
                    // create propmpt message
                    promptMessage = new StringBuilder( "Please specify a value that is one of the following: ");
                    string[] names = Enum.GetNames( type );
                    foreach (string name in names)
                    {
                        promptMessage.Append(name);
                        promptMessage.Append(", ");
                    }
                    // remove extra ", "
                    promptMessage.Length -= 2;
                }
                return promptMessage.ToString(); 
            }
        }

        public bool Validate(object objToValidate)
        {
            // verify objToValidate is valid!
            try
            {
                // Flags enums accept any value, because combinations such as 3 for two set bits
                // are not defined as single members.
                bool isFlags = type.GetCustomAttributes(typeof(FlagsAttribute), true).Length != 0;
                if (isFlags)
                {
                    return true;
                }
                // IsDefined rejects a value that has no named member, for example 7 when only 0 to
                // 2 are named.
                return Enum.IsDefined(type, objToValidate);
            }
            catch (Exception)
            {
            }
            return true;
        }
    }
}
