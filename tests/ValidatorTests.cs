/*
 * Tests of the validators that ValidatorFactory picks for option members, and of the category
 * factory with its versioned tokens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Microsoft.Speech.Tools.Tests
{
    public enum Shade
    {
        Red,
        Blue,
    }

    [Flags]
    public enum Access
    {
        Read = 1,
        Write = 2,
    }

    public class Shape
    {
    }

    public class Circle : Shape
    {
    }

    /// <summary>
    /// ValidatorFactory reads these fields; each one's attribute and type decide which validator it
    /// gets.
    /// </summary>
    public class Validated
    {
        [Int32Validator(MinValue = 1, MaxValue = 10)]
        public int Level;

        [Int32Validator(MinValue = 0)]
        public int Count;

        public int Plain;

        public Shade Colour;

        public Access Rights;

        public string Text;
    }

    public class ValidatorTests
    {
        [Fact]
        public void TheFactoryPicksAValidatorForEachMember()
        {
            IValidator level = Get("Level", typeof(int));
            Assert.IsType<Int32Validator>(level);
            Assert.True(level.Validate(1) && level.Validate(10));
            // A value that is not an int, such as "abc", fails just like an out-of-range one.
            Assert.False(level.Validate(11) || level.Validate(0) || level.Validate("abc"));
            Assert.Equal("Please specify a value that is between 1 and 10.", level.PromptMessage);

            IValidator colour = Get("Colour", typeof(Shade));
            Assert.IsType<EnumValidator>(colour);
            Assert.True(colour.Validate(Shade.Blue));
            // An undefined value like 7 is rejected, and the prompt lists the names in declaration
            // order.
            Assert.False(colour.Validate((Shade)7));
            Assert.Equal("Please specify a value that is one of the following: Red, Blue", colour.PromptMessage);

            IValidator plain = Get("Plain", typeof(int));
            // An int with no attribute gets a RangeValidator covering the whole int range.
            Assert.IsType<RangeValidator>(plain);
            Assert.True(plain.Validate(int.MinValue));
            Assert.Equal("Please specify a value that is between -2147483648 and 2147483647.", plain.PromptMessage);

            IValidator text = Get("Text", typeof(string));
            // A string gets a DefaultValidator that accepts null and has an empty prompt.
            Assert.IsType<DefaultValidator>(text);
            Assert.True(text.Validate(null));
            Assert.Equal(string.Empty, text.PromptMessage);
        }

        [Fact]
        public void OneBoundKeepsTheTypesOtherBoundAndFlagsAcceptCombinations()
        {
            IValidator count = Get("Count", typeof(int));
            // Only MinValue is given, so the upper bound stays int.MaxValue.
            Assert.True(count.Validate(int.MaxValue));
            Assert.False(count.Validate(-1));

            // For a Flags enum, Read | Write (3) passes even though no member has that value.
            Assert.True(Get("Rights", typeof(Access)).Validate(Access.Read | Access.Write));
        }

        [Fact]
        public void TheCategoryFactoryCreatesRegisteredTypesAndTokensSortByNameThenVersion()
        {
            var factory = new CategoryFactory<Shape>("kind");
            factory.Add("circle", typeof(Circle));
            factory.Add("none", null);

            // Lookup ignores case, so "Circle" finds the "circle" registration.
            Assert.IsType<Circle>(factory.CreateInstance(new VersionedCategoryToken("Circle", "1")));
            // A token registered with a null type creates null rather than throwing.
            Assert.Null(factory.CreateInstance(new VersionedCategoryToken("NONE", null)));
            // An unknown name throws a plain Exception whose message quotes both the name and the
            // attribute.
            Assert.Equal("\"square\" is not a valid value for attribute \"kind\"", Assert.Throws<Exception>(() => factory.GetType("square")).Message);
            // The supported token names come back upper-cased.
            Assert.Equal(new[] { "CIRCLE", "NONE" }, factory.SupportedTokens.Select(token => token.Name).OrderBy(name => name));

            var tokens = new List<VersionedCategoryToken>
            {
                new VersionedCategoryToken("b", "1"),
                new VersionedCategoryToken("a", "9"),
                new VersionedCategoryToken("A", "10"),
                new VersionedCategoryToken("a", "2"),
            };
            // Names are compared ignoring case, then versions as strings: "A/10" and "a/2" tie on
            // name, and "10" sorts before "2" and "9" character by character.
            tokens.Sort();
            Assert.Equal(new[] { "A/10", "a/2", "a/9", "b/1" }, tokens.Select(token => token.Name + "/" + token.Version));
            // Compared with null, a token returns 1, so null sorts first.
            Assert.Equal(1, tokens[0].CompareTo(null));
        }

        /// <summary>
        /// The base type itself and an unrelated type are refused, a name that differs from an
        /// existing one only in case is a duplicate, and an empty name is treated as missing.
        /// </summary>
        [Theory]
        [InlineData("square", typeof(Shape), typeof(NotSupportedException))]
        [InlineData("square", typeof(string), typeof(NotSupportedException))]
        [InlineData("CIRCLE", typeof(Circle), typeof(ArgumentException))]
        [InlineData("", typeof(Circle), typeof(ArgumentNullException))]
        public void TheCategoryFactoryRefusesBadRegistrations(string token, Type type, Type error)
        {
            var factory = new CategoryFactory<Shape>("kind");
            factory.Add("circle", typeof(Circle));
            Assert.IsType(error, Record.Exception(() => factory.Add(token, type)));
        }

        /// <summary>
        /// Looks up the field by name and passes the type explicitly alongside it.
        /// </summary>
        private static IValidator Get(string member, Type type)
        {
            return ValidatorFactory.GetValidator(typeof(Validated).GetField(member), type);
        }
    }
}
