// Stand-in for the host's session-log types: the entries the plug-in reads, written from its
// calls only.
namespace LaerdalSimulatorAPI
{
    public static class SessionLog
    {
        public enum ItemChoiceType
        {
            comment,
            compositeEvent,
            drugEvent,
            eventLog,
            instructorFeedback,
            parameterValues,
            questionnaire,
            start,
            stop
        }

        public enum CorrectnessEnum
        {
            neutral,
            correct,
            incorrect
        }

        public class LogElementType
        {
            public LogItemType LogItem { get; set; }
        }

        public class LogItemType
        {
            public ItemChoiceType ItemElementName { get; set; }
            public object Item { get; set; }
        }

        public class CommentType
        {
            public string Value { get; set; }
            public CorrectnessEnum CommentType1 { get; set; }
        }

        public class CompositeEventStartType
        {
            public string EventId { get; set; }
        }

        public class EventType
        {
            public string EventId { get; set; }
            public string[] EventValue { get; set; }
        }

        public class DrugEventType
        {
            public string DrugId { get; set; }
            public string Dose { get; set; }
            public string Unit { get; set; }
        }

        public class ParameterValueType
        {
            public string ParamId { get; set; }
            public string ParamValue { get; set; }
        }

        public class ParameterValuesType
        {
            public ParameterValueType[] ParameterValue { get; set; }
        }

        public class InstructorFeedbackType
        {
            public string Text { get; set; }
        }
    }
}
