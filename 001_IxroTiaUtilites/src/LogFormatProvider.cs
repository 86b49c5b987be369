/*
 * Makes composite formatting culture-independent. GetFormat returns this instance only when asked
 * for ICustomFormatter, and Format then renders IFormattable arguments with the invariant culture,
 * e.g. 1234.5 with "N1" becomes "1,234.5", while null becomes an empty string.
 */
using System;
using System.Globalization;

namespace IxroTia.Utilites
{
    public class LogFormatProvider : IFormatProvider, ICustomFormatter
    {
        public object GetFormat(Type formatType)
        {
            if (formatType == typeof(ICustomFormatter))
                return this;
            return null;
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if (arg is IFormattable formattable)
                return formattable.ToString(format, CultureInfo.InvariantCulture);

            if (arg != null)
                return arg.ToString();
            else
                return string.Empty;
        }
    }
}
