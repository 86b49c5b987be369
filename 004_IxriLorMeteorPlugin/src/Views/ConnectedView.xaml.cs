/*
 * Code-behind for choosing the course and scenario. Each combo-box change passes the selected item
 * to Plugin, and the change-host handler sends navigation back to Plugin's capture-node view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MeteorClient.JsonModels;

namespace IxriLor.MeteorPlugin.Views
{
    /// <summary>
    /// Choose the course and scenario of the recording, or go back to change the capture host.
    /// </summary>
    public partial class ConnectedView
    {
        public ConnectedView()
        {
            InitializeComponent();
        }

        private async void OnCourseChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns early when the selection is cleared or is not a LiveCourse, so Plugin never
            // receives a null course.
            if (!(((ComboBox)sender).SelectedItem is LiveCourse course)) return;
            // The handler is async void, so the catch logs a failed SelectCourse; otherwise the
            // exception would escape with no caller to observe it.
            try
            {
                await Plugin.SelectCourse(course);
            }
            catch (Exception ex)
            {
                Util.Log.Error(this, "Selecting the course failed.", ex);
            }
        }

        private void OnScenarioChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem is LiveScenario scenario) Plugin.SelectScenarios(scenario);
        }

        private void OnChangeCaptureHost(object sender, RoutedEventArgs e) => Plugin.GoToSelectCaptureNodeView();
    }
}
