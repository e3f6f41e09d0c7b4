/*
 * RangeValidator implements this, and ValidatorFactory returns one for each option's element type.
 */
namespace Microsoft.Speech.Tools
{
    /// <summary>
    /// Interface to a validation routine and the message prompting for a valid value.
    /// </summary>
    public interface IValidator
    {
        string PromptMessage { get; }

        bool Validate(object objToValidate);
    }
}
