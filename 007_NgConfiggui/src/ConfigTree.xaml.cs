/*
 * Node model behind the configuration tree editor. Each GuiNode holds a key, a value and an
 * integer value type, and links to a GuiNode parent; above the topmost GuiNode, a chain of
 * Cynotor.Config.Node parents supplies the rest of its path. The Key, Value and ValueType setters
 * validate input, show a message box and keep the old value on rejection. Once a node is
 * initialized, they refresh the commit list and set TextColor by asking ActualConfig whether an
 * identical node exists. The flags isExternalChange, duplicateAllowed and HasBeenInitialized are
 * toggled around bulk operations to suppress parts of that work. Paste, clone and insert methods
 * all build nodes through InitNode and resolve key clashes by prompting or numbering.
 */
using System;
using System.Collections.Generic;

using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Effects;

using NgConfig.gui.Code;

using Cynotor.Ng.LogTrace;

namespace NgConfig.gui
{
    [Serializable]
    public class GuiNode : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// SelectedNoFocus gets the implicit value 2.
        /// </summary>
        public enum NodeSelectionStates
        {
            NotSelected = 0,
            SelectedFocus = 1,
            SelectedNoFocus
        }

        /// <summary>
        /// Default means ActualConfig holds an identical node; Edit means it does not. The colour
        /// is set by the Key, Value and ValueType setters.
        /// </summary>
        public enum TextColors
        {
            Default = 0,
            Edit
        }

        public bool Encrypted { get; set; }

        /// <summary>
        /// Read only when walking above the topmost GuiNode, to add the remaining path segments.
        /// </summary>
        public Cynotor.Config.Node baseParent { get; set; }


        /// <summary>
        /// Null on a top-level node; path building then switches to baseParent.
        /// </summary>
        public GuiNode Parent;

        public NgConfig.gui.Code.DoubleConfig DoubleConfigBase;

