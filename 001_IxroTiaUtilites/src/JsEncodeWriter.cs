using System;
using System.IO;
using System.Text;

namespace IxroTia.Utilites
{
  public class JsEncodeWriter : TextWriter
  {
    private readonly TextWriter _internalWriter;

    public static string Encode(string text)
    {
      if (text == null)
        return null;
      var textLength = text.Length;
      // Leaves room for escapes, which turn one character into four or six; 300 chars gives 1024,
      // 5000 gives 10000.
      var initialSize = textLength < 1024 ? 1024 : textLength * 2;

      using (var sw = new StringWriter(new StringBuilder(initialSize)))
      {
        var encoder = new JsEncodeWriter(sw);

        encoder.Write(text);
        // Read inside the using block, before the StringWriter is disposed.
        return sw.ToString();
      }
    }

    public JsEncodeWriter(TextWriter internalWriter)
    {
      this._internalWriter = internalWriter;
    }

    public JsEncodeWriter(StringBuilder builder)
    {
      this._internalWriter = new StringWriter(builder);
    }

    public JsEncodeWriter(StreamWriter builder)
    {
      this._internalWriter = builder;
    }

    public override void Flush()
    {
      this._internalWriter.Flush();
      base.Flush();
    }

    public override void Write(char value)
    {
      switch (value)
      {
        case '\'':
          this._internalWriter.Write(@"\x27");
          break;
        case '"':
          this._internalWriter.Write(@"\x22");
          break;
        case '\\':
          this._internalWriter.Write(@"\x5C");
          break;
        case '<':
          this._internalWriter.Write(@"\x3C");
          break;
        case '>':
          this._internalWriter.Write(@"\x3E");
          break;
        case '/':
          this._internalWriter.Write(@"\x2F");
          break;
        case '\u2028':
          this._internalWriter.Write(@"\u2028");
          break;
        case '\u2029':
          this._internalWriter.Write(@"\u2029");
          break;
        case '\r':
          this._internalWriter.Write(@"\x0D");
          break;
        case '\n':
          //Client side neeed new line encoded as this is used also for encoding textarea text and quoted string in HTML are not allowed to have new line characters
          this._internalWriter.Write(@"\x0A");
          break;
        default:
          this._internalWriter.Write(value);
          break;
      }
    }

    public void WriteUnsafe(string value)
    {
      this._internalWriter.Write(value);
    }

    public void WriteNative(object value)
    {
      if (value == null || value == DBNull.Value)
      {
        WriteUnsafe("null");
        return;
      }
      var str = value as string;
      if (str != null)
      {
        WriteUnsafe("'");
        Write(str);
        WriteUnsafe("'");
        return;
      }

      if (value is DateTime dateTime)
      {
        var utcDateTime = dateTime.ToUniversalTime();
        // Converts to UTC and subtracts one from the month because Date.UTC months are zero-based,
        // so March 5 becomes Date.UTC(y,2,5,...); milliseconds are not written.
        WriteUnsafe(string.Format("Date.UTC({0},{1},{2},{3},{4},{5})", utcDateTime.Year, utcDateTime.Month - 1,
          utcDateTime.Day, utcDateTime.Hour, utcDateTime.Minute, utcDateTime.Second));
        return;
      }

      // Strings and dates are handled above, so any other non-primitive type, including decimal,
      // is rejected here.
      if (!value.GetType().IsPrimitive)
        throw new ArgumentException("WriteNative doesn't support " + value.GetType().FullName + " instances.");

      if (value is bool boolean)
      {
        WriteUnsafe(boolean ? "true" : "false");
        return;
      }
      if (value is char)
      {
        WriteUnsafe("'");
        Write((char) value);
        WriteUnsafe("'");
        return;
      }
      // Invariant culture keeps '.' as the decimal separator, so 1.5 stays "1.5" whatever the
      // current culture is.
      Write(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
    }

    public override IFormatProvider FormatProvider => _internalWriter.FormatProvider;

    public override Encoding Encoding => _internalWriter.Encoding;

    public override string NewLine
    {
      get => _internalWriter.NewLine;
      set => _internalWriter.NewLine = value;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Disposing this writer also closes the wrapped writer, so callers must not keep using it
        // afterwards.
        _internalWriter.Close();
      }
      base.Dispose(disposing);
    }
  }
}
