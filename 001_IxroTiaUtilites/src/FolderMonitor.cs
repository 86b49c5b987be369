using System;
using System.IO;

namespace IxroTia.Utilites
{
    /// <summary>
    /// Raises FileCreated for each new file in one folder whose name fits the pattern.
    /// </summary>
    public class FolderMonitor : DisposableBase
    {
        private readonly FileSystemWatcher _watcher;

        public FolderMonitor(string folder, string pattern)
        {
            _watcher = new FileSystemWatcher(folder, pattern);
            _watcher.Created += (sender, e) => FileCreated?.Invoke(this, new FileEventArgs(e.Name, folder));
            _watcher.EnableRaisingEvents = true;
        }

        public event EventHandler<FileEventArgs> FileCreated;

        protected override void Dispose(bool disposing)
        {
            if (disposing) _watcher.Dispose();
        }
    }
}
