using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxriLor.MeteorPlugin.Util;
using MeteorClient;
using MeteorClient.JsonModels;
using Newtonsoft.Json;
using Resources = IxriLor.MeteorPlugin.Properties.Resources;

namespace IxriLor.MeteorPlugin
{
    /// <summary>
    /// The plug-in's hub between Plugin, ManikinService, the views and the recording server: it
    /// registers the plug-in, keeps the selected capture host, inputs, course and scenario, starts
    /// and stops the recording and sends the session's data. It holds no WPF types, so it runs
    /// wherever the plug-in's logic does.
    /// </summary>
    public class MeteorService : PropertyChangedBase
    {
        private static readonly Lazy<MeteorService> LazyInstance = new Lazy<MeteorService>(() => new MeteorService(), LazyThreadSafetyMode.ExecutionAndPublication);

        public static MeteorService Instance => LazyInstance.Value;

        /// <summary>Used when the capture host does not give its own limit.</summary>
        private const int DefaultMaxInputs = 4;
        private static readonly TimeSpan RegistrationPollInterval = TimeSpan.FromSeconds(2);

        private readonly Lazy<IMeteorClient> _client = new Lazy<IMeteorClient>(() =>
            MeteorClientFactory.GetRestFulClient(PluginConfig.Instance.PluginGuid.ToString(), PluginConfig.Instance.MeteorApiEndpointUrl));
        private readonly SimulatorEventsHandler _eventsHandler = new SimulatorEventsHandler();
        private AppToken _appToken;
        private DateTime? _recordingStart;
        private string _debriefOpenedFor;

        private MeteorServiceState _state;
        private string _registrationCode;
        private string _errorMessage;
        private bool _recording;
        private LocationCaptureHost _selectedLocation;
        private List<LocationCaptureHost> _locationCaptureHosts = new List<LocationCaptureHost>();
        private List<CaptureInput> _captureInputs = new List<CaptureInput>();
        private List<LiveCourse> _liveCourses = new List<LiveCourse>();
        private List<LiveScenario> _scenarios = new List<LiveScenario>();
        private LiveScenario _selectedScenario;

        private MeteorService()
        {
        }

        public event EventHandler RecordingStarted;
        public event EventHandler CaptureHostInUse;
        public event EventHandler CaptureHostInSession;

        private IMeteorClient Client => _client.Value;

        public MeteorServiceState State { get => _state; private set => SetField(ref _state, value, () => State); }

        /// <summary>The code the user approves on the recording server while registering.</summary>
        public string RegistrationCode { get => _registrationCode; private set => SetField(ref _registrationCode, value, () => RegistrationCode); }

        /// <summary>The text for the failure of the last call, or null after a call succeeded.</summary>
        public string ErrorMessage { get => _errorMessage; private set => SetField(ref _errorMessage, value, () => ErrorMessage); }

        public bool Recording { get => _recording; private set => SetField(ref _recording, value, () => Recording); }

        /// <summary>Whole seconds since the recording started; -1 when none is running.</summary>
        public int RecordingSeconds => _recordingStart == null ? -1 : (int)(DateTime.UtcNow - _recordingStart.Value).TotalSeconds;

        public LocationCaptureHost SelectedLocation { get => _selectedLocation; set => SetField(ref _selectedLocation, value, () => SelectedLocation); }

        public List<LocationCaptureHost> LocationCaptureHosts { get => _locationCaptureHosts; private set => SetField(ref _locationCaptureHosts, value, () => LocationCaptureHosts); }

        public List<CaptureInput> CaptureInputs { get => _captureInputs; private set => SetField(ref _captureInputs, value, () => CaptureInputs); }

        public List<LiveCourse> LiveCourses { get => _liveCourses; private set => SetField(ref _liveCourses, value, () => LiveCourses); }

        public List<LiveScenario> Scenarios { get => _scenarios; private set => SetField(ref _scenarios, value, () => Scenarios); }

