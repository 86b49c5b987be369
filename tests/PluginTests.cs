/*
 * Drives the plug-in against the recording server that PluginHost starts, reaching the service
 * through Meteor. The tests share what PluginHost holds: the config and token files, the
 * registered service and the simulated manikin. Several tests therefore first call
 * EnsureRegistered or StartRecording to reach the state they check. A recording test starts a
 * session, drives the manikin, stops, and then reads what the server stored under that session id.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using IxriLor.MeteorPlugin;
using LaerdalSimulatorAPI;
using LorraNia;
using MeteorClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static LaerdalSimulatorAPI.SessionLog;

namespace Tests
{
    public class PluginTests
    {
        private static MeteorService Meteor => PluginHost.Meteor;

        private static void LoadLocale() => LorraNiaTests.LoadAsThePluginDoes();

        [Fact]
        public void P1_ConfigWithStablePluginIdAndLocaleStrings()
        {
            var server = PluginHost.Server;
            // The PluginId stored in the config file must equal the GUID that
            // PluginConfig.GetDeterministicGuid computes from the machine id, and the loaded
            // config must report that same GUID.
            var stored = (string)JObject.Parse(File.ReadAllText(PluginHost.ConfigPath))["PluginId"];
            Assert.Equal(PluginConfig.GetDeterministicGuid(PluginConfig.GetMachineId()), Guid.Parse(stored));
            Assert.Equal(Guid.Parse(stored), PluginConfig.Instance.PluginGuid);
            Assert.Equal(server.BaseUrl, PluginConfig.Instance.MeteorApiEndpointUrl);
            Assert.True(Directory.Exists(PluginConfig.Instance.DataDirectory));

            LoadLocale();
            Assert.Equal("Video Recording", SR.NotifiableLleap.PluginDisplayName);

            // A Lleap.properties beside the plug-in's DLL wins over the embedded strings.
            var beside = Path.Combine(Path.GetDirectoryName(new Uri(typeof(PluginConfig).Assembly.CodeBase).LocalPath), "Lleap.properties");
            // The file holds a plain entry, a '#' line, and lines starting with '=' that continue
            // the entry above them. The asserts show that the continuation after the '#' line is
            // dropped with it, so the display name stays "Local recording". "At most" plus "
            // {maxInputs}" joins to "At most {maxInputs}", which with 3 gives "At most 3".
            File.WriteAllText(beside, "PluginDisplayName=Local recording\n#OldName=Old\n= recording\nMaxInputsAllowed=At most\n= {maxInputs}\n");
            try
            {
                LoadLocale();
                Assert.Equal("Local recording", SR.NotifiableLleap.PluginDisplayName);
                Assert.Equal("At most 3", SR.Lleap.MaxInputsAllowed(3));
            }
            finally
            {
                // Deleting the file and reloading in finally brings back the embedded strings for
                // later tests, even when an assertion above fails.
                File.Delete(beside);
                LoadLocale();
            }
        }

        [Fact]
        public void P3_RegistrationSavesTheTokenThatALaterStartReadsAndRefreshes()
        {
            var server = PluginHost.Server;
            // Without a token file, LoadSavedToken has nothing to read, so it returns false and
            // leaves the service Unregistered; Result blocks until the task completes.
            File.Delete(PluginConfig.Instance.AppTokenFile);
            Assert.False(Meteor.LoadSavedToken().Result);
            Assert.Equal(MeteorServiceState.Unregistered, Meteor.State);

            PluginHost.Register();
            Assert.Equal(MeteorServiceState.Registered, Meteor.State);
            Assert.Null(Meteor.RegistrationCode);
            Assert.Equal(new[] { "course-1", "course-2" }, Meteor.LiveCourses.Select(c => c.CourseId));
            // The saved token is read back through TokenProtector. The raw file must not show the
            // access key, so the key is only readable after decryption.
            var saved = JsonConvert.DeserializeObject<AppToken>(TokenProtector.DecryptData(PluginConfig.Instance.AppTokenFile));
            Assert.Equal("sim-1", saved.SimulatorId);
            Assert.DoesNotContain(saved.AccessKey, File.ReadAllText(PluginConfig.Instance.AppTokenFile));

            // A later start: the saved token is used, and refreshed once it has expired.
            Assert.True(Meteor.LoadSavedToken().Result);
            // Backdating the expiry by a minute makes the next load take the refresh path. The
            // rewritten file must then hold a different access key and a future expiry, while the
            // state stays Registered.
            saved.ExpireTimestamp = DateTime.UtcNow.AddMinutes(-1);
            TokenProtector.EncryptAndSave(JsonConvert.SerializeObject(saved), PluginConfig.Instance.AppTokenFile);
            Assert.True(Meteor.LoadSavedToken().Result);
            var refreshed = JsonConvert.DeserializeObject<AppToken>(TokenProtector.DecryptData(PluginConfig.Instance.AppTokenFile));
            Assert.NotEqual(saved.AccessKey, refreshed.AccessKey);
            Assert.True(refreshed.ExpireTimestamp > DateTime.UtcNow);
            Assert.Equal(MeteorServiceState.Registered, Meteor.State);
        }

        [Fact]
        public void P4_CaptureHostInputsAreLimitedToTheHostsMaximum()
        {
            PluginHost.EnsureRegistered();
            var inSession = 0;
            // The handler counts CaptureHostInSession raises during location selection. It is
            // removed in finally so that selections made elsewhere do not touch this local.
            EventHandler handler = (s, e) => inSession++;
            Meteor.CaptureHostInSession += handler;
            try { Meteor.SelectLocationWithCaptureNode("loc-1").GetAwaiter().GetResult(); }
            finally { Meteor.CaptureHostInSession -= handler; }

            Assert.Equal("ch-1", Meteor.SelectedLocation.CaptureHostId);
            Assert.Equal(0, inSession);
            var inputs = Meteor.CaptureInputs;
            Assert.Equal(new[] { "Camera 1", "Camera 2", "Patient monitor", "Camera 3" }, inputs.Select(i => i.Name));
            Assert.Equal(new[] { true, true, true, false }, inputs.Select(i => i.IsEnabled));

            // The host allows two inputs: once two are selected the rest are locked.
            inputs[0].IsSelected = inputs[2].IsSelected = true;
            // With inputs 0 and 2 selected, the limit of two is reached: the unselected input 1 is
            // disabled, the selected ones stay enabled, and input 3 stays disabled whatever the
            // count.
            Meteor.HandleCaptureInputsSelection();
            Assert.Equal(new[] { true, false, true, false }, Meteor.CaptureInputs.Select(i => i.IsEnabled));
            inputs[2].IsSelected = false;
            // Dropping input 2 brings the count to one, below the limit, so inputs 1 and 2 are
            // enabled again while input 3 stays off.
            Meteor.HandleCaptureInputsSelection();
            Assert.Equal(new[] { true, true, true, false }, Meteor.CaptureInputs.Select(i => i.IsEnabled));
            Meteor.DisableCaptureInputsSelection();
            Assert.All(Meteor.CaptureInputs, i => Assert.False(i.IsEnabled));
        }

        [Fact]
        public void P5_CourseScenariosAndScenarioByTitle()
        {
            PluginHost.EnsureRegistered();
            Meteor.SelectCourse("course-2").GetAwaiter().GetResult();
            Assert.Equal(new[] { "Shoulder dystocia" }, Meteor.Scenarios.Select(s => s.PrivateTitle));
            // Scenarios are matched by PrivateTitle. An unknown title clears SelectedScenario to
            // null rather than keeping the earlier choice.
            Meteor.SelectScenarios("Shoulder dystocia");
            Assert.Equal("scen-3", Meteor.SelectedScenario.ScenarioId);
            Meteor.SelectScenarios("Unknown");
            Assert.Null(Meteor.SelectedScenario);
        }

        [Fact]
        public void P6_P8_RecordingStartsWithTheSelectionAndStopsWithItsLog()
        {
            var server = PluginHost.Server;
            var started = 0;
            EventHandler handler = (s, e) => started++;
            Meteor.RecordingStarted += handler;
            string sessionId;
            try { sessionId = PluginHost.StartRecording(); }
            finally { Meteor.RecordingStarted -= handler; }

            Assert.Equal(1, started);
            Assert.True(Meteor.Recording);
            Assert.InRange(Meteor.RecordingSeconds, 0, 5);
            var session = server.Session(sessionId);
            Assert.True((bool)session["live"]);
            Assert.Equal("Anaphylaxis", (string)session["title"]);
            Assert.Equal("scen-2", (string)session["scenarioId"]);
            Assert.Equal("org-1", (string)session["organizationId"]);
            // The session stored on the server carries the selected title, scenario, organisation,
            // the capture inputs in selection order, and this simulator's id.
            Assert.Equal(new[] { "in-1", "in-2" }, session["captureInputs"].Select(i => (string)i["captureInputId"]));
            Assert.Equal(new[] { "sim-1" }, session["simulatorIds"].Values<string>());

            Meteor.StopCurrentRecordingSession().GetAwaiter().GetResult();
            Assert.False(Meteor.Recording);
            Assert.Equal(-1, Meteor.RecordingSeconds);
            Assert.False((bool)server.Session(sessionId)["live"]);
            // Stopping keeps the session log locally as <sessionId>_SessionLog.xml in
            // DataDirectory and uploads it under the key SESSION_LOG/SessionLog.xml.
            Assert.True(File.Exists(Path.Combine(PluginConfig.Instance.DataDirectory, sessionId + "_SessionLog.xml")));
            Assert.StartsWith("<session", Encoding.UTF8.GetString(server.Files[sessionId]["SESSION_LOG/SessionLog.xml"]));
        }

        private static LogElementType Entry(ItemChoiceType type, object item) =>
            new LogElementType { LogItem = new LogItemType { ItemElementName = type, Item = item } };

        /// <summary>
        /// Records a session while drive plays the host on the manikin, lets the update loop send
        /// what it queued, stops, and returns the session log the server received.
        /// </summary>
        private static string Record(Action<SimulatedManikin, string> drive)
        {
            var manikinService = PluginHost.ManikinService;
            var sessionId = PluginHost.StartRecording();
            drive(PluginHost.Manikin, sessionId);
            // The 2.5-second pause gives the update loop time to send what the manikin produced
            // before the session is stopped and its log uploaded.
            System.Threading.Thread.Sleep(2500);
            Meteor.StopCurrentRecordingSession().GetAwaiter().GetResult();
            return Encoding.UTF8.GetString(PluginHost.Server.Files[sessionId]["SESSION_LOG/SessionLog.xml"]);
        }

        [Fact]
        public void P7_ValuesEventsAndSessionLogReachTheRecording()
        {
            var server = PluginHost.Server;
            var log = Record((manikin, sessionId) =>
            {
                // A heart rate of 72 shows up in the log as hr="72.00", with two decimals.
                manikin.GetParameter("heartRate").ObjectValue = 72.0;
                manikin.AddEventInfo("Defibrillation", "200 J");
                // Setting EventCountUpdated after AddEventInfo reports the event. Its logged text
                // joins name and info with a space: "Defibrillation 200 J".
                manikin.GetParameter("EventCountUpdated").ObjectValue = "Defibrillation";
                // The call with false adds a correct priority-1 comment and a drug event, whose
                // text "Adrenaline 1 mg" is built from DrugId, Dose and Unit. The call with true
                // must leave "Reloaded" out of the log.
                manikin.AddToSessionLog(false,
                    Entry(ItemChoiceType.comment, new CommentType { Value = "Good compressions", CommentType1 = CorrectnessEnum.correct }),
                    Entry(ItemChoiceType.drugEvent, new DrugEventType { DrugId = "Adrenaline", Dose = "1", Unit = "mg" }));
                manikin.AddToSessionLog(true, Entry(ItemChoiceType.comment, new CommentType { Value = "Reloaded" }));

                // Priority-1 entries also become annotations.
                PluginHost.Wait(() => server.Annotations.TryGetValue(sessionId, out var a) && a.Any(n => (string)n["text"] == "Good compressions"));
                Assert.DoesNotContain(server.Annotations[sessionId], a => (string)a["text"] == "Adrenaline 1 mg");
            });

            Assert.Contains("hr=\"72.00\"", log);
            Assert.Contains("text=\"Defibrillation 200 J\"", log);
            Assert.Contains("text=\"Good compressions\" type=\"Comment\" priority=\"1\" correct=\"True\"", log);
            Assert.Contains("text=\"Adrenaline 1 mg\" type=\"Drug\" priority=\"2\"", log);
            Assert.DoesNotContain("Reloaded", log);
        }

        [Fact]
        public void P7_StatsRecordRelatedGroupsAndBackfillASkippedSecond()
        {
            var second = 0;
            var log = Record((manikin, sessionId) =>
            {
                manikin.GetParameter("DAP").ObjectValue = 80.0;
                manikin.GetParameter("SAP").ObjectValue = 120.0;
                // Waiting for the third second makes sure the second before the SAP change also
                // lies inside the recording.
                PluginHost.Wait(() => Meteor.RecordingSeconds >= 3);
                second = Meteor.RecordingSeconds;
                manikin.GetParameter("SAP").ObjectValue = 130.0;
                // Under a comma culture the values keep the dot.
                var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                // de-DE uses a comma as its decimal separator, yet the stat must still log "3.14",
                // rounded to two decimals with a dot. PatientSeconds 9999 keeps this row apart
                // from the rows of the live parameters.
                try { Meteor.UpdateStatistics(new[] { new SimStatValue { PatientSeconds = 9999, Name = "hr", Value = 3.14159 } }); }
                finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            });

            var stats = System.Xml.Linq.XDocument.Parse(log).Descendants("stat").ToList();
            Assert.Equal("3.14", (string)stats.Single(s => (string)s.Attribute("pat_time") == "9999").Attribute("hr"));
            // SAP's change records its whole group, DAP and MAP with it.
            var changed = stats.Single(s => (string)s.Attribute("pat_time") == second.ToString() && s.Attribute("abpsys") != null);
            Assert.Equal("130.00", (string)changed.Attribute("abpsys"));
            Assert.Equal("80.00", (string)changed.Attribute("abpdia"));
            Assert.NotNull(changed.Attribute("abpmean"));
            // The second before a gap gets the last value again.
            var backfill = stats.Single(s => (string)s.Attribute("pat_time") == (second - 1).ToString());
            Assert.Equal("120.00", (string)backfill.Attribute("abpsys"));
        }

        [Fact]
        public void P9_DebriefFilesAreDownloadedAndTheLogTypesUploaded()
        {
            var server = PluginHost.Server;
            var manikinService = PluginHost.ManikinService;
            var manikin = PluginHost.Manikin;
            var sessionId = PluginHost.StartRecording();
            Meteor.StopCurrentRecordingSession().GetAwaiter().GetResult();
            // Session files that cannot be listed leave them unlocked for a later try.
            Directory.Move(manikin.SessionFolder, manikin.SessionFolder + ".away");
            // The folder is moved back in finally, so the retry below finds it even if the check
            // fails.
            try
            {
                ((ParameterAppEvent)manikin.GetParameterAppEvent("SAPS_debriefFilesReady")).Trigger();
                Assert.Equal(false, manikin.GetParameter("SAPS_debriefFilesLocked").ObjectValue);
            }
            finally { Directory.Move(manikin.SessionFolder + ".away", manikin.SessionFolder); }
            // Each file's text is "<", then its name without dots, then "/>". So EventLog.xml
            // holds "<EventLogxml/>", which the upload check below compares against.
            foreach (var name in new[] { "EventLog.xml", "VitalSignsLog.xml", "DeviceInfo.xml", "playback.xml" })
                File.WriteAllText(Path.Combine(manikin.SessionFolder, name), "<" + name.Replace(".", "") + "/>");

            ((ParameterAppEvent)manikin.GetParameterAppEvent("SAPS_debriefFilesReady")).Trigger();
            PluginHost.Wait(() => false.Equals(manikin.GetParameter("SAPS_debriefFilesLocked").ObjectValue));

            var files = server.Files[sessionId];
            Assert.Equal("<EventLogxml/>", Encoding.UTF8.GetString(files.Single(f => f.Key.EndsWith("/EventLog.xml")).Value));
            Assert.Contains(files.Keys, k => k.EndsWith("/VitalSignsLog.xml"));
            // Only EventLog and VitalSignsLog are uploaded and DeviceInfo and playback are left
            // out; EventLog is also kept in DataDirectory under the session id.
            Assert.DoesNotContain(files.Keys, k => k.Contains("DeviceInfo") || k.Contains("playback"));
            Assert.True(File.Exists(Path.Combine(PluginConfig.Instance.DataDirectory, sessionId + "_EventLog.xml")));
        }

        [Fact]
        public void P10_CloseEndsTheUpdateThread()
        {
            var sessionId = PluginHost.StartRecording();
            // A second ManikinService is opened on the same manikin so its private update thread
            // and pending list can be read by reflection. Renaming _updateThread or _pendingEvents
            // makes these lookups return null.
            var service = new ManikinService(PluginHost.Manikin);
            var thread = (System.Threading.Thread)typeof(ManikinService).GetField("_updateThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);
            Assert.True(thread.IsAlive);
            // What is still queued at close is sent.
            var pending = (System.Collections.Generic.IList<SimEvent>)typeof(ManikinService).GetField("_pendingEvents", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);
            // An event placed straight into the pending list must still be sent by PrepareToClose,
            // which must also end the thread before it returns.
            pending.Add(new SimEvent { PatientTime = 1, Text = "Queued at close" });
            service.PrepareToClose();
            Assert.False(thread.IsAlive);
            Meteor.StopCurrentRecordingSession().GetAwaiter().GetResult();
            Assert.Contains("Queued at close", Encoding.UTF8.GetString(PluginHost.Server.Files[sessionId]["SESSION_LOG/SessionLog.xml"]));
        }

        [Fact]
        public void ErrorsSetMessagesAndState()
        {
            PluginHost.EnsureRegistered();
            // An unknown course throws a ClientException or a subtype and leaves an ErrorMessage
            // with the documented-error prefix; the next successful call clears it to null.
            Assert.ThrowsAny<ClientException>(() => Meteor.SelectCourse("no-course").GetAwaiter().GetResult());
            Assert.StartsWith("A documented error occurred: ", Meteor.ErrorMessage);
            Meteor.SelectCourse("course-1").GetAwaiter().GetResult();
            Assert.Null(Meteor.ErrorMessage);

            // A refused token: the saved one cannot be refreshed.
            var refused = new AppToken("bogus", "bogus", 60, "sim-1", null) { ExpireTimestamp = DateTime.UtcNow.AddMinutes(-1) };
            // A token with bogus keys and a past expiry forces a refresh that the server refuses.
            // Loading then fails, the state becomes Unauthorized, and the message comes from the
            // plug-in's resources.
            TokenProtector.EncryptAndSave(JsonConvert.SerializeObject(refused), PluginConfig.Instance.AppTokenFile);
            Assert.False(Meteor.LoadSavedToken().Result);
            Assert.Equal(MeteorServiceState.Unauthorized, Meteor.State);
            Assert.Equal(IxriLor.MeteorPlugin.Properties.Resources.UnauthorizedErrorMessage, Meteor.ErrorMessage);
        }
    }
}
