/*
 * Classifies network failures by comparing exception messages with fixed English texts; each call
 * builds a new list of texts to match against.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;

namespace IxroTia.Utilites
{
    public static class NetworkExceptionStrings
    {
        /// <summary>
        /// True when the message starts with one of the texts, so extra detail after the known text
        /// still matches.
        /// </summary>
        public static bool NetworkDisconnected(IOException ex)
        {
            return new List<string>
            {
                "Unable to write data to the transport connection: An existing connection was forcibly closed by the remote host",
                "Unable to read data from the transport connection: An existing connection was forcibly closed by the remote host",
                "Read zero bytes from network stream - the underlying socket is closed",
                "Unable to write data to the transport connection: An established connection was aborted by the software in your host machine",
                "Unable to read data from the transport connection: An established connection was aborted by the software in your host machine"
            }.Any(ex.Message.StartsWith);
        }

        /// <summary>
        /// Here a text may appear anywhere in the message, not only at its start, so wrapped or
        /// prefixed messages still match.
        /// </summary>
        public static bool HttpRemoteHostClosed(HttpException ex)
        {
            return new List<string>
            {
                "An error occurred while communicating with the remote host",
                "The remote host closed the connection"
            }.Any(ex.Message.Contains);
        }
    }
}
