using System.Collections.Generic;
using System.Linq;
using System;

namespace ZENNETRA
{
    /// <summary>
    /// Narrows the machine inventory by typed search words, checked tag values and label rules, and
    /// collects the tag values still reachable under those filters.
    /// </summary>
    public class Filtering
    {
        /// <summary>
        /// Filter machines based on list of custom keywords received as an input and list of labels
        /// </summary>
        /// <param name="_CustomTag"></param>
        /// <param name="_Labels"></param>
        /// <returns></returns>
        public static List<Data.MachineFolder.Machine> FilterMachines(string _CustomTag, List<Data.IFMGUIOptions.ServerLabel> _Labels)
        {
            // Lower case custom tags
            string CustomTag = _CustomTag.ToLower();

            // Split custom tags by space
            CustomTag = CustomTag.TrimEnd(' ');
            // After trimming trailing spaces, an empty search still yields one empty part, so the
            // search check below is guarded by CustomTag == "" instead.
            string[] parts = CustomTag.Split(' ');
            // A machine passes only if every search word is found in its name or its values, e.g.
            // "web prod" needs both words matched, and every tag with checked values has at least
            // one of them on the machine.
            List<Data.MachineFolder.Machine> out_ServerArray = Data.MachineFolder.Instance.Machines
                .Where(Machine =>
                    // Machine has custom tags in either hostname or values OR custom tags are empty
                    (CustomTag == "" ||
                    Utils.UniqueSubstrings(Machine.Name.ToLower(), parts).Union(
                        Utils.UniqueSubstringsFromList(Machine.GetAllValuesWithSubtags(), parts)).Count() == parts.Count())
                    &&
                    TagValuesFolder.AllTagValues.All(tag =>
                        // Not checked items OR checked item in tag values
                        tag.CheckedItems.Count == 0
                        ||
                        tag.CheckedItems.Any(x => Machine.TagValues(tag.TagName).Contains(x.Name))
                    )).ToList();

            // Iterate through labels
            if (_Labels != null)
            {
                // Walks backwards because matching machines are removed from the list while
                // iterating.
                for (int i = out_ServerArray.Count - 1; i >= 0; i--)
                {
                    var Machine = out_ServerArray[i];
                    // Each label rule must hold on its own, so one machine can be dropped by any
                    // rule that fails.
                    foreach (var slabel in _Labels)
                    {
                        // Counts how many of the rule's labels the machine carries, compared
                        // case-insensitively.
                        int valid = 0;
                        foreach (string sLabel in slabel.labels)
                        {
                            // Check if label exists in machine properties
                            if (Machine.Labels != null && Machine.Labels.Any(x => x.Value.Equals(sLabel, StringComparison.CurrentCultureIgnoreCase)))
                            {
                                valid++;
                            }
                        }
                        // AND needs every label, OR at least one, NOT none; any other method
                        // string leaves the machine in place.
                        if (slabel.method == "AND")
                        {
                            if (valid != slabel.labels.Count)
                            {
                                out_ServerArray.Remove(Machine);
                            }
                        }
                        else if (slabel.method == "OR")
                        {
                            if (valid == 0)
                            {
                                out_ServerArray.Remove(Machine);
                            }
                        }
                        else if (slabel.method == "NOT")
                        {
                            if (valid > 0)
                            {
                                out_ServerArray.Remove(Machine);
                            }
                        }
                    }
                }
            }

            return out_ServerArray;
        }

        /// <summary>
        /// The tag named curFunction is left out of the checked-value filter, so its own values
        /// stay offered while the other filters still apply.
        /// </summary>
        public static List<string> GetCurrentUniqueTagValues(string curFunction, string _CustomTag)
        {
            List<string> out_UniqueTags = new List<string>();
            string CustomTag = _CustomTag.ToLower();

            CustomTag = CustomTag.TrimEnd(' ');
            string[] parts = CustomTag.Split(' ');
            foreach (var Machine in Data.MachineFolder.Instance.Machines.Where(Machine =>
                // Machine has custom tags in either hostname or values OR custom tags are empty
                (CustomTag == "" ||
                Utils.UniqueSubstrings(Machine.Name.ToLower(), parts).Union(
                    Utils.UniqueSubstringsFromList(Machine.GetAllValuesWithSubtags(), parts)).Count() == parts.Count())
                &&
                TagValuesFolder.AllTagValues.All(tag =>
                    // Not checked items OR checked item in tag values
                    tag.TagName == curFunction
                    ||
                    tag.CheckedItems.Count == 0
                    ||
                    tag.CheckedItems.Any(x => Machine.TagValues(tag.TagName).Contains(x.Name))
                )).ToList())
            {
                foreach (var machVal in Machine.GetAllValues())
                {
                    // Keeps first-seen order and drops duplicates across machines.
                    if (!out_UniqueTags.Contains(machVal))
                    {
                        out_UniqueTags.Add(machVal);
                    }
                }
            }

            return out_UniqueTags;
        }
    }
}
