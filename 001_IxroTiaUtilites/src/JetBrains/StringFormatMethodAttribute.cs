using System;

namespace IxroTia.Utilites.JetBrains
{
    /// <summary>
    /// Marks a method whose parameter named here is a composite format string, so code analysis
    /// checks its placeholders against the arguments that follow.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Delegate)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        public StringFormatMethodAttribute(string formatParameterName)
        {
        }
    }
}
