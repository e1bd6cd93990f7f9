/*
 * User control whose code-behind only builds its XAML content; it holds no state and no logic of
 * its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace NgConfig.gui.Controls
{
    /// <summary>
    /// Interaction logic for LoadingControl.xaml
    /// </summary>
    public partial class LoadingControl : UserControl
    {
        public LoadingControl()
        {
            InitializeComponent();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