        public LiveScenario SelectedScenario { get => _selectedScenario; private set => SetField(ref _selectedScenario, value, () => SelectedScenario); }

        /// <summary>The session of the last recording started on the selected capture host.</summary>
        private string SessionId => SelectedLocation?.CaptureHost?.Sessions?.FirstOrDefault()?.SessionId;

        #region Registration

        /// <summary>
        /// Reads back the token saved by an earlier registration, refreshing it when it has
        /// expired, and lists locations and courses. Returns whether the plug-in is registered.
        /// </summary>
        public async Task<bool> LoadSavedToken()
        {
            if (!File.Exists(PluginConfig.Instance.AppTokenFile))
            {
                State = MeteorServiceState.Unregistered;
                return false;
            }

            try
            {
                var token = JsonConvert.DeserializeObject<AppToken>(TokenProtector.DecryptData(PluginConfig.Instance.AppTokenFile));
                Client.UpdateAppToken(token);
                if (token.ExpireTimestamp <= DateTime.UtcNow)
                {
                    token = await Call(c => c.RefreshToken());
                    TokenProtector.EncryptAndSave(JsonConvert.SerializeObject(token), PluginConfig.Instance.AppTokenFile);
                }
                _appToken = token;
                State = MeteorServiceState.Registered;
            }
            catch (Exception ex)
            {
                Log.Error(this, "The saved token could not be used.", ex);
                if (State != MeteorServiceState.Unauthorized) State = MeteorServiceState.Unregistered;
                return false;
            }

            await RefreshLists();
            return true;
        }

        /// <summary>
        /// Asks the server for a registration code, shows it in RegistrationCode and waits until
        /// the code is approved on the server; the token is then saved encrypted and used.
        /// </summary>
        public async Task Register(CancellationToken cancellationToken = default(CancellationToken))
        {
            var pluginId = PluginConfig.Instance.PluginGuid.ToString();
            RegistrationCode = await Call(c => c.GetRegistrationToken(pluginId, cancellationToken));
            if (RegistrationCode == null)
            {
                // An unexpected answer carries no code, so there is nothing to wait for.
                ErrorMessage = Resources.GetRegistrationTokenBadDataErrorMessage;
                return;
            }

            AppToken token;
            while ((token = await Client.GetAccessToken(pluginId, RegistrationCode, cancellationToken)) == null)
            {
                await Task.Delay(RegistrationPollInterval, cancellationToken);
            }

            TokenProtector.EncryptAndSave(JsonConvert.SerializeObject(token), PluginConfig.Instance.AppTokenFile);
            Client.UpdateAppToken(token);
            _appToken = token;
            RegistrationCode = null;
            State = MeteorServiceState.Registered;
            await RefreshLists();
        }

        /// <summary>Lists the locations with capture hosts and the live courses.</summary>
        public async Task RefreshLists()
        {
            LocationCaptureHosts = await Call(c => c.GetLocationCaptureHosts()) ?? new List<LocationCaptureHost>();
            LiveCourses = await Call(c => c.GetLiveCourses(PluginConfig.Instance.PluginGuid.ToString())) ?? new List<LiveCourse>();
        }

        #endregion

        #region Capture host and inputs

        public async Task SelectLocationWithCaptureNode(string locationId)
        {
            if (LocationCaptureHosts.Count == 0) await RefreshLists();
            SelectedLocation = LocationCaptureHosts.FirstOrDefault(l => l.LocationId == locationId);
            if (SelectedLocation == null) return;
            await ConfigureLocation(locationId);
            await ListInputsAsync();
        }

