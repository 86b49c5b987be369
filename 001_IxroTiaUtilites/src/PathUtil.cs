using System.IO;
using System.Runtime.CompilerServices;

namespace IxroTia.Utilites
{
    public static class PathUtil
    {
        /// <summary>
        /// The folder the calling source file was compiled from.
        /// </summary>
        public static string GetCompiledFromDirectory([CallerFilePath] string callerFilePath = "") => Path.GetDirectoryName(callerFilePath);

        /// <summary>
        /// The program of a command line: the quoted part when it starts with a quote, else the
        /// text up to the end of the first ".exe", else the first word.
        /// </summary>
        public static string GetExecutablePathFromCommandLine(string commandLine)
        {
            commandLine = commandLine.Trim();
            if (commandLine.StartsWith("\""))
            {
                var end = commandLine.IndexOf('"', 1);
                return end < 0 ? commandLine.Substring(1) : commandLine.Substring(1, end - 1);
            }
            var exe = commandLine.IndexOf(".exe", System.StringComparison.OrdinalIgnoreCase);
            if (exe >= 0) return commandLine.Substring(0, exe + 4);
            var space = commandLine.IndexOf(' ');
            return space < 0 ? commandLine : commandLine.Substring(0, space);
        }
    }
}
