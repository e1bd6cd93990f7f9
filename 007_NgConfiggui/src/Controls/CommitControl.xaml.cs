/*
 * Lists the pending changes of the configuration tree in a grid, reverts chosen rows, and sends
 * the rest to the management service as one set session. The rows come from the data source's new,
 * modified and deleted nodes. Each revert edits the working tree, and the list is then rebuilt
 * from the data source rather than from the grid. A commit starts a session that reports back
 * through ISet.Success or ISet.Failed, and the buttons and tree stay disabled until one of these
 * queues their re-enabling on the dispatcher. Handlers take the shared synchronization lock before
 * touching the tree, and _Parent must be set before any member runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Cynotor.Config;
using Cynotor.Config.Set;
using Cynotor.Ng;
using Cynotor.Ng.Config.Gui.Windows;

namespace NgConfig.gui.Controls
{
    /// <summary>
    /// Interaction logic for CommitControl.xaml
    /// </summary>
    public partial class CommitControl : UserControl, ISet
    {
        /// <summary>
        /// Handle of the running set session, filled through the out parameter of Start. It is
        /// non-null from a started commit until Success or Failed clears it, and a new commit
        /// cancels any leftover one first.
        /// </summary>
        private object _SetSession = null;
        /// <summary>
        /// The owning config control, assigned in its constructor; every method here reaches the
        /// tree and data source through it.
        /// </summary>
        public ConfigControl _Parent;
        
        public CommitControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Rebuilds the grid from the data source, with new and modified rows first and deleted
        /// rows appended after them, then resizes the columns. With no data source the grid keeps
        /// its old rows.
        /// </summary>
        public void UpdateCommitList()
        {
            if (this._Parent.TheTree.DataSource != null)
            {
                List<CommitAction> comList = this._Parent.TheTree.DataSource.GetNewAndModifiedNodes();
                comList.AddRange(this._Parent.TheTree.DataSource.GetDeletedNodes());

                this.dgItemsToCommit.ItemsSource = comList;
                SetColumnWidths();
            }
        }
        /// <summary>
        /// Same as UpdateCommitList but leaves out deleted rows; the work runs inside a trace scope
        /// opened by the using block.
        /// </summary>
        public void UpdateOnlyNewAndModifiedCommitList()
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(1000, "{0}", this.GetHashCode()))
            {
                if (this._Parent.TheTree.DataSource == null)
                {
                    return;
                }

                List<CommitAction> comList = this._Parent.TheTree.DataSource.GetNewAndModifiedNodes();

                this.dgItemsToCommit.ItemsSource = comList;
                SetColumnWidths();
            }
        }

        /// <summary>
        /// Commits all pending changes. It asks for confirmation when anything is deleted, starts a
        /// new set session with this control as the callback target, and once the start succeeds it
        /// locks the UI until the session reports back.
        /// </summary>
        private void btnCommit_Click(object sender, RoutedEventArgs e)
        {
            // Stays false unless Start returns true, so having nothing to commit also leads to the
            // message below.
            bool commituButtonIsAvailable = false;

            lock (cynotor.ng.synchronization)
            {
                using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(1000, "{0}", this.GetHashCode()))
                {
                    if (this._Parent.TheTree.DataSource == null)
                    {
                        return;
                    }

                    List<CommitAction> Deleted = this._Parent.TheTree.DataSource.GetDeletedNodes();
                    List<CommitAction> NewAndModified = this._Parent.TheTree.DataSource.GetNewAndModifiedNodes();

                    // Choosing Cancel here returns before any session is touched, leaving the
                    // pending changes as they are.
                    if (Deleted.Count > 0)
                    {
                        if (MessageBox.Show("You are about to delete nodes, are you sure?",
                                            "Caution!", MessageBoxButton.OKCancel, MessageBoxImage.Warning)
                                            == MessageBoxResult.Cancel)
                        {
                            return;
                        }
                    }

                    if ((Deleted.Count > 0) || (NewAndModified.Count > 0))
                    {
                        if (_SetSession != null)
                        {
                            // CancelSession if we already had a session.
                            vsnconfig.config.set.Cancel(_SetSession);
                            _SetSession = null;
                        }

                        // The session handle arrives through the out argument; passing this makes
                        // ISet.Success or ISet.Failed the end of the commit.
                        commituButtonIsAvailable = vsnconfig.config.set.Start(this._Parent.TheTree.ManagementService, NewAndModified, Deleted, this, null, out _SetSession);
                    }
                }
            }

            if (!commituButtonIsAvailable)
            {
                MessageBox.Show("Unable to commit changes. Managementservice down? Or starting up?");
                return;
            }

            // Buttons and tree are disabled so no edit or second commit can start while the
            // session runs; Success and Failed restore exactly these four settings and the cursor.
            this._Parent.Cursor = Cursors.Wait;

            this.btnCommit.IsEnabled = false;
            this.btnCancel.IsEnabled = false;
            this.btnRefresh.IsEnabled = false;
            this._Parent.TheTree.IsEnabled = false;        
        }

        /// <summary>
        /// Reverts every row currently shown in the grid, then reloads the list from the data
        /// source.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(1000, "{0}", this.GetHashCode()))
                {
                    // Reverting only changes the working tree, not the grid's item list, so this
                    // loop over the grid items is not disturbed; the list is replaced only
                    // afterwards.
                    foreach (CommitAction item in this.dgItemsToCommit.Items)
                    {
                        DeleteCommitItem(item);
                    }

                    _Parent.CommitControl.UpdateCommitList();
                }
            }
        }
       
        /// <summary>
        /// Clears the session and queues two dispatcher actions, the config refresh and the
        /// re-enabling of the UI, so both run on the dispatcher thread whatever thread calls back.
        /// </summary>
        void ISet.Success(object SystemReference, object ClientReference)
        {
            this._SetSession = null;
            Application.Current.Dispatcher.BeginInvoke(new Action(UpdateActualConfig));
            this.Dispatcher.BeginInvoke(new Action(() =>
                                                                  {
                                                                      _Parent.Cursor = Cursors.Arrow;
                                                                      btnCommit.IsEnabled = true;
                                                                      btnCancel.IsEnabled = true;
                                                                      btnRefresh.IsEnabled = true;
                                                                      _Parent.TheTree.IsEnabled = true;
                                                                  }));
        }
        /// <summary>
        /// Clears the session, queues the re-enabling of the UI and shows the given description.
        /// Unlike Success, it leaves the pending changes and the list untouched.
        /// </summary>
        void ISet.Failed(object SystemReference, object ClientReference, string Description)
        {
            this._SetSession = null;

            this.Dispatcher.BeginInvoke(new Action(() =>
                                                                  {
                                                                      _Parent.Cursor = Cursors.Arrow;
                                                                      btnCommit.IsEnabled = true;
                                                                      btnCancel.IsEnabled = true;
                                                                      btnRefresh.IsEnabled = true;
                                                                      _Parent.TheTree.IsEnabled = true;
                                                                  }));
            MessageBox.Show(Description);
        }

        /// <summary>
        /// After a successful commit, makes the data source update its actual config, rebuilds the
        /// list from it, then calls MakeAllValuesBlack on the tree.
        /// </summary>
        private void UpdateActualConfig()
        {
            this._Parent.TheTree.DataSource.UpdateActualConfig();
            UpdateCommitList();
            this._Parent.TheTree.MakeAllValuesBlack();
        }

        /// <summary>
        /// Delete reverts all selected rows, rebuilds the list, and then selects the row now
        /// sitting at the index the last selected item had. For example, with rows 3 and 4 selected
        /// and row 4 last, the row formerly at 6 moves up to index 4 and is selected; if fewer than
        /// five rows remain, nothing is selected.
        /// </summary>
        private void dgItemsToCommit_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(1000, "{0}", this.GetHashCode()))
                {
                    if (e.Key == Key.Delete)
                    {
                        if (this.dgItemsToCommit.SelectedItems.Count > 0)
                        {
                            List<CommitAction> items = dgItemsToCommit.SelectedItems.Cast<CommitAction>().ToList();

                            CommitAction LowestItem = items[items.Count - 1];

                            // The index is read before reverting, because rebuilding the list
                            // below replaces all items.
                            int index = dgItemsToCommit.Items.IndexOf(LowestItem);

                            foreach (CommitAction item in items)
                            {
                                DeleteCommitItem(item);
                            }

                            UpdateCommitList();
                            SetColumnWidths();

                            if (index < dgItemsToCommit.Items.Count)
                            {
                                dgItemsToCommit.SelectedItem = dgItemsToCommit.Items[index];
                                
                            }

                            // Focus returns to the grid so further Delete presses reach this
                            // handler.
                            this.dgItemsToCommit.Focus();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Undoes one pending change in the working tree according to its action type. The lock is
        /// the same shared object that callers already hold, and C# locks are re-entrant, so
        /// nesting does not block.
        /// </summary>
        private void DeleteCommitItem(CommitAction item)
        {
            lock(cynotor.ng.synchronization)
            {
                switch (item.Action)
                {
                    case CommitAction.EActionType.Update:
                        {
                            // Finds the changed node by its full path, then writes back the old
                            // value and old value type only where they differ. Each assignment is
                            // wrapped with isExternalChange raised just before it and lowered
                            // again just after.
                            GuiNode Node = this._Parent.TheTree.DataSource.GuiWorkingConfig.TravelTree(item.Path + "\\" + item.Name, item.Value, item.Type);
                            
                            if (item.OldValue != Node.Value)
                            {
                                Node.isExternalChange = true;
                                Node.Value = item.OldValue;
                                Node.isExternalChange = false;
                            }

                            if (item.OldValueType != Node.ValueType)
                            {
                                Node.isExternalChange = true;
                                Node.ValueType = item.OldValueType;
                                Node.isExternalChange = false;
                            }
                        }
                        break;

                    // An inserted node is removed again: its children are emptied first, then it
                    // is taken out of its parent's SubNodes, or out of the working config itself
                    // when it has no parent.
                    case CommitAction.EActionType.Insert:
                        {
                            GuiNode node = this._Parent.TheTree.DataSource.GuiWorkingConfig.TravelTree(item.Path + "\\" + item.Name, item.Value, item.Type);

                            if (node != null)
                            {
                                if (node.SubNodes != null)
                                {
                                    node.SubNodes.Clear();
                                    node.SubNodes = null;
                                }

                                if (node.Parent != null)
                                {
                                    node.Parent.SubNodes.Remove(node);
                                }
                                else
                                {
                                    this._Parent.TheTree.DataSource.GuiWorkingConfig.Remove(node);
                                }
                            }
                        }
                        break;

                    // A deleted node is put back. TravelTree with the bare Path finds the node it
                    // lived under; if that node is found, it rebuilds the child from the commit
                    // row.
                    case CommitAction.EActionType.Delete:
                        {
                            GuiNode node = this._Parent.TheTree.DataSource.GuiWorkingConfig.TravelTree(item.Path);
                            if (node != null)
                            {
                                node.isExternalChange = true;
                                node.InsertNodeByCommitAction(item);
                                node.isExternalChange = false;
                            }
                            else
                            {
                                // Without that node, the path is cut into segments. The first
                                // segment is dropped, and one more leading segment is dropped for
                                // each non-empty root key, by count rather than by matching text.
                                // For Path X\R\S\T and one non-empty root key, S and T remain and
                                // go to InsertNodeByPath.
                                List<string> items = item.Path.Split('\\').ToList();
                                items.RemoveAt(0);

                                foreach (string key in this._Parent.TheTree.DataSource.GuiWorkingConfig._Rootkey)
                                {
                                    if (key != "")
                                    {
                                        items.RemoveAt(0);
                                    }
                                }

                                this._Parent.TheTree.DataSource.GuiWorkingConfig.InsertNodeByPath(item, items);
                            }
                        }
                        break;
                }
            }
        }
        private void SetColumnWidths()
        {
            // If one row has a very long value it will be to high and
            // centered so we need to calculate the max of every column and use that value if
            // it is longer than the text in the column header.
            foreach (DataGridColumn dc in this.dgItemsToCommit.Columns)
            {
                double value;
                double max = 0;

                foreach (CommitAction item in this.dgItemsToCommit.Items)
                {
                    double temp = 0;

                    // Headers are matched by their text; a header not listed falls to default,
                    // adds zero width and so leaves that column at its header width.
                    switch (dc.Header.ToString())
                    {
                        case "Value":
                            temp = GetTextSize(item.Value.ToString());
                            break;
                        case "Path":
                            temp = GetTextSize(item.Path);

                            break;

                        case "Name":
                            temp = GetTextSize(item.Name);

                            break;

                        case "Old Value":
                            temp = GetTextSize(item.OldValue.ToString());
                            break;

                        case "Type":
                            temp = GetTextSize(item.Type);
                            break;

                        case "Action":
                            temp = GetTextSize(item.Action.ToString());
                            break;

                        default:
                            break;
                    }

                    if (temp > max)
                    {
                        max = temp;
                    }
                }

                value = max;

                // Each column is pinned to one width by setting MinWidth and MaxWidth equal: the
                // widest cell when that exceeds the header, else the header. For example, a Path
                // header measuring 40 with a longest path of 180 gives 180.
                if (value > GetTextSize(dc.Header.ToString()))
                {
                    dc.MaxWidth = value;
                    dc.MinWidth = value;
                }
                else
                {
                    dc.MaxWidth = GetTextSize(dc.Header.ToString());
                    dc.MinWidth = dc.MaxWidth;
                }
            }
        }
        /// <summary>
        /// Measures the text plus two T characters, which adds the same two-glyph margin to every
        /// cell and header.
        /// </summary>
        private double GetTextSize(string text)
        {
            Size S = MeasureTextSize((text + "TT"), this.dgItemsToCommit.FontFamily, this.dgItemsToCommit.FontStyle, this.dgItemsToCommit.FontWeight, this.dgItemsToCommit.FontStretch, this.dgItemsToCommit.FontSize);
            return S.Width;
        }

        /// <summary>
        /// Measures one line with the grid's typeface and size through FormattedText in the current
        /// culture; the black brush does not affect the size.
        /// </summary>
        private static Size MeasureTextSize(string text, FontFamily fontFamily, FontStyle fontStyle, FontWeight fontWeight, FontStretch fontStretch, double fontSize)
        {
            FormattedText ft = new FormattedText(
                text, System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(fontFamily, fontStyle, fontWeight, fontStretch),
                fontSize, Brushes.Black);

            return new Size(ft.Width, ft.Height);
        }

        /// <summary>
        /// The tree's current data source is stored as ReferenceDoubleConfig before Refresh runs,
        /// and this assignment happens outside the lock.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            this._Parent.TheTree.ReferenceDoubleConfig = this._Parent.TheTree.DataSource;
            lock (cynotor.ng.synchronization)
            {
                using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(1000, "{0}", this.GetHashCode()))
                {
                    this._Parent.TheTree.Refresh();
                }
            }
        }
    }
}
