/*
 * Range validator for int options that exposes its bounds as int properties.
 */
using System;

namespace Microsoft.Speech.Tools
{
    /// <summary>
    /// Each field or property can carry at most one of these attributes.
    /// </summary>
    [AttributeUsage( AttributeTargets.Field | AttributeTargets.Property, AllowMultiple=false )]
    public class Int32Validator : RangeValidator
    {
        public Int32Validator() : base(typeof(int))
        {}

        public int MinValue
        {
            get { return (Int32)base.MinValue; }
            set { base.MinValue = value; }
        }

        public int MaxValue
        {
            get { return (Int32)base.MaxValue; }
            set { base.MaxValue = value; }
        }
    }
}
