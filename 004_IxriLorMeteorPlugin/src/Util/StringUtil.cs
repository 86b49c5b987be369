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
        public static bool IsNullOrEmpty(this string text) => Utilites.StringUtil.IsNullOrEmpty(text);

        public static string SafeFormat(string pattern, params object[] args) => Utilites.StringUtil.SafeFormat(pattern, args);

        public static string FoldToDelimitedList(IEnumerable<string> items, string delimiter) => Utilites.StringUtil.FoldToDelimitedList(items, delimiter);

        public static string FoldToDelimitedList<T>(IEnumerable<T> items, Func<T, string> toText, string delimiter) => Utilites.StringUtil.FoldToDelimitedList(items, toText, delimiter);

        public static string FoldToCommaDelimitedList<T>(IEnumerable<T> items, Func<T, string> toText) => Utilites.StringUtil.FoldToCommaDelimitedList(items, toText);

        public static string FoldToLines<T>(IEnumerable<T> items, Func<T, string> toText) => Utilites.StringUtil.FoldToLines(items, toText);

        public static string ToList<T>(this IEnumerable<T> items, string separator) => Utilites.StringUtil.ToList(items, separator);

        public static string ToList(object[] items) => Utilites.StringUtil.ToList(items);

        public static string ToCsv(this IEnumerable<string> items) => Utilites.StringUtil.ToCsv(items);

        public static string[] ToStringArray(IEnumerable items) => Utilites.ListUtil.ToStringArray(items);

        public static string Left(string text, char delimiter) => Utilites.StringUtil.Left(text, delimiter);

        public static string Right(string text, char delimiter) => Utilites.StringUtil.Right(text, delimiter);

        public static string TitleCase(string text) => Utilites.StringUtil.TitleCase(text);

        public static string FirstUpper(string text) => Utilites.StringUtil.FirstUpper(text);

        public static bool Contains(string text, string value, StringComparison comparison) => Utilites.StringUtil.Contains(text, value, comparison);

        public static string Coalesce(params Func<string>[] texts) => Utilites.StringUtil.Coalesce(texts);
    }

    public static class ArrayUtil
    {
        public static T[] Shrink<T>(T[] array, int length) => Utilites.ArrayUtil.Shrink(array, length);
    }
}
