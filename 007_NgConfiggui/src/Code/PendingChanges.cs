using System.Collections.Generic;
using System.Linq;
using Cynotor.Config;

namespace NgConfig.gui.Code
{
    /// <summary>
    /// What a refresh does with the changes not yet committed: ConfigTree.UpdateGui hands the freshly loaded tree and the
    /// previous one here, and the unsaved deletes, modifies and creates are applied again. Kept apart from the WPF control
    /// so the logic runs without WPF.
    /// </summary>
    public static class PendingChanges
    {
        public static void Replay(IConfigTree tree, DoubleConfig referenceDoubleConfig)
        {


            // Cross check the removed nodes with the not saved nodes from the previews time commit list
            CrossCheckWithOldNodes(tree.DataSource.GuiWorkingConfig, referenceDoubleConfig.GuiWorkingConfig);

            // Deleted actions from the previous working tree are split in two. Those whose
            // path\name still exists in the new tree stay in RemoveNodes and are
            // re-applied. Those already gone on the server are dropped, because deleting
            // them again has no target.
            List<Cynotor.Config.CommitAction> RemoveNodes = referenceDoubleConfig.GetDeletedNodes();
            List<Cynotor.Config.CommitAction> CreateRemoveList = new List<Cynotor.Config.CommitAction>();

            // Cross check the deleted nodes with the not saved nodes from the previews time commit list
            foreach (Cynotor.Config.CommitAction dN in RemoveNodes)
            {
                if (!CrossCheckWithDeletedNodes(tree.DataSource.GuiWorkingConfig, dN))
                    CreateRemoveList.Add(dN);
            }

            // Make the differ between the commit list and deleted nodes
            foreach (Cynotor.Config.CommitAction cRL in CreateRemoveList)
            {
                RemoveNodes.Remove(cRL);
            }

            // remove the deleted nodes
            foreach (Cynotor.Config.CommitAction rN in RemoveNodes)
            {
                
                // Replays pending deletes: each action surviving the cross-check names a
                // node that the fresh server tree still holds, so it is located by path
                // and name and removed again. A lookup that finds nothing yields null, and
                // Remove is then called with null.
                GuiNode FoundNode = tree.DataSource.GuiWorkingConfig.TravelTree(rN.Path + @"\" + rN.Name, rN.Value, rN.Type);
                if (FoundNode != null && FoundNode.Parent != null)
                    FoundNode.Parent.SubNodes.Remove(FoundNode);
                else
                    tree.DataSource.GuiWorkingConfig.Remove(FoundNode);
            }


            // New or modified

            // Saved the new and modified configuration into a list
            List<Cynotor.Config.CommitAction> NewOrModList = new List<Cynotor.Config.CommitAction>();
            List<Cynotor.Config.CommitAction> NewOrModListForRemove = new List<Cynotor.Config.CommitAction>();

            // Both loops read GetNewAndModifiedNodes separately. Only entries whose
            // path\name is absent from the reloaded tree survive the difference below and
            // get replayed. An entry that already exists on the server is left as the
            // server sent it.
            foreach (Cynotor.Config.CommitAction nAMN in referenceDoubleConfig.GetNewAndModifiedNodes())
            {
                NewOrModListForRemove.Add(nAMN);
            }

            // Make a cross check with the commit list to the newly reseted configuration
            foreach (Cynotor.Config.CommitAction nAMN in referenceDoubleConfig.GetNewAndModifiedNodes())
            {
                if (tree.DataSource.GuiWorkingConfig.TravelTree(nAMN.Path + @"\" + nAMN.Name) != null)
                {
                    NewOrModList.Add(nAMN);
                }
            }

            //Make the differ between the commit list and the new nodes
            foreach (Cynotor.Config.CommitAction nMNFR in NewOrModList)
            {
                NewOrModListForRemove.Remove(nMNFR);
            }

            // insert the new nodes to the configuration
            foreach (Cynotor.Config.CommitAction nMNFR in NewOrModListForRemove)
            {
                switch (nMNFR.Action)
                {
                    // A modification always reaches this point, since the path-only TravelTree
                    // above finds folders only. The value node is looked up with its old (the
                    // server's) value; if the server changed it meanwhile, Node is null and
                    // setting Value throws.
                    case Cynotor.Config.CommitAction.EActionType.Update:
                    {
                        GuiNode Node = tree.DataSource.GuiWorkingConfig.TravelTree(nMNFR.Path + @"\" + nMNFR.Name, nMNFR.OldValue, nMNFR.Type);
                        Node.Value = nMNFR.Value;
                        Node.ValueType = GuiNode.ActionType.GetIntValue(nMNFR.Type);
                        break;

                    }
                    // An insert goes under its parent path when the tree has it; otherwise
                    // InsertNewNode adds it at the top level of the tree.
                    case Cynotor.Config.CommitAction.EActionType.Insert:
                    {
                            GuiNode Node = tree.DataSource.GuiWorkingConfig.TravelTree(nMNFR.Path);
                            if (Node != null)
                            {
                                //if the path exist - write the new node
                                Node.InsertNodeByCommitAction(nMNFR);
                            }
                            else
                            {
                                //is it a existing site?
                                string[] PathArray = nMNFR.Path.Split('\\');
                                List<string> PathList = new List<string>();
                                foreach (string s in PathArray)
                                    PathList.Add(s);
                                PathList.RemoveAt(0);                                                                       // remove the root key

                                if (tree.DataSource.GuiWorkingConfig.Count > 0)
                                {
                                    tree.DataSource.GuiWorkingConfig.InsertNewNode(tree, nMNFR);
                                }
                                else
                                {
                                    tree.DataSource.GuiWorkingConfig.InsertNewNode(tree, nMNFR);                                                

                                }
                            }
                        
                            
                            break;

                        }

                }
              }
            // Runs only when a reference configuration exists, so the commit list is
            // refreshed once after every replayed delete, modify and create has been
            // applied.
            tree.UpdateCommitList();
        }

        //Forwarding the saved information to the new reseted configuration
        private static void CrossCheckWithOldNodes(IEnumerable<GuiNode> gNewList, GuiNodeList gOldList)
        {
            foreach (GuiNode gN in gNewList)
            {
                foreach (GuiNode gO in gOldList)
                {
                    // Nodes are matched on FullCommitKeyPath plus "\" plus Key. Only the expanded
                    // state is carried over, and recursion continues only when both matched nodes
                    // have children. The scan is every new node against every old node at each
                    // level, so a level with n nodes costs n² comparisons.
                    if (gN.FullCommitKeyPath + @"\" + gN.Key == gO.FullCommitKeyPath + @"\" + gO.Key)
                    {
                        gN.IsExpanded = gO.IsExpanded;
                        if (gN.SubNodes.Count > 0 && gO.SubNodes.Count > 0)
                        {
                            CrossCheckWithOldNodes(gN.SubNodes, gO.SubNodes);
                        }
                    }
                }
            }
        }

        //Make the cross check with the un-saved configuration
        private static bool CrossCheckWithDeletedNodes(GuiNodeList gNodeList, Cynotor.Config.CommitAction deletedNode)
        {
            return (gNodeList.TravelTree(deletedNode.Path + @"\" + deletedNode.Name, deletedNode.Value, deletedNode.Type) != null);
        }

        /// <summary>
        /// Undoes one pending change of the list (CommitControl.DeleteCommitItem): an updated value returns to its old
        /// value and type, an inserted entry is removed again, and a deleted entry is put back in place.
        /// </summary>
        public static void Undo(DoubleConfig DataSource, CommitAction item)
        {
            lock(cynotor.ng.synchronization)
            {
                switch (item.Action)
                {
                    case CommitAction.EActionType.Update:
                        {
                            GuiNode Node = DataSource.GuiWorkingConfig.TravelTree(item.Path + "\\" + item.Name, item.Value, item.Type);
                            
                            if (item.OldValue != Node.Value)
                            {
                                // isExternalChange is set around each write so the change is
                                // treated as an external change rather than a user edit.
                                Node.isExternalChange = true;
                                Node.Value = item.OldValue;
                                Node.isExternalChange = false;
                            }

                            if (item.OldValueType != Node.ValueType)
                            {
                                Node.isExternalChange = true;
                                Node.ValueType = item.OldValueType;
                                Node.isExternalChange = false;
                            }
                        }
                        break;

                    case CommitAction.EActionType.Insert:
                        {
                            GuiNode node = DataSource.GuiWorkingConfig.TravelTree(item.Path + "\\" + item.Name, item.Value, item.Type);

                            if (node != null)
                            {
                                if (node.SubNodes != null)
                                {
                                    node.SubNodes.Clear();
                                    node.SubNodes = null;
                                }

                                if (node.Parent != null)
                                {
                                    node.Parent.SubNodes.Remove(node);
                                }
                                else
                                {
                                    DataSource.GuiWorkingConfig.Remove(node);
                                }
                            }
                        }
                        break;

                    case CommitAction.EActionType.Delete:
                        {
                            GuiNode node = DataSource.GuiWorkingConfig.TravelTree(item.Path);
                            if (node != null)
                            {
                                node.isExternalChange = true;
                                node.InsertNodeByCommitAction(item);
                                node.isExternalChange = false;
                            }
                            else
                            {
                                // With no node at the path, the first segment and one segment per
                                // non-empty root key are dropped, leaving the path below the root
                                // for InsertNodeByPath.
                                List<string> items = item.Path.Split('\\').ToList();
                                items.RemoveAt(0);

                                foreach (string key in DataSource.GuiWorkingConfig._Rootkey)
                                {
                                    if (key != "")
                                    {
                                        items.RemoveAt(0);
                                    }
                                }

                                DataSource.GuiWorkingConfig.InsertNodeByPath(item, items);
                            }
                        }
                        break;
                }
            }
        }
    }
}
