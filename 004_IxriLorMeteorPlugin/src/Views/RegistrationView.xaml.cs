using System;
using System.Windows;

namespace IxriLor.MeteorPlugin.Views
{
    /// <summary>
    /// Shows the registration code until it is approved on the recording server, then moves on to
    /// the capture-node view.
    /// </summary>
    public partial class RegistrationView
    {
        public RegistrationView()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e) => Register();

        private void OnRetry(object sender, RoutedEventArgs e) => Register();

        private async void Register()
        {
            try
            {
                await MeteorService.Instance.Register();
                if (MeteorService.Instance.State == MeteorServiceState.Registered) Plugin.GoToSelectCaptureNodeView();
            }
            catch (Exception ex)
            {
                Util.Log.Error(this, "Registration failed.", ex);
            }
        }
    }
}
