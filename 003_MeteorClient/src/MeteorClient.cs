/*
 * Wraps a remote REST service for live capture and recording: it gets and refreshes an access
 * token, lists courses, locations, organizations, scenarios and capture hosts, starts and stops
 * recordings, uploads session files and adds annotations. Every call except the two token requests
 * first needs a stored AppToken, set by a successful GetAccessToken or by UpdateAppToken, and
 * RefreshToken renews that same object in place. Requests go to one of two base URLs: the
 * registration base given to the constructor, or an API base that an AppToken's ApiUrl can
 * replace. Most failures go to HandleRestClientExceptions, which turns them into the library's own
 * exception types chosen by exception kind and status code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using MeteorClient.JsonModels;
using Microsoft.Rest;
using Microsoft.Rest.Serialization;
using Newtonsoft.Json;

namespace MeteorClient
{
    /// <summary>
    /// Each request uses a fresh HttpClient that is disposed when the call ends. Most authenticated
    /// requests carry the access key in a "token" header and a plugin id in an "application-id"
    /// header. Methods differ in how a non-200 reply is reported: most wrap it in an
    /// HttpOperationException so that its status code decides the thrown type.
    /// GetRegistrationToken, GetAccessToken, GetUserProfile, GetLiveScenarios, StopRecordingSession
    /// and UploadApplicationData instead answer with null, an empty list or false.
    /// </summary>
    internal class MeteorClient : IMeteorClient
    {
        /// <summary>
        /// Null until GetAccessToken succeeds or UpdateAppToken is called; every method except
        /// GetRegistrationToken and GetAccessToken checks it before building a request.
        /// </summary>
        private AppToken _appToken;
        /// <summary>
        /// Sent as the application-id header on most calls and placed in the refresh URL;
        /// GetLiveCourses and GetLocations send their own pluginId argument instead.
        /// </summary>
        private string _pluginId;
        /// <summary>
        /// Set only by the constructor; auth, profile, course, location, organization, scenario and
        /// capture-host calls are built on it.
        /// </summary>
        private string _registrationBaseUrl;
        /// <summary>
        /// Starts equal to the constructor's url and is replaced by UpdateAppToken when the token
        /// has an ApiUrl; StartDefaultCaptureHost, StopRecordingSession, UploadApplicationData and
        /// AddAnnotation are built on it.
        /// </summary>
        private string _baseUrl;

        /// <summary>
        /// Used to write the request bodies in StartRecording, StartDefaultCaptureHost and
        /// AddAnnotation: indented JSON, ISO 8601 dates in UTC, null members left out, and TimeSpan
        /// values as ISO 8601 durations, so 90 minutes is written as PT1H30M.
        /// </summary>
        public JsonSerializerSettings SerializationSettings { get; private set; }
        public JsonSerializerSettings DeserializationSettings { get; private set; }

        /// <summary>
        /// pluginId is required, and url, when given, becomes both the registration base and the
        /// first API base. With url null both bases stay null, and only the API base can be filled
        /// later, from an AppToken's ApiUrl.
        /// </summary>
        public MeteorClient(string pluginId, string url = null)
        {
            if (pluginId == null)
            {
                throw new ArgumentNullException("pluginId");
            }

            if (url != null)
            {
                _registrationBaseUrl = url;
                _baseUrl = url;
            }
            _pluginId = pluginId;

            // Builds the JSON settings here so that SerializationSettings is ready before any
            // request method writes a body.
            Initialize();
        }

        private void Initialize()
        {
            // ReadOnlyJsonContractResolver leaves read-only properties out of the written JSON, so
            // those fields are not sent in request bodies.
            SerializationSettings = new JsonSerializerSettings
            {
                Formatting = Newtonsoft.Json.Formatting.Indented,
                DateFormatHandling = Newtonsoft.Json.DateFormatHandling.IsoDateFormat,
                DateTimeZoneHandling = Newtonsoft.Json.DateTimeZoneHandling.Utc,
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Serialize,
                ContractResolver = new ReadOnlyJsonContractResolver(),
                Converters = new List<JsonConverter>
                    {
                        new Iso8601TimeSpanConverter()
                    }
            };
            DeserializationSettings = new JsonSerializerSettings
            {
                DateFormatHandling = Newtonsoft.Json.DateFormatHandling.IsoDateFormat,
                DateTimeZoneHandling = Newtonsoft.Json.DateTimeZoneHandling.Utc,
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Serialize,
                ContractResolver = new ReadOnlyJsonContractResolver(),
                Converters = new List<JsonConverter>
                    {
                        new Iso8601TimeSpanConverter()
                    }
            };
        }

        /// <summary>
        /// Turns any exception into one of the library's types, tagged with the api name, and every
        /// path ends in a throw, so it never returns normally. The checks run in order and the
        /// first match wins. JSON errors, cancellation and InvalidOperationException, including the
        /// "User not logged in" guard, become ClientException. HttpRequestException becomes
        /// ServerUnreachableException, and an HttpOperationException is sorted by status code. A
        /// null api becomes an empty string.
        /// </summary>
        private static void HandleRestClientExceptions(Exception ex, string api)
        {
            if (ex is JsonException)
            {
                throw new ClientException(api ?? "", ex);
            }

            // HttpClient raises TaskCanceledException both for a cancelled token and for a
            // timeout, and both end up here as ClientException.
            if (ex is TaskCanceledException)
            {
                throw new ClientException(api ?? "", ex);
            }

            if (ex is InvalidOperationException)
            {
                throw new ClientException(api ?? "", ex);
            }

            if (ex is HttpRequestException)
            {
                throw new ServerUnreachableException(api ?? "", ex);
            }

            // Only 401, 403 and 422 get their own types; any other status, such as 404 or 500,
            // drops through to the plain ClientException at the end.
            if (ex is HttpOperationException exception)
            {
                if (exception.Response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    throw new ClientUnauthorizedException(api ?? "", ex);
                }

                if (exception.Response.StatusCode == System.Net.HttpStatusCode.Forbidden)
                {
                    throw new ClientForbiddenException(api ?? "", ex);
                }

                // ClientUnauthorizedException is shared by 401 and 422, so callers cannot tell
                // them apart by type alone; the wrapped HttpOperationException still holds the
                // real status.
                if ((int)exception.Response.StatusCode == 422)
                {
                    throw new ClientUnauthorizedException(api ?? "", ex);
                }
            }

            // Reached for every other exception type and for an HttpOperationException with a
            // status not listed above.
            throw new ClientException(api ?? "", ex);
        }

        /// <summary>
        /// Installs a token obtained elsewhere, which satisfies the login check in every request
        /// method. The token must not be null, since its ApiUrl is read at once. A null ApiUrl
        /// keeps the current API base, while a non-null one redirects the calls built on _baseUrl.
        /// Calls on the registration base are unaffected.
        /// </summary>
        public void UpdateAppToken(AppToken token)
        {
            _appToken = token;

            if (_appToken.ApiUrl != null)
            {
                _baseUrl = _appToken.ApiUrl;
            }
        }

        /// <summary>
        /// Requests a registration token for the given plugin id with an empty POST to the
        /// registration base. It makes no login check, so it can run before any AppToken exists.
        /// </summary>
        public async Task<string> GetRegistrationToken(string pluginId, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                var uri = new Uri(_registrationBaseUrl + "/api/auth/applications/" + pluginId);
                using (var client = new HttpClient())
                {
                    var res = await client.SendAsync(new HttpRequestMessage
                    {
                        Method = System.Net.Http.HttpMethod.Post,
                        RequestUri = uri
                    }, cancellationToken);

                    if (res.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var json = await res.Content.ReadAsStringAsync();
                        // The body is a JSON string literal, so removing every double quote leaves
                        // the bare value: a body of "abc", quotes included, returns abc. Any quote
                        // inside the value is removed as well.
                        return json.Replace("\"", "");
                    }

                    // A 422 is reported through the 422 mapping, as ClientUnauthorizedException.
                    if ((int)res.StatusCode == 422)
                    {
                        throw new HttpOperationException("GetRegistrationToken: 422 Bad data") { Response = new HttpResponseMessageWrapper(res, null) };
                    }
                }

            }
            catch (Exception ex)
            {
                HandleRestClientExceptions(ex, "GetRegistrationToken");
            }

            // Reached for any status other than 200 or 422, so those replies give null rather than
            // an exception.
            return null;
        }

        /// <summary>
        /// Lists the scenarios of one course from the registration base, with courseId placed in
        /// the path as given. A non-200 reply is wrapped with its reason phrase, so
        /// HandleRestClientExceptions maps it by status.
        /// </summary>
        public async Task<List<LiveScenario>> GetLiveScenariosByCourse(string courseId, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (_appToken == null)
                {
                    throw new InvalidOperationException("User not logged in");
                }

                using (var client = new HttpClient())
                {
                    var res = await client.SendAsync(new HttpRequestMessage
                    {
                        Method = System.Net.Http.HttpMethod.Get,
                        RequestUri = new Uri(_registrationBaseUrl + "/live/courses/" + courseId + "/items/scenarios"),
                        Headers =
                        {
                            {"token", _appToken.AccessKey},
                            {"application-id", _pluginId}
                        }
                    }, cancellationToken);

                    if (res.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var json = await res.Content.ReadAsStringAsync();
                        // Json.NET's default settings are used here, and a body of JSON null gives
                        // a null list, not an empty one.
                        return JsonConvert.DeserializeObject<List<LiveScenario>>(json);
                    }

                    throw new HttpOperationException(res.ReasonPhrase) { Response = new HttpResponseMessageWrapper(res, null) };
                }
            }
            catch (Exception ex)
            {
                HandleRestClientExceptions(ex, "GetLiveScenariosByCourse");
            }

            return null;
        }

        /// <summary>
        /// Exchanges a registration token for an AppToken. On 200 the result is stored in _appToken
        /// as well as returned, and that is what unlocks the other methods. Unlike UpdateAppToken,
        /// it leaves _baseUrl alone even when the token carries an ApiUrl.
        /// </summary>
        public async Task<AppToken> GetAccessToken(string pluginId, string token, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // No body is sent; the plugin id and the registration token both travel in the
                    // path.
                    var res = await client.PostAsync(_registrationBaseUrl + "/api/auth/applications/" + pluginId + "/token/" + token, null, cancellationToken);
                    if (res.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var json = await res.Content.ReadAsStringAsync();
                        return _appToken = JsonConvert.DeserializeObject<AppToken>(json);
                    }
                }

            }
            catch (Exception)
            {
                // Any exception here, including network errors, cancellation and bad JSON, gives
                // null instead of a mapped exception, so null is the only failure signal from this
                // method.
                return null;
            }

            return null;
        }

        /// <summary>
        /// Renews the access key with the stored refresh token and updates the existing AppToken
        /// object in place, so any caller holding that object sees the new key. Only AccessKey and
        /// ExpireTimestamp change; the refresh token and ApiUrl keep their values.
        /// </summary>
        public async Task<AppToken> RefreshToken(CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (_appToken == null)
                {
                    throw new InvalidOperationException("User not logged in");
                }

                using (var client = new HttpClient())
                {
                    // This request puts the refresh token, not the access key, in the token header
                    // and sends no application-id header; the plugin id is in the path instead.
                    var res = await client.SendAsync(new HttpRequestMessage
                    {
                        Method = System.Net.Http.HttpMethod.Post,
                        RequestUri = new Uri(_registrationBaseUrl + "/api/auth/applications/" + _pluginId + "/refreshToken"),
                        Headers =
                        {
                            {"token", _appToken.RefreshToken}
                        }
                }, cancellationToken);
                    if (res.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var json = await res.Content.ReadAsStringAsync();
                        var token = JsonConvert.DeserializeObject<RefreshToken>(json);
                        _appToken.AccessKey = token.AccessKey;
                        // ExpireIn is a count of seconds from now, turned into an absolute UTC
                        // time: a reply with ExpireIn 3600 gives an expiry one hour after the
                        // reply is handled.
                        _appToken.ExpireTimestamp = DateTime.UtcNow.AddSeconds(token.ExpireIn);
                        return _appToken;
                    }

                    throw new HttpOperationException(res.ReasonPhrase) { Response = new HttpResponseMessageWrapper(res, null) };
                }
            }
            catch (Exception ex)
            {
                HandleRestClientExceptions(ex, "RefreshToken");
            }
            return null;
        }

        /// <summary>
        /// Reads the user's profile from /use/profile on the registration base. A non-200 reply
        /// leaves the using block and returns null without an exception, while thrown errors are
        /// mapped as usual.
        /// </summary>
        public async Task<UserProfile> GetUserProfile(CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (_appToken == null)
                {
                    throw new InvalidOperationException("User not logged in");
                }

                using (var client = new HttpClient())
                {
                    var res = await client.SendAsync(new HttpRequestMessage
                    {
                        Method = System.Net.Http.HttpMethod.Get,
                        RequestUri = new Uri(_registrationBaseUrl + "/use/profile"),
                        Headers = { { "token", _appToken.AccessKey }, { "application-id", _pluginId } }
                    }, cancellationToken);

                    if (res.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var json = await res.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<UserProfile>(json);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleRestClientExceptions(ex, "GetUserProfile");
                return null;
            }
            return null;
        }

        /// <summary>
        /// Reads the /live list from the registration base as CaptureHost objects.
        /// GetLocationCaptureHosts sends the same request, so the two differ only in the model the
        /// JSON is bound to.
        /// </summary>
        public async Task<List<CaptureHost>> GetCaptureHosts(CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (_appToken == null)
                {
                    throw new InvalidOperationException("User not logged in");
                }

                using (var client = new HttpClient())
                {
                    var res = await client.SendAsync(new HttpRequestMessage
                    {
                        Method = System.Net.Http.HttpMethod.Get,
                        RequestUri = new Uri(_registrationBaseUrl + "/live"),
                        Headers = { { "token", _appToken.AccessKey }, { "application-id", _pluginId } }
                    }, cancellationToken);

                    if (res.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var json = await res.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<List<CaptureHost>>(json);
                    }

                    throw new HttpOperationException(res.ReasonPhrase) { Response = new HttpResponseMessageWrapper(res, null) };

                }
            }
            catch (Exception ex)
            {
                HandleRestClientExceptions(ex, "GetCaptureHosts");
                return new List<CaptureHost>();
            }
        }

        /// <summary>
        /// Binds the same /live response as GetCaptureHosts to LocationCaptureHost. A body of JSON
        /// null gives a null list.
        /// </summary>
        public async Task<List<LocationCaptureHost>> GetLocationCaptureHosts(CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (_appToken == null)
                {
                    throw new InvalidOperationException("User not logged in");
                }

                using (var client = new HttpClient())
                {
                    var res = await client.SendAsync(new HttpRequestMessage
                    {
                        Method = System.Net.Http.HttpMethod.Get,
                        RequestUri = new Uri(_registrationBaseUrl + "/live"),
                        Headers = { { "token", _appToken.AccessKey }, { "application-id", _pluginId } }
                    }, cancellationToken);

                    if (res.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var json = await res.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<List<LocationCaptureHost>>(json);
                    }

                    throw new HttpOperationException(res.ReasonPhrase) { Response = new HttpResponseMessageWrapper(res, null) };

                }
            }
            catch (Exception ex)
            {
                HandleRestClientExceptions(ex, "GetLocationCaptureHosts");
                return new List<LocationCaptureHost>();
            }
        }

        /// <summary>
        /// Lists the inputs of one capture host from the /external/live path. The ?? operator
        /// replaces url with the registration base only when url is null and keeps an empty string
        /// as it is. ConfigureLocation and the recording methods use IsNullOrEmpty instead.
        /// </summary>
        public async Task<List<CaptureInput>> GetCaptureInputs(string captureHostId, string url, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (_appToken == null)
                {
                    throw new InvalidOperationException("User not logged in");
                }

                using (var client = new HttpClient())
                {
                    var httpRequest = new HttpRequestMessage
                    {
                        Method = System.Net.Http.HttpMethod.Get,
                        RequestUri = new Uri((url ?? _registrationBaseUrl) + "/external/live/" + captureHostId + "/captureinputs"),
                        Headers = { { "token", _appToken.AccessKey }, { "application-id", _pluginId } }
                    };

                    var res = await client.SendAsync(httpRequest, cancellationToken);
                    if (res.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var json = await res.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<List<CaptureInput>>(json);
                    }

                    throw new HttpOperationException(res.ReasonPhrase) { Response = new HttpResponseMessageWrapper(res, null) };

                }

            }
            catch (TaskCanceledException)
            {
                // Cancellation and HttpClient timeouts pass through unchanged as
                // TaskCanceledException here, so callers can catch them directly instead of
                // receiving a ClientException.
                throw;
            }
            catch (Exception ex)
            {
                HandleRestClientExceptions(ex, "GetCaptureInputs");
                return new List<CaptureInput>();
            }
        }

        /// <summary>
        /// Fetches one capture host by location id. It reads /live/{id} on the registration base,
        /// or /external/live/{id} on baseUrl when that is non-empty. The host is checked with
        /// Validate before it is returned, and anything Validate throws goes through
        /// HandleRestClientExceptions rather than reaching the caller raw.
        /// </summary>
        public async Task<CaptureHost> ConfigureLocation(string locationId, string baseUrl = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (_appToken == null)
                {
                    throw new InvalidOperationException("User not logged in");
                }

                using (var client = new HttpClient())
                {
                    var uri = new Uri(_registrationBaseUrl + "/live/" + locationId);

                    if (!string.IsNullOrEmpty(baseUrl))
                        uri = new Uri(baseUrl + "/external/live/" + locationId);

                    var res = await client.SendAsync(new HttpRequestMessage
                    {
                        Method = System.Net.Http.HttpMethod.Get,
                        RequestUri = uri,
                        Headers = { { "token", _appToken.AccessKey }, { "application-id", _pluginId } }
                    }, cancellationToken);

                    if (res.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var json = await res.Content.ReadAsStringAsync();
                        var ch = JsonConvert.DeserializeObject<CaptureHost>(json);
                        ch.Validate();
                        return ch;
                    }

                    throw new HttpOperationException(res.ReasonPhrase) { Response = new HttpResponseMessageWrapper(res, null) };

                }

            }
            catch (TaskCanceledException ex)
            {
                // Here cancellation is mapped to ClientException like any other error, unlike in
                // GetCaptureInputs, which rethrows it.
                HandleRestClientExceptions(ex, "ConfigureLocation");
                return null;
            }
            catch (Exception ex)
            {
                HandleRestClientExceptions(ex, "ConfigureLocation");
                return null;
            }

        }

        /// <summary>
        /// Always reads /live/{id} from the registration base; there is no external base override
        /// as in ConfigureLocation.
        /// </summary>
        public async Task<CaptureHost> ConfigureCaptureHost(string captureHostId, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (_appToken == null)
                {
                    throw new InvalidOperationException("User not logged in");
                }

                using (var client = new HttpClient())
                {
                    // As in ConfigureLocation, the host is validated before it is returned.
                    var res = await client.SendAsync(new HttpRequestMessage
                    {
                        Method = System.Net.Http.HttpMethod.Get,
                        RequestUri = new Uri(_registrationBaseUrl + "/live/" + captureHostId),
                        Headers = { { "token", _appToken.AccessKey }, { "application-id", _pluginId } }
                    }, cancellationToken);

                    if (res.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var json = await res.Content.ReadAsStringAsync();
                        var ch = JsonConvert.DeserializeObject<CaptureHost>(json);
                        ch.Validate();
                        return ch;
                    }

                    throw new HttpOperationException(res.ReasonPhrase) { Response = new HttpResponseMessageWrapper(res, null) };

                }

            }
            catch (TaskCanceledException ex)
            {
                HandleRestClientExceptions(ex, "ConfigureCaptureHost");
                return null;
            }
            catch (Exception ex)
            {
                HandleRestClientExceptions(ex, "ConfigureCaptureHost");
                return null;
            }

        }

        /// <summary>
        /// Posts a start command for one capture host and returns the host state the server sends
        /// back, without calling Validate on it. The request is held in a variable, so its URI can
        /// go into the error message.
        /// </summary>
        public async Task<CaptureHost> StartRecording(string captureHostId, LiveStart liveStart, string baseUrl = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (_appToken == null)
                {
                    throw new InvalidOperationException("User not logged in");
                }

                var uri = new Uri(_registrationBaseUrl + "/live/" + captureHostId + "/start");

                // An empty baseUrl counts as absent, so "" keeps the registration-base path.
                if (!string.IsNullOrEmpty(baseUrl))
                    uri = new Uri(baseUrl + "/external/live/" + captureHostId + "/start");

                var httpRequest = new HttpRequestMessage(System.Net.Http.HttpMethod.Post, uri);
                httpRequest.Headers.Add("token", _appToken.AccessKey);
                httpRequest.Headers.Add("application-id", _pluginId);

                // A null liveStart sends the POST with no body and no content type.
                if (liveStart != null)
                {
                    var liveStartSerializationContent = SafeJsonConvert.SerializeObject(liveStart, SerializationSettings);
                    httpRequest.Content = new StringContent(liveStartSerializationContent, System.Text.Encoding.UTF8);
                    httpRequest.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json; charset=utf-8");
                }

                using (var client = new HttpClient())
                {
                    var res = await client.SendAsync(httpRequest, cancellationToken);

                    if (res.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var json = await res.Content.ReadAsStringAsync();
                        var ch = JsonConvert.DeserializeObject<CaptureHost>(json);
                        return ch;
                    }

                    // The message carries the full request URI along with the reason phrase, which
                    // shows whether the registration base or an external base was called.
                    throw new HttpOperationException($"Error occurred for {httpRequest.RequestUri} ---- {res.ReasonPhrase}") { Response = new HttpResponseMessageWrapper(res, null) };
                }

            }
            catch (Exception ex)
            {
                HandleRestClientExceptions(ex, "StartRecording");
                return null;
            }

        }

        /// <summary>
        /// Sends the stop command as a GET, whereas start uses a POST, and returns true on 200.
        /// Non-200 replies are wrapped and thrown as mapped exceptions.
        /// </summary>
        public async Task<bool> StopRecording(string captureHostId, string baseUrl = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (_appToken == null)
                {
                    throw new InvalidOperationException("User not logged in");
                }

                var uri = new Uri(_registrationBaseUrl + "/live/" + captureHostId + "/stop");

                if (!string.IsNullOrEmpty(baseUrl))
                    uri = new Uri(baseUrl + "/external/live/" + captureHostId + "/stop");

                var httpRequest = new HttpRequestMessage(System.Net.Http.HttpMethod.Get, uri);
                httpRequest.Headers.Add("token", _appToken.AccessKey);
                httpRequest.Headers.Add("application-id", _pluginId);

                using (var client = new HttpClient())
                {
                    var res = await client.SendAsync(httpRequest, cancellationToken);

                    if (res.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var json = await res.Content.ReadAsStringAsync();
                        return true;
                    }

                    throw new HttpOperationException(string.Format("Error occurred for {0} ---- {1}", httpRequest.RequestUri, res.ReasonPhrase)) { Response = new HttpResponseMessageWrapper(res, null) };
                }

            }
            catch (Exception ex)
            {
                HandleRestClientExceptions(ex, "StopRecording");
                return false;
            }

        }

        /// <summary>
        /// Starts a session on the API base rather than on a named capture host and returns the
        /// server's start response. The body is always written from liveStart with
        /// SerializationSettings.
        /// </summary>
        public async Task<ApplicationLiveStartResponse> StartDefaultCaptureHost(ApplicationLiveStart liveStart, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (_appToken == null)
                {
                    throw new InvalidOperationException("User not logged in");
                }

                // Built on _baseUrl, so the target follows any ApiUrl passed in through
                // UpdateAppToken.
                var uri = _baseUrl + "/api/live/start";
                var httpRequest = new HttpRequestMessage(System.Net.Http.HttpMethod.Post, new Uri(uri));
                httpRequest.Headers.Add("token", _appToken.AccessKey);
                httpRequest.Headers.Add("application-id", _pluginId);

                var liveStartSerializationContent = SafeJsonConvert.SerializeObject(liveStart, SerializationSettings);
                httpRequest.Content = new StringContent(liveStartSerializationContent, System.Text.Encoding.UTF8);
                httpRequest.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json; charset=utf-8");

                using (var client = new HttpClient())
                {
                    var res = await client.SendAsync(httpRequest, cancellationToken);

                    if (res.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var json = await res.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<ApplicationLiveStartResponse>(json);
                    }

                    throw new HttpOperationException("Unknown Error occurred for " + uri + " ---- " + res.ReasonPhrase) { Response = new HttpResponseMessageWrapper(res, null) };
                }

            }
            catch (Exception ex)
            {
                HandleRestClientExceptions(ex, "StartDefaultCaptureHost");
            }

            return null;
        }

        /// <summary>
        /// Posts to /api/live/stop on the API base with no body and returns whether the reply was
        /// 200. Any other status gives false rather than an exception, while thrown errors are
        /// still mapped.
        /// </summary>
        public async Task<bool> StopRecordingSession(string sessionId, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (_appToken == null)
                {
                    throw new InvalidOperationException("User not logged in");
                }

                using (var client = new HttpClient())
                {
                    var res = await client.SendAsync(new HttpRequestMessage
                    {
                        Method = System.Net.Http.HttpMethod.Post,
                        RequestUri = new Uri(_baseUrl + "/api/live/stop"),
                        Headers = { { "token", _appToken.AccessKey }, { "application-id", _pluginId } }
                    }, cancellationToken);

                    return res.StatusCode == System.Net.HttpStatusCode.OK;
                }

            }
            catch (Exception ex)
            {
                HandleRestClientExceptions(ex, "StopRecordingSession");
                return false;
            }

        }

        /// <summary>
        /// Lists live courses from the registration base. The application-id header takes the
        /// pluginId argument, not the constructor's value, as GetLocations also does.
        /// </summary>
        public async Task<List<LiveCourse>> GetLiveCourses(string pluginId, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (_appToken == null)
                {
                    throw new InvalidOperationException("User not logged in");
                }

                using (var client = new HttpClient())
                {
                    var res = await client.SendAsync(new HttpRequestMessage
                    {
                        Method = System.Net.Http.HttpMethod.Get,
                        RequestUri = new Uri(_registrationBaseUrl + "/live/courses"),
                        Headers =
                        {
                            {"token", _appToken.AccessKey},
                            {"application-id", pluginId}
                        }
                    }, cancellationToken);

                    if (res.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var json = await res.Content.ReadAsStringAsync();
                        var courses = JsonConvert.DeserializeObject<List<LiveCourse>>(json);

                        return courses;
                    }

                    // A 403 returns null rather than a ClientForbiddenException; every other
                    // non-200 status is thrown.
                    if (res.StatusCode == System.Net.HttpStatusCode.Forbidden)
                        return null;

                    throw new HttpOperationException(res.ReasonPhrase) { Response = new HttpResponseMessageWrapper(res, null) };
                }

            }

            catch (Exception ex)
            {
                // Exceptions from this method carry the api name "GetCourses", not the method's
                // own name.
                HandleRestClientExceptions(ex, "GetCourses");
            }
            return null;
        }

        /// <summary>
        /// Lists locations from /locations on the registration base, using the caller's pluginId
        /// for the application-id header.
        /// </summary>
        public async Task<List<Location>> GetLocations(string pluginId, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (_appToken == null)
                {
                    throw new InvalidOperationException("User not logged in");
                }

                using (var client = new HttpClient())
                {
                    var res = await client.SendAsync(new HttpRequestMessage
                    {
                        Method = System.Net.Http.HttpMethod.Get,
                        RequestUri = new Uri(_registrationBaseUrl + "/locations"),
                        Headers =
                        {
                            {"token", _appToken.AccessKey},
                            {"application-id", pluginId}
                        }
                    }, cancellationToken);

                    if (res.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var json = await res.Content.ReadAsStringAsync();
                        var locations = JsonConvert.DeserializeObject<List<Location>>(json);
                        return locations;
                    }

                    throw new HttpOperationException(res.ReasonPhrase) { Response = new HttpResponseMessageWrapper(res, null) };
                }

            }

            catch (Exception ex)
            {
                HandleRestClientExceptions(ex, "GetLocations");
            }

            return null;
        }

        /// <summary>
        /// Lists every scenario rather than those of one course as in GetLiveScenariosByCourse. A
        /// non-200 reply is not thrown: control leaves the using block and an empty list is
        /// returned.
        /// </summary>
        public async Task<List<LiveScenario>> GetLiveScenarios(CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (_appToken == null)
                {
                    throw new InvalidOperationException("User not logged in");
                }

                using (var client = new HttpClient())
                {
                    var res = await client.SendAsync(new HttpRequestMessage
                    {
                        Method = System.Net.Http.HttpMethod.Get,
                        RequestUri = new Uri(_registrationBaseUrl + "/live/scenarios"),
                        Headers = { { "token", _appToken.AccessKey }, { "application-id", _pluginId } }
                    }, cancellationToken);

                    if (res.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var json = await res.Content.ReadAsStringAsync();
                        var scenarios = JsonConvert.DeserializeObject<List<LiveScenario>>(json);
                        return scenarios;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleRestClientExceptions(ex, "GetLiveScenarios");
                return new List<LiveScenario>();
            }
            return new List<LiveScenario>();
        }

        /// <summary>
        /// Uploads a stream as the body of a POST to the API base, with the session id, file type
        /// and file name all placed in the path. StreamContent reads the stream while the request
        /// is being sent, so it must stay open and readable until the returned task finishes.
        /// </summary>
        public async Task<bool> UploadApplicationData(string sessionId, string fileName, string fileType, Stream file, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (_appToken == null)
                {
                    throw new InvalidOperationException("User not logged in");
                }

                var httpRequest = new HttpRequestMessage
                {
                    Method = System.Net.Http.HttpMethod.Post,
                    RequestUri = new Uri(_baseUrl + "/api/sessions/" + sessionId + "/application-file/" + fileType + "/" + fileName),
                    Headers = { { "token", _appToken.AccessKey }, { "application-id", _pluginId } }
                };
                httpRequest.Content = new StreamContent(file);

                using (var client = new HttpClient())
                {
                    var res = await client.SendAsync(httpRequest, cancellationToken);

                    if (res.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return true;
                    }
                    // A non-200 reply gives false without an exception; only thrown errors are
                    // mapped.
                    return false;
                }
            }
            catch (Exception ex)
            {
                HandleRestClientExceptions(ex, "UploadApplicationData");
            }

            return false;
        }

        /// <summary>
        /// Posts a text annotation at an offset in seconds to a session on the API base and returns
        /// the raw response whatever its status, so the caller must check StatusCode. There is no
        /// try block, so the not-logged-in InvalidOperationException and any HttpClient exception
        /// reach the caller unmapped.
        /// </summary>
        public async Task<HttpResponseMessage> AddAnnotation(string sessionId, string text, int offsetSeconds, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (_appToken == null)
            {
                throw new InvalidOperationException("User not logged in");
            }

            string uri = _baseUrl + "/api/sessions/" + sessionId + "/annotations";

            var httpRequest = new HttpRequestMessage(System.Net.Http.HttpMethod.Post, new Uri(uri));
            httpRequest.Headers.Add("token", _appToken.AccessKey);
            httpRequest.Headers.Add("application-id", _pluginId);

            var liveStartSerializationContent = SafeJsonConvert.SerializeObject(new RecordingCustomAnnotation(text, offsetSeconds), SerializationSettings);
            httpRequest.Content = new StringContent(liveStartSerializationContent, System.Text.Encoding.UTF8);
            httpRequest.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json; charset=utf-8");

            using (var client = new HttpClient())
            {
                // SendAsync's default completion option buffers the whole body before returning,
                // so the content can still be read after this HttpClient is disposed.
                return await client.SendAsync(httpRequest, cancellationToken);
            }
        }

        /// <summary>
        /// Lists organizations from the registration base. A non-200 reply is thrown with its
        /// reason phrase and mapped by status.
        /// </summary>
        public async Task<List<Organization>> GetOrganizations(CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                if (_appToken == null)
                {
                    throw new InvalidOperationException("User not logged in");
                }

                using (var client = new HttpClient())
                {
                    var res = await client.SendAsync(new HttpRequestMessage
                    {
                        Method = System.Net.Http.HttpMethod.Get,
                        RequestUri = new Uri(_registrationBaseUrl + "/organizations"),
                        Headers =
                        {
                            {"token", _appToken.AccessKey},
                            {"application-id", _pluginId}
                        }
                    }, cancellationToken);

                    if (res.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var json = await res.Content.ReadAsStringAsync();
                        var organizations = JsonConvert.DeserializeObject<List<Organization>>(json);

                        return organizations;
                    }

                    throw new HttpOperationException(res.ReasonPhrase) { Response = new HttpResponseMessageWrapper(res, null) };
                }

            }

            catch (Exception ex)
            {
                HandleRestClientExceptions(ex, "GetOrganizations");
            }
            return null;
        }
    }
}
