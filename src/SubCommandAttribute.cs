/*
 * Gives a class the name of the sub-command it handles; a class can carry at most one.
 */
using System;

namespace Microsoft.Speech.Tools
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class SubCommandAttribute : Attribute
    {
        public SubCommandAttribute(string name)
        {
            this.Name = name;
        }

        public string Name
        {
            get;
            set;
        }
    }
}
