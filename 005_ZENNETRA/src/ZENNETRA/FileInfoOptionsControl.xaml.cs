/*
 * Options panel whose InitControl fills the file-location combo box from GUIOptions: the current
 * path, then the history, or a default path when the history is empty.
 */
using System.Windows.Controls;
using System.Windows;

namespace ZENNETRA
{
    /// <summary>
    /// Interaction logic for FileInfoOptionsControl.xaml
    /// </summary>
    public partial class FileInfoOptionsControl : UserControl
    {
        public FileInfoOptionsControl()
        {
            InitializeComponent();
        }

        public void InitControl()
        {
            FileLocation.Text = Data.ZENNETRAOptions.GUIOptions.FileInfoPath;
            // Each entry is inserted at index 0, so the history appears reversed, with its last
            // entry on top.
            foreach(string item in Data.ZENNETRAOptions.GUIOptions.FileInfoPathHistory)
                FileLocation.Items.Insert(0, item);
           
            // With history, selecting index 0 replaces the FileInfoPath text with that top entry.
            if (FileLocation.Items.Count > 0)
                FileLocation.SelectedIndex = 0;
            else
                FileLocation.Text = "C$\\Opentsp\\bin\\pControl.exe";
        }
    }
}
