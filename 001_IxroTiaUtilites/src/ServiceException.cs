/*
 * Defines two exception types: one signalling that a service is already running, and a general
 * service exception that is built only from a message, optionally wrapping an inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace IxroTia.Utilites
{
    [Serializable]
    public class ServiceAlreadyRunningException : Exception
    {
        public ServiceAlreadyRunningException()
        {
        }

        public ServiceAlreadyRunningException(string message)
            : base(message)
        {
        }

        public ServiceAlreadyRunningException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Restores the exception from serialized data, handing all state to the base Exception
        /// constructor.
        /// </summary>
        protected ServiceAlreadyRunningException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class ServiceException : Exception
    {
        /// <summary>
        /// The inner exception keeps the underlying cause.
        /// </summary>
        public ServiceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public ServiceException(string message)
            : base(message)
        {
        }
    }
}