        public async Task ConfigureLocation(string locationId)
        {
            var location = SelectedLocation;
            location.CaptureHost = await Call(c => c.ConfigureLocation(locationId, location.LocationUrl));
            OnPropertyChanged(() => SelectedLocation);

            if (location.CaptureHost.Sessions != null && location.CaptureHost.Sessions.Any(s => s.Live))
                CaptureHostInSession?.Invoke(this, EventArgs.Empty);
            else if (location.CaptureHost.InUse)
                CaptureHostInUse?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Lists the selected capture host's inputs; it returns before they arrive.</summary>
        public void ListInputs()
        {
            ListInputsAsync().ContinueWith(t => Log.Error(this, "Listing capture inputs failed.", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        private async Task ListInputsAsync()
        {
            var location = SelectedLocation;
            var inputs = await Call(c => c.GetCaptureInputs(location.CaptureHostId, location.LocationUrl));
            CaptureInputs = inputs.Select(i => new CaptureInput(i.CaptureInputId,
                i.Channels?.FirstOrDefault()?.Configuration?.DisplayName ?? i.CaptureInputId, i.VideoStatus, i.AudioStatus, false)).ToList();
        }

        /// <summary>
        /// Once as many inputs are selected as the capture host allows, the others are disabled;
        /// below that, every input whose video is ready is enabled.
        /// </summary>
        public void HandleCaptureInputsSelection()
        {
            var maxInputs = (int?)SelectedLocation?.CaptureHost?.CaptureNode?.RecorderConfig?.MaxInputsAllowed ?? DefaultMaxInputs;
            var full = CaptureInputs.Count(i => i.IsSelected) >= maxInputs;
            foreach (var input in CaptureInputs)
                input.IsEnabled = full ? input.IsSelected : input.VideoStatus == "ready";
            CaptureInputs = CaptureInputs.ToList();
        }

        public void DisableCaptureInputsSelection()
        {
            foreach (var input in CaptureInputs)
                input.IsEnabled = false;
            CaptureInputs = CaptureInputs.ToList();
        }

        #endregion

        #region Course and scenario

        public async Task SelectCourse(string courseId)
        {
            Scenarios = await Call(c => c.GetLiveScenariosByCourse(courseId)) ?? new List<LiveScenario>();
            SelectedScenario = null;
        }

        public void SelectScenarios(string privateTitle)
        {
            SelectedScenario = Scenarios.FirstOrDefault(s => s.PrivateTitle == privateTitle);
        }

        #endregion

        #region Recording

        /// <summary>
        /// Starts recording the selected inputs on the selected capture host, titled with the
        /// scenario's name (or the manikin type when there is none).
        /// </summary>
        public async Task AutoStartRecordingSession(string scenarioName, string manikinType)
        {
            var location = SelectedLocation;
            var scenario = SelectedScenario ?? Scenarios.FirstOrDefault(s => s.PrivateTitle == scenarioName);
            var liveStart = new LiveStart(
                string.IsNullOrEmpty(scenarioName) ? manikinType : scenarioName,
                _appToken?.OrganizationId,
                CaptureInputs.Where(i => i.IsSelected).Select(i => new LiveStartCaptureInput(i.CaptureInputId)).ToList(),
                scenario?.ScenarioId,
                location.LocationId,
                _appToken?.SimulatorId == null ? null : new List<string> { _appToken.SimulatorId });

            location.CaptureHost = await Call(c => c.StartRecording(location.CaptureHostId, liveStart, location.LocationUrl));
            OnPropertyChanged(() => SelectedLocation);

            _eventsHandler.SessionLogWriter = new SessionLogWriter(PluginConfig.Instance.PluginGuid.ToString());
            _recordingStart = DateTime.UtcNow;
            _debriefOpenedFor = null;
            Recording = true;
            RecordingStarted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stops the recording on the capture host, then writes the session's log into the data
        /// folder and sends it to the session.
        /// </summary>
        public async Task StopCurrentRecordingSession()
        {
            var location = SelectedLocation;
            if (location == null) return;
            await Call(c => c.StopRecording(location.CaptureHostId, location.LocationUrl));
            _recordingStart = null;
            Recording = false;

            var sessionId = SessionId;
            if (_eventsHandler.SessionLogWriter == null || sessionId == null) return;
            var logFile = Path.Combine(PluginConfig.Instance.DataDirectory, sessionId + "_SessionLog.xml");
            _eventsHandler.SessionLogWriter.WriteToFile(logFile);
            await UploadDataFile(logFile, "SessionLog.xml", "SESSION_LOG");
        }

        public void UpdateStatistics(IEnumerable<SimStatValue> stats) => _eventsHandler.UpdateStatistics(stats);

        public void TriggerEvents(IEnumerable<SimEvent> events) => _eventsHandler.TriggerEvents(events);

        /// <summary>Annotates the recording at the current second; failures are only logged.</summary>
        public Task AddAnnotation(string text) => AddAnnotation(text, RecordingSeconds);

        private async Task AddAnnotation(string text, int offsetSeconds)
        {
            try
            {
                var sessionId = SessionId;
                if (sessionId == null) return;
                using (await Client.AddAnnotation(sessionId, text, offsetSeconds)) { }
            }
            catch (Exception ex)
            {
                Log.Error(this, "Adding the annotation '" + text + "' failed.", ex);
            }
        }

        /// <summary>
        /// The recording runs on from that second; the server has no call for it, so it is marked
        /// with an annotation there.
        /// </summary>
        public void UnpauseSimulation(int seconds)
        {
            _ = AddAnnotation("-- Resume", seconds);
        }

        public async Task UploadDataFile(string filePath, string fileName, string dataFileType)
        {
            var sessionId = SessionId;
            using (var stream = File.OpenRead(filePath))
                await Call(c => c.UploadApplicationData(sessionId, fileName, dataFileType, stream));
        }

        /// <summary>Opens the session's debrief in the web interface, once per session.</summary>
        public void GoToDebrief()
        {
            var sessionId = SessionId;
            if (sessionId == null || sessionId == _debriefOpenedFor) return;
            _debriefOpenedFor = sessionId;

            var uri = (string.IsNullOrEmpty(_appToken?.UserInterfaceUri) ? PluginConfig.Instance.MeteorUiEndpointUrl : _appToken.UserInterfaceUri)
                .TrimEnd('/') + "/sessions/" + sessionId;
            try
            {
                Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Log.Error(this, "Opening the debrief at " + uri + " failed.", ex);
            }
        }

        #endregion

        #region Errors

        /// <summary>
        /// Runs a client call; a failure sets ErrorMessage (and State for a refused token), is
        /// logged and is thrown on.
        /// </summary>
        private async Task<T> Call<T>(Func<IMeteorClient, Task<T>> call)
        {
            try
            {
                var result = await call(Client);
                ErrorMessage = null;
                return result;
            }
            catch (Exception ex)
            {
                if (ex is ClientUnauthorizedException) State = MeteorServiceState.Unauthorized;
                ErrorMessage = ErrorMessageFor(ex);
                Log.Error(this, "Call to the recording server failed.", ex);
                throw;
            }
        }

        /// <summary>The Properties.Resources text for the exception a call ended in.</summary>
        private static string ErrorMessageFor(Exception ex)
        {
            switch (ex)
            {
                case ClientUnauthorizedException _: return Resources.UnauthorizedErrorMessage;
                case ClientForbiddenException _: return Resources.ClientForbiddenErrorMessage;
                case ServerUnreachableException _: return Resources.ServerUnreachableErrorMessage;
                case ClientException _ when ex.InnerException is TaskCanceledException: return Resources.TaskCancelledErrorMessage;
                case ClientException _ when ex.InnerException is JsonException: return Resources.JsonErrorMessage;
                case ClientException _ when ex.InnerException is InvalidOperationException && ex.InnerException.Message == "User not logged in":
                    return Resources.InvalidOperationErrorMessage;
                default: return string.Format(Resources.GeneralErrorMessage, ex.Message);
            }
        }

        #endregion
    }
}
