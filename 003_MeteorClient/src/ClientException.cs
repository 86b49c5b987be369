namespace MeteorClient
{
    using System;

    /// <summary>
    /// A failed call to the recording server; the message starts with the name of the call that
    /// failed, and the inner exception is the cause.
    /// </summary>
    public class ClientException : Exception
    {
        public ClientException(string api, Exception inner)
            : base(api + ": " + inner?.Message, inner)
        {
        }
    }

    /// <summary>
    /// The server could not be reached at all.
    /// </summary>
    public class ServerUnreachableException : ClientException
    {
        public ServerUnreachableException(string api, Exception inner) : base(api, inner) { }
    }

    /// <summary>
    /// The server refused the token (401, or 422 for bad data).
    /// </summary>
    public class ClientUnauthorizedException : ClientException
    {
        public ClientUnauthorizedException(string api, Exception inner) : base(api, inner) { }
    }

    /// <summary>
    /// The server refused the call for this application (403).
    /// </summary>
    public class ClientForbiddenException : ClientException
    {
        public ClientForbiddenException(string api, Exception inner) : base(api, inner) { }
    }
}
