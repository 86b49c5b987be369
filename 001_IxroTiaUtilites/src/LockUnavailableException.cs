/*
 * An exception type with the standard constructor set: none, a message, a message with an inner
 * exception, and serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace IxroTia.Utilites {
    [Serializable]
    public class LockUnavailableException : Exception {
        public LockUnavailableException(string message)
            : base(message) {
        }

        public LockUnavailableException() {
        }

        public LockUnavailableException(string message, Exception innerException) : base(message, innerException) {
        }

        /// <summary>
        /// Runtime serialization calls this to rebuild the exception, and base restores the message
        /// and inner exception.
        /// </summary>
        protected LockUnavailableException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
