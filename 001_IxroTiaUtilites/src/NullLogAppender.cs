using log4net.Appender;
using log4net.Core;

namespace IxroTia.Utilites
{
    /// <summary>
    /// An appender that drops every event, for turning logging off.
    /// </summary>
    public class NullLogAppender : AppenderSkeleton
    {
        protected override void Append(LoggingEvent loggingEvent)
        {
        }
    }
}
