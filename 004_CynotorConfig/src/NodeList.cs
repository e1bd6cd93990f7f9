/*
 * A list of Nodes that can also build, sort and search a node tree. The implicit conversion wraps
 * each int, string and key element of a ManagementServiceMessage, walks or creates the folder
 * chain named by its backslash key, and appends a leaf there. SortByName then orders every level,
 * and NodeExists and GetNodeIfExists look nodes up by path or by key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.Configuration.Private;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Config
{
    public class NodeList : List<Node>
    {
        /// <summary>
        /// Gives one view over whichever element kind it wraps; the conversion sets exactly one.
        /// Properties try the int element before the string one, only Key also reads the key
        /// element, and Encrypted is true only for an encrypted string.
        /// </summary>
        private class DataElement
        {
            public ManagementServiceMessage.IntDataElement IntDataElement { get; set; }
            public ManagementServiceMessage.StringDataElement StringDataElement { get; set; }
            public ManagementServiceMessage.KeyDataElement KeyDataElement { private get; set; }

            public string Key
            {
                get
                {
                    if (IntDataElement!=null)
                    {
                        return IntDataElement.sKey;
                    }
                    if (StringDataElement!=null)
                    {
                        return StringDataElement.sKey;
                    }
                    return KeyDataElement!=null ? (string)KeyDataElement.sKey : null;
                }
            }

            public string Name
            {
                get
                {
                    if (IntDataElement!=null)
                    {
                        return IntDataElement.sValueName;
                    }
                    return StringDataElement!=null ? (string)StringDataElement.sValueName : null;
                }
            }

            public object Value
            {
                get
                {
                    if (IntDataElement!=null)
                    {
                        return IntDataElement.iData.Value;
                    }
                    return StringDataElement==null ? (object) null : StringDataElement.sData.Value;
                }
            }

            public bool Encrypted
            {
                get
                {
                    if (StringDataElement!=null)
                    {
                        return StringDataElement.bEncrypt.Value;
                    }
                    return false;
                }
            }
        }

        public static implicit operator NodeList(ManagementServiceMessage message)
        {
            using (CLogTrace.FunctionEntry(1000))
            {
                List<DataElement> rlElements = new List<DataElement>();
                foreach (var e in message.arrIntData)
                {
                    rlElements.Add(new DataElement() { IntDataElement = e });
                }
                foreach (var e in message.arrStringData)
                {
                    rlElements.Add(new DataElement() { StringDataElement = e });
                }
                foreach (var e in message.arrKeyData)
                {
                    rlElements.Add(new DataElement() { KeyDataElement = e });
                }

                NodeList NodeRoot = new NodeList();
                foreach (var r in rlElements)
                {
                    var CurrentLevel = NodeRoot;

                    // Empty segments are skipped, so a leading, trailing or doubled backslash adds
                    // no level. Example: "\Tooling\Machines" gives "", "Tooling", "Machines" and
                    // creates or reuses two folders. A key with no non-empty segment puts the leaf
                    // at the root with a null Parent.
                    string[] aKey = r.Key.Split(new[] { '\\' });
                    Node LastNode = null;
                    foreach (var key in aKey)
                    {
                        if (!string.IsNullOrEmpty(key))
                        {
                            Node ParentNode = LastNode;
                            // Only folders (null Value) are reused, matched ignoring case. A
                            // folder is added only when none matches, so each level holds at most
                            // one per name and SingleOrDefault never sees duplicates.
                            LastNode = CurrentLevel.SingleOrDefault(x => string.Compare(x.Key, key, true) == 0 && x.Value == null);
                            if (LastNode == null)
                            {
                                LastNode = new Node(ParentNode) { Key = key, SubNodes = new NodeList() };
                                CurrentLevel.Add(LastNode);
                                CurrentLevel = LastNode.SubNodes;
                            }
                            else
                            {
                                CurrentLevel = LastNode.SubNodes;
                            }
                        }
                    }
                    int myValueType = 0;
                    if (r.IntDataElement != null)
                    {
                        myValueType = Node.ActionType.Integer;
                    }
                    else if (r.StringDataElement != null)
                    {
                        myValueType = r.Encrypted ? Node.ActionType.EncryptedString : Node.ActionType.String;
                    }
                    // The leaf's Key is the element's value name and its Parent is the last folder
                    // walked. ValueType is 1 for int, 3 for an encrypted string, 2 for a plain
                    // string and 0 otherwise.
                    CurrentLevel.Add(new Node(LastNode) { Key = r.Name, Value = r.Value, Encrypted = r.Encrypted, ValueType = myValueType });
                }
                return NodeRoot;
            }
        }

        /// <summary>
        /// Sorts depth first, children before their own level, so folders precede values at every
        /// depth.
        /// </summary>
        public void SortByName()
        {
            foreach (Node n in this)
            {
                if (n.SubNodes != null)
                {
                    n.SubNodes.SortByName();
                }
            }
            this.Sort(delegate(Node x, Node y) { return x.CompareTo(y); });
        }

        /// <summary>
        /// The search removes segments from the path list, so after the call the caller's list is
        /// shorter or empty.
        /// </summary>
        public bool NodeExists(string Key, object Value, List<string> path, int ValueType)
        {
            Node t = TravelTreeNG(path, this, Key, Value, ValueType);
            return (t != null);
        }

        /// <summary>
        /// Matches keys case-sensitively, one segment at a time. For every segment but the last it
        /// descends into the first same-named folder. For the last segment it needs a node whose
        /// ValueType matches and whose Value equals the given one as case-insensitive text, or both
        /// are null. Example: path Tooling, Port with value 8080 and type 1 finds a Port leaf
        /// holding 8080 as Integer.
        /// </summary>
        private Node TravelTreeNG(List<string> sPath, NodeList tree, string key, object Value, int ValueType)
        {
            List<Node> nl = null;
            int HitIndex = -1;
            var CurNode = tree;
            while (sPath.Count > 0)
            {
                nl = CurNode.FindAll(x => string.Equals(x.Key, sPath[0]));
                if (nl.Count > 0)
                {
                    for (HitIndex = 0; HitIndex < nl.Count; HitIndex++)
                    {
                        if (sPath.Count > 1 && nl[HitIndex].Value == null)
                        {
                            CurNode = nl[HitIndex].SubNodes;
                            break;
                        }
                        
                        if (sPath.Count == 1 && (((nl[HitIndex].Value != null && Value != null && string.Compare(nl[HitIndex].Value.ToString(), Value.ToString(), true) == 0) ||
                            (nl[HitIndex].Value == null && Value == null))) &&
                            nl[HitIndex].ValueType == ValueType)
                        {
                            break;
                        }
                    }
                    // A missing folder at an inner level ends the search here. At the last level
                    // the loop instead runs out with HitIndex equal to nl.Count, which the check
                    // below turns into null, as it does for an empty path where HitIndex stays -1.
                    if (sPath.Count > 1 && HitIndex >= nl.Count)
                        return null;
                    sPath.RemoveAt(0);
                }
                else
                {
                    return null;
                }

            }


            if (HitIndex == -1 || (HitIndex >= nl.Count))
                return null;
            return (nl[HitIndex]);
        }

        /// <summary>
        /// Looks only at this level, with a case-sensitive key. A null Value finds a folder, and
        /// any non-null Value finds a leaf without comparing values. The last match in list order
        /// wins.
        /// </summary>
        public Node GetNodeIfExists(string Key, object Value)
        {
            Node r = null;
            foreach (Node n in this)
            {
                if (string.Equals(n.Key, Key))
                {
                    if (Value == null && n.Value == null)
                    {
                        r = n;
                    }
                    if (Value!=null && n.Value!=null)
                    {
                        r = n;
                    }
                }
            }
            return r;
        }
    }
}
