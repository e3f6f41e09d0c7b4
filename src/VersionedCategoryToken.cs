/*
 * Names a category at a given version, and orders tokens by name and then by version.
 */
using System;

namespace Microsoft.Speech.Tools
{
    public class VersionedCategoryToken : IComparable<VersionedCategoryToken>
    {
        public VersionedCategoryToken(string name, string version)
        {
            this.Name = name;
            this.Version = version;
        }

        public string Name
        {
            get;
            set;
        }

        public string Version
        {
            get;
            set;
        }

        /// <summary>
        /// Both parts are compared as text, ordinally and ignoring case, so "ABC" equals "abc" and
        /// version "10" sorts before "9". Any token sorts after null.
        /// </summary>
        public int CompareTo(VersionedCategoryToken token)
        {
            if (token == null)
            {
                return 1;
            }

            int result = string.Compare(this.Name, token.Name, StringComparison.OrdinalIgnoreCase);
            if (result == 0)
            {
                return string.Compare(this.Version, token.Version, StringComparison.OrdinalIgnoreCase);
            }

            return result;
        }
    }
}
