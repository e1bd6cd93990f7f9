/*
 * Copies a user-built set of local files and folders to UNC paths on selected machines, or fetches
 * files from those machines, and shows progress for each machine. Sources come in through dialogs
 * or drag and drop and go into FileTree, which FileGUITree mirrors for display; on Start the
 * tree's copy actions become FileLocations, and CopyFiles builds one FileCopy session per server
 * and launches them all through a SessionList. Sessions report back through the IFileCopy,
 * IFetchFiles and ISessionList callbacks, which update the MachineFileCopyStatus rows bound to the
 * grid. The captions of btnCopyCommit and btnFetch, together with InProgress, hold the session
 * state, and most editing handlers ask to end a running or failed session first. InitValues builds
 * one status row per entry of Servers, and CopyFiles and FetchFiles later look those rows up by
 * machine name, so Servers must be filled before InitValues runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ZENNETRA.Data;

namespace ZENNETRA
{
    using Microsoft.Win32;

    using MahApps.Metro.Controls;

    using Cynotor.Ng.Zennetra.Session;
    using Cynotor.Ng.LogTrace;

    /// <summary>
    /// Interaction logic for FileManager.xaml
    /// </summary>
    public partial class FileManager : MetroWindow, IFileCopy, ISessionList, IFetchFiles
    {
        #region Public Properties

        /// <summary>
        /// Used for referecing the index of the session list
        /// </summary>
        public int WindowID;

        /// <summary>
        /// The main window holding the machine lists
        /// </summary>
        public MainWindow parentWindow;

        /// <summary>
        /// Gets or sets OverallCopyStatus which is an observable collection of machine copy status information
        /// </summary>
        public ObservableCollection<MachineFileCopyStatus> OverallCopyStatus { get; set; }

        #endregion
        #region Private Members

        /// <summary>
        /// Used to declare if file copy or fetch session is in progress
        /// </summary>
        private bool InProgress;

        /// <summary>
        /// Message to be displayed when asking to cancel file copy sessions
        /// </summary>
        private const string msgResetSession = "Not all file copy operations were successful, do you wish to cancel?";

        /// <summary>
        /// Record the last selected destination path
        /// </summary>
        private int LastSelected;

        /// <summary>
        /// FileTree and FileGUITree hold information about source files.
        /// </summary>
        private readonly Tree FileTree = new Tree();
        /// <summary>
        /// Bound to DragDropTree in InitValues. Every add rebuilds it from FileTree through
        /// Populate, while removals call Remove on both trees separately, so the two stay in step
        /// only if every edit touches both.
        /// </summary>
        private readonly GUITree FileGUITree = new GUITree();

        /// <summary>
        /// Info about the files
        /// </summary>
        private readonly List<FileLocationInfo> FileLocations = new List<FileLocationInfo>();

        /// <summary>
        /// The list of servers (in domain\server format) to target
        /// </summary>
        public List<string> Servers = new List<string>();

        /// <summary>
        /// The max number of sessions that can be launched at once
        /// </summary>
        private readonly int max_sessions = System.Convert.ToInt32(ZENNETRAOptions.GUIOptions.NumberParallelFileCopySessions);

        /// <summary>
        /// The SessionList object used for launching sessions
        /// </summary>
        private SessionList sessionList = new SessionList();

        #endregion
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the FileManager class
        /// </summary>
        public FileManager()
        {
            // InitValues binds CopyStatusGrid to this same instance, so the later Clear and Add
            // calls on it appear in the grid without rebinding.
            this.OverallCopyStatus = new ObservableCollection<MachineFileCopyStatus>();

            this.InitializeComponent();
        }

        /// <summary>
        /// Builds the status rows, binds the grid and tree, and restores checkbox states and path
        /// histories from ZENNETRAOptions.GUIOptions. RefreshMenuItem_Click calls it again after
        /// clearing OverallCopyStatus.
        /// </summary>
        public void InitValues()
        {
            // With no servers a single placeholder row with an empty name and address is added
            // instead, so the grid is never left without a row.
            if (this.Servers.Count > 0)
            {
                foreach (string machinename in this.Servers)
                {
                    // First throws if a name in Servers has no matching machine in MachineFolder;
                    // names must match exactly.
                    var machine = MachineFolder.Instance.Machines.First(x => x.Name == machinename);
                    // Each row starts as BUSY with the workstation image until a session reports
                    // back or CopyFiles resets it.
                    var MachineStatus = new MachineFileCopyStatus(machine.Name, machine.Address, MachineFileCopyStatus.StatusImages.workstation, FileSessionStatus.BUSY);
                    this.OverallCopyStatus.Add(MachineStatus);
                }
            }
            else
            {
                var MachineStatus = new MachineFileCopyStatus(string.Empty, string.Empty, MachineFileCopyStatus.StatusImages.workstation, FileSessionStatus.BUSY);
                this.OverallCopyStatus.Add(MachineStatus);
            }

            this.CopyStatusGrid.ItemsSource = this.OverallCopyStatus;
            this.CopyStatusGrid.DataContext = this.OverallCopyStatus;
            this.DragDropTree.DataContext = FileGUITree.TreeNodes;

            // The options are stored as strings, so Convert.ToBoolean expects values such as
            // "True" or "False", which is what the chk*_Click handlers write back.
            chkBuildTree.IsChecked = System.Convert.ToBoolean(ZENNETRAOptions.GUIOptions.BuildTree);
            chkCreateEmptyDirectories.IsChecked = System.Convert.ToBoolean(ZENNETRAOptions.GUIOptions.CreateEmptyDirectory);
            chkOverwrite.IsChecked = System.Convert.ToBoolean(ZENNETRAOptions.GUIOptions.OverWriteFiles);
            chkOverwriteFetch.IsChecked = System.Convert.ToBoolean(ZENNETRAOptions.GUIOptions.OverWriteFilesFetch);

            foreach (string path in ZENNETRAOptions.GUIOptions.FileCopyPathHistory)
            {
                this.DestinationPath.Items.Add(path);
            }

            // The newest history entry sits at index 0, because the Start and Fetch handlers
            // insert at the front, so selecting index 0 restores the last path used.
            if (DestinationPath.Items.Count > 0)
            {
                this.DestinationPath.SelectedIndex = 0;
            }
            else
            {
                // Default copy destination is relative to the target machine;
                // AddFileToFileCopySession later prefixes it with a backslash and the machine
                // address.
                DestinationPath.Text = @"C$\temp";
            }

            foreach (string path in ZENNETRAOptions.GUIOptions.FetchDestinationPathHistory)
            {
                this.cbFetchDestination.Items.Add(path);
            }

            if (cbFetchDestination.Items.Count > 0)
            {
                this.cbFetchDestination.SelectedIndex = 0;
            }
            else
            {
                // The fetch destination default is a local path, unlike the two remote defaults,
                // which are share-relative.
                this.cbFetchDestination.Text = @"C:\temp";
            }

            foreach (string path in ZENNETRAOptions.GUIOptions.FetchSourcePathHistory)
            {
                this.cbFetchOrigin.Items.Add(path);
            }

            if (cbFetchOrigin.Items.Count > 0)
            {
                this.cbFetchOrigin.SelectedIndex = 0;
            }
            else
            {
                this.cbFetchOrigin.Text = @"C$\temp";
            }

            // Only the end date gets a default; the start date stays empty, and FetchFiles then
            // leaves StartDate unset.
            dpToDate.SelectedDate = DateTime.Now;
        }

        /// <summary>
        /// The button caption acts as the state: "Start" launches a copy, "Retry Failed" requeues
        /// only failed entries, and "Cancel" ends the running sessions. The whole switch runs under
        /// the same lock that btnFetch_Click and Window_Closed take around session work.
        /// </summary>
        private void btnCopyCommit_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                switch (btnCopyCommit.Content.ToString())
                {
                case "Start":
                    {
                        // 248 characters is the limit checked here; longer paths and an empty
                        // server list are rejected with separate messages further down.
                        if (this.DestinationPath.Text.Length < 248 && this.Servers.Count > 0)
                        {
                            // Keeps a most-recent-first history of at most 10 destinations. A new
                            // path is inserted at the front, and with 10 entries already present
                            // the one at index 9 is dropped first, so the count stays at 10.
                            if (!ZENNETRAOptions.GUIOptions.FileCopyPathHistory.Contains(this.DestinationPath.Text))
                            {
                                if (ZENNETRAOptions.GUIOptions.FileCopyPathHistory.Count < 10)
                                {
                                    ZENNETRAOptions.GUIOptions.FileCopyPathHistory.Insert(0, this.DestinationPath.Text);
                                }
                                else
                                {
                                    ZENNETRAOptions.GUIOptions.FileCopyPathHistory.RemoveAt(9);
                                    ZENNETRAOptions.GUIOptions.FileCopyPathHistory.Insert(0, this.DestinationPath.Text);
                                }

                                // The combo box is rebuilt from the history list so its item order
                                // matches the stored order, with the chosen path selected at index
                                // 0.
                                this.DestinationPath.Items.Clear();

                                foreach (string path in ZENNETRAOptions.GUIOptions.FileCopyPathHistory)
                                {
                                    this.DestinationPath.Items.Add(path);
                                }

                                this.DestinationPath.SelectedIndex = 0;
                            }
                            else
                            {
                                // A path already in the history is moved to the front rather than
                                // duplicated, e.g. history [A, B, C] with B chosen becomes [B, A,
                                // C].
                                ZENNETRAOptions.GUIOptions.FileCopyPathHistory.Remove(this.DestinationPath.Text);
                                ZENNETRAOptions.GUIOptions.FileCopyPathHistory.Insert(0, this.DestinationPath.Text);

                                this.DestinationPath.Items.Clear();

                                foreach (string path in ZENNETRAOptions.GUIOptions.FileCopyPathHistory)
                                {
                                    this.DestinationPath.Items.Add(path);
                                }

                                this.DestinationPath.SelectedIndex = 0;
                            }

                            this.FileLocations.Clear();
                            // GetCopyActions turns the source tree into flat FileLocationInfo
                            // entries; CopyFiles and RetryFailed read this list, and RetryFailed
                            // finds entries by RelativePath.
                            this.FileLocations.AddRange(this.FileTree.GetCopyActions());


                            // Returning here leaves the caption at "Start" and the save button
                            // untouched, so nothing has to be undone.
                            if (this.FileLocations.Count == 0)
                            {
                                MessageBox.Show("No files to be copied");
                                return;
                            }

                            // CopyFiles catches its own exceptions and shows them, so the caption
                            // below still changes to "Cancel" once it returns.
                            this.CopyFiles();



                            btnCopyCommit.Content = "Cancel";
                            // Saving results is blocked while sessions run; ISessionList.Finished
                            // and EndFileCopySession enable it again.
                            this.btnSaveResult.IsEnabled = false;
                        }
                        else if (this.DestinationPath.Text.Length >= 248)
                        {
                            MessageBox.Show("Path has too many characters.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        else
                        {
                            MessageBox.Show("Server list empty", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }

                        break;
                    }

                case "Retry Failed":
                    {
                        // RetryFailed builds a new SessionList from the entries marked Failed in
                        // each machine's Status list.
                        this.RetryFailed();
                        btnCopyCommit.Content = "Cancel";
                        break;
                    }

                case "Cancel":
                    {
                        // With sessions running this cancels them and marks every row Cancelled;
                        // with none running it clears all per-machine results.
                        this.EndFileCopySession();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// When a session is running or waiting for retry, a No answer leaves without opening the
        /// file dialog; a Yes ends the session first, and then the same add flow as the else branch
        /// runs.
        /// </summary>
        private void btnCopyBrowse_Click(object sender, RoutedEventArgs e)
        {
            if ((this.btnCopyCommit.Content.ToString() == "Retry Failed") || (this.InProgress))
            {
                if (MessageBox.Show(FileManager.msgResetSession, "End file copy session", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                {
                    return;
                }

                this.EndFileCopySession();

                var dlg = new OpenFileDialog();

                dlg.Multiselect = true;
                var result = dlg.ShowDialog();

                if (result != true)
                {
                    return;
                }

                foreach (var x in dlg.FileNames)
                {
                    // Duplicates are skipped by comparing the exact path string against the Path
                    // of each entry in FileTree.TreeNodes.
                    if (this.FileTree.TreeNodes.Exists(w => w.Path == x))
                    {
                        continue;
                    }

                    this.FileTree.Add(x);
                    // The display tree is rebuilt after each added file, with false as the second
                    // Populate argument whatever the BuildTree checkbox shows.
                    this.FileGUITree.Populate(this.FileTree, false);
                }

                // Hiding the drop hint and enabling both delete buttons follows every successful
                // dialog, even when every chosen file was a duplicate.
                this.tbDropFilesDirectoriesHere.Visibility = Visibility.Hidden;
                btnDeleteAll.IsEnabled = true;
                btnDeleteItem.IsEnabled = true;
            }
            else
            {
                var dlg2 = new OpenFileDialog();

                dlg2.Multiselect = true;
                var result = dlg2.ShowDialog();

                if (result != true)
                {
                    return;
                }

                foreach (var x in dlg2.FileNames)
                {
                    if (this.FileTree.TreeNodes.Exists(w => w.Path == x))
                    {
                        continue;
                    }

                    this.FileTree.Add(x);
                    this.FileGUITree.Populate(this.FileTree, false);
                }

                this.tbDropFilesDirectoriesHere.Visibility = Visibility.Hidden;
                btnDeleteAll.IsEnabled = true;
                btnDeleteItem.IsEnabled = true;
            }
        }

        /// <summary>
        /// Unlike the file browse handler, a No answer to the end-session prompt still goes on to
        /// the folder dialog; only Yes ends the session.
        /// </summary>
        private void btnAddDirectory_Click(object sender, RoutedEventArgs e)
        {
            if ((this.btnCopyCommit.Content.ToString() == "Retry Failed") || (this.InProgress))
            {
                if (MessageBox.Show(FileManager.msgResetSession, "End file copy session", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    this.EndFileCopySession();
                }
            }

            var dlg = new System.Windows.Forms.FolderBrowserDialog();

            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            // A folder is added only if its exact path is not already an entry of
            // FileTree.TreeNodes.
            if (!this.FileTree.TreeNodes.Exists(x => x.Path == dlg.SelectedPath))
            {
                this.FileTree.Add(dlg.SelectedPath);
                this.FileGUITree.Populate(this.FileTree, false);
            }

            this.tbDropFilesDirectoriesHere.Visibility = Visibility.Hidden;
            btnDeleteAll.IsEnabled = true;
            btnDeleteItem.IsEnabled = true;
        }

        /// <summary>
        /// Writes a plain text report with a "Failed:" section and then a success section, one line
        /// per file entry of each machine, e.g. "srv01;a.txt;reason: Unreachable" in the first and
        /// "srv01;b.txt" in the second.
        /// </summary>
        private void btnSaveResult_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new SaveFileDialog();

                dlg.DefaultExt = ".txt";
                dlg.Filter = "Text documents (.txt)|*.txt";
                var result = dlg.ShowDialog();

                if (result != true)
                {
                    return;
                }

                var output = new StreamWriter(dlg.FileName);

                output.WriteLine(@"Failed:");
                output.WriteLine();
                foreach (MachineFileCopyStatus fmachine in this.OverallCopyStatus)
                {
                    var temp = new List<string>();

                    foreach (FileCopyStatus filestatus in fmachine.Status)
                    {
                        // The Failed flag is set by UpdateErrorStatus and cleared by RetryFailed,
                        // so the report reflects the most recent attempt.
                        if (filestatus.Failed)
                        {
                            temp.Add(fmachine.Machine + ";" + filestatus.FileName + ";" + "reason: " + filestatus.Error);
                        }
                    }

                    // Machines with no entries in a section add nothing to it; there are no
                    // per-machine headings.
                    if (temp.Count > 0)
                    {
                        foreach (string line in temp)
                        {
                            output.WriteLine(line);
                        }
                    }
                }

                output.WriteLine();
                output.WriteLine(@"Succes:");
                output.WriteLine();
                foreach (MachineFileCopyStatus fmachine in this.OverallCopyStatus)
                {
                    List<string> temp2 = new List<string>();

                    foreach (FileCopyStatus filestatus in fmachine.Status)
                    {
                        if (!filestatus.Failed)
                        {
                            temp2.Add(fmachine.Machine + ";" + filestatus.FileName);
                        }
                    }

                    if (temp2.Count > 0)
                    {
                        foreach (string line in temp2)
                        {
                            output.WriteLine(line);
                        }
                    }
                }

                output.Close();
            }
            catch (IOException exception)
            {
                // Only IOException is caught; other exceptions from the dialog or writer are not
                // handled here.
                MessageBox.Show(exception.ToString());
            }
        }

        /// <summary>
        /// Removes one source entry. A No answer to the end-session prompt does not stop the
        /// removal.
        /// </summary>
        private void btnDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            if ((this.btnCopyCommit.Content.ToString() == "Retry Failed") || (this.InProgress))
            {
                if (MessageBox.Show(FileManager.msgResetSession, "End file copy session", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    this.EndFileCopySession();
                }
            }

            var temp = (GUITree.GUINode)DragDropTree.SelectedItem;

            // With nothing selected, the first top-level item is used instead, so the button
            // removes items one by one from the top.
            if ((temp == null) && (DragDropTree.Items.Count > 0))
            {
                temp = (GUITree.GUINode)DragDropTree.Items[0];
            }

            // The path is removed from the data tree and the display tree separately, unlike adds,
            // which rebuild the display tree from FileTree.
            this.FileTree.Remove(temp.Path);
            this.FileGUITree.Remove(temp.Path);

            // The hint and button state follow FileTree, not the display tree, so an empty source
            // list restores the drop prompt.
            if (this.FileTree.TreeNodes.Count == 0)
            {
                this.tbDropFilesDirectoriesHere.Visibility = Visibility.Visible;
                btnDeleteAll.IsEnabled = false;
                btnDeleteItem.IsEnabled = false;
            }
        }

        /// <summary>
        /// A No answer to the end-session prompt leaves both trees as they are; only Yes, or no
        /// active session, clears them.
        /// </summary>
        private void btnDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            if ((this.btnCopyCommit.Content.ToString() == "Retry Failed") || (this.InProgress))
            {
                if (MessageBox.Show(FileManager.msgResetSession, "End file copy session", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    this.EndFileCopySession();

                    this.FileTree.TreeNodes.Clear();
                    this.FileGUITree.TreeNodes.Clear();

                    this.tbDropFilesDirectoriesHere.Visibility = Visibility.Visible;
                    btnDeleteAll.IsEnabled = false;
                    btnDeleteItem.IsEnabled = false;
                }
            }
            else
            {
                this.FileTree.TreeNodes.Clear();
                this.FileGUITree.TreeNodes.Clear();

                this.tbDropFilesDirectoriesHere.Visibility = Visibility.Visible;
                btnDeleteAll.IsEnabled = false;
                btnDeleteItem.IsEnabled = false;
            }
        }

        /// <summary>
        /// Starts or cancels a fetch, depending on the btnFetch caption. Both path histories are
        /// updated first with the same most-recent-first, at-most-10 rule used for the copy
        /// destination.
        /// </summary>
        private void btnFetch_Click(object sender, RoutedEventArgs e)
        {
            if (this.Servers.Count == 0)
            {
                MessageBox.Show("Server list empty", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                // The history is updated only when the text is under 248 characters.
                if (this.cbFetchDestination.Text.Length < 248)
                {
                    if (!ZENNETRAOptions.GUIOptions.FetchDestinationPathHistory.Contains(this.cbFetchDestination.Text))
                    {
                        if (ZENNETRAOptions.GUIOptions.FetchDestinationPathHistory.Count < 10)
                        {
                            ZENNETRAOptions.GUIOptions.FetchDestinationPathHistory.Insert(0, this.cbFetchDestination.Text);
                        }
                        else
                        {
                            ZENNETRAOptions.GUIOptions.FetchDestinationPathHistory.RemoveAt(9);
                            ZENNETRAOptions.GUIOptions.FetchDestinationPathHistory.Insert(0, this.cbFetchDestination.Text);
                        }

                        this.cbFetchDestination.Items.Clear();

                        foreach (string path in ZENNETRAOptions.GUIOptions.FetchDestinationPathHistory)
                        {
                            this.cbFetchDestination.Items.Add(path);
                        }

                        this.cbFetchDestination.SelectedIndex = 0;
                    }
                    else
                    {
                        ZENNETRAOptions.GUIOptions.FetchDestinationPathHistory.Remove(this.cbFetchDestination.Text);
                        ZENNETRAOptions.GUIOptions.FetchDestinationPathHistory.Insert(0, this.cbFetchDestination.Text);

                        this.cbFetchDestination.Items.Clear();

                        foreach (string path in ZENNETRAOptions.GUIOptions.FetchDestinationPathHistory)
                        {
                            this.cbFetchDestination.Items.Add(path);
                        }

                        this.cbFetchDestination.SelectedIndex = 0;
                    }
                }

                if (this.cbFetchOrigin.Text.Length < 248)
                {
                    if (!ZENNETRAOptions.GUIOptions.FetchSourcePathHistory.Contains(this.cbFetchOrigin.Text))
                    {
                        if (ZENNETRAOptions.GUIOptions.FetchSourcePathHistory.Count < 10)
                        {
                            ZENNETRAOptions.GUIOptions.FetchSourcePathHistory.Insert(0, this.cbFetchOrigin.Text);
                        }
                        else
                        {
                            ZENNETRAOptions.GUIOptions.FetchSourcePathHistory.RemoveAt(9);
                            ZENNETRAOptions.GUIOptions.FetchSourcePathHistory.Insert(0, this.cbFetchOrigin.Text);
                        }

                        this.cbFetchOrigin.Items.Clear();

                        foreach (string path in ZENNETRAOptions.GUIOptions.FetchSourcePathHistory)
                        {
                            this.cbFetchOrigin.Items.Add(path);
                        }

                        this.cbFetchOrigin.SelectedIndex = 0;
                    }
                    else
                    {
                        ZENNETRAOptions.GUIOptions.FetchSourcePathHistory.Remove(this.cbFetchOrigin.Text);
                        ZENNETRAOptions.GUIOptions.FetchSourcePathHistory.Insert(0, this.cbFetchOrigin.Text);

                        this.cbFetchOrigin.Items.Clear();

                        foreach (string path in ZENNETRAOptions.GUIOptions.FetchSourcePathHistory)
                        {
                            this.cbFetchOrigin.Items.Add(path);
                        }

                        this.cbFetchOrigin.SelectedIndex = 0;
                    }
                }


                // An error is shown only when both dates are empty; with either one set,
                // FetchFiles passes whichever dates exist to the sessions.
                if (!this.dpFromDate.SelectedDate.HasValue && !this.dpToDate.SelectedDate.HasValue)
                {
                    MessageBox.Show("Please enter end date.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    if (this.btnFetch.Content.ToString() == "Fetch")
                    {
                        // The same lock as btnCopyCommit_Click, so a copy start and a fetch start
                        // cannot build sessions at the same time.
                        lock (cynotor.ng.synchronization)
                        {
                            this.FetchFiles();
                        }

                        this.btnFetch.Content = "Cancel";
                    }
                    else
                    {
                        // EndFileCopySession resets the copy button's caption but not this one, so
                        // the fetch caption is restored here.
                        this.EndFileCopySession();
                        this.btnFetch.Content = "Fetch";
                    }
                }
            }
        }
        #endregion

        #region Implemented Interfaces

        #region IFileCopy

        /// <summary>
        /// Explicit interface implementations let one window receive callbacks from both FileCopy
        /// and FetchFiles sessions; the two Status callbacks share UpdateStatus, with the row
        /// passed as ClientReference.
        /// </summary>
        void IFileCopy.Status(object SystemReference, object ClientReference, string status, FileSessionStatus state)
        {
            this.UpdateStatus(SystemReference, ClientReference, status, state);
        }

        #endregion
        #region IFetchFiles

        void IFetchFiles.Status(object SystemReference, object ClientReference, string status, FileSessionStatus state)
        {
            this.UpdateStatus(SystemReference, ClientReference, status, state);
        }

        /// <summary>
        /// The failing entry is found by the RelativePath of the first element of the reporting
        /// session's FilesToCopy; the row to update is the ClientReference given to the FileCopy
        /// constructor.
        /// </summary>
        void IFileCopy.Error(object SystemReference, object ClientReference, string error)
        {
            var temp = SystemReference as FileCopy;
            this.UpdateErrorStatus(temp.FilesToCopy[0].RelativePath, ClientReference, error);
        }

        /// <summary>
        /// A FetchFiles session may report an error before it has any files, for example when its
        /// listing fails; with an empty FilesToCopy the overload that only logs a message is used,
        /// and no file entry is marked Failed.
        /// </summary>
        void IFetchFiles.Error(object SystemReference, object ClientReference, string error)
        {
            var temp = SystemReference as FetchFiles;

            if (temp.FilesToCopy.Count > 0)
            {
                this.UpdateErrorStatus(temp.FilesToCopy[0].RelativePath, ClientReference, error);
            }
            else
            {
                this.UpdateErrorStatus(ClientReference, error);
            }
        }

        /// <summary>
        /// Progress is reported against FilesToCopy[0] of the session, and UpdateProgress
        /// recomputes the machine's overall progress from every entry.
        /// </summary>
        void IFileCopy.Progress(object SystemReference, object ClientReference)
        {
            var temp = SystemReference as FileCopy;
            this.UpdateProgress(temp.FilesToCopy[0].RelativePath, temp.Progress, ClientReference);
        }

        void IFetchFiles.Progress(object SystemReference, object ClientReference)
        {
            var temp = SystemReference as FetchFiles;
            this.UpdateProgress(temp.FilesToCopy[0].RelativePath, temp.Progress, ClientReference);
        }

        #endregion
        #region ISessionList

        /// <summary>
        /// The ClientReference is the session-type string given to SessionList.start, "FileCopy" or
        /// "FetchFiles". The work is handed to App.ExecuteOrInvoke, as in the other callbacks that
        /// touch bound collections and controls.
        /// </summary>
        void ISessionList.Finished(object ClientReference)
        {
            string SessionType = ClientReference as string;
            App.ExecuteOrInvoke(() =>
            {
                switch (SessionType)
                {
                case "FileCopy":
                    {
                        // "Retry Failed" is offered when any machine's overallstatus ended as
                        // FAILED; otherwise the button goes back to "Start".
                        this.btnCopyCommit.Content = (this.OverallCopyStatus.Count(x => x.overallstatus == FileSessionStatus.FAILED) > 0) ? "Retry Failed" : "Start";
                        this.btnSaveResult.IsEnabled = true;
                        break;
                    }

                case "FetchFiles":
                    {
                        // The Fetch caption is restored only when every row's FinalStatus is
                        // "Success" or "Failed", so a row left at another status, such as
                        // "Cancelled" or a busy message, keeps "Cancel" showing.
                        if (this.OverallCopyStatus.All(x => x.FinalStatus == "Success" || x.FinalStatus == "Failed"))
                        {
                            this.btnFetch.Content = "Fetch";
                        }

                        break;
                    }
                }

                // Cleared for both session types, so the editing handlers stop asking to end a
                // session.
                this.InProgress = false;
            });
            
        }

        /// <summary>
        /// Fills a machine's Status list with the files a FetchFiles session found. Each entry uses
        /// the source path as file name, path and relative path, so later Progress and Error
        /// lookups by RelativePath match on that source path.
        /// </summary>
        void IFetchFiles.GetFileListStatus(object SystemReference, object ClientReference, List<FetchFiles.FileToCopy> Files)
        {
            var temp = ClientReference as MachineFileCopyStatus;

            foreach (var file in Files)
            {
                var fstatus = new FileCopyStatus(file.Source, file.Source, file.Source);
                // Fetched entries all count as files, so each one adds to the divisor in
                // UpdateProgress.
                fstatus.IsDirectory = false;
                temp.Status.Add(fstatus);
            }
        }
        #endregion

        #endregion

        #region EventHandlers

        /// <summary>
        /// Removes the selected tree item, as btnDeleteItem_Click does, except that nothing happens
        /// when no item is selected.
        /// </summary>
        private void RemoveItem_Click(object sender, RoutedEventArgs e)
        {
            if ((this.btnCopyCommit.Content.ToString() == "Retry Failed") || (this.InProgress))
            {
                if (MessageBox.Show(FileManager.msgResetSession, "End file copy session", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    this.EndFileCopySession();
                }
            }

            var temp = (GUITree.GUINode)DragDropTree.SelectedItem;
            if (temp == null)
            {
                return;
            }

            this.FileTree.Remove(temp.Path);
            this.FileGUITree.Remove(temp.Path);

            if (this.FileTree.TreeNodes.Count == 0)
            {
                this.tbDropFilesDirectoriesHere.Visibility = Visibility.Visible;
                btnDeleteAll.IsEnabled = false;
                btnDeleteItem.IsEnabled = false;
            }
        }

        /// <summary>
        /// Clears every source; identical in effect to btnDeleteAll_Click, including leaving the
        /// trees as they are when the prompt is answered No.
        /// </summary>
        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            if ((this.btnCopyCommit.Content.ToString() == "Retry Failed") || (this.InProgress))
            {
                if (MessageBox.Show(FileManager.msgResetSession, "End file copy session", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    this.EndFileCopySession();

                    this.FileTree.TreeNodes.Clear();
                    this.FileGUITree.TreeNodes.Clear();

                    this.tbDropFilesDirectoriesHere.Visibility = Visibility.Visible;
                    btnDeleteAll.IsEnabled = false;
                    btnDeleteItem.IsEnabled = false;
                }
            }
            else
            {
                this.FileTree.TreeNodes.Clear();
                this.FileGUITree.TreeNodes.Clear();

                this.tbDropFilesDirectoriesHere.Visibility = Visibility.Visible;
                btnDeleteAll.IsEnabled = false;
                btnDeleteItem.IsEnabled = false;
            }
        }

        /// <summary>
        /// Saves the checkbox as "True" or "False" and rebuilds the display tree, passing the
        /// inverse of the checkbox as Populate's second argument.
        /// </summary>
        private void chkBuildTree_Click(object sender, RoutedEventArgs e)
        {
            ZENNETRAOptions.GUIOptions.BuildTree = System.Convert.ToString(chkBuildTree.IsChecked.Value);
            this.FileGUITree.Populate(this.FileTree, !chkBuildTree.IsChecked.Value);
        }

        private void chkCreateEmptyDirectories_Click(object sender, RoutedEventArgs e)
        {
            // Only saved here; CopyFiles reads the checkbox itself when it decides which entries
            // to queue.
            ZENNETRAOptions.GUIOptions.CreateEmptyDirectory = System.Convert.ToString(chkCreateEmptyDirectories.IsChecked.Value);
        }

        private void chkOverwrite_Click(object sender, RoutedEventArgs e)
        {
            ZENNETRAOptions.GUIOptions.OverWriteFiles = System.Convert.ToString(chkOverwrite.IsChecked.Value);
        }

        private void chkOverwriteFetch_Click(object sender, RoutedEventArgs e)
        {
            ZENNETRAOptions.GUIOptions.OverWriteFilesFetch = System.Convert.ToString(chkOverwriteFetch.IsChecked.Value);
        }

        /// <summary>
        /// Guards a change of copy destination during an active or failed session. Answering No
        /// sets the index back to LastSelected; that fires this handler again with the index equal
        /// to LastSelected, so there is no second prompt and it falls through to record the same
        /// value.
        /// </summary>
        private void DestinationPath_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((this.btnCopyCommit.Content.ToString() == "Retry Failed") || (this.InProgress))
            {
                if (this.LastSelected != this.DestinationPath.SelectedIndex)
                {
                    if (MessageBox.Show(FileManager.msgResetSession, "End file copy session", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        this.EndFileCopySession();
                    }
                    else
                    {
                        this.DestinationPath.SelectedIndex = this.LastSelected;
                    }

                    // Returning here means LastSelected is not updated on either answer.
                    return;
                }
            }

            this.LastSelected = this.DestinationPath.SelectedIndex;
        }

        private void DestinationPath_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((this.btnCopyCommit.Content.ToString() == "Retry Failed") || (this.InProgress))
            {
                if (MessageBox.Show(FileManager.msgResetSession, "End file copy session", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    this.EndFileCopySession();
                }
                else
                {
                    // Marking the key handled stops it from reaching the combo box, so the
                    // destination text stays unchanged while the session continues.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Cancels outstanding sessions on close only when ThreadsThatAreBusy reports busy threads,
        /// under the same lock used for starting sessions.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (ThreadsThatAreBusy.BusyThreads.Count > 0)
            {
                lock (cynotor.ng.synchronization)
                {
                    // The using block scopes a CLogTrace function-entry trace around the cancel.
                    using (CLogTrace.FunctionEntry(0))
                    {
                        this.sessionList.cancel();
                    }
                }
            }
        }

        /// <summary>
        /// Adds dropped files and folders by path. The end-session prompt does not block the drop:
        /// the items are added whether the answer is Yes or No.
        /// </summary>
        private void DragDropTree_DropV3(object sender, DragEventArgs e)
        {
            if ((this.btnCopyCommit.Content.ToString() == "Retry Failed") || (this.InProgress))
            {
                if (MessageBox.Show(FileManager.msgResetSession, "End file copy session", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    this.EndFileCopySession();
                }
            }

            // The cast assumes FileDrop data; DragDropTree_DragEnter sets the effect to None for
            // anything else.
            foreach (string file in (string[])e.Data.GetData(DataFormats.FileDrop, false))
            {
                if (this.FileTree.TreeNodes.Exists(x => x.Path == file))
                {
                    continue;
                }

                this.FileTree.Add(file);
                this.FileGUITree.Populate(this.FileTree, false);
            }

            this.tbDropFilesDirectoriesHere.Visibility = Visibility.Hidden;
            btnDeleteAll.IsEnabled = true;
            btnDeleteItem.IsEnabled = true;
        }

        private void DragDropTree_DragEnter(object sender, DragEventArgs e)
        {
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        }
        #endregion
        #region Helper Methods

        #region Session Event Handlers

        /// <summary>
        /// Maps a session status report onto the machine's row. Reports whose ClientReference is
        /// not a MachineFileCopyStatus are ignored.
        /// </summary>
        private void UpdateStatus(object SystemReference, object ClientReference, string status, FileSessionStatus state)
        {
            var machinefilecopystatus = ClientReference as MachineFileCopyStatus;

            if (machinefilecopystatus == null)
            {
                return;
            }

            App.ExecuteOrInvoke(() =>
            {
                // Each BUSY report adds a new message; SUCCESS and FAILED reports do not add one,
                // but restyle the first earlier message with the same text.
                var temp = new ImageMessage { Message = status };

                switch (state)
                {
                case FileSessionStatus.BUSY:
                    {
                        machinefilecopystatus.overallstatus = FileSessionStatus.BUSY;
                        machinefilecopystatus.Image = MachineFileCopyStatus.StatusImages.busy;
                        temp.Image = ImageMessage.StatusImages.busy;
                        machinefilecopystatus.Messages.Add(temp);

                        // The message list height grows by 25 per message until it reaches 200,
                        // e.g. 0, 25, ... 175, 200, after which it stays at 200.
                        if (machinefilecopystatus.MessageListSize < 200)
                        {
                            machinefilecopystatus.MessageListSize += 25;
                        }
                    }

                    break;

                case FileSessionStatus.SUCCESS:
                    {
                        // This relies on a BUSY report with exactly the same status text having
                        // come first; the first matching message gets the check image.
                        machinefilecopystatus.Messages.FirstOrDefault(y => y.Message == status).Image = ImageMessage.StatusImages.check;
                        break;
                    }

                case FileSessionStatus.FAILED:
                    {
                        machinefilecopystatus.overallstatus = FileSessionStatus.FAILED;
                        machinefilecopystatus.Messages.FirstOrDefault(y => y.Message == status).Image = ImageMessage.StatusImages.close;
                        break;
                    }

                // The FINISHED_* states are folded into SUCCESS or FAILED, which
                // UpdateOverallStatus turns into the "Success" or "Failed" text that
                // ISessionList.Finished checks.
                case FileSessionStatus.FINISHED_SUCCESS:
                    {
                        machinefilecopystatus.overallstatus = FileSessionStatus.SUCCESS;
                        break;
                    }

                case FileSessionStatus.FINISHED_FAILED:
                    {
                        machinefilecopystatus.overallstatus = FileSessionStatus.FAILED;
                        break;
                    }
                }

                this.UpdateOverallStatus(machinefilecopystatus, status);
            });
            
        }

        /// <summary>
        /// Turns a row's overallstatus into its FinalStatus text and image. States with no case
        /// here leave both unchanged.
        /// </summary>
        private void UpdateOverallStatus(MachineFileCopyStatus machinefilecopystatus, string status)
        {
            switch (machinefilecopystatus.overallstatus)
            {
            case FileSessionStatus.FILECOPY_NULL:
                {
                    machinefilecopystatus.FinalStatus = string.Empty;
                    machinefilecopystatus.Image = MachineFileCopyStatus.StatusImages.notset;
                    break;
                }

            case FileSessionStatus.BUSY:
                {
                    // Any busy message containing "Copying" or "Creating" is shown as "Copying",
                    // so per-file messages do not flood the status column; other busy messages are
                    // shown verbatim.
                    if (status.Contains("Copying") || status.Contains("Creating"))
                    {
                        machinefilecopystatus.FinalStatus = "Copying";
                    }
                    else
                    {
                        machinefilecopystatus.FinalStatus = status;
                    }

                    machinefilecopystatus.Image = MachineFileCopyStatus.StatusImages.busy;
                    break;
                }

            case FileSessionStatus.SUCCESS:
                {
                    machinefilecopystatus.FinalStatus = "Success";
                    machinefilecopystatus.Image = MachineFileCopyStatus.StatusImages.check;
                    break;
                }

            case FileSessionStatus.FAILED:
                {
                    machinefilecopystatus.FinalStatus = "Failed";
                    machinefilecopystatus.Image = MachineFileCopyStatus.StatusImages.close;
                    break;
                }

            case FileSessionStatus.CANCELLED:
                {
                    machinefilecopystatus.FinalStatus = "Cancelled";
                    machinefilecopystatus.Image = MachineFileCopyStatus.StatusImages.close;
                    break;
                }
            }
        }

        /// <summary>
        /// Logs an error on a machine's row and marks file entries as failed. "Unreachable" marks
        /// every entry of the machine; any other error marks only the entry whose RelativePath
        /// matches.
        /// </summary>
        private void UpdateErrorStatus(string RelativePath, object ClientReference, string error)
        {
            var machinefilecopystatus = ClientReference as MachineFileCopyStatus;
            // The entry is looked up before the work is handed to ExecuteOrInvoke, so the lambda
            // uses the entry found at report time.
            var curStatus = machinefilecopystatus.Status.FirstOrDefault(y => y.RelativePath == RelativePath);
            App.ExecuteOrInvoke(() =>
            {
                var temp = new ImageMessage();
                temp.Message = error;
                temp.Image = ImageMessage.StatusImages.close;
                machinefilecopystatus.Messages.Add(temp);

                if (machinefilecopystatus.MessageListSize < 200)
                {
                    machinefilecopystatus.MessageListSize += 25;
                }

                if (error == "Unreachable")
                {
                    foreach (var fstatus in machinefilecopystatus.Status)
                    {
                        fstatus.Failed = true;
                        fstatus.Error = error;
                    }
                }
                else
                {
                    curStatus.Failed = true;
                    curStatus.Error = error;
                }
            });
            
        }

        /// <summary>
        /// The overload for errors with no file attached: it only adds a message and grows the list
        /// height, so the save report and RetryFailed see no failed entry for it.
        /// </summary>
        private void UpdateErrorStatus(object ClientReference, string error)
        {
            var machinefilecopystatus = ClientReference as MachineFileCopyStatus;

            App.ExecuteOrInvoke(() =>
            {
                var temp = new ImageMessage();
                temp.Message = error;
                temp.Image = ImageMessage.StatusImages.close;
                machinefilecopystatus.Messages.Add(temp);

                if (machinefilecopystatus.MessageListSize < 200)
                {
                    machinefilecopystatus.MessageListSize += 25;
                }
            });
            
        }

        /// <summary>
        /// Stores one file's progress and recomputes the machine's total from all entries.
        /// </summary>
        private void UpdateProgress(string RelativePath, double Progress, object ClientReference)
        {
            var machinefilecopystatus = ClientReference as MachineFileCopyStatus;
            machinefilecopystatus.Status.FirstOrDefault(y => y.RelativePath == RelativePath).progress = Progress;

            double overallprog = 0;

            foreach (FileCopyStatus filestatus in machinefilecopystatus.Status)
            {
                overallprog += filestatus.progress;
            }

            // Sum of all entry progress times 1.5, divided by the number of non-directory entries.
            // For example, two files at 40 and 60 give (1.5 × 100) / 2 = 75.
            overallprog = ((1.5 * overallprog) / machinefilecopystatus.Status.Count(x => !x.IsDirectory));

            machinefilecopystatus.OverallProgress = overallprog;
        }
        #endregion
        #region File Copy Session

        /// <summary>
        /// Resets each row, fills its Status list from FileLocations, then builds one FileCopy
        /// session per server and starts them all. The entry filter used for Status and for
        /// FilesToCopy is the same, so both lists cover the same files.
        /// </summary>
        public void CopyFiles()
        {
            // The new SessionList is created before the early return, so the old list is replaced
            // even when nothing is started.
            this.sessionList = new SessionList();

            if ((this.FileLocations.Count <= 0) || (this.Servers.Count <= 0))
            {
                return;
            }

            try
            {
                foreach (var statusOC in this.OverallCopyStatus)
                {
                    statusOC.Image = MachineFileCopyStatus.StatusImages.notset;
                    statusOC.Status = new ObservableCollection<FileCopyStatus>();
                    statusOC.Messages = new ObservableCollection<ImageMessage>();
                    statusOC.overallstatus = FileSessionStatus.FILECOPY_NULL;
                    statusOC.OverallProgress = 0;

                    foreach (FileLocationInfo file in this.FileLocations)
                    {
                        // With empty directories enabled every location is listed; otherwise an
                        // entry is kept only when its IsEmpty and IsDirectory flags differ.
                        if (this.chkCreateEmptyDirectories.IsChecked.Value)
                        {
                            var tempstatus = new FileCopyStatus(file.FileName, file.Path, file.RelativePath);
                            // Only non-empty directories are flagged IsDirectory, and those
                            // flagged entries are left out of the progress divisor in
                            // UpdateProgress.
                            tempstatus.IsDirectory = file.IsDirectory && !file.IsEmpty;
                            statusOC.Status.Add(tempstatus);
                        }
                        else if ((!file.IsEmpty && file.IsDirectory) || (file.IsEmpty && !file.IsDirectory))
                        {
                            var tempstatus = new FileCopyStatus(file.FileName, file.Path, file.RelativePath);
                            tempstatus.IsDirectory = file.IsDirectory && (!file.IsEmpty);
                            statusOC.Status.Add(tempstatus);
                        }
                    }

                    // The status is FILECOPY_NULL here, so the row shows an empty FinalStatus and
                    // the notset image until the first report arrives.
                    this.UpdateOverallStatus(statusOC, "");
                }

                // start the sessions
                foreach (string server in this.Servers)
                {
                    // Rows and machines are matched by name; a missing match throws, and the catch
                    // below shows the message without starting any session.
                    var cur_machine = MachineFolder.Instance.Machines.First(x => x.Name == server);

                    // The matching status row is passed as the client reference, and every
                    // callback later receives it back as ClientReference.
                    var session = new FileCopy(this, this.OverallCopyStatus.First(x => x.Machine == cur_machine.Name)) { FilesToCopy = new List<FileCopy.FileToCopy>() };

                    // Copy each file to the session
                    foreach (FileLocationInfo file in this.FileLocations)
                    {
                        if (this.chkCreateEmptyDirectories.IsChecked.Value)
                        {
                            // The same filter as the status loop, so each queued file has a Status
                            // entry to report progress and errors against.
                            this.AddFileToFileCopySession(file, cur_machine.Address, ref session);
                        }
                        else if ((!file.IsEmpty && file.IsDirectory) || (file.IsEmpty && !file.IsDirectory))
                        {
                            this.AddFileToFileCopySession(file, cur_machine.Address, ref session);
                        }
                    }

                    // set credentials
                    session.SetCredentials(cur_machine.UserName, cur_machine.Password);
                    // The overwrite flag is read from the checkbox per session, so all sessions in
                    // one start share it.
                    session.OverwriteFiles = this.chkOverwrite.IsChecked.Value;

                    // add session to the session list
                    this.sessionList.Add(session);
                }

                // "FileCopy" is the string that ISessionList.Finished switches on; the parallel
                // session limit and the timeout come from the GUI options.
                this.sessionList.start( "FileCopy", this.max_sessions,  this,  this.WindowID, System.Convert.ToInt32(ZENNETRAOptions.GUIOptions.FileCopyTimeout));

                // Set only after start returns; if anything above throws, InProgress stays false.
                this.InProgress = true;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Builds one UNC destination for a file. With DestinationPath "C$\temp", address "srv01"
        /// and RelativePath "dir\a.txt" under BuildTree, the result is "\\srv01\C$\temp\dir\a.txt";
        /// without BuildTree only the file name is appended.
        /// </summary>
        private void AddFileToFileCopySession(FileLocationInfo file, string Address, ref FileCopy session)
        {
            var cur_file = new FileCopy.FileToCopy();
            
            // A leading backslash is added when missing, so the address prefix below always
            // produces exactly two backslashes, then the address, then one backslash.
            if (this.DestinationPath.Text.Substring(0, 1) == @"\")
            {
                cur_file.Destination = this.DestinationPath.Text;
            }
            else
            {
                cur_file.Destination = @"\" + this.DestinationPath.Text;
            }

            // rebuild tree structure at destination
            if (this.chkBuildTree.IsChecked.Value)
            {
                // A trailing backslash on the destination is kept as is, so joining never doubles
                // the separator.
                if (cur_file.Destination.Last() == '\\')
                {
                    cur_file.Destination = cur_file.Destination + file.RelativePath;
                }
                else
                {
                    cur_file.Destination = cur_file.Destination + @"\" + file.RelativePath;
                }
            }
            else
            {
                if (cur_file.Destination.Last() == '\\')
                {
                    cur_file.Destination = cur_file.Destination + file.FileName;
                }
                else
                {
                    cur_file.Destination = cur_file.Destination + @"\" + file.FileName;
                }
            }

            cur_file.Destination = @"\\" + Address + cur_file.Destination;

            cur_file.Source = file.Path;

            if (file.IsDirectory)
            {
                cur_file.IsDirectory = true;
            }

            // RelativePath links the queued file back to its Status entry and to its
            // FileLocationInfo, which is the key RetryFailed uses.
            cur_file.RelativePath = file.RelativePath;

            session.FilesToCopy.Add(cur_file);

        }

        /// <summary>
        /// Two modes: with sessions running, it cancels them and marks every row Cancelled while
        /// keeping the history; otherwise it wipes all per-machine results back to blank.
        /// </summary>
        private void EndFileCopySession()
        {
            if (this.InProgress)
            {
                this.sessionList.cancel();

                foreach (var status in this.OverallCopyStatus)
                {
                    if (status.Messages.Count > 0)
                    {
                        // The message that was last in progress gets the close image before
                        // "Cancelled" is added after it.
                        status.Messages.Last().Image = ImageMessage.StatusImages.close;
                    }

                    var cancellingMsg = new ImageMessage();
                    cancellingMsg.Message = "Cancelled";
                    cancellingMsg.Image = ImageMessage.StatusImages.close;
                    status.Messages.Add(cancellingMsg);

                    // The row is set to CANCELLED and then passed through UpdateOverallStatus,
                    // which gives it the "Cancelled" text and close image.
                    status.overallstatus = FileSessionStatus.CANCELLED;
                    status.OverallProgress = 0;
                    this.UpdateOverallStatus(status, "");
                }

                this.btnCopyCommit.Content = "Start";
                this.btnSaveResult.IsEnabled = true;
                this.InProgress = false;
            }
            else
            {
                // Without a running session this clears the results of the last run, including the
                // Failed entries RetryFailed would use.
                foreach (var status in this.OverallCopyStatus)
                {
                    status.Messages.Clear();
                    status.OverallProgress = 0;
                    status.overallstatus = FileSessionStatus.FILECOPY_NULL;
                    status.Status.Clear();
                    status.Image = MachineFileCopyStatus.StatusImages.notset;
                    status.FinalStatus = string.Empty;
                }

                this.btnCopyCommit.Content = "Start";
            }
        }

        /// <summary>
        /// Builds sessions only for file entries marked Failed, clearing their flags as they are
        /// queued. Machines with no failures get no session and keep their previous messages and
        /// status.
        /// </summary>
        private void RetryFailed()
        {
            this.sessionList = new SessionList();

            foreach (MachineFileCopyStatus fs in this.OverallCopyStatus)
            {
                var cur_machine = MachineFolder.Instance.Machines.First(x => x.Name == fs.Machine);

                var session = new FileCopy(this, this.OverallCopyStatus.First(x => x.Machine == cur_machine.Name));
                session.FilesToCopy = new List<FileCopy.FileToCopy>();

                foreach (FileCopyStatus fm in fs.Status)
                {
                    if (fm.Failed)
                    {
                        fm.Failed = false;
                        fm.Error = string.Empty;
                        // The original location is found by RelativePath; the lookup throws if
                        // FileLocations no longer has that path.
                        this.AddFileToFileCopySession(this.FileLocations.First(x => x.RelativePath == fm.RelativePath), cur_machine.Address, ref session);
                    }
                }

                if (session.FilesToCopy.Count > 0)
                {
                    fs.Messages.Clear();
                    // The row is shown as busy right away, before any session reports.
                    fs.overallstatus = FileSessionStatus.BUSY;

                    this.UpdateOverallStatus(fs, "");

                    session.Username = cur_machine.UserName;

                    if (!string.IsNullOrEmpty(cur_machine.Password))
                    {
                        // A stored password is passed through QDecryptAES; an empty or null one is
                        // passed as it is.
                        session.Password = CSBase.Crypto.QDecryptAES(cur_machine.Password);
                    }
                    else
                    {
                        session.Password = cur_machine.Password;
                    }

                    session.OverwriteFiles = this.chkOverwrite.IsChecked.Value;

                    this.sessionList.Add(session);
                }
            }

            // Started even when no session was added, and InProgress is then set the same way.
            this.sessionList.start("FileCopy", this.max_sessions, this, this.WindowID, System.Convert.ToInt32(ZENNETRAOptions.GUIOptions.FileCopyTimeout));

            this.InProgress = true;
        }
        #endregion
        #region Fetch Files

        /// <summary>
        /// Builds one FetchFiles session per server, resetting each matching row first. The row
        /// passed to the session is later filled with the file list through
        /// IFetchFiles.GetFileListStatus.
        /// </summary>
        private void FetchFiles()
        {
            this.sessionList = new SessionList();

            foreach (string server in this.Servers)
            {
                var cur_machine = MachineFolder.Instance.Machines.First(x => x.Name == server);

                // reset the status for this machine
                var cur_status = this.OverallCopyStatus.First(x => x.Machine == cur_machine.Name);
                cur_status.Image = MachineFileCopyStatus.StatusImages.notset;
                cur_status.Status = new ObservableCollection<FileCopyStatus>();
                cur_status.Messages = new ObservableCollection<ImageMessage>();
                cur_status.overallstatus = FileSessionStatus.FILECOPY_NULL;
                cur_status.OverallProgress = 0;
                // Unlike CopyFiles, a fetch also resets the message list height and FinalStatus,
                // so each row starts from a blank status.
                cur_status.MessageListSize = 0;
                cur_status.FinalStatus = string.Empty;

                var session = new FetchFiles(this, this.OverallCopyStatus.First(x => x.Machine == cur_machine.Name)) { RemoteAddress = cur_machine.Address};

                if (!string.IsNullOrEmpty(cur_machine.Password))
                {
                    session.Password = CSBase.Crypto.QDecryptAES(cur_machine.Password);
                }
                else
                {
                    session.Password = cur_machine.Password;
                }

                session.Destination = this.cbFetchDestination.Text;

                session.OverwriteFiles = this.chkOverwriteFetch.IsChecked.Value;

                session.Username = cur_machine.UserName;

                // The remote source is built from the address and the origin text, e.g. address
                // "srv01" and origin "C$\temp" give "\\srv01\C$\temp".
                session.Path = "\\\\" + cur_machine.Address + @"\" + this.cbFetchOrigin.Text;

                // Each date is set only when picked; btnFetch_Click ensures at least one of the
                // two is set.
                if (this.dpFromDate.SelectedDate.HasValue)
                {
                    session.StartDate = this.dpFromDate.SelectedDate.Value;
                }

                if (this.dpToDate.SelectedDate.HasValue)
                {
                    session.EndDate = this.dpToDate.SelectedDate.Value;
                }

                session.Filter = this.tbFileNameFilter.Text;

                this.sessionList.Add(session);
            }

            // "FetchFiles" is the string ISessionList.Finished switches on to restore the Fetch
            // caption.
            this.sessionList.start("FetchFiles", this.max_sessions, this, this.WindowID, System.Convert.ToInt32(ZENNETRAOptions.GUIOptions.FileCopyTimeout));

            this.InProgress = true;
        }

        #endregion
        #region Ui commands

        /// <summary>
        /// Reloads the target machines from the parent window's current selection and rebuilds the
        /// status rows.
        /// </summary>
        private void RefreshMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.Servers.Clear();
            // The selected tab index is cast to MachineListTabs; a tab other than the two handled
            // here leaves Servers empty, and InitValues then adds a single placeholder row.
            var active = (MainWindow.MachineListTabs)parentWindow.TabControl_ServerLists.SelectedIndex;
            switch (active)
            {
                case MainWindow.MachineListTabs.ServerList:
                    foreach (TagsByMachine SelectedMachine in parentWindow.ServerList.SelectedItems)
                    {
                        this.Servers.Add(MachineFolder.Instance.Machines.FirstOrDefault(x => x.Name == SelectedMachine.MachineName).Name);
                    }

                    break;

                case MainWindow.MachineListTabs.BookmarkList:
                    foreach (IFMGUIOptions.Bookmark bookmark in parentWindow.BookmarkList.SelectedItems)
                    {
                        this.Servers.Add(MachineFolder.Instance.Machines.FirstOrDefault(x => x.Name == bookmark.Machine.MachineName).Name);
                    }

                    break;
            }

            // The caption is reset and the rows are cleared before InitValues re-creates one row
            // per selected server.
            this.btnCopyCommit.Content = "Start";
            this.OverallCopyStatus.Clear();
            this.InitValues();
        }
        #endregion
        #endregion
    }
}
