/*
 * Asks the user for one integer event ID. OK or Enter parses the text box, stores the number in
 * EventID and closes with a true dialog result. Cancel closes with false. Invalid text shows an
 * error and leaves the dialog open for another try.
 */
using System;
using System.Windows;
using CYNOTOR.CustomControls;
using MessageBox = CYNOTOR.CustomControls.MessageBox;

namespace EventLogGuardModule.GUI
{
    /// <summary>
    ///     Interaction logic for AddEventWindow.xaml
    /// </summary>
    public partial class AddEventWindow
    {
        public AddEventWindow()
        {
            InitializeComponent();
            tbEventID.Focus();
        }

        /// <summary>
        /// Holds a parsed value only after a true dialog result; otherwise it stays 0.
        /// </summary>
        public int EventID { get; private set; }

        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            int eventIdInt;
            // Any Int32 passes, including zero and negatives, so "-5" becomes -5.
            if (Int32.TryParse(tbEventID.Text, out eventIdInt))
            {
                EventID = eventIdInt;

                DialogResult = true;
                Close();
            }
            else
            {
                MessageBox.Show("The entered value is not a valid EventID", "Invalid EventID",
                    MessageBoxButtons.Ok, this);
            }
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void tbEventID_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Return)
            {
                return;
            }

            // Enter is marked handled, then routed through the OK handler so it validates exactly
            // like a click.
            e.Handled = true;
            btOk_Click(sender, e);
        }
    }
}
