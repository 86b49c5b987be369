using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace IxroTia.Utilites
{
    public static class FileUtil
    {
        /// <summary>
        /// Deletes the file if it can; a failure is logged, not thrown. Returns whether it is gone.
        /// </summary>
        public static bool SafeDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Warn(typeof(FileUtil), ex, "Cannot delete '{0}'", path);
                return false;
            }
        }

        /// <summary>
        /// The file system rights the user's access rules on the file allow or deny, as text;
        /// where the rules cannot be read, the reason.
        /// </summary>
        public static string GetAccessRights(string path, string userName)
        {
            try
            {
                var rules = File.GetAccessControl(path).GetAccessRules(true, true, typeof(NTAccount)).Cast<FileSystemAccessRule>()
                    .Where(r => string.Equals(r.IdentityReference.Value, userName, StringComparison.OrdinalIgnoreCase));
                return rules.FoldToDelimitedList(r => r.AccessControlType + " " + r.FileSystemRights, "; ");
            }
            catch (Exception ex)
            {
                return "access rights unavailable: " + ex.Message;
            }
        }

        /// <summary>
        /// Copies the file, creating the target's folder and replacing an existing target.
        /// </summary>
        public static void CopyFile(string path, string newPath)
        {
            var folder = Path.GetDirectoryName(newPath);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            File.Copy(path, newPath, true);
        }
    }
}
