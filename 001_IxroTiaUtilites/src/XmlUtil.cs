using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;
using System.Text;
using System.Web;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml;


namespace IxroTia.Utilites
{
   /// <summary>
   /// Xml Utility
   /// </summary>
   public static class XmlUtil
   {
      /// <summary>
      /// Calculates an XPath for a specified XmlNode
      /// </summary>
      /// <param name="target">Target XmlNode</param>
      /// <returns>XPath to target node if one is able to be created</returns>
      public static string CalculateXpath(XmlNode target)
      {
         return CalculateXpath(target, false);
      }

      /// <summary>
      /// Calculates an XPath for a specified XmlNode
      /// </summary>
      /// <param name="target">Target XmlNode</param>
      /// <param name="errorsAsResult">
      /// If true, exceptions that might occur calculating XPath will return those exceptions as the result instead of throwing them.
      /// </param>
      /// <returns>XPath to target node if one is able to be created</returns>
      public static string CalculateXpath(XmlNode target, bool errorsAsResult)
      {
         // A null target yields a readable message instead of a throw when errorsAsResult is set,
         // so diagnostic callers never fail on the path itself.
         if ( target == null )
         {
            if ( errorsAsResult )
            {
               return "target is null";
            }
            else
            {
               throw new ArgumentNullException("target");
            }
         }

         // A document node has no parent chain to walk, so it maps straight to the root path.
         if ( target.NodeType == XmlNodeType.Document )
         {
            return "/";
         }

         // Parts are collected from the target up to the root and reversed at the end, so the leaf
         // is added first.
         List<string> parts = new List<string>();
         try
         {
            while ( target != null )
            {
               string part;
               switch ( target.NodeType )
               {
                  case XmlNodeType.Text:
                     part = "text()";
                     target = target.ParentNode;
                     break;
                  case XmlNodeType.Attribute:
                     part = "@" + target.LocalName;
                     // An attribute's ParentNode is null, so the walk has to continue through
                     // OwnerElement.
                     target = ((XmlAttribute)target).OwnerElement;
                     break;
                  case XmlNodeType.Element:
                     // Counting preceding siblings with the same local name gives the 1-based
                     // XPath position: two earlier "item" siblings make this "item[3]".
                     XmlNodeList elementList = target.SelectNodes(
                        "./preceding-sibling::" + target.LocalName
                     );
                     if ( elementList != null && elementList.Count > 0 )
                     {
                        // The first occurrence carries no index, so "item" and "item[1]" denote
                        // the same node here.
                        part = target.LocalName + "[" + (elementList.Count + 1).ToString() + "]";
                     }
                     else
                     {
                        part = target.LocalName;
                     }
                     target = target.ParentNode;
                     break;
                  case XmlNodeType.Document:
                     // The empty document part joins to a leading slash, e.g. parts "", "a", "b"
                     // give "/a/b".
                     part = string.Empty;
                     target = null;
                     break;
                  default:
                     string msg;
                     // With no parts collected yet, the target itself is unsupported; otherwise an
                     // ancestor of an unhandled type stopped the walk.
                     if ( parts.Count == 0 )
                     {
                        msg = "XmlNode of type " + target.NodeType.ToString() + " not supported.";
                        if ( !errorsAsResult ) throw new ArgumentException(msg);
                     }
                     else
                     {
                        msg =
                           "Unable to get XPath for target node, unrecognize intermediate node of type " +
                           target.NodeType.ToString() + " found.";
                        if ( !errorsAsResult ) throw new XmlException(msg);
                     }
                     return msg;
               }
               parts.Add(part);
            }
         }
         catch ( Exception ex )
         {
            if ( errorsAsResult )
            {
               // In result mode, the partial path stays and the error text is appended as its last
               // segment. After the reverse, that text appears first.
               parts.Add(
                  "\r\n\r\nAn unexpected error occurred calculating XPath and the path will not be calculated further.\r\n\r\n" +
                  ex
               );
            }
            else
            {
               throw;
            }
         }

         parts.Reverse();

         return string.Join("/", parts.ToArray());
      }


      public static string ContractSerialize( object obj )
      {
         using ( StringWriter sw = new StringWriter(new StringBuilder(1024)) )
         {
            using ( XmlTextWriter xw = new XmlTextWriter(sw) )
            {
               xw.Formatting = Formatting.Indented;
               xw.Indentation = 2;
               ContractSerialize(xw, obj);
               return sw.ToString();
            }
         }
      }

      public static void ContractSerialize( XmlWriter target, object obj )
      {
         // A null object is written with a serializer for typeof(object), so null still produces
         // XML.
         new DataContractSerializer( obj == null ? typeof(object) : obj.GetType() ).WriteObject(
            target, obj
         );
      }

      public static T ContractDeserialize<T>( string source )
      {
         // Null or empty input returns default(T) without touching the serializer.
         if ( string.IsNullOrEmpty(source) ) return default(T);

         using ( StringReader sr = new StringReader(source) )
         {
            using ( XmlTextReader xr = new XmlTextReader(sr) )
            {
               return ContractDeserialize<T>(xr);
            }
         }
      }

