// Stand-in for the MahApps.Metro control library (not served by a package registry here): only the
// controls the XAML and code of 005, 006 and 007 name, as plain WPF controls without the Metro look.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }

    public class MetroTabControl : TabControl
    {
    }

    public class MetroTabItem : TabItem
    {
    }

    public class MetroProgressBar : ProgressBar
    {
    }
}
