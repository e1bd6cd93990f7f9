using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NgConfig.gui.ViewContracts;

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
