using System;

namespace IxroTia.Utilites
{
    public static class TypeExtensions
    {
        #region Methods

        public static bool Implements(this Type type, Type interfaceType)
        {
            // Looks the interface up by its full name, so generic or nested names must match
            // exactly as reflection reports them.
            return type.GetInterface(interfaceType.FullName) != null;
        }

        #endregion
    }
}
