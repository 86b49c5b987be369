/*
 * Base window whose Plugin property returns its DataContext cast to Plugin.
 */
using System.Windows;

namespace IxriLor.MeteorPlugin.Util
{
    public class MeteorPluginWindow : Window
    {
        public Plugin Plugin => (Plugin) DataContext;
    }
}
