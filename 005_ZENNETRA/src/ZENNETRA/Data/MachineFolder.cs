using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Cynotor.Ng.LogTrace;

namespace ZENNETRA.Data
{
    /// <summary>
    /// The machine inventory: machines with tags, labels and Q-AES encrypted credentials, and the
    /// options (encrypted lower-case user names allowed to use the PowerShell console). The file is
    /// this class written by XmlSerializer (root MachineFolder, lists Machines and Options).
    /// </summary>
    [Serializable]
    public class MachineFolder
    {
        public static MachineFolder Instance { get; set; } = new MachineFolder();

        public List<Machine> Machines { get; set; } = new List<Machine>();
        public List<Option> Options { get; set; } = new List<Option>();

        /// <summary>
        /// With useNetworkXml the network copy (GUIOptions.NetworkXMLPath) first replaces the local
        /// file; when that fails the local copy is used as it is. A missing local file is seeded from
        /// the sample inventory shipped beside the program. Then the file is read into Instance and
        /// the tag filter lists (TagValuesFolder.AllTagValues) are rebuilt.
        /// </summary>
        public static void LoadMachines(string localXmlPath, bool useNetworkXml)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                if (useNetworkXml)
                {
                    try
                    {
                        File.Copy(ZENNETRAOptions.GUIOptions.NetworkXMLPath, localXmlPath, true);
                    }
                    catch (Exception ex)
                    {
                        cynotor.ng.logtrace.Trace("Network inventory not copied: {0}", ex.Message);
                    }
                }
                var sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZENNETRA.xml");
                if (!File.Exists(localXmlPath) && File.Exists(sample))
                    File.Copy(sample, localXmlPath);

                var folder = new MachineFolder();
                if (File.Exists(localXmlPath))
                {
                    try
                    {
                        using (var reader = XmlReader.Create(localXmlPath, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                            folder = (MachineFolder)new XmlSerializer(typeof(MachineFolder)).Deserialize(reader);
                    }
                    catch (Exception ex)
                    {
                        cynotor.ng.logtrace.Log("Unable to read machine inventory {0}: {1}", localXmlPath, ex.Message);
                    }
                }
                Instance = folder;

                // One filter list per tag key, its values in logical order, nothing checked.
                TagValuesFolder.AllTagValues.Clear();
                foreach (var key in folder.Machines.SelectMany(m => m.Tags).Select(t => t.Key).Distinct().OrderBy(k => k, Comparer<string>.Create(ns.StringLogicalComparer.Compare)))
                {
                    var tagValues = new TagValuesFolder.TagValuesByTag { TagName = key };
                    tagValues.CheckedItems = new System.Collections.ObjectModel.ObservableCollection<TagValuesFolder.TagValuesByTag.TagValueItem>();
                    foreach (var value in folder.Machines.SelectMany(m => m.TagValues(key)).Distinct().OrderBy(v => v, Comparer<string>.Create(ns.StringLogicalComparer.Compare)))
                        tagValues.Items.Add(value, false);
                    TagValuesFolder.AllTagValues.Add(tagValues);
                }
            }
        }

        public class Option
        {
            public string Name { get; set; }
        }

        public class Label
        {
            public string Value { get; set; }
        }

        /// <summary>
        /// A key/value tag; subtags qualify the value (shown as "value (sub) (sub)").
        /// </summary>
        public class Tag
        {
            public string Key { get; set; }
            public string Value { get; set; }
            public List<Tag> Tags { get; set; } = new List<Tag>();
        }

        public class Machine
        {
            public string Name { get; set; }
            public string Address { get; set; }
            public string ManagementService { get; set; }
            public string UserName { get; set; }
            /// <summary>
            /// Q-AES encrypted (CSBase.Crypto.QEncryptAES); empty means none.
            /// </summary>
            public string Password { get; set; }
            public string DefaultConnectionMethod { get; set; }
            public List<Tag> Tags { get; set; } = new List<Tag>();
            public List<Label> Labels { get; set; } = new List<Label>();

            /// <summary>
            /// The values of all tags, with the values of their subtags at any depth.
            /// </summary>
            public List<string> GetAllValuesWithSubtags()
            {
                var values = new List<string>();
                var pending = new List<Tag>(Tags);
                for (int i = 0; i < pending.Count; i++)
                {
                    values.Add(pending[i].Value ?? "");
                    pending.AddRange(pending[i].Tags);
                }
                return values;
            }

            /// <summary>
            /// The values of the machine's own tags (the ones the tag filters list).
            /// </summary>
            public List<string> GetAllValues()
            {
                return Tags.Select(t => t.Value ?? "").ToList();
            }

            /// <summary>
            /// The values of the machine's tags with the given key.
            /// </summary>
            public List<string> TagValues(string tagName)
            {
                return Tags.Where(t => t.Key == tagName).Select(t => t.Value ?? "").ToList();
            }
        }
    }
}
