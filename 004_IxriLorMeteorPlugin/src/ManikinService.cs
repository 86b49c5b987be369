/*
 * Relays a simulator manikin's activity into recording sessions held by MeteorService, as timed
 * statistic values and text events. Parameter-change, session-log and event-count handlers fill
 * two queues, each under its own lock, and the StatsUpdate thread periodically drains and sends
 * them. SetupParameters must run before those handlers fire, because they read the dictionaries it
 * fills. Separately, handlers for start, pause, stop and debrief events start or stop the
 * recording session, upload session files and open the debrief. State shared with the handlers
 * (upload flags, the periodic statistics timer) is reset when a new recording starts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.IO;
using LaerdalSimulatorAPI;
using IxriLor.MeteorPlugin.Util;
using IxriLor.MeteorPlugin.Views;
using System.Windows;

namespace IxriLor.MeteorPlugin
{
    /// <summary>
    /// Instances are created per manikin; the constructor starts the background send loop at once,
    /// and PrepareToClose must be called to end it.
    /// </summary>
    public class ManikinService
    {
        /// <summary>
        /// Holds one configured parameter entry, decoded from a "name&gt;friendly name#type" string
        /// into its parts.
        /// </summary>
        private class ParsedParameter
        {
            public string InternalName { get; private set; }
            public string FriendlyName { get; private set; }
            public VariantType OverrideVariantType { get; private set;}

            /// <summary>
            /// Example: "HR&gt;Heart Rate#OnOff" gives InternalName "HR", FriendlyName "Heart Rate"
            /// and Boolean; "HR" alone gives "HR" for both names and leaves OverrideVariantType at
            /// its default.
            /// </summary>
            public ParsedParameter(string parameterCoded)
            {
                // Group 1 stops at the first '>' or '#', group 2 stops at the next '#', and group
                // 3 takes the rest of the string.
                Match codedMatch = Regex.Match(parameterCoded, @"([^\>#]+)(?:\>([^#]+))?(?:#(.+))?");
                this.InternalName = codedMatch.Groups[1].Value;
                // Without a '>' part, the friendly name falls back to the internal name, which is
                // what GetFriendlyParameterName checks to decide whether it must derive a label.
                this.FriendlyName = codedMatch.Groups[2].Success ? codedMatch.Groups[2].Value : this.InternalName;
                // Only the exact suffix "OnOff" is recognized; any other suffix after '#' is
                // parsed but ignored.
                if (codedMatch.Groups[3].Success && codedMatch.Groups[3].Value == "OnOff")
                {
                    this.OverrideVariantType = VariantType.Boolean;
                }
            }
        }


        /// <summary>
        /// Source of every parameter, event and file read in this class.
        /// </summary>
        private readonly IManikin _manikin;
        /// <summary>
        /// Keyed by internal name. Stat entries are added first and event entries then overwrite
        /// them, and unknown event parameters are added as they are seen.
        /// </summary>
        private readonly IDictionary<string, ParsedParameter> _parameters = new Dictionary<string, ParsedParameter>(67);
        
        /// <summary>
        /// Last recorded value per friendly name, used by RecordStats to detect skipped seconds for
        /// backfill.
        /// </summary>
        private readonly IDictionary<string, SimStatValue> _lastStatValues = new Dictionary<string, SimStatValue>(67);
        /// <summary>
        /// Pending stat values bucketed by recording second, then by friendly name, so a later
        /// value in the same second replaces an earlier one. Guarded by _statUpdateLock and swapped
        /// out whole by UpdateLoopSendStatistics.
        /// </summary>
        private readonly IDictionary<int, IDictionary<string, SimStatValue>> _pendingStatUpdates = new Dictionary<int, IDictionary<string, SimStatValue>>();
        /// <summary>
        /// Events waiting to be sent by the update loop; every access goes through
        /// _pendingEventLock.
        /// </summary>
        private readonly IList<SimEvent> _pendingEvents = new List<SimEvent>();
        /// <summary>
        /// Event-type parameters keyed by parameter.Name, also used to look up the pause parameter.
        /// </summary>
        private readonly IDictionary<string, IParameter> _eventParameters = new Dictionary<string,IParameter>(331);
        /// <summary>
        /// Stat parameters in configuration order; SendAllStats records all of them at once.
        /// </summary>
        private IList<ParsedParameter> _statParameters;
        /// <summary>
        /// Maps each member of a related group to the shared list of that group, so a change to one
        /// member records them all.
        /// </summary>
        private IDictionary<string, IList<ParsedParameter>> _relatedStats;

        /// <summary>
        /// Volatile because it is written by the update thread and read in its loop condition.
        /// </summary>
        private volatile bool _running = true;
        /// <summary>
        /// Signalled by PrepareToClose to end the wait in UpdateLoop early.
        /// </summary>
        private readonly ManualResetEvent _shutDownEvent = new ManualResetEvent(false);
        private readonly Thread _updateThread;
        /// <summary>
        /// Cache for GetFriendlyParameterName; locked on itself because it is filled from worker
        /// threads.
        /// </summary>
        private readonly IDictionary<string, string> _friendlyParameterNameMap = new Dictionary<string, string>(409);
        /// <summary>
        /// Strips a leading "Laerdal." plus one word of letters and a dot from internal names.
        /// </summary>
        private static readonly Regex LaerdalPrefixToRemove = new Regex(@"^Laerdal\.[a-zA-Z]+\.");

        /// <summary>
        /// Periodic full-stat snapshot, replaced on each recording start and disposed when a stop
        /// or debrief event ends the session.
        /// </summary>
        private Timer _sendAllStatsTimer;

        /// <summary>
        /// Manikin clock in hundredths of a second, read by PatientTime.
        /// </summary>
        private IParameter _centiSecond;
        /// <summary>
        /// Pause parameter from the event configuration; stays null when it is not configured or
        /// failed to load.
        /// </summary>
        private IParameter _pauseSimulation;
        /// <summary>
        /// Its value carries the id of the latest event, read by OnEventCountUpdatedChange.
        /// </summary>
        private IParameter _eventCount;

        private readonly object _statUpdateLock = new object(); // do not lock any other objects within statupdate lock or all sorts of deadlocking errors ensue. there's probably room for improvement here...
        /// <summary>
        /// Separate from _statUpdateLock, so queuing events and queuing stats never wait on each
        /// other.
        /// </summary>
        private readonly object _pendingEventLock = new object();

        /// <summary>
        /// Read only when a recording session is auto-started, as its scenario name.
        /// </summary>
        private IParameterAppValue<String> _scenarioName;
        /// <summary>
        /// Its value gates OnEventParameterValueChange: anything other than "SimCapture" makes that
        /// handler return at once.
        /// </summary>
        private IParameterAppValue<String> _debriefType;
        /// <summary>
        /// String form of the manikin type, passed along when a recording session is auto-started.
        /// </summary>
        private string _manikinType;
        /// <summary>
        /// Set once the session files have been listed for upload, so later file-ready triggers do
        /// nothing until a new recording resets it.
        /// </summary>
        private bool _uploadedDataFiles;
        /// <summary>
        /// Set after every listed file has been processed; DebriefLaunchOnTriggered only opens the
        /// debrief once this is true.
        /// </summary>
        private bool _uploadedDataFilesCompleted;
        /// <summary>
        /// Records a debrief launch that arrived before the upload finished, so the upload opens
        /// the debrief when done.
        /// </summary>
        private bool _launchDebrief;

        
        /// <summary>
        /// These names are compared with parameter.Name of boolean app events to detect start,
        /// pause and debrief actions.
        /// </summary>
        private const string StartedSimulation = "Started Simulation";
        private const string StartSimulation = "Start Simulation";
        private const string PauseSimulation = "Pause Simulation";
        private const string GoToDebriefing = "Go to Debriefing";
        
        /// <summary>
        /// Guards against auto-starting a second recording while one started here is active;
        /// cleared by the debrief or stop events.
        /// </summary>
        private bool _recordingStarted = false;
        

        /// <summary>
        /// The send loop starts here, before SetupParameters; until then both queues are empty, so
        /// each pass sends nothing.
        /// </summary>
        public ManikinService(IManikin manikin)
        {
            this._manikin = manikin;
            // OnRecordingStarted starts the periodic statistics timer and may unpause.
            MeteorService.Instance.RecordingStarted += OnRecordingStarted;
            
            // A background thread does not keep the process alive if PrepareToClose is never
            // called.
            this._updateThread = new Thread(UpdateLoop)
            {
                Name = "StatsUpdate",
                IsBackground = true
            };

            this._updateThread.Start();
        }


        /// <summary>
        /// Whole seconds of manikin time, or 0 when centiSeconds is not set up yet or its value
        /// cannot be converted.
        /// </summary>
        private int PatientTime
        {
            get
            {
                if (this._centiSecond == null)
                {
                    return 0;
                }

                try
                {
                    // Example: 12345 centiseconds gives 123.45 and rounds to 123; an exact half
                    // such as 12250 rounds to the even 122 under Math.Round's default.
                    return (int)Math.Round(Convert.ToDouble(this._centiSecond.ObjectValue) / 100d);
                }
                catch (Exception ex)
                {
                    Log.ErrorOnce(this, ex, "Error converting patient time centiSecond value {0} to double.", this._centiSecond.ObjectValue);
                    return 0;
                }
            }
        }

        /// <summary>
        /// Blocks the caller for up to one second while the update thread finishes.
        /// </summary>
        public void PrepareToClose()
        {
            Log.Info(this, "prepare to close");
            // Signalling the wait handle lets the loop flush what is queued and end; the thread is
            // aborted only when that takes longer than a second. The handle is released last.
            this._shutDownEvent.Set();
            if (!this._updateThread.Join(1000))
                this._updateThread.Abort();
            this._shutDownEvent.Dispose();
        }

        /// <summary>
        /// Order matters: event setup overwrites stat entries in _parameters with the same internal
        /// name, so their friendly names win, and the session log handler is attached last.
        /// </summary>
        public void SetupParameters()
        {
            Log.Info(this, "Setting up parameters");
            SetupParametersStats();
            SetupParametersEventsFromParameters();
            SetupEventsReal();
            SetupLogHandler();
            Log.Info(this, "Done setting up parameters");
        }

       

        private void SetupLogHandler()
        {
            this._manikin.SessionLogChanged += OnSessionLogChanged;
        }

        /// <summary>
        /// Turns newly added session log entries into queued events, stamped with the current
        /// recording second.
        /// </summary>
        private void OnSessionLogChanged(object sender, SessionLogEventArgs e)
        {
            if (e.NewItems == null)
            {
                Log.Verbose(this, "Session log changed but NewItems is null");
                return;
            }

            // Reloaded entries are skipped so an existing log is not recorded again.
            if (e.WasReloaded)
            {
                Log.Info(this, "Ignoring {0} reloaded session log events.", e.NewItems.Count());
                return;
            }

            // A negative value means no recording is active, and entries arriving then are
            // dropped, not buffered.
            var recordingSeconds = MeteorService.Instance.RecordingSeconds;
            if (recordingSeconds < 0)
            {
                return;
            }

            foreach (var logElement in e.NewItems)
            {
                TriggerSessionLogEvent(logElement, recordingSeconds);
            }
        }

        /// <summary>
        /// Builds one SimEvent from a log element, queues it and, for priority 1, also adds an
        /// annotation. Errors are logged and the element is dropped.
        /// </summary>
        private void TriggerSessionLogEvent(SessionLog.LogElementType logElement, int patientTime)
        {
            try
            {
                var logItem = logElement.LogItem;
                var item = logItem.Item;
                var simEvent = new SimEvent
                {
                    PatientTime = patientTime,
                    EventType = SimulationEventType.Event,
                    Priority = 1
                };

                // Priorities set below: 1 by default (comments, event log entries, feedback), 2
                // for drugs, 3 for composite events and start/stop, 4 for parameter values and
                // questionnaires.
                switch (logItem.ItemElementName)
                {
                    case SessionLog.ItemChoiceType.comment:
                        var comment = (SessionLog.CommentType)item;
                        simEvent.EventType = SimulationEventType.Comment;
                        simEvent.Text = Translation.TranslateComment(comment);
                        switch (comment.CommentType1)
                        {
                            case SessionLog.CorrectnessEnum.correct:
                                simEvent.Correct = true;
                                break;
                            case SessionLog.CorrectnessEnum.incorrect:
                                simEvent.Correct = false;
                                break;
                        }
                        break;
                    case SessionLog.ItemChoiceType.compositeEvent:
                        simEvent.Text = Translation.TranslateEvent(((SessionLog.CompositeEventStartType)item).EventId);
                        simEvent.Priority = 3;
                        break;
                    case SessionLog.ItemChoiceType.drugEvent:
                        simEvent.EventType = SimulationEventType.Drug;
                        simEvent.Text = Translation.TranslateDrug(item as SessionLog.DrugEventType);
                        simEvent.Priority = 2;
                        break;
                    case SessionLog.ItemChoiceType.eventLog:
                        var e = (SessionLog.EventType)item;
                        simEvent.Text = Translation.TranslateEvent(e.EventId) + ((e.EventValue == null || e.EventValue.Length == 0) ? "" : (": " + String.Join(", ", e.EventValue)));
                        break;
                    case SessionLog.ItemChoiceType.start:
                        simEvent.Text = ">>";
                        simEvent.Priority = 3;
                        break;
                    case SessionLog.ItemChoiceType.stop:
                        simEvent.Text = ">>|";
                        simEvent.Priority = 3;
                        break;
                    case SessionLog.ItemChoiceType.parameterValues:
                    case SessionLog.ItemChoiceType.questionnaire:
                        simEvent.Text = TranslateParameterValues((SessionLog.ParameterValuesType)item);
                        simEvent.Priority = 4;
                        break;
                    case SessionLog.ItemChoiceType.instructorFeedback:
                        simEvent.Text = Translation.TranslateFeedback(item as SessionLog.InstructorFeedbackType);
                        break;
                    default:
                        Log.Error(this, "Unrecognized event type, cannot record: {0}\r\n\r\n{1}", logItem.ItemElementName, XmlUtil.ToXml(logElement));
                        break;
                }

                // Logged for every element type, including those the switch did not recognize.
                Log.Verbose(this, "Session log event changed. {0} ({1})\r\n{2}", logItem.ItemElementName, item.GetType().Name, XmlUtil.ToXml(logElement));

                lock (this._pendingEventLock)
                {
                    this._pendingEvents.Add(simEvent);
                }

                // Only priority 1 items (comments, plain event log entries, instructor feedback,
                // unrecognized types) also become annotations.
                if (simEvent.Priority == 1)
                {
                    MeteorService.Instance.AddAnnotation(simEvent.Text);
                }
            }
            catch (Exception ex)
            {
                Log.Error(this, ex, "Error processing session log event." + Log.Properties(logElement));
            }
        }

        /// <summary>
        /// Joins each answer as "question: value" with ", ", both parts passed through Translation.
        /// </summary>
        private static string TranslateParameterValues(SessionLog.ParameterValuesType item)
        {
            return StringUtil.FoldToDelimitedList(item.ParameterValue.Select(pv => Translation.TranslateResponse(pv.ParamId) + ": " + Translation.TranslateResponseValue(pv.ParamId, pv.ParamValue)), ", ");
        }

        /// <summary>
        /// Looks up the app values and debrief events, then wires change tracking for each
        /// configured stat parameter and builds the related-stat groups.
        /// </summary>
        private void SetupParametersStats()
        {
            this._scenarioName = this._manikin.GetParameterAppValue<String>("SAPS_ScenarioName");
            this._debriefType = this._manikin.GetParameterAppValue<String>("TypeOfDebriefSystem");

            IParameterAppEvent debriefParameter = this._manikin.GetParameterAppEvent("SAPS_debriefFilesReady");
            IParameterAppEvent debriefLaunch = this._manikin.GetParameterAppEvent("SAPS_debriefLaunch");

           

            // These two handlers together decide when files are uploaded and when the debrief
            // opens, in either order of arrival.
            debriefParameter.Triggered += DebriefParameterOnTriggered;
            debriefLaunch.Triggered += DebriefLaunchOnTriggered;
            _manikinType  = this._manikin.GetManikinType().ToString();
            _manikin.GetAllKnownEventInfoList();

            // PatientTime stays 0 until this is set.
            this._centiSecond = this._manikin.GetParameter("centiSeconds");



            // Each entry uses the format decoded by ParsedParameter.
            var parameters = LorraNia.LleapConfig.Default.ParametersToRecord;
            this._statParameters = new List<ParsedParameter>(parameters.Length);
            foreach (var parameterCoded in parameters)
            {
                // Blank configuration entries are skipped.
                if (parameterCoded.IsNullOrEmpty())
                {
                    continue;
                }

                var param = new ParsedParameter(parameterCoded);
                // Dictionary.Add throws on a repeated internal name, and that exception ends the
                // setup.
                this._parameters.Add(param.InternalName, param);
                this._statParameters.Add(param);
            }

            // Parameters that are missing or do not raise value changes are skipped, so they are
            // never recorded.
            foreach (var parameter in this._statParameters)
            {
                try
                {
                    var valueParam = this._manikin.GetParameter(parameter.InternalName) as IValueChanged;
                    if (valueParam == null)
                    {
                        continue;
                    }

                    valueParam.ValueChanged += OnParameterValueChange;
                    // Records the current value at once, so each parameter has a first point
                    // without waiting for a change; this does nothing while no recording is
                    // active.
                    OnParameterValueChange(valueParam, new PropertyChangedEventArgs("Value")); // log start value
                }
                catch (Exception ex)
                {
                    Log.Error(this, ex, "Error getting and watching parameter {0}. This parameter will not be recorded.", parameter.InternalName);
                }
            }

            // Every member of one configured group points to the same list, so a change to any
            // member records every group member found in _parameters.
            this._relatedStats = new Dictionary<string, IList<ParsedParameter>>();
            var relatedParameterParameters = LorraNia.LleapConfig.Default.RelatedParameters;
            foreach (var relatedParams in relatedParameterParameters)
            {
                var relatedParamsParsed = new List<ParsedParameter>(relatedParams.Length);
                foreach (var relatedParam in relatedParams)
                {
                    if (this._parameters.ContainsKey(relatedParam))
                    {
                        var relatedParamParsed = this._parameters[relatedParam];
                        relatedParamsParsed.Add(relatedParamParsed);
                        // Names not in the stat configuration are logged and left out of the
                        // group.
                        this._relatedStats[relatedParam] = relatedParamsParsed;
                    }
                    else
                    {
                        Log.Error(this, "Unable to add related stat to related list since parsed param not found: " + relatedParam);
                    }
                }
            }

            Log.Verbose(this, "Listening for changes on stat parameters:\r\n{0}", StringUtil.FoldToDelimitedList(this._parameters.Keys, Environment.NewLine));
        }

        /// <summary>
        /// The cast requires the EventCountUpdated parameter to support value-change notification.
        /// </summary>
        private void SetupEventsReal()
        {
            this._eventCount = this._manikin.GetParameter("EventCountUpdated");

            ((IValueChanged)this._eventCount).ValueChanged += OnEventCountUpdatedChange;
        }



        /// <summary>
        /// Takes the whole pending bucket set under the lock and sends it outside it, so handlers
        /// can keep queuing during the send.
        /// </summary>
        private void UpdateLoopSendStatistics()
        {
            IDictionary<int, IDictionary<string, SimStatValue>> statUpdates;

            lock (this._statUpdateLock)
            {
                if (this._pendingStatUpdates.Count == 0)
                {
                    return;
                }

                // Copies then clears, so each value is sent at most once even if RecordStats adds
                // to it meanwhile.
                statUpdates = new Dictionary<int, IDictionary<string, SimStatValue>>(this._pendingStatUpdates);
                this._pendingStatUpdates.Clear();
            }

            // Flattens the per-second buckets into one list; the second travels in each value's
            // PatientSeconds.
            var values = statUpdates.Values.SelectMany(bucket => bucket.Values).ToList();
            if (Log.IsVerboseEnabled())
            {
                Log.Verbose(this, "Saving session stats: {0}", StringUtil.FoldToDelimitedList(values.Select(sv => String.Format("{0:hh:mm:ss.ff} {1} ({2}) {3}: {4:0.0}", sv.ClockTime, sv.PatientSeconds, sv.RawPatientSeconds, sv.Name, sv.Value)), "; "));
            }
            else
            {
                Log.Info(this, "Saving {0} stats.", values.Count);
            }

            // Runs without holding _statUpdateLock.
            MeteorService.Instance.UpdateStatistics(values);
        }

        /// <summary>
        /// Same copy-clear-send pattern as the statistics, under _pendingEventLock.
        /// </summary>
        private void UpdateLoopSendEvents()
        {
            IList<SimEvent> events;
            lock (this._pendingEventLock)
            {
                if (this._pendingEvents.Count == 0)
                {
                    return;
                }

                // Values added after this copy wait for the next pass.
                events = new List<SimEvent>(this._pendingEvents);
                this._pendingEvents.Clear();
            }

            if (Log.IsVerboseEnabled())
            {
                Log.Verbose(this, "Saving events: " + Log.Properties(events));
            }
            else
            {
                Log.Info(this, "Saving {0} events.", events.Count);
            }

            MeteorService.Instance.TriggerEvents(events);
        }
       

        /// <summary>
        /// Reads each parameter's current value into the bucket for recordingSeconds and returns
        /// that bucket. Values that cannot become a double are logged once and skipped; callers
        /// hold _statUpdateLock, which this takes again.
        /// </summary>
        private IDictionary<string, SimStatValue> RecordStats(int recordingSeconds, int patientTime, DateTime clockTime, IList<ParsedParameter> parameters)
        {
            lock (this._statUpdateLock)
            {
                IDictionary<string, SimStatValue> currentStatValues;
                // Creates the bucket for this second on first use.
                if (!this._pendingStatUpdates.TryGetValue(recordingSeconds, out currentStatValues))
                {
                    currentStatValues = new Dictionary<string, SimStatValue>();
                    this._pendingStatUpdates[recordingSeconds] = currentStatValues;
                }

                // check for skipped seconds and backfill. Prevents charts/graphs from getting out of sync with timeline.
                IDictionary<string, SimStatValue> backFill; 
                // Reuses the bucket of the previous second when present, so backfill adds to it
                // instead of replacing it.
                if (!this._pendingStatUpdates.TryGetValue(recordingSeconds - 1, out backFill))
                {
                    backFill = new Dictionary<string, SimStatValue>();
                }

                // Returns the bucket before touching any value when there is nothing to record.
                if (parameters == null || parameters.Count == 0)
                {
                    return currentStatValues;
                }

                foreach (var param in parameters)
                {
                    object value = null;
                    try
                    {
                        value = this._manikin.GetParameter(param.InternalName).ObjectValue;
                        var statValue = new SimStatValue
                        {
                            Name = param.FriendlyName,
                            ClockTime = clockTime,
                            PatientSeconds = recordingSeconds,
                            RawPatientSeconds = patientTime,
                            Value = Convert.ToDouble(value)
                        };

                        currentStatValues[param.FriendlyName] = statValue;

                        SimStatValue lastValue;
                        if (this._lastStatValues.TryGetValue(param.FriendlyName, out lastValue))
                        {
                            // Example: last value at second 7, new value at second 10: since 7 <
                            // 9, the old value is copied to second 9. Only that one second is
                            // filled, not seconds 8 to 9.
                            if ((lastValue.PatientSeconds < statValue.PatientSeconds - 1) && (statValue.PatientSeconds > 0))
                            {

                                backFill[param.FriendlyName] = new SimStatValue
                                {
                                    Name = param.FriendlyName,
                                    ClockTime = clockTime.AddSeconds(-1),
                                    PatientSeconds = recordingSeconds - 1,
                                    RawPatientSeconds = patientTime - 1,
                                    Value = lastValue.Value
                                };
                            }
                        }

                        // Updated even when no backfill was needed, so the next gap is measured
                        // from this value.
                        this._lastStatValues[param.FriendlyName] = statValue;
                    }
                    catch (Exception ex)
                    {
                        Log.ErrorOnce(this, ex, "Error converting {0} value {1} to double. Stat will be skipped.", param.FriendlyName, value);
                    }

                }
                
                // Stored only when at least one backfill value was made, so no empty bucket is
                // sent.
                if (backFill.Count > 0)
                {
                    this._pendingStatUpdates[recordingSeconds - 1] = backFill;
                }

                return currentStatValues;
            }
        }

        /// <summary>
        /// Timer callback: records every stat parameter for the current second and also sends them
        /// as one text event, for example "HR: 72; SpO2: 98" sorted by name with values rounded to
        /// whole numbers.
        /// </summary>
        private void SendAllStats(object state)
        {
            string str;
            int recordingSeconds;

            lock (this._statUpdateLock)
            {
                recordingSeconds = MeteorService.Instance.RecordingSeconds;
                if (recordingSeconds < 0)
                {
                    return;
                }

                var statValues = RecordStats(recordingSeconds, PatientTime, DateTime.Now, this._statParameters);
                // Built inside the lock because statValues is the live bucket that other threads
                // may change.
                str = StringUtil.FoldToDelimitedList(statValues.Values.OrderBy(v => v.Name).Select(v => String.Format("{0}: {1:0}", v.Name, v.Value)), "; ");
            }

            var evt = new SimEvent
            {
                EventType = SimulationEventType.Event,
                PatientTime = recordingSeconds,
                Priority = 4,
                Text = str
            };

            // Sent directly, bypassing the pending event queue and the update loop.
            MeteorService.Instance.TriggerEvents(new[] { evt });
        }

        /// <summary>
        /// Runs on the StatsUpdate thread, waking every configured interval to send queued stats
        /// and events.
        /// </summary>
        private void UpdateLoop()
        {
            var waitTimeout = TimeSpan.FromSeconds(LorraNia.LleapConfig.Default.UpdateTimerIntervalSeconds);
            while (this._running)
            {
                try
                {
                    // When shutdown is signalled, the loop still makes one last send pass before
                    // it ends.
                    if (this._shutDownEvent.WaitOne(waitTimeout))
                    {
                        this._running = false;
                    }

                    // Errors are logged once and the loop continues with the next interval.
                    UpdateLoopSendStatistics();
                    UpdateLoopSendEvents();
                }
                catch (Exception ex)
                {
                    Log.ErrorOnce(this, "Error saving updates.", ex);
                }
            }
        }

        /// <summary>
        /// Opens the debrief now if the upload is done; otherwise sets _launchDebrief so the upload
        /// opens it when finished.
        /// </summary>
        private void DebriefLaunchOnTriggered(object sender, PropertyChangedEventArgs e)
        {
            _launchDebrief = true;
           
            if (_uploadedDataFilesCompleted)
            {
                MeteorService.Instance.GoToDebrief();
            }
        }
        /// <summary>
        /// Downloads chosen session files from the manikin and uploads them to the first session of
        /// the selected capture host, once per recording. The files are marked locked on the
        /// manikin while this runs.
        /// </summary>
        private async void DebriefParameterOnTriggered(object sender, PropertyChangedEventArgs e)
        {
            if ((MeteorService.Instance.SelectedLocation != null) && (MeteorService.Instance.SelectedLocation.CaptureHost.Sessions != null) && (MeteorService.Instance.SelectedLocation.CaptureHost.Sessions.Count > 0))
            {
                // Only one upload per recording; a new auto-started recording clears the flag.
                if (!_uploadedDataFiles)
                {
                    // Unlocked again when listing fails, or after every file is processed.
                    this._manikin.GetParameter("SAPS_debriefFilesLocked").ObjectValue = true;
                    IEnumerable<string> fileBytes;
                    try
                    {
                        fileBytes = this._manikin.GetFilesInDirectory("{Session}", true);
                    }
                    catch (Exception exc)
                    {
                        // The files are unlocked again, and a later trigger tries once more.
                        Log.Error(this, "Error listing the session files.", exc);
                        this._manikin.GetParameter("SAPS_debriefFilesLocked").ObjectValue = false;
                        return;
                    }
                    // Set only after listing succeeded, so a failed listing allows a later trigger
                    // to retry.
                    _uploadedDataFiles = true;

                    foreach (var bytes in fileBytes)
                    {
                        var dataFileType = "UNKNOWN";
                        var fileName = Path.GetFileName(bytes);

                        // This file is never uploaded.
                        if (fileName == "playback.xml")
                        {
                            continue;
                        }

                        
                        // The local name is prefixed with the session id, for example
                        // "42_EventLog.xml" for session 42.
                        var filePath = Path.Combine(PluginConfig.Instance.DataDirectory, MeteorService.Instance.SelectedLocation.CaptureHost.Sessions[0].SessionId + "_" + fileName);

                        switch (fileName)
                        {
                            case "CPREvents.xml":
                                dataFileType = "LAERDAL_CPR_EVENTS";
                                break;
                            case "EventLog.xml":
                                dataFileType = "LAERDAL_EVENT_LOG";
                                break;
                            case "VitalSignsLog.xml":
                                dataFileType = "LAERDAL_VITAL_SIGNS_LOG";
                                break;
                            case "CPRWaves.xml":
                                dataFileType = "LAERDAL_CPR_WAVES";
                                break;
                            case "CPRGuidelines.xml":
                                dataFileType = "LAERDAL_CPR_GUIDELINES";
                                break;
                            case "DeviceInfo.xml":
                                dataFileType = "LAERDAL_DEVICE_INFO";
                                break;
                            case "COMP.WV":
                                dataFileType = "LAERDAL_COMP_WV";
                                break;
                            case "VENT.WV":
                                dataFileType = "LAERDAL_VENT_WV";
                                break;
                        }

                        try
                        {
                            // Of the mapped names, only these five types are downloaded and
                            // uploaded; the other mapped names and unknown files are skipped.
                            if ((dataFileType == "LAERDAL_VITAL_SIGNS_LOG") || (dataFileType == "LAERDAL_EVENT_LOG") || (dataFileType == "LAERDAL_CPR_EVENTS") || (dataFileType == "LAERDAL_CPR_WAVES") || (dataFileType == "LAERDAL_CPR_GUIDELINES"))
                            {
                                this._manikin.DownloadFileAndWait("CurrentSession\\" + fileName, filePath);
                                
                                await MeteorService.Instance.UploadDataFile(filePath, fileName, dataFileType);
                            }
                        }
                        catch (Exception exc)
                        {
                            Log.Error(typeof(ManikinException), "Error downloading file " + fileName + " - " + filePath, exc);
                        }

                    }

                    // A failure in one file is logged and the loop moves on, so completion is
                    // reached even if some files failed.
                    _uploadedDataFilesCompleted = true;
                    this._manikin.GetParameter("SAPS_debriefFilesLocked").ObjectValue = false;
                    
                    // Opens the debrief if the launch request came in while uploading.
                    if (_launchDebrief)
                    {
                        MeteorService.Instance.GoToDebrief();
                    }
                }
            }
        }

        /// <summary>
        /// Queues a priority 2 event for each new event id reported by the manikin, labelled with
        /// the id and its values.
        /// </summary>
        private void OnEventCountUpdatedChange(object sender, PropertyChangedEventArgs e)
        {
            Log.Debug(this, "Event count changed " +  e.PropertyName);
            var parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }

            var recordingSeconds = MeteorService.Instance.RecordingSeconds;
            if (recordingSeconds < 0)
            {
                return;
            }

            // The parameter's value is expected to be the event id string; any other value is
            // ignored.
            var eventId = parameter.ObjectValue as string;
            if (eventId == null)
            {
                Log.Verbose(this, "Event count updated but no eventId included.");
                return;
            }

            var robotLabel = Regex.Replace(eventId, "^Laerdal\\.Event\\.", "");

            // Example: event id "X" with values "5" and "L" gives the label "X 5, L", after the
            // leading prefix in the pattern above is stripped.
            var eventInfos = this._manikin.GetEventInfoList(new[] { eventId });
            if ((eventInfos != null) && (eventInfos.Length > 0) && (eventInfos[0].Values.Length > 0))
            {
                robotLabel = robotLabel + " " + string.Join(", ", eventInfos[0].Values);
            }

            Log.Verbose(this, "Event count updated changed Recording {0} Patient {1} {2} = {3}", recordingSeconds, this.PatientTime, robotLabel, parameter.ObjectValue);

            lock (this._pendingEventLock)
            {
                // Stamped with the recording second, not the manikin clock.
                this._pendingEvents.Add(new SimEvent
                {
                    PatientTime = recordingSeconds,
                    Text = robotLabel,
                    EventType = SimulationEventType.Event,
                    Priority = 2
                }
                );

            }
        }

        /// <summary>
        /// Loads parameters that are recorded as text events, not as stats. Each failing entry is
        /// logged with its index and skipped, and the pause parameter is then found among those
        /// loaded.
        /// </summary>
        private void SetupParametersEventsFromParameters()
        {
            var parameters = LorraNia.LleapConfig.Default.ParametersAsEvents;

            var i = 0;
            foreach (var parameterCoded in parameters)
            {
                try
                {
                    if (parameterCoded.IsNullOrEmpty() || parameterCoded == "Laerdal.Response.PerfusionStop") // somehow this parameter is causing the failure to setup code doctor, but not willing to investigate just now
                    {
                        continue;
                    }

                    var param = new ParsedParameter(parameterCoded);
                    this._parameters[param.InternalName] = param; // overwrite since loading two sets of params...one can be a subset of the other though which can result in a less descriptive friendly name

                    // The key for _eventParameters is the name reported by the parameter, which is
                    // the name the handlers later receive.
                    var parameter = this._manikin.GetParameter(param.InternalName);
                    this._eventParameters[parameter.Name] = parameter;
                    var valueChanged = parameter as IValueChanged;
                    if (valueChanged != null)
                    {
                        valueChanged.ValueChanged += OnEventParameterValueChange;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(this, ex, "Error getting and watching event parameter {0} ({1}). This parameter will not be recorded.", parameterCoded, i);
                }
                i++;
            }

            // Leaves _pauseSimulation null if the pause parameter is not among the loaded event
            // parameters.
            this._eventParameters.TryGetValue(LorraNia.LleapConfig.PauseSimulationParameterName, out _pauseSimulation);

            Log.Verbose(this, "Listening for changes on event parameters:\r\n{0}", StringUtil.FoldToDelimitedList(this._eventParameters.Keys, Environment.NewLine));
        
        }

        /// <summary>
        /// Ignores all changes unless the debrief type value is "SimCapture". Without an active
        /// recording, the start and debrief events drive the auto-start of a session; while
        /// recording, each change is handed to a worker thread and queued as an event.
        /// </summary>
        private async void OnEventParameterValueChange(object sender, PropertyChangedEventArgs e)
        {
            var parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }

            // _debriefType must be set, so this handler depends on SetupParametersStats having
            // run.
            if (this._debriefType.Value != "SimCapture")
            {
                return;
            }
            
            // A negative value means no recording is active.
            var recordingSeconds = MeteorService.Instance.RecordingSeconds;
            if (recordingSeconds < 0)
            {
                var param = sender as IParameterAppEventBool; // There is no event that is triggered when SimStudio is started, whichi is when recording should start

                // Auto-start runs only on a true start event while neither MeteorService nor this
                // class has a recording running.
                if ((param != null) && (param.Value) && (param.Name == StartSimulation) && (!MeteorService.Instance.Recording) && (!_recordingStarted))
                {
                    var pauseEventParam = this._manikin.GetParameterAppEventBool(PauseSimulation);

                    if (pauseEventParam != null)
                    {
						//Sometimes debrief will automatically start without SimCapture notifying the manikin about a scenario 
						//As a result, the manikin's SAPS_debriefLaunch event will be triggered and the pause event will be used instead 
                        pauseEventParam.ValueChanged -= PauseEventChanged;
                        pauseEventParam.ValueChanged += PauseEventChanged;
                        // Triggers the pause event before asking which capture node to use.
                        pauseEventParam.Trigger();

                        
                        var selectCaptureNode = new SelectCaptureNode();
                        selectCaptureNode.ShowDialog();
                        // Only a confirmed dialog resets the upload state and starts a session;
                        // cancelling still re-triggers the start event below.
                        if (selectCaptureNode.DialogResult.Value)
                        {
                            _uploadedDataFiles = false;
                            _launchDebrief = false;
                            _uploadedDataFilesCompleted = false;
                            this._manikin.GetParameter("SAPS_debriefFilesLocked").ObjectValue = false;

                            // Starting requires a selected location with a capture host id.
                            if (MeteorService.Instance.SelectedLocation != null && !string.IsNullOrEmpty(MeteorService.Instance.SelectedLocation.CaptureHostId))
                            {
                                try
                                {
                                    await MeteorService.Instance.AutoStartRecordingSession(this._scenarioName.Value, this._manikinType);
                                    await MeteorService.Instance.ConfigureLocation(MeteorService.Instance.SelectedLocation.LocationId);
                                }
                                catch (Exception ex)
                                {
                                    Log.Error(this, "Error while starting recording in SimCapture", ex);
                                }
                            }
                        }

                        // Re-triggers the start event and marks the recording as started here,
                        // whatever the dialog result.
                        param.Trigger();
                        _recordingStarted = true;
                    }
                    else
                    {
                        // Without a pause event, no dialog is shown and a session is started
                        // directly with the current selected location.
                        _uploadedDataFiles = false;
                        _launchDebrief = false;
                        _uploadedDataFilesCompleted = false;
                        this._manikin.GetParameter("SAPS_debriefFilesLocked").ObjectValue = false;

                        try
                        {
                            await MeteorService.Instance.AutoStartRecordingSession(this._scenarioName.Value, this._manikinType);
                            await MeteorService.Instance.ConfigureLocation(MeteorService.Instance.SelectedLocation.LocationId);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(this, "Error while starting recording in SimCapture", ex);
                        }
                    }
                
                }

                // A debrief event while not recording clears the flag, allowing a later start to
                // auto-start again.
                if ((param != null) && (param.Value) && (param.Name == GoToDebriefing) && (_recordingStarted))
                {
                    _recordingStarted = false;
                }

                return;
            }

            // The value is read here, when the event fires, together with the recording second;
            // the worker thread only reports it.
            var value = parameter.ObjectValue;
            // The work runs off the event thread; the value and second captured above are what it
            // records.
            ThreadUtil.SafeQueueUserWorkItem(() =>
            {
                OnEventParameterValueChangeImpl(parameter, value, recordingSeconds);
            });
        }

        private void PauseEventChanged(object sender, PropertyChangedEventArgs args)
        {
            var param = sender as IParameterAppEventBool;

            var value = param.Value;
        }


        /// <summary>
        /// Turns one event parameter change into a text event and handles pause, resume, stop and
        /// debrief effects. Errors are logged with the parameter name.
        /// </summary>
        private async void OnEventParameterValueChangeImpl(IParameter parameter, Object value, int patTime)
        {
            try
            {
                // A false pause value unpauses the simulation at the captured recording second.
                if (parameter.Name == LorraNia.LleapConfig.PauseSimulationParameterName)
                {
                    if (false.Equals(value))
                    {
                        MeteorService.Instance.UnpauseSimulation(patTime);
                    }
                }

                ParsedParameter parsedParameter;
                // Names not configured get an entry built from the bare name, so a label can still
                // be derived.
                if (!this._parameters.TryGetValue(parameter.Name, out parsedParameter))
                {
                    // unknown param
                    parsedParameter = new ParsedParameter(parameter.Name);
                    this._parameters[parameter.Name] = parsedParameter;
                }

                //has to support showing as an ICD-type message in meteor

                var robotLabel = StringUtil.Coalesce( () => parameter.Description, () => GetFriendlyParameterName(parsedParameter));
                Log.Verbose(this, "Event parameter changed Recording {0} Patient {1} {2} = {3}", patTime, this.PatientTime, robotLabel, value);

                // A "#OnOff" suffix in the configuration overrides the parameter's own data type.
                var variantType = parameter.BaseDataType;
                if (parsedParameter.OverrideVariantType != VariantType.Unknown)
                {
                    variantType = parsedParameter.OverrideVariantType;
                }

                switch (variantType) // not sure if this is the correct way to look at it.. maybe should by parameter.VariantType?
                {
                    case VariantType.Void:
                    case VariantType.Boolean:
                        // Void and Boolean both use the true/false patterns; any value other than
                        // true takes the false pattern.
                        robotLabel = true.Equals(value)
                            ? LorraNia.SR.Lleap.ParamBoolTruePattern(robotLabel)
                            : LorraNia.SR.Lleap.ParamBoolFalsePattern(robotLabel);
                        break;
                    case VariantType.Int32:
                        robotLabel = LorraNia.SR.Lleap.ParamIntPattern(robotLabel, value);
                        break;
                    case VariantType.Double:
                        // Example: 3.14159 becomes "3.1416" and 2 becomes "2.0".
                        var number = Convert.ToDouble(value);
                        robotLabel = LorraNia.SR.Lleap.ParamIntPattern(robotLabel, number.ToString("0.0###"));
                        break;
                    case VariantType.String:
                    case VariantType.StringArray:
                        robotLabel = LorraNia.SR.Lleap.ParamStringPattern(robotLabel, value);
                        break;
                    case VariantType.ObjectArray:
                        robotLabel = LorraNia.SR.Lleap.ParamIntPattern(robotLabel, value);
                        break;
                    default:
                        break;
                }
                
                lock (this._pendingEventLock)
                {
                    // Priority 4, stamped with the recording second captured when the change
                    // fired.
                    this._pendingEvents.Add(new SimEvent { PatientTime = patTime, Text = robotLabel, EventType = SimulationEventType.Event, Priority = 4 });
                }

                //for some reasons, SimCapture does not receive the event to stop the recording, so we do it ourselfs when 
                //the robot sends that it is logging out
                bool isLogoutParameter = parameter.Name == StartedSimulation || parameter.Name == StartSimulation;
                // These checks read parameter.ObjectValue now, not the captured value.
                if (isLogoutParameter)
                {
                    if (true.Equals(parameter.ObjectValue))
                    {
                        if (this._sendAllStatsTimer != null)
                        {
                            // A true start value restarts the five-minute snapshot timer with an
                            // immediate run, then adds a resume annotation and returns.
                            this._sendAllStatsTimer.Change(TimeSpan.Zero, TimeSpan.FromMinutes(5));
                        }

                        await MeteorService.Instance.AddAnnotation("-- Resume");
                        return;
                    }
                }

                if (parameter.Name == GoToDebriefing ||
                    parameter.Name == "Laerdal.Response.Scenario.Stop" ||
                    (isLogoutParameter && false.Equals(parameter.ObjectValue)))
                {

                    //in the case of pause
                    if (isLogoutParameter)
                    {
                        if (false.Equals(parameter.ObjectValue))
                        {
                            await MeteorService.Instance.AddAnnotation("-- Pause");
                            return;
                        }
                    }

                    // Stopping the timer first prevents a snapshot from being taken after the
                    // session ends.
                    if (this._sendAllStatsTimer != null)
                    {
                        this._sendAllStatsTimer.Dispose();
                        this._sendAllStatsTimer = null;
                    }

                    // Flushes on this thread before stopping, so queued values reach the session;
                    // the loop later finds the cleared queues empty.
                    UpdateLoopSendStatistics();
                    UpdateLoopSendEvents();


                    Log.Info(typeof(ManikinService), "Received parameter {0}, stopping Meteor Recording session.", parameter.Name);
                    _recordingStarted = false;
                    // Clears _recordingStarted first, so a later start can auto-start again.
                    await MeteorService.Instance.StopCurrentRecordingSession();

                    if (parameter.Name == GoToDebriefing)
                    {
                        MeteorService.Instance.GoToDebrief();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(this, ex, "Error handling parameter {0}.", parameter.Name);
            }
        }

        // SimMan3G requires 2 prefixes to be removed to get an acceptable friendly name or so infinite look ups just for the sake of getting single digits
        // e.g. Laerdal.Unlabeled.LeftCarotidPulseInt0100
        // e.g. Laerdal.TPS.PressurePeakDisplay => PressurePeakDisplay
        private string GetFriendlyParameterName(ParsedParameter parsedParameter)
        {
			// Adding an if that will short circuit if friendly name and internal name are alreayd titlecased in the config file
			if (parsedParameter.FriendlyName != parsedParameter.InternalName)
			{
				// A friendly name given in the configuration is used as it stands, uncached.
				return parsedParameter.FriendlyName;
			}

			// Derived names are cached by internal name.
			var name = parsedParameter.InternalName;
            string friendlyName;
            // The map is read and written under separate locks, so two threads may both derive the
            // same name; the second write stores the same value.
            lock (this._friendlyParameterNameMap)
            {
                if (this._friendlyParameterNameMap.TryGetValue(name, out friendlyName))
                {
                    return friendlyName;
                }
            }

            // Example: "Laerdal.TPS.Pressure" loses "Laerdal.TPS." here.
            friendlyName = LaerdalPrefixToRemove.Replace(name, ""); // remove family/manufacturer prefix
            // A name containing a space is kept as it is; otherwise the part picked by
            // StringUtil.Right at '.' is title-cased.
            friendlyName = friendlyName.Contains(" ") ? 
                friendlyName : // don't execute TitleCase or it will erase what's been indicated is the correct capitalization of friendly names
                StringUtil.TitleCase(StringUtil.Right(friendlyName, '.'));              // TitleCase to capitalize first letter (it is not always otherwise)
            
            // Stored for every later lookup of this internal name.
            lock (this._friendlyParameterNameMap)
            {
                this._friendlyParameterNameMap[name] = friendlyName;
            }

            return friendlyName;
        }
       
        /// <summary>
        /// Records the changed stat, or its whole related group, into the bucket of the current
        /// recording second.
        /// </summary>
        private void OnParameterValueChange(object sender, PropertyChangedEventArgs e)
        {
            var parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }

            lock (this._statUpdateLock)
            {
                // Read inside the lock so the second matches the bucket written under it.
                var recordingSeconds = MeteorService.Instance.RecordingSeconds;

                if (recordingSeconds < 0)
                {
                    return;
                }

                IList<ParsedParameter> parsedParameters;
                // A parameter outside any group is recorded alone; its name must be a key of
                // _parameters, or the lookup throws.
                if (!this._relatedStats.TryGetValue(parameter.Name, out parsedParameters))
                {
                    parsedParameters = new[] { this._parameters[parameter.Name] };
                }

                RecordStats(recordingSeconds, PatientTime, DateTime.Now, parsedParameters);
            }
        }

        /// <summary>
        /// Starts the five-minute snapshot timer with an immediate first run, replacing any earlier
        /// timer, then unpauses unless the pause parameter reports paused.
        /// </summary>
        private void OnRecordingStarted(object sender, EventArgs e)
        {
            if (this._sendAllStatsTimer != null)
            {
                this._sendAllStatsTimer.Dispose();
            }

            // TimeSpan.Zero runs SendAllStats at once, so every stat has a value at the start of
            // the recording.
            this._sendAllStatsTimer = new Timer(SendAllStats, null, TimeSpan.Zero, TimeSpan.FromMinutes(5));

            // Only a pause parameter that exists and is not true leads to the unpause.
            if ((this._pauseSimulation == null) || true.Equals(this._pauseSimulation.ObjectValue))
            {
                return;
            }

            MeteorService.Instance.UnpauseSimulation(this.PatientTime);
        }

	}

}
