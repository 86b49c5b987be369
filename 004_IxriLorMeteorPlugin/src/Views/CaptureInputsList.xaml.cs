using System.Windows;

namespace IxriLor.MeteorPlugin.Views
{
    /// <summary>
    /// The selected capture host's inputs with check boxes, limited to the host's maximum.
    /// </summary>
    public partial class CaptureInputsList
    {
        public CaptureInputsList()
        {
            InitializeComponent();
        }

        private void OnSelectionChange(object sender, RoutedEventArgs e) => Plugin.OnSelectCaptureInputsChange();

        private void OnRefresh(object sender, RoutedEventArgs e)
        {
            if (MeteorService.Instance.SelectedLocation != null) MeteorService.Instance.ListInputs();
        }
    }
}
