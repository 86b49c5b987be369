using System;

namespace IxroTia.Utilites
{
    /// <summary>
    /// A simple class to hold constant null values.
    /// </summary>
    public static class NullValue
    {
        // constants
        public static readonly int Integer = Int32.MinValue;
        /// <summary>
        /// Double.MinValue marks a missing double. IsNull(double) also treats NaN as missing.
        /// </summary>
        public static readonly double Double = Double.MinValue;
        public static readonly DateTime DateTime = DateTime.MinValue;

        /// <summary>
        /// Determines if the double value is null.
        /// </summary>
        /// <param name="d">The value to check.</param>
        /// <returns>True is the value is null.</returns>
        public static bool IsNull(double? d)
        {
            // a null double specified? return true
            // else return pass it on to the next overloaded version of the IsNull method
            return d == null || IsNull((double)d);
        }

        /// <summary>
        /// Determines if the double value is null.
        /// </summary>
        /// <param name="d">The value to check.</param>
        /// <returns>True is the value is null.</returns>
        public static bool IsNull(double d)
        {
            // if the value is beyond the minimum neg value OR is NaN
            // then it's null
            return double.IsNaN(d) || d < -1.79769313e+308;
        }
        /// <summary>
        /// Determines if the integer value is null.
        /// </summary>
        /// <param name="i">The value to check.</param>
        /// <returns>True is the value is null.</returns>
        public static bool IsNull(int i)
        {
            return i == Integer;
        }

        /// <summary>
        /// Turns a date into a nullable object.
        /// </summary>
        /// <param name="d">The value to check.</param>
        /// <returns>
        /// If the value is null (e.g., if it is DateTime.MinValue), returns a DBNull,
        /// otherwise the original date.
        /// </returns>
        public static object Nullable(System.DateTime d)
        {
            // if the value is Null return a SQL Null type
            // else return the date being checked
            return d == DateTime ? System.DBNull.Value : (object)d;
        }

        /// <summary>
        /// Turns a double into a nullable object.
        /// </summary>
        /// <param name="d">The value to check.</param>
        /// <returns>
        /// If the value is null (NaN or the minimum double value), returns a DBNull,
        /// otherwise the original value.
        /// </returns>
        public static object Nullable(double d)
        {
            // if the value is Null return a SQL Null type
            // else return the double being checked
            return IsNull(d) ? System.DBNull.Value : (object)d;
        }

        /// <summary>
        /// Turns a integer into a nullable object.
        /// </summary>
        /// <param name="i">The value to check.</param>
        /// <returns>
        /// If the value is null (e.g., if it is NullValue.Integer), returns a DBNull,
        /// otherwise the original value.
        /// </returns>
        public static object Nullable(int i)
        {
            // if the value is Null return a SQL Null type
            // else return the integer being checked
            return IsNull(i) ? System.DBNull.Value : (object)i;
        }

        /// <summary>
        /// Turns a string into a nullable object.
        /// </summary>
        /// <param name="s">The value to check.</param>
        /// <returns>
        /// If the value is null (e.g., if it is empty), returns a DBNull,
        /// otherwise the original value.
        /// </returns>
        public static object Nullable(string s)
        {
            // if the value is Null return a SQL Null type
            // else return the string being checked
            return string.IsNullOrEmpty(s) ? System.DBNull.Value : (object)s;
        }

        /// <summary>
        /// Takes the first value in the sequence that is not a Null.
        /// </summary>
        /// <param name="values">The series of values to iterate over.</param>
        /// <returns>The first value in the sequence that is not a Null.</returns>
        public static System.DateTime Coalesce(params System.DateTime[] values)
        {
            // Returns the first value that is not the DateTime.MinValue sentinel. An empty list,
            // or one holding only sentinels, returns the sentinel.
            foreach (System.DateTime d in values) {
                if (d != DateTime)
                    return d;
            }
            return DateTime;
        }

        /// <summary>
        /// Takes the first value in the sequence that is not a Null.
        /// </summary>
        /// <param name="values">The series of values to iterate over.</param>
        /// <returns>The first value in the sequence that is not a Null.</returns>
        public static int Coalesce(params int[] values)
        {
            foreach (int i in values) {
                if (i != Integer)
                    return i;
            }
            return Integer;
        }

        /// <summary>
        /// Takes the first value in the sequence that is not a Null.
        /// </summary>
        /// <param name="values">The series of values to iterate over.</param>
        /// <returns>The first value in the sequence that is not a Null.</returns>
        public static double Coalesce(params double[] values)
        {
            // Skips NaN as well as the Double sentinel. If every value is null, Double.MinValue is
            // returned rather than NaN.
            foreach (double d in values) {
                if (!IsNull(d))
                    return d;
            }
            return Double;
        }

        /// <summary>
        /// Takes the first value in the sequence that is not a Null.
        /// </summary>
        /// <param name="values">The series of values to iterate over.</param>
        /// <returns>The first value in the sequence that is not a Null.</returns>
        public static object Coalesce(params object[] values)
        {
            // Uses the object form of IsNull, so DBNull and boxed sentinel values are skipped too.
            // When nothing qualifies, it returns a CLR null, not DBNull.
            foreach (object o in values) {
                if (!IsNull(o))
                    return o;
            }
            return null;
        }

        /// <summary>
        /// Turns an object into a nullable object.
        /// </summary>
        /// <param name="o">The value to check for null.</param>
        /// <returns>
        /// If the value is null (e.g., if it is empty), returns a DBNull,
        /// otherwise the original value.
        /// </returns>
        public static object Nullable(object o)
        {
            // if the value is Null return a SQL Null type
            // else return the object being checked
            return IsNull(o) ? DBNull.Value : o;
        }

        /// <summary>
        /// Determins if an object is NULL.
        /// </summary>
        /// <param name="o">the object to check.</param>
        /// <returns>True if the object is null.</returns>
        public static bool IsNull(object o)
        {
            // DBNull counts as null, as do the int, double and DateTime sentinels when they are
            // boxed. A string is never null here, even if it is empty, unlike Nullable(string).
            if (o == null || o == DBNull.Value)
                return true;
            // The type tests run on the boxed runtime type, so a boxed long or float is never
            // checked against a sentinel.
            if (o is int i && IsNull(i))
                return true;
            if (o is double d && IsNull(d))
                return true;
            if (o is DateTime date && date == DateTime)
                return true;
            return false;
        }

        /// <summary>
        /// Returns a null value for the specified type.
        /// </summary>
        /// <typeparam name="T">The type.</typeparam>
        /// <returns>Null, if the type is int, double, or datetime.  Otherwise default(T).</returns>
        public static T ForType<T>()
        {
            Type targetType = typeof(T);

            // The boxing through object is needed to convert a concrete sentinel to the generic T.
            // Types other than these three get default(T), for example null for reference types.
            if (targetType == typeof(int))
                return (T)(object)Integer;

            if (targetType == typeof(DateTime))
                return (T)(object)DateTime;

            if (targetType == typeof(double))
                return (T)(object)Double;

            return default(T);
        }

        /// <summary>
        /// select(source), or the default when source is null.
        /// </summary>
        public static TResult SafeSelect<T, TResult>(this T source, Func<T, TResult> select) where T : class
        {
            return source == null ? default(TResult) : select(source);
        }
    }
}
