/*
 * Holds one level of the GUI's editable configuration tree as an observable list of GuiNode. Each
 * node's SubNodes is another GuiNodeList, so the whole tree is a chain of these lists. It is
 * filled by copying a NodeList, by path-based and name-numbered insertion, and by pasting copied
 * nodes with an overwrite prompt; it is read by path walks and by recursive key/value searches.
 * Entries whose value is null or prints as empty are treated as folders by the lookups. RootParent
 * ties top-level entries to the configuration root: it becomes baseParent of new top-level nodes
 * and decides how many leading segments a path walk drops.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NgConfig.gui.Code;
using NgConfig.gui.Controls;
using NgConfig.gui.Windows;
using Cynotor.Config;
using Node = Cynotor.Config.Node;

namespace NgConfig.gui
{
    public class GuiNodeList : ObservableCollection<GuiNode>
    {
        /// <summary>
        /// Config handle passed to every GuiNode and every child GuiNodeList built here, so all
        /// lists of one tree point at the same DoubleConfig.
        /// </summary>
        private DoubleConfig DoubleConfigBase;
        /// <summary>
        /// Config Node above this list's top-level entries; set by Clone and by InsertNewNode on an
        /// empty list, used as baseParent for new top-level entries and by GetParentDepth.
        /// </summary>
        public Node RootParent;
        /// <summary>
        /// Root key segments that InsertNewNode uses only when this list is empty; index 0 is never
        /// read.
        /// </summary>
        public string[] _Rootkey;

        public GuiNodeList(DoubleConfig theDoubleConfig)
        {
            DoubleConfigBase = theDoubleConfig;
        }

        /// <summary>
        /// Clones the nodes of Source into this list
        /// </summary>
        /// <param name="Source"></param>
        public void Clone(NodeList Source, GuiNode parent = null)
        {
            // An empty source returns before the loop, so RootParent keeps whatever value it had.
            if (Source.Count <= 0)
                return;
            
            foreach (var node  in Source)
            {
                var gNode = new GuiNode();
                // Key, value, type and encrypted flag each go through ObjectClone.Clone, and the
                // node starts with its own empty child list; parent is null only for entries of
                // the list Clone was first called on.
                gNode.InitNode(parent, DoubleConfigBase,ObjectClone.Clone(node.Key), ObjectClone.Clone<object>(node.Value), ObjectClone.Clone(node.ValueType), ObjectClone.Clone(node.Encrypted),false,new GuiNodeList(DoubleConfigBase), false);
                // Only top-level entries link back to the source node's Parent, and RootParent
                // ends up as the Parent of the last top-level source node.
                if (parent == null)
                {
                    gNode.baseParent = node.Parent;
                    RootParent = node.Parent;
                }
                if (node.SubNodes != null)
                {
                    // Children are copied by a recursive Clone into a fresh list with gNode as
                    // parent, so they skip the top-level branch above.
                    gNode.SubNodes = new GuiNodeList(DoubleConfigBase);
                    gNode.SubNodes.Clone(node.SubNodes, gNode);
                }
                Add(gNode);
            }
        }

        /// <summary>
        /// Finds the first Index of key and value in this list 
        /// </summary>
        /// <param name="key"></param>
        /// <param name="Value"></param>
        /// <returns>returns index (-1 = not found if)</returns>
        private int FindIndex(string key, object Value, string type)
        {
            for (var i = 0; i < Count; i++)
            {
                if (this[i].Key.Equals(key))
                {
                    // A stored null matches a null search value, or an empty one unless type is
                    // "String" (&& binds before ||): searching "" with type "Int" finds a
                    // null-valued entry, with type "String" it does not.
                    if (this[i].Value == null)
                    {
                        if (Value == null || Value.ToString().Equals("") && !type.Equals("String"))
                            return i;
                    }
                    // Otherwise both values are compared as text, so a stored 5 matches a search
                    // value "5".
                    if (this[i].Value != null && Value != null && this[i].Value.ToString().Equals(Value.ToString()))
                        return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the first entry with this key whose value is null or prints as empty, i.e. a
        /// folder, or -1 if there is none.
        /// </summary>
        public int FindFolderIndex(string key)
        {
            for (var i = 0; i < Count; i++)
            {
                if (this[i].Key.Equals(key))
                {
                    if (this[i].Value == null || this[i].Value.ToString().Equals(""))
                        return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// First entry with this key whether folder or value, -1 if none; only this level is
        /// searched.
        /// </summary>
        public int FindKeyIndex(string key)
        {
            for (var i = 0; i < Count; i++)
            {
                if (this[i].Key.Equals(key))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// returns the Node with searched key Value)
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public GuiNode GetNodeWithKey(string key)
        {
            // Key.Equals is case-sensitive and only this level is searched, not SubNodes.
            foreach (var node in this)
            {
                if (node.Key.Equals(key))
                    return node;
            }
            return null;
        }

        /// <summary>
        /// Matches on key and on whether a value is present, not on the value itself: a null Value
        /// finds a null-valued entry with that key, any other Value finds the first keyed entry
        /// with a non-null value.
        /// </summary>
        public GuiNode GetDuplicateNode(string key, object Value)
        {
            foreach (var node in this)
            {
                if (Value == null)
                {
                    if (node.Value == null && node.Key.Equals(key))
                        return node;
                }
                else
                {
                    if (node.Value != null && node.Key.Equals(key))
                        return node;
                }
            }
            return null;
        }

        /// <summary>
        /// returns the GuiNode on specified path. pass the entire path with \\ beginning at rootFolder.
        /// path XCMP\\MachineName
        /// xcmp is rootKey, machinename next on the list
        /// </summary>
        /// <param name="sPath"></param>
        /// <returns></returns>
        public GuiNode TravelTree(string sPath, object Value, string type)
        {
            var pathList = new List<string>();
            foreach (var s in sPath.Split('\\'))
            {
                pathList.Add(s); ;
            }
            var model = this;
            // GetParentDepth()+1 leading segments are dropped: with no RootParent only one goes,
            // with a RootParent that has one ancestor three go. The path must hold at least that
            // many segments, since RemoveAt(0) on an empty list throws.
            var baseIndex = (GetParentDepth() + 1);
            while (baseIndex > 0)
            {
                pathList.RemoveAt(0);
                baseIndex--;
            }
            // A path made only of the dropped segments names no entry on this level.
            if (pathList.Count <= 0) return null;

            // Every segment but the last must be a folder; the last is matched on key plus Value
            // and type through FindIndex, so "a\b\c" needs folders a and b and then a c entry with
            // that value.
            var modelIndex = pathList.Count > 1 ? model.FindFolderIndex(pathList[0]) : model.FindIndex(pathList[0], Value, type);
            pathList.RemoveAt(0);
            while (modelIndex != -1 && pathList.Count != 0)
            {
                // Descends into the matched node's SubNodes; a segment missing at any depth
                // returns null.
                model = model[modelIndex].SubNodes;
                modelIndex = pathList.Count > 1 ? model.FindFolderIndex(pathList[0]) : model.FindIndex(pathList[0], Value, type);
                if (modelIndex == -1)
                    return null;
                pathList.RemoveAt(0);
            }
            // If the first segment already failed, the loop never runs and this yields null.
            return modelIndex > -1 ? model[modelIndex] : null;
        }

        /// <summary>
        /// Same walk as the overload above, except every segment, the last included, must name a
        /// folder.
        /// </summary>
        public GuiNode TravelTree(string sPath)
        {
            var pathList = new List<string>();
            foreach (var s in sPath.Split('\\'))
            {
                pathList.Add(s); ;
            }
            var model = this;
            var baseIndex = (GetParentDepth() + 1);
            while (baseIndex > 0)
            {
                pathList.RemoveAt(0);
                baseIndex--;
            }
            if (pathList.Count <= 0) return null;

            var modelIndex = model.FindFolderIndex(pathList[0]);
            pathList.RemoveAt(0);
            while (modelIndex != -1 && pathList.Count != 0)
            {
                model = model[modelIndex].SubNodes;
                modelIndex = model.FindFolderIndex(pathList[0]);
                if (modelIndex == -1)
                    return null;
                pathList.RemoveAt(0);
            }
            return modelIndex > -1 ? model[modelIndex] : null;
        }

        /// <summary>
        /// Compares only Key against node.Key, case-sensitive, on this level; value and type are
        /// ignored.
        /// </summary>
        public GuiNode DoesNodeExist(Node node)
        {
            foreach (var gNode in this)
            {
                if (gNode.Key.Equals(node.Key))
                    return gNode;
            }
            return null;
        }

        /// <summary>
        /// Gives 0 with no RootParent, else 1 for RootParent plus one per ancestor reached through
        /// Parent; RootParent "b" under "a", which has no parent, gives 2.
        /// </summary>
        private int GetParentDepth()
        {
            var baseIndex = 0;
            var parent = RootParent;
            if (parent != null)
            {
                baseIndex++;
                while (parent.Parent != null)
                {
                    parent = parent.Parent;
                    baseIndex++;
                }
            }
            return baseIndex;
        }

        /// <summary>
        /// Insert Node By Path
        /// </summary>
        /// <param name="item"></param>
        /// <param name="path"></param>
        public void InsertNodeByPath(CommitAction item, List<string> path)
        {
            // path holds the folder names below this list and is consumed from the front, so the
            // caller's list ends shorter or empty; an empty path adds the item here as a top-level
            // entry.
            if (path.Count <= 0)
            {
                var node = new GuiNode();
                // An empty item value is stored as null, which makes the entry a folder to the
                // lookups; an empty Type maps to 0, anything else goes through
                // ActionType.GetIntValue.
                node.InitNode(null, DoubleConfigBase, item.Name, item.Value.ToString().Equals("") ? null : (object)item.Value, item.Type.Equals("")? 0:GuiNode.ActionType.GetIntValue(item.Type), item.Encrypted, false, new GuiNodeList(DoubleConfigBase), true);
                node.baseParent = RootParent;
                Add(node);
                return;
            }
            // An existing folder with the first name is reused; otherwise a new top-level folder
            // is created further down.
            var index = FindFolderIndex(path[0]);
            if (index > -1)
            {
                path.RemoveAt(0);
                if (path.Count > 0)
                {
                    InsertNodeByPath(this[index], item, path);
                    return;
                }
                // Leaf directly under an existing top-level folder; it gets isExternalChange
                // false, whereas a leaf placed under a folder created in this same call gets true.
                this[index].SubNodes.Add(new GuiNode
                             {
                                 Value = item.Value.ToString().Equals("") ? null : (object)item.Value,
                                 ValueType = item.Type.Equals("") ? 0 : GuiNode.ActionType.GetIntValue(item.Type),
                                 Key = item.Name,
                                 Parent = this[index],
                                 Encrypted = item.Encrypted,
                                 TextColor = GuiNode.TextColors.Default,
                                 IsExpanded = true,
                                 SubNodes = new GuiNodeList(DoubleConfigBase),
                                 DoubleConfigBase = DoubleConfigBase,
                                 isExternalChange = false,
                             });
                return;
            }
            var nNode = new GuiNode();
            // New top-level folder with null value and type 0, linked to RootParent like every
            // other top-level entry.
            nNode.InitNode(null, DoubleConfigBase, path[0], null, 0,false, false, new GuiNodeList(DoubleConfigBase), true);
            nNode.baseParent = RootParent;
            
            Add(nNode);
            path.RemoveAt(0);
            if (path.Count > 0)
            {
                InsertNodeByPath(nNode, item, path);
                return;
            }
            nNode.SubNodes.Add(new GuiNode
                           {
                               Value = item.Value.ToString().Equals("") ? null : (object)item.Value,
                               ValueType = item.Type.Equals("") ? 0 : GuiNode.ActionType.GetIntValue(item.Type),
                               Key = item.Name,
                               Parent = nNode,
                               Encrypted = item.Encrypted,
                               TextColor = GuiNode.TextColors.Default,
                               IsExpanded = true,
                               SubNodes = new GuiNodeList(DoubleConfigBase),
                               DoubleConfigBase = DoubleConfigBase,
                               isExternalChange = true,
                           });
        }

        /// <summary>
        /// Needs a non-empty path; both callers check path.Count &gt; 0 first. Works on
        /// treenode.SubNodes, and the nodes built here set Parent instead of baseParent.
        /// </summary>
        private void InsertNodeByPath(GuiNode treenode, CommitAction item, List<string> path)
        {
            var index = treenode.SubNodes.FindFolderIndex(path[0]);
            if (index > -1)
            {
                path.RemoveAt(0);
                if (path.Count > 0)
                {
                    InsertNodeByPath(treenode.SubNodes[index], item, path);
                    return;
                }
                var node = new GuiNode
                             {
                                 Value = item.Value.ToString().Equals("") ? null : (object)item.Value,
                                 ValueType = item.Type.Equals("") ? 0 : GuiNode.ActionType.GetIntValue(item.Type),
                                 Key = item.Name,
                                 Parent = treenode,
                                 Encrypted = item.Encrypted,
                                 TextColor = GuiNode.TextColors.Default,
                                 IsExpanded = true,
                                 SubNodes = new GuiNodeList(DoubleConfigBase),
                                 DoubleConfigBase = DoubleConfigBase,
                                 isExternalChange=false,
                             };
                treenode.SubNodes.Add(node);
                return;
            }
            // A folder missing at this depth is created with null value and type 0, and the walk
            // continues inside it.
            var nNode = new GuiNode
                          {
                              Value = null,
                              ValueType = 0,
                              Key = path[0],
                              Parent = treenode,
                              Encrypted = false,
                              TextColor = GuiNode.TextColors.Default,
                              IsExpanded = true,
                              SubNodes = new GuiNodeList(DoubleConfigBase),
                              DoubleConfigBase = DoubleConfigBase,
                              isExternalChange = false,
                          };
            treenode.SubNodes.Add(nNode);
            path.RemoveAt(0);
            if (path.Count > 0)
            {
                InsertNodeByPath(nNode, item, path);
                return;
            }
            //else the the path is fully added and is a subnode
            var snNode = new GuiNode
                           {
                               Value = item.Value.ToString().Equals("") ? null : (object)item.Value,
                               ValueType = item.Type.Equals("") ? 0 : GuiNode.ActionType.GetIntValue(item.Type),
                               Key = item.Name,
                               Parent = nNode,
                               Encrypted = item.Encrypted,
                               TextColor = GuiNode.TextColors.Default,
                               IsExpanded = true,
                               SubNodes = new GuiNodeList(DoubleConfigBase),
                               DoubleConfigBase = DoubleConfigBase,
                               isExternalChange = true,
                           };
            nNode.SubNodes.Add(snNode);
        }

        /// <summary>
        /// accepts a list of guiNodes to check recursively against the list.
        /// </summary>
        /// <param name="searchString"></param>
        /// <param name="gNodeList"></param>
        /// <returns></returns>
        public List<GuiNode> FindAllNodesWhoStartWith(String searchString, GuiNodeList gNodeList = null)
        {
            // Keeps entries whose key or value text contains searchString anywhere,
            // case-sensitive. Folders (null value) are never returned but their children are
            // searched, and results come depth-first with each parent before its descendants.
            var returnList = new List<GuiNode>();
            if (gNodeList == null)
                gNodeList = this;

            //loop through list
            foreach (var gNode in gNodeList)
            {
                //search for current item in list
                //check if it has a value, if not its a folder
                if (gNode.Value != null)
                {
                    //search on key and value.
                    if (gNode.Key.Contains(searchString) || gNode.Value.ToString().Contains(searchString))
                        returnList.Add(gNode);
                }
                //if item in list has subnodes, search those too.
                if (gNode.SubNodes.Count > 0)
                {
                    //do the search on this item's subnodes
                    foreach (var guiNode in FindAllNodesWhoStartWith(searchString,gNode.SubNodes))
                    {
                        returnList.Add(guiNode);
                    }
                }
            }
            return returnList;
        }

        /// <summary>
        /// True when the key matches and both value types are 0 or both non-zero: key "a" stored
        /// with ValueType 3 is found for valuetype 5 but not for 0.
        /// </summary>
        public bool ContainsNodeWithKey(string key,int valuetype)
        {
            foreach (var gNode in this)
            {
                if (gNode.Key.Equals(key))
                {
                    if (gNode.ValueType != 0 && valuetype != 0)
                        return true;
                    if (gNode.ValueType == 0 && valuetype == 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Null or empty filters are ignored. Each other filter is split on single spaces, and a
        /// node passes it if any term matches; a node must pass every non-empty filter and have a
        /// non-null value.
        /// </summary>
        public List<GuiNode> FindAllNodesWhoStartWith(
            string machineName,
            string applicationName,
            string applicationInstance,
            string dataPart,
            string restPath,
            string key,
            string value,
            GuiNodeList gNodeList = null)
        {
            var returnList = new List<GuiNode>();
            if (gNodeList == null)
                gNodeList = this;

            //loop through list
            foreach (var gNode in gNodeList)
            {
                //search for current item in list
                //check if it has a value, if not its a folder
                if (gNode.Value != null)
                {
                    //search on key and value.
                    var isMatch = true;
                    if (machineName != null && !machineName.Equals(""))
                    {
                        var searchStrings = machineName.Split(' ');
                        var result = false;
                        foreach (var searchString in searchStrings)
                        {
                            // A term wrapped in quotes must equal the field case-insensitively
                            // once all quote characters are removed; other terms match as
                            // case-insensitive substrings. machineName `web "db1"` accepts
                            // "WebHost" and "DB1" but not "db10". Splitting runs first, so a
                            // quoted phrase containing a space is never an exact term, and a
                            // doubled space yields an empty term that matches any node.
                            if (searchString.StartsWith("\"") && searchString.EndsWith("\""))
                            {
                                if (gNode.MachineName.ToLower().Equals(searchString.ToLower().Replace("\"",string.Empty)))
                                    result = true;
                            }
                            else
                            {
                                if (gNode.MachineName.ToLower().Contains(searchString.ToLower()))
                                    result = true;
                            }
                        }
                        if (!result)
                            isMatch = false;
                    }

                    if (applicationName != null && !applicationName.Equals(""))
                    {
                        var searchStrings = applicationName.Split(' ');
                        var result = false;
                        foreach (var searchString in searchStrings)
                        {
                            if (searchString.StartsWith("\"") && searchString.EndsWith("\""))
                            {
                                if (gNode.ApplicationName.ToLower().Equals(searchString.ToLower().Replace("\"", string.Empty)))
                                    result = true;
                            }
                            else
                            {
                                if (gNode.ApplicationName.ToLower().Contains(searchString.ToLower()))
                                    result = true;
                            }
                        }
                        if (!result)
                            isMatch = false;
                    }
                    if (applicationInstance != null && !applicationInstance.Equals(""))
                    {
                        var searchStrings = applicationInstance.Split(' ');
                        var result = false;
                        foreach (var searchString in searchStrings)
                        {
                            if (searchString.StartsWith("\"") && searchString.EndsWith("\""))
                            {
                                if (gNode.ApplicationInstance.ToLower().Equals(searchString.ToLower().Replace("\"", string.Empty)))
                                    result = true;
                            }
                            else
                            {
                                if (gNode.ApplicationInstance.ToLower().Contains(searchString.ToLower()))
                                    result = true;
                            }
                        }
                        if (!result)
                            isMatch = false;
                    }
                    if (dataPart != null && !dataPart.Equals(""))
                    {
                        var searchStrings = dataPart.Split(' ');
                        var result = false;
                        foreach (var searchString in searchStrings)
                        {
                            if (searchString.StartsWith("\"") && searchString.EndsWith("\""))
                            {
                                if (gNode.DataPart.ToLower().Equals(searchString.ToLower().Replace("\"", string.Empty)))
                                    result = true;
                            }
                            else
                            {

                                if (gNode.DataPart.ToLower().Contains(searchString.ToLower()))
                                    result = true;
                            }
                        }
                        if (!result)
                            isMatch = false;
                    }
                    if (restPath != null && !restPath.Equals(""))
                    {
                        var searchStrings = restPath.Split(' ');
                        var result = false;
                        foreach (var searchString in searchStrings)
                        {
                            if (searchString.StartsWith("\"") && searchString.EndsWith("\""))
                            {
                                if (gNode.RestPath.ToLower().Equals(searchString.ToLower().Replace("\"", string.Empty)))
                                    result = true;
                            }
                            else
                            {
                                if (gNode.RestPath.ToLower().Contains(searchString.ToLower()))
                                    result = true;
                            }
                        }
                        if (!result)
                            isMatch = false;
                    }
                    if (key != null && !key.Equals(""))
                    {
                        var searchStrings = key.Split(' ');
                        var result = false;
                        foreach (var searchString in searchStrings)
                        {
                            if (searchString.StartsWith("\"") && searchString.EndsWith("\""))
                            {
                                if (gNode.Key.ToLower().Equals(searchString.ToLower().Replace("\"", string.Empty)))
                                    result = true;
                            }
                            else
                            {
                                if (gNode.Key.ToLower().Contains(searchString.ToLower()))
                                    result = true;
                            }
                        }
                        if (!result)
                            isMatch = false;
                    }
                    // The value filter works on the text of Value, with the same quoted-exact and
                    // substring rules as the other fields.
                    if (value != null && !value.Equals(""))
                    {
                        var searchStrings = value.Split(' ');
                        var result = false;
                        foreach (var searchString in searchStrings)
                        {
                            if (searchString.StartsWith("\"") && searchString.EndsWith("\""))
                            {
                                if (gNode.Value.ToString().ToLower().ToString().Equals(searchString.ToLower().Replace("\"", string.Empty)))
                                    result = true;
                            }
                            else
                            {
                                if (gNode.Value.ToString().ToLower().Contains(searchString.ToLower()))
                                    result = true;
                            }
                        }
                        if (!result)
                            isMatch = false;
                    }
                    // The node is kept only when no filter above cleared isMatch.
                    if (isMatch)
                        returnList.Add(gNode);
                }
                //if item in list has subnodes, search those too.
                if (gNode.SubNodes.Count > 0)
                {
                    //do the search on this item's subnodes
                    foreach (var guiNode in FindAllNodesWhoStartWith(machineName,applicationName,applicationInstance,dataPart,restPath,key,value, gNode.SubNodes))
                    {
                        returnList.Add(guiNode);
                    }
                }
            }
            return returnList;
        }

        public GuiNode InsertNewNode(ConfigTree ptree, CommitAction action = null)
        {
            var i = 0;
            var newNode = new GuiNode();
            if (action == null)
            {
                // An exact "folder" key counts as 1 and "folder (N)" as N. With "folder" and
                // "folder (3)" present the new key is "folder (4)", with only "folder" it is
                // "folder (2)", and with neither it is "folder".
                foreach (var node in this)
                {
                    // An exact "folder" counts as 1 and "folder (N)" as N; the highest wins,
                    // whatever the list order.
                    if (node.Key == "folder")
                        i = Math.Max(i, 1);
                    else
                    {
                        try
                        {
                            // Offset 8 is the length of "folder (", so "folder (3)" parses 3, and
                            // keys too short, lacking ')' or holding non-digits throw into the
                            // catch. The next check also rejects padded numbers: "folder (03)"
                            // parses 3, but the character after one digit is '3', not ')'.
                            var i2 = Convert.ToInt32(node.Key.Substring(8, node.Key.IndexOf(')', 0) - 8));
                            if (node.Key.Substring(0, 6) == "folder" && node.Key.Substring(6, 2) == " (" &&
                                node.Key.Substring(8 + (Convert.ToString(i2)).Length, 1) == ")")
                                i = Math.Max(i, i2);
                        }
                        catch
                        {
                            //this is fine the key doesn't start with key( which means its not fulfilling the cases we search for
                            //so we ignore it and can init our new node
                        }
                    }
                }
                // init the new node
                newNode.InitNode(null, ptree.DataSource, i > 0 ? "folder (" + (i + 1) + ")" : "folder", null, 0, false,true, new GuiNodeList(ptree.DataSource), true);
            }
            else
            {
                // Same numbering with action.Name as the base. The new node's value is
                // action.Value cast to string, so it must be a string or null, and empty text is
                // stored as null.
                foreach (var node in this)
                {
                    if (node.Key == action.Name)
                        i = Math.Max(i, 1);
                    else
                    {
                        try
                        {
                            var i2 = Convert.ToInt32(node.Key.Substring(action.Name.Length + 2, node.Key.IndexOf(')', 0) - action.Name.Length - 2));
                            // The offsets follow the length of the action name.
                            if (node.Key.Substring(0, action.Name.Length) == action.Name && node.Key.Substring(action.Name.Length, 2) == " (" &&
                                node.Key.Substring(action.Name.Length + 2 + (Convert.ToString(i2)).Length, 1) == ")")
                                i = Math.Max(i, i2);
                        }
                        catch
                        {
                            //this is fine the key doesn't start with key( which means its not fulfilling the cases we search for
                            //so we ignore it and can init our new node
                        }
                    }
                }
                // init the new node
                newNode.InitNode(null, ptree.DataSource, i > 0 ? action.Name + " (" + (i + 1) + ")" : action.Name, string.IsNullOrEmpty((string)action.Value) ? null : (object)action.Value, GuiNode.ActionType.GetIntValue(action.Type), false, true, new GuiNodeList(ptree.DataSource), true);
            }
            // Count is read before the Add below, so this branch means the list already had
            // entries, which share RootParent.
            if (Count > 0)
            {
                newNode.baseParent = RootParent;
            }
            else
            {
                // An empty list builds its root chain from _Rootkey, skipping index 0 and empty
                // entries and lower-casing each: {"", "XCMP", "Host", ""} gives "xcmp" wrapped by
                // "host", and that last node becomes RootParent. _Rootkey must then have at least
                // two entries.
                var node = new Node(null) {Key = _Rootkey[1].ToLower()};
                for (var j = 2; j < _Rootkey.Length; j++)
                {
                    if (_Rootkey[j] != "")
                    {
                        node = new Node(node) {Key = _Rootkey[j].ToLower()};
                    }
                }
                newNode.baseParent = node;
                RootParent = node;
            }
            // The new node is appended at the end and returned so the caller can select or edit
            // it.
            Add(newNode);
            return newNode;
        }

        public void InsertNode(GuiNode Node, ConfigTree pTree, ref PasteOverwriteMessageWindowResult IgnoreMessageBox)
        {
            // The copy from CloneNodeAsRoot is what joins this list, while children are taken from
            // the original Node.
            var node = Node.CloneNodeAsRoot(pTree);
            var existingNode = GetNodeWithKey(node.Key);

            if (existingNode == null)
            {
                if (Node.SubNodes != null)
                {
                    // With no key clash, each child gets its own Ignore result, so prompts inside
                    // this subtree leave the caller's IgnoreMessageBox unchanged.
                    foreach (var gNode in Node.SubNodes)
                    {
                        var ignoreWindowResult2 = PasteOverwriteMessageWindowResult.Ignore;
                        node.InsertNodeAndSubnodes(gNode, true, ref ignoreWindowResult2);
                    }
                }
                Add(node);
            }
            else
            {
                PasteOverwriteMessageWindowResult ignoreWindowResult;
                // A to-all answer from an earlier paste is reused without showing the box again;
                // any other value asks the user.
                if (IgnoreMessageBox == PasteOverwriteMessageWindowResult.NoToAll ||
                    IgnoreMessageBox == PasteOverwriteMessageWindowResult.YesToAll)
                {
                    ignoreWindowResult = IgnoreMessageBox;
                }
                else
                {
                    ignoreWindowResult = PasteOverwriteMessageWindow.ShowBox("Node:\n" + existingNode.FullCommitKeyPath + "\\" + existingNode.Key + "\nalready exists, do you want to overwrite?");
                }
                GuiNode returnedNode;
                switch (ignoreWindowResult)
                {
                    case PasteOverwriteMessageWindowResult.Yes:

                        // Yes overwrites the existing entry in place, and the children are merged
                        // into that entry.
                        existingNode.ReplaceNode(node);
                        returnedNode = existingNode;
                        break;
                    case PasteOverwriteMessageWindowResult.No:
                        // No keeps both entries: the copy gets a free lower-case key from
                        // GenerateAlternativeKey, with isExternalChange raised only while the key
                        // is set.
                        node.isExternalChange = true;
                        node.Key = GenerateAlternativeKey(node.Key, this);
                        node.isExternalChange = false;
                        Add(node);
                        returnedNode = node;
                        break;
                    case PasteOverwriteMessageWindowResult.YesToAll:
                        existingNode.ReplaceNode(node);
                        returnedNode = existingNode;
                        IgnoreMessageBox = PasteOverwriteMessageWindowResult.YesToAll;
                        break;
                    case PasteOverwriteMessageWindowResult.NoToAll:
                        node.isExternalChange = true;
                        node.Key = GenerateAlternativeKey(node.Key, this);
                        node.isExternalChange = false;
                        Add(node);
                        returnedNode = node;
                        IgnoreMessageBox = PasteOverwriteMessageWindowResult.NoToAll;
                        break;
                    // Cancel returns before any child is visited and passes Cancel back to the
                    // caller.
                    case PasteOverwriteMessageWindowResult.Cancel:
                        IgnoreMessageBox = PasteOverwriteMessageWindowResult.Cancel;
                        return;
                    default:
                        returnedNode = new GuiNode();
                        break;
                }
                // Children share IgnoreMessageBox, so a to-all answer or Cancel given inside a
                // subtree reaches the caller; Cancel stops the remaining siblings.
                if (Node.SubNodes != null)
                {
                    foreach (var gNode in Node.SubNodes)
                    {
                        if (IgnoreMessageBox != PasteOverwriteMessageWindowResult.Cancel)
                        {
                            returnedNode.InsertNodeAndSubnodes(gNode, true, ref IgnoreMessageBox);
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// returns the value of a node with key for particular value adjustment
        /// example (x.ExecInterval for FileService)
        /// returns -1 on failiure
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        public int GetKeyValue(string Name)
        {
            // Returns -1 when no entry has this key or its value text is not an int, which can't
            // be told apart from a stored -1; a found entry must have a non-null Value, since
            // ToString is called on it.
            var keyIndex = FindKeyIndex(Name);
            int returnCode;
            return keyIndex >= 0 && int.TryParse(this[keyIndex].Value.ToString(), out returnCode) ? returnCode : -1;
        }

        /// <summary>
        /// Tries the lower-cased key first, then appends " (1)", " (2)" and so on until
        /// GetNodeWithKey finds nothing. With "host" and "host (1)" in List, "Host" becomes "host
        /// (2)"; because the lookup is case-sensitive, "Host" alone in List leaves "host" free.
        /// </summary>
        private string GenerateAlternativeKey(string key, GuiNodeList List)
        {
            var i = 1;
            var newKey = key.ToLower();
            while (List.GetNodeWithKey(newKey) != null)
            {
                newKey = key.ToLower() + " (" + i++ + ")";

            }
            return newKey;
        }
    }
}
