// Stand-in for the host's connection to a manikin: a simulated manikin whose parameters hold
// values and raise ValueChanged when set, whose app events raise Triggered, whose session log
// raises SessionLogChanged for new entries, and whose session files come from a folder. Whoever
// plays the host (a test, the example) drives it through the same object.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using static LaerdalSimulatorAPI.SessionLog;

namespace LaerdalSimulatorAPI
{
    public static class Tools
    {
        private static readonly object Lock = new object();
        private static SimulatedManikin _manikin;

        /// <summary>
        /// The manikin the host is connected to: one per process, made on the first call. Null
        /// arguments take the defaults: type "Simulator" and a session folder under the temporary
        /// folder.
        /// </summary>
        public static IManikin CreateManikin(string manikinType, string sessionFolder)
        {
            lock (Lock)
                return _manikin ?? (_manikin = new SimulatedManikin(manikinType ?? "Simulator",
                    sessionFolder ?? Path.Combine(Path.GetTempPath(), "simulated-manikin", "CurrentSession")));
        }
    }

    public class Parameter : IParameter, IValueChanged
    {
        private object _value;

        public Parameter(string name, VariantType type = VariantType.Unknown, object value = null)
        {
            Name = name;
            BaseDataType = type;
            _value = value;
        }

        public string Name { get; }
        public string Description { get; }
        public VariantType BaseDataType { get; set; }

        public event PropertyChangedEventHandler ValueChanged;

        /// <summary>Setting a different value raises ValueChanged.</summary>
        public object ObjectValue
        {
            get => _value;
            set
            {
                if (Equals(_value, value)) return;
                _value = value;
                ValueChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
            }
        }
    }

    public class ParameterAppValue<T> : Parameter, IParameterAppValue<T>
    {
        public ParameterAppValue(string name) : base(name, VariantType.String, default(T)) { }

        public T Value
        {
            get => (T)ObjectValue;
            set => ObjectValue = value;
        }
    }

    public class ParameterAppEvent : Parameter, IParameterAppEvent
    {
        public ParameterAppEvent(string name) : base(name, VariantType.Void) { }

        public event PropertyChangedEventHandler Triggered;

        /// <summary>The host raises the event.</summary>
        public void Trigger() => Triggered?.Invoke(this, new PropertyChangedEventArgs(Name));
    }

    public class ParameterAppEventBool : Parameter, IParameterAppEventBool
    {
        public ParameterAppEventBool(string name) : base(name, VariantType.Boolean, false) { }

        public bool Value
        {
            get => true.Equals(ObjectValue);
            set => ObjectValue = value;
        }

        public void Trigger() => Value = true;
    }

    public class SimulatedManikin : IManikin
    {
        /// <summary>Names whose parameters are on/off application events.</summary>
        private static readonly string[] BoolEventNames = { "Start Simulation", "Started Simulation", "Pause Simulation", "Go to Debriefing" };

        private readonly Dictionary<string, IParameter> _parameters = new Dictionary<string, IParameter>();
        private readonly Dictionary<string, EventInfo> _eventInfos = new Dictionary<string, EventInfo>();
        private readonly string _manikinType;

        public SimulatedManikin(string manikinType, string sessionFolder)
        {
            _manikinType = manikinType;
            SessionFolder = sessionFolder;
            Directory.CreateDirectory(sessionFolder);
        }

        /// <summary>The folder that holds the current session's files.</summary>
        public string SessionFolder { get; }

        public event EventHandler<SessionLogEventArgs> SessionLogChanged;

        public string GetManikinType() => _manikinType;

        /// <summary>A parameter by name; the simulated manikin has every parameter asked for.</summary>
        public IParameter GetParameter(string name) =>
            Get(name, () => BoolEventNames.Contains(name) ? new ParameterAppEventBool(name) : new Parameter(name));

        public IParameterAppValue<T> GetParameterAppValue<T>(string name) => (IParameterAppValue<T>)Get(name, () => new ParameterAppValue<T>(name));

        public IParameterAppEvent GetParameterAppEvent(string name) => (IParameterAppEvent)Get(name, () => new ParameterAppEvent(name));

        public IParameterAppEventBool GetParameterAppEventBool(string name) => (IParameterAppEventBool)Get(name, () => new ParameterAppEventBool(name));

        private IParameter Get(string name, Func<IParameter> create)
        {
            lock (_parameters)
            {
                if (!_parameters.TryGetValue(name, out var parameter))
                    _parameters[name] = parameter = create();
                return parameter;
            }
        }

        /// <summary>The host registers the values shown with an event id.</summary>
        public void AddEventInfo(string eventId, params string[] values)
        {
            lock (_eventInfos) _eventInfos[eventId] = new EventInfo { EventId = eventId, Values = values };
        }

        public EventInfo[] GetAllKnownEventInfoList()
        {
            lock (_eventInfos) return _eventInfos.Values.ToArray();
        }

        public EventInfo[] GetEventInfoList(string[] eventIds)
        {
            lock (_eventInfos) return eventIds.Where(_eventInfos.ContainsKey).Select(id => _eventInfos[id]).ToArray();
        }

        /// <summary>The host adds entries to the session log, or reloads ones it had.</summary>
        public void AddToSessionLog(bool reloaded, params LogElementType[] entries) =>
            SessionLogChanged?.Invoke(this, new SessionLogEventArgs(entries, reloaded));

        /// <summary>The files of the session folder; "{Session}" names it.</summary>
        public IEnumerable<string> GetFilesInDirectory(string directory, bool recursive) =>
            Directory.GetFiles(SessionFolder, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);

        /// <summary>
        /// Copies a file of the session ("CurrentSession\name") to the local path.
        /// </summary>
        public void DownloadFileAndWait(string manikinPath, string localPath)
        {
            var source = Path.Combine(SessionFolder, manikinPath.Substring(manikinPath.LastIndexOfAny(new[] { '\\', '/' }) + 1));
            if (!File.Exists(source)) throw new ManikinException("No such file on the manikin: " + manikinPath);
            File.Copy(source, localPath, true);
        }
    }
}
