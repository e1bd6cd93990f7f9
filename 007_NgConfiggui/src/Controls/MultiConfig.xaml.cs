using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace NgConfig.gui.Controls
{
    /// <summary>
    /// Interaction logic for MultiConfig.xaml
    /// </summary>
    public partial class MultiConfig : UserControl
    {
        /// <summary>
        /// Read-only reference; callers add or remove items, and the ItemsControl follows through
        /// collection notifications.
        /// </summary>
        public ObservableCollection<ConfigItem> ConfigItems
        {
            get { return _ConfigItems; }
        }
        private ObservableCollection<ConfigItem> _ConfigItems = new ObservableCollection<ConfigItem>();

        public MultiConfig()
        {
            InitializeComponent();
            _TheItems.ItemsSource = _ConfigItems;
        }

        /// <summary>
        /// Hands each opened configuration to the ConfigControl the item template made for it: the title, the Id the
        /// close button reports back, and the management service and keys that start the tree's Refresh.
        /// </summary>
        private void ConfigControl_Loaded(object sender, RoutedEventArgs e)
        {
            ConfigControl control = (ConfigControl)sender;
            ConfigItem item = control.DataContext as ConfigItem;
            if (item == null)
            {
                return;
            }
            control.tbTitle.Text = item.Title;
            control.tbCloseButton.Tag = item.Id;
            control.TheTree.Keys = item.Keys;
            control.TheTree.ManagementService = item.ManagementService;
        }

        public class ConfigItem
        {
            /// <summary>
            /// One static counter is shared by every ConfigItem in the process. Ids start at 0 and
            /// increase by one per construction.
            /// </summary>
            private static int _NextId = 0;
            public ConfigItem()
            {
                Id = _NextId++;
                Keys = new List<string>();
            }

            public int Id { get; set; }
            public string Title { get; set; }
            public string ManagementService { get; set; }
            public List<string> Keys { get; set; }
        }
    }
}