      public static T ContractDeserialize<T>( XmlReader source )
      {
         // The serializer is built for T, not for the runtime type, so the XML must match T's data
         // contract.
         return (T)(new DataContractSerializer(typeof(T)).ReadObject(source));
      }

      

      public static XmlAttribute CreateAttribute( XmlElement parent, string name, string value )
      {
         if ( parent == null ) throw new ArgumentNullException("parent");

         XmlDocument doc = parent.OwnerDocument;
         // The attribute must come from the parent's own document; a node from another document
         // cannot be appended.
         XmlAttribute newAtt = doc.CreateAttribute(name);
         newAtt.Value = value;
         parent.Attributes.Append(newAtt);
         return newAtt;
      }
      public static XmlElement CreateElement( XmlElement parent, string name )
      {
         return CreateElement(parent, name, null);
      }

      public static void Serialize( string path, object item )
      {
         using ( StreamWriter sw = new StreamWriter(path) )
         {
            Serialize(sw, item);
         }
      }

      public static XmlElement CreateElement( XmlElement parent, string name, string value )
      {
         if ( parent == null ) throw new ArgumentNullException("parent");

         XmlDocument doc = parent.OwnerDocument;
         XmlElement newElem = doc.CreateElement(name);
         parent.AppendChild(newElem);
         if ( value != null )
         {
            // A null value leaves the element empty, while an empty string still adds an empty
            // text node.
            newElem.AppendChild(parent.OwnerDocument.CreateTextNode(value));
         }
         return newElem;
      }

      /// <summary>
      /// Attempts to deserialize the text as an object of a specified type
      /// </summary>
      /// <typeparam name="T">Type of the object encoded in the text</typeparam>
      /// <param name="source">Stream containing text encoded object</param>
      /// <returns>Decoding of the text to an object of type T</returns>
      /// <exception cref="InvalidOperationException">Thrown if unable to deserialize source as specified type</exception>
      public static T Deserialize<T>( Stream source )
      {
         string[] ignored;
         return Deserialize<T>(source, out ignored);
      }

      /// <summary>
      /// Attempts to deserialize the text as an object of a specified type
      /// </summary>
      /// <typeparam name="T">Type of the object encoded in the text</typeparam>
      /// <param name="source">Text Reader containing text encoded object</param>
      /// <returns>Decoding of the text to an object of type T</returns>
      /// <exception cref="InvalidOperationException">Thrown if unable to deserialize source as specified type</exception>
      public static T Deserialize<T>( TextReader source )
      {
         string[] ignored;
         return Deserialize<T>(source, out ignored);
      }

      /// <summary>
      /// Attempts to deserialize the text as an object of a specified type
      /// </summary>
      /// <typeparam name="T">Type of the object encoded in the text</typeparam>
      /// <param name="source">Xml Reader containing text encoded object</param>
      /// <returns>Decoding of the text to an object of type T</returns>
      /// <exception cref="InvalidOperationException">Thrown if unable to deserialize source as specified type</exception>
      public static T Deserialize<T>( XmlReader source )
      {
         string[] ignored;
         return Deserialize<T>(source, out ignored);
      }

      /// <summary>
      /// Attempts to deserialize the text as an object of a specified type
      /// </summary>
      /// <typeparam name="T">Type of the object encoded in the text</typeparam>
      /// <param name="source">Stream containing text encoded object</param>
      /// <param name="unknownNodes">
      ///    Array of strings each of which contains details about an unknown node (element or attribute) encountered while deserializing.
      ///    Details include XPath, context data, and expected elements or attributes.
      /// </param>
      /// <returns>Decoding of the text to an object of type T</returns>
      /// <exception cref="InvalidOperationException">Thrown if unable to deserialize source as specified type</exception>
      public static T Deserialize<T>( Stream source, out string[] unknownNodes )
      {
         try
         {
            // The XmlTextReader is never disposed here, so the caller keeps ownership of the
            // stream.
            return Deserialize<T>(new XmlTextReader(source), out unknownNodes);
         }
         catch ( Exception ex )
         {
            // try to add stream contents to exception.
            if ( source == null ) throw;

            long pos = -1;
            string contents = string.Empty;
            try
            {
               // Position is read before the seek so the message reports where the reader stopped.
               // If reading Position throws, pos stays -1.
               pos = source.Position;
               if ( source.CanSeek )
               {
                  source.Position = 0;
               }
               else
               {
                  contents = "Only the portion after the error is available:\r\n\r\n";
               }
               // This reader is not disposed, so the source stream is left open after the error
               // text is gathered.
               StreamReader reader = new StreamReader(source);
               contents += reader.ReadToEnd();
            }
            catch ( Exception exReadStream )
            {
               contents += "An additional error occurred reading the XML stream:\r\n\r\n" + exReadStream;
            }

            throw new XmlException(
               string.Format(
                  "An error occurred deserializing the {0} at position {1}.\r\n\r\n{2}",
                  typeof(T).FullName,
                  pos,
                  contents
               ),
               ex
            );
         }
      }

