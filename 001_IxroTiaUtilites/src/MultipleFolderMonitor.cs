/*
 * Combines several FolderMonitor instances, one per folder and all sharing one pattern, into a
 * single IFolderMonitor. Each child's FileCreated goes to one shared handler. That handler
 * re-raises the event with this object as sender and sets a shared event, so WaitForFileCreated
 * wakes for a file created in any of the folders.
 */
using System;
using System.Collections.Generic;

namespace IxroTia.Utilites
{
    public class MultipleFolderMonitor :DisposableBase, IFolderMonitor
    {
        private readonly SmartAutoResetEvent _fileCreatedEvent=new SmartAutoResetEvent(false);
        private readonly List<FolderMonitor> _folderMonitors = new List<FolderMonitor>();

        public MultipleFolderMonitor(IEnumerable<string> folders, string pattern)
        {
            foreach(var folder in folders)
            {
                var folderMonitor = new FolderMonitor(folder, pattern);
                folderMonitor.FileCreated += folderMonitor_FileCreated;
                _folderMonitors.Add(folderMonitor);
            }
        }

        public event EventHandler<FileEventArgs> FileCreated;

        /// <summary>
        /// Waits for any FileCreated event and returns. If you want to verify
        /// which folder the file was created in, your test will have to do
        /// that after WaitForFileCreated returns.
        /// </summary>
        public bool WaitForFileCreated(TimeSpan timeout)
        {
            return _fileCreatedEvent.WaitOne(timeout, false);
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                _fileCreatedEvent.Close();
                foreach (var folderMonitor in _folderMonitors)
                {
                    folderMonitor.Dispose();
                }
            }     
        }

        private void folderMonitor_FileCreated(object sender, FileEventArgs e)
        {
            if (FileCreated != null)
            {
                // Passes on a new FileEventArgs that copies the file and folder names, rather than
                // the child's own object.
                FileCreated(this, new FileEventArgs(e.FileName, e.FolderName));
            }
            // The event is set only after subscribers have run, so a waiter woken here already
            // sees their effects.
            _fileCreatedEvent.SafeSet();
        }
    }
}
