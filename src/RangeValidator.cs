/*
 * Checks that a value, once converted to a given type, lies within inclusive bounds, and builds a
 * prompt that describes those bounds. The constructor seeds the bounds from the type's public
 * static MinValue and MaxValue fields when both exist. Validate enforces the bounds only after a
 * derived class has assigned MinValue or MaxValue through the protected setters, so a plain
 * instance accepts everything. Because it is also an attribute, ValidatorFactory returns it ahead
 * of its own type-based choice when it is placed on an option member.
 */
using System;
using System.Reflection;

namespace Microsoft.Speech.Tools
{
    public class RangeValidator : Attribute, IValidator
    {
        private Type type;

        private string promptMessage;

        private object minValue;

        private object maxValue;

        private bool minOrMaxWasSet;

        /// <summary>
        /// For typeof(int), this finds Int32.MinValue and Int32.MaxValue. A type without both
        /// fields, such as string, leaves both bounds null, and so does any reflection failure.
        /// </summary>
        public RangeValidator(Type type)
        {
            this.type = type;

            try
            {
                FieldInfo minInfo = type.GetField("MinValue", BindingFlags.Static | BindingFlags.Public);
                FieldInfo maxInfo = type.GetField("MaxValue", BindingFlags.Static | BindingFlags.Public);

                if (minInfo != null && maxInfo != null)
                {
                    this.minValue = minInfo.GetValue(null);
                    this.maxValue = maxInfo.GetValue(null);
                }
            }
            catch (Exception)
            {
                this.minValue = this.maxValue = null;
            }
        }

        public bool HasMinAndMaxValueSet
        {
            get
            {
                if (this.minValue != null && this.maxValue != null)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// The message is cached once it is built. Without bounds it stays null and is recomputed
        /// on every call. A formatting failure caches an empty string. Bounds that implement
        /// IFormattable are written with the invariant culture.
        /// </summary>
        public virtual string PromptMessage
        {
            get
            {
                if (this.promptMessage != null)
                {
                    return this.promptMessage;
                }

                try
                {
                    string lower = null;
                    string upper = null;

                    if (this.HasMinAndMaxValueSet)
                    {
                        if (this.minValue is IFormattable && this.maxValue is IFormattable)
                        {
                            lower = ((IFormattable)this.minValue).ToString(string.Empty, System.Globalization.CultureInfo.InvariantCulture);
                            upper = ((IFormattable)this.maxValue).ToString(string.Empty, System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            lower = this.minValue.ToString();
                            upper = this.maxValue.ToString();
                        }

                        this.promptMessage = string.Format("Please specify a value that is between {0} and {1}.", lower, upper);
                    }
                }
                catch (Exception)
                {
                    this.promptMessage = string.Empty;
                }

                return this.promptMessage;
            }
        }

        protected virtual object MinValue
        {
            get
            {
                return this.minValue;
            }

            // Assigning either bound here turns on range checking in Validate.
            set
            {
                this.minOrMaxWasSet = true;

                this.minValue = value;
            }
        }

        protected virtual object MaxValue
        {
            get
            {
                return this.maxValue;
            }

            set
            {
                this.minOrMaxWasSet = true;

                this.maxValue = value;
            }
        }

        /// <summary>
        /// The value is converted with Convert.ChangeType using the invariant culture, then
        /// compared inclusively. With int bounds of 1 and 10, "10" passes, "11" fails, and "x"
        /// throws during conversion, which gives false. Any exception, including one from
        /// CompareTo, returns false.
        /// </summary>
        public virtual bool Validate(object objToValidate)
        {
            // if you don't have a base MinValue or MaxValue, just return success
            if (!this.HasMinAndMaxValueSet || !this.minOrMaxWasSet)
            {
                return true;
            }

            try
            {
                IComparable objComparable = (IComparable)Convert.ChangeType(objToValidate, this.type, System.Globalization.CultureInfo.InvariantCulture);

                return objComparable.CompareTo(this.minValue) >= 0 && objComparable.CompareTo(this.maxValue) <= 0;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
