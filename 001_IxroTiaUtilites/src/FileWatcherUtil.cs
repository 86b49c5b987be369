/*
 * Runs an action each time a trigger file in a directory is deleted, then recreates the file so
 * the next deletion fires again. Start creates the directory and file first and only then begins
 * watching, so there is a file to delete. TriggerFileName serves as the watcher's filter, and
 * subdirectories are not watched.
 */
using System;
using System.IO;

namespace IxroTia.Utilites
{
    public class FileWatcherUtil
    {
        private FileSystemWatcher _watcher;

        public string TriggersDirectory { get; set; }
        public string TriggerFileName { get; set; }
        public NotifyFilters NotifyEventFilters { get; set; }
        public Action ActionToPerform { get; set; }

        /// <summary>
        /// Only stores the settings; nothing is created or watched until Start.
        /// </summary>
        public FileWatcherUtil(string directory, string fileName, Action actionToPerform, NotifyFilters notifyFilters = NotifyFilters.FileName)
        {
            try
            {
                TriggersDirectory = directory;
                TriggerFileName = fileName;
                ActionToPerform = actionToPerform;
                NotifyEventFilters = notifyFilters;
            }
            catch (Exception ex)
            {
                Log.Error(this,$"Could not create file watcher for path {TriggersDirectory} file {TriggerFileName}", ex);
            }
        }

        private void SetupFileWatcher()
        {
            _watcher =
                new FileSystemWatcher(TriggersDirectory)
                {
                    Filter = TriggerFileName,
                    NotifyFilter = NotifyEventFilters,
                    IncludeSubdirectories = false
                };

            if (ActionToPerform != null)
            {
                // The handler runs on the watcher's event thread. Recreating the file after the
                // action returns re-arms the trigger.
                _watcher.Deleted += (sender, args) =>
                {
                    ActionToPerform();
                    CreateTriggerFile();
                };
            }
            else
            {
                Log.Error(this,"Action to perform is null");
            }

            // Events are raised only from here on, after the handler is attached.
            _watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Leaves every property unset. They must be assigned before Start, because the watcher
        /// needs a directory.
        /// </summary>
        public FileWatcherUtil()
        {

        }

        private void CreateTriggerFile()
        {
            DirectoryUtil.CreateDirIfDoesNotExist(TriggersDirectory);
            
            string fullFilePath = Path.Combine(TriggersDirectory, TriggerFileName);
            // An existing file is kept as it is. The using block only closes the new, empty file's
            // handle straight away.
            if (!File.Exists(fullFilePath))
            {
                using (File.Create(fullFilePath))
                {
                    Log.Debug(this, "Creating trigger file {0}", fullFilePath);
                }
            }
        }

        public void Start()
        {
            CreateTriggerFile();
            SetupFileWatcher();
        }

    }
}
