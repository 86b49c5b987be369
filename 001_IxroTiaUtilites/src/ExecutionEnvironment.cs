using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace IxroTia.Utilites
{
    public static class ExecutionEnvironment
    {
        private static readonly Lazy<bool> _unitTestsRunning = new Lazy<bool>(() =>
            AppDomain.CurrentDomain.GetAssemblies().Any(a =>
            {
                var name = a.GetName().Name;
                return name.StartsWith("xunit", StringComparison.OrdinalIgnoreCase)
                    || name.StartsWith("nunit", StringComparison.OrdinalIgnoreCase)
                    || name.StartsWith("Microsoft.VisualStudio.TestPlatform", StringComparison.OrdinalIgnoreCase);
            }));

        /// <summary>
        /// True when a unit-test framework is loaded in this process.
        /// </summary>
        public static bool UnitTestsRunning => _unitTestsRunning.Value;

        /// <summary>
        /// True when a debugger is attached, as on a developer's machine.
        /// </summary>
        public static bool Development => Debugger.IsAttached;

        /// <summary>
        /// The full path of the program's exe, or null where there is none (as in a web host).
        /// </summary>
        public static string ExeFullPath => Assembly.GetEntryAssembly()?.Location;
    }
}
