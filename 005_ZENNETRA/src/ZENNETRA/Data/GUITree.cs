/*
 * Mirrors a Tree as observable GUINode collections for a WPF tree view. In flat mode only
 * non-directory leaves are listed, each named by its full Path. In hierarchical mode each
 * top-level node takes its Path as its display name, and deeper nodes are copied recursively under
 * their Name. Remove walks the same structure and deletes nodes whose Path matches.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace ZENNETRA.Data
{
    public class GUITree
    {
        public ObservableCollection<GUINode> TreeNodes = new ObservableCollection<GUINode>();
        public void Populate(Tree tree, bool isFlat)
        {
            // Clearing first makes each Populate call replace the earlier contents instead of
            // appending to them.
            TreeNodes.Clear();
            if (isFlat)
            {
                var nodes = tree.GetAllLeafs();
                foreach (var node in nodes)
                {
                    // Directory leaves are dropped, so the flat list holds only files.
                    if (!node.IsDir)
                    {
                        var temp = new GUINode(node.Path,node.Path, GetImage(node.IsDir));
                        TreeNodes.Add(temp);
                    }
                }
            }
            else
            {
                foreach (var guiNode in tree.TreeNodes)
                {
                    // Top-level nodes show their full Path as the name, while subnodes made by
                    // AddSubNode show Name.
                    var node = new GUINode(guiNode.Path, guiNode.Path, GetImage(guiNode.IsDir));
                    foreach (var subnode in guiNode.Nodes)
                    {
                        node.Nodes.Add(AddSubNode(subnode));
                    }
                    TreeNodes.Add(node);
                }
            }
        }

        /// <summary>
        /// Depth-first copy of a node and all of its descendants; the recursion is as deep as the
        /// tree.
        /// </summary>
        private GUINode AddSubNode(Tree.Node node)
        { var localnode = new GUINode(node.Name,node.Path, GetImage(node.IsDir));
            foreach (var subNode in node.Nodes)
            {
                localnode.Nodes.Add(AddSubNode(subNode));
            }
            return localnode;
        }

        private static GuiNodeImages GetImage(bool isDir)
        {
            return isDir ? GuiNodeImages.Folder : GuiNodeImages.Document;
        }


        public void Remove(string path)
        {             
            Remove(TreeNodes, path);
        }

        public void Remove(ObservableCollection<GUINode> treeNodes, string path)
        {
            // A matched node is removed together with its whole subtree, and its children are not
            // searched. A node that does not match is searched recursively when it has children.
            for (int i = 0; i < treeNodes.Count; i++)
            {             
                if(treeNodes[i].Path == path)
                {
                    treeNodes.RemoveAt(i);
                }
                else
                {
                    if (treeNodes[i].Nodes.Count > 0)
                        Remove(treeNodes[i].Nodes, path);
                }
                
            }
        }

        public class GUINode
        {
            /// <summary>
            /// GUINode raises no change notifications, so only edits to the Nodes collection reach
            /// a bound view. Renaming a node or assigning a new Nodes collection does not.
            /// </summary>
            private ObservableCollection<GUINode> nodes = new ObservableCollection<GUINode>();

            public string Name { get; set; }
            public string Path { get; set; }
            public GuiNodeImages Image { get; set; }
            public ObservableCollection<GUINode> Nodes 
            {
                get { return nodes; }
                set { nodes = value; }
            }

            public GUINode(string name, string path, GuiNodeImages image)
            {
                Name = name;
                Path = path;
                Image = image;
            }
           
        }
        /// <summary>
        /// Document is first, so it is the default value of this enum.
        /// </summary>
        public enum GuiNodeImages
        {
            Document,
            Folder,        
        }
    }
}
