/*
 * Dialog that creates a named bookmark for the machine handed over by AddMachine and appends it to
 * the shared bookmark list in ZENNETRAOptions.GUIOptions. Clicking add rejects an empty bookmark
 * name, an empty machine name or a name already used, and leaves the dialog open so the user can
 * correct it. Only a successful add closes the window; cancel just closes.
 */
using System;
using System.Windows;
using MahApps.Metro.Controls;

namespace ZENNETRA
{
    /// <summary>
    /// Interaction logic for AddBookmark.xaml
    /// </summary>
    public partial class AddBookmark : MetroWindow
    {
        public MainWindow parentWindow;
        /// <summary>
        /// Stays null until AddMachine is called; the add handler checks the machine textbox, not
        /// this field.
        /// </summary>
        private Data.TagsByMachine mMachine;

        public AddBookmark()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the machine that the new bookmark will reference and shows its name, which the
        /// add handler validates.
        /// </summary>
        public void AddMachine(Data.TagsByMachine machine)
        {
            mMachine = machine;
            textbox_machinename.Text = mMachine.MachineName;
        }

        private void button_add_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(textbox_bookmarkname.Text))
            {
                MessageBox.Show(
                    "Please enter a name for the bookmark.", 
                    "Add Bookmark",  
                    MessageBoxButton.OK, 
                    MessageBoxImage.Exclamation);
                return;
            }
            if (string.IsNullOrEmpty(textbox_machinename.Text))
            {
                MessageBox.Show(
                    "Please choose a machine.", 
                    "Add Bookmark", 
                    MessageBoxButton.OK, 
                    MessageBoxImage.Exclamation);
                return;
            }

            // The comparison is culture-aware and ignores case, so "Server" collides with
            // "server". The loop stops at the first clash after warning the user.
            bool bookmarkDoesntExist = true;
            // An empty list skips the loop, so any non-empty name is accepted.
            if (Data.ZENNETRAOptions.GUIOptions.Bookmarks.Count > 0)
            {
                foreach (Data.IFMGUIOptions.Bookmark bookmark in Data.ZENNETRAOptions.GUIOptions.Bookmarks)
                {

                    if (bookmark.BookmarkName.Equals(textbox_bookmarkname.Text, StringComparison.CurrentCultureIgnoreCase))
                    {
                        bookmarkDoesntExist = false;
                        MessageBox.Show(
                            "Bookmark already exists, please choose another name.", 
                            "Add Bookmark", 
                            MessageBoxButton.OK, 
                            MessageBoxImage.Exclamation);
                        break;
                    }
                }
            }
            if (bookmarkDoesntExist)
            {
                Data.IFMGUIOptions.Bookmark newBookmark = new Data.IFMGUIOptions.Bookmark();
                newBookmark.BookmarkName = textbox_bookmarkname.Text;
                newBookmark.Machine = mMachine;
                // Only the in-memory options list changes here.
                Data.ZENNETRAOptions.GUIOptions.Bookmarks.Add(newBookmark);
                Close();
            }

        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
