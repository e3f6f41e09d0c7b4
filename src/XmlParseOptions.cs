/*
 * Combinable parsing flags; None is zero, and one flag is defined.
 */
using System;

namespace Microsoft.Speech.Tools
{
    [Flags]
    public enum XmlParseOptions
    {
        None = 0x0,

        UseLowerCaseAttributes = 0x0001,
    }
}
