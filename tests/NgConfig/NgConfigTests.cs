using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cynotor.Config;
using Cynotor.Ng.Configuration.Private;
using NgConfig.gui;
using NgConfig.gui.Code;
using NgConfig.gui.Data;
using NgConfig.gui.Windows;
using Xunit;

namespace Cynotor.Tests.NgConfig
    {
    /// <summary>
    /// The tree a DoubleConfig reports to, in place of the WPF ConfigTree: it counts the commit-list refreshes.
    /// </summary>
    public class TestTree : IConfigTree
        {
        public int Refreshes;
        public DoubleConfig Config;

        public void UpdateCommitList()
            {
            Refreshes++;
            }

        public DoubleConfig DataSource
            {
            get { return Config; }
            }
        }

    /// <summary>
    /// The 007 editor logic (NgConfig.gui) on configuration trees as the management service answers them through 004,
    /// run without WPF: load, edit, copy/paste, search/filter/replace, the commit list with undo and refresh, trace.
    /// </summary>
    [Collection("NgConfig")]
    public class NgConfigTests : Cynotor.Config.Get.IGet
        {
        private NodeList _nodes;
        private string[] _rootKey;
        private readonly List<string> _messages = new List<string>();

        public NgConfigTests()
            {
            Framework.Start();
            GuiPrompts.ShowMessage = text => _messages.Add(text);
            }

        void Cynotor.Config.Get.IGet.Success(object SystemReference, object ClientReference, NodeList Nodes, string[] RootKey)
            {
            _nodes = Nodes;
            _rootKey = RootKey;
            }

        void Cynotor.Config.Get.IGet.Failed(object SystemReference, object ClientReference, string Description)
            {
            Assert.Fail(Description);
            }

        /// <summary>
        /// The GetConfig answer for \Machines\m1\ (one application instance with settings and trace switches), handed
        /// to 004's Get as the session's Stop message; 004 re-roots it and 007 builds its DoubleConfig from that.
        /// </summary>
        private DoubleConfig Load(TestTree tree)
            {
            var message = new ManagementServiceMessage();
            message.CMessageType.Present = true;
            message.ieKey.Present = true;
            message.ieKey.sKey = @"\Machines\m1\";
            AddString(message, @"\Machines\m1\app1\1\settings", "host", "srv-a", false);
            AddString(message, @"\Machines\m1\app1\1\settings", "password", "c1pher", true);
            AddInt(message, @"\Machines\m1\app1\1\settings", "port", 502);
            AddInt(message, @"\Machines\m1\app1\1\system\storage\trace\local", "enable", 1);
            AddInt(message, @"\Machines\m1\app1\1\system\storage\trace\activities\activity\fwfcr", "activity", 7);
            AddInt(message, @"\Machines\m1\app1\1\system\storage\trace\activities\activity\fwfcr", "applicationpart", 2);
            AddInt(message, @"\Machines\m1\app1\1\system\storage\trace\activities\activity\fwfcr", "enable", 1);

            var get = new Cynotor.Config.Get.Get();
            typeof(Cynotor.Config.Get.Get).GetField("_Interface", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(get, this);
            typeof(Cynotor.Config.Get.Get).Assembly.GetType("Cynotor.Config.Portal.ManagementService.IBase").GetMethod("Success").Invoke(get, new object[] { message });

            tree.Config = new DoubleConfig(_nodes, tree, _rootKey);
            return tree.Config;
            }

        private static void AddString(ManagementServiceMessage message, string key, string name, string data, bool encrypt)
            {
            message.arrStringData.Add(new ManagementServiceMessage.StringDataElement { sKey = key, sValueName = name, sData = data, bEncrypt = encrypt });
            }

        private static void AddInt(ManagementServiceMessage message, string key, string name, int data)
            {
            message.arrIntData.Add(new ManagementServiceMessage.IntDataElement { sKey = key, sValueName = name, iData = data });
            }

        private static GuiNode Settings(DoubleConfig config)
            {
            return TreeLogic.TravelTree(config.GuiWorkingConfig[0], @"1\settings");
            }

        private static List<string> CommitList(DoubleConfig config)
            {
            // as CommitControl.UpdateCommitList shows it: new and modified first, then the deletes
            List<CommitAction> list = config.GetNewAndModifiedNodes();
            list.AddRange(config.GetDeletedNodes());
            return list.Select(x => x.Action + " " + x.Path + "\\" + x.Name + " " + x.Type + " " + x.Value + " " + x.OldValue).ToList();
            }

        [Fact]
        public void LoadsSubtreeFromGetAnswer()
            {
            DoubleConfig config = Load(new TestTree());

            Assert.Equal(new[] { "", "Machines", "m1", "" }, _rootKey);
            GuiNode app = Assert.Single(config.GuiWorkingConfig);
            Assert.Equal("app1", app.Key);
            GuiNode settings = Settings(config);
            Assert.Equal(new[] { "host", "password", "port" }, settings.SubNodes.Select(x => x.Key));
            GuiNode password = settings.SubNodes[1];
            Assert.True(password.Encrypted);
            Assert.Equal(GuiNode.ActionType.EncryptedString, password.ValueType);
            Assert.Equal(@"\Machines\m1\app1\1\settings", password.FullCommitKeyPath);
            Assert.Equal("m1", password.MachineName);
            Assert.Equal(502, settings.SubNodes.GetKeyValue("port"));
            Assert.Empty(CommitList(config));
            }

        [Fact]
        public void EditsBuildTheCommitList()
            {
            var tree = new TestTree();
            DoubleConfig config = Load(tree);
            GuiNode settings = Settings(config);

            settings.SubNodes.GetNodeWithKey("host").Key = "hostname";                 // rename
            settings.SubNodes.GetNodeWithKey("port").ValueType = GuiNode.ActionType.String; // retype
            settings.InsertNewNode("newkey", 0, GuiNode.ActionType.Integer, false);   // add integer
            GuiNode password = settings.SubNodes.GetNodeWithKey("password");            // delete, as ConfigTree.DeleteSelected
            password.Parent.SubNodes.Remove(password);

            Assert.Equal(new[]
                {
                @"Insert \Machines\m1\app1\1\settings\hostname String srv-a ",
                @"Update \Machines\m1\app1\1\settings\port String 502 502",
                @"Insert \Machines\m1\app1\1\settings\newkey Integer 0 ",
                @"Delete \Machines\m1\app1\1\settings\host String srv-a ",
                @"Delete \Machines\m1\app1\1\settings\password EncryptedString c1pher ",
                }, CommitList(config));
            Assert.True(tree.Refreshes >= 2);
            Assert.Equal(GuiNode.TextColors.Edit, settings.SubNodes.GetNodeWithKey("hostname").TextColor);
            }

        [Fact]
        public void InvalidEditsAreRefused()
            {
            DoubleConfig config = Load(new TestTree());
            GuiNode settings = Settings(config);
            GuiNode port = settings.SubNodes.GetNodeWithKey("port");

            port.Key = "HOST";
            port.Value = "abc";
            settings.SubNodes.GetNodeWithKey("host").ValueType = GuiNode.ActionType.Integer;

            Assert.Equal(new[] { "Duplicate keys are not allowed!", "Wrong valuetype for entered value", "Wrong valuetype for entered value" }, _messages);
            Assert.Equal("port", port.Key);
            Assert.Equal(502, port.Value);
            Assert.Empty(CommitList(config));
            }

        [Fact]
        public void PasteAsksBeforeOverwriting()
            {
            DoubleConfig config = Load(new TestTree());
            GuiNode instance = TreeLogic.TravelTree(config.GuiWorkingConfig[0], "1");

            // Copy: a deep clone onto the editor's clipboard, as ConfigTree.CopySelectedNodes
            NgConfigClipboard.Instance.Nodes.Clear();
            var copy = new GuiNode();
            copy.Clone(Settings(config));
            NgConfigClipboard.Instance.Nodes.Add(copy);
            Settings(config).SubNodes.GetNodeWithKey("host").Value = "changed";

            var asked = new List<string>();
            GuiPrompts.AskOverwrite = text => { asked.Add(text); return PasteOverwriteMessageWindowResult.No; };
            var state = PasteOverwriteMessageWindowResult.Ignore;
            instance.InsertNodeAndSubnodes(NgConfigClipboard.Instance.Nodes[0], true, ref state);

            Assert.Equal(new[] { "Node:\n\\Machines\\m1\\app1\\1\\settings\nalready exists, do you want to overwrite?" }, asked);
            GuiNode renamed = instance.SubNodes.GetNodeWithKey("settings (1)");
            Assert.Equal(new object[] { "srv-a", "c1pher", 502 }, renamed.SubNodes.Select(x => x.Value));

            // Yes to all: the folder and then each clashing value are overwritten after one question
            GuiPrompts.AskOverwrite = text => { asked.Add(text); return PasteOverwriteMessageWindowResult.YesToAll; };
            state = PasteOverwriteMessageWindowResult.Ignore;
            instance.InsertNodeAndSubnodes(NgConfigClipboard.Instance.Nodes[0], true, ref state);

            Assert.Equal(2, asked.Count);
            Assert.Equal(PasteOverwriteMessageWindowResult.YesToAll, state);
            Assert.Equal("srv-a", Settings(config).SubNodes.GetNodeWithKey("host").Value);
            Assert.Equal(new[] { "settings", "system", "settings (1)" }, instance.SubNodes.Select(x => x.Key));
            }

        [Fact]
        public void PasteAtRootCancelLeavesTreeAlone()
            {
            var tree = new TestTree();
            DoubleConfig config = Load(tree);
            var copy = new GuiNode();
            copy.Clone(config.GuiWorkingConfig[0]);

            GuiPrompts.AskOverwrite = text => PasteOverwriteMessageWindowResult.Cancel;
            var state = PasteOverwriteMessageWindowResult.Ignore;
            config.GuiWorkingConfig.InsertNode(copy, tree, ref state);

            Assert.Equal(PasteOverwriteMessageWindowResult.Cancel, state);
            Assert.Single(config.GuiWorkingConfig);
            Assert.Empty(CommitList(config));
            }

        [Fact]
        public void SearchFilterAndReplace()
            {
            DoubleConfig config = Load(new TestTree());

            // the search box (ConfigControl.tbSearch_KeyUp) matches keys and values of value nodes
            Assert.Equal(new[] { "host" }, config.GuiWorkingConfig.FindAllNodesWhoStartWith("srv").Select(x => x.Key));
            // the filter grid: every filled column must match, a quoted term exactly
            List<GuiNode> rows = config.GuiWorkingConfig.FindAllNodesWhoStartWith("m1", "app1", "", "", "activity", "\"enable\"", "");
            Assert.Equal(new[] { @"storage\trace\activities\activity\fwfcr\" }, rows.Select(x => x.RestPath));

            // Replace..., as FilterGrid.cxmItemReplace_Click writes it to the selected rows
            foreach (GuiNode row in config.GuiWorkingConfig.FindAllNodesWhoStartWith("", "", "", "", "", "enable", ""))
                {
                row.isExternalChange = true;
                row.Value = "0";
                row.isExternalChange = false;
                }

            Assert.Equal(new[]
                {
                @"Update \Machines\m1\app1\1\system\storage\trace\activities\activity\fwfcr\enable Integer 0 1",
                @"Update \Machines\m1\app1\1\system\storage\trace\local\enable Integer 0 1",
                }, CommitList(config));
            }

        [Fact]
        public void UndoRevertsEachPendingChange()
            {
            DoubleConfig config = Load(new TestTree());
            GuiNode settings = Settings(config);
            settings.SubNodes.GetNodeWithKey("port").Value = "503";
            settings.InsertNewNode("newkey", "value", GuiNode.ActionType.String, false);
            GuiNode host = settings.SubNodes.GetNodeWithKey("host");
            host.Parent.SubNodes.Remove(host);
            Assert.Equal(3, CommitList(config).Count);

            // as CommitControl's Cancel button: each row of the list is undone
            foreach (CommitAction item in config.GetNewAndModifiedNodes().Concat(config.GetDeletedNodes()).ToList())
                {
                PendingChanges.Undo(config, item);
                }

            Assert.Empty(CommitList(config));
            Assert.Equal(new[] { "password", "port", "host" }, settings.SubNodes.Select(x => x.Key));
            Assert.Equal("502", settings.SubNodes.GetNodeWithKey("port").Value);
            }

        [Fact]
        public void CommitMakesTheWorkingTreeTheLoadedOne()
            {
            DoubleConfig config = Load(new TestTree());
            Settings(config).SubNodes.GetNodeWithKey("port").Value = "503";
            List<CommitAction> newAndModified = config.GetNewAndModifiedNodes();

            // nothing to send: 004's Set is only started for a non-empty list (CommitControl.btnCommit_Click)
            Assert.Equal(@"\Machines\m1\app1\1\settings", Assert.Single(newAndModified).Path);
            config.UpdateActualConfig();   // ISet.Success

            Assert.Empty(CommitList(config));
            Assert.Equal(@"\Machines\m1\app1\1\settings", Settings(config).SubNodes[2].FullCommitKeyPath);
            }

        [Fact]
        public void RefreshReplaysUnsavedChanges()
            {
            var oldTree = new TestTree();
            DoubleConfig previous = Load(oldTree);
            GuiNode instance = TreeLogic.TravelTree(previous.GuiWorkingConfig[0], "1");
            instance.SubNodes.Remove(instance.SubNodes.GetNodeWithKey("system"));
            Settings(previous).InsertNewNode("newkey", "value", GuiNode.ActionType.String, false);
            Settings(previous).SubNodes.GetNodeWithKey("port").Value = "503";
            Settings(previous).SubNodes.Remove(Settings(previous).SubNodes.GetNodeWithKey("host"));

            // Refresh: the tree is loaded again and ConfigTree.UpdateGui replays the old tree's pending list
            var tree = new TestTree();
            Load(tree);
            PendingChanges.Replay(tree, previous);

            Assert.Equal(new[] { "settings" }, TreeLogic.TravelTree(tree.Config.GuiWorkingConfig[0], "1").SubNodes.Select(x => x.Key));
            Assert.Equal(new[] { "password", "port", "newkey" }, Settings(tree.Config).SubNodes.Select(x => x.Key));
            Assert.Contains(@"Insert \Machines\m1\app1\1\settings\newkey String value ", CommitList(tree.Config));
            Assert.Contains(@"Update \Machines\m1\app1\1\settings\port Integer 503 502", CommitList(tree.Config));
            }

        [Fact]
        public void TraceSettingsFollowTheTree()
            {
            DoubleConfig config = Load(new TestTree());
            GuiNode instance = TreeLogic.TravelTree(config.GuiWorkingConfig[0], "1");

            // read as ConfigTree's language answer does, for a C++ instance
            var trace = new InstanceTrace { LanguageType = ManagementServiceMessage.EApplicationLanguage.eCplusplus, InstanceNr = instance.Key };
            trace.GlobalTrace = TreeLogic.TravelTree(instance, @"system\storage\trace\local").SubNodes.GetKeyValue("enable") != 0;
            foreach (GuiNode activity in TreeLogic.TravelTree(instance, @"system\storage\trace\activities\activity").SubNodes)
                {
                trace.SetActivityValue(activity.SubNodes.GetKeyValue("activity"), activity.SubNodes.GetKeyValue("enable") != 0);
                }
            Assert.True(trace.GlobalTrace);
            Assert.True(trace.FcrActivity);
            Assert.Equal("Fcr", trace.GetActivityName(7));
            Assert.Equal(109, trace.GetActivityByName("KafkaLibrary"));

            // the same numbers mean other switches for a C# instance
            trace.LanguageType = ManagementServiceMessage.EApplicationLanguage.eCsharp;
            trace.SetActivityValue(109, true);
            Assert.True(trace.KafkaLibraryActivity);
            Assert.Equal("KafkaNet", trace.GetActivityName(109));

            // writing a switch on that has no node yet creates it, as TraceWindow.UpdateActivities
            GuiNode application = TreeLogic.CreatePath(instance, @"system\storage\trace\activities\applicationpart\applicationtrace");
            application.InsertNewNode("applicationpart", 1, 1, true);
            Assert.Contains(@"Insert \Machines\m1\app1\1\system\storage\trace\activities\applicationpart\applicationtrace\applicationpart Integer 1 ", CommitList(config));
            }
        }
    }
