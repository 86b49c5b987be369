using System;

namespace IxroTia.Utilites
{
    /// <summary>
    /// When placed on a property, causes a ThrowIfNoDefault to throw
    /// if an instance is equal to a created instance
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NoDefault : Attribute
    {
    }
}
