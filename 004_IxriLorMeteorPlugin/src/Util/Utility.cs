/*
 * Small helpers for locating the plugin's own folder, reading an XML attribute with an
 * empty-string fallback, and reading a stream to its end into a byte array.
 */
using System.IO;
using System.Xml;

namespace IxriLor.MeteorPlugin.Util
{
    public static class Utility
    {
        public static string GetAssemblyLocation()
        {
            return Path.GetDirectoryName(typeof(Utility).Assembly.CodeBase.Substring(8));    //trim the 'file:///'
        }

        public static string GetAttributeValue(XmlElement element, string attribute)
        {
            // A missing attribute and an empty one both give an empty string, so callers cannot
            // tell them apart.
            if (element.Attributes[attribute] != null)
            {
                return element.Attributes[attribute].Value;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Copies 4096 bytes at a time from the stream's current position until Read returns zero,
        /// then returns everything read. The stream is left open.
        /// </summary>
        public static byte[] ReadFully(Stream stream)
        {
            byte[] buffer = new byte[4096];
            using (var ms = new MemoryStream())
            {
                while (true)
                {
                    var read = stream.Read(buffer, 0, buffer.Length);
                    if (read <= 0)
                        return ms.ToArray();
                    ms.Write(buffer, 0, read);
                }
            }
        }
    }
}
