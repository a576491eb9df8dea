// Stand-in for MahApps.Metro's MetroWindow: a plain WPF window, under the XAML namespace that
// MainWindow.xaml maps to the controls.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
