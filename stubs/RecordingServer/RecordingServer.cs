// Stand-in for the video recording server that 003_MeteorClient calls. It is not the real server:
// a small HttpListener on 127.0.0.1 that serves every path the client requests, from the data file
// beside it, keeping registrations, tokens, recordings, annotations and uploads in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.RecordingServer
{
    public class RecordingServer : IDisposable
    {
        private class Registration { public string PluginId; public string Code; public bool Approved; }
        private class Token { public string PluginId; public string RefreshKey; public DateTime Expires; }

        private readonly object _lock = new object();
        private readonly HttpListener _listener = new HttpListener();
        private readonly JObject _data;
        private readonly List<Registration> _registrations = new List<Registration>();
        private readonly Dictionary<string, Token> _accessKeys = new Dictionary<string, Token>();
        private readonly Dictionary<string, JObject> _sessions = new Dictionary<string, JObject>();
        private readonly Dictionary<string, string> _defaultHostSessions = new Dictionary<string, string>();
        private readonly Random _random = new Random();
        private int _nextSession;

        public RecordingServer(int port, string dataFile, int tokenLifetimeSeconds = 3600)
        {
            BaseUrl = "http://127.0.0.1:" + port;
            TokenLifetimeSeconds = tokenLifetimeSeconds;
            _data = JObject.Parse(File.ReadAllText(dataFile));
            _listener.Prefixes.Add(BaseUrl + "/");
        }

        public string BaseUrl { get; }
        public int TokenLifetimeSeconds { get; set; }

        /// <summary>Annotations by session id, in the order they came.</summary>
        public Dictionary<string, List<JObject>> Annotations { get; } = new Dictionary<string, List<JObject>>();

        /// <summary>Uploaded files by session id, keyed "type/name".</summary>
        public Dictionary<string, Dictionary<string, byte[]>> Files { get; } = new Dictionary<string, Dictionary<string, byte[]>>();

        public event Action<string> Log;

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "RecordingServer" }.Start();
        }

        public void Dispose()
        {
            try { _listener.Close(); } catch (ObjectDisposedException) { }
        }

        /// <summary>Approves a registration code, as a user does on the server's web page.</summary>
        public bool Approve(string code)
        {
            lock (_lock)
            {
                var registration = _registrations.FirstOrDefault(r => r.Code == code?.Trim());
                if (registration != null) registration.Approved = true;
                return registration != null;
            }
        }

        /// <summary>A recorded session as the server keeps it, or null.</summary>
        public JObject Session(string sessionId)
        {
            lock (_lock) return _sessions.TryGetValue(sessionId, out var s) ? (JObject)s.DeepClone() : null;
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            int status;
            string body;
            try
            {
                byte[] content;
                using (var memory = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(memory);
                    content = memory.ToArray();
                }
                lock (_lock)
                {
                    (status, body) = Route(context.Request.HttpMethod, context.Request.Url.AbsolutePath.TrimEnd('/'),
                        context.Request.Headers["token"], context.Request.Headers["application-id"], content);
                }
            }
            catch (Exception ex)
            {
                (status, body) = (500, JsonConvert.SerializeObject(ex.Message));
            }
            Log?.Invoke($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} -> {status}");
            try
            {
                var bytes = Encoding.UTF8.GetBytes(body ?? "");
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception ex) when (ex is ObjectDisposedException || ex is HttpListenerException || ex is IOException)
            {
                // The listener already answered (for example 411 to a POST without a length) or
                // the client went away.
            }
        }

        private static (int, string) Json(object value) => (200, JsonConvert.SerializeObject(value));

        private (int, string) Route(string method, string path, string token, string applicationId, byte[] content)
        {
            var parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 0 && parts[0] == "external") parts = parts.Skip(1).ToArray();

            // Registration: no token is needed.
            if (parts.Length >= 4 && parts[0] == "api" && parts[1] == "auth" && parts[2] == "applications" && method == "POST")
                return Register(parts, token);

            if (token == null || !_accessKeys.TryGetValue(token, out var owner) || owner.Expires < DateTime.UtcNow)
                return (401, JsonConvert.SerializeObject("invalid or expired token"));
            if (applicationId != owner.PluginId)
                return (403, JsonConvert.SerializeObject("application not allowed for this token"));

            var key = method + " " + string.Join("/", parts.Select((p, i) => i > 0 && parts[i - 1] != "api" && IsId(p) ? "*" : p));
            switch (key)
            {
                case "GET organizations": return Json(_data["organizations"]);
                case "GET locations": return Json(_data["locations"]);
                case "GET use/profile": return Json(_data["user"]);
                case "GET live": return Json(HostsArray().Select(LocationHost));
                case "GET live/courses":
                    return Json(((JArray)_data["courses"]).Select(c => { var o = (JObject)c.DeepClone(); o.Remove("scenarios"); return o; }));
                case "GET live/scenarios": return Json(_data["scenarios"]);
                case "GET live/courses/*/items/scenarios":
                    var course = ((JArray)_data["courses"]).FirstOrDefault(c => (string)c["courseId"] == parts[2]);
                    if (course == null) return (404, JsonConvert.SerializeObject("no such course"));
                    var ids = course["scenarios"].Values<string>().ToList();
                    return Json(((JArray)_data["scenarios"]).Where(s => ids.Contains((string)s["scenarioId"])));
                case "GET live/*": return WithHost(parts[1], host => Json(CaptureHost(host)));
                case "GET live/*/captureinputs": return WithHost(parts[1], host => Json(host["captureNode"]["captureInputs"]));
                case "POST live/*/start": return WithHost(parts[1], host => StartOnHost(host, JObject.Parse(Encoding.UTF8.GetString(content))));
                case "GET live/*/stop": return WithHost(parts[1], StopOnHost);
                case "POST api/live/start": return StartDefault(token, JObject.Parse(Encoding.UTF8.GetString(content)));
                case "POST api/live/stop":
                    if (!_defaultHostSessions.TryGetValue(token, out var hostId)) return (409, JsonConvert.SerializeObject("no session started"));
                    _defaultHostSessions.Remove(token);
                    return WithHost(hostId, StopOnHost);
                case "POST api/sessions/*/annotations":
                    if (!_sessions.ContainsKey(parts[2])) return (404, JsonConvert.SerializeObject("no such session"));
                    var annotation = JObject.Parse(Encoding.UTF8.GetString(content));
                    if (annotation["text"] == null) return (400, JsonConvert.SerializeObject("text is required"));
                    if (!Annotations.ContainsKey(parts[2])) Annotations[parts[2]] = new List<JObject>();
                    Annotations[parts[2]].Add(annotation);
                    return Json(annotation);
                case "POST api/sessions/*/application-file/*/*":
                    if (!_sessions.ContainsKey(parts[2])) return (404, JsonConvert.SerializeObject("no such session"));
                    if (!Files.ContainsKey(parts[2])) Files[parts[2]] = new Dictionary<string, byte[]>();
                    Files[parts[2]][parts[4] + "/" + parts[5]] = content;
                    return Json(content.Length);
            }
            return (404, JsonConvert.SerializeObject("no such path: " + path));
        }

        /// <summary>Path segments that name records rather than fixed words.</summary>
        private bool IsId(string segment) =>
            !new[] { "profile", "live", "courses", "items", "scenarios", "captureinputs", "start", "stop", "sessions", "annotations", "application-file" }.Contains(segment);

        private (int, string) Register(string[] parts, string token)
        {
            var pluginId = parts[3];
            if (parts.Length == 4)
            {
                if (!Guid.TryParse(pluginId, out _)) return (422, JsonConvert.SerializeObject("the application id must be a GUID"));
                var registration = new Registration { PluginId = pluginId, Code = _random.Next(100000, 1000000).ToString() };
                _registrations.Add(registration);
                Log?.Invoke($"registration code {registration.Code} issued for application {pluginId}; type it here to approve it");
                return Json(registration.Code);
            }
            if (parts.Length == 6 && parts[4] == "token")
            {
                var registration = _registrations.FirstOrDefault(r => r.Code == parts[5] && r.PluginId == pluginId);
                if (registration == null) return (404, JsonConvert.SerializeObject("unknown registration code"));
                if (!registration.Approved) return (401, JsonConvert.SerializeObject("registration not approved yet"));
                _registrations.Remove(registration);
                var access = NewAccessKey(new Token { PluginId = pluginId, RefreshKey = Guid.NewGuid().ToString("N") });
                return Json(new
                {
                    accessKey = access,
                    refreshToken = _accessKeys[access].RefreshKey,
                    expireIn = TokenLifetimeSeconds,
                    simulatorId = (string)_data["simulatorId"],
                    userInterfaceUri = BaseUrl + "/ui",
                    organizationId = (string)_data["user"]["organizationId"],
                    apiUrl = BaseUrl
                });
            }
            if (parts.Length == 5 && parts[4] == "refreshToken")
            {
                var entry = _accessKeys.FirstOrDefault(kv => kv.Value.RefreshKey == token && kv.Value.PluginId == pluginId);
                if (entry.Value == null) return (401, JsonConvert.SerializeObject("unknown refresh token"));
                _accessKeys.Remove(entry.Key);
                return Json(new { accessKey = NewAccessKey(entry.Value), expireIn = TokenLifetimeSeconds });
            }
            return (404, JsonConvert.SerializeObject("no such path"));
        }

        private string NewAccessKey(Token token)
        {
            var key = Guid.NewGuid().ToString("N");
            token.Expires = DateTime.UtcNow.AddSeconds(TokenLifetimeSeconds);
            _accessKeys[key] = token;
            return key;
        }

        private IEnumerable<JObject> HostsArray() => ((JArray)_data["captureHosts"]).Cast<JObject>();

        /// <summary>A capture host named by its own id or by its location's id.</summary>
        private (int, string) WithHost(string id, Func<JObject, (int, string)> action)
        {
            var host = HostsArray().FirstOrDefault(h => (string)h["captureHostId"] == id || (string)h["locationId"] == id);
            return host == null ? (404, JsonConvert.SerializeObject("no such capture host or location")) : action(host);
        }

        private JArray HostSessions(JObject host) => (JArray)(host["sessions"] ?? (host["sessions"] = new JArray()));

        private bool InUse(JObject host) => HostSessions(host).Any(s => (bool)s["live"]);

        private JObject CaptureHost(JObject host) => new JObject
        {
            ["captureHostId"] = host["captureHostId"],
            ["captureNodeId"] = host["captureNodeId"],
            ["captureNode"] = host["captureNode"],
            ["inUse"] = InUse(host),
            ["sessions"] = HostSessions(host)
        };

        private JObject LocationHost(JObject host)
        {
            var result = CaptureHost(host);
            result["name"] = host["name"];
            result["active"] = host["active"];
            result["locationId"] = host["locationId"];
            result["locationUrl"] = BaseUrl;
            result["location"] = ((JArray)_data["locations"]).FirstOrDefault(l => (string)l["locationId"] == (string)host["locationId"]);
            var live = HostSessions(host).FirstOrDefault(s => (bool)s["live"]);
            if (live != null) result["session"] = live;
            return result;
        }

        private (int, string) StartOnHost(JObject host, JObject start)
        {
            if (InUse(host)) return (409, JsonConvert.SerializeObject("capture host is in use"));
            if (start["title"] == null || start["organizationId"] == null || !(start["captureInputs"] is JArray inputs))
                return (400, JsonConvert.SerializeObject("title, organizationId and captureInputs are required"));
            var known = host["captureNode"]["captureInputs"].Select(i => (string)i["captureInputId"]).ToList();
            var unknown = inputs.Select(i => (string)i["captureInputId"]).Where(i => !known.Contains(i)).ToList();
            if (unknown.Count > 0) return (422, JsonConvert.SerializeObject("unknown capture inputs: " + string.Join(", ", unknown)));
            NewSession(host, start);
            return Json(CaptureHost(host));
        }

        private (int, string) StartDefault(string token, JObject start)
        {
            if (start["title"] == null || start["organizationId"] == null)
                return (400, JsonConvert.SerializeObject("title and organizationId are required"));
            var host = HostsArray().FirstOrDefault(h => !InUse(h));
            if (host == null) return (409, JsonConvert.SerializeObject("every capture host is in use"));
            start["captureInputs"] = new JArray(host["captureNode"]["captureInputs"].Select(i => new JObject { ["captureInputId"] = i["captureInputId"] }));
            var session = NewSession(host, start);
            _defaultHostSessions[token] = (string)host["captureHostId"];
            return Json(new { sessionId = (string)session["sessionId"], isRecording = true });
        }

        private JObject NewSession(JObject host, JObject start)
        {
            var id = "session-" + Interlocked.Increment(ref _nextSession);
            var session = new JObject
            {
                ["sessionId"] = id,
                ["recordingId"] = "recording-" + _nextSession,
                ["title"] = start["title"],
                ["live"] = true,
                ["inUse"] = true,
                ["startTs"] = DateTime.UtcNow,
                ["organizationId"] = start["organizationId"],
                ["scenarioId"] = start["scenarioId"],
                ["locationId"] = start["locationId"] ?? host["locationId"],
                ["simulatorIds"] = start["simulatorIds"] ?? (start["simulatorId"] != null ? new JArray(start["simulatorId"]) : null),
                ["captureInputs"] = start["captureInputs"],
            };
            HostSessions(host).Insert(0, session);
            _sessions[id] = session;
            return session;
        }

        private (int, string) StopOnHost(JObject host)
        {
            var live = HostSessions(host).FirstOrDefault(s => (bool)s["live"]);
            if (live == null) return (409, JsonConvert.SerializeObject("capture host is not recording"));
            live["live"] = false;
            live["inUse"] = false;
            live["endTs"] = DateTime.UtcNow;
            return Json(CaptureHost(host));
        }
    }
}
