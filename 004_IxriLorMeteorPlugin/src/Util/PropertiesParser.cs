using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace IxriLor.MeteorPlugin.Util
{
  internal class PropertiesParser
  {
    private string _prefix;
    private IDictionary<string, string> _propertiesDict;

    /// <summary>
    /// Each call replaces the dictionary and prefix, so results from a previous call are not
    /// touched.
    /// </summary>
    public IDictionary<string, string> ParsePropertiesToDictionary(string prefix, string propertiesText)
    {
      _prefix = prefix;
      _propertiesDict = new Dictionary<string, string>();
      ParseDocumentImpl(propertiesText);

      return _propertiesDict;
    }

    private void ParseDocumentImpl(string propertiesText)
    {
      try
      {
        using (var stringReader = new StringReader(propertiesText))
        {
          var builder = new StringBuilder(256);

          bool foundContinueOnNextLine = false;

          string line;
          while ((line = stringReader.ReadLine()) != null)
          {
            line = line.Trim();
            if (line.Length == 0)
            {
              continue;
            }

            // Continuation of the previous property
            if (line.StartsWith("="))
            {
              // The continuation of a commented-out property is left out with it.
              if (builder.Length == 0) continue;

              // Special case to found string only of '=' character
              // Add a new line and continue to next line
              if (line.Length == 1)
              {
                // A lone "=" adds a line break, and the next "=" line then skips its joining
                // space.
                builder.AppendLine();
                foundContinueOnNextLine = true;
                continue;
              }

              // Only add space if not already in the string
              if (!foundContinueOnNextLine)
              {
                builder.Append(" ");
              }

              // Remove all the spaces at the start of the line
              builder.Append(line.Substring(1).TrimStart());
              // Reset so only the line right after a lone "=" skips the space.
              foundContinueOnNextLine = false;
            }
            else
            {
              // A non-continuation line ends any pending break state.
              foundContinueOnNextLine = false;
              
              // Parse previous property before starting a new one
              if (builder.Length != 0) ParseProperty(builder.ToString());

              // start new property
              builder = new StringBuilder(512);
              
              // Ignore comment line '#', ';', and '//'
              if (!line.StartsWith("#") && !line.StartsWith(";") && !line.StartsWith("//"))
              {
                builder.Append(line);
              }
            }
          }

          // Final parsing to catch last property
          if (builder.Length != 0) ParseProperty(builder.ToString());
        }
      }
      catch (Exception ex)
      {
        // Any failure, including a null text, is wrapped with the prefix so the caller knows which
        // settings block failed.
        throw new Exception("An error occurred processing " + _prefix, ex);
      }
    }

    public void ParseProperty(string property)
    {
      // Splits on the first "=" only, so values may contain "="; "a=b=c" gives name "a" and value
      // "b=c".
      int index = property.IndexOf('=');
      if (index <= 0)
      {
        // A line starting with "=" has no name and fails here unless it is blank.
        if (property.Trim().Length > 0)
          throw new Exception("Unable to parse property since no '=' was present.\r\n\r\n" + property);
        return;
      }
      try
      {
        var name = property.Substring(0, index).Trim();
        // Add throws on a duplicate name, which is wrapped and rethrown below.
        _propertiesDict.Add(name, property.Substring(index + 1).Trim());

        var propValue = property.Substring(index + 1).Trim();
        
         // To refer all properties with the first letter capitalized
        var firstCapName = String.Format("{0}.{1}", StringUtil.FirstUpper(_prefix), StringUtil.FirstUpper(name));
        // The prefixed key uses the indexer, so it never throws; with prefix "pump" and name
        // "rate", it stores "Pump.Rate" next to "rate".
        _propertiesDict[firstCapName] = propValue;

      }
      catch (Exception ex)
      {
        throw ExceptionUtil.Rethrow(ex, "An error occurred parsing property: {0}", property);
      }
    }
  }
}
