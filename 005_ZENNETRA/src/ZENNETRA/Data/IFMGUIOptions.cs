/*
 * Holds the user settings written to and read from ZENNETRAOptions.xml in the ZENNETRA folder
 * under ApplicationData, using XmlSerializer. Load returns false and leaves Result null when the
 * file is missing or cannot be read. ZENNETRAOptions.InitializeSettings then builds defaults and
 * fills in null values. The nested NetUsePathLabel, ServerLabel and Bookmark types are saved
 * inside the same document. ServerLabel and Bookmark raise change notifications for binding.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Cynotor.Ng.LogTrace;

namespace ZENNETRA.Data
{
    /// <summary>
    /// XmlSerializer writes every public property that has both a getter and a setter, using the
    /// implicit parameterless constructor. Get-only members such as
    /// Bookmark.DefaultConnectionMethod are not written.
    /// </summary>
    [Serializable]
    public class IFMGUIOptions
    {
        public string LocalXMLPath { get; set; }
        public string NetworkXMLPath { get; set; }
        public bool UseNetworkXML { get; set; }
        public string PuttyPath { get; set; }
        public string VNCPath { get; set; }
        public string WinSCPPath { get; set; }
        /// <summary>
        /// A property missing from the XML keeps its default after Load: null for strings and
        /// collections, and 0 or false for value types.
        /// </summary>
        public List<string> QuickTagHistory { get; set; }
        public string ShowTags { get; set; }
        /// <summary>
        /// Several switches are stored as the text "true" or "false" rather than as bool;
        /// InitializeSettings assigns them that way.
        /// </summary>
        public string MinimizeToSystemTray { get; set; }
        public string MiddleClickNgConfig { get; set; }
        public string ScrollableMenu { get; set; }
        public string SingleInstance { get; set; }
        /// <summary>
        /// Column widths are stored as text such as "0,309".
        /// </summary>
        public string TagColumnWidth { get; set; }
        public string TagValueColumnWidth { get; set; }
        public string ServerColumnWidth { get; set; }
        public string MainConfigWindowWidth { get; set; }
        public string MainConfigWindowHeight { get; set; }
        public string MainConfigWindowTop { get; set; }
        public string MainConfigWindowLeft { get; set; }
        public string TagColumnWidthLayout2 { get; set; }
        public string TagValueColumnWidthLayout2 { get; set; }
        public string ServerColumnWidthLayout2 { get; set; }
        public List<string> FileCopyPathHistory { get; set; }
        public List<string> FetchSourcePathHistory { get; set; }
        public List<string> FetchDestinationPathHistory { get; set; }
        public string NumberParallelFileCopySessions { get; set; }
        public string FileCopyTimeout { get; set; }
        public string BuildTree { get; set; }
        public string CreateEmptyDirectory { get; set; }
        public string OverWriteFiles { get; set; }
        public string OverWriteFilesFetch { get; set; }
        public string FileInfoPath { get; set; }
        public List<string> FileInfoPathHistory { get; set; }
        public bool IsFullScreen { get; set; }
        /// <summary>
        /// When these are missing from a loaded file they stay 0, because InitializeSettings only
        /// sets them in its new-file defaults.
        /// </summary>
        public int resHeight { get; set; }
        public int resWidth { get; set; }
        public int SelectedScreenIndex { get; set; }
        public string ApplicationTheme { get; set; }
        public string NumberParallelPowerShellSessions { get; set; }
        public ObservableCollection<NetUsePathLabel> NetUseUserPaths { get; set; }
        public ObservableCollection<ServerLabel> ServerLabels { get; set; }
        public ObservableCollection<Bookmark> Bookmarks { get; set; }
        public string SelectedTab { get; set; }

        /// <summary>
        /// Writes the options to ZENNETRA\ZENNETRAOptions.xml, overwriting the file.
        /// </summary>
        public void Serialize()
        {
            using (CLogTrace.FunctionEntry(0))
            {
                // Warns and creates the folder before the write below; a write failure is traced.
                if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ZENNETRA\"))
                {
                    MessageBox.Show(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + " does not exist");
                    Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ZENNETRA\");
                }
                try
                {
                    XmlSerializer xmlserializer = new XmlSerializer(typeof(IFMGUIOptions));
                    // The path is rebuilt from ApplicationData and must match the one Load reads.
                    // StreamWriter creates the file or truncates an existing one.
                    TextWriter tw = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ZENNETRA\ZENNETRAOptions.xml");
                    xmlserializer.Serialize(tw, this);
                    tw.Close();
                }
                catch (Exception ex)
                {
                    cynotor.ng.logtrace.Trace(ex.Message);
                    
                }
            }
        }

        /// <summary>
        /// Returns true only when the file exists and deserializes; Result is assigned only in that
        /// case and stays null otherwise.
        /// </summary>
        public static bool Load(out IFMGUIOptions Result)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                Result = null;
                XmlSerializer x = new XmlSerializer(typeof (IFMGUIOptions));
                var fileName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\ZENNETRA\ZENNETRAOptions.xml";
                // A missing file is the normal first-run case: no message is shown and the method
                // returns false.
                if (!File.Exists(fileName)) return false;
                TextReader tr = new StreamReader(fileName);
                try
                {
                    // DTD processing is prohibited and no resolver is given, so a file that
                    // contains a DTD makes the reader throw and ends in the catch block.
                    var reader = XmlReader.Create(tr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
                    Result = (IFMGUIOptions) x.Deserialize(reader);
                    tr.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    cynotor.ng.logtrace.Trace(ex.Message);
                    // After the message the method falls through and returns false, and Result
                    // stays null.
                    MessageBox.Show("Unable to load optionsfile, please inform Sam");
                }
                return false;
            }
        }

        /// <summary>
        /// Plain path and label pair with no change notification.
        /// </summary>
        public class NetUsePathLabel
        {
            public string Path { get; set; }
            public string Label { get; set; }
        }

        public class ServerLabel : INotifyPropertyChanged
        {
            private string _name;
            private string _status;
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// The handler is copied to a local before the null check, so an unsubscribe between
            /// the check and the call cannot leave the call with null.
            /// </summary>
            public virtual void NotifyPropertyChange(string propertyName)
            {
                var handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// The lowercase property names are also the XML element names, so renaming one changes
            /// the saved format.
            /// </summary>
            public string name
            {
                get { return _name; }
                set
                {
                    _name = value;
                    NotifyPropertyChange("name");
                }
            }

            public string status
            {
                get { return _status; }
                set
                {
                    _status = value;
                    NotifyPropertyChange("status");
                }
            }

            /// <summary>
            /// method and labels raise no notification when assigned.
            /// </summary>
            public string method { get; set; }

            public List<string> labels { get; set; }
        }
        public class Bookmark : INotifyPropertyChanged
        {
            private string _bookmarkName;
            private TagsByMachine _machine;
            public event PropertyChangedEventHandler PropertyChanged;

            public virtual void NotifyPropertyChange(string propertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            public string BookmarkName
            {
                get { return _bookmarkName; }
                set
                {
                    _bookmarkName = value;
                    NotifyPropertyChange("BookmarkName");
                }
            }

            public TagsByMachine Machine
            {
                get { return _machine; }
                set
                {
                    _machine = value;
                    NotifyPropertyChange("Machine");
                }
            }

            /// <summary>
            /// Computed on every read by finding the first machine in
            /// MachineFolder.Instance.Machines whose Name equals this bookmark's MachineName. It
            /// returns "" when nothing matches or the machine has no method. Changing Machine
            /// raises only "Machine", not this property.
            /// </summary>
            public string DefaultConnectionMethod
            {
                get
                {
                    var machine = MachineFolder.Instance.Machines.FirstOrDefault(x => x.Name == _machine?.MachineName);
                    return machine?.DefaultConnectionMethod ?? "";
                }
            }
        }
    }
}
