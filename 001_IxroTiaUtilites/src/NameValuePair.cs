/*
 * A mutable name/value pair with value equality. Two pairs are equal when both Name and Value
 * match by static object.Equals, so a null compares equal to a null.
 */
using System.Collections.Generic;

namespace IxroTia.Utilites
{
    /// <summary>
    /// This class was created to replace the .Net class
    /// System.Collections.Generic.KeyValuePair which is
    /// read only and can't be serialised.
    /// </summary>
    public class NameValuePair<TValue>
    {
        public string Name { get; set; }
        public TValue Value { get; set; }

        public bool Equals(NameValuePair<TValue> other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return Equals(other.Name, Name) && Equals(other.Value, Value);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The exact type check means an instance of a derived class never equals a
            // NameValuePair<TValue>.
            if (obj.GetType() != typeof(NameValuePair<TValue>))
            {
                return false;
            }
            return Equals((NameValuePair<TValue>)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null field hashes as 0. unchecked lets the multiply by 397 wrap rather than
                // throw in a checked build. Equal pairs get equal hashes because both parts follow
                // Equals.
                return ((Name != null ? Name.GetHashCode() : 0) * 397) ^ (Value != null ? Value.GetHashCode() : 0);
            }
        }
    }
}
