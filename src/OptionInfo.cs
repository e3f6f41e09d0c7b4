/*
 * Wraps one field or property of a configuration object so that it can be read and written by
 * reflection. List, dictionary and nullable member types are unwrapped to the element type that
 * values are handled as. Initialize is called by both constructors; it records the owner and the
 * member, and derives Type, KeyType, IsArray and IsDictionary, which every later accessor relies
 * on. SetValue marks the option as set, and Reset clears that mark after assigning a default. When
 * the member holds null, the collection getters create and store an empty List or Dictionary, so
 * callers can add to the result directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Microsoft.Speech.Tools
{
    /// <summary>
    /// Used to hold information about a particular option in a configuration mapping.
    /// </summary>
    internal class OptionInfo
    {
        /// <summary>
        /// Initialize accepts only a FieldInfo or a PropertyInfo here.
        /// </summary>
        private MemberInfo memberInfo;

        /// <summary>
        /// The instance whose member is read and written; it is passed as the target of every
        /// reflection call.
        /// </summary>
        private object parent;

        /// <summary>
        /// The element type after unwrapping. For IList&lt;int&gt; it is int, for
        /// IDictionary&lt;string, double&gt; it is double, and for int? it is int.
        /// </summary>
        private Type type;

        /// <summary>
        /// Set only for dictionary members; for every other member it stays null.
        /// </summary>
        private Type keyType;

        private bool isArray;

        private bool isDictionary;

        /// <summary>
        /// True after SetValue or GetArrayValue. Reset makes it false again.
        /// </summary>
        private bool wasSet;

        private string displayName;

        private XmlFormType xmlForm;

        private IValidator validator;

        internal OptionInfo(object parent, FieldInfo fieldInfo)
        {
            this.Initialize(parent, fieldInfo, fieldInfo.FieldType);
        }

        internal OptionInfo(object parent, PropertyInfo propertyInfo)
        {
            this.Initialize(parent, propertyInfo, propertyInfo.PropertyType);
        }

        /// <summary>
        /// Returns the display name when it is non-empty; otherwise returns the member's own name.
        /// </summary>
        internal string Name
        {
            get
            {
                if (!string.IsNullOrEmpty(this.DisplayName))
                {
                    return this.DisplayName;
                }

                return this.FieldName;
            }
        }

        internal string FieldName
        {
            get
            {
                return this.memberInfo.Name;
            }
        }

        internal string DisplayName
        {
            get
            {
                return this.displayName;
            }

            set
            {
                this.displayName = value;
            }
        }

        internal XmlFormType XmlForm
        {
            get
            {
                return this.xmlForm;
            }

            set
            {
                this.xmlForm = value;
            }
        }

        internal bool IsArray
        {
            get
            {
                return this.isArray;
            }
        }

        internal bool IsDictionary
        {
            get
            {
                return this.isDictionary;
            }
        }

        internal Type Type
        {
            get
            {
                return this.type;
            }
        }

        internal Type KeyType
        {
            get
            {
                return this.keyType;
            }
        }

        internal bool WasSet
        {
            get
            {
                return this.wasSet;
            }
        }

        /// <summary>
        /// Gets or sets the index of the option, in case it is ordered.
        /// </summary>
        internal int? Index { get; set; }

        /// <summary>
        /// Built on first use from the member's attributes and the unwrapped element Type, then
        /// cached for later calls.
        /// </summary>
        internal IValidator Validator
        {
            get
            {
                if (this.validator != null)
                {
                    return this.validator;
                }

                this.validator = ValidatorFactory.GetValidator(this.memberInfo, this.type);

                return this.validator;
            }
        }

        internal void Initialize(object parent, MemberInfo memberInfo, Type memberType)
        {
            this.parent = parent;
            this.memberInfo = memberInfo;

            // Guards against any other kind of member.
            if (!(this.memberInfo is FieldInfo) && !(this.memberInfo is PropertyInfo))
            {
                throw new NotSupportedException("Cannot have an option info for members other than Fields and Properties");
            }

            this.type = memberType;

            // Only these exact generic definitions are unwrapped. A member declared as List<int>
            // has the definition List<>, not IList<>, so it keeps its declared type and both flags
            // stay false.
            if (memberType.IsGenericType)
            {
                Type genericMember = memberType.GetGenericTypeDefinition();

                if (genericMember == typeof(IList<>))
                {
                    this.isArray = true;

                    this.type = memberType.GetGenericArguments()[0];
                }
                else if (genericMember == typeof(IDictionary<,>))
                {
                    this.isDictionary = true;

                    this.type = memberType.GetGenericArguments()[1];

                    this.keyType = memberType.GetGenericArguments()[0];
                }
                else if (genericMember == typeof(Nullable<>))
                {
                    // A nullable member is unwrapped to its underlying type but is not treated as
                    // a collection.
                    this.type = memberType.GetGenericArguments()[0];
                }
            }
        }

        /// <summary>
        /// An array option gets a fresh empty list. Otherwise the member's declared type decides:
        /// a class or interface member, dictionaries included, gets null, and a value-type member
        /// a new instance of that type, which is null for a nullable member. The flag is cleared
        /// last, because every SetValue call sets it to true.
        /// </summary>
        internal void Reset()
        {
            Type memberType = this.memberInfo is FieldInfo ? (this.memberInfo as FieldInfo).FieldType : (this.memberInfo as PropertyInfo).PropertyType;

            if (this.IsArray)
            {
                this.SetValue(this.MakeEmptyArray());
            }
            else if (memberType.IsClass || memberType.IsInterface)
            {
                this.SetValue(null);
            }
            else
            {
                this.SetValue(Activator.CreateInstance(memberType));
            }

            this.wasSet = false;
        }

        /// <summary>
        /// The value must fit the member's declared type, or the reflection call throws.
        /// </summary>
        internal void SetValue(object value)
        {
            if (this.memberInfo is FieldInfo)
            {
                (this.memberInfo as FieldInfo).SetValue(this.parent, value);
            }
            else if (this.memberInfo is PropertyInfo)
            {
                (this.memberInfo as PropertyInfo).SetValue(this.parent, value, null);
            }

            this.wasSet = true;
        }

        internal object GetValue()
        {
            if (this.memberInfo is FieldInfo)
            {
                return (this.memberInfo as FieldInfo).GetValue(this.parent);
            }
            else if (this.memberInfo is PropertyInfo)
            {
                return (this.memberInfo as PropertyInfo).GetValue(this.parent, null);
            }
            else
            {
                throw new NotSupportedException("Cannot have an option info for members other than Fields and Properties");
            }
        }

        /// <summary>
        /// This marks the option as set even when it only returns the existing list. An option
        /// therefore counts as set once its list has been fetched, even if nothing is added.
        /// </summary>
        internal IList GetArrayValue()
        {
            this.wasSet = true;

            var list = (IList)this.GetValue();

            if (list != null)
            {
                return list;
            }

            list = this.MakeEmptyArray();

            this.SetValue(list);

            return list;
        }

        /// <summary>
        /// When a dictionary already exists, WasSet is left unchanged. Only the creation path marks
        /// the option as set, through SetValue.
        /// </summary>
        internal IDictionary GetDictionaryValue()
        {
            var dictionary = (IDictionary)this.GetValue();

            if (dictionary != null)
            {
                return dictionary;
            }

            dictionary = this.MakeEmptyDictionary();

            this.SetValue(dictionary);

            return dictionary;
        }

        internal object[] GetCustomAttributes(Type attributeType)
        {
            return this.memberInfo.GetCustomAttributes(attributeType, true);
        }

        /// <summary>
        /// Builds a List of the element type; for example, an IList&lt;int&gt; member gets a
        /// List&lt;int&gt;.
        /// </summary>
        private IList MakeEmptyArray()
        {
            var listType = typeof(List<>).MakeGenericType(this.type);

            return (IList)Activator.CreateInstance(listType);
        }

        /// <summary>
        /// Builds a Dictionary from KeyType to Type; KeyType is set only for dictionary members.
        /// </summary>
        private IDictionary MakeEmptyDictionary()
        {
            var dictionaryType = typeof(Dictionary<,>).MakeGenericType(this.keyType, this.type);

            return (IDictionary)Activator.CreateInstance(dictionaryType);
        }
    }
}
