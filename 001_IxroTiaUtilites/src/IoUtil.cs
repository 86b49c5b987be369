using System;
using System.IO;
using System.Runtime.InteropServices;

namespace IxroTia.Utilites
{
    public static class IoUtil
    {
        /// <summary>
        /// The folder of the running .NET Framework, where csc.exe lives.
        /// </summary>
        public static string DotNetFrameworkDirectory
        {
            get { return RuntimeEnvironment.GetRuntimeDirectory(); }
        }

        /// <summary>
        /// The temporary folder, ending with a directory separator.
        /// </summary>
        public static string GetTempDirectory()
        {
            return Path.GetTempPath();
        }

        /// <summary>
        /// The file's path in the program's base folder or the nearest folder above it; null, or
        /// FileNotFoundException with throwIfNotFound, when none has it.
        /// </summary>
        public static string FindFilePath(string fileName, bool throwIfNotFound)
        {
            for (var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); folder != null; folder = folder.Parent)
            {
                var path = Path.Combine(folder.FullName, fileName);
                if (File.Exists(path)) return path;
            }
            if (throwIfNotFound) throw new FileNotFoundException("Not found in the base folder or above it.", fileName);
            return null;
        }

        /// <summary>
        /// A name for the stream in messages: the file of a FileStream, else its type.
        /// </summary>
        public static string SafeFileName(this Stream stream)
        {
            if (stream == null) return "null";
            var file = stream as FileStream;
            return file != null ? file.Name : stream.GetType().Name;
        }

        /// <summary>
        /// The stream's length, or -1 when it cannot tell.
        /// </summary>
        public static long SafeGetLength(this Stream stream)
        {
            try { return stream.Length; }
            catch (NotSupportedException) { return -1; }
            catch (ObjectDisposedException) { return -1; }
        }
    }
}
