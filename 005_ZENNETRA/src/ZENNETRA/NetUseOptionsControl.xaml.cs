/*
 * Keeps a list of labelled net-use paths in ZENNETRAOptions.GUIOptions.NetUseUserPaths, which
 * InitControl binds to NetUseUserPathsList. The add, remove and remove-all handlers edit that
 * shared list directly. After each edit they ask the owning MainWindow to rebuild its net-use
 * context menu.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZENNETRA
{
    /// <summary>
    /// Interaction logic for NetUseOptionsControl.xaml
    /// </summary>
    public partial class NetUseOptionsControl : UserControl
    {

        /// <summary>
        /// Owning window whose UpdateNetUseContextMenu each handler calls, so it must be assigned
        /// before any button is clicked.
        /// </summary>
        public MainWindow parent;

        public string SelectedServer { get; set; }

        public NetUseOptionsControl()
        {
            this.InitializeComponent();
        }
        public void InitControl()
        {
            NetUseUserPathsList.ItemsSource = ZENNETRA.Data.ZENNETRAOptions.GUIOptions.NetUseUserPaths;
        }
        private void AddUserPathButton_Click(object sender, RoutedEventArgs e)
        {
            // Accepts only a non-empty label and a path that starts with the 12-character prefix
            // \\[Machine]\ and continues past it: \\[Machine]\c$ passes, \\[Machine]\ alone fails.
            if (LabelTextBox.Text != "" && PathTextBox.Text.Length > 12
                && PathTextBox.Text.Substring(0, 12) == @"\\[Machine]\")
            {
                Boolean found = false;
                // An entry counts as a duplicate only if both label and path match, so the same
                // label with another path is still added.
                foreach (ZENNETRA.Data.IFMGUIOptions.NetUsePathLabel l in ZENNETRA.Data.ZENNETRAOptions.GUIOptions.NetUseUserPaths)
                {
                    if (l.Label == LabelTextBox.Text && l.Path == PathTextBox.Text)
                    {
                        found = true;
                    }
                }
                if (!found)
                {
                    ZENNETRA.Data.ZENNETRAOptions.GUIOptions.NetUseUserPaths.Add(new ZENNETRA.Data.IFMGUIOptions.NetUsePathLabel
                    {
                        Label = LabelTextBox.Text,
                        Path = PathTextBox.Text
                    });
                }
            }
            // Runs even when nothing was added, so every click refreshes the menu.
            UpdateNetUseContextMenu();
        }
        private void RemoveItem_Click(object sender, RoutedEventArgs e)
        {
            if (NetUseUserPathsList.SelectedIndex > -1)
            {
                // The selection is copied first because removing from the bound list can change
                // SelectedItems while it is enumerated, and each index is looked up again per
                // item.
                foreach (object o in new System.Collections.ArrayList(NetUseUserPathsList.SelectedItems))
                {
                    ZENNETRA.Data.ZENNETRAOptions.GUIOptions.NetUseUserPaths.RemoveAt(NetUseUserPathsList.Items.IndexOf(o));
                }
            }
            UpdateNetUseContextMenu();
        }

        private void RemoveAllItems_Click(object sender, RoutedEventArgs e)
        {
            ZENNETRA.Data.ZENNETRAOptions.GUIOptions.NetUseUserPaths.Clear();
            UpdateNetUseContextMenu();
        }

        private void UpdateNetUseContextMenu()
        {
            parent.UpdateNetUseContextMenu();
        }
    }
    
}
