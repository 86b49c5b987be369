/*
 * Manipulates log4net appender filter chains. InsertFilterAtHead uses SetTail to hang the
 * appender's current chain off the end of the new filter, then clears and re-adds so the new
 * filter becomes the head. HasDenyAllFilter walks the chain so callers add only one DenyAllFilter.
 */
using log4net.Appender;
using log4net.Filter;

namespace IxroTia.Utilites
{
    public static class LogUtil
    {
        public static string GetCurrentThreadName()
        {
            // Reads the thread name log4net assigns to a throwaway event built on the calling
            // thread.
            return new log4net.Core.LoggingEvent(null, null, null, null, null, null).ThreadName;
        }

        public static bool HasDenyAllFilter(AppenderSkeleton appender)
        {
            for (var filter = appender.FilterHead; filter != null; filter = filter.Next)
            {
                if (filter is DenyAllFilter)
                {
                    return true;
                }
            }
            return false;
        }

        public static void InsertFilterAtHead(AppenderSkeleton appender, IFilter filter)
        {
            SetTail(filter, appender.FilterHead);
            appender.ClearFilters();
            appender.AddFilter(filter);
        }

        /// <summary>
        /// Sets filterHead's tail to newTail
        /// </summary>
        public static void SetTail(IFilter filterHead, IFilter newTail)
        {
            if (newTail == null) return;
 
            while (filterHead.Next != null)
            {
                filterHead = filterHead.Next;
            }
            filterHead.Next = newTail;  
        }
    }
}