        public GuiNodeList SubNodes { get; set; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Object _value { get; set; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int valueType { get; set; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool isExpanded { get; set; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool isSelected { get; set; }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private TextColors textColor { get; set; }



        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string key { get; set; }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool IsAlreadyEncrypted { get; set; }
        /// <summary>
        /// Gates the commit-list refresh and recolouring in the setters; InitNode always leaves it
        /// true.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool HasBeenInitialized { get; set; }

        /// <summary>
        /// FullCommitKeyPath starts with a backslash, so element 0 of the split is empty. For
        /// example, "\k1\k2\k3\k4\k5" splits to "", "k1" … "k5", so this returns "k2",
        /// ApplicationName returns "k3", ApplicationInstance "k4" and DataPart "k5". Too few
        /// segments give "".
        /// </summary>
        public string MachineName
        {
            get
            {
                string[] keys = FullCommitKeyPath.Split('\\');
                if (keys.Length <= 2)
                    return "";
                return keys[2];
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public string ApplicationName
        {
            get
            {
                string[] keys = FullCommitKeyPath.Split('\\');
                if (keys.Length <= 3)
                    return "";
                return keys[3];
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public string ApplicationInstance
        {
            get
            {
                string[] keys = FullCommitKeyPath.Split('\\');
                if (keys.Length <= 4)
                    return "";
                return keys[4];
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public string DataPart
        {
            get
            {
                string[] keys = FullCommitKeyPath.Split('\\');
                if (keys.Length <= 5)
                    return "";
                return keys[5];
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public string RestPath
        {
            get
            {
                // The path is recomputed on every call.
                string[] keys = FullCommitKeyPath.Split('\\');
                if (keys.Length <= 6)
                    return "";
                string output = "";
                // Each segment from index 6 on is followed by a backslash, so "…\k6\k7" yields
                // "k6\k7\" with a trailing separator.
                for (int i = 6; i < keys.Length; i++)
                {
                    output += keys[i] + "\\";
                }
                return output;
            }
        }

        /// <summary>
        /// Ancestor path only, excluding this node's own Key. Each segment is inserted at the front
        /// with a leading backslash, so the result reads root first, e.g. "\a\b". It is empty when
        /// there is neither a Parent nor a baseParent.
        /// </summary>
        public string FullCommitKeyPath
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                GuiNode currentWorkingNode = Parent;
                if (currentWorkingNode == null)
                {
                    // A top-level node takes its whole path from the baseParent chain.
                    for (Cynotor.Config.Node currentNode = baseParent; currentNode!=null; currentNode = currentNode.Parent)
                    {
                        builder.Insert(0, currentNode.Key);
                        builder.Insert(0, '\\');
                    }
                }
                while (currentWorkingNode!=null)
                {
                    builder.Insert(0, currentWorkingNode.Key);
                    builder.Insert(0, '\\');
                    if (currentWorkingNode.Parent != null)
                        currentWorkingNode = currentWorkingNode.Parent;
                    else
                    {
                        // Once the topmost GuiNode is reached, its baseParent chain adds the
                        // segments above it.
                        for (Cynotor.Config.Node currentNode = currentWorkingNode.baseParent; currentNode != null; currentNode = currentNode.Parent)
                        {
                            builder.Insert(0, currentNode.Key);
                            builder.Insert(0, '\\');
                        }
                        currentWorkingNode = null;
                    }
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Unlike FullCommitKeyPath, this includes the node's own Key and stops at the topmost
        /// GuiNode. For node "c" under "b" under "a" it gives ["a", "b", "c"]. It is passed to
        /// ActualConfig.NodeExists.
        /// </summary>
        private List<string> KeyPath
        {
            get
            {
                GuiNode currentWorkingNode = Parent;
                List<string> temp = new List<string>();
                temp.Add(Key);
                while (currentWorkingNode != null)
                {
                    temp.Add(currentWorkingNode.Key);
                    currentWorkingNode = currentWorkingNode.Parent;
                }
                temp.Reverse();
                return temp;
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        public string AlignKeyPath
        {
            // Ancestor keys are joined with no separator after '-', ' ', '(' and ')' become '_'.
            // For example, parents "my app" then "x(1)" give "my_appx_1_"; a node without a parent
            // gives "a".
            get
            {
                StringBuilder builder = new StringBuilder();
                GuiNode currentWorkingNode = Parent;
                while (currentWorkingNode != null)
                {
                    string temp = currentWorkingNode.Key.Replace('-', '_');
                    temp = temp.Replace(' ', '_');
                    temp = temp.Replace('(', '_');
                    temp = temp.Replace(')', '_');
                    builder.Insert(0, temp);
                    currentWorkingNode = currentWorkingNode.Parent;
                }
                if (builder.Length == 0)
                    builder.Insert(0, "a");
                return builder.ToString();
            }
        }

        public string Key
        {
            get
            {
                return key;
            }
            set
            {

                // A rejected key shows a message and returns, leaving the old key in place.
                if (value.Equals(""))
                {
                    MessageBox.Show("Empty keys are not allowed");
                    return;
                }
                if (value.Contains("\\"))
                {
                    MessageBox.Show("Backslash keys are not allowed");
                    return;
                }
                if (Parent != null)
                {
                    if (Parent.SubNodes.Count != 0)
                    {
                        // Siblings are checked with the lower-cased key and the current ValueType;
                        // duplicateAllowed skips the check.
                        if(Parent.SubNodes.ContainsNodeWithKey(value.ToLower(), ValueType) && !duplicateAllowed)
                        {
                            MessageBox.Show("Duplicate keys are not allowed!");
                            return;
                        }
                    }
                }
                else
                {
                    // A top-level node is compared case-sensitively against the top-level nodes of
                    // GuiWorkingConfig.
                    bool found = false;
                    if (DoubleConfigBase != null)
                    {
                        foreach (GuiNode subnode in DoubleConfigBase.GuiWorkingConfig)
                        {
                            if (subnode.Key.Equals(value))
                            {
                                found = true;
                            }
                        }
                    }
                    if (found && !duplicateAllowed)
                    {
                        MessageBox.Show("Duplicate keys are not allowed!");
                        return;
                    }
                }
                key = value;
                bool Init = (key == null);

                OnPropertyChanged("Key");
                if(DoubleConfigBase != null)
                {
                    // After initialization, a change that is not marked external refreshes the
                    // commit list. The colour then shows whether ActualConfig holds this key,
                    // value, path and type.
                    if (HasBeenInitialized)
                    {
                        if(!Init && !isExternalChange)
                            DoubleConfigBase.parentTree._Parent.CommitControl.UpdateCommitList();
                        if (DoubleConfigBase.ActualConfig.NodeExists(Key, Value, KeyPath, ValueType))
                        {
                            TextColor = TextColors.Default;
                        }else
                        {
                            TextColor = TextColors.Edit;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While true, the Key and Value setters skip the commit-list refresh; the ValueType setter
        /// ignores it.
        /// </summary>
        public bool isExternalChange { get; set; }

        /// <summary>
        /// While true, the Key setter skips its duplicate check; used when a clash is known or
        /// resolved elsewhere.
        /// </summary>
        public bool duplicateAllowed = false;

        /// <summary>
        /// Always returns a lower-case key, trying "name", then "name (1)", "name (2)" and so on
        /// until the list has no node with that key. For example, "Port" with "port" and "port (1)"
        /// present gives "port (2)".
        /// </summary>
        private static string GenerateAlternativeKey(string skey, GuiNodeList List)
        {
            int i = 1;
            string ikey = skey.ToLower();
            while(List.GetNodeWithKey(ikey) != null)
            {
                ikey = skey.ToLower() + " (" + (i++) + ")";
            }
             
            return ikey;
        }


        public NodeSelectionStates SelectionState
        {
            get
            {
                return selectionstate;
            }
            set
            {
                selectionstate = value;
                OnPropertyChanged("SelectionState");
            }
        }

        private NodeSelectionStates selectionstate { get; set; }

        public object Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Type 0 accepts any value unchecked; type 1 needs null or text that parses as an
                // int; types 2 and 3 accept anything. A rejected value shows a message and keeps
                // the old one.
                if (ValueType != 0)
                {
                    int t;
                    // During InitNode, Value is assigned before Key, so key is still null and the
                    // first assignment skips the commit-list refresh.
                    bool Init = (key == null);

                    // A null value is accepted for an Integer node; any other value must parse
                    // as an int.
                    if ((ValueType == 1 && (value == null || int.TryParse(value.ToString(), out t))) || (ValueType == 2 || ValueType == 3))
                    {
                        _value = value;
                        OnPropertyChanged("Value");
                        if (DoubleConfigBase != null)
                        {
                            if (HasBeenInitialized)
                            {
                                if (!Init && !isExternalChange)
                                    DoubleConfigBase.parentTree._Parent.CommitControl.UpdateCommitList();
                                if (DoubleConfigBase.ActualConfig.NodeExists(Key, Value, KeyPath, ValueType))
                                {
                                    TextColor = TextColors.Default;
                                    
                                }
                                else
                                {
                                    TextColor = TextColors.Edit;
                                    

                                }
                            }
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Wrong valuetype for entered value");
                    }
                }
                else
                {
                    // Type 0 stores the value without raising PropertyChanged or recolouring.
                    _value = value;
                }
            }
        }


        public int ValueType
        {
            get
            {
                return valueType;
            }
            set
            {
                // The current type is tested, not the new one. A fresh node has type 0, so its
                // first assignment is accepted unchecked; afterwards, only types 1 to 3 are
                // accepted.
                if (ValueType != 0)
                {
                    int t;
                    // Switching to type 1 requires the existing Value to be null or parse as an
                    // int.
                    if ((value.Equals(1) && (Value == null || int.TryParse(Value.ToString(), out t))) || (value.Equals(2) || value.Equals(3)))
                    {
                        valueType = value;
                        OnPropertyChanged("valuetype");

                        // The commit list is refreshed whenever the node is initialized,
                        // regardless of isExternalChange. DoubleConfigBase is dereferenced here,
                        // so it must be set by then.
                        if (HasBeenInitialized)
                        {
                            DoubleConfigBase.parentTree._Parent.CommitControl.UpdateCommitList();
                            if(DoubleConfigBase.ActualConfig.NodeExists(Key, Value, KeyPath, ValueType))
                            {
                                TextColor = TextColors.Default;
                            }else
                            {
                                TextColor = TextColors.Edit;
                            }
                        }
                        
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Wrong valuetype for entered value");
                    }
                }
                else
                {
                    valueType = value;
                }
            }
        }
        /// <summary>
        /// Maps value types between their integer form and their type names. Any unknown name or
        /// number maps to None, e.g. GetIntValue("Boolean") returns 0.
        /// </summary>
        public static class ActionType
        {
            public const int None = 0;
            public const int Integer = 1;
            public const int String = 2;
            public const int EncryptedString = 3;


            public static int GetIntValue(string value)
            {
                switch (value)
                {
                    case "None": return None;
                    case "Integer": return Integer;
                    case "String": return String;
                    case "EncryptedString": return EncryptedString;
                    default: return None;
                }
            }
            public static string GetStringValue(int value)
            {
                switch (value)
                {
                    case None: return "None";
                    case Integer: return "Integer";
                    case String: return "String";
                    case EncryptedString: return "EncryptedString";
                    default: return "None";
                }
            }

        }

        public TextColors TextColor
        {
            get
            {
                return textColor;
            }
            set
            {
                textColor = value;
                OnPropertyChanged("TextColor");
            }
        }
        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;

                OnPropertyChanged("IsSelected");
            }
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Adds a child built from a commit action. An empty value becomes null unless the type is
        /// "String", so Integer nodes accept it. The node is marked external so building it does
        /// not refresh the commit list.
        /// </summary>
        public void InsertNodeByCommitAction(Cynotor.Config.CommitAction item)
        {
            GuiNode temp = new GuiNode();
            temp.isExternalChange = true;
            temp.InitNode(this, DoubleConfigBase, item.Name, (item.Value.ToString().Equals("") && !item.Type.Equals("String")) ? null : item.Value, ActionType.GetIntValue(item.Type), item.Encrypted, true, new GuiNodeList(DoubleConfigBase), true);
            
            SubNodes.Add(temp);

        }

        public void InsertNodeAndSubnodes(GuiNode Node, bool isExternalUpdate, ref Windows.PasteOverwriteMessageWindowResult IgnoreMessageBox)
        {
            // A node without a value is treated as a container and receives the paste; otherwise
            // the paste goes to its parent as a sibling.
            GuiNode Temp = (this.Value == null) ? this : Parent;
            GuiNode Clone = Node.CloneRelativeToNode(Temp, isExternalUpdate);
            GuiNode Duplicate = Temp.SubNodes.GetDuplicateNode(Clone.Key, Clone.Value);
            // No clash: the source's children are merged into the clone before the clone joins the
            // target. A child lands under the clone only while the clone's Value is null;
            // otherwise it goes to the clone's Parent.
            if (Duplicate == null)
            {
                if (Node.SubNodes != null)
                {
                    foreach(GuiNode subnode in Node.SubNodes)
                    {
                        Clone.InsertNodeAndSubnodes(subnode, isExternalUpdate, ref IgnoreMessageBox);
                    }
                }
                Temp.SubNodes.Add(Clone);
            }
            else
            {
                
                Windows.PasteOverwriteMessageWindowResult result;
                // A stored YesToAll or NoToAll answer replaces the prompt for every later clash in
                // the same paste.
                if (IgnoreMessageBox != Windows.PasteOverwriteMessageWindowResult.NoToAll && IgnoreMessageBox != Windows.PasteOverwriteMessageWindowResult.YesToAll)
                {
                    result = Windows.PasteOverwriteMessageWindow.ShowBox("Node:\n" + Duplicate.FullCommitKeyPath + '\\' + Duplicate.Key + "\nalready exists, do you want to overwrite?");
                }else
                {
                    result = IgnoreMessageBox;
                }
                GuiNode TempNode = new GuiNode();

                // Yes overwrites the existing node in place; No adds the clone under a numbered
                // key. The ToAll variants also store the answer, and Cancel stores itself and
                // stops.
                switch (result)
                {
                    case Windows.PasteOverwriteMessageWindowResult.Yes:
                        Duplicate.ReplaceNode(Clone);
                        TempNode = Duplicate;
                        break;
                    case Windows.PasteOverwriteMessageWindowResult.No:
                        Clone.isExternalChange = true;
                        Clone.Key = GenerateAlternativeKey(Clone.Key, Temp.SubNodes);
                        Clone.isExternalChange = false;
                        Temp.SubNodes.Add(Clone);
                        TempNode = Clone;
                        break;
                    case Windows.PasteOverwriteMessageWindowResult.YesToAll:
                        Duplicate.ReplaceNode(Clone);
                        TempNode = Duplicate;
                        IgnoreMessageBox = Windows.PasteOverwriteMessageWindowResult.YesToAll;
                        break;
                    case Windows.PasteOverwriteMessageWindowResult.NoToAll:
                        Clone.isExternalChange = true;
                        Clone.Key = GenerateAlternativeKey(Clone.Key, Temp.SubNodes);
                        Clone.isExternalChange = false;
                        Temp.SubNodes.Add(Clone);
                        TempNode = Clone;
                        IgnoreMessageBox = Windows.PasteOverwriteMessageWindowResult.NoToAll;
                        break;
                    case Windows.PasteOverwriteMessageWindowResult.Cancel:
                        IgnoreMessageBox = Windows.PasteOverwriteMessageWindowResult.Cancel;
                        return;
                      
                }
                // Children of the source are then merged into whichever node now stands for it,
                // stopping as soon as Cancel is recorded.
                if (Node.SubNodes != null)
                {
                    foreach (GuiNode subnode in Node.SubNodes)
                    {
                        if (IgnoreMessageBox != Windows.PasteOverwriteMessageWindowResult.Cancel)
                        {
                            TempNode.InsertNodeAndSubnodes(subnode, isExternalUpdate, ref IgnoreMessageBox);
                        }else
                        {
                            return;
                        }
                    }
                }
            }
        }

        public void OverwriteNodeAndSubnodes(GuiNode Node)
        {
            // Ignore is only a start value, so the first clash prompts; the answer is shared
            // across all children through the ref parameter.
            Windows.PasteOverwriteMessageWindowResult result = Windows.PasteOverwriteMessageWindowResult.Ignore;

            foreach (GuiNode subnode in Node.SubNodes)
            {
                if(result != Windows.PasteOverwriteMessageWindowResult.Cancel)
                {
                    InsertNodeAndSubnodes(subnode, false, ref result);
                }
                else
                {
                    return;
                }
            }
        }


        /// <summary>
        /// Copies only key, type and value; this node's Encrypted flag and subnodes stay as they
        /// are.
        /// </summary>
        public void ReplaceNode(GuiNode node)
        {
            // duplicateAllowed lets the key match the node being replaced. Clearing
            // HasBeenInitialized skips commit-list and colour work during the three assignments.
            this.duplicateAllowed = true;
            this.HasBeenInitialized = false;
            this.Key = node.key;
            // ValueType is set before Value, so the type change is checked against the old value
            // and the new value against the new type.
            this.ValueType = node.ValueType;
            this.Value = node.Value;

            this.HasBeenInitialized = true;
            this.duplicateAllowed = false;

        }

        /// <summary>
        /// Copies this node's own fields under Node with an empty subnode list; children are
        /// handled by the caller. duplicateAllowed is set so a key clash with Node's children does
        /// not block the key, since InsertNodeAndSubnodes resolves it afterwards.
        /// </summary>
        private GuiNode CloneRelativeToNode(GuiNode Node, bool isExternalUpdate)
        {
            GuiNode Temp = new GuiNode();
            Temp.isExternalChange = isExternalUpdate;
            Temp.duplicateAllowed = true;
            Temp.InitNode(Node, Node.DoubleConfigBase, Cynotor.Config.ObjectClone.Clone(this.Key), Cynotor.Config.ObjectClone.Clone(this.Value), Cynotor.Config.ObjectClone.Clone(this.ValueType), Cynotor.Config.ObjectClone.Clone(this.Encrypted), Cynotor.Config.ObjectClone.Clone(this.IsExpanded), new GuiNodeList(DoubleConfigBase),true);
            Temp.IsAlreadyEncrypted = false;
            Temp.isExternalChange = false;
            Temp.duplicateAllowed = false;
            return Temp;
        }

        public void Clone(GuiNode Source)
        {

            // The copy and each recursive child get no Parent and no DoubleConfigBase. They are
            // linked only through SubNodes, and the setters skip duplicate checks and commit-list
            // updates.
            InitNode(null, null, Cynotor.Config.ObjectClone.Clone(Source.Key), Cynotor.Config.ObjectClone.Clone(Source.Value), Cynotor.Config.ObjectClone.Clone(Source.ValueType), Cynotor.Config.ObjectClone.Clone(Source.Encrypted), false, new GuiNodeList(DoubleConfigBase),true);
            if (Source.SubNodes.Count > 0)
            {
                foreach (GuiNode srcSubItem in Source.SubNodes)
                {
                    GuiNode tempsubnode = new GuiNode();
                    tempsubnode.Clone(srcSubItem);
                    this.SubNodes.Add(tempsubnode);
                }
            }
        }

        /// <summary>
        /// Builds a top-level copy for pTree without subnodes, and points it and the working config
        /// at a new Cynotor.Config.Node chain.
        /// </summary>
        public GuiNode CloneNodeAsRoot(NgConfig.gui.Controls.ConfigTree pTree)
        {
            GuiNode Temp = new GuiNode();
            Temp.duplicateAllowed = true;
            Temp.isExternalChange = true;

            Temp.DoubleConfigBase = pTree.DataSource;
            Temp.TextColor = TextColors.Default;
            Temp.HasBeenInitialized = true;
            // Value and ValueType are set while the type is still 0, so both are stored unchecked.
            // Key is set last so its colour check sees both.
            Temp.Value = Cynotor.Config.ObjectClone.Clone(this.Value);
            Temp.ValueType = Cynotor.Config.ObjectClone.Clone(this.ValueType);
            Temp.Key = Cynotor.Config.ObjectClone.Clone(this.Key);
            Temp.Encrypted = Cynotor.Config.ObjectClone.Clone(this.Encrypted);
            Temp.IsExpanded = Cynotor.Config.ObjectClone.Clone(this.IsExpanded);
            Temp.SubNodes = new GuiNodeList(Temp.DoubleConfigBase);
            Temp.IsAlreadyEncrypted = Encrypted;
            Temp.isExternalChange = false;
            Temp.duplicateAllowed = false;

            Cynotor.Config.Node CloneNode = new Cynotor.Config.Node(null);

            // The chain is built from _Rootkey starting at index 1, skipping empty entries and
            // lower-casing each. Each entry becomes a child of the previous one, so the last entry
            // is the deepest node. For example, {"", "Software", "Vendor", ""} yields software >
            // vendor, and vendor becomes baseParent.
            CloneNode.Key = pTree.DataSource.GuiWorkingConfig._Rootkey[1].ToLower();
            for (int i = 2; i < pTree.DataSource.GuiWorkingConfig._Rootkey.Length; i++)
            {
                if (pTree.DataSource.GuiWorkingConfig._Rootkey[i] != "")
                {
                    CloneNode = new Cynotor.Config.Node(CloneNode);
                    CloneNode.Key = pTree.DataSource.GuiWorkingConfig._Rootkey[i].ToLower();

                }
            }
            Temp.baseParent = CloneNode;
            pTree.DataSource.GuiWorkingConfig.RootParent = CloneNode;
            return Temp;
        }

        public GuiNode InsertNewNode(string Name, object Value, int ValueType, bool requireUpdate)
        {

            // A node without a subnode list delegates to its parent and returns null, not the node
            // created there.
            if (SubNodes == null)
            {
                Parent.InsertNewNode(Name, Value, ValueType, requireUpdate);

                return null;
            }

            int HighestDuplicateNum = DetermineHighestDuplicateNum(Name);

            GuiNode Temp = new GuiNode();
            Temp.isExternalChange = requireUpdate;
            // A name already present gets the next number. With siblings "port" and "port (3)" the
            // highest is 3, giving "port (4)"; with only "port" it is 1, giving "port (2)". The
            // value is stored as a string.
            Temp.InitNode(this, DoubleConfigBase, ((HighestDuplicateNum > 0) ? Name + @" (" + (HighestDuplicateNum + 1) + ")" : Name), (Value == null) ? null : Value.ToString(), ValueType, false, true, new GuiNodeList(DoubleConfigBase), true);
            Temp.isExternalChange = false;
            SubNodes.Add(Temp);

            return Temp;
        }

        /// <summary>
        /// Names compare case-sensitively here, unlike GenerateAlternativeKey. An exact match
        /// counts as 1, and "name (k)" counts as k.
        /// </summary>
        private int DetermineHighestDuplicateNum(string rootName)
        {
            int HighestDuplicateNum = 0;


            foreach (GuiNode item in this.SubNodes)
            {
                if (item.Key == rootName)
                {
                    HighestDuplicateNum = Math.Max(HighestDuplicateNum, 1);
                    continue;
                }
                int iDummy = 0;
                bool bDummy = false;

                // The suffix is parsed from just after the root name and " ("; anything
                // unparsable is caught and ignored.
                int rootLength = rootName.Length;
                if (item.Key.Length >= rootLength + 2 && item.Key.IndexOf(')', rootLength + 2) >= 0 && item.Key.IndexOf(')', rootLength + 2) <= item.Key.Length)
                {
                    try
                    {
                        bDummy = int.TryParse(item.Key.Substring(rootLength + 2, item.Key.IndexOf(')', rootLength + 2) - rootLength - 2), out iDummy);
                    }
                    catch
                    {
                        bDummy = false;
                    }
                }

                // For root "port" and key "port (12)": the ')' found from index 6 is at 8,
                // Substring(6, 2) parses to 12, the prefix is "port", " (" sits at 4, and index 6
                // + 2 = 8 holds ')'. So 12 counts.
                if (bDummy &&
                    item.Key.Substring(0, rootLength) == rootName &&
                    item.Key.Substring(rootLength, 2) == @" (" &&
                    item.Key.Substring(rootLength + 2 + Convert.ToString(iDummy).Length, 1) == @")"
                    )
                {
                    // The largest number wins, whatever the list order.
                    HighestDuplicateNum = Math.Max(HighestDuplicateNum, iDummy);
                }

            }

            return HighestDuplicateNum;
        }

        /// <summary>
        /// Assignment order matters. ValueType precedes Value, so a fresh node's type is accepted
        /// unchecked and the value is then validated against it. Value precedes Key, so the key is
        /// still null and no commit-list refresh happens. Key comes after Parent and
        /// DoubleConfigBase, so its duplicate and colour checks see them.
        /// </summary>
        public void InitNode(GuiNode parent, NgConfig.gui.Code.DoubleConfig doubleConfigBase, string sKey, object value, int valuetype, bool encrypted, bool isexpanded, GuiNodeList subnodes, bool hasBeenInitialized)
        {
            HasBeenInitialized = hasBeenInitialized;
            TextColor = TextColors.Default;
            Parent = parent;
            DoubleConfigBase = doubleConfigBase;
            ValueType = valuetype;
            Value = value;
            Key = sKey;
            Encrypted = encrypted;
            SubNodes = subnodes;
            IsExpanded = isexpanded;
            // Whatever the arguments, the node ends initialized and no longer marked external.
            HasBeenInitialized = true;
            isExternalChange = false;
        }

        /// <summary>
        /// Only resets selection state through the whole subtree; no node is removed.
        /// </summary>
        public void ClearAllNodes()
        {
            SelectionState = NodeSelectionStates.NotSelected;
            if (SubNodes != null)
            {
                if (SubNodes.Count > 0)
                {
                    foreach (GuiNode item in this.SubNodes)
                    {
                        item.ClearAllNodes();
                    }
                }
            }
        }
    }




}
