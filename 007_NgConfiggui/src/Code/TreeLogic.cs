/*
 * Navigates a tree of GuiNode objects and the WPF TreeViewItem containers that show it in a
 * MultiSelectTree. The data-side methods search nodes by key, expand ancestors, find the root, and
 * follow or build backslash-separated folder paths through FindFolderIndex and InsertNewNode. The
 * visual-side methods find the item one visible row above or below a given item. They get siblings
 * either from the parent item's descendant TreeViewItems or, at top level, from the tree's item
 * container generator. They then position the item among its siblings by the Key of the GuiNode in
 * each Header.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NgConfig.gui.Controls;

namespace NgConfig.gui.Code
{
    public static class TreeLogic
    {
        /// <summary>
        /// Recursively collects every node whose Key equals Target and whose Value is null; the
        /// subnodes of a matching node are not searched, and a null list yields null, which the
        /// recursive call turns into an empty list.
        /// </summary>
        public static List<GuiNode> WalkToNodes(GuiNodeList nodes, string Target)
        {
            var nodelist = new List<GuiNode>();
            if (nodes == null)
                return null;
            foreach (GuiNode node in nodes)
            {
                if (node.Key == Target && node.Value == null)
                {
                    //this is our match
                    nodelist.Add(node);
                }
                else
                {
                    // The empty-list fallback covers a node whose SubNodes is null, since the
                    // recursive call then returns null.
                    nodelist.AddRange(WalkToNodes(node.SubNodes, Target) ?? new List<GuiNode>());
                }
            }
            return nodelist;
        }

        /// <summary>
        /// Marks the node and each ancestor as expanded so a deeply nested node becomes visible; a
        /// null node ends the recursion at the root.
        /// </summary>
        public static void WalkBackAndExpand(GuiNode node)
        {
            if (node == null)
                return; 
            node.IsExpanded = true;
            WalkBackAndExpand(node.Parent);
        }

        /// <summary>
        /// Follows Parent links until a node without a parent; node itself must not be null.
        /// </summary>
        public static GuiNode GetRootNode(GuiNode node)
        {
            if (node.Parent != null)
                return GetRootNode(node.Parent);
            return node;
        }

        /// <summary>
        /// Follows a backslash-separated path starting among source's children, matching one part
        /// per level with FindFolderIndex, and returns the node for the last part or null if any
        /// part is missing; for "A\B" it finds A in source.SubNodes, then B in A's SubNodes.
        /// </summary>
        public static GuiNode TravelTree(GuiNode source, string sPath)
        {
            var parts = new List<string>();
            // Split returns at least one element, so an empty path looks up an empty folder name.
            foreach (var s in sPath.Split(new[] { '\\' }))
            {
                parts.Add(s);
            }
            var searchnodes = source.SubNodes;
            if (parts.Count > 0)
            {
                int i = searchnodes.FindFolderIndex(parts[0]);
                // The first part is consumed here, so the loop below runs once per remaining part.
                parts.RemoveAt(0);
                while (i != -1 && parts.Count != 0)
                {
                    searchnodes = searchnodes[i].SubNodes;
                    i = searchnodes.FindFolderIndex(parts[0]);
                    if (i == -1)
                        return null;
                    parts.RemoveAt(0);
                }
                // Reaching here with i equal to -1 means the very first part was not found.
                if (i > -1)
                    return searchnodes[i];
            }
            return null;
        }

        /// <summary>
        /// Walks as much of the path as already exists, then inserts one new node per remaining
        /// part, each under the previous, and returns the node for the last part; with A present
        /// but not B, "A\B\C" stops at A, inserts B under A and C under B, and returns C.
        /// </summary>
        public static GuiNode CreatePath(GuiNode source, string sPath)
        {
            var parts = new List<string>();
            foreach (var s in sPath.Split(new[] { '\\' }))
            {
                parts.Add(s);
            }
            GuiNode walker = source;
            if (parts.Count > 0)
            {
                var searchnodes = source.SubNodes;
                int i = searchnodes.FindFolderIndex(parts[0]);
                //while we have nodes and have stuff in our path
                while (i != -1 && parts.Count != 0)
                {
                    // A part is removed only after it matched, so parts ends up holding exactly
                    // the names still to be created.
                    parts.RemoveAt(0);
                    walker = searchnodes[i];
                    if (parts.Count == 0) //we dont want to go another level deep so dont try to find it
                        break;
                    searchnodes = searchnodes[i].SubNodes;
                    i = searchnodes.FindFolderIndex(parts[0]);
                    if (i == -1) //we dont have the next part and it must be created
                        break;
                }
                //add all the missing stuff
                var retval = walker;
                // If the first part was not found, walker is still source and the whole path is
                // built under it; if every part existed, nothing is inserted and the existing node
                // is returned.
                while(parts.Count >0)
                {
                    retval = retval.InsertNewNode(parts[0], null, 0, false);
                    parts.RemoveAt(0);
                }
                return retval;
            }
            return null;
        }

        /// <summary>
        /// Returns the row above node: the bottom-most visible descendant of the previous sibling,
        /// or the parent item when node is first among its siblings, or node itself at the very
        /// top.
        /// </summary>
        public static TreeViewItem GetPreviousTreeViewItem(TreeViewItem node, MultiSelectTree theTree)
        {
            TreeViewItem previousNode = GetPreviousSibling(node, theTree);
            if (previousNode == null)
            {
                // The search starts at the visual parent because VisualUpwardSearch returns its
                // source unchanged when that is already a TreeViewItem.
                TreeViewItem getParent = UIHelpers.VisualUpwardSearch<TreeViewItem>(VisualTreeHelper.GetParent(node));
                return getParent ?? node;
            }
            TreeViewItem lastVisChild = GetLastVisibleChild(previousNode);
            return lastVisChild ?? previousNode;
        }

        /// <summary>
        /// VisualDownwardSearch stops at each TreeViewItem it meets, so under a parent item it
        /// yields only the direct child items, which serve as the sibling list.
        /// </summary>
        private static TreeViewItem GetNextSibling(TreeViewItem node, MultiSelectTree theTree)
        {
            TreeViewItem theParent = UIHelpers.VisualUpwardSearch<TreeViewItem>(VisualTreeHelper.GetParent(node));
            GuiNode theNode = node.Header as GuiNode;
            var siblings = new List<TreeViewItem>();
            if (theParent != null)
                siblings = UIHelpers.VisualDownwardSearch<TreeViewItem>(theParent);
            else
            {
                for (int x = 0; x < theTree.Items.Count; x++)
                {
                    var tvi = (TreeViewItem)theTree.ItemContainerGenerator.ContainerFromIndex(x);
                    siblings.Add(tvi);
                }
            }
            var strings = siblings.Select(t => ((GuiNode)t.Header).Key).ToList();
            // Position is found by Key, so with duplicate keys among siblings the first occurrence
            // wins; a key that is not found gives -1 and the first sibling is returned.
            int current = strings.IndexOf(theNode.Key);
            // With three siblings and node at index 2, 2 >= 2, so there is no next sibling.
            if (current >= strings.Count - 1)   //were at the end
                return null;
            return siblings[++current];
        }

        /// <summary>
        /// Same sibling lookup as GetNextSibling, returning the sibling before node by key
        /// position.
        /// </summary>
        private static TreeViewItem GetPreviousSibling(TreeViewItem node, MultiSelectTree theTree)
        {
            TreeViewItem theParent = UIHelpers.VisualUpwardSearch<TreeViewItem>(VisualTreeHelper.GetParent(node));
            GuiNode theNode = node.Header as GuiNode;
            var siblings = new List<TreeViewItem>();
            if (theParent != null)
                siblings = UIHelpers.VisualDownwardSearch<TreeViewItem>(theParent);
            else
            {
                for (int x = 0; x < theTree.Items.Count; x++)
                {
                    var tvi = (TreeViewItem)theTree.ItemContainerGenerator.ContainerFromIndex(x);
                    siblings.Add(tvi);
                }
            }

            var strings = siblings.Select(t => ((GuiNode)t.Header).Key).ToList();
            int current = strings.IndexOf(theNode.Key);
            // Covers both the first position and a key that is not found (-1).
            if (current <= 0) // we are the first
                return null;
            return siblings[--current];
        }

        /// <summary>
        /// Returns the first direct child item among the generated visual descendants, or null when
        /// there is none.
        /// </summary>
        private static TreeViewItem GetFirstChild(TreeViewItem node)
        {
            List<TreeViewItem> firstChild = UIHelpers.VisualDownwardSearch<TreeViewItem>(node);
            if (firstChild != null && firstChild.Count > 0)
            {
                return firstChild[0];
            }
            return null;
        }

        /// <summary>
        /// Descends through the last child of each expanded item until it reaches a collapsed item
        /// or one without child items, which is the bottom-most visible row under node.
        /// </summary>
        private static TreeViewItem GetLastVisibleChild(TreeViewItem node)
        {
            if (!node.IsExpanded)
                return node; // this is our node
            List<TreeViewItem> lastChild = UIHelpers.VisualDownwardSearch<TreeViewItem>(node);
            if (lastChild != null && lastChild.Count > 0)
            {
                return GetLastVisibleChild(lastChild[lastChild.Count - 1]);
            }
            return node; // this is our node
        }

        /// <summary>
        /// Returns the row below node: its first child when it is expanded, else its next sibling,
        /// else the next sibling of the nearest ancestor that has one, and node itself at the very
        /// end.
        /// </summary>
        public static TreeViewItem GetNextTreeViewItem(TreeViewItem node, MultiSelectTree theTree)
        {
            TreeViewItem nextSib = GetNextSibling(node, theTree);
            TreeViewItem firstChild = GetFirstChild(node);
            if (firstChild != null && node.IsExpanded)
            {
                return firstChild;
            }
            if (nextSib != null)
            {
                return nextSib;
            }
            TreeViewItem nextSibUp = WalkbackAndGetFirstSibling(node, theTree);
            return nextSibUp ?? node;
        }

        /// <summary>
        /// Climbs ancestor items until one has a next sibling; returns null once the top level is
        /// passed without finding one.
        /// </summary>
        private static TreeViewItem WalkbackAndGetFirstSibling(TreeViewItem node, MultiSelectTree theTree)
        {
            TreeViewItem theParent = UIHelpers.VisualUpwardSearch<TreeViewItem>(VisualTreeHelper.GetParent(node));
            if (theParent == null)
                return null;
            return GetNextSibling(theParent, theTree) ?? WalkbackAndGetFirstSibling(theParent, theTree);
        }
    }
}
