/*
 * Tests of ToolsException: the source span it copies from inner exceptions, its list of errors and
 * its serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using Xunit;

namespace Microsoft.Speech.Tools.Tests
{
    public class ToolsExceptionTests
    {
        [Fact]
        public void WrappingKeepsTheSpanAndTheListKeepsTheErrors()
        {
            // Wrapping a ToolsException copies its whole span, source, start and end, onto the
            // outer exception.
            var inner = new ToolsException("inner") { SourceUri = "a.xml", LineNumber = 2, LinePosition = 3, EndLineNumber = 4, EndLinePosition = 5 };
            var outer = new ToolsException("outer", inner);
            Assert.Equal(new object[] { "a.xml", 2, 3, 4, 5 }, new object[] { outer.SourceUri, outer.LineNumber, outer.LinePosition, outer.EndLineNumber, outer.EndLinePosition });

            var xml = new ToolsException("xml", new XmlException("bad", null, 6, 7));
            Assert.Equal(new[] { 6, 7, 6, 7 }, new[] { xml.LineNumber, xml.LinePosition, xml.EndLineNumber, xml.EndLinePosition });

            // An inner exception of any other type leaves the line number at 0.
            var plain = new ToolsException("plain", new InvalidOperationException());
            Assert.Equal(0, plain.LineNumber);

            var errors = new List<Exception> { inner, xml };
            // The list constructor keeps the same list instance and sets no span.
            var list = new ToolsException("list", errors);
            Assert.Same(errors, list.Errors);
            Assert.Equal(0, list.LineNumber);
        }

        [Fact]
        public void SerializationKeepsTheMessageAndErrors()
        {
            var original = new ToolsException("list", new List<Exception> { new ToolsException("one") });
            var info = new SerializationInfo(typeof(ToolsException), new FormatterConverter());
            // GetObjectData fills the SerializationInfo, which the subclass below passes back
            // through the serialization constructor.
            original.GetObjectData(info, default(StreamingContext));

            var copy = new RestoredException(info);
            Assert.Equal("list", copy.Message);
            // The nested error list survives the round trip along with the message.
            Assert.Equal("one", copy.Errors[0].Message);
        }

        /// <summary>
        /// Derives from ToolsException only to reach its serialization constructor with a
        /// SerializationInfo.
        /// </summary>
        private class RestoredException : ToolsException
        {
            public RestoredException(SerializationInfo info)
                : base(info, default(StreamingContext))
            {
            }
        }
    }
}
