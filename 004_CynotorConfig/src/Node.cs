/*
 * A node in the configuration tree: a folder has a null Value and a SubNodes list, and a leaf
 * carries a Value with an ActionType code. Parent links run upward so CommitKeyPath can rebuild
 * the backslash path from the root. CompareTo gives the order SortByName uses, and ActionType
 * converts type codes to and from their names.
 */
using System;
using System.Text;

namespace Cynotor.Config
{
    [Serializable]
    public class Node
    {
        public Node(Node parent)
        {
            Parent = parent;
        }

        public string Key { get; set; }
        public object Value { get; set; }
        public int ValueType { get; set; }
        public bool Encrypted { get; set; }
        public NodeList SubNodes { get; set; }
        public Node Parent { get; set; }

        public string TrimmedCommitKeyPath
        {
            get
            {
                // Drops the last segment. Example: for "\Tooling\Net\Port" the last backslash sits
                // before "Port", giving "\Tooling\Net".
                return CommitKeyPath.Substring(0, CommitKeyPath.LastIndexOf('\\'));
            }
        }

        public string CommitKeyPath
        {
            get
            {
                StringBuilder path = new StringBuilder();
                Node current = Parent;
                // Builds from this node upward, inserting each key and then a backslash at the
                // front, so every segment, the root's included, is preceded by a backslash.
                // Example: Port under Net under Tooling yields "\Tooling\Net\Port".
                path.Insert(0, Key);
                path.Insert(0, '\\');
                while (current != null)
                {
                    path.Insert(0, current.Key);
                    path.Insert(0, '\\');
                    current = current.Parent;
                }
                return path.ToString();
            }
        }

        public int CompareTo(Node n)
        {
            // Folders (null Value) sort before leaves. Within each group, keys compare ordinally,
            // ignoring case.
            if (Value == null && n.Value != null)
            {
                return -1;
            }
            if (Value != null && n.Value == null)
            {
                return 1;
            }
            return string.Compare(Key, n.Key, StringComparison.OrdinalIgnoreCase);
        }

        public static class ActionType
        {
            public const int Integer = 1;
            public const int String = 2;
            public const int EncryptedString = 3;

            /// <summary>
            /// Unknown names map to 0 and unknown codes map to "None", so any unlisted value ends
            /// at None after a round trip.
            /// </summary>
            public static int GetIntValue(string value)
            {
                switch (value)
                {
                    case "None":
                        return 0;
                    case "Integer":
                        return Integer;
                    case "String":
                        return String;
                    case "EncryptedString":
                        return EncryptedString;
                    default:
                        return 0;
                }
            }

            public static string GetStringValue(int value)
            {
                switch (value)
                {
                    case 0:
                        return "None";
                    case Integer:
                        return "Integer";
                    case String:
                        return "String";
                    case EncryptedString:
                        return "EncryptedString";
                    default:
                        return "None";
                }
            }
        }
    }
}
