/*
 * Filter view over the working configuration: seven text boxes each hold one search term, and
 * Enter in a box or a timer expiry reruns the query with all the terms and shows the matching
 * nodes in FilterDataGrid. Edits to a row's value, made by Enter, by losing focus or through the
 * replace dialog, are written to the row's GuiNode with isExternalChange raised only for the
 * assignment, and then the parent's commit list is refreshed. Event handlers take the shared
 * cynotor.ng.synchronization lock, and _Parent must be set before any of them runs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NgConfig.gui.Code;
using NgConfig.gui.Windows;
using Cynotor.Ng.TimersV2;

namespace NgConfig.gui.Controls
{
    /// <summary>
    /// Interaction logic for FilterGrid.xaml
    /// </summary>
    public partial class FilterGrid : UserControl, ITimers
    {
        public System.Windows.Controls.ContextMenu FilterContextMenu = new System.Windows.Controls.ContextMenu();
        public ConfigControl _Parent;
        /// <summary>
        /// Last text taken from each filter box; these persist between runs, so a new term in one
        /// box is combined with the terms already entered in the others.
        /// </summary>
        private String MachineName = "";
        private String ApplicationName = "";
        private String ApplicationInstance = "";
        private String DataPart = "";
        private String PathName = "";
        private String KeyName = "";
        private String ValueName = "";

        public FilterGrid()
        {
            InitializeComponent();
        }

        private void TextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                if (e.Key == Key.Return)
                {
                    RunFilter(sender);
                }
            }
        }

        /// <summary>
        /// The timer hands back the text box it was started for as clientReference; RunFilter casts
        /// it, so any other object would fail inside the queued delegate.
        /// </summary>
        void ITimers.Expired(object systemReference, object clientReference)
        {
            RunFilter(clientReference);
        }

        private void RunFilter(object clientReference)
        {
            // BeginInvoke queues the work on the UI thread and returns at once, so the callers'
            // lock covers only the queuing, not the field update or the query.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                TextBox tb = (TextBox)clientReference;

                // A box whose name matches none of these updates no term but still reruns the
                // query with the stored ones.
                if (((TextBox)clientReference).Name.Equals("tbMachineName"))
                {
                    MachineName = tb.Text;
                } else if (((TextBox)clientReference).Name.Equals("tbApplicationName"))
                {
                    ApplicationName = tb.Text;
                } else if (((TextBox)clientReference).Name.Equals("tbApplicationInstance"))
                {
                    ApplicationInstance = tb.Text;
                } else if (((TextBox)clientReference).Name.Equals("tbDataPartName"))
                {
                    DataPart = tb.Text;
                } else if (((TextBox)clientReference).Name.Equals("tbPathName"))
                {
                    PathName = tb.Text;
                } else if (((TextBox)clientReference).Name.Equals("tbKeyName"))
                {
                    KeyName = tb.Text;
                } else if (((TextBox)clientReference).Name.Equals("tbValueName"))
                {
                    ValueName = tb.Text;
                }
                
                // Without a data source the grid keeps its current rows.
                if (_Parent.TheTree.DataSource != null)
                {
                    setDataSource(_Parent.TheTree.DataSource.GuiWorkingConfig.FindAllNodesWhoStartWith(MachineName, ApplicationName, ApplicationInstance, DataPart, PathName, KeyName, ValueName));
                }
            }), new object[] { });
        }

        public void Refresh()
        {
            if (_Parent.TheTree.DataSource != null)
            {
                setDataSource(_Parent.TheTree.DataSource.GuiWorkingConfig.FindAllNodesWhoStartWith(MachineName, ApplicationName, ApplicationInstance, DataPart, PathName, KeyName, ValueName));
            } 
        }

        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                // update the Value prior to commit.
                TextBox tb = (TextBox)sender;
                GuiNode gn = (GuiNode)tb.DataContext;

                // Enter writes the box's text into the row's node; the flag is set just around the
                // assignment and cleared after it.
                if (e.Key == Key.Return)
                {
                    gn.isExternalChange = true;
                    gn.Value = tb.Text;
                    gn.isExternalChange = false;
                    _Parent.CommitControl.UpdateOnlyNewAndModifiedCommitList();
                }
            }
        }

        private void cxmItemReplace_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                ReplaceWindow replaceWindow = new ReplaceWindow();
                replaceWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                // The window is modal, so its result text is read only after it closes; a window
                // closed without OK leaves the rows as they are.
                replaceWindow.ShowDialog();
                if (replaceWindow.result == null)
                {
                    return;
                }

                // Every selected row gets the same replacement text, and the commit list is
                // refreshed once after the loop.
                foreach (GuiNode gn in FilterDataGrid.SelectedItems)
                {
                    gn.isExternalChange = true;
                    gn.Value = replaceWindow.tbResult.Text;
                    gn.isExternalChange = false;
                }
                _Parent.CommitControl.UpdateOnlyNewAndModifiedCommitList();
            }
        }

        private void ColumnTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                if (e.Key == Key.Return)
                {
                    RunFilter(sender);
                }
            }
        }

        private void tbValueName_LostFocus(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                // update the Value prior to commit.
                TextBox tb = (TextBox)sender;
                GuiNode gn = (GuiNode)tb.DataContext;

                gn.isExternalChange = true;
                gn.Value = tb.Text;
                gn.isExternalChange = false;
                _Parent.CommitControl.UpdateOnlyNewAndModifiedCommitList();
            }
        }

        private void setDataSource(List<GuiNode> list)
        {
            // An empty result is given one blank GuiNode, so the grid is handed a list of one row
            // rather than none; the passed list itself is changed.
            if (list.Count==0)
            {
                list.Add(new GuiNode());
            }
            FilterDataGrid.ItemsSource = list;
        }
    }
}
