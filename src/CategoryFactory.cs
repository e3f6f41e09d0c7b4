/*
 * Maps case-insensitive text tokens to types derived from T and creates instances of those types
 * on request. Add stores each token upper-cased in a dictionary under a lock, and GetType looks
 * tokens up the same way. CreateInstance resolves a VersionedCategoryToken's Name through GetType
 * and then calls the type's parameterless constructor. A token may be registered with a null type,
 * in which case CreateInstance yields default(T) instead of an object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.Speech.Tools
{
    /// <summary>
    /// Defines a type that is used to create instances of other types
    /// </summary>
    /// <typeparam name="T">The type of object created by this instance</typeparam>
    public class CategoryFactory<T> : ICategoryFactory<T>
    {
        /// <summary>
        /// The name of the category this factory creates objects for
        /// </summary>
        private string categoryName;

        /// <summary>
        /// The mapping between tokens and types
        /// </summary>
        private Dictionary<string, Type> typeMappings = new Dictionary<string, Type>();
 
        /// <summary>
        /// A private object used to synchronize multiple threads when adding and retrieving new objects
        /// </summary>
        private object syncObject = new object();

        /// <summary>
        /// Creates a new instance of <see cref="CategoryFactory&lt;T>"/>
        /// </summary>
        /// <param name="categoryName">The name of the category this factory will create instances for</param>
        public CategoryFactory(string categoryName)
        {
            // Both null and empty names are rejected, each with ArgumentNullException.
            if (string.IsNullOrEmpty(categoryName))
            {
                throw new ArgumentNullException("categoryName");
            }

            this.categoryName = categoryName;
        }

        /// <summary>
        /// Gets the category name for this factory
        /// </summary>
        public string CategoryName
        {
            get { return this.categoryName; }
        }

        /// <summary>
        /// Gets a list of tokens the factory supports
        /// </summary>
        public IList<VersionedCategoryToken> SupportedTokens
        {
            get
            {
                IList<VersionedCategoryToken> tokens = new List<VersionedCategoryToken>();
                // Keys come back in the upper-cased form Add stored them in, so a token added as
                // "wave" is listed as "WAVE". Each entry is built with a null second argument. The
                // keys are read under the lock, so a concurrent Add cannot change them meanwhile.
                lock (this.syncObject)
                {
                    foreach (string token in this.typeMappings.Keys)
                    {
                        tokens.Add(new VersionedCategoryToken(token, null));
                    }
                }

                return tokens;
            }
        }

        /// <summary>
        /// Adds new token to type mapping information
        /// </summary>
        /// <param name="token">The token to add</param>
        /// <param name="type">The type mapped to the token</param>
        public void Add(string token, Type type)
        {
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentNullException("token");
            }

            // A null type passes this check and is stored as given. IsSubclassOf is false for T
            // itself, so registering typeof(T) directly throws NotSupportedException; only strict
            // subclasses are accepted.
            if (type != null && !type.IsSubclassOf(typeof(T)))
            {
                throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Type {0} is not supported", type.FullName));
            }

            lock (this.syncObject)
            {
                // Upper-casing makes lookups case-insensitive, so "Wave" and "WAVE" share one key.
                // Dictionary.Add throws ArgumentException when the upper-cased token is already
                // registered, so a token cannot be re-mapped.
                this.typeMappings.Add(token.ToUpper(), type);
            }
        }

        /// <summary>
        /// Gets the registered type associated with a specified token
        /// </summary>
        /// <param name="token">The token associated with the type to return</param>
        /// <returns>The type associated with the specified token</returns>
        public Type GetType(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                throw new ArgumentNullException("token", string.Format(CultureInfo.InvariantCulture, "Attribute \"{0}\" cannot be empty", this.categoryName));
            }

            lock (this.syncObject)
            {
                // The same upper-casing as in Add is applied, so any casing of a registered token
                // finds its entry. An unknown token raises a plain Exception naming both the token
                // and the category.
                string tokenKey = token.ToUpper();
                if (this.typeMappings.ContainsKey(tokenKey))
                {
                    return this.typeMappings[tokenKey];
                }

                throw new Exception(string.Format(CultureInfo.InvariantCulture, "\"{0}\" is not a valid value for attribute \"{1}\"", token, this.categoryName));
            }
        }

        /// <summary>
        /// Creates and returns an instance of the type associated with a specified token
        /// </summary>
        /// <param name="token">The token associated with the type to return</param>
        /// <returns>An instance of the type associated with the specified token</returns>
        public T CreateInstance(VersionedCategoryToken token)
        {
            Type type = this.GetType(token.Name);

            // A token registered with a null type ends up here. A token that is not registered
            // never reaches this point, because GetType throws first.
            if (type == null)
            {
                return default(T);
            }

            // Activator.CreateInstance needs a parameterless constructor on the mapped type, and a
            // new object is created on every call.
            return (T)Activator.CreateInstance(type);
        }
    }
}
