/*
 * Extension that signals an EventWaitHandle but catches ObjectDisposedException, so a Set that
 * comes after disposal logs a warning through Log.WarnOnce under the FolderMonitor type instead of
 * throwing.
 */
using System;
using System.Threading;

namespace IxroTia.Utilites
{
    public static class EventWaitHandleExtenions
    {
        public static void SafeSet(this EventWaitHandle eventWaitHandle)
        {
            try
            {
                eventWaitHandle.Set();
            }
            catch (ObjectDisposedException)
            {
                Log.WarnOnce(typeof(FolderMonitor), "EventWaitHandle was disposed, cannot call Set()");
            }
        }
    }
}
