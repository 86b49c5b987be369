/*
 * Holds the output name, source path and resource list that CompilerUtil.Compile reads.
 */
using System.Collections.Generic;

namespace IxroTia.Utilites
{
    public class CompilerOptions
    {
        public string OutputName { get; set; }
        public string CodeFilePath { get; set; }
        public List<string> Resources { get; set; }
    }
}
