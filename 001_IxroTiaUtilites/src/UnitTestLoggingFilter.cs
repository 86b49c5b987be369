/*
 * Outside unit tests it returns Neutral, leaving the decision to later filters; during tests it
 * accepts or denies every event by AcceptOnMatch alone.
 */
using log4net.Core;
using log4net.Filter;

namespace IxroTia.Utilites
{
    internal class UnitTestLoggingFilter : FilterSkeleton
    {
        #region Properties

        public bool AcceptOnMatch { get; set; }

        #endregion

        #region Methods

        public override FilterDecision Decide(LoggingEvent loggingEvent)
        {
            if (!ExecutionEnvironment.UnitTestsRunning)
            {
                return FilterDecision.Neutral;
            }

            return AcceptOnMatch ? FilterDecision.Accept : FilterDecision.Deny;
        }

        #endregion
    }
}
