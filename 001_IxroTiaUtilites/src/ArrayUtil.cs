using System;

namespace IxroTia.Utilites
{
    public static class ArrayUtil
    {
        /// <summary>
        /// A new array of the first length items; the array itself when it has exactly that many.
        /// </summary>
        public static T[] Shrink<T>(T[] array, int length)
        {
            if (array.Length == length) return array;
            var result = new T[length];
            Array.Copy(array, result, length);
            return result;
        }

        /// <summary>
        /// A new array with the item added at the end.
        /// </summary>
        public static T[] Append<T>(this T[] array, T item)
        {
            var result = new T[array.Length + 1];
            array.CopyTo(result, 0);
            result[array.Length] = item;
            return result;
        }
    }
}
