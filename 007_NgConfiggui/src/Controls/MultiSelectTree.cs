/*
 * Extends TreeView with multiple selection kept in its own list of GuiNode items, beside the
 * single item WPF selects. OnPreviewMouseDown reads each click with its modifier keys and edits
 * that list: a plain click selects one node, Shift selects a range of siblings from an anchor,
 * Ctrl adds or removes one node on the anchor's level, and a right click keeps or replaces the
 * selection. Display goes through each node's SelectionState: clearing calls ClearAllNodes on the
 * root nodes, and DrawAllSelectedNodes then marks the selected nodes other than the clicked one.
 * Two static helpers walk the visual and logical trees to map clicks and siblings to TreeViewItem
 * containers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace NgConfig.gui.Controls
{
    public class MultiSelectTree : TreeView
    {
        /// <summary>
        /// Selected nodes in the order they were added; SelectedNodes returns this same list, not a
        /// copy.
        /// </summary>
        private List<GuiNode> m_SelectedNodes;
        /// <summary>
        /// Anchor of the selection: the start for Shift ranges and the level that Ctrl additions
        /// are checked against.
        /// </summary>
        private GuiNode LastSelectedNode;
        /// <summary>
        /// Container of the anchor, needed because range selection works on TreeViewItem siblings.
        /// </summary>
        private TreeViewItem LastSelectedGUINode;

        /// <summary>
        /// Node under the most recent click on an item, set for right clicks as well.
        /// </summary>
        public GuiNode CurrentlySelectedNode;

        public List<GuiNode> SelectedNodes
        {
            get
            {
                return m_SelectedNodes;
            }
        }

        public MultiSelectTree() : base()
        {
            m_SelectedNodes = new List<GuiNode>();
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            TreeViewItem treeViewItem =
            VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject);

            // A click that hits no item clears the list and the display, and unselects the
            // TreeView's own selected item.
            if (treeViewItem == null)
            {
                ClearAllNodes();

                GuiNode root = SelectedItem as GuiNode;
                if (root != null)
                {
                    root.IsSelected = false;
                }

                return;
            }

            CurrentlySelectedNode = treeViewItem.Header as GuiNode;

            // Right Click
            if (e.RightButton == MouseButtonState.Pressed)
            {
                // A right click on a node already selected keeps the selection and only redraws
                // it; on any other node, that node becomes the sole selection and the anchor.
                if (m_SelectedNodes.Contains(CurrentlySelectedNode))
                {
                    GUIClearAllNodes();
                    DrawAllSelectedNodes();
                    return;
                }
                else
                {
                    ClearAllNodes();

                    m_SelectedNodes.Add(CurrentlySelectedNode);

                    LastSelectedNode = CurrentlySelectedNode;
                    LastSelectedGUINode = treeViewItem;

                    DrawAllSelectedNodes();
                    return;
                }
            }

            // The first click sets the anchor, so a first Shift or Ctrl click has one to work
            // from.
            if (LastSelectedNode == null)
            {
                LastSelectedNode = CurrentlySelectedNode;
                LastSelectedGUINode = treeViewItem;
            }

            // Clicks within 15 units of the item's left edge return here with the selection
            // unchanged, although the anchor may already have been set above.
            if (e.GetPosition(treeViewItem).X <= 15)
            {
                return;
            }

            // if Shift is held down
            if ((Keyboard.Modifiers & ModifierKeys.Shift) > 0)
            {
                // The range replaces the selection. SelectNodesBetween adds the clicked node
                // itself when it succeeds, so the anchor stays put and later Shift clicks grow
                // from the same start. Only when the two items have different parents does the
                // clicked node become the single selection and the new anchor.
                ClearAllNodes();

                SelectNodesBetween(LastSelectedGUINode, treeViewItem);

                if (!m_SelectedNodes.Contains(CurrentlySelectedNode))
                {
                    m_SelectedNodes.Add(CurrentlySelectedNode);

                    LastSelectedNode = CurrentlySelectedNode;
                    LastSelectedGUINode = treeViewItem;
                }
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) > 0)  // if Control is held down
            {
                // A Ctrl click on a node at another level than the anchor restarts the selection
                // with that node instead of mixing levels.
                if (!m_SelectedNodes.Contains(CurrentlySelectedNode))
                {
                    if (NodesAreOnSameLevel(LastSelectedNode, CurrentlySelectedNode))
                    {
                        m_SelectedNodes.Add(CurrentlySelectedNode);

                        LastSelectedNode = CurrentlySelectedNode;
                        LastSelectedGUINode = treeViewItem;
                    }
                    else
                    {
                        ClearAllNodes();

                        m_SelectedNodes.Add(CurrentlySelectedNode);

                        LastSelectedNode = CurrentlySelectedNode;
                        LastSelectedGUINode = treeViewItem;
                    }
                }
                else
                {
                    // A Ctrl click on a selected node removes it. Marking the event handled and
                    // clearing the container's IsSelected keep the TreeView from selecting it
                    // again, and returning skips the redraw.
                    ToggleNode(CurrentlySelectedNode, false);

                    treeViewItem.IsSelected = false;

                    e.Handled = true;
                    return;
                }
            }
            else
            {
                ClearAllNodes();

                m_SelectedNodes.Add(CurrentlySelectedNode);

                LastSelectedNode = CurrentlySelectedNode;
                LastSelectedGUINode = treeViewItem;
            }

            DrawAllSelectedNodes();
        }
        /// <summary>
        /// Only marks nodes and never resets any, so callers clear the display first.
        /// </summary>
        private void DrawAllSelectedNodes()
        {
            foreach (GuiNode node in m_SelectedNodes)
            {
                if (node != CurrentlySelectedNode)
                {
                    node.SelectionState = GuiNode.NodeSelectionStates.SelectedNoFocus;
                }
            }
        }
        /// <summary>
        /// True when node2 is a sibling of node1: among the tree's root items if node1 has no
        /// parent, else among the SubNodes of node1's parent.
        /// </summary>
        private bool NodesAreOnSameLevel(GuiNode node1, GuiNode node2)
        {
            GuiNode node1parent = node1.Parent;

            if (node1parent == null)
            {
                return this.Items.Contains(node2);
            }
            else
            {
                return node1parent.SubNodes.Contains(node2);
            }
        }
        /// <summary>
        /// Adds or removes the node in the list and sets its SelectionState to match; only the
        /// remove path is used here.
        /// </summary>
        private void ToggleNode(GuiNode node, bool value)
        {
            if (value == true)
            {
                m_SelectedNodes.Add(node);
                node.SelectionState = GuiNode.NodeSelectionStates.SelectedNoFocus;
            }
            else
            {
                m_SelectedNodes.Remove(node);
                node.SelectionState = GuiNode.NodeSelectionStates.NotSelected;
            }
        }
        /// <summary>
        /// Fills the selection with node1, every sibling strictly between the two, and then node2,
        /// in that order. Both containers must share the same parent container, else nothing is
        /// added. Positions come from the first sibling with each Key. With the anchor at position
        /// 5 and the click at 2, the indices swap to 2 and 5, positions 3 and 4 are added, then
        /// node2.
        /// </summary>
        private void SelectNodesBetween(TreeViewItem node1, TreeViewItem node2)
        {
            var node1Parent = VisualUpwardSearch<TreeViewItem>(VisualTreeHelper.GetParent(node1));
            var node2Parent = VisualUpwardSearch<TreeViewItem>(VisualTreeHelper.GetParent(node2));
            var n1Node = node1.Header as GuiNode;
            var n2Node = node2.Header as GuiNode;

            if (node1Parent != node2Parent)
            {
                return;
            }

            m_SelectedNodes.Add(node1.Header as GuiNode);

            List<TreeViewItem> siblings = new List<TreeViewItem>();
            if (node1Parent != null)
            {
                // Under an item, the downward search stops at the first TreeViewItem on each
                // branch, so it yields direct child containers only; at root level the containers
                // come from the generator by index.
                siblings = VisualDownwardSearch<TreeViewItem>(node1Parent);
            }
            else
            {
                for (int index = 0; index < this.Items.Count; index++)
                {
                    TreeViewItem treeViewItem = this.ItemContainerGenerator.ContainerFromIndex(index) as TreeViewItem;

                    siblings.Add(treeViewItem);
                }
            }

            List<string> SiblingNames = siblings.Select(t => ((GuiNode)t.Header).Key).ToList();

            if (n1Node == null || n2Node == null)
            {
                return;
            }

            int n1Index = SiblingNames.IndexOf(n1Node.Key);
            int n2Index = SiblingNames.IndexOf(n2Node.Key);

            if (n1Index > n2Index)
            {
                int temp = n1Index;

                n1Index = n2Index;
                n2Index = temp;
            }

            // The same position means both are the same node, which was already added above.
            if (n1Index == n2Index)
            {
                return;
            }

            for (int i = n1Index + 1; i <= n2Index - 1; i++)
            {
                m_SelectedNodes.Add(siblings.First(x => ((GuiNode)x.Header).Key == SiblingNames[i]).Header as GuiNode);
            }

            m_SelectedNodes.Add(n2Node);
        }
        /// <summary>
        /// Empties the list and resets the display of every node through each root's ClearAllNodes;
        /// GUIClearAllNodes below does only the display part, which lets the right-click path keep
        /// the list.
        /// </summary>
        private void ClearAllNodes()
        {
            m_SelectedNodes.Clear();

            foreach (GuiNode item in Items)
            {
                item.ClearAllNodes();
            }
        }
        private void GUIClearAllNodes() 
        {
            foreach (GuiNode item in Items)
            {
                item.ClearAllNodes();
            }
        }
        /// <summary>
        /// Climbs from source, itself included, to the nearest ancestor of type T. It takes the
        /// visual parent for a Visual or Visual3D and the logical parent otherwise, since content
        /// elements such as text runs have no visual parent. Returns null when no such ancestor
        /// exists.
        /// </summary>
        private static T VisualUpwardSearch<T>(DependencyObject source) where T : DependencyObject
        {
            DependencyObject returnVal = source;

            while (returnVal != null && !(returnVal is T))
            {
                if (returnVal is Visual || returnVal is System.Windows.Media.Media3D.Visual3D)
                {
                    returnVal = VisualTreeHelper.GetParent(returnVal);
                }
                else
                {
                    returnVal = LogicalTreeHelper.GetParent(returnVal);
                }
            }

            return returnVal as T;
        }
        /// <summary>
        /// Collects the topmost descendants of type T: a match is added without searching inside
        /// it, and other children are searched recursively through the visual tree, or through the
        /// logical tree for non-visual elements.
        /// </summary>
        private static List<T> VisualDownwardSearch<T>(DependencyObject source) where T : DependencyObject
        {
            List<T> returnList = new List<T>();

            if (source is Visual || source is System.Windows.Media.Media3D.Visual3D)
            {
                int count = VisualTreeHelper.GetChildrenCount(source);
                for (int i = 0; i < count; i++)
                {
                    var child = VisualTreeHelper.GetChild(source, i);
                    if (child is T)
                    {
                        returnList.Add(child as T);
                    }
                    else
                    {
                        returnList.AddRange(VisualDownwardSearch<T>(child as DependencyObject));
                    }
                }
            }
            else
            {
                foreach (var child in LogicalTreeHelper.GetChildren(source))
                {
                    if (child is T)
                    {
                        returnList.Add(child as T);
                    }
                    else
                    {
                        returnList.AddRange(VisualDownwardSearch<T>(child as DependencyObject));
                    }
                }
            }

            return returnList;
        }
    }
}
