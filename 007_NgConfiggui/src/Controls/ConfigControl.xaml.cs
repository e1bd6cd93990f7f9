/*
 * Hosts a config tree and its commit panel, and links them by handing itself as _Parent to the
 * commit control, the tree, and the tree's filter control and filter grid during construction. The
 * search box fills a filter list from the tree's working config as the user types. The button
 * toggles between the plain tree and a filter grid, and this choice is mirrored in the ConfigView
 * property, which raises PropertyChanged for bindings on that button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cynotor.Ng;
using Cynotor.Ng.Config.Gui.Windows;
using System.ComponentModel;

namespace NgConfig.gui.Controls
{
    /// <summary>
    /// Interaction logic for ConfigControl.xaml
    /// </summary>
    public partial class ConfigControl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public enum ConfigViews { SQLView, TreeView };

        private ConfigViews _configView { get; set; }
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public ConfigViews ConfigView
        {
            get
            {
                return _configView;
            }
            set
            {
                _configView = value;

                OnPropertyChanged("ConfigView");
            }
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public ConfigControl()
        {
            InitializeComponent();
            // The filter button binds to this control, so it sees ConfigView changes.
            this.FilterGridButton.DataContext = this;

            this.ConfigView = ConfigViews.SQLView;

            this.CommitControl._Parent = this;
            this.TheTree._Parent = this;
            this.TheTree.filterControl._Parent = this;
            this.TheTree.filterGrid._Parent = this;
        }
        /// <summary>
        /// Closes this tab through the main window using the int stored in the close button's Tag;
        /// with no tag nothing happens.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(1000, "{0}", this.GetHashCode()))
                {
                    if (this.tbCloseButton.Tag != null)
                    {
                        ConfigMainWindow.Instance.CloseConfig((int)this.tbCloseButton.Tag);
                    }
                }
            }
        }
        /// <summary>
        /// Unboxes the Tag directly, so it must already hold an int.
        /// </summary>
        public int GetIndex()
        {
            return (int)this.tbCloseButton.Tag;
        }

        /// <summary>
        /// The filter control is made visible on any key, then hidden again by Escape or by empty
        /// text. Escape does not return, so with non-empty text the list is still refilled behind
        /// the hidden control from FindAllNodesWhoStartWith.
        /// </summary>
        private void tbSearch_KeyUp(object sender, KeyEventArgs e)
        {
            // If the user hasn't entered anything, dont show anything
            if (this.TheTree.filterControl.Visibility == Visibility.Hidden)
            {
                this.TheTree.filterControl.Visibility = Visibility.Visible;
            }

            if (e.Key == Key.Escape)
            {
                this.TheTree.filterControl.Visibility = Visibility.Hidden;
            }

            if (this.tbSearch.Text == "")
            {
                this.TheTree.filterControl.Visibility = Visibility.Hidden;
                return;
            }

            if (this.TheTree.DataSource != null)
            {
                this.TheTree.filterControl.FilteredItemsList.ItemsSource = this.TheTree.DataSource.GuiWorkingConfig.FindAllNodesWhoStartWith(this.tbSearch.Text);
                this.TheTree.filterControl.FilteredItemsList.Visibility = Visibility.Visible;
                this.TheTree.filterControl.SearchTag = tbSearch.Text;
            }
        }

        private void FindCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.tbSearch.Focus();
         }

        private void FindCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Toggles by the filter grid's current visibility. Showing it switches ConfigView to
        /// TreeView and refreshes the grid; hiding it switches back to SQLView and drops the grid's
        /// items.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (this.TheTree.filterGrid.Visibility == Visibility.Hidden)
            {
                this.ConfigView = ConfigViews.TreeView;

                this.TheTree.ShowFilterGrid(true);
                this.TheTree.filterGrid.Refresh();
            }
            else
            {
                this.ConfigView = ConfigViews.SQLView;

                this.TheTree.ShowFilterGrid(false);
                this.TheTree.filterGrid.FilterDataGrid.ItemsSource = null;
            }
        }
    }
}
