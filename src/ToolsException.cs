/*
 * An exception for tool errors that can record where in a source file the problem lies, and can
 * carry a list of further exceptions. The message-and-inner constructor copies the span from an
 * inner exception that exposes one, so wrapping keeps the positions. The list constructor leaves
 * the span at zero. Serialization writes and reads Errors under a shared name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Xml;

namespace Microsoft.Speech.Tools
{
    [Serializable]
    public class ToolsException : Exception, ISourceSpanInfo
    {
        /// <summary>
        /// GetObjectData and the deserializing constructor both use this key, so the two must
        /// match.
        /// </summary>
        private const string ErrorsSerializedName = "Errors";

        private IList<Exception> errors;

        public ToolsException()
            : base()
        {
        }

        public ToolsException(string message)
            : base(message)
        {
        }

        public ToolsException(string message, Exception innerException)
            : base(message, innerException)
        {
            if (innerException is ISourceSpanInfo)
            {
                ISourceSpanInfo sourceSpanInfo = innerException as ISourceSpanInfo;

                this.SourceUri = sourceSpanInfo.SourceUri;
                this.LineNumber = sourceSpanInfo.LineNumber;
                this.LinePosition = sourceSpanInfo.LinePosition;
                this.EndLineNumber = sourceSpanInfo.EndLineNumber;
                this.EndLinePosition = sourceSpanInfo.EndLinePosition;
            }
            else if (innerException is System.Xml.XmlException)
            {
                XmlException xml = innerException as XmlException;

                this.SourceUri = xml.SourceUri;
                this.LineNumber = this.EndLineNumber = xml.LineNumber;
                this.LinePosition = this.EndLinePosition = xml.LinePosition;
            }
        }

        public ToolsException(string message, IList<Exception> innerExceptions)
            : base(message)
        {
            this.errors = innerExceptions;
        }

        protected ToolsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.errors = (IList<Exception>)info.GetValue(ErrorsSerializedName, typeof(IList<Exception>));
        }

        public string SourceUri
        {
            get;
            set;
        }

        public int LineNumber
        {
            get;
            set;
        }

        public int LinePosition
        {
            get;
            set;
        }

        public int EndLineNumber
        {
            get;
            set;
        }

        public int EndLinePosition
        {
            get;
            set;
        }

        /// <summary>
        /// Null unless the list constructor or deserialization supplied a list.
        /// </summary>
        public IList<Exception> Errors
        {
            get
            {
                return this.errors;
            }
        }

        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(ErrorsSerializedName, this.errors);
        }
    }
}
