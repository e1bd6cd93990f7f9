/*
 * Refreshes the main window's bound lists from the shared machine and tag-filter state. The
 * property and tag list methods work on the static TagValuesFolder.AllTagValues, whose
 * CheckedItems are what Filtering reads, so UpdateTagList copies a tag's ticked values into
 * CheckedItems before the greying is recomputed. UpdateLabelList rebuilds the shared label choices
 * from every machine, and UpdateServerList turns the filtered machines into the
 * SelectedTagsByMachine entries the server list shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZENNETRA.Data;

namespace ZENNETRA
{
    class GUI
    {
        /// <summary>
        /// Window whose PropertyList gets a new DataContext from UpdatePropertyList.
        /// </summary>
        private readonly MainWindow parent;

        public GUI(MainWindow _parent)
        {
            parent = _parent;
        }

        /// <summary>
        /// Lists the selected tag's values that still occur on machines passing the other filters.
        /// GetCurrentUniqueTagValues ignores this tag's own checks, so ticking one value does not
        /// hide its siblings. A null selection leaves the list unchanged.
        /// </summary>
        public void UpdatePropertyList(TagValuesFolder.TagValuesByTag curSel, string _CustomTag)
        {
            if (curSel != null)
            {
                string curSelKey = curSel.TagName;
                var tagvalues = TagValuesFolder.AllTagValues.FirstOrDefault(x => x.TagName == curSelKey);
                var uniquevalues = Filtering.GetCurrentUniqueTagValues(curSelKey, _CustomTag);
                var TagV = new TagValuesFolder.TagValuesByTag();
                TagV.CheckedItems = new System.Collections.ObjectModel.ObservableCollection<TagValuesFolder.TagValuesByTag.TagValueItem>();
                foreach (var value in tagvalues.Items)
                {
                    // A checked value stays listed even when no filtered machine has it, so it can
                    // still be unticked; values failing both tests are left out rather than
                    // dimmed.
                    if (
                        (uniquevalues.Contains(value.Value) // unique value
                        || // or - enabe disabled tagvalue if it's been checked
                        tagvalues.CheckedItems.Count(x => x.Name == value.Value) > 0
                        ))
                    {
                        value.GreyedValue = 1;
                        TagV.Items.Add(value);
                    }
                }
                // A fresh TagValuesByTag is bound each time, so the shared entry in AllTagValues
                // keeps its full Items list, while the listed item objects themselves get
                // GreyedValue 1.
                parent.PropertyList.DataContext = TagV;
            }
        }
        
        public void UpdateTagList(string CurrentlySelectedTag, string _CustomTag)
        {
            // A null or empty selection skips both steps, leaving checked items and greying as
            // they were.
            if (!string.IsNullOrEmpty(CurrentlySelectedTag))
            {
                // Clear checked items
                TagValuesFolder.AllTagValues.First(x => x.TagName == CurrentlySelectedTag).CheckedItems.Clear();
                // Copy checked items
                foreach (var value in TagValuesFolder.AllTagValues.First(x => x.TagName == CurrentlySelectedTag).Items)
                {
                    // CheckedItems is rebuilt from the IsChecked flags rather than patched, so
                    // unticked values drop out; Filtering matches these new items by Name.
                    if (value.IsChecked)
                    {
                        var item = new TagValuesFolder.TagValuesByTag.TagValueItem();
                        item.Name = value.Value;
                        item.GreyedValue = 1;
                        TagValuesFolder.AllTagValues.First(x => x.TagName == CurrentlySelectedTag).CheckedItems.Add(item);
                    }
                }

                // Enable/disable checked tag values that match/don't match the current filter
                foreach (var tagvalues in TagValuesFolder.AllTagValues)
                {
                    // Each tag is tested against machines matching every other tag's checks; e.g.
                    // with OS=Linux and Role=db ticked, Role=db is dimmed to 0.3 when no Linux
                    // machine matching the custom text has the value db.
                    var uniquevalues = Filtering.GetCurrentUniqueTagValues(tagvalues.TagName, _CustomTag);
                    var checkedItemsCopy = new System.Collections.Generic.List<TagValuesFolder.TagValuesByTag.TagValueItem>();
                    // Iterates a snapshot of the checked items; only their GreyedValue changes.
                    checkedItemsCopy.AddRange(tagvalues.CheckedItems);
                    foreach (var checkedItem in checkedItemsCopy)
                    {
                        if (uniquevalues.Contains(checkedItem.Name))
                        {
                            tagvalues.CheckedItems.First(x => x.Name == checkedItem.Name).GreyedValue = 1;
                        }
                        else
                        {
                            tagvalues.CheckedItems.First(x => x.Name == checkedItem.Name).GreyedValue = 0.3;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the label choices as the sorted distinct label values of all machines,
        /// including those the filters hide; null or empty Labels add nothing.
        /// </summary>
        public void UpdateLabelList()
        {
            SelectableLabels.Instance.Clear();
            foreach (var Machine in MachineFolder.Instance.Machines)
            {
                if (Machine.Labels != null)
                {
                    if (Machine.Labels.Count > 0)
                    {
                        foreach (var label in Machine.Labels)
                        {
                            if (!SelectableLabels.Instance.Contains(label.Value))
                            {
                                SelectableLabels.Instance.Add(label.Value);
                            }
                        }
                    }
                }
            }
            SelectableLabels.Instance.Sort();
        }

        /// <summary>
        /// Replaces SelectedTagsByMachine with one entry per machine passing the text, tag and
        /// label filters, in Filtering's order.
        /// </summary>
        public void UpdateServerList(string _CustomTag, List<Data.IFMGUIOptions.ServerLabel> _Labels)
        {
            SelectedTagsByMachine.Instance.Clear();

            var AllServers = Filtering.FilterMachines(_CustomTag, _Labels).Select(Machine => Machine.Name).ToList();
            string CustomTag = _CustomTag.ToLower();

            CustomTag = CustomTag.TrimEnd(' ');
            // These are the same lower-cased, space-split words Filtering matches on; e.g. "Web
            // prod" gives parts web and prod.
            string[] parts = CustomTag.Split(' ');
            foreach (var name in AllServers.ToList())
            {
                var SelectedTags = new Data.TagsByMachine();
                SelectedTags.MachineName = name;

                // With ShowTags off, each entry carries only MachineName.
                if (Convert.ToBoolean(Data.ZENNETRAOptions.GUIOptions.ShowTags))
                {
                    // Select Function tags, tags matching the custom tags and checked tag values
                    SelectedTags.Tags = new List<string>();
                    // Machines are found again by name, so duplicate names reuse the first match.
                    // Kept tags are any Function tag, any whose value or subtag values contain one
                    // of the parts, and any whose value is checked in its tag filter; e.g. parts
                    // web and prod keep a value Prod-EU.
                    SelectedTags.Tags = MachineFolder.Instance.Machines.FirstOrDefault(x => x.Name == name).Tags
                        .Where(tag => (tag.Key == "Function")
                        ||
                        (
                        CustomTag != "" &&
                        (tag.Value.ToLower().Contains(CustomTag) ||
                        parts.Count(x => tag.Value.ToLower().Contains(x)) > 0 ||
                        tag.Tags.Count(x => parts.Count(y => x.Value.ToLower().Contains(y)) > 0) > 0)
                        )
                        ||
                        (
                            // Tag value is checked in the tag filter
                            TagValuesFolder.AllTagValues.Any(
                                tv => tv.TagName == tag.Key
                                && (tv.CheckedItems.Count(x => x.Name == tag.Value)) > 0)
                        ))
                        .Select(tag => Utils.GetTagValueWithSubtags(tag)).ToList();

                    SelectedTags.Labels = new List<string>();
                    // Null Labels become an empty list, so the entry never holds null.
                    SelectedTags.Labels = MachineFolder.Instance.Machines.FirstOrDefault(x => x.Name == name).Labels?
                        .Select(label => label.Value).ToList() ?? new List<string>();

                    // A missing machine or missing method yields an empty string.
                    SelectedTags.DefaultConnectionMethod = MachineFolder.Instance.Machines.FirstOrDefault(x => x.Name == name)
                        ?.DefaultConnectionMethod?.ToLower() ?? "";
                }

                SelectedTagsByMachine.Instance.Add(SelectedTags);
            }
        }
    }
}
