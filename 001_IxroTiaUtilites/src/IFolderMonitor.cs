using System;

namespace IxroTia.Utilites
{
    public interface IFolderMonitor : IDisposable
    {
        event EventHandler<FileEventArgs> FileCreated;
        bool WaitForFileCreated(TimeSpan timeout);
    }
}
