/*
 * Lets the user build and manage server label presets. Each preset is a named list of labels with
 * a selection method and a status, kept in the shared ZENNETRAOptions.GUIOptions.ServerLabels
 * collection that the preset list shows. Labels move between an available list and a selected
 * list. Saving checks the selection and the name, appends a new ServerLabel and resets both lists.
 * Delete, enable, disable and the up/down buttons act directly on the selected presets in the
 * shared collection. After every change except reordering, the owning MainWindow is told through
 * UpdateLabelSelection, so parentWindow must be set before those buttons are used.
 */
using ZENNETRA.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Cynotor.Ng.LogTrace;
using static ZENNETRA.Data.IFMGUIOptions;

namespace ZENNETRA
{
    /// <summary>
    /// Interaction logic for LabelsConfiguration.xaml
    /// </summary>
    public partial class LabelsConfiguration : MahApps.Metro.Controls.MetroWindow
    {
        public LabelsConfiguration()
        {
            InitializeComponent();
            // Restores the saved window placement; OnClosing writes it back with the matching
            // SaveWindowSettingsWpf call.
            cynotor.ng.gui.windowPosition.LoadWindowSettingsWpf(this);

            // The available list works on a copy of the selectable labels, so moving items to the
            // selected list removes them only from this copy and not from
            // SelectableLabels.Instance.
            LocalServerLabels = new ObservableCollection<string>(SelectableLabels.Instance);
            listbox_availablelabels.ItemsSource = LocalServerLabels;
            // Binds straight to the shared preset collection, so adds, removes and moves on it
            // appear in the list without a manual refresh.
            list_presets.ItemsSource = ZENNETRAOptions.GUIOptions.ServerLabels;
        }

        /// <summary>
        /// This is the window told through UpdateLabelSelection after presets change; it has no
        /// default, so the code that opens this window has to assign it.
        /// </summary>
        public MainWindow parentWindow;

        /// <summary>
        /// These status strings are stored on ServerLabel.status: a new preset starts as INACTIVE,
        /// Enable sets INACTIVE again and Disable sets DISABLED; ACTIVE is never assigned in this
        /// window.
        /// </summary>
        public const string LABEL_STATUS_ACTIVE = "ACTIVE";
        public const string LABEL_STATUS_INACTIVE = "INACTIVE";
        public const string LABEL_STATUS_DISABLED = "DISABLED";
        /// <summary>
        /// These selection method strings are stored on ServerLabel.method and are picked from the
        /// AND, OR and NOT radio buttons when saving.
        /// </summary>
        public const string LABEL_SELECTIONMETHOD_AND = "AND";
        public const string LABEL_SELECTIONMETHOD_OR = "OR";
        public const string LABEL_SELECTIONMETHOD_NOT = "NOT";

        public ObservableCollection<string> LocalServerLabels;
        /// <summary>
        /// Returns the first preset whose name matches, ignoring case under the current culture, or
        /// null if none does; because of this, the save handler treats "Prod" and "prod" as the
        /// same name.
        /// </summary>
        private ServerLabel GetPresetLabelByName(string name)
        {
            ServerLabel returnLabel = null;
            foreach (ServerLabel l in ZENNETRA.Data.ZENNETRAOptions.GUIOptions.ServerLabels)
            {
                if (l.name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                {
                    returnLabel = l;
                    break;
                }
            }
            return returnLabel;
        }

        /// <summary>
        /// Resets the initial presentation of the Server Labels
        /// </summary>
        private void resetAddLists()
        {
            // The available list is rebuilt from the full set because adding labels removed them
            // from the previous copy. The selected list is emptied, the name cleared and AND
            // restored as the method.
            this.LocalServerLabels = new ObservableCollection<string>(SelectableLabels.Instance);
            this.listbox_availablelabels.ItemsSource = LocalServerLabels;
            this.listbox_selectedlabels.Items.Clear();
            this.textbox_presetname.Text = "";
            this.radioButton_and.IsChecked = true;
        }

        /// <summary>
        /// Add label to selected list
        /// </summary>
        private void button_arrowsadd_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied first, because removing an item from LocalServerLabels also
            // drops it from the listbox's SelectedItems, which would change the collection while
            // it is being walked.
            List<object> selected = listbox_availablelabels.SelectedItems.Cast<object>().ToList();
            for (int i = 0; i < selected.Count; i++)
            {
                listbox_selectedlabels.Items.Add(selected[i]);
                LocalServerLabels.Remove((string)selected[i]);
            }
        }

