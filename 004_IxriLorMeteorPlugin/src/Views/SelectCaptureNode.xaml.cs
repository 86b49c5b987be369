/*
 * Dialog code-behind. Choosing a capture host awaits Plugin's location selection using the host's
 * LocationId, and the two buttons end the dialog by setting DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MeteorClient.JsonModels;

namespace IxriLor.MeteorPlugin.Views
{
    /// <summary>
    /// Shown before an automatic start: pick the capture host and inputs and record (true), or
    /// continue without recording (false).
    /// </summary>
    public partial class SelectCaptureNode
    {
        public SelectCaptureNode()
        {
            InitializeComponent();
        }

        private async void OnCaptureHostChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores a cleared selection or any item that is not a LocationCaptureHost.
            if (!(((ComboBox)sender).SelectedItem is LocationCaptureHost host)) return;
            try
            {
                await Plugin.SelectLocationWithCaptureNode(host.LocationId);
            }
            catch (Exception ex)
            {
                Util.Log.Error(this, "Selecting the capture host failed.", ex);
            }
        }

        private void OnRecord(object sender, RoutedEventArgs e)
        {
            // With no location selected, the click sets no result, so the dialog cannot report
            // true until a host has been chosen.
            if (MeteorService.Instance.SelectedLocation != null) DialogResult = true;
        }

        private void OnContinueWithout(object sender, RoutedEventArgs e) => DialogResult = false;
    }
}
