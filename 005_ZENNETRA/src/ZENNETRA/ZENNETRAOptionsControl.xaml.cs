/*
 * Options panel that shows the shared GUIOptions settings in checkboxes, path text boxes and a
 * theme combo box, and writes each change the user makes back into GUIOptions. InitControl must
 * run after construction to fill the controls, and it fills in defaults for an empty
 * single-instance flag and an unknown theme. Each handler takes the lock on
 * cynotor.ng.synchronization and opens a trace scope before touching GUIOptions. The path and
 * network-toggle handlers also open and save the exe configuration and refresh appSettings, and
 * the load and sync handlers reload machines through MachineFolder.LoadMachines. Theme changes
 * swap the application's merged resource dictionaries through SwitchTheme and then refresh the
 * host window's icon.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Cynotor.Ng.LogTrace;
using netoaster;
using static ZENNETRA.Data.ThreadsThatAreBusy;
using ZENNETRA.Data;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ZENNETRA
{
    /// <summary>
    /// Interaction logic for ZENNETRAOptionsControl.xaml
    /// </summary>
    public partial class ZENNETRAOptionsControl : UserControl
    {

        /// <summary>
        /// Only builds the XAML controls; their values stay unset until InitControl is called.
        /// </summary>
        public ZENNETRAOptionsControl()
        {
            InitializeComponent();
         
        }

        /// <summary>
        /// Copies GUIOptions into the controls, and for missing values it writes defaults back into
        /// GUIOptions itself, not only into the UI.
        /// </summary>
        public void InitControl()
        { 
            // Convert.ToBoolean treats a null string as false and accepts "True"/"False" in any
            // case, but any other text throws FormatException.
            ShowTagsCheckBox.IsChecked = Convert.ToBoolean(Data.ZENNETRAOptions.GUIOptions.ShowTags);
            cbMinimizeToSystemTray.IsChecked = Convert.ToBoolean(Data.ZENNETRAOptions.GUIOptions.MinimizeToSystemTray);
            cbNgConfigMiddleClick.IsChecked = Convert.ToBoolean(Data.ZENNETRAOptions.GUIOptions.MiddleClickNgConfig);
            ScrollableMenuCheckBox.IsChecked = Convert.ToBoolean(Data.ZENNETRAOptions.GUIOptions.ScrollableMenu);
            // An empty or null setting defaults to "True", so single-instance mode is on unless it
            // was stored as something else.
            if(string.IsNullOrEmpty(ZENNETRAOptions.GUIOptions.SingleInstance))
            {
                ZENNETRAOptions.GUIOptions.SingleInstance = "True";
            }
            SingleInstanceCheckBox.IsChecked = Convert.ToBoolean(Data.ZENNETRAOptions.GUIOptions.SingleInstance);
            IFMXMLFileName.Text = Data.ZENNETRAOptions.GUIOptions.LocalXMLPath;
            IFMXMLNetworkPath.Text = Data.ZENNETRAOptions.GUIOptions.NetworkXMLPath;
            UseNetworkPathCheckBox.IsChecked = Data.ZENNETRAOptions.GUIOptions.UseNetworkXML;
            // These strings must match the case labels in SwitchTheme exactly, or choosing a theme
            // loads no dictionary.
            List<string> list = new List<string>();
            list.Add("Old Theme");
            list.Add("Dark Theme");
            list.Add("Light Theme");
            ThemesComboBox.ItemsSource = list;
            //check if theme exist, if not assign it to "Light Theme".
            if (string.IsNullOrEmpty(ZENNETRAOptions.GUIOptions.ApplicationTheme) || !ThemesComboBox.Items.Contains(ZENNETRAOptions.GUIOptions.ApplicationTheme))
            {
                ZENNETRAOptions.GUIOptions.ApplicationTheme = "Light Theme";
            }
            // After the check above, the stored theme is always one of the three list entries with
            // the list's exact casing.
            ThemesComboBox.SelectedItem = ZENNETRAOptions.GUIOptions.ApplicationTheme;

            // Uses the same enabled-state split as the Checked and Unchecked handlers: network
            // mode disables local loading and enables sync and the network path controls.
            if (UseNetworkPathCheckBox.IsChecked == true)
            {
                LoadFromXMLButton.IsEnabled = false;
                SyncXMLButton.IsEnabled = true;
                IFMXMLNetworkPath.IsEnabled = true;
                ZENNETRANetworkPathButton.IsEnabled = true;
            }
            else
            {
                LoadFromXMLButton.IsEnabled = true;
                SyncXMLButton.IsEnabled = false;
                IFMXMLNetworkPath.IsEnabled = false;
                ZENNETRANetworkPathButton.IsEnabled = false;
            }   
        }

        /// <summary>
        /// Saves the local path and then reloads machines from it; the button is enabled only while
        /// network mode is off.
        /// </summary>
        private void LoadFromXMLButton_Click(object sender, RoutedEventArgs e)
        {
            // The shared lock serializes this handler with any other code that locks the same
            // object, and the using block keeps the trace scope open until the work ends.
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(2000, "{0}", GetHashCode()))
                {
                    string localPath = IFMXMLFileName.Text;
                    // The configuration is opened before the option changes;
                    // ConfigurationSaveMode.Modified writes only what changed, and RefreshSection
                    // makes the next appSettings read come from disk instead of the cache.
                    System.Configuration.Configuration exe = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    Data.ZENNETRAOptions.GUIOptions.LocalXMLPath = IFMXMLFileName.Text;
                    exe.Save(ConfigurationSaveMode.Modified);
                    ConfigurationManager.RefreshSection("appSettings");
                    // localPath was read before the save, so the reload uses the text box value as
                    // it was when the click happened.
                    Data.MachineFolder.LoadMachines(localPath, Data.ZENNETRAOptions.GUIOptions.UseNetworkXML);
                }
            }
        }

        private void ZENNETRALocalPath_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(2000, "{0}", GetHashCode()))
                {
                    System.Configuration.Configuration exe = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    Data.ZENNETRAOptions.GUIOptions.LocalXMLPath = IFMXMLFileName.Text;
                    exe.Save(ConfigurationSaveMode.Modified);
                    ConfigurationManager.RefreshSection("appSettings");
                }
            }
        }

        /// <summary>
        /// Stores both the network and local paths, then reloads machines with the current
        /// UseNetworkXML flag while the host window shows a wait cursor.
        /// </summary>
        private void SyncXMLButton_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(2000, "{0}", GetHashCode()))
                {
                    // Window.GetWindow returns the window that hosts this control; the cast throws
                    // InvalidCastException if that window is not a MainWindow.
                    MainWindow window = (MainWindow)MainWindow.GetWindow(this);
                    string localPath = IFMXMLFileName.Text;
                    System.Configuration.Configuration exe = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    Data.ZENNETRAOptions.GUIOptions.NetworkXMLPath = IFMXMLNetworkPath.Text;
                    Data.ZENNETRAOptions.GUIOptions.LocalXMLPath = IFMXMLFileName.Text;
                    exe.Save(ConfigurationSaveMode.Modified);
                    ConfigurationManager.RefreshSection("appSettings");
                    window.Cursor = Cursors.Wait;
                    Data.MachineFolder.LoadMachines(localPath, Data.ZENNETRAOptions.GUIOptions.UseNetworkXML);
                    // Setting the property panel's DataContext to an empty string unbinds it from
                    // any item that was shown before the reload.
                    window.PropertyList.DataContext = "";
                    window.Cursor = Cursors.Arrow;
                }
            }
        }

        /// <summary>
        /// Only stores the network path; nothing is reloaded until Sync is pressed.
        /// </summary>
        private void ZENNETRANetworkPathButton_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(2000, "{0}", GetHashCode()))
                {
                    System.Configuration.Configuration exe = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    Data.ZENNETRAOptions.GUIOptions.NetworkXMLPath = IFMXMLNetworkPath.Text;
                    exe.Save(ConfigurationSaveMode.Modified);
                    ConfigurationManager.RefreshSection("appSettings");
                }
            }
        }

        /// <summary>
        /// Switches the controls to network mode and stores the flag as true before saving the
        /// configuration.
        /// </summary>
        private void UseNetworkPathCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(2000, "{0}", GetHashCode()))
                {
                    LoadFromXMLButton.IsEnabled = false;
                    SyncXMLButton.IsEnabled = true;
                    IFMXMLNetworkPath.IsEnabled = true;
                    ZENNETRANetworkPathButton.IsEnabled = true;
                    System.Configuration.Configuration exe = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    Data.ZENNETRAOptions.GUIOptions.UseNetworkXML = true;
                    exe.Save(ConfigurationSaveMode.Modified);
                    ConfigurationManager.RefreshSection("appSettings");
                }
            }
        }

        /// <summary>
        /// Mirror of the Checked handler: it restores local mode and stores the flag as false.
        /// </summary>
        private void UseNetworkPathCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(2000, "{0}", GetHashCode()))
                {
                    LoadFromXMLButton.IsEnabled = true;
                    SyncXMLButton.IsEnabled = false;
                    IFMXMLNetworkPath.IsEnabled = false;
                    ZENNETRANetworkPathButton.IsEnabled = false;
                    System.Configuration.Configuration exe = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                    Data.ZENNETRAOptions.GUIOptions.UseNetworkXML = false;
                    exe.Save(ConfigurationSaveMode.Modified);
                    ConfigurationManager.RefreshSection("appSettings");
                }
            }
        }

        /// <summary>
        /// The (bool) cast throws if IsChecked is null, which can happen only on a three-state
        /// checkbox.
        /// </summary>
        private void ShowTagsCheckBox_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(2000, "{0}", GetHashCode()))
                {
                    // Convert.ToString(bool) gives "True" or "False", the same form that
                    // Convert.ToBoolean reads back in InitControl.
                    Data.ZENNETRAOptions.GUIOptions.ShowTags = Convert.ToString((bool)ShowTagsCheckBox.IsChecked);
                    // Redraws the server list right away so the tag setting is visible without a
                    // restart.
                    ZENNETRAMainWindow.UpdateServerlist();
                }
            }
        }

        /// <summary>
        /// Only the in-memory GUIOptions value changes here; this handler calls neither Serialize
        /// nor the configuration save.
        /// </summary>
        private void cbMinimizeToSystemTray_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(2000, "{0}", GetHashCode()))
                {
                    Data.ZENNETRAOptions.GUIOptions.MinimizeToSystemTray = Convert.ToString((bool)cbMinimizeToSystemTray.IsChecked);
                }
            }
        }


        private void cbNgConfigMiddleClick_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(2000, "{0}", GetHashCode()))
                {
                    Data.ZENNETRAOptions.GUIOptions.MiddleClickNgConfig = Convert.ToString((bool)cbNgConfigMiddleClick.IsChecked);
                }
            }
        }

        private void ScrollableMenuCheckBox_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(2000, "{0}", GetHashCode()))
                {
                    // The option is stored first, then the host window is asked to apply scrolling
                    // to its menu.
                    Data.ZENNETRAOptions.GUIOptions.ScrollableMenu = Convert.ToString((bool)ScrollableMenuCheckBox.IsChecked);
                    MainWindow window = (MainWindow)MainWindow.GetWindow(this);
                    window.SetMenuScrollable();
                }
            }
        }

        private void ThemesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(2000, "{0}", GetHashCode()))
                {
                    ComboBox comboBox = (ComboBox)sender;
                    // The comparison ignores case, but SwitchTheme matches names exactly, so the
                    // stored value must keep the list's casing. InitControl ensures this by
                    // replacing any value that is not in the list.
                    if (!Data.ZENNETRAOptions.GUIOptions.ApplicationTheme.Equals((string)comboBox.SelectedValue, StringComparison.CurrentCultureIgnoreCase))
                    {
                        Data.ZENNETRAOptions.GUIOptions.ApplicationTheme = (string)comboBox.SelectedValue;                    
                    }
                    // The theme is reapplied even when the selection equals the stored value.
                    SwitchTheme(Data.ZENNETRAOptions.GUIOptions.ApplicationTheme);
                } 

                // Runs after the trace scope closes but still inside the lock, so the icon is
                // updated after the new dictionaries are in place.
                MainWindow window = (MainWindow)MainWindow.GetWindow(this);
                window.UpdateIcon();
            }
        }

        /// <summary>
        /// Replaces the application's theme resources with the one dictionary for the named theme.
        /// Example: "Dark Theme" loads Themes/DarkTheme.xaml from the entry assembly through a pack
        /// URI built from that assembly's name. A name that matches no case leaves no merged
        /// dictionaries at all.
        /// </summary>
        public static void SwitchTheme(string theme)
        {
            // Clear removes every merged dictionary, including any that did not come from a theme,
            // before the new one is added.
            Application.Current.Resources.MergedDictionaries.Clear();
            switch (theme)
            {
                case "Old Theme":
                    Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Themes/OldTheme.xaml", UriKind.RelativeOrAbsolute) });
                    break;
                case "Dark Theme":
                    Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Themes/DarkTheme.xaml", UriKind.RelativeOrAbsolute) });
                    break;
                case "Light Theme":
                    Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/" + Assembly.GetEntryAssembly().GetName().Name + ";component/Themes/LightTheme.xaml", UriKind.RelativeOrAbsolute) });
                    break;
            }
        }

        /// <summary>
        /// Unlike the other checkbox handlers, this one calls Serialize, so the setting is
        /// persisted at once.
        /// </summary>
        private void SingleInstanceCheckBox_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(2000, "{0}", GetHashCode()))
                {
                    Data.ZENNETRAOptions.GUIOptions.SingleInstance = Convert.ToString((bool)SingleInstanceCheckBox.IsChecked);
                    Data.ZENNETRAOptions.GUIOptions.Serialize();
                    // The toast appears only when single-instance mode is turned off; turning it
                    // on shows nothing.
                    if (!(bool)SingleInstanceCheckBox.IsChecked)
                    {
                        SuccessToaster.Toast("Multiple instance for the ZENNETRA are now available.", ToasterPosition.ApplicationBottomRight, ToasterAnimation.SlideInFromRight, 10d);
                    }
                }
            }
        }
    }
}
