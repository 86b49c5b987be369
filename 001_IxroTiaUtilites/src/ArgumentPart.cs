/*
 * Parses a "Name:Type" pattern fragment into an argument with value equality on both parts. For
 * example "Count:Int32" gives Name Count and Type Int32, "Count" alone gets Type String, and any
 * text after a second colon is dropped.
 */
using System;
using System.Text.RegularExpressions;

namespace IxroTia.Utilites
{
    public class ArgumentPart : IMethodPart
    {
        public ArgumentPart(string text)
        {
            var items = text.Split(':');
            Name = items[0];
            Type = items.Length > 1 ? items[1] : "String";

            // Names made only of digits, such as "0" or "12", are rejected with a plain Exception.
            if (Regex.IsMatch(Name, "^[0-9]+$"))
                throw new Exception("Properties identifiers cannot be numbers only, please change property pattern to use a properly named identifier.");
        }
        public string Name { get; private set; }
        public string Type { get; private set; }

        public override string ToString()
        {
            return Name + ":" + Type;
        }

        public override bool Equals(object obj)
        {
            var that = obj as ArgumentPart;
            if (that == null) return false;
            return Name == that.Name && Type == that.Type;
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode() ^ Type.GetHashCode();
        }
    }
}