      /// <summary>
      /// Attempts to deserialize the text as an object of a specified type
      /// </summary>
      /// <typeparam name="T">Type of the object encoded in the text</typeparam>
      /// <param name="source">Text Reader containing text encoded object</param>
      /// <param name="unknownNodes">
      ///    Array of strings each of which contains details about an unknown node (element or attribute) encountered while deserializing.
      ///    Details include XPath, context data, and expected elements or attributes.
      /// </param>
      /// <returns>Decoding of the text to an object of type T</returns>
      /// <exception cref="InvalidOperationException">Thrown if unable to deserialize source as specified type</exception>
      public static T Deserialize<T>( TextReader source, out string[] unknownNodes )
      {
         return Deserialize<T>(new XmlTextReader(source), out unknownNodes);
      }

      /// <summary>
      /// Attempts to deserialize the text as an object of a specified type
      /// </summary>
      /// <typeparam name="T">Type of the object encoded in the text</typeparam>
      /// <param name="source">Xml Reader containing text encoded object</param>
      /// <param name="unknownNodes">
      ///    Array of strings each of which contains details about an unknown node (element or attribute) encountered while deserializing.
      ///    Details include XPath, context data, and expected elements or attributes.
      /// </param>
      /// <returns>Decoding of the text to an object of type T</returns>
      /// <exception cref="InvalidOperationException">Thrown if unable to deserialize source as specified type</exception>
      public static T Deserialize<T>( XmlReader source, out string[] unknownNodes )
      {
         if ( source == null ) throw new ArgumentNullException("source");

         XmlSerializer schema = new XmlSerializer(typeof(T));
         // The tracker subscribes to the serializer's events and must exist before Deserialize
         // runs to see every unknown node.
         UnknownNodeTracker unknownNodeTracker = new UnknownNodeTracker(schema);

         try
         {
            return (T)schema.Deserialize(source);
         }
         catch ( Exception ex )
         {
            throw ExceptionUtil.Rethrow(ex, "Exception when deserializing");
         }
         finally
         {
            // Assigning in finally fills the out parameter even when deserialization throws.
            unknownNodes = unknownNodeTracker.UnknownNodes;
         }
      }
      
      /// <summary>
      /// Escape the text so that it is acceptible to be included in an XML text block
      /// </summary>
      /// <param name="text">Unescaped text</param>
      /// <returns>Escape text</returns>
      public static string Encode( string text )
      {
         // HTML encoding also escapes characters that plain XML text does not require.
         return HttpUtility.HtmlEncode(text);
      }

      /// <summary>
      /// Change the first character of all column names from Pascal Case to Camel Case and map the columns
      /// as attributes
      /// </summary>
      /// <param name="dataSet">data set to modify</param>
      public static void FixColumnNames( DataSet dataSet )
      {
         if ( dataSet == null ) return;

         foreach ( DataTable table in dataSet.Tables )
         {
            foreach ( DataColumn column in table.Columns )
            {
               // Each name must have at least one character. "OrderId" becomes "orderId".
               column.ColumnName = char.ToLower(column.ColumnName[0]) + column.ColumnName.Substring(1);
               // Attribute mapping makes WriteXml emit each column as an attribute of the row
               // element.
               column.ColumnMapping = MappingType.Attribute;
            }

         }
      }

      /// <summary>
      /// Get an array of Int32 values from a list of XmlNodes.
      /// </summary>
      /// <param name="list">List of XmlNodes</param>
      /// <returns>Int32 array or null</returns>
      public static int[] GetInt32Array( XmlNodeList list )
      {
         if ( list == null ) return null;
         if ( list.Count == 0 ) return new int[0];

         int[] array = new int[list.Count];

         int count = 0;
         foreach ( XmlNode node in list )
         {
            // Int32.MinValue is the failure sentinel, so nodes holding that exact value are
            // dropped like unparsable ones.
            int value = GetInt32(node);
            if ( value != int.MinValue )
            {
               array[count++] = value;
            }
         }

         // If there are some empty elements in the array, cut the array down in size.
         if ( count != array.Length )
         {
            // Three nodes with one unparsable give count 2, so only the first two slots are
            // copied.
            int[] bigArray = new int[count];
            Array.Copy(array, bigArray, count);
            return bigArray;
         }

         return array;
      }

      /// <summary>
      /// Get the boolean value of an XmlAttribute in an XmlElement.
      /// </summary>
      /// <param name="element">Element containing the XmlAttribute</param>
      /// <returns>value of the XmlAttribute or false</returns>
      public static bool GetAttributeBoolean( XmlElement element, string attributeName )
      {
         return GetAttributeBoolean(element, attributeName, false);
      }

