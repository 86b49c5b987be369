/*
 * Converts between enum values, their names and bit masks. Parse wraps Enum.Parse and replaces its
 * argument errors with a message listing the valid names from GetEnumValues. The bitwise parsers
 * test each candidate's bits against an int mask: one overload uses every member of a Flags enum,
 * and the other uses a list given by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace IxroTia.Utilites
{
    public static class EnumUtil
    {
        public static string EnumToSentence<E>(E words)
        {
            return words.ToString().ConvertFromCaps(' ');
        }
        public static string EnumToDbFieldName<E>(E words)
        {
            return words.ToString().ConvertFromCaps('_').ToLower();
        }
        public static TEnum Parse<TEnum>(string s, bool ignoreCase = false)
        {
            // Only enum types are accepted; any other type argument throws before parsing.
            if (!typeof(TEnum).IsEnum)
            {
                throw new ArgumentException(string.Format("Type {0} must be marked with 'Flag' attribute to be used by this method; that means it must be bitwise", typeof(TEnum).Name));
            }

            try
            {
                return (TEnum)Enum.Parse(typeof(TEnum), s, ignoreCase);
            }
            catch (ArgumentException)
            {
                // ArgumentNullException derives from ArgumentException, so a null s also gets this
                // message listing the names, such as "(A, B, C)".
                throw new ArgumentException(string.Format("Cannot parse string '{0}' to instance of enum type {1}, must be one of {2}",
                                               s,typeof(TEnum).Name, GetEnumValues<TEnum>()));
            }
        }

        public static TEnum[] ParseBitwiseEnumToArray<TEnum>(int value)
        {
            if (!typeof(TEnum).IsEnum)
            {
                throw new ArgumentException(string.Format("Type {0} must be marked with 'Flag' attribute to be used by this method; that means it must be bitwise", typeof(TEnum).Name));
            }
            if (typeof(TEnum).GetCustomAttributes(typeof(FlagsAttribute), false).Length == 0)
            {
                throw new ArgumentException(string.Format("Enumeration type {0} must be marked with 'Flag' attribute to be used by this method; that means it must be bitwise", typeof(TEnum).Name));
            }
            // The cast to int[] requires an int underlying type. Enum.GetValues and Enum.GetNames
            // return the same order, so zipping them pairs each value with its own name.
            int[] values = ((int[])Enum.GetValues(typeof(TEnum))).ToArray();
            var names = Enum.GetNames(typeof(TEnum));
            var pairs = values.Zip(names).Fold(new List<string>(), (a, pair) =>
                                                {
                                                    // For a Flags enum with None=0, A=1, B=2, C=4 and
                                                    // value 5, None passes because 5 & 0 is 0, A passes,
                                                    // B fails because 5 & 2 is 0, and C passes, giving
                                                    // None, A and C. A combined member such as 3 passes
                                                    // only if both of its bits are set.
                                                    if ((value & pair.First) == pair.First)
                                                    {
                                                        a.Add(pair.Second);
                                                    }
                                                    return a;
                                                });

            // Each kept name is parsed back into its value through Parse.
            return pairs.Select(name => Parse<TEnum>(name)).ToArray();
        }

        public static TEnum[] ParseBitwiseEnumToArray<TEnum>(TEnum[] allowedValues,int value)
        {
            if (!typeof(TEnum).IsEnum)
            {
                throw new ArgumentException(string.Format("Type {0} must be marked with 'Flag' attribute to be used by this method; that means it must be bitwise", typeof(TEnum).Name));
            }
            if (typeof(TEnum).GetCustomAttributes(typeof(FlagsAttribute), false).Length == 0)
            {
                throw new ArgumentException(string.Format("Enumeration type {0} must be marked with 'Flag' attribute to be used by this method; that means it must be bitwise", typeof(TEnum).Name));
            }
            // Only allowedValues are tested, and the result keeps their order; unboxing to int
            // requires an int underlying type.
            return allowedValues.Select(e => (int)(object)e).ToArray().Zip(allowedValues).Fold(new List<TEnum>(), (a, pair) =>
            {
                if ((value & pair.First) == pair.First)
                {
                    a.Add(pair.Second);
                }
                return a;
            }).ToArray();
        }

        public static string GetEnumValues<TEnum>()
        {
            var sb = new StringBuilder("(");
            string[] names = Enum.GetNames(typeof(TEnum));
            foreach (var name in names)
            {
                sb.AppendFormat("{0}, ",  name);
            }
            // Trimming the trailing ", " turns "(A, B, " into "(A, B)"; an enum without members
            // gives "()".
            return sb.ToString().TrimEnd(' ').TrimEnd(',') + ")";
        }

        public static IEnumerable<TEnum> GetEnums<TEnum>()
        {
            // Lazily yields every value in the order of Enum.GetValues.
            return Enum.GetValues(typeof(TEnum)).Cast<object>().Select(val => (TEnum)val);
        }
    }
}
