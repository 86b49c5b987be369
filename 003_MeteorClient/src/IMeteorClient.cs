/*
 * Declares the recording server calls the plug-in makes, each with an optional cancellation token.
 * MeteorService passes a saved or newly granted AppToken in through UpdateAppToken. To register,
 * it asks GetRegistrationToken for a code and then polls GetAccessToken until that returns a
 * token.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MeteorClient.JsonModels;

namespace MeteorClient
{
    /// <summary>
    /// The recording server's REST calls, as MeteorClientFactory hands them out.
    /// </summary>
    public interface IMeteorClient
    {
        void UpdateAppToken(AppToken token);
        /// <summary>
        /// MeteorService treats a null code as an unexpected answer and stops registering.
        /// </summary>
        Task<string> GetRegistrationToken(string pluginId, CancellationToken cancellationToken = default(CancellationToken));
        Task<List<LiveScenario>> GetLiveScenariosByCourse(string courseId, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// MeteorService polls this every two seconds with the registration code and takes null as
        /// not yet approved.
        /// </summary>
        Task<AppToken> GetAccessToken(string pluginId, string token, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// MeteorService calls this once the saved token's ExpireTimestamp has passed, then saves
        /// the new token encrypted.
        /// </summary>
        Task<AppToken> RefreshToken(CancellationToken cancellationToken = default(CancellationToken));
        Task<UserProfile> GetUserProfile(CancellationToken cancellationToken = default(CancellationToken));
        Task<List<CaptureHost>> GetCaptureHosts(CancellationToken cancellationToken = default(CancellationToken));
        Task<List<LocationCaptureHost>> GetLocationCaptureHosts(CancellationToken cancellationToken = default(CancellationToken));
        Task<List<CaptureInput>> GetCaptureInputs(string captureHostId, string url, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// MeteorService passes the location's LocationUrl as baseUrl, and the returned host's
        /// Sessions and InUse decide which event it raises.
        /// </summary>
        Task<CaptureHost> ConfigureLocation(string locationId, string baseUrl = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<CaptureHost> ConfigureCaptureHost(string captureHostId, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// The first session of the returned host supplies the id for annotations, uploads and the
        /// debrief.
        /// </summary>
        Task<CaptureHost> StartRecording(string captureHostId, LiveStart liveStart, string baseUrl = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<bool> StopRecording(string captureHostId, string baseUrl = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<ApplicationLiveStartResponse> StartDefaultCaptureHost(ApplicationLiveStart liveStart, CancellationToken cancellationToken = default(CancellationToken));
        Task<bool> StopRecordingSession(string sessionId, CancellationToken cancellationToken = default(CancellationToken));
        Task<List<LiveCourse>> GetLiveCourses(string pluginId, CancellationToken cancellationToken = default(CancellationToken));
        Task<List<Location>> GetLocations(string pluginId, CancellationToken cancellationToken = default(CancellationToken));
        Task<List<LiveScenario>> GetLiveScenarios(CancellationToken cancellationToken = default(CancellationToken));
        Task<bool> UploadApplicationData(string sessionId, string fileName, string fileType, Stream file, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// The caller owns the response; MeteorService disposes it at once and only logs failures.
        /// </summary>
        Task<HttpResponseMessage> AddAnnotation(string sessionId, string text, int offsetSeconds, CancellationToken cancellationToken = default(CancellationToken));
        Task<List<Organization>> GetOrganizations(CancellationToken cancellationToken = default(CancellationToken));
    }
}
