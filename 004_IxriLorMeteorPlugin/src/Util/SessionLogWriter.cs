/*
 * Gathers XML fragments into one in-memory document under a "session" root element that carries
 * the simulator id, then saves it as indented text. Each WriteXml call parses one fragment and
 * appends a deep copy of its root as the next child of the session root, so fragments keep call
 * order; WriteToFile writes whatever has gathered so far.
 */
using System.IO;
using System.Xml;

namespace IxriLor.MeteorPlugin.Util
{
    /// <summary>
    /// A utility class to process the session log xml strings on the way out.
    /// </summary>
    public class SessionLogWriter : ISessionLogWriter
    {
        private readonly XmlDocument _xmlDocument = new XmlDocument();


        public SessionLogWriter(string simulatorGuid)
        {
            var xmlElement = _xmlDocument.CreateElement("session");
            xmlElement.SetAttribute("simulator", simulatorGuid);
            _xmlDocument.AppendChild(xmlElement);
        }

        public virtual void WriteXml(string xml)
        {

            // Null or empty input is skipped without error.
            if (string.IsNullOrEmpty(xml))
            {
                return;
            }


            var doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
            }
            catch (XmlException e)
            {
                // Malformed input keeps the raw text in the message, and nothing is appended.
                throw new SessionLogException($"Invalid Xml: {xml}", e);
            }

            if (doc.DocumentElement != null && _xmlDocument.DocumentElement != null)
            {
                // Nodes from another document cannot be appended directly, so ImportNode copies
                // the root and all its descendants into this document.
                var importNode = _xmlDocument.ImportNode(doc.DocumentElement, true) as XmlElement;
                if (importNode == null)
                {
                    throw new SessionLogException("Internal Error: Imported node is not of element type.");
                }

                _xmlDocument.DocumentElement?.AppendChild(importNode);
            }
        }

        public void WriteToFile(string fileName)
        {
            // Format the XML doc.
            var sw = new StringWriter();
            var xmlWriter = new XmlTextWriter(sw) { Formatting = Formatting.Indented };

            _xmlDocument.WriteTo(xmlWriter);

            // An existing file is overwritten.
            File.WriteAllText(fileName, sw.ToString());
        }
    }
}
