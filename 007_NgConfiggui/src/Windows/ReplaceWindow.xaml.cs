using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace NgConfig.gui.Windows
{
    /// <summary>
    /// Interaction logic for ReplaceWindow.xaml
    /// </summary>
    public partial class ReplaceWindow : MetroWindow
    {
        /// <summary>
        /// Nothing in this class writes the field; Button_Click only closes the window.
        /// </summary>
        public string result;

        public ReplaceWindow()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
