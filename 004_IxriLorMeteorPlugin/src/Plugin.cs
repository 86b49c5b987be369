/*
 * Serves as the plug-in object the host drives: the constructor loads configuration and localized
 * strings, and Create builds the manikin, its ManikinService and a PluginContainer bound to this
 * object. After that, the GoTo methods and three MeteorService singleton events switch which view
 * the container shows. The static helpers pass selections and recording commands straight to that
 * singleton. Create must run before SetupParameters, the GoTo methods and the event handlers,
 * because they use the fields it assigns. PrepareToClose removes the event subscriptions again.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using IxriLor.MeteorPlugin.Util;
using IxriLor.MeteorPlugin.Views;
using LaerdalSimulatorAPI;
using MeteorClient;
using MeteorClient.JsonModels;

namespace IxriLor.MeteorPlugin {
    /// <summary>
    /// Entry point that will be called from manikin software framework.
    /// Construction and <see cref="Create"/> is called when plugin is loaded and before any UI is constructed.
    /// </summary>
    public sealed class Plugin : UiPropertyChangedBase, IPlugin {
        private PluginContainer _pluginContainer;
        private IManikin _manikin;
        private ManikinService _manikinService;

        public Plugin()
        {
            PluginConfig.Instance.Initialize();  
            // DisplayName reads from Strings, so the display name is ready as soon as the plug-in
            // is constructed, even before Create runs.
            Strings = LocaleLoader.Load();
        }

        public void Create()
        {
            // CreateManikin returns null when creation fails, so the ManikinService on the next
            // line can be built around a null manikin.
            _manikin = CreateManikin();
            _manikinService = new ManikinService(_manikin);
            // The container takes this plug-in as its DataContext, so bindings in its views
            // resolve against this object's members.
            _pluginContainer = new PluginContainer() { DataContext = this };
            // Content is null until the container is assigned, so a host bound to Content picks up
            // the container only through this change notification.
            OnPropertyChanged(() => Content);
            // These handlers are attached to a singleton that outlives the plug-in, and they stay
            // attached until PrepareToClose removes them.
            MeteorService.Instance.PropertyChanged += OnServicePropertyChanged;
            MeteorService.Instance.CaptureHostInUse += OnCaptureHostInUse;
            MeteorService.Instance.CaptureHostInSession += OnCaptureHostInSession;
        }

        public void SetupParameters()
        {
            _manikinService.SetupParameters();
        }

        public void PrepareToClose()
        {
            try
            {
                // Failures are logged, not rethrown, so the host's close sequence still runs.
                // The shared service keeps no handlers of this closed plug-in.
                MeteorService.Instance.PropertyChanged -= OnServicePropertyChanged;
                MeteorService.Instance.CaptureHostInUse -= OnCaptureHostInUse;
                MeteorService.Instance.CaptureHostInSession -= OnCaptureHostInSession;
                // This runs only after all three handlers have been detached.
                _manikinService.PrepareToClose();
            }
            catch (Exception exception)
            {
                Log.Error(this, "PrepareToClose failed with error ", exception);
            }
        }

        private LorraNia.NotifiableLleapStrings Strings { get; }

        public string DisplayName => Strings.PluginDisplayName;

        public object Content => _pluginContainer;

        public static MeteorService MeteorService => MeteorService.Instance;

        public void GoToRegistrationView()
        {
            _pluginContainer.SelectView(SimViews.Registration);
        }

        public void GoToSelectCaptureNodeView()
        {
            _pluginContainer.SelectView(SimViews.SelectCaptureNode);
        }

        public void GoToConnectedView()
        {
            _pluginContainer.SelectView(SimViews.Connected);
        }

        public void GoToRecordingView()
        {
            _pluginContainer.SelectView(SimViews.Recording);
        }

        public static void SelectCaptureHost(LocationCaptureHost locationCaptureHost)
        {
            // The selection is stored before inputs are listed, so the listing runs after the new
            // location has been set.
            MeteorService.Instance.SelectedLocation = locationCaptureHost;
            MeteorService.Instance.ListInputs();
        }

        public static async Task SelectCourse(LiveCourse liveCourse)
        {
            // Only the course's CourseId is passed on.
            await MeteorService.Instance.SelectCourse(liveCourse.CourseId);
        }

        public static async Task SelectLocationWithCaptureNode(string locationId)
        {
            await MeteorService.Instance.SelectLocationWithCaptureNode(locationId);
        }

        public static void SelectScenarios(LiveScenario scenario)
        {
            // Only the scenario's PrivateTitle is passed on.
            MeteorService.Instance.SelectScenarios(scenario.PrivateTitle);
        }

        public static void DisableCaptureInputsSelection()
        {
            MeteorService.Instance.DisableCaptureInputsSelection();
        }

        public static async Task StopRecording()
        {
            await MeteorService.StopCurrentRecordingSession();
        }

        public static void OnSelectCaptureInputsChange()
        {
            MeteorService.HandleCaptureInputsSelection();
        }

        private void OnServicePropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // The expected name comes from a lambda rather than a literal, so it follows any
            // rename of Recording. Changes to every other property are ignored.
            if (propertyChangedEventArgs.PropertyName ==
                ExpressionsUtil.GetPropertyName(() => MeteorService.Instance.Recording))
            {
                // Recording true shows the Recording view and false shows Connected. This runs on
                // the raising thread, while the two handlers below go through UiUtil.OnUi.
                _pluginContainer.SelectView(MeteorService.Instance.Recording ? SimViews.Recording : SimViews.Connected);
            }
        }

        private void OnCaptureHostInUse(object sender, EventArgs e)
        {
            UiUtil.OnUi (() => _pluginContainer.SelectView(SimViews.SelectCaptureNode));
        }

        private void OnCaptureHostInSession(object sender, EventArgs e)
        {
            UiUtil.OnUi(() => _pluginContainer.SelectView(SimViews.Recording));
        }

        private IManikin CreateManikin()
        {
            try
            {
                // Both arguments are passed as null. Any exception is logged and turned into a
                // null result instead of being rethrown.
                return Tools.CreateManikin(null, null);
            }
            catch (Exception exception)
            {
                Log.Error(this, "Tools.CreateManikin() failed ", exception);
                return null;
            }
        }
    }
}
