namespace Microsoft.Speech.Tools
{
    /// <summary>
    /// The result of CheckOptionality; Unused is zero, the default value.
    /// </summary>
    public enum Optionality
    {
        Unused = 0,

        Required = 1,

        Optional = 2,
    }
}
