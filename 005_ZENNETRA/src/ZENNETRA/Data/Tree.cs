using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZENNETRA.Data
{
    /// <summary>
    /// The local files and directories chosen for a file copy: each added path is a root node, a
    /// directory with its whole content below it.
    /// </summary>
    public class Tree
    {
        public List<Node> TreeNodes = new List<Node>();

        public class Node
        {
            public string Name { get; set; }
            public string Path { get; set; }
            public bool IsDir { get; set; }
            public List<Node> Nodes { get; set; } = new List<Node>();
        }

        public void Add(string path)
        {
            TreeNodes.Add(Build(path));
        }

        private static Node Build(string path)
        {
            var node = new Node { Name = System.IO.Path.GetFileName(path.TrimEnd('\\', '/')), Path = path, IsDir = Directory.Exists(path) };
            if (node.IsDir)
            {
                foreach (var dir in Directory.GetDirectories(path).OrderBy(x => x))
                    node.Nodes.Add(Build(dir));
                foreach (var file in Directory.GetFiles(path).OrderBy(x => x))
                    node.Nodes.Add(Build(file));
            }
            return node;
        }

        /// <summary>
        /// Removes every node with this path at any depth.
        /// </summary>
        public void Remove(string path)
        {
            Remove(TreeNodes, path);
        }

        private static void Remove(List<Node> nodes, string path)
        {
            nodes.RemoveAll(x => x.Path == path);
            foreach (var node in nodes)
                Remove(node.Nodes, path);
        }

        /// <summary>
        /// Every node without children: the files and the empty directories.
        /// </summary>
        public IEnumerable<Node> GetAllLeafs()
        {
            return All(TreeNodes).Where(x => x.Nodes.Count == 0);
        }

        private static IEnumerable<Node> All(IEnumerable<Node> nodes)
        {
            foreach (var node in nodes)
            {
                yield return node;
                foreach (var sub in All(node.Nodes))
                    yield return sub;
            }
        }

        /// <summary>
        /// One entry per node, its relative path starting at the root node's own name (a root file
        /// gives just its name); IsEmpty is true for a node without children.
        /// </summary>
        public IEnumerable<FileLocationInfo> GetCopyActions()
        {
            var actions = new List<FileLocationInfo>();
            foreach (var root in TreeNodes)
                AddActions(root, root.Name, actions);
            return actions;
        }

        private static void AddActions(Node node, string relativePath, List<FileLocationInfo> actions)
        {
            actions.Add(new FileLocationInfo { FileName = node.Name, Path = node.Path, RelativePath = relativePath, IsDirectory = node.IsDir, IsEmpty = node.Nodes.Count == 0 });
            foreach (var sub in node.Nodes)
                AddActions(sub, relativePath + @"\" + sub.Name, actions);
        }
    }
}