      /// <summary>
      /// Get the boolean value of an XmlAttribute in an XmlElement
      /// </summary>
      /// <param name="element">Element containing the XmlAttribute</param>
      /// <param name="defaultValue">Value to return if the Attribute is not present or cannot be parsed as a Boolean</param>
      /// <returns>value of the XmlAttribute or defaultValue</returns>
      public static bool GetAttributeBoolean( XmlElement element, string attributeName, bool defaultValue )
      {
         if ( element == null ) return defaultValue;
         XmlAttribute attr = element.Attributes[attributeName];
         if ( attr == null ) return defaultValue;
         try
         {
            // XmlConvert accepts only the XML Schema forms "true", "false", "1" and "0", unlike
            // GetBoolean below.
            return XmlConvert.ToBoolean(attr.Value);
         }
         catch ( Exception xceptn )
         {
            Log.Error(

               typeof(XmlUtil),

               String.Format(

                  "Unable to parse element {0} attribute {1} value {2} as Boolean.  Using default value {3} instead.",

                  element.Name,

                  attributeName,

                  attr.Value,

                  defaultValue),

               xceptn);

            return defaultValue;
         }
      }
      /// <summary>
      /// Get the DateTime value of an XmlAttribute in an XmlElement
      /// </summary>
      /// <param name="element">Element containing the XmlAttribute</param>
      /// <returns>value of the XmlAttribute or DateTime.MinValue</returns>
      public static DateTime GetAttributeDateTime( XmlElement element, string attributeName )
      {
         return GetAttributeDateTime(element, attributeName, DateTime.MinValue);
      }

      /// <summary>
      /// Get the DateTime value of an XmlAttribute in an XmlElement
      /// </summary>
      /// <param name="element">Element containing the XmlAttribute</param>
      /// <param name="defaultValue">Value to return if the Attribute is not present or cannot be parsed as a DateTime</param>
      /// <returns>value of the XmlAttribute or defaultValue</returns>
      public static DateTime GetAttributeDateTime( XmlElement element, string attributeName, DateTime defaultValue )
      {
         if ( element == null ) return defaultValue;
         XmlAttribute attr = element.Attributes[attributeName];
         if ( attr == null ) return defaultValue;
         try
         {
            // Unspecified mode keeps the parsed time without converting it to local or UTC.
            return XmlConvert.ToDateTime(attr.Value, XmlDateTimeSerializationMode.Unspecified);
         }
         catch ( Exception xceptn )
         {
            Log.Error(

               typeof(XmlUtil),

               String.Format(

                  "Unable to parse element {0} attribute {1} value {2} as DateTime.  Using default value {3} instead.",

                  element.Name,

                  attributeName,

                  attr.Value,

                  defaultValue),

               xceptn);
            return defaultValue;
         }
      }

      /// <summary>
      /// Get the decimal value of an XmlAttribute in an XmlElement
      /// </summary>
      /// <param name="element">Element containing the XmlAttribute</param>
      /// <returns>value of the XmlAttribute or decimal.MinValue</returns>
      public static decimal GetAttributeDecimal( XmlElement element, string attributeName )
      {
         return GetAttributeDecimal(element, attributeName, decimal.MinValue);
      }

      /// <summary>
      /// Get the decimal value of an XmlAttribute in an XmlElement
      /// </summary>
      /// <param name="element">Element containing the XmlAttribute</param>
      /// <param name="defaultValue">Value to return if the Attribute is not present or cannot be parsed as a decimal</param>
      /// <returns>value of the XmlAttribute or defaultValue</returns>
      public static decimal GetAttributeDecimal( XmlElement element, string attributeName, decimal defaultValue )
      {
         if ( element == null ) return defaultValue;
         XmlAttribute attr = element.Attributes[attributeName];
         if ( attr == null ) return defaultValue;
         try
         {
            // XML writes decimals with a dot, whatever the thread's culture.
            return Decimal.Parse(attr.Value, System.Globalization.CultureInfo.InvariantCulture);
         }
         catch ( Exception xceptn )
         {
            Log.Error(

               typeof(XmlUtil),

               String.Format(

                  "Unable to parse element {0} attribute {1} value {2} as decimal.  Using default value {3} instead.",

                  element.Name,

                  attributeName,

                  attr.Value,

                  defaultValue),

               xceptn);

            return defaultValue;
         }
      }

      /// <summary>
      /// Get the double value of an XmlAttribute in an XmlElement
      /// </summary>
      /// <param name="element">Element containing the XmlAttribute</param>
      /// <returns>value of the XmlAttribute or double.MinValue</returns>
      public static double GetAttributeDouble( XmlElement element, string attributeName )
      {
         return GetAttributeDouble(element, attributeName, double.MinValue);
      }

      /// <summary>
      /// Get the double value of an XmlAttribute in an XmlElement
      /// </summary>
      /// <param name="element">Element containing the XmlAttribute</param>
      /// <param name="defaultValue">Value to return if the Attribute is not present or cannot be parsed as a double</param>
      /// <returns>value of the XmlAttribute or defaultValue</returns>
      public static double GetAttributeDouble( XmlElement element, string attributeName, double defaultValue )
      {
         if ( element == null ) return defaultValue;
         XmlAttribute attr = element.Attributes[attributeName];
         if ( attr == null ) return defaultValue;
         try
         {
            // Read invariant, just as the decimal reader does.
            return Double.Parse(attr.Value, System.Globalization.CultureInfo.InvariantCulture);
         }
         catch ( Exception xceptn )
         {
            Log.Error(

               typeof(XmlUtil),

               String.Format(

                  "Unable to parse element {0} attribute {1} value {2} as double.  Using default value {3} instead.",

                  element.Name,

                  attributeName,

                  attr.Value,

                  defaultValue),

               xceptn);

            return defaultValue;
         }
      }

