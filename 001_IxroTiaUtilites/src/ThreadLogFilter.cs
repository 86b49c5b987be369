using System.Threading;
using log4net.Core;
using log4net.Filter;

namespace IxroTia.Utilites
{
    /// <summary>
    /// Accepts the events logged on one thread and stays neutral on the others, like log4net's
    /// LoggerMatchFilter does for loggers.
    /// </summary>
    public class ThreadLogFilter : FilterSkeleton
    {
        public string ThreadName { get; set; }

        /// <summary>
        /// Matches the calling thread, named as log4net names it in events.
        /// </summary>
        public ThreadLogFilter MatchCurrentThread()
        {
            var name = Thread.CurrentThread.Name;
            ThreadName = string.IsNullOrEmpty(name) ? Thread.CurrentThread.ManagedThreadId.ToString() : name;
            return this;
        }

        public override FilterDecision Decide(LoggingEvent loggingEvent)
        {
            return loggingEvent.ThreadName == ThreadName ? FilterDecision.Accept : FilterDecision.Neutral;
        }
    }
}
