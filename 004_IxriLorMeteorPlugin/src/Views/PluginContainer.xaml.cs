/*
 * Holds the plug-in's current view in ViewHost and replaces it according to a SimViews value. When
 * the control loads, it awaits the saved token and then chooses the first view. Each SelectView
 * call builds a fresh view and gives it this control's DataContext, so every view binds to the
 * same object.
 */
using System;
using System.Windows;

namespace IxriLor.MeteorPlugin.Views
{
    /// <summary>
    /// Plugin's content: shows one view at a time, switched on the UI thread. The first view
    /// follows the registration state.
    /// </summary>
    public partial class PluginContainer
    {
        public PluginContainer()
        {
            InitializeComponent();
        }

        public void SelectView(SimViews view)
        {
            // The view is built inside the OnUi delegate, not before it. Its construction
            // therefore runs wherever that delegate runs, which matters because WPF controls are
            // tied to the thread that created them.
            Util.UiUtil.OnUi(() => ViewHost.Content = CreateView(view));
        }

        private FrameworkElement CreateView(SimViews view)
        {
            FrameworkElement content;
            switch (view)
            {
                case SimViews.Registration: content = new RegistrationView(); break;
                case SimViews.SelectCaptureNode: content = new SelectCaptureNodeView(); break;
                case SimViews.Connected: content = new ConnectedView(); break;
                case SimViews.Recording: content = new RecordingView(); break;
                // An unlisted value returns null, which SelectView then sets as the content,
                // leaving ViewHost empty.
                default: return null;
            }
            content.DataContext = DataContext;
            return content;
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            var registered = false;
            try
            {
                registered = await MeteorService.Instance.LoadSavedToken();
            }
            catch (Exception ex)
            {
                Util.Log.Error(this, "Reading the saved registration failed.", ex);
            }
            // If reading the token fails, registered stays false and the registration view is
            // shown. Otherwise an active recording chooses Recording over SelectCaptureNode.
            SelectView(!registered ? SimViews.Registration : MeteorService.Instance.Recording ? SimViews.Recording : SimViews.SelectCaptureNode);
        }
    }
}
