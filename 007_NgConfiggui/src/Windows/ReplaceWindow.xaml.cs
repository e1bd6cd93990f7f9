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
        /// The box text, set by the OK button; it stays null when the window is closed any other way.
        /// </summary>
        public string result;

        public ReplaceWindow()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            result = tbResult.Text;
            Close();
        }
    }
}
