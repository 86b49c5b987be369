/*
 * Drives the REST client against a local recording server from ServerHelper: registration and
 * tokens, the list endpoints, capture hosts and recordings, session uploads and annotations, and
 * how HTTP failures and an unreachable port map to the client's exception types. Each test starts
 * its own server and disposes it at the end. Server-side accessors such as Approve, Session, Files
 * and Annotations let a test act as the user or read back what the client sent.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using MeteorClient;
using MeteorClient.JsonModels;
using Xunit;

namespace Tests
{
    public class MeteorClientTests
    {
        /// <summary>
        /// GetAwaiter().GetResult() rethrows the task's own exception instead of an
        /// AggregateException, and ThrowsAny takes any subtype, so callers can check the exact type
        /// with IsType.
        /// </summary>
        private static Exception Failure(Func<System.Threading.Tasks.Task> call) =>
            Assert.ThrowsAny<Exception>(() => call().GetAwaiter().GetResult());

        [Fact]
        public void C1_RegistrationTokenRefreshAndApiUrl()
        {
            using var server = ServerHelper.Start();
            var client = MeteorClientFactory.GetRestFulClient(ServerHelper.PluginId, server.BaseUrl);
            var code = client.GetRegistrationToken(ServerHelper.PluginId).Result;
            Assert.Matches("^[0-9]{6}$", code);
            // Before the code is approved, asking for a token gives null rather than throwing.
            Assert.Null(client.GetAccessToken(ServerHelper.PluginId, code).Result);

            Assert.True(server.Approve(code));
            var token = client.GetAccessToken(ServerHelper.PluginId, code).Result;
            Assert.Equal("sim-1", token.SimulatorId);
            Assert.Equal("org-1", token.OrganizationId);

            var oldKey = token.AccessKey;
            var refreshed = client.RefreshToken().Result;
            // Refreshing updates the token the client holds in place: same instance, a new key,
            // and an expiry more than 50 minutes ahead.
            Assert.Same(token, refreshed);
            Assert.NotEqual(oldKey, refreshed.AccessKey);
            Assert.True(refreshed.ExpireTimestamp > DateTime.UtcNow.AddMinutes(50));
            Assert.NotEmpty(client.GetLocations(ServerHelper.PluginId).Result);

            // ApiUrl takes over the session endpoints only.
            token.ApiUrl = "http://127.0.0.1:1";
            // The changed token is handed back to the client so that its new ApiUrl takes effect.
            client.UpdateAppToken(token);
            Assert.NotEmpty(client.GetLocations(ServerHelper.PluginId).Result);
            // Nothing listens on loopback port 1, so the upload fails as unreachable while the
            // locations call above still reaches the base URL.
            var ex = Failure(() => client.UploadApplicationData("session-1", "a.txt", "log", new MemoryStream(new byte[1])));
            Assert.IsType<ServerUnreachableException>(ex);

            // A code asked for another id is issued for that id.
            var otherId = Guid.NewGuid().ToString();
            // A fresh random id checks that the code and token follow the id passed in, not the
            // one the client was built with.
            var otherCode = client.GetRegistrationToken(otherId).Result;
            server.Approve(otherCode);
            Assert.NotNull(client.GetAccessToken(otherId, otherCode).Result);
        }

        [Fact]
        public void C2_Lists()
        {
            using var server = ServerHelper.Start();
            var client = ServerHelper.Registered(server);
            var courses = client.GetLiveCourses(ServerHelper.PluginId).Result;
            // The order of the lists is checked as well as their contents.
            Assert.Equal(new[] { "course-1", "course-2" }, courses.Select(c => c.CourseId));
            Assert.Equal(new[] { "Cardiac arrest", "Anaphylaxis" }, client.GetLiveScenariosByCourse("course-1").Result.Select(s => s.PrivateTitle));
            Assert.Equal(3, client.GetLiveScenarios().Result.Count);
            Assert.Equal(new[] { "loc-1", "loc-2" }, client.GetLocations(ServerHelper.PluginId).Result.Select(l => l.LocationId));
            var hosts = client.GetLocationCaptureHosts().Result;
            Assert.Equal("Room 1 recorder", hosts[0].Name);
            // The host's LocationUrl is the server's own base URL, which is then passed on to
            // GetCaptureInputs.
            Assert.Equal(server.BaseUrl, hosts[0].LocationUrl);
            Assert.Equal("cn-1", client.GetCaptureHosts().Result[0].CaptureNodeId);
            var inputs = client.GetCaptureInputs("ch-1", hosts[0].LocationUrl).Result;
            Assert.Equal(4, inputs.Count);
            Assert.Equal("Camera 1", inputs[0].Channels[0].Configuration.DisplayName);
            Assert.Equal("Simulation Center", client.GetOrganizations().Result.Single().Name);
            Assert.Equal("user-1", client.GetUserProfile().Result.UserId);
        }

        [Fact]
        public void C3_CaptureHostsAndRecordings()
        {
            using var server = ServerHelper.Start();
            var client = ServerHelper.Registered(server);
            var host = client.ConfigureLocation("loc-1", server.BaseUrl).Result;
            Assert.Equal("ch-1", host.CaptureHostId);
            Assert.Equal(2, host.CaptureNode.RecorderConfig.MaxInputsAllowed);
            // A configured host is not in use until a recording starts on it.
            Assert.False(client.ConfigureCaptureHost("ch-1").Result.InUse);

            var start = new LiveStart("Cardiac arrest", "org-1", new[] { new LiveStartCaptureInput("in-1") }, "scen-1", "loc-1", new[] { "sim-1" });
            var started = client.StartRecording("ch-1", start, server.BaseUrl).Result;
            Assert.True(started.InUse);
            var sessionId = started.Sessions[0].SessionId;
            // Session returns the body the server stored, so this checks the JSON field names the
            // client sends, such as scenarioId and captureInputs[].captureInputId.
            Assert.Equal("scen-1", (string)server.Session(sessionId)["scenarioId"]);
            Assert.Equal("in-1", (string)server.Session(sessionId)["captureInputs"][0]["captureInputId"]);
            // A second start on a host in use is refused.
            Assert.IsType<ClientException>(Failure(() => client.StartRecording("ch-1", start)));

            // Stopping clears the session's live flag on the server; a second stop on the now idle
            // host throws.
            Assert.True(client.StopRecording("ch-1", server.BaseUrl).Result);
            Assert.False((bool)server.Session(sessionId)["live"]);
            Assert.IsType<ClientException>(Failure(() => client.StopRecording("ch-1")));

            var response = client.StartDefaultCaptureHost(new ApplicationLiveStart("Quick", "org-1")).Result;
            Assert.True(response.IsRecording);
            Assert.True(client.StopRecordingSession(response.SessionId).Result);
            // Stopping a session already stopped gives false rather than an exception.
            Assert.False(client.StopRecordingSession(response.SessionId).Result);
        }

        [Fact]
        public void C4_SessionData()
        {
            using var server = ServerHelper.Start();
            var client = ServerHelper.Registered(server);
            var start = new LiveStart("t", "org-1", new[] { new LiveStartCaptureInput("in-5") });
            // The call without a URL goes to the client's base URL, on a second host.
            var sessionId = client.StartRecording("ch-2", start).Result.Sessions[0].SessionId;

            Assert.True(client.UploadApplicationData(sessionId, "log.txt", "sessionlog", new MemoryStream(Encoding.UTF8.GetBytes("entry"))).Result);
            // The server files the upload under "folder/filename", here "sessionlog/log.txt".
            Assert.Equal("entry", Encoding.UTF8.GetString(server.Files[sessionId]["sessionlog/log.txt"]));
            // An unknown session gives false rather than an exception.
            Assert.False(client.UploadApplicationData("no-session", "log.txt", "sessionlog", new MemoryStream(new byte[1])).Result);

            // AddAnnotation hands back the HTTP response itself, which the using block disposes; a
            // 404 comes back as a status, not as an exception.
            using (var response = client.AddAnnotation(sessionId, "Shock delivered", 42).Result)
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var annotation = server.Annotations[sessionId].Single();
            Assert.Equal("Shock delivered", (string)annotation["text"]);
            Assert.Equal(42, (int)annotation["offsetSeconds"]);
            using (var response = client.AddAnnotation("no-session", "x", 1).Result)
                Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        }

        [Fact]
        public void C5_FailuresMapToClientExceptions()
        {
            using var server = ServerHelper.Start();
            var unregistered = MeteorClientFactory.GetRestFulClient(ServerHelper.PluginId, server.BaseUrl);
            // Missing token: the guard's InvalidOperationException is wrapped.
            var ex = Failure(() => unregistered.GetLocations(ServerHelper.PluginId));
            Assert.IsType<ClientException>(ex);
            Assert.IsType<InvalidOperationException>(ex.InnerException);
            // AddAnnotation lets the missing-token InvalidOperationException through unwrapped,
            // unlike GetLocations.
            Assert.Throws<InvalidOperationException>(() => unregistered.AddAnnotation("s", "x", 0).GetAwaiter().GetResult());

            // 422 from the registration call is mapped as a 401 is.
            var badId = MeteorClientFactory.GetRestFulClient("not-a-guid", server.BaseUrl);
            Assert.IsType<ClientUnauthorizedException>(Failure(() => badId.GetRegistrationToken("not-a-guid")));

            // 401 for a token the server does not know.
            unregistered.UpdateAppToken(new AppToken("bogus", "bogus", 60, "sim-1", null));
            // The token has a lifetime of 60 but keys the server never issued.
            Assert.IsType<ClientUnauthorizedException>(Failure(() => unregistered.GetLocations(ServerHelper.PluginId)));

            // 403 for another application's id: lists of courses come back empty-handed.
            var client = ServerHelper.Registered(server);
            // Both calls get a 403: the course list gives null, while locations throw
            // ClientForbiddenException.
            Assert.Null(client.GetLiveCourses("other-application").Result);
            Assert.IsType<ClientForbiddenException>(Failure(() => client.GetLocations("other-application")));

            // Nothing listening.
            var offline = MeteorClientFactory.GetRestFulClient(ServerHelper.PluginId, "http://127.0.0.1:1");
            Assert.IsType<ServerUnreachableException>(Failure(() => offline.GetRegistrationToken(ServerHelper.PluginId)));
            // With no server, registration throws, but a token request still gives null, as for an
            // unapproved code.
            Assert.Null(offline.GetAccessToken(ServerHelper.PluginId, "123456").Result);
        }
    }
}
