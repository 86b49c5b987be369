/*
 * Compiles one C# source file into the named output with csc.exe from the .NET Framework
 * directory, embedding any listed resources, and reports success as a bool instead of throwing.
 */
using System.Collections.Generic;

namespace IxroTia.Utilites
{
    public class CompilerUtil
    {
        public static bool Compile(CompilerOptions options)
        {
            var csc = System.IO.Path.Combine(IoUtil.DotNetFrameworkDirectory, "csc.exe");

            if (!System.IO.File.Exists(csc))
            {
                // A missing compiler is reported as a plain failure, with nothing logged.
                return false;
            }

            // A null or empty list is replaced with an empty one so the fold below always has a
            // list to work on. This also writes that list back into the caller's options object.
            if (options.Resources.IsNullOrEmpty())
            {
                options.Resources = new List<string>();
            }

            // Each resource becomes its own switch, e.g. [a.txt, b.png] gives "/resource:"a.txt"
            // /resource:"b.png"". Paths are quoted, so one with spaces stays one argument.
            var args = $"/platform:anycpu /out:\"{options.OutputName}\" \"{options.CodeFilePath}\" "
                                       + $"{options.Resources.FoldToDelimitedList(f=> $"/resource:\"{f}\"", ' ')} ";

            var output = ProcessUtil.ExecuteProcessAndGetResults(csc, args);

            // First is treated as the process exit code, and only zero counts as success. Any
            // other value logs the compiler path, the full argument string and Second as the
            // results.
            if (output.First==0)
            {

                return true;
            }

            Log.Error(typeof(CompilerUtil), "Error compiling: path: {0}\r\n     arguments:{1}\r\n     results: {2}", csc, args, output.Second);
            return false;
        }
    }
}
