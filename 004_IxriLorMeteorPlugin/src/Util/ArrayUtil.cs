/*
 * Forwards Shrink to the aliased Utilites library's ArrayUtil, passing both arguments unchanged.
 */
using Utilites = IxroTia.Utilites;

namespace IxriLor.MeteorPlugin.Util
{
    public static class ArrayUtil
    {
        public static T[] Shrink<T>(T[] array, int length)
        {
            return Utilites.ArrayUtil.Shrink(array, length);
        }
    }
}
