/*
 * Defines an exception type whose constructors take a ready message or build one from a composite
 * format pattern and values, and can wrap an inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace IxriLor.MeteorPlugin.Util
{
    public class SessionLogException : Exception
    {
        public SessionLogException() { }
        public SessionLogException(string message) : base(message) { }
        /// <summary>
        /// The message is formatted before the base constructor runs, so a pattern referencing more
        /// placeholders than supplied values throws FormatException instead.
        /// </summary>
        public SessionLogException(string pattern, params object[] values) : base(string.Format(pattern, values)) { }
        public SessionLogException(string message, Exception innerException) : base(message, innerException) { }
        public SessionLogException(Exception innerException, string pattern, params object[] values) : base(string.Format(pattern, values), innerException) { }
        /// <summary>
        /// Serialization constructor.
        /// </summary>
        protected SessionLogException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
