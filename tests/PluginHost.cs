using System;
using System.IO;
using System.Linq;
using System.Threading;
using IxriLor.MeteorPlugin;
using LaerdalSimulatorAPI;
using Newtonsoft.Json.Linq;
using Stubs.RecordingServer;

namespace Tests
{
    /// <summary>
    /// Plays the host for the plug-in's tests, once per process as the host does: the recording
    /// server on a free loopback port named in PluginConfig.json, the simulated manikin, and one
    /// ManikinService on it.
    /// </summary>
    internal static class PluginHost
    {
        private static readonly Lazy<RecordingServer> LazyServer = new Lazy<RecordingServer>(Start);
        private static readonly Lazy<ManikinService> LazyManikinService = new Lazy<ManikinService>(() =>
        {
            LorraNia.LleapConfig.Default.UpdateTimerIntervalSeconds = 1;
            var service = new ManikinService(Manikin);
            service.SetupParameters();
            return service;
        });

        public static RecordingServer Server => LazyServer.Value;
        public static SimulatedManikin Manikin => (SimulatedManikin)Tools.CreateManikin(null, null);
        public static ManikinService ManikinService => LazyManikinService.Value;
        public static MeteorService Meteor => MeteorService.Instance;

        public static string ConfigPath => Path.Combine(Path.GetDirectoryName(PluginConfig.Instance.AppTokenFile), "PluginConfig.json");

        private static RecordingServer Start()
        {
            var server = ServerHelper.Start();
            // A first start writes PluginConfig.json with the PluginId; the URL setting then
            // points the plug-in at the stand-in.
            File.Delete(ConfigPath);
            File.Delete(PluginConfig.Instance.AppTokenFile);
            PluginConfig.Instance.Initialize();
            var json = JObject.Parse(File.ReadAllText(ConfigPath));
            json["MeteorApiEndpointUrl"] = server.BaseUrl;
            File.WriteAllText(ConfigPath, json.ToString());
            PluginConfig.Instance.Initialize();
            return server;
        }

        /// <summary>Registers as a user does: the code shown is approved on the server.</summary>
        public static void Register()
        {
            var server = Server;
            var registration = Meteor.Register();
            Wait(() => Meteor.RegistrationCode != null || registration.IsCompleted);
            server.Approve(Meteor.RegistrationCode);
            registration.GetAwaiter().GetResult();
        }

        public static void EnsureRegistered()
        {
            if (Meteor.State != MeteorServiceState.Registered) Register();
        }

        /// <summary>Selects Room 1 with two inputs and the course's "Anaphylaxis", and starts.</summary>
        public static string StartRecording()
        {
            EnsureRegistered();
            Meteor.SelectLocationWithCaptureNode("loc-1").GetAwaiter().GetResult();
            foreach (var input in Meteor.CaptureInputs.Take(2)) input.IsSelected = true;
            Meteor.HandleCaptureInputsSelection();
            Meteor.SelectCourse("course-1").GetAwaiter().GetResult();
            Meteor.SelectScenarios("Anaphylaxis");
            Meteor.AutoStartRecordingSession("Anaphylaxis", "Simulator").GetAwaiter().GetResult();
            return Meteor.SelectedLocation.CaptureHost.Sessions[0].SessionId;
        }

        public static void Wait(Func<bool> condition, int seconds = 20)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition() && DateTime.UtcNow < end) Thread.Sleep(50);
        }
    }
}
