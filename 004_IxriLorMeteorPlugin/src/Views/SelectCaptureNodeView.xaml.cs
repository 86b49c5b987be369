using System.Windows;
using System.Windows.Controls;
using MeteorClient.JsonModels;

namespace IxriLor.MeteorPlugin.Views
{
    /// <summary>
    /// Choose the capture host and its inputs, then go on to the course and scenario.
    /// </summary>
    public partial class SelectCaptureNodeView
    {
        public SelectCaptureNodeView()
        {
            InitializeComponent();
        }

        private void OnCaptureHostChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem is LocationCaptureHost host) Plugin.SelectCaptureHost(host);
        }

        private void OnSelect(object sender, RoutedEventArgs e)
        {
            if (MeteorService.Instance.SelectedLocation != null) Plugin.GoToConnectedView();
        }
    }
}