      /// <summary>
      /// Get the Int32 value of an XmlAttribute in an XmlElement
      /// </summary>
      /// <param name="element">Element containing the XmlAttribute</param>
      /// <returns>value of the XmlAttribute or int.MinValue</returns>
      public static int GetAttributeInt32( XmlElement element, string attributeName )
      {
         return GetAttributeInt32(element, attributeName, int.MinValue);
      }

      /// <summary>
      /// Get the Int32 value of an XmlAttribute in an XmlElement
      /// </summary>
      /// <param name="element">Element containing the XmlAttribute</param>
      /// <param name="defaultValue">Value to return if the Attribute is not present or cannot be parsed as an Int32</param>
      /// <returns>value of the XmlAttribute or defaultValue</returns>
      public static int GetAttributeInt32( XmlElement element, string attributeName, int defaultValue )
      {
         if ( element == null ) return defaultValue;
         XmlAttribute attr = element.Attributes[attributeName];
         if ( attr == null ) return defaultValue;
         try
         {
            // Unlike GetInt32, the attribute value is not trimmed before parsing.
            return Int32.Parse(attr.Value);
         }
         catch ( Exception xceptn )
         {
            Log.Error(

               typeof(XmlUtil),

               String.Format(

                  "Unable to parse element {0} attribute {1} value {2} as Int32.  Using default value {3} instead.",

                  element.Name,

                  attributeName,

                  attr.Value,

                  defaultValue),

               xceptn);

            return defaultValue;
         }
      }

      /// <summary>
      /// Get the Int64 value of an XmlAttribute in an XmlElement
      /// </summary>
      /// <param name="element">Element containing the XmlAttribute</param>
      /// <returns>value of the XmlAttribute or long.MinValue</returns>
      public static long GetAttributeInt64( XmlElement element, string attributeName )
      {
         return GetAttributeInt64(element, attributeName, long.MinValue);
      }

      /// <summary>
      /// Get the Int64 value of an XmlAttribute in an XmlElement
      /// </summary>
      /// <param name="element">Element containing the XmlAttribute</param>
      /// <param name="defaultValue">Value to return if the Attribute is not present or cannot be parsed as an Int64</param>
      /// <returns>value of the XmlAttribute or defaultValue</returns>
      public static long GetAttributeInt64( XmlElement element, string attributeName, long defaultValue )
      {
         if ( element == null ) return defaultValue;
         XmlAttribute attr = element.Attributes[attributeName];
         if ( attr == null ) return defaultValue;

         try
         {
            return Int64.Parse(attr.Value);
         }
         catch ( Exception xceptn )
         {
            Log.Error(

               typeof(XmlUtil),

               String.Format(

                  "Unable to parse element {0} attribute {1} value {2} as Int64.  Using default value {3} instead.",

                  element.Name,

                  attributeName,

                  attr.Value,

                  defaultValue),

               xceptn);

            return defaultValue;
         }
      }

      /// <summary>
      /// Get the string value of an XmlAttribute in an XmlElement
      /// </summary>
      /// <param name="element">Element containing the XmlAttribute</param>
      /// <returns>value of the XmlAttribute or null</returns>
      public static string GetAttributeString( XmlElement element, string attributeName )
      {
         return GetAttributeString(element, attributeName, null);
      }

      /// <summary>
      /// Get the string value of an XmlAttribute in an XmlElement
      /// </summary>
      /// <param name="element">Element containing the XmlAttribute</param>
      /// <param name="defaultValue">Value to return if the Attribute is not present</param>
      /// <returns>value of the XmlAttribute or defaultValue</returns>
      public static string GetAttributeString( XmlElement element, string attributeName, string defaultValue )
      {
         if ( element == null ) return defaultValue;
         XmlAttribute attr = element.Attributes[attributeName];
         if ( attr == null ) return defaultValue;
         return attr.Value;
      }

      /// <summary>
      /// Get the boolean value of the text contained in an XmlNode
      /// </summary>
      /// <param name="node">Node with boolean text</param>
      /// <returns>Value of the text or false</returns>
      public static bool GetBoolean( XmlNode node )
      {
         return GetBoolean(node, false);
      }

