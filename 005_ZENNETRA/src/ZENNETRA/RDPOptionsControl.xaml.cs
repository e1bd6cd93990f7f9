/*
 * Shows the saved RDP display options from ZENNETRAOptions.GUIOptions. InitControl first selects a
 * resolution entry and fills the screen list, then writes the saved width and height into the text
 * boxes. Resolution entry 0 stands for full screen, and the entries after it are compared with a
 * WIDTHxHEIGHT string. The last entry is the fallback when nothing matches. The selection handler
 * enables the size boxes only while the selected entry's text contains Custom.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZENNETRA
{
    /// <summary>
    /// Interaction logic for RDPOptionsControl.xaml
    /// </summary>
    public partial class RDPOptionsControl : UserControl
    {
        public RDPOptionsControl()
        {
            this.InitializeComponent();
        }
        public void InitControl()
        {
            SetRPDOptions();
            HeightTextBox.Text = ZENNETRA.Data.ZENNETRAOptions.GUIOptions.resHeight.ToString();
            WidthTextBox.Text = ZENNETRA.Data.ZENNETRAOptions.GUIOptions.resWidth.ToString();
        }
        
        private void SetRPDOptions()
        {
            
            if (ZENNETRA.Data.ZENNETRAOptions.GUIOptions.IsFullScreen)
            {
                RDPResolutionComboBox.SelectedIndex = 0;
            }
            else
            {

                Boolean found = false;
                // Starts at 1 to skip the full-screen entry and does not break, so if several
                // entries match, the last stays selected; a saved 1280 by 1024 is compared as the
                // text 1280x1024.
                for (int i = 1; i < RDPResolutionComboBox.Items.Count; i++)
                {
                    if (((ComboBoxItem)RDPResolutionComboBox.Items.GetItemAt(i)).Content.ToString() == 
                        ZENNETRA.Data.ZENNETRAOptions.GUIOptions.resWidth.ToString() + "x" + ZENNETRA.Data.ZENNETRAOptions.GUIOptions.resHeight.ToString())
                    {
                        RDPResolutionComboBox.SelectedIndex = i;
                        found = true;
                    }
                }
                if (!found)
                {
                    // No preset matched, so the last entry is selected and the saved size is shown
                    // in the boxes for editing.
                    RDPResolutionComboBox.SelectedIndex = RDPResolutionComboBox.Items.Count - 1;
                    WidthTextBox.Text = ZENNETRA.Data.ZENNETRAOptions.GUIOptions.resWidth.ToString();
                    HeightTextBox.Text = ZENNETRA.Data.ZENNETRAOptions.GUIOptions.resHeight.ToString();
                }
            }
            for (int i = 0; i < ZENNETRA.Data.ZENNETRAOptions.allScreens.Length; i++)
            {
                RDPScreenComboBox.Items.Add("Screen " + i);
            }
            // A SelectedScreenIndex of -1, as on a first run, leaves no screen selected here.
            RDPScreenComboBox.SelectedIndex = ZENNETRA.Data.ZENNETRAOptions.GUIOptions.SelectedScreenIndex;
        }

        private void RDPResolutionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedIndex raises this event, and it can fire while the XAML is still
            // loading before the text boxes exist, so both are checked for null first.
            if (HeightTextBox != null && WidthTextBox != null) {
                if (RDPResolutionComboBox.SelectedValue.ToString().Contains("Custom"))
                {
                    WidthTextBox.IsEnabled = true;
                    HeightTextBox.IsEnabled = true;
                }
                else
                {
                    WidthTextBox.IsEnabled = false;
                    HeightTextBox.IsEnabled = false;
                }
            }
        }
    }
}
