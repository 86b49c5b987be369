/*
 * Code-behind for the recording view. The stop handler awaits Plugin.StopRecording and logs any
 * failure, because an exception leaving an async void handler would reach no caller.
 */
using System;
using System.Windows;

namespace IxriLor.MeteorPlugin.Views
{
    /// <summary>
    /// Shown while recording; its button stops the recording.
    /// </summary>
    public partial class RecordingView
    {
        public RecordingView()
        {
            InitializeComponent();
        }

        private async void OnStop(object sender, RoutedEventArgs e)
        {
            try
            {
                await Plugin.StopRecording();
            }
            catch (Exception ex)
            {
                Util.Log.Error(this, "Stopping the recording failed.", ex);
            }
        }
    }
}