      /// <summary>
      /// Get the boolean value of the text contained in an XmlNode
      /// </summary>
      /// <param name="node">Node with boolean text</param>
      /// <param name="defaultValue">Value to return if the text cannot be parse as a boolean</param>
      /// <returns>Value of the text or defaultValue</returns>
      public static bool GetBoolean( XmlNode node, bool defaultValue )
      {
         string s = GetText(node);
         if ( string.IsNullOrEmpty(s) ) return defaultValue;

         // Only the first character is checked, so "yes", "True" and "1000" are all true.
         switch ( s[0] )
         {

            case 't':
            case 'T':
            case 'y':
            case 'Y':
            case '1':
               return true;
            default:
               int number;
               // Digit strings other than a leading '1' count as numbers: "0" is false and "20" is
               // true; any other text is false.
               if ( int.TryParse(s, out number) )
               {
                  return number != 0;
               }
               return false;
         }
      }

      /// <summary>
      /// Get an XmlElement from an XmlElement's children by matching names
      /// </summary>
      /// <param name="parent">Parent node</param>
      /// <param name="elementName">Name of child element</param>
      /// <returns>Named child XmlElement or null</returns>
      public static XmlElement GetChildElement( XmlNode parent, string elementName )
      {
         if ( parent == null || string.IsNullOrEmpty(elementName) ) return null;

         // Names are compared by reference against the document's name table. A name that was
         // never added cannot match any child, so null comes back at once.
         string internedName = (parent as XmlDocument ?? parent.OwnerDocument).NameTable.Get(elementName);
         if ( internedName == null ) return null;

         foreach ( XmlNode node in parent )
         {
            // Only the first child with this name is checked; if it is not an element, the result
            // is null even when a later element matches.
            if ( (object)internedName == (object)node.Name )
            {
               return node as XmlElement;
            }
         }

         return null;
      }

      /// <summary>
      /// Get the Int32 value from the text contained in an XmlNode
      /// </summary>
      /// <param name="node">Containing node with integer text</param>
      /// <returns>Value of the text or int.MinValue</returns>
      public static int GetInt32( XmlNode node )
      {
         return GetInt32(node, int.MinValue);
      }

      /// <summary>
      /// Get the Int32 value from the text contained in an XmlNode
      /// </summary>
      /// <param name="node">Containing node with integer text</param>
      /// <param name="defaultValue">Value to return if the text cannot be parsed as an Int32</param>
      /// <returns>Value of the text or defaultValue</returns>
      public static int GetInt32( XmlNode node, int defaultValue )
      {
         string text = GetText(node);
         // GetText never returns null, so blank text reaches Parse. Text that is no number, or
         // one out of range, gives defaultValue.
         if ( text == null ) return defaultValue;
         try
         {
            return Int32.Parse(text.Trim());
         }
         catch ( FormatException )
         {
            return defaultValue;
         }
         catch ( OverflowException )
         {
            return defaultValue;
         }
      }

      /// <summary>
      /// Get the text value from an XmlNode
      /// </summary>
      /// <param name="node">Containing node</param>
      /// <returns>Text or empty string</returns>
      public static string GetText( XmlNode node )
      {
         if ( node == null ) return string.Empty;

         // Text-like nodes and attributes hold their value directly.
         if ( IsText(node) || node.NodeType == XmlNodeType.Attribute )
         {
            return node.Value;
         }

         if ( !node.HasChildNodes ) return string.Empty;

         XmlNode firstChild = node.FirstChild;
         // No siblings
         if ( firstChild.NextSibling == null )
         {
            // If this child is not a text node, return an empty string.
            if ( !IsText(firstChild) ) return string.Empty;

            // A lone text child is returned without allocating a builder.
            return firstChild.Value;
         }

         // There are siblings, collect up all text from all text-node siblings 
         StringBuilder sb = new StringBuilder();

         // Comments and child elements are skipped, so for "a<!--c-->b" the result is "ab".
         foreach ( XmlNode child in node.ChildNodes )
         {
            if ( IsText(child) )
            {
               sb.Append(child.Value);
            }
         }


         return sb.ToString();
      }

      /// <summary>
      /// Get the text value from an XmlNode's children
      /// </summary>
      /// <param name="parent">Containing node</param>
      /// <param name="childName">Name of the text element</param>
      /// <returns>Text declared by the child element or empty string</returns>
      public static string GetText( XmlNode parent, string childName )
      {
         if ( parent == null ) return string.Empty;
         return GetText(GetChildElement(parent, childName));
      }

      /// <summary>
      /// Get a deserialized object from an XML data set
      /// The mutex name may not contain the backslash character
      /// </summary>
      /// <param name="fileStream">Stream containing serialized text</param>
      /// <param name="unknownNodes">Nodes of the file that did not match the value</param>
      /// <param name="mutexName">Name of the mutex to use to lock process.</param>
      /// <returns>Value</returns>
      public static T InterLockedDeserialize<T>( Stream fileStream, out string[] unknownNodes, string mutexName )
      {
         using ( NonSecureGlobalMutex mutex = new NonSecureGlobalMutex(mutexName) )
         {
            // The mutex is released explicitly only on success; when deserialization throws,
            // release depends on the mutex's own dispose.
            mutex.WaitOne();

            T value;
            // Disposing this reader also closes the caller's stream.
            using ( StreamReader r = new StreamReader(fileStream) )
            {
               value = Deserialize<T>(r, out unknownNodes);
            }
            mutex.ReleaseMutex();

            return value;
         }
      }
      public static T InterLockedDeserializeDontCloseStream<T>( Stream fileStream, out string[] unknownNodes, string mutexName )
      {
         using ( NonSecureGlobalMutex mutex = new NonSecureGlobalMutex(mutexName) )
         {
            mutex.WaitOne();

            // The StreamReader is left undisposed so the caller's stream stays open.
            T value = Deserialize<T>(new StreamReader(fileStream), out unknownNodes);
            mutex.ReleaseMutex();

            return value;
         }
      }

