/*
 * Runs one PowerShell script on each machine named in Machines and collects the output. On submit,
 * the parallel count is checked and saved, one ExecutePowerShellCommand is built per machine from
 * its MachineFolder record, and sessionList runs them at that concurrency. A log of the script and
 * the machine names is also written. Success and Error callbacks append to tbResult through
 * App.ExecuteOrInvoke and trace each line with a "PS: " prefix; Finished or Cancel re-enable
 * Submit. CScrollWithContent is the bound auto-scroll flag, which the user turns off by clicking
 * in the results.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Windows;
using System.Windows.Controls;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Zennetra.Session;
using Cynotor.Ng.Connections;
using ZENNETRA.RPC;
using CSBase;
using netoaster;
using ZENNETRA.Data;
using System.ComponentModel;
using Cynotor.Ng.Job;
using System.Linq;

namespace ZENNETRA
{
    public partial class PowerShellWindow : MahApps.Metro.Controls.MetroWindow, IExecutePowerShellCommand, ISessionList, ICreateLog
    {
        private CScrollWithContent ScrollWithContent;
        /// <summary>
        /// The caller fills this list; each name must match a MachineFolder record's Name.
        /// </summary>
        public List<string> Machines = new List<string>();
        /// <summary>
        /// One list serves the whole window; only Cancel clears it.
        /// </summary>
        SessionList sessionList = new SessionList();

        public PowerShellWindow()
        {
            InitializeComponent();

            // Restores the last parallel count used, kept as text in the GUI options.
            tbParallelSessions.Text = ZENNETRAOptions.GUIOptions.NumberParallelPowerShellSessions;

            // Auto-scroll starts on; this object is the DataContext for the XAML bindings.
            ScrollWithContent = new CScrollWithContent { ScrollWithContent = true };
            DataContext = ScrollWithContent;
        }

        private void btnSubmitPowershell_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
                using (CLogTrace.FunctionEntry())
                {

                    int dummynumber;
                    // Parsing here only validates the text; Convert.ToInt32 below reads it again.
                    // For example, "4" passes, while "four" shows the message and returns before
                    // anything is saved or started.
                    if (!int.TryParse(tbParallelSessions.Text, out dummynumber))
                    {
                        MessageBox.Show("Number of parallel sessions is not a number");
                        return;
                    }

                    // The count is saved back only after it has parsed as a number.
                    ZENNETRAOptions.GUIOptions.NumberParallelPowerShellSessions = tbParallelSessions.Text;

                    tbResult.Text = "Executing powershell sessions...\n\n";
                    // The log is the script text, a blank line, then one machine name per line.
                    string log = tbCode.Text + "\r\n\r\n";

                    foreach (string machine in Machines)
                    {
                        // The record is looked up by Name and used without a null check, so every
                        // entry in Machines must exist in MachineFolder.
                        var machineRecord = MachineFolder.Instance.Machines.FirstOrDefault(x => x.Name == machine);

                        // The machine name is the client reference; Error casts it back to string.
                        ExecutePowerShellCommand command = new ExecutePowerShellCommand(machineRecord.Name, this);
                        command.username = machineRecord.UserName;
                        command.command = tbCode.Text;
                        command.NameOrIpAddress = machineRecord.Address;

                        // Stored passwords are AES-encrypted and decrypted here; null or empty
                        // values pass through unchanged.
                        if (!string.IsNullOrEmpty(machineRecord.Password))
                            command.password =   CSBase.Crypto.QDecryptAES(machineRecord.Password);
                        else
                            command.password = machineRecord.Password;

                        sessionList.Add(command);

                        log += (machineRecord.Name + "\r\n");
                    }

                    // This passes this window as the ISessionList that receives Finished when all
                    // commands are done.
                    sessionList.start("PowerShellCommand", Convert.ToInt32(tbParallelSessions.Text), this);

                    // Submit stays disabled until Finished or Cancel turns it back on; the
                    // GotFocus handler also reads this state.
                    btnSubmitPowershell.IsEnabled = false;
                    btnCancelPowershell.IsEnabled = true;

                    CreateLog logCreator = new CreateLog();
                    // CreateLog gets a folder, the log text and a file-name suffix, and reports
                    // back through ICreateLog.
                    logCreator.Start(@"\\fileserver.example\USR\Traces\ZENNETRA\PowerShellLog\", log, "-powershellcommand.txt", this);
                }
        }

        /// <summary>
        /// ExecuteOrInvoke lets this callback arrive on any thread.
        /// </summary>
        void IExecutePowerShellCommand.Error(object ClientReference, string error)
        {
            var machineName = (string)ClientReference;

            App.ExecuteOrInvoke(() => this.tbResult.Text += machineName + ": " + error + "\r\n");

            lock (cynotor.ng.synchronization)
                CLogTrace.Instance.Trace("PS: " + machineName + ": " + error + "\r\n");
        }

        /// <summary>
        /// Unlike Error, the result is appended without the machine name.
        /// </summary>
        void IExecutePowerShellCommand.Success(object ClientReference, string result)
        {
            App.ExecuteOrInvoke(() => this.tbResult.Text += result);

            lock (cynotor.ng.synchronization)
            {
                var temp = result;
                // Prefixes every line. For example, "a\nb" becomes "PS: a\nPS: b".
                temp = "PS: " + temp.Replace("\n", "\nPS: ");
                CLogTrace.Instance.Trace(temp);
            }
        }

        void ISessionList.Finished(object ClientReference)
        {

            App.ExecuteOrInvoke(() =>
            { 
                btnSubmitPowershell.IsEnabled = true;
                btnCancelPowershell.IsEnabled = false;

                tbResult.Text += "\nFinished.";
            });

        }

        private void btnCancelPowershell_Click(object sender, RoutedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
                using (CLogTrace.FunctionEntry())
                {
                    // The list is cleared after cancelling, so the next submit starts with only
                    // new commands.
                    sessionList.cancel();
                    sessionList.Clear();

                    tbResult.Text += "Cancelled.";

                    btnSubmitPowershell.IsEnabled = true;
                    btnCancelPowershell.IsEnabled = false;
                }
        }

        /// <summary>
        /// Both ICreateLog callbacks only record function entry in the trace.
        /// </summary>
        void ICreateLog.ICreateLog_Done()
        {
            using (CLogTrace.FunctionEntry())
            {
            }
        }

        void ICreateLog.ICreateLog_Error()
        {
            using (CLogTrace.FunctionEntry())
            {
            }
        }

        #region hulpmiddelen intellisense
        /// <summary>
        /// Raises PropertyChanged so the bound XAML sees changes to ScrollWithContent.
        /// </summary>
        class CScrollWithContent : INotifyPropertyChanged
        {
            private bool _scrollWithContent;

            public bool ScrollWithContent
            {
                get { return _scrollWithContent; }
                set
                {
                    _scrollWithContent = value;
                    // The notification fires on every set, even when the value is unchanged.
                    OnPropertyChanged("ScrollWithContent");
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            private void OnPropertyChanged(string name)
            {
                // The event is null while no binding has subscribed.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
        }
        #endregion




        private void tbResult_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each text change jumps to the end while auto-scroll is on.
            if (ScrollWithContent.ScrollWithContent)
                tbResult.ScrollToEnd();            
        }

        private void tbResult_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A click in the results stops auto-scroll, so the text the user is reading does not
            // move.
            if (ScrollWithContent.ScrollWithContent)
                ScrollWithContent.ScrollWithContent = false;
        }

        private void tbResult_GotFocus(object sender, RoutedEventArgs e)
        {
             // Focus turns auto-scroll off only while a run is in progress, which is when Submit
             // is disabled.
             if (ScrollWithContent.ScrollWithContent && !btnSubmitPowershell.IsEnabled)
                ScrollWithContent.ScrollWithContent = false;
        }
    }
}
