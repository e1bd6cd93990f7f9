/*
 * Declares a window that only loads its XAML, plus a class holding one public string.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZENNETRA
{
    public class VersionChangesInfo
    {
        public string info;
    }
    public partial class VersionChanges : MahApps.Metro.Controls.MetroWindow
    {
        public VersionChanges()
        {
            InitializeComponent();
        }
    }
}
