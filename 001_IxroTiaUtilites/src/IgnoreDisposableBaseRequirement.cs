using System;

namespace IxroTia.Utilites {
    /// <summary>
    /// Used to report violations of this rule.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class IgnoreDisposableBaseRequirement : Attribute
    {
    }
}
