/*
 * Options panel for file copying. InitControl, called after construction, copies the timeout and
 * parallel session count from GUIOptions into its two text boxes as strings.
 */
using System.Windows.Controls;

namespace ZENNETRA
{
    /// <summary>
    /// Interaction logic for FileCopyOptionsControl.xaml
    /// </summary>
    public partial class FileCopyOptionsControl : UserControl
    {
        public FileCopyOptionsControl()
        {
            InitializeComponent();
        }

        public void InitControl()
        {
            tbFileCopyTimeout.Text = Data.ZENNETRAOptions.GUIOptions.FileCopyTimeout;
            tbNrParallelFileCopySessions.Text = Data.ZENNETRAOptions.GUIOptions.NumberParallelFileCopySessions;
        }
    }
}