        /// <summary>
        /// Remove label from selected list
        /// </summary>
        private void button_arrowsremove_Click(object sender, RoutedEventArgs e)
        {
            List<object> selected = listbox_selectedlabels.SelectedItems.Cast<object>().ToList();
            for (int i = 0; i < selected.Count; i++)
            {
                // Returned labels go to the end of the available list, not back to their former
                // position.
                LocalServerLabels.Add((string)selected[i]);
                listbox_selectedlabels.Items.Remove(selected[i]);
            }
        }

        /// <summary>
        /// Save changes
        /// </summary>
        private void button_save_Click(object sender, RoutedEventArgs e)
        {
            using (CLogTrace.FunctionEntry())
            {
                // Checks run in this order: at least one selected label, then a non-empty name,
                // then a name not already in use. The first failure logs, shows a message and
                // returns without saving. A name of only spaces passes the emptiness check.
                String name = this.textbox_presetname.Text;

                //check to make sure there are items in the selecteditems list:
                if (listbox_selectedlabels.Items.Count <= 0)
                {
                    cynotor.ng.logtrace.Trace(TraceLevel.ALWAYS, "No labels selected");
                    MessageBox.Show("Please select at least one label.", "Labels", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                if (String.IsNullOrEmpty(name))
                {
                    cynotor.ng.logtrace.Trace(TraceLevel.ALWAYS, "No preset name entered");
                    MessageBox.Show("Please enter a preset name.", "Preset name", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                else
                {
                    //check presest name already in use
                    if (GetPresetLabelByName(name) != null)
                    {
                        cynotor.ng.logtrace.Trace(TraceLevel.ALWAYS, "Preset already exists");
                        MessageBox.Show("Name already in use, please choose another name", "Preset name", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                }

                cynotor.ng.logtrace.Trace(TraceLevel.ALWAYS, "Saving preset with name '%s'", name);

                // The new preset starts INACTIVE; if none of the three radio buttons is checked,
                // method is not assigned here.
                ServerLabel label = new ServerLabel();
                label.name = name;
                label.status = LABEL_STATUS_INACTIVE;
                if (this.radioButton_and.IsChecked == true)     //Select method
                {
                    label.method = LABEL_SELECTIONMETHOD_AND;
                }
                else if (this.radioButton_or.IsChecked == true)
                {
                    label.method = LABEL_SELECTIONMETHOD_OR;
                }
                else if (this.radioButton_not.IsChecked == true)
                {
                    label.method = LABEL_SELECTIONMETHOD_NOT;
                }

                label.labels = new List<string>();
                // Labels are stored in the order they appear in the selected list, which is the
                // order they were added.
                for (int i = 0; i < listbox_selectedlabels.Items.Count; i++)
                {
                    label.labels.Add((string)listbox_selectedlabels.Items[i]);
                }
                // The preset is appended to the shared collection, so it appears last in the
                // preset list.
                ZENNETRA.Data.ZENNETRAOptions.GUIOptions.ServerLabels.Add(label);                                         //Add selected presets to the current presets
                resetAddLists();                                                                                 //reset Lists
                parentWindow.UpdateLabelSelection();
            }

        }

        /// <summary>
        /// Delete a label from current preset
        /// </summary>
        private void button_delete_Click(object sender, RoutedEventArgs e)
        {
            // The prompt shows how many presets are selected; with three selected it asks about
            // '3' item(s). Any answer but Yes leaves the presets as they are.
            if (MessageBox.Show("Are you sure you want to delete '" + list_presets.SelectedItems.Count.ToString() + "' item(s)?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                // Presets are gathered into a separate list first, because removing from
                // ServerLabels, the preset list's source, also removes them from SelectedItems and
                // would upset the index loop.
                List<ServerLabel> removeItem = null;
                for (int i = 0; i < list_presets.SelectedItems.Count; i++)
                {
                    ServerLabel label = (ServerLabel)list_presets.SelectedItems[i];
                    if (label != null)
                    {
                        if (removeItem == null) { removeItem = new List<ServerLabel>(); }
                        removeItem.Add(label);
                    }
                }
                // The parent is notified only when at least one preset was actually removed.
                if (removeItem != null && removeItem.Count > 0)
                {
                    foreach (ServerLabel label in removeItem)
                    {
                        ZENNETRA.Data.ZENNETRAOptions.GUIOptions.ServerLabels.Remove(label);
                    }
                    parentWindow.UpdateLabelSelection();
                }
            }
        }

        /// <summary>
        /// Disable the current preset
        /// </summary>
        private void button_disable_Click(object sender, RoutedEventArgs e)
        {
            // Status is changed in place on the selected ServerLabel objects, which are the same
            // instances held in ServerLabels.
            for (int q = 0; q < list_presets.SelectedItems.Count; q++)
            {
                ServerLabel label = (ServerLabel)list_presets.SelectedItems[q];
                if (label != null)
                {
                    label.status = LABEL_STATUS_DISABLED;
                }
            }
            // The parent refresh is skipped when nothing was selected.
            if (list_presets.SelectedItems.Count > 0)
            {
                parentWindow.UpdateLabelSelection();
            }
        }

        /// <summary>
        /// Enable a preset
        /// </summary>
        private void button_enable_Click(object sender, RoutedEventArgs e)
        {
            for (int q = 0; q < list_presets.SelectedItems.Count; q++)
            {
                ServerLabel label = (ServerLabel)list_presets.SelectedItems[q];
                if (label != null)
                {
                    label.status = LABEL_STATUS_INACTIVE;
                }
            }
            if (list_presets.SelectedItems.Count > 0)
            {
                parentWindow.UpdateLabelSelection();
            }
        }

        /// <summary>
        /// Include shows list with selected more labels
        /// </summary>
        private void list_presets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Builds the union of labels across all selected presets, without duplicates and
            // sorted. For presets with labels b,a and a,c, the list shows a, b, c.
            List<String> newContainsList = null;
            foreach (ServerLabel item in list_presets.SelectedItems)
            {
                if (item.labels.Count > 0)
                {
                    if (newContainsList == null)
                    {
                        newContainsList = new List<string>();
                    }

                    foreach (string containString in item.labels)
                    {
                        if (!newContainsList.Contains(containString))
                        {
                            newContainsList.Add(containString);
                        }
                    }
                }
            }
            // The list stays null when no selected preset has any labels, and a null ItemsSource
            // leaves the contains list empty.
            if (newContainsList != null)
            {
                newContainsList.Sort();
            }
            listBox_selectioncontains.ItemsSource = newContainsList;
        }

        /// <summary>
        /// Move item up the list
        /// </summary>
        private void button_arrowup_Click(object sender, RoutedEventArgs e)
        {
            // Walks from top to bottom so an item just moved up lands at an index already passed
            // and is not moved twice in one click; an item already at index 0 stays put.
            for (int i = 0; i < ZENNETRA.Data.ZENNETRAOptions.GUIOptions.ServerLabels.Count; i++)
            {
                ServerLabel item = ZENNETRA.Data.ZENNETRAOptions.GUIOptions.ServerLabels[i];

                if (list_presets.SelectedItems.Contains(item))
                {
                    int index = ZENNETRA.Data.ZENNETRAOptions.GUIOptions.ServerLabels.IndexOf(item);

                    if (index > 0)
                    {
                        ZENNETRA.Data.ZENNETRAOptions.GUIOptions.ServerLabels.Move(index, index - 1);
                    }
                }
            }
        } 

        /// <summary>
        /// Move item down the list
        /// </summary>
        private void button_arrowdown_Click(object sender, RoutedEventArgs e)
        {
            // Walks from bottom to top for the same reason, and an item already in the last place
            // stays put.
            for (int i = ZENNETRA.Data.ZENNETRAOptions.GUIOptions.ServerLabels.Count - 1; i >= 0; i--)
            {
                ServerLabel item = ZENNETRA.Data.ZENNETRAOptions.GUIOptions.ServerLabels[i];

                if (list_presets.SelectedItems.Contains(item))
                {
                    int index = ZENNETRA.Data.ZENNETRAOptions.GUIOptions.ServerLabels.IndexOf(item);

                    if (index < ZENNETRA.Data.ZENNETRAOptions.GUIOptions.ServerLabels.Count - 1 && index >= 0)
                    {
                        ZENNETRA.Data.ZENNETRAOptions.GUIOptions.ServerLabels.Move(index, index + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Clear selection
        /// </summary>
        private void button_clear_Click(object sender, RoutedEventArgs e)
        {
            // Runs the same reset as after saving: all labels go back to available, and the
            // selection, name and method are cleared.
            resetAddLists();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Placement is saved even if a Closing handler later cancels the close through e.
            cynotor.ng.gui.windowPosition.SaveWindowSettingsWpf(this);
            base.OnClosing(e);
        }
    }
}
