/*
 * Declares a parameterless marker attribute that can only be placed on fields.
 */
using System;
using System.Security.Cryptography;


namespace IxroTia.Utilites {
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class IgnoreContentsAttribute : Attribute {

        public IgnoreContentsAttribute() {}
    }
}
