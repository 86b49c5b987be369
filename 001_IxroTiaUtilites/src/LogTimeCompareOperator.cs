using System;
using System.IO;

namespace IxroTia.Utilites
{
    public static class LogTimeCompareOperator
    {
        /// <summary>
        /// Parses the ten characters ending four before the name's end, so "x.yyyy-MM-dd.log" reads
        /// its date part. Shorter names throw. Unlike the others, this field is not readonly and
        /// can be replaced.
        /// </summary>
        public static Func<string, DateTime> FilenameComparison = fileName => DateTime.Parse(fileName.Substring(fileName.Length - 14, 10));
        public static readonly Func<string, DateTime> LastWriteTimeComparison = fileName => new FileInfo(fileName).LastWriteTime;
        public static readonly Func<string, DateTime> CreationTimeComparison = fileName => new FileInfo(fileName).CreationTime;
        public static readonly Func<string, DateTime> NowComparison = _ => DateTime.Now;
    }
}
