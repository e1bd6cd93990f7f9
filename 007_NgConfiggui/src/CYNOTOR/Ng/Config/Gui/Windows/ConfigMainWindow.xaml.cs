/*
 * Single shared window that lists open configurations. OpenConfig adds an item with a title,
 * management service and keys, and CloseConfig removes one by Id and closes the window once none
 * remain. A close request is cancelled instead: the list is cleared and the window hidden, so the
 * same instance can be shown again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using MahApps.Metro;
using MahApps.Metro.Controls;
using NgConfig.gui.Controls;

using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Config.Gui.Windows
{
    /// <summary>
    /// Interaction logic for ConfigMainWindow.xaml
    /// </summary>
    public partial class ConfigMainWindow : MetroWindow
    {
        /// <summary>
        /// Created once when the type is initialized; the private constructor makes this the only
        /// instance.
        /// </summary>
        public static readonly ConfigMainWindow Instance = new ConfigMainWindow();


        public bool AlignText { get; set; }


        private ConfigMainWindow()
        {
            AlignText = true;

            InitializeComponent();
        }

        public void OpenConfig(string title, string managementService, List<string> keys)
        {
            using (var logTracer = CLogTrace.FunctionEntry(2000, "{0}", this.GetHashCode()))
            {
                _Configurations.ConfigItems.Add(new MultiConfig.ConfigItem() { Title = title, ManagementService = managementService, Keys = keys });
            }
        }

        public void CloseConfig(int Id)
        {
            using (var logTracer = CLogTrace.FunctionEntry(2000, "{0}", this.GetHashCode()))
            {
                // Single throws if no item, or more than one, has this Id.
                var item = _Configurations.ConfigItems.Single(x => x.Id == Id);

                _Configurations.ConfigItems.Remove(item);

                // Removing the last item triggers the close, which Window_Closing turns into
                // clear-and-hide.
                if (_Configurations.ConfigItems.Count == 0)
                {
                    Close();
                }
            }
        }


        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

            // Holds the shared synchronization object, so clearing the list cannot interleave with
            // other code that locks the same object.
            lock (global::cynotor.ng.synchronization)
            {
                using (var logTracer = CLogTrace.FunctionEntry(2000, "{0}", this.GetHashCode()))
                {

                    // Cancelling keeps the singleton usable; it is hidden, not disposed.
                    e.Cancel = true;
                    this._Configurations.ConfigItems.Clear();
                    this.Visibility = System.Windows.Visibility.Hidden;
                }
            }

        }
    }
}