      /// <summary>
      /// Get a deserialized object from an XML data set
      /// The mutex name may not contain the backslash character
      /// </summary>
      /// <param name="fileName">Name of file containing the serialized text</param>
      /// <param name="unknownNodes">Nodes of the file that did not match the value</param>
      /// <param name="mutexName">Name of the mutex to use to lock process.</param>
      /// <returns>Value</returns>
      public static T InterLockedDeserialize<T>( string fileName, out string[] unknownNodes, string mutexName )
      {
         // FileMode.Open throws if the file is missing. The stream is opened for reading only,
         // before the mutex is taken.
         return InterLockedDeserialize<T>(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read), out unknownNodes, mutexName);
      }

      /// <summary>
      /// Serialize object to a specified file.
      /// The mutex name may not contain the backslash character
      /// </summary>
      /// <param name="fileName">File to serialize text into. If the file exists, it is deleted then recreated.</param>
      /// <param name="obj">Object to serialize</param>
      /// <param name="mutexName">Name of the mutex to use to lock process.</param>
      public static void InterLockedSerialize<T>( string fileName, T obj, string mutexName )
      {
         using ( NonSecureGlobalMutex mutex = new NonSecureGlobalMutex(mutexName) )
         {
            mutex.WaitOne();

            // CreateText truncates or creates the file while the mutex is held, so readers with
            // the same name never see a half-written file.
            using ( StreamWriter w = File.CreateText(fileName) )
            {
               Serialize(w, obj);
            }
            mutex.ReleaseMutex();
         }
      }

      /// <summary>
      /// Test if the specified node is a text indicating node such as a text node, A CDATA node, or a significant white space
      /// node.
      /// </summary>
      /// <param name="node">Node to test</param>
      /// <returns>Bool indicating if the node is an indicating node.</returns>
      public static bool IsText( XmlNode node )
      {
         if ( node == null ) return false;

         switch ( node.NodeType )
         {

            case XmlNodeType.CDATA:
            case XmlNodeType.SignificantWhitespace:
            case XmlNodeType.Text:
            case XmlNodeType.Whitespace:
               return true;
            default:
               return false;
         }
      }

      public static XmlDocument LoadXmlDocument( string path )
      {
         XmlDocument doc = new XmlDocument();
         try
         {
            doc.Load(path);
         }
         catch ( XmlException origEx )
         {
            try
            {
               // Reading the file into a string first lets File.ReadAllText detect the encoding
               // from the byte order mark before parsing.
               doc.LoadXml(File.ReadAllText(path)); // this works better with utf-16 files.
            }
            catch ( Exception ex )
            {
               Log.Error(typeof(XmlUtil), "Error loading XML document via string: " + path, ex);
               // The first load's exception is rethrown with the path, and the second failure is
               // only logged.
               throw ExceptionUtil.Rethrow(origEx, new { path }, "Unable to load XML file directly or via string.");
            }
         }
         return doc;
      }

      /// <summary>
      /// Re-write an XML string with standard indentation.
      /// </summary>
      /// <param name="xmlText">Text with xml</param>
      /// <returns>Properly indented text</returns>
      public static string PrettyPrint( string xmlText )
      {
         return PrettyPrint(new StringReader(xmlText));
      }

      /// <summary>
      /// Re-write an XML stream with standard indentation.
      /// </summary>
      /// <param name="reader">Source</param>
      /// <returns>Properly indented xml</returns>
      public static string PrettyPrint( TextReader reader )
      {
         XmlTextReader xr = new XmlTextReader(reader);
         StringWriter sw = new StringWriter();
         XmlTextWriter xw = new XmlTextWriter(sw);
         // The writer is formatted before WriteNode copies the source; the readers and writers
         // here are never disposed.
         PrettyPrint(xw);
         // The output is read from sw right after WriteNode with no explicit flush.
         xw.WriteNode(xr, false);
         return sw.ToString();
      }


      public static void PrettyPrint( XmlTextWriter writer )
      {
         writer.Formatting = Formatting.Indented;
         writer.Indentation = 3;
         writer.IndentChar = ' ';
      }

      public static string Serialize( object obj )
      {
         using ( StringWriter sw = new StringWriter(new StringBuilder(4096)) )
         {
            Serialize(sw, obj);
            return sw.ToString();
         }
      }

