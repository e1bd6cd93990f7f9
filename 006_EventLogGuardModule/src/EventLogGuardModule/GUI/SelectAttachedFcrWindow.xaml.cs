/*
 * Lets the user pick one FCR from a list of attached FCRs in a modal dialog. The constructor hands
 * the given collection to the AttachedFcrsViewSource resource that feeds the combo box, and the
 * caller reads SelectedFcr once ShowDialog returns true. OK refuses to close until an item is
 * chosen, while Cancel closes with a false result.
 */
using EventLogGuardModule.GUI.ViewObjects;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CYNOTOR.CustomControls;
using MessageBox = CYNOTOR.CustomControls.MessageBox;

namespace EventLogGuardModule.GUI
{
    /// <summary>
    /// Interaction logic for SelectAttachedFcrWindow.xaml
    /// </summary>
    public partial class SelectAttachedFcrWindow : MahApps.Metro.Controls.MetroWindow
    {
        internal ViewEventFcr SelectedFcr
        {
            get
            {
                // Null when nothing is selected or the selected item is not a ViewEventFcr.
                return cbFcrs.SelectedItem as ViewEventFcr;
            }
        }

        internal SelectAttachedFcrWindow(ObservableCollection<ViewEventFcr> AttachedFcrs)
        {
            InitializeComponent();

            CollectionViewSource cvs = (CollectionViewSource)FindResource("AttachedFcrsViewSource");
            cvs.Source = AttachedFcrs;
        }

        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            if (cbFcrs.SelectedItem != null)
            {
                DialogResult = true;
                Close();
            }
            else
            {
                MessageBox.Show("Please select an attached FCR", "Invalid Selection", MessageBoxButtons.Ok, this);
            }
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
