using System;

namespace IxriLor.MeteorPlugin
{
    /// <summary>
    /// An event to send to MeteorPlugin.
    /// </summary>
    public class SimEvent
    {
        /// <summary>
        /// The patient time of the event.
        /// </summary>
        public int PatientTime { get; set; }

        /// <summary>
        /// A possibly localized text to be associated with the event, e.g. 'Heart rate decreasing'
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// A special event type.
        /// </summary>
        public SimulationEventType EventType { get; set; }

        /// <summary>
        /// Represents the importance of the event on a scale 1-10 with 10 being most important/urgent.
        /// </summary>
        public uint Priority { get; set; }

        /// <summary>
        /// Indicates if the event type was correct or incorrect.
        /// </summary>
        public bool? Correct { get; set; }

        /// <summary>
        /// Initializes a new instance of the <c>SimEvent</c> class.
        /// </summary>
        public SimEvent() : this("") {}

        /// <summary>
        /// Initializes a new instance of the <c>SimEvent</c> class.
        /// </summary>
        /// <param name="pattern">String with optional formatting.</param>
        /// <param name="args">Optional arguments to apply to the formatting.</param>
        public SimEvent(string pattern, params object[] args)
        {
            // With no args the pattern is used verbatim, so braces in plain text never reach
            // string.Format. For example, ("HR {0}", 72) gives "HR 72".
            Text = args.Length == 0 ? pattern : string.Format(pattern, args);
            EventType = SimulationEventType.Event;
            // Defaults are a normal event at priority 3 on the 1-10 scale.
            Priority = 3;
        }

        public override string ToString()
        {
            // For example, time 120, Event, "HR low", priority 3 gives "120 Event: HR low (3)".
            return string.Format("{0} {1}: {2} ({3})", PatientTime, EventType, Text, Priority);
        }
    }
}