      /// <summary>
      /// Serialize object into a stream
      /// </summary>
      /// <param name="target">Target stream</param>
      /// <param name="obj">Object to serialize into stream</param>
      public static void Serialize( Stream target, object obj )
      {
         // The StreamWriter is not flushed or disposed, so buffered text may not reach the stream.
         Serialize(new StreamWriter(target), obj);
      }

      /// <summary>
      /// Serialize object into a textwriter as xml
      /// </summary>
      /// <param name="target">Target stream</param>
      /// <param name="obj">Object to serialize into stream</param>
      public static void Serialize( TextWriter target, object obj )
      {
         Serialize(new XmlTextWriter(target) { Formatting = Formatting.Indented }, obj);
      }

      /// <summary>
      /// Serialize object using a predefined XmlWriter
      /// </summary>
      /// <param name="target">Target xml wrtier</param>
      /// <param name="obj">Object to serialize</param>
      public static void Serialize( XmlWriter target, object obj )
      {
         if ( obj == null || target == null )
         {
            throw new ArgumentNullException(obj == null ? "obj" : "target");
         }

         // The serializer is built for the runtime type, so derived objects serialize with their
         // own members and root name.
         XmlSerializer serializer = new XmlSerializer(obj.GetType());
         serializer.Serialize(target, obj);
      }



      /// <summary>
      /// Writes a dataset using dataset naming conventions
      /// </summary>
      /// <param name="dataSet">Data set to write</param>
      /// <param name="writer">Writer to write data into</param>
      /// <param name="rootName">Name to give to the root of the data set</param>
      /// <param name="itemName">Name to give to the first table.</param>
      public static void WriteDataSet( DataSet dataSet, XmlWriter writer, string rootName, string itemName )
      {
         dataSet.DataSetName = rootName;
         // The data set must hold at least one table, or Tables[0] throws.
         dataSet.Tables[0].TableName = itemName;
         FixColumnNames(dataSet);
         // IgnoreSchema writes only data rows, using the names just assigned.
         dataSet.WriteXml(writer, XmlWriteMode.IgnoreSchema);
      }

      public static string AnonymousObjectPropertiesAsXml( object o )
      {
         StringBuilder sb = new StringBuilder(128);
         try
         {
            using ( XmlWriter writer = XmlWriter.Create(sb) )
            {
               if ( o != null )
               {
                  var pairs =
                     from PropertyDescriptor descriptor in TypeDescriptor.GetProperties(o)
                     select new { name = descriptor.Name, value = ReflectionUtil.SafeGetValue(o, descriptor) };

                  writer.WriteStartElement("Object");
                  // ToArray reads every property before any element is written.
                  foreach ( var pair in pairs.ToArray() )
                  {
                     // A null property value is written as an empty element.
                     writer.WriteElementString(pair.name, Convert.ToString(pair.value));
                  }
                  writer.WriteEndElement();

               }
               else
               {
                  writer.WriteStartElement("Object");
                  writer.WriteEndElement();
               }
               writer.Flush();
            }
         }
         catch ( Exception ex )
         {
            Log.Error(typeof(XmlUtil), string.Format("An error occurred while trying to convert object to XML: {0}", Log.Properties(o)), ex);
         }
         // After an error the result may be partial or empty XML.
         return sb.ToString();
      }


      private class UnknownNodeTracker
      {
         public UnknownNodeTracker( XmlSerializer serializer )
         {
            // The handlers run during Deserialize on the same serializer, adding one entry per
            // unknown node.
            serializer.UnknownAttribute += new XmlAttributeEventHandler(UnknownAttribute);
            serializer.UnknownElement += new XmlElementEventHandler(UnknownElement);
         }

         private void UnknownElement( object source, XmlElementEventArgs e )
         {
            _unknownNodes.Add(string.Format(

               "Unknown element encountered during deserialization of {0}.\r\n" +
               "  Element XPath     : {1}\r\n" +
               "  Expected Elements : {2}\r\n" +
               "  Line Number       : {3}\r\n" +
               "  Line Position     : {4}\r\n",

               e.ObjectBeingDeserialized.GetType().FullName,
               XmlUtil.CalculateXpath(e.Element, true),
               e.ExpectedElements,
               e.LineNumber,
               e.LinePosition

            ));
         }

         private void UnknownAttribute( object source, XmlAttributeEventArgs e )
         {
            _unknownNodes.Add(string.Format(

               "Unknown attribute encountered during deserialization of {0}.\r\n" +
               "  Attribute XPath     : {1}\r\n" +
               "  Expected Attributes : {2}\r\n" +
               "  Line Number         : {3}\r\n" +
               "  Line Position       : {4}\r\n",

               e.ObjectBeingDeserialized.GetType().FullName,
               XmlUtil.CalculateXpath(e.Attr, true),
               e.ExpectedAttributes,
               e.LineNumber,
               e.LinePosition

            ));
         }

         public string[] UnknownNodes
         {
            get
            {
               // A copy is returned, so callers cannot change the tracker's list.
               return _unknownNodes.ToArray();
            }
         }
         readonly List<string> _unknownNodes = new List<string>();
      }
   }

}
