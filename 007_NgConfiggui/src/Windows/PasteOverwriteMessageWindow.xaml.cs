/*
 * Shows a modal prompt asking whether to overwrite a pasted node whose key already exists. ShowBox
 * creates the window, fills in the message and blocks in ShowDialog until it closes, then returns
 * the answer. The window and its answer are kept in static fields, so each button handler writes
 * Result and closes the window ShowBox created, and only one box can be in use at a time.
 */
using System.Windows;
using MahApps.Metro.Controls;

namespace NgConfig.gui.Windows
{
    public partial class PasteOverwriteMessageWindow : MetroWindow
    {
        private static PasteOverwriteMessageWindow newPasteOverwriteMessageWindow;
        private static PasteOverwriteMessageWindowResult Result;

        public PasteOverwriteMessageWindow()
        {
            InitializeComponent();
        }

        public static PasteOverwriteMessageWindowResult ShowBox(string txtMessage)
        {
            newPasteOverwriteMessageWindow = new PasteOverwriteMessageWindow();
            newPasteOverwriteMessageWindow.tbMessage.Text = txtMessage;
            Result = PasteOverwriteMessageWindowResult.Cancel;
            // ShowDialog blocks until Close runs, so the Result returned next is the one the
            // pressed button stored.
            newPasteOverwriteMessageWindow.ShowDialog();
            return Result;
        }

        private void btnYesToAll_Click(object sender, RoutedEventArgs e)
        {
            Result = PasteOverwriteMessageWindowResult.YesToAll;
            newPasteOverwriteMessageWindow.Close();
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            Result = PasteOverwriteMessageWindowResult.Yes;
            newPasteOverwriteMessageWindow.Close();
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            Result = PasteOverwriteMessageWindowResult.No;
            newPasteOverwriteMessageWindow.Close();
        }

        private void btnNoToAll_Click(object sender, RoutedEventArgs e)
        {
            Result = PasteOverwriteMessageWindowResult.NoToAll;
            newPasteOverwriteMessageWindow.Close();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // ShowBox sets Cancel before the box is shown, so closing the window any other way
            // leaves Cancel, and a result chosen by a button is kept whenever Unloaded runs.
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = PasteOverwriteMessageWindowResult.Cancel;
            newPasteOverwriteMessageWindow.Close();
        }
    }
}
