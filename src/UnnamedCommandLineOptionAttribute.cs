/*
 * A command-line option attribute for fields or properties that adds no members of its own.
 */
using System;

namespace Microsoft.Speech.Tools
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class UnnamedCommandLineOptionAttribute : CommandLineOptionAttribute
    {
    }
}
