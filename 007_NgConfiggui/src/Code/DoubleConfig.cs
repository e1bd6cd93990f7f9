/*
 * Keeps two copies of one configuration tree: ActualConfig, the NodeList it was built from, and
 * GuiWorkingConfig, an editable GuiNodeList cloned from it with the given root key.
 * GetNewAndModifiedNodes walks the working copy against the actual one to yield Insert and Update
 * actions. GetDeletedNodes walks the actual copy against the working one to yield Delete actions.
 * UpdateActualConfig rebuilds ActualConfig from the working copy, so diffs taken afterwards
 * compare against that new state.
 */
using System.Collections.Generic;
using NgConfig.gui.Controls;
using Cynotor.Config;

namespace NgConfig.gui.Code
{
	public class DoubleConfig
	{
		public ConfigTree parentTree;
		public DoubleConfig(NodeList nodes,ConfigTree Tree, string[] rootkey)
		{
			parentTree = Tree;
			ActualConfig = nodes;
			GuiWorkingConfig = new GuiNodeList(this);
			GuiWorkingConfig.Clone(nodes,null);
			GuiWorkingConfig._Rootkey = rootkey;
		}

		public NodeList ActualConfig { get; private set; }
		public GuiNodeList GuiWorkingConfig { get; private set; }

		public void UpdateActualConfig()
		{
			ActualConfig = new NodeList();
			ActualConfig = CloneActualConfig(GuiWorkingConfig,null);
		}
		private NodeList CloneActualConfig(GuiNodeList Source, Node Parent)
		{
			var returnList = new NodeList();
			foreach (var node in Source)
			{
				// Top-level clones take the source node's baseParent as parent, while nested
				// clones take the clone made one level up, so parent links stay inside the rebuilt
				// tree.
				var child = new Node(Parent ?? node.baseParent)
				{
					Value = ObjectClone.Clone(node.Value),
					Encrypted = ObjectClone.Clone(node.Encrypted),
					Key = ObjectClone.Clone(node.Key),
					ValueType = ObjectClone.Clone(node.ValueType),
				};
				if (node.SubNodes != null)
				{
					child.SubNodes = CloneActualConfig(node.SubNodes, child);
				}
				returnList.Add(child);
			}
			return returnList;
		}

		public List<CommitAction> GetNewAndModifiedNodes()
		{
			return GetNewAndModifiedNodes(GuiWorkingConfig, ActualConfig);
		}

		public List<CommitAction> GetNewAndModifiedNodes(GuiNodeList nodes ,NodeList ActualConfigNode)
		{
			var returnVal = new List<CommitAction>();
			foreach (var gooey in nodes)
			{
				// A null ActualConfigNode means an ancestor was inserted, so every node below it
				// is reported as an Insert too.
				var actual = ActualConfigNode != null ? ActualConfigNode.GetNodeIfExists(gooey.Key, gooey.Value) : null;
				if (actual == null)
				{
					// ValueType 0 is reported as a Folder, and a null Value becomes an empty
					// string.
					var changedVal = new CommitAction
					{
						Action = CommitAction.EActionType.Insert,
						Name = gooey.Key,
						Path = gooey.FullCommitKeyPath,
						Type = gooey.ValueType == 0 ? "Folder" : GuiNode.ActionType.GetStringValue(gooey.ValueType),
						Value = gooey.Value ?? "",
						Encrypted = gooey.Encrypted,
						OldValue = "",
						IsAlreadyEncrypted = false,
					};
					returnVal.Add(changedVal);
					if (gooey.SubNodes != null)
					{
						returnVal.AddRange(GetNewAndModifiedNodes(gooey.SubNodes, null));
					}
				}
				else if(gooey.Value != null && actual.Value != null)
				{
					var changedVal = new CommitAction
					{
						Action = CommitAction.EActionType.Update,
						Name = gooey.Key,
						Path = actual.TrimmedCommitKeyPath,
						Type = GuiNode.ActionType.GetStringValue(gooey.ValueType),
						Value = gooey.Value,
						Encrypted = gooey.Encrypted,
					};
					if (!gooey.Value.ToString().Equals(actual.Value.ToString()))
					{
						changedVal.OldValue = actual.Value.ToString();
					}
					if (!gooey.ValueType.Equals(actual.ValueType))
					{
						changedVal.OldValueType = actual.ValueType;
					}
					// An Update is kept only if the value text or the type differs. The unchanged
					// side is then filled from the current node, so if only the type changed,
					// OldValue equals Value. Children of an updated node are not compared.
					if (changedVal.OldValue != null || changedVal.OldValueType != 0)
					{
						if (changedVal.OldValue == null)
							changedVal.OldValue = gooey.Value;
						if (changedVal.OldValueType == 0)
							changedVal.OldValueType = gooey.ValueType;
						returnVal.Add(changedVal);
					}
					else
					{
						if (gooey.SubNodes != null)
						{
							returnVal.AddRange(GetNewAndModifiedNodes(gooey.SubNodes, actual.SubNodes));
						}
					}
				}
				else if (gooey.SubNodes != null)
				{
					returnVal.AddRange(GetNewAndModifiedNodes(gooey.SubNodes, actual.SubNodes));
				}
			}
			return returnVal;
		}

		public List<CommitAction> GetDeletedNodes()
		{
			return GetDeletedNodes(ActualConfig,GuiWorkingConfig);
		}

		/// <summary>
		/// nodes must not be null despite its default, because foreach would throw. A null
		/// WorkingConfigNode reports every node and every descendant as deleted.
		/// </summary>
		public List<CommitAction> GetDeletedNodes(NodeList nodes = null , GuiNodeList WorkingConfigNode = null)
		{
			var returnVal = new List<CommitAction>();
			foreach (var cynotorNode in nodes)
			{
				var gooey = WorkingConfigNode != null ? WorkingConfigNode.DoesNodeExist(cynotorNode) : null;
				if (gooey == null)
				{
					var changedVal = new CommitAction
					{
						Action = CommitAction.EActionType.Delete,
						Name = cynotorNode.Key,
						Path = cynotorNode.TrimmedCommitKeyPath,
						Encrypted = cynotorNode.Encrypted,
						Type = GuiNode.ActionType.GetStringValue(cynotorNode.ValueType),
						Value = cynotorNode.Value ?? "",
						OldValue = "",
						OldValueType = 0
					};
					returnVal.Add(changedVal);

					if (cynotorNode.SubNodes != null)
					{
						returnVal.AddRange(GetDeletedNodes(cynotorNode.SubNodes, null));
					}
				}
				else if (cynotorNode.SubNodes != null)
				{
					returnVal.AddRange(GetDeletedNodes(cynotorNode.SubNodes, gooey.SubNodes));
				}
			}
			return returnVal;
		}

	}
}
