/*
 * Gathers the plug-in's text helpers in one namespace. Each method passes its arguments unchanged
 * to a static method of the aliased Utilites library, returns that result and does no work of its
 * own. All of them call the library's StringUtil except ToStringArray, which calls its ListUtil.
 * IsNullOrEmpty, ToList(items, separator) and ToCsv are extension methods, so callers can write
 * them on the value itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Utilites = IxroTia.Utilites;

namespace IxriLor.MeteorPlugin.Util
{
    /// <summary>
    /// The plug-in's text helpers; each forwards to the utility library's StringUtil.
    /// </summary>
    public static class StringUtil
    {
        /// <summary>
        /// As an extension method, text.IsNullOrEmpty() compiles to a static call, so writing it on
        /// a null reference does not throw at the call site.
        /// </summary>
        public static bool IsNullOrEmpty(this string text)
        {
            return Utilites.StringUtil.IsNullOrEmpty(text);
        }

        public static string SafeFormat(string pattern, params object[] args)
        {
            return Utilites.StringUtil.SafeFormat(pattern, args);
        }

        public static string FoldToDelimitedList(IEnumerable<string> items, string delimiter)
        {
            return Utilites.StringUtil.FoldToDelimitedList(items, delimiter);
        }

        public static string FoldToDelimitedList<T>(IEnumerable<T> items, Func<T, string> toText, string delimiter)
        {
            return Utilites.StringUtil.FoldToDelimitedList(items, toText, delimiter);
        }

        public static string FoldToCommaDelimitedList<T>(IEnumerable<T> items, Func<T, string> toText)
        {
            return Utilites.StringUtil.FoldToCommaDelimitedList(items, toText);
        }

        public static string FoldToLines<T>(IEnumerable<T> items, Func<T, string> toText)
        {
            return Utilites.StringUtil.FoldToLines(items, toText);
        }

        /// <summary>
        /// This overload takes a separator argument. LINQ's parameterless ToList therefore does not
        /// apply to items.ToList(","), and the two do not clash when both namespaces are imported.
        /// </summary>
        public static string ToList<T>(this IEnumerable<T> items, string separator)
        {
            return Utilites.StringUtil.ToList(items, separator);
        }

        /// <summary>
        /// This overload is not an extension method and takes no separator argument.
        /// </summary>
        public static string ToList(object[] items)
        {
            return Utilites.StringUtil.ToList(items);
        }

        public static string ToCsv(this IEnumerable<string> items)
        {
            return Utilites.StringUtil.ToCsv(items);
        }

        public static string[] ToStringArray(IEnumerable items)
        {
            return Utilites.ListUtil.ToStringArray(items);
        }

        public static string Left(string text, char delimiter)
        {
            return Utilites.StringUtil.Left(text, delimiter);
        }

        public static string Right(string text, char delimiter)
        {
            return Utilites.StringUtil.Right(text, delimiter);
        }

        public static string TitleCase(string text)
        {
            return Utilites.StringUtil.TitleCase(text);
        }

        public static string FirstUpper(string text)
        {
            return Utilites.StringUtil.FirstUpper(text);
        }

        public static bool Contains(string text, string value, StringComparison comparison)
        {
            return Utilites.StringUtil.Contains(text, value, comparison);
        }

        /// <summary>
        /// The texts are passed on as delegates, and this wrapper calls none of them, so the
        /// library decides when each one runs.
        /// </summary>
        public static string Coalesce(params Func<string>[] texts)
        {
            return Utilites.StringUtil.Coalesce(texts);
        }
    }
}
