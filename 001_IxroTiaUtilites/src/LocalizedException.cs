/*
 * A serializable exception that implements IExceptionForClient; each constructor only forwards to
 * the matching Exception constructor.
 */
using System;
using System.Runtime.Serialization;

namespace IxroTia.Utilites
{
  [Serializable]
  public class LocalizedException : Exception, IExceptionForClient
  {
    /// <summary>
    /// Needed to deserialize this [Serializable] type.
    /// </summary>
    protected LocalizedException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    public LocalizedException(string message) : base(message)
    {
    }

    public LocalizedException(string message, Exception innerException) : base(message, innerException)
    {
    }

    public LocalizedException()
    {
    }
  }
}
