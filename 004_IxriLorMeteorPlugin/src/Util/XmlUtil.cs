/*
 * Serializes an object to indented XML text without the XML declaration or the default xsi and xsd
 * namespace attributes. If serialization fails, it logs the error and returns an empty string.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace IxriLor.MeteorPlugin.Util
{
    static class XmlUtil
    {
        public static string ToXml<T>(T t)
        {
            try
            {
                // Entitize writes line breaks in text as character references, so they survive
                // being read back unchanged.
                var settings = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true, IndentChars = "   ", NewLineHandling = NewLineHandling.Entitize };

                var ns = new XmlSerializerNamespaces();
                ns.Add("", ""); // Do not add "xsi" and/or "xsd" to the XML generated.

                // The serializer is built for the declared type T, not for the runtime type of t.
                var xs = new XmlSerializer(typeof(T));
                var stringWriter = new StringWriter();
                using (var xmlWriter = XmlWriter.Create(stringWriter, settings))
                    xs.Serialize(xmlWriter, t, ns);

                return stringWriter.ToString();
            }
            catch(Exception e)
            {
                Log.Error(typeof(XmlUtil), e, "Unable to serialize to xml: " + t);
                return "";
            }
        }
    }
}
