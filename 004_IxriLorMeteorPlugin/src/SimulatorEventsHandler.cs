/*
 * Turns simulation events and statistics into indented XML strings and hands each document to
 * SessionLogWriter. TriggerEvents writes an events root with one event element per SimEvent.
 * UpdateStatistics groups the values by PatientSeconds and writes one stat element per group in
 * ascending time order. Both routes pass through ProcessRequest to ProcessRequestRaw, which writes
 * only when a SessionLogWriter is set. TriggerEvents logs and swallows every exception, while
 * UpdateStatistics lets exceptions reach its caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using IxriLor.MeteorPlugin.Util;

namespace IxriLor.MeteorPlugin
{
    /// <summary>
    /// Handles simulation events and statistics.
    /// </summary>
    public class SimulatorEventsHandler
    {
        /// <summary>Lowest allowed event priority.</summary>
        private const int MinPriority = 1;

        /// <summary>Highest allowed event priority.</summary>
        private const int MaxPriority = 10;

        /// <summary>
        /// Gets or sets the SessionLogWriter object.
        /// Used for triggering events.
        /// </summary>
        public ISessionLogWriter SessionLogWriter { get; set; }        

        /// <summary>
        /// Gets or sets a value indicating whether when offline mode is enabled.
        /// </summary>
        public bool OfflineMode { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="SimulatorEventsHandler"/> class.
        /// </summary>
        public SimulatorEventsHandler()
        {
            OfflineMode = false;
        }

        /// <summary>
        /// Queue up the simulation events data.
        /// </summary>
        /// <param name="events">The enumeration of events.</param>
        public void TriggerEvents(IEnumerable<SimEvent> events)
        {
            // Every step, including the final write, sits inside this try, so failures are logged
            // and never reach the caller.
            try
            {
                string eventsXml;
                // The XML is collected in memory. WriteStartDocument is never called, so no XML
                // declaration is written.
                using (var ms = new StringWriter())
                {
                    using (var xmlWriter = new XmlTextWriter(ms) { Formatting = Formatting.Indented })
                    {
                        // open tags
                        xmlWriter.WriteStartElement("events");
                        // add data

                        foreach (var eventItem in events)
                        {
                            // Type and priority arrive as non-null values here, so both attributes
                            // are always written for events. Correct is written only when set.
                            WriteEvent(eventItem.PatientTime,
                                eventItem.Text,
                                eventItem.EventType,
                                eventItem.Priority,
                                eventItem.Correct,                               
                                xmlWriter);
                        }

                        // close tags
                        xmlWriter.WriteEndElement();

                        // The string is read after the root is closed, so it holds the whole
                        // document. With zero events the result is the self-closing element
                        // <events />.
                        eventsXml = ms.ToString();
                    }
                }
                ProcessRequest(eventsXml);
            }
            catch (Exception exc)
            {
                Log.Error(this, "Failed to process events ", exc);
            }
        }

        /// <summary>
        /// Queue up the statistics data.
        /// </summary>
        /// <param name="stats">The enumeration of statistics.</param>
        public void UpdateStatistics(IEnumerable<SimStatValue> stats)
        {
            // There is no try block here: for example, a stat with a null Name throws from
            // Name.ToLowerInvariant() out to the caller.
            using (var ms = new StringWriter())
            {
                using (var xmlWriter = new XmlTextWriter(ms) { Formatting = Formatting.Indented })
                {
                    // open tags
                    xmlWriter.WriteStartElement("stats");

                    // group by pat_time
                    var groups = from stat in stats
                                 group stat by stat.PatientSeconds into g
                                 orderby g.Key
                                 select g;

                    // output groups
                    foreach (var group in groups)
                    {
                        WriteStatElement(xmlWriter, group);
                    }

                    // close tags
                    xmlWriter.WriteEndElement();
                    // The document is sent while the writers are still open, which differs from
                    // TriggerEvents.
                    ProcessRequest(ms.ToString());
                }
            }
        }

        private void ProcessRequest(string request)
        {
            ProcessRequestRaw(request);
        }

        private void ProcessRequestRaw(string request)
        {
            if (string.IsNullOrEmpty(request))
            {
                // An empty string is rejected as well as null. Both builders always write at least
                // a root element, so neither produces an empty request.
                throw new ArgumentNullException(nameof(request));
            }
            // When no writer is set, the request is dropped without error.
            if (SessionLogWriter != null)
            {
                SessionLogWriter.WriteXml(request);
            }            
        }        

        private static void WriteEvent(
            double patTime, string text,
            SimulationEventType? type,
            uint? priority,
            bool? correct,            
            XmlTextWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("event");
            // Invariant culture keeps the decimal separator as a dot on any locale. An int patient
            // time of 12 prints as "12".
            xmlWriter.WriteAttributeString("pat_time", patTime.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteAttributeString("text", text);
            if (type != null)
            {
                // conversion to string
                string typeValue = Enum.GetName(typeof(SimulationEventType), type);
                xmlWriter.WriteAttributeString("type", typeValue ?? "");
            }
            if (priority != null)
            {
                // Priority is clamped to the range 1 to 10: 0 becomes 1 and 15 becomes 10.
                if (priority < MinPriority)
                {
                    priority = MinPriority;
                }
                else if (priority > MaxPriority)
                {
                    priority = MaxPriority;
                }
                xmlWriter.WriteAttributeString("priority", priority.ToString());
            }
            if (correct != null)
            {
                // bool.ToString writes "True" or "False" with a capital letter.
                xmlWriter.WriteAttributeString("correct", correct.ToString());
            }            
            xmlWriter.WriteEndElement();
        }

        private static void WriteStatElement(XmlTextWriter xmlWriter, IEnumerable<SimStatValue> stats)
        {
            xmlWriter.WriteStartElement("stat");
            // A null sequence yields an empty stat element. The groups passed by UpdateStatistics
            // are never null.
            if (stats != null)
            {
                bool first = true;
                foreach (var stat in stats)
                {
                    // The time attributes come only from the first stat. Every stat in a group
                    // shares PatientSeconds, but RawPatientSeconds of the later stats is ignored.
                    if (first)
                    {
                        xmlWriter.WriteAttributeString("pat_time", stat.PatientSeconds.ToString(CultureInfo.InvariantCulture));
                        if (stat.RawPatientSeconds != null)
                        {
                            xmlWriter.WriteAttributeString("raw_pat_time", stat.RawPatientSeconds.ToString());
                        }
                        
                        first = false;
                    }
                    // using only lower case, letters digits, dots and underscores for stat names
                    var name = Regex.Replace(stat.Name.ToLowerInvariant(), @"[^0-9a-z\._]", "");
                    // Values are written with two decimals in invariant culture, so 72.456 becomes
                    // "72.46".
                    xmlWriter.WriteAttributeString(name, stat.Value.ToString("0.00", CultureInfo.InvariantCulture));
                }
            }
            xmlWriter.WriteEndElement();
        }        
    }
}
