/*
 * Creates instances of T for a named category, given any of its supported versioned tokens.
 */
using System.Collections.Generic;

namespace Microsoft.Speech.Tools
{
    public interface ICategoryFactory<T>
    {
        string CategoryName
        {
            get;
        }

        IList<VersionedCategoryToken> SupportedTokens
        {
            get;
        }

        T CreateInstance(VersionedCategoryToken token);
    }
}
