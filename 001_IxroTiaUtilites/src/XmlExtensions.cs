/*
 * Converts between DOM XmlNode and LINQ to XML nodes by streaming one into the other. A DOM node
 * is written through an XmlWriter into a new XDocument whose root is returned, and an XNode or
 * XElement is read through an XmlReader into a new XmlDocument.
 */
using System.Xml;
using System.Xml.Linq;

namespace IxroTia.Utilites
{
    public static class XmlExtensions
    {
        public static XNode GetXNode(this XmlNode node)
        {
            var xDoc = new XDocument();
            // The writer is disposed before Root is read so that the written content is flushed
            // into xDoc.
            using (var xmlWriter = xDoc.CreateWriter())
                node.WriteTo(xmlWriter);

            return xDoc.Root;
        }

        public static XmlNode GetXmlNode(this XNode node)
        {
            using (var xmlReader = node.CreateReader())
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.Load(xmlReader);

                // The whole XmlDocument is returned as the XmlNode, not its document element.
                return xmlDoc;
            }
        }

        public static XElement GetXElement(this XmlNode node)
        {
            var xDoc = new XDocument();
            using (var xmlWriter = xDoc.CreateWriter())
                node.WriteTo(xmlWriter);

            return xDoc.Root;
        }

        public static XmlNode GetXmlNode(this XElement element)
        {
            using (var xmlReader = element.CreateReader())
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.Load(xmlReader);

                return xmlDoc;
            }
        }

        public static string ValueOrNull(this XAttribute attribute)
        {
            // Lets a possibly missing attribute be read as null without a separate check.
            return attribute == null ? null : attribute.Value;
        }
    }
}
