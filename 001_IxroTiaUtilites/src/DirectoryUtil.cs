/*
 * Deletes, creates, empties and lists folders, and copies folder permissions on the file system.
 * Each delete first clears file attributes through SetFilesNotReadOnly and runs the
 * Directory.Delete call inside RetryUtil.Retry. If the delete still fails, GetExceptionWithDetails
 * builds a fuller exception from the output of a handle-listing tool, the exception's Data entries
 * and each remaining file's access rights for the current user. EmptyDirectory and
 * SafeDeleteAllItems build on those delete methods. GetFiles walks a folder tree by recursion and
 * swallows access errors, so one unreadable folder does not stop the listing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Text;

namespace IxroTia.Utilites
{
    public static class DirectoryUtil
    {
        /// <summary>
        /// A null path yields false before the file system is asked.
        /// </summary>
        public static bool Exists(string dir)
        {
            return dir != null && Directory.Exists(dir);
        }

        public static void DeleteFolderIfExists(string folder)
        {
            try
            {
                // The existence check sits inside the action passed to RetryUtil.Retry with 5 and
                // a one-second span, so a folder that is missing ends the call without error.
                RetryUtil.Retry(5, TimeSpan.FromSeconds(1), string.Format("Deleting folder '{0}' recursively", folder), () =>
                              {
                                  if (Directory.Exists(folder))
                                  {
                                      // Directory.Delete refuses read-only files, so their
                                      // attributes are reset before each delete.
                                      SetFilesNotReadOnly(folder);
                                      Directory.Delete(folder, true);
                                  }
                              });
            }
            catch (Exception ex)
            {
                Exception detailed;
                // Collecting details can fail itself; for example, Directory.GetFiles throws if
                // the folder has vanished. In that case the exception is built from the original
                // one with the collection error's message instead.
                try
                {
                    detailed = GetExceptionWithDetails(string.Format("Cannot delete folder '{0}' recursively.", folder), folder, ex);
                }
                catch (Exception errEx)
                {
                    throw ex.Rethrow("Cannot delete folder '{0}' recursively. Exception thrown when trying collecting info: {1}", folder, errEx.Message);
                }
                throw detailed;
            }
        }

        /// <summary>
        /// Joins the message, the tool output, the Data entries of ex and one line per file under
        /// folder with its access rights, and passes them to Rethrow on ex to get the exception to
        /// throw.
        /// </summary>
        private static Exception GetExceptionWithDetails(string message, string folder, Exception ex)
        {
            return ex.Rethrow("{0}\r\nProcesses holding folder:\r\n{1}.\r\nException data:{2}Files and permissions:\r\n{3} ",
                              message,
                              GetProcessesHoldingFileOrFolder(folder),
                              GetExceptionDataString(ex),
                              Directory.GetFiles(folder, "*", SearchOption.AllDirectories).FoldToLines(
                                  f => string.Format("'{0}'  -> {1}", f, FileUtil.GetAccessRights(f, UserUtil.CurrentUserName))));
        }

        private static string GetProcessesHoldingFileOrFolder(string fileOrFolder)
        {
            // A fixed tool path; when the file is absent, the result is a text saying so rather
            // than an error.
            var exePath = @"C:\SysinternalsSuite\tools\handle.exe";
            if (File.Exists(exePath))
            {
                // The /accepteula switch keeps the tool from stopping at its license prompt; the
                // Second part of the process result is returned.
                return ProcessUtil.ExecuteProcessAndGetResults(exePath, "/accepteula \"" + fileOrFolder + "\"").Second;
            }
            return string.Format("'{0}' not found. Cannot get processes holding '{1}'", exePath, fileOrFolder);
        }

        private static string GetExceptionDataString(Exception ex)
        {
            var sb = new StringBuilder();
            foreach (var key in ex.Data.Keys)
            {
                // Writes one key = 'value' line per entry; an exception with no Data entries
                // yields an empty string.
                sb.AppendFormat("{0} = '{1}'\r\n", key, ex.Data[key]);
            }
            return sb.ToString();
        }

        public static void DeleteFolderIfExistsAndEmpty(string folder)
        {
            try
            {
                RetryUtil.Retry(5, TimeSpan.FromSeconds(1), string.Format("Deleting folder '{0}' non-recursively", folder), () =>
                               {
                                   if (Directory.Exists(folder))
                                   {
                                       SetFilesNotReadOnly(folder);
                                       // A non-recursive delete fails on a folder that still holds
                                       // files or subfolders, so that case reaches the catch
                                       // below.
                                       Directory.Delete(folder, false);
                                   }
                               });
            }
            catch (Exception ex)
            {
                Exception detailed;
                try
                {
                    detailed = GetExceptionWithDetails(string.Format("Cannot delete folder '{0}' non-recursively.", folder), folder, ex);
                }
                catch (Exception errEx)
                {
                    throw ex.Rethrow("Cannot delete folder '{0}' non-recursively. Exception thrown when trying collecting info: {1}", folder, errEx.Message);
                }
                throw detailed;
            }
        }

        public static void DeleteFolderRecursive(string folder)
        {
            try
            {
                // Takes the same steps as DeleteFolderIfExists, including doing nothing when the
                // folder is missing.
                RetryUtil.Retry(5, TimeSpan.FromSeconds(1), string.Format("Deleting folder '{0}' recursively", folder), () =>
                               {
                                   if (Directory.Exists(folder))
                                   {
                                       SetFilesNotReadOnly(folder);
                                       Directory.Delete(folder, true);
                                   }
                               });
            }
            catch (Exception ex)
            {
                Exception detailed;
                try
                {
                    detailed = GetExceptionWithDetails(string.Format("Cannot delete folder '{0}' recursively.", folder), folder, ex);
                }
                catch (Exception errEx)
                {
                    throw ex.Rethrow("Cannot delete folder '{0}' recursively. Exception thrown when trying collecting info: {1}", folder, errEx.Message);
                }
                throw detailed;
            }
        }

        /// <summary>
        /// Sets every file to Normal attributes, walking subfolders depth first; the attributes of
        /// the subfolders themselves are left as they are.
        /// </summary>
        private static void SetFilesNotReadOnly(string folder)
        {
            foreach (string file in Directory.GetFiles(folder))
            {
                File.SetAttributes(file, FileAttributes.Normal);
            }
            foreach (var subDir in Directory.GetDirectories(folder))
            {
                SetFilesNotReadOnly(subDir);
            }
        }

        public static void CreateDirIfDoesNotExist(string folder)
        {
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
        }

        /// <param name="path">Example given would be "C:\folder\subfolder". Note starts with a volume then
        /// first folder.</param>
        public static string ConvertBackSlashesRemoveVolume(string path)
        {
            // For "C:\folder\subfolder" the split gives "C:", "folder" and "subfolder"; the loop
            // starts at index 1 to drop the volume and builds "folder/subfolder/".
            string[] split = path.Split(Path.DirectorySeparatorChar);
            var sb = new StringBuilder();
            for (int i = 1; i < split.Length; i++)
            {
                sb.AppendFormat("{0}/", split[i]);
            }
            // TrimEnd removes every trailing slash, so "C:\a\" gives "a", and a path made only of
            // a volume gives an empty string.
            return sb.ToString().TrimEnd('/');
        }

        public static string GetApplicationDataDirectory(string companyName, string productName)
        {
            var workingDir = (string.IsNullOrEmpty(companyName) ? "" : companyName + Path.DirectorySeparatorChar) +
                             (string.IsNullOrEmpty(productName) ? "" : productName + Path.DirectorySeparatorChar);
            // With company "A" and product "B" this gives the ApplicationData folder plus "\A\B".
            // With both empty, only the ApplicationData folder plus a trailing separator is
            // returned.
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + workingDir.TrimEnd(Path.DirectorySeparatorChar);
        }

        public static bool IsEmpty(string folder)
        {
            // Only files directly in folder count, so a folder holding only subfolders reports
            // empty.
            return Directory.GetFiles(folder).Length == 0;
        }

        public static void EmptyDirectory(string directoryToSaveTo)
        {
            // Deleting and then recreating leaves an existing, empty folder whether or not it
            // existed before.
            DeleteFolderRecursive(directoryToSaveTo);
            CreateDirIfDoesNotExist(directoryToSaveTo);
        }

        public static void SafeDeleteAllItems(string directory)
        {
            try
            {
                // Files are removed first. Each subfolder is then listed lazily and handed to
                // DeleteFolderIfExists, whose existence check makes a nested folder already
                // removed with its parent a no-op.
                Directory.EnumerateFiles(directory, "*", SearchOption.AllDirectories).ForEach(f => FileUtil.SafeDelete(f));
                Directory.EnumerateDirectories(directory, "*", SearchOption.AllDirectories).ForEach(DeleteFolderIfExists);
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, leaving whatever items remain; the
                // directory itself is never deleted.
                Log.Error(typeof(DirectoryUtil), "Error deleting directory items in safe delete, continuing", ex);
            }
        }

        /// <summary>
        /// Sometimes getting all the files recursively from a particular file won't work due to permissions.
        /// This one will ignore items where the user cannot access the folder or doesn't have sufficient permissions.
        /// </summary>
        public static IEnumerable<string> GetFiles(string root, string searchPattern = "*", SearchOption option = SearchOption.AllDirectories, List<string> directoryWhiteList = null, List<string> directoryBlackList = null)
        {
            List<string> files = new List<string>();

            try
            {
                foreach (string dir in Directory.GetDirectories(root))
                {
                    try
                    {
                        bool doFilter = false;
                        // When the white list has entries, only folders whose lowercased full path
                        // contains one of them add files. Entries are matched as given, so an
                        // entry with uppercase letters never matches. A null or empty list lets
                        // every folder add its files.
                        if (!directoryWhiteList.IsNullOrEmpty() && directoryWhiteList.Any(d => dir.ToLowerInvariant().Contains(d)))
                        {
                            doFilter = true;
                        }
                        else if (directoryWhiteList.IsNullOrEmpty())
                        {
                            doFilter = true;
                        }
                        if (doFilter)
                        {
                            // Only this folder's own files: the recursion below reads its
                            // subfolders when option is AllDirectories.
                            List<string> fs = Directory.GetFiles(dir, searchPattern, SearchOption.TopDirectoryOnly).ToList();
                            files.AddRange(fs);
                        }
                    }
                    catch { }
                    // An error reading one folder's files is swallowed above, yet the recursion
                    // below still runs for that folder. With TopDirectoryOnly, the walk stops at
                    // root's immediate subfolders.
                    if (option != SearchOption.AllDirectories)
                        continue;
                    // A black-listed folder still adds its own files when the white list allows
                    // it, but its subfolders are never visited.
                    if (!directoryBlackList.IsNullOrEmpty() && directoryBlackList.Any(d => dir.ToLowerInvariant().Contains(d)))
                        continue;
                    IEnumerable<string> fil = DirectoryUtil.GetFiles(dir, searchPattern, option, directoryWhiteList, directoryBlackList);
                    if (fil != null)
                        files = files.Concat(fil).ToList();
                }
            }
            catch { }

            // If root's subfolders cannot be listed, the files gathered so far, possibly none, are
            // returned without an error.
            return files;
        }

        public static void CopyPermissions(string source, string destination)
        {
            // Reads the audit, access and group sections of the source; the owner section is not
            // requested.
            DirectorySecurity security = Directory.GetAccessControl(source,
                AccessControlSections.Audit
                | AccessControlSections.Access
                | AccessControlSections.Group);

            var copy = new DirectorySecurity();
            // Copying the binary form builds a new DirectorySecurity that holds the same
            // descriptor, which is then applied to destination.
            copy.SetSecurityDescriptorBinaryForm(security.GetSecurityDescriptorBinaryForm());

            Directory.SetAccessControl(destination, copy);
        }
    }
}
