/*
 * Static home of the loaded options, the screens ordered by left edge, and three session-info
 * strings. InitializeSettings must run before GUIOptions is read. It ensures the ZENNETRA folder
 * exists, loads the options or builds a default set, and fills null settings group by group. It
 * rewrites some known old paths, publishes the object, resets ThreadsThatAreBusy and sorts the
 * screens. Last, it copies helper executables from the network XML folder when they are missing
 * locally. Nothing is saved back to disk here.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using ZENNETRA.kernel.Connections;
using Cynotor.Ng.LogTrace;

namespace ZENNETRA.Data
{
    [Serializable]
    public static class ZENNETRAOptions
    {
        public static IFMGUIOptions GUIOptions { get; set; }
        /// <summary>
        /// After InitializeSettings this holds every screen, ordered from the leftmost to the
        /// rightmost left edge.
        /// </summary>
        public static Screen[] allScreens { get; set; }

        public static string RDPSessionInfo { get; set; }
        public static string ZENNETRASessionInfo { get; set; }
        public static string PingSessionInfo { get; set; }
        public static void InitializeSettings(MainWindow window)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                // Created here as well as in Serialize, because Load and the helper copies at the
                // end both expect this folder.
                if (!System.IO.Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ZENNETRA\"))
                {
                    System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ZENNETRA\");
                }

                IFMGUIOptions options;
                // Load returns false for a missing or unreadable file, and only then is this
                // default set used.
                if (!IFMGUIOptions.Load(out options))
                {
                   // Settings left out here, such as the column widths, window geometry and
                   // Bookmarks, are null and get filled by the checks below. Note that
                   // MinimizeToSystemTray starts as "false" here but becomes "true" when a loaded
                   // file lacks it.
                   options = new IFMGUIOptions
                    {
                        resWidth = 1024,
                        resHeight = 768,
                        IsFullScreen = true,
                        SelectedScreenIndex = 0,
                        FileInfoPath = "C$\\Opentsp\\bin\\pControl.exe",   
                                  LocalXMLPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ZENNETRA\IFMv2.XML",
                                  NetworkXMLPath = @"\\fileserver.example\zennetra$\developers\ZENNETRA.xml",
                                  PuttyPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ZENNETRA\putty.exe",
                                  UseNetworkXML = true,
                                  QuickTagHistory = new System.Collections.Generic.List<string>(),
                                  FileCopyPathHistory = new System.Collections.Generic.List<string>(),
                                  FileInfoPathHistory = new System.Collections.Generic.List<string>(),
                                  FetchDestinationPathHistory = new System.Collections.Generic.List<string>(),
                                  FetchSourcePathHistory = new System.Collections.Generic.List<string>(),
                                  NetUseUserPaths = new ObservableCollection<IFMGUIOptions.NetUsePathLabel>(), 
                                  ShowTags = "true",
                                  MinimizeToSystemTray = "false",
                                  MiddleClickNgConfig = "false",
                                  ServerLabels = new ObservableCollection<IFMGUIOptions.ServerLabel>()
                    };
                }

                // Both XML paths are reset only when both are null; a file with only
                // NetworkXMLPath set keeps LocalXMLPath null.
                if (options.LocalXMLPath == null)
                {
                    if (options.NetworkXMLPath == null)
                    {
                        options.LocalXMLPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ZENNETRA\IFMv2.XML";
                        options.NetworkXMLPath = @"\\fileserver.example\zennetra$\default\ZENNETRA.xml";
                        options.UseNetworkXML = true;
                    }
                }
                if (options.PuttyPath == null)
                {
                    options.PuttyPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ZENNETRA\putty.exe";
                }
                if (options.ShowTags == null)
                    options.ShowTags = "true";
                // If any value in a group is null, the whole group is reset. For example, a saved
                // TagColumnWidth of "0,5" with a missing ServerColumnWidth ends as "0,309",
                // "0,333" and "0,303".
                if (options.TagColumnWidth == null || options.TagValueColumnWidth == null ||options.ServerColumnWidth == null )
                {
                    options.TagColumnWidth = "0,309";
                    options.TagValueColumnWidth = "0,333";
                    options.ServerColumnWidth = "0,303";
                }
                if (options.MainConfigWindowWidth == null || options.MainConfigWindowHeight == null || options.MainConfigWindowTop == null || options.MainConfigWindowLeft == null)
                {
                    options.MainConfigWindowWidth = "1280";
                    options.MainConfigWindowHeight = "1024";
                    options.MainConfigWindowTop = "100";
                    options.MainConfigWindowLeft = "100";
                }
                if (options.OverWriteFiles == null || options.BuildTree == null || options.CreateEmptyDirectory == null)
                {
                    options.OverWriteFiles = "true";
                    options.BuildTree = "true";
                    options.CreateEmptyDirectory = "true";
                }

                // Resets both together to a timeout of "0" and ten parallel copy sessions.
                if(options.FileCopyTimeout == null || options.NumberParallelFileCopySessions == null)
                {
                    options.FileCopyTimeout = "0";
                    options.NumberParallelFileCopySessions = "10";
                }

                // Also replaces both fetch histories with empty lists, so saved histories are lost
                // when OverWriteFilesFetch alone is missing.
                if (options.OverWriteFilesFetch == null || options.FetchDestinationPathHistory == null || options.FetchSourcePathHistory == null)
                {
                    options.OverWriteFilesFetch = "true";
                    options.FetchDestinationPathHistory = new System.Collections.Generic.List<string>();
                    options.FetchSourcePathHistory = new System.Collections.Generic.List<string>();
                }

                if (options.MinimizeToSystemTray == null)
                    options.MinimizeToSystemTray = "true";
                if (options.MiddleClickNgConfig == null)
                    options.MiddleClickNgConfig = "false";
                if (options.Bookmarks == null)
                    options.Bookmarks = new ObservableCollection<IFMGUIOptions.Bookmark>();

                // Rewrites one known older network path to the current default share.
                if (options.NetworkXMLPath == @"\\legacyfs.example\Usr\Data\IFMv2\ZENNETRA.xml")
                {
                    options.NetworkXMLPath = @"\\fileserver.example\zennetra$\default\ZENNETRA.xml";
                }

                // Published before the remaining fixes, which still reach GUIOptions because they
                // change the same object.
                GUIOptions = options;
                allScreens = new Screen[System.Windows.Forms.Screen.AllScreens.Length];            
                // Each call replaces the busy list with an empty one and records the window given.
                ThreadsThatAreBusy.BusyThreads = new System.Collections.Generic.List<Cynotor.Ng.Zennetra.Session.Session>();
                ThreadsThatAreBusy.ZENNETRAMainWindow = window;

                // Collects the left edges, sorts them, and for each sorted position takes the
                // first screen with that edge. For example, edges 1920, 0 and -1280 sort to -1280,
                // 0 and 1920, so allScreens[0] is the leftmost screen.
                int[] screenpos = new int[System.Windows.Forms.Screen.AllScreens.Length];
                for (int i = 0; i < System.Windows.Forms.Screen.AllScreens.Length; i++)
                {
                    screenpos[i] = System.Windows.Forms.Screen.AllScreens[i].Bounds.Left;
                }
                Array.Sort(screenpos);
                for (int i = 0; i < System.Windows.Forms.Screen.AllScreens.Length; i++)
                {
                    allScreens[i] = System.Windows.Forms.Screen.AllScreens.First(x => x.Bounds.Left == screenpos[i]);
                }
                if (options.VNCPath == null)
                    options.VNCPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ZENNETRA\vncviewer.exe";
                if (options.WinSCPPath == null)
                    options.WinSCPPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ZENNETRA\WinSCP.exe";
                // Only an exact text match is moved to the ApplicationData folder.
                if (options.LocalXMLPath == @"C:\IFMv2.XML")
                {
                    options.LocalXMLPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ZENNETRA\IFMv2.XML"; ;
                }
                if (options.PuttyPath == @"C:\\putty.exe")
                {
                    options.PuttyPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ZENNETRA\putty.exe";
                }
                if (options.NumberParallelPowerShellSessions == null)
                {
                    options.NumberParallelPowerShellSessions = "5";
                }
                // Only the first layout-2 width is checked, but all three are set together.
                if (options.TagColumnWidthLayout2 == null)
                {
                    options.TagColumnWidthLayout2 = "0,309";
                    options.TagValueColumnWidthLayout2 = "0,333";
                    options.ServerColumnWidthLayout2 = "0,303";
                }
                // Strips the file name from the network XML path to get the share folder, e.g.
                // \\host\share\ZENNETRA.xml gives \\host\share\ ; a missing path counts as the
                // empty one that the options window saves for a cleared box.
                var p = GUIOptions.NetworkXMLPath ?? "";
                var str = p.Split('\\');
                var path = p.Substring(0, p.Length - str[str.Length - 1].Length);
                // Each helper is copied only when its local file is missing. The first failed
                // copy, whether from a missing share, a missing source or a refused write, is
                // swallowed and skips the copies after it.
                try
                {
                    if (!System.IO.File.Exists(GUIOptions.PuttyPath))
                        System.IO.File.Copy(path + "putty.exe", GUIOptions.PuttyPath);
                    if (!System.IO.File.Exists(GUIOptions.VNCPath))
                        System.IO.File.Copy(path + "vncviewer.exe", GUIOptions.VNCPath);
                    if (!System.IO.File.Exists(GUIOptions.WinSCPPath))
                        System.IO.File.Copy(path + "WinSCP.exe", GUIOptions.WinSCPPath);
                }
                catch
                {
                }
            }
        }        
    }
}
