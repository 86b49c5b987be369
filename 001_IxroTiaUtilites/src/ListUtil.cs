/*
 * Turns collections, arrays, DataTable columns and list-control items into separator-joined
 * strings, parses comma-separated text into int and date arrays, and runs list work in batches.
 * Most ToList overloads default the separator to a comma and forward to a separator-taking
 * overload. That overload maps each item to text through a ToStringArray overload and joins the
 * results with string.Join. Null inputs to ToList yield an empty string. The ToStringArray
 * overloads differ: those over IEnumerable return null, while the IList one returns an empty
 * array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Data;
using System.Linq;


namespace IxroTia.Utilites {
    public class ListUtil {

        #region public: static string FindANotInB(string a, string b)
        /// <summary>
        /// Both inputs are split on bare commas with no trimming, so "a, b" yields the item " b"; a
        /// null argument throws NullReferenceException from Split. The CollectionUtil result is
        /// joined back with commas.
        /// </summary>
        public static string FindANotInB(string a, string b) {
            return ListUtil.ToList(CollectionUtil.FindANotInB(a.Split(','), b.Split(',')));
        }
        #endregion

        #region public static List<TResult> BuildAndAppend<T, TResult>(List<T> source, Func<List<T>, List<TResult>> builder, int batchCount = 900)
        /// <summary>
        /// Calls builder once per chunk yielded by the source.Split(batchCount) extension and
        /// concatenates the returned lists in chunk order, into a result pre-sized to the source
        /// count; a null source throws ArgumentNullException.
        /// </summary>
        public static List<TResult> BuildAndAppend<T, TResult>(List<T> source, Func<List<T>, List<TResult>> builder, int batchCount = 900) {
            if (source == null) throw new ArgumentNullException("source");

            List<TResult> result = new List<TResult>(source.Count());
            foreach (var list in source.Split(batchCount)) {
                result.AddRange(builder(list));
            }
            return result;
        }
        #endregion

        #region public static void ProcessInBatch<Y>(List<Y> source, Action<List<Y>> builder, int batchCount = 900)
        public static void ProcessInBatch<Y>(List<Y> source, Action<List<Y>> builder, int batchCount = 900) {
            // The action is wrapped as a builder that returns an empty list, so batching reuses
            // BuildAndAppend and the accumulated result is discarded.
            BuildAndAppend(source, (List<Y> list) => {
                builder(list);
                return new List<object>();
            }, batchCount);
        }
        #endregion

        #region public static int[] ToIntArray(string[] from)
        public static int[] ToIntArray(string[] from) {
            int[] result = new int[from.Length];
            int i = 0;
            foreach(string str in from) {
                // Each entry is trimmed before parsing, so " 7" is accepted. Text that is not an
                // integer, or that is out of int range, throws from int.Parse and aborts the whole
                // conversion.
                result[i++] = int.Parse(str.Trim());
            }
            return result;
        }
        #endregion

        #region public static DateTime[] ToDateTimeArray(string dates)
        public static DateTime[] ToDateTimeArray(string dates) {
            // Splits on commas without trimming; a null string throws NullReferenceException here
            // rather than returning null as the array overload does.
            return ToDateTimeArray(dates.Split(','));
        }
        #endregion

        #region public static DateTime[] ToDateTimeArray(string[] dates)
        public static DateTime[] ToDateTimeArray(string[] dates) {
            if (dates == null) {
                return null;
            }

            var result = new DateTime[dates.Length];
            for(int i = 0; i < dates.Length; i ++) {
                try {
                    // The exact yyyy-MM-dd pattern is tried first with the current culture, and
                    // only if that fails does culture-dependent DateTime.Parse get a chance. A
                    // null element throws ArgumentNullException, which neither catch handles.
                    result[i] = DateTime.ParseExact(dates[i], "yyyy-MM-dd", null);
                }
                catch (FormatException fex) {
                    try {
                        result[i] = DateTime.Parse(dates[i]);
                    }
                    catch (FormatException) {
                        // When both parses fail, the ArgumentException names the bad entry and the
                        // full list, and carries the FormatException from ParseExact as its inner
                        // exception.
                        throw new ArgumentException(  
                            string.Format(
                                "One of the dates specified ({0}) is not valid.  The complete list is {1}.", 
                                dates[i], string.Join(", ", dates)
                            ),
                            fex
                        );
                    }

                }
            }
            return result;
        }
        #endregion

        #region public static string[] ToStringArray(IEnumerable enumerable)
        public static string[] ToStringArray(IEnumerable enumerable) {
            if (enumerable == null) {
                return null;
            }
            var list = new List<string>(64);
            foreach(object o in enumerable) {
                // Null elements become empty strings so the output keeps one entry per element and
                // positions line up with the input; 64 is only a starting capacity.
                list.Add(o == null ? string.Empty : o.ToString());
            }

            return list.ToArray();
        }
        #endregion

        #region public static string[] ToStringArray<T>(IEnumerable enumerable, Converter<object, T> converter)
        public static string[] ToStringArray<T>(IEnumerable enumerable, Converter<object, T> converter) {
            // The converter is checked before the enumerable, so a null converter throws even when
            // the enumerable is null.
            if (converter == null) {
                throw new ArgumentNullException("converter");
            }

            if (enumerable == null) {
                return null;
            }
            var list = new List<string>(64);
            foreach(var o in enumerable) {
                T convert = converter(o);
                // Convert.ToString gives an empty string for a null converted value, so null
                // results keep their place as in the untyped overload.
                list.Add(Convert.ToString(convert));
            }

            return list.ToArray();
        }
        #endregion

        #region public static string[] ToStringArray<T, TConverted>(IEnumerable<T> enumerable, Converter<T, TConverted> converter)
        public static string[] ToStringArray<T, TConverted>(IEnumerable<T> enumerable, Converter<T, TConverted> converter) {
            if (converter == null) {
                throw new ArgumentNullException("converter");
            }

            if (enumerable == null) {
                return null;
            }
            var list = new List<string>(64);
            foreach(T o in enumerable) {
                TConverted convert = converter(o);
                list.Add(Convert.ToString(convert));
            }

            return list.ToArray();
        }
        #endregion
        
        #region public static string[] ToStringArray<T, TConverted>(IList<T> collection, Converter<T, TConverted> converter)
        /// <summary>
        /// For a List or array argument, C# prefers this IList overload over the IEnumerable one.
        /// Unlike the others, it returns an empty array, not null, whenever
        /// CollectionUtil.IsNullOrEmpty reports true.
        /// </summary>
        public static string[] ToStringArray<T, TConverted>(IList<T> collection, Converter<T, TConverted> converter) {
            if (converter == null) {
                throw new ArgumentNullException("converter");
            }

            if (CollectionUtil.IsNullOrEmpty(collection)) {
                return new string[] {};
            }

            var array = new string[collection.Count];
            for(int i = 0; i < array.Length; i ++) {
                TConverted converted = converter(collection[i]);
                array[i] = Convert.ToString(converted);
            }

            return array;
        }
        #endregion

        #region public static string ToList(Array array)
        public static string ToList(Array array) {
            return ToList(array, ",");
        }
        #endregion
        
        #region public static string ToList(List<string> collection)
        public static string ToList(List<string> collection) {
            return ToList(collection, ",");
        }
        #endregion

        #region public static string ToList<T, TConverted>(IList<T> collection, Converter<T, TConverted> converter)
        public static string ToList<T, TConverted>(IList<T> collection, Converter<T, TConverted> converter) {
            return ToList(collection, converter, ",");
        }
        #endregion

        #region public static string ToList(IEnumerable enumerable)
        public static string ToList(IEnumerable enumerable) {
            return ToList(enumerable, ",");
        }
        #endregion
        
        #region public static string ToList(DataTable table, string fieldName)
        public static string ToList(DataTable table, string fieldName) {
            return ToList(table, fieldName, ",");
        }
        #endregion
      
        #region public static string ToList(Array array, string separator)
        public static string ToList(Array array, string separator) {
            if (array == null) {
                return string.Empty;
            }

            // The array binds to ToStringArray(IEnumerable), which maps null elements to empty
            // strings, so { 1, null, 3 } becomes "1,,3" with the default comma.
            return string.Join(separator, ToStringArray(array));
        }
        #endregion

        #region public static string ToList(List<string> collection, string separator)
        public static string ToList(List<string> collection, string separator) {
            if (collection == null) {
                return string.Empty;
            }

            return string.Join(separator, collection.ToArray());
        }
        #endregion
        
        #region public static string ToList<T, TConverted>(IEnumerable<T> collection, Converter<T, TConverted> converter)
        public static string ToList<T, TConverted>(IEnumerable<T> collection, Converter<T, TConverted> converter) {
            return ToList(collection, converter, ",");
        }
        #endregion

        #region public static string ToList<T, TConverted>(IList<T> collection, Converter<T, TConverted> converter, string separator)
        /// <summary>
        /// The converter is checked before the collection, so a null converter throws even for a
        /// null collection. The IEnumerable&lt;T&gt; overload below returns an empty string for a
        /// null input before any converter check.
        /// </summary>
        public static string ToList<T, TConverted>(IList<T> collection, Converter<T, TConverted> converter, string separator) {
            if (converter == null) {
                throw new ArgumentNullException("converter");
            }

            if (collection == null) {
                return string.Empty;
            }

            return string.Join(separator, ToStringArray(collection, converter));
        }
        #endregion

        #region public static string ToList(IEnumerable enuerable, string separator)
        public static string ToList(IEnumerable enuerable, string separator) {
            if (enuerable == null) {
                return string.Empty;
            }

            return string.Join(separator, ToStringArray(enuerable));
        }
        #endregion
        
        #region public static string ToList<T>(IEnumerable enuerable, Converter<object, T> converter, string separator)
        public static string ToList<T>(IEnumerable enuerable, Converter<object, T> converter, string separator) {
            if (enuerable == null) {
                return string.Empty;
            }

            return string.Join(separator, ToStringArray(enuerable, converter));
        }
        #endregion
        
        #region public static string ToList<T, TConverted>(IEnumerable<T> enuerable, Converter<T, TConverted> converter, string separator)
        public static string ToList<T, TConverted>(IEnumerable<T> enuerable, Converter<T, TConverted> converter, string separator) {
            if (enuerable == null) {
                return string.Empty;
            }

            return string.Join(separator, ToStringArray(enuerable, converter));
        }
        #endregion

        #region public: static string ToList(ListItemCollection items)
        public static string ToList(ListItemCollection items) {
            // Null items and items with an empty Value are left out, so the output can have fewer
            // entries than the control; the joined text comes from Value, not Text.
            if (items == null || items.Count == 0) {
                return string.Empty;
            }
            var values = new List<string>(items.Count);
            foreach (ListItem item in items) {
                if (item != null && !string.IsNullOrEmpty(item.Value)) {
                    values.Add(item.Value);
                }
            }
            return ListUtil.ToList(values.ToArray());
        }
        #endregion

        #region public static string ToList(DataTable table, string fieldName, string separator)
        public static string ToList(DataTable table, string fieldName, string separator) {
            // This empty check runs before the column lookup, so a table with no rows returns an
            // empty string even when fieldName does not exist.
            if (table == null || table.Rows.Count == 0) {
                return string.Empty;
            }

            var array = new ArrayList(table.Rows.Count);

            DataColumn column = table.Columns[fieldName];
            if (column == null) {
                throw new ArgumentException(string.Format("Field {0} does not exist in provided data table.", fieldName));
            }
            foreach (DataRow row in table.Rows) {
                object value = row[column];

                // Null and DBNull cells are skipped rather than written as empty entries, unlike
                // the ToStringArray overloads.
                if (value != null && value != DBNull.Value) {
                    array.Add(value.ToString());
                }
            }

            // An ArrayList is not an Array, so this binds to the IEnumerable overload with the
            // caller's separator.
            return ToList(array, separator);
        }
        #endregion
        
        #region public static string ToRangeList(IEnumerable<int> numbers)
        /// <summary>
        /// Sorts the numbers and merges runs of consecutive values into ranges. For { 8, 1, 3, 2,
        /// 5, 7 } the ranges become (1,3), (5,5) and (7,8), written "1-3,5,7,8": single values
        /// stand alone, two-value runs use a comma and longer runs a dash.
        /// </summary>
        public static string ToRangeList(IEnumerable<int> numbers) {
            List<Pair<int, int>> ranges = new List<Pair<int, int>>();
            foreach(int number in numbers.OrderBy(j => j)) {

                if (ranges.Count != 0) {
                    var last = ranges[ranges.Count - 1];
                    // A repeated number is not Second + 1, so it starts a new single range: { 3, 3
                    // } gives "3,3".
                    if (number == last.Second + 1) {
                        ranges[ranges.Count - 1] = new Pair<int, int>(last.First, number);
                        continue;
                    }
                }

                ranges.Add(new Pair<int, int>(number, number));
            }

            if (ranges.Count == 0) {
                return "";
            }

            string[] pairs = new string[ranges.Count];
            {
                int i = 0;
                foreach(var range in ranges) {
                    pairs[i++] = (range.First == range.Second) ? 
                        range.First.ToString() : 
                        range.First.ToString() + ((range.First == range.Second - 1) ? "," : "-") + range.Second.ToString();
                }

                return string.Join(",", pairs);
            }
        }
        #endregion

        #region public static string ToQuotedList<T, TConverted>(IList<T> collection, Converter<T, TConverted> converter)
        /// <summary>
        /// Each converted value is turned into a string, with null becoming empty and embedded
        /// single quotes doubled as in SQL literals. The items are joined with ', ' and wrapped in
        /// quotes, so { "a", "O'k" } gives 'a', 'O''k', and a null or empty list gives ''.
        /// </summary>
        public static string ToQuotedList<T, TConverted>(IList<T> collection, Converter<T, TConverted> converter) {
            return "'" + ToList(collection, t => {
                return (Convert.ToString(converter(t)) ?? "").Replace("'", "''"); 
            }, "', '") + "'";
        }
        #endregion

        #region public static String ToQuotedList(IEnumerable collection)
        public static string ToQuotedList(IEnumerable collection) {
            // Applies the same quoting to an untyped sequence by binding to ToList<string> with a
            // Converter<object, string>; a null collection also gives ''.
            return "'" + ToList<string>(collection, s => {
                return (Convert.ToString(s) ?? "").Replace("'", "''");
            }, "', '") + "'";
        }
        #endregion
    }
}
