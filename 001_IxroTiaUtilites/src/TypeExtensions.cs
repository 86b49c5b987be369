using System;
using System.Linq;

namespace IxroTia.Utilites
{
    public static class TypeExtensions
    {
        #region Methods

        public static bool Implements(this Type type, Type interfaceType)
        {
            // Compared as types, so a closed generic interface matches itself, and an open one
            // any of its closed forms.
            return type.GetInterfaces().Any(i => i == interfaceType || i.IsGenericType && i.GetGenericTypeDefinition() == interfaceType);
        }

        #endregion
    }
}
