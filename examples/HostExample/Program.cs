// The host's part, and no more: creates the plug-in, calls Create and SetupParameters, shows its
// Content in a window, and calls PrepareToClose when the window closes. The manikin is the host
// stand-in's simulated one (Tools.CreateManikin, which the plug-in calls in Create).
using System;
using System.Windows;
using IxriLor.MeteorPlugin;

namespace HostExample
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var application = new Application();
            var plugin = new Plugin();
            plugin.Create();
            plugin.SetupParameters();
            var window = new Window { Title = plugin.DisplayName, Content = plugin.Content, Width = 480, Height = 560 };
            window.Closed += (sender, e) => plugin.PrepareToClose();
            application.Run(window);
        }
    }
}
