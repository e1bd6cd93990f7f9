/*
 * Pings a list of machines and shows a live status row for each one. StartPingSession looks up
 * each name from Machines in MachineFolder, then creates a PingStatus row and a Ping object that
 * reports back through this window's IPing callbacks. It adds both to the session list and the
 * Results grid, then starts the session. Deleting rows or restarting cancels and rebuilds the
 * whole session. Double-clicking rows hands the selected machine names to an RDP session.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ZENNETRA.Data;
using Cynotor.Ng.Zennetra.Session;
using Cynotor.Ng.LogTrace;

namespace ZENNETRA
{
    public partial class PingWindow : MahApps.Metro.Controls.MetroWindow, IPing, ISessionList, IIFMSession
    {
        private readonly IPingWindow _iPingWindow;
        /// <summary>
        /// Holds the names of the machines to ping; it is filled before StartPinging, and Delete in
        /// the grid removes names from it.
        /// </summary>
        public List<string> Machines = new List<string>();

        public ObservableCollection<PingStatus> Results { get; set; }

        /// <summary>
        /// Holds the Ping objects of the current run; it is cancelled and cleared on restart.
        /// </summary>
        private SessionList s = new SessionList();

        public PingWindow(IPingWindow iPingWindow)
        {
            Results = new ObservableCollection<PingStatus>();
            InitializeComponent();

            _iPingWindow = iPingWindow;

            PingInfoGrid.ItemsSource = Results;
        }

        public void StartPinging()
        {
            using (CLogTrace.FunctionEntry())
            {
                StartPingSession();
            }
        }

        public void RestartPinging()
        {
            using (CLogTrace.FunctionEntry())
            {
                // Cancels the running pings and empties both the session list and the rows, so the
                // new run is built only from the current Machines list.
                s.cancel();
                s.Clear();
                Results.Clear();

                StartPingSession();

                PingInfoGrid.ItemsSource = Results;
            }
        }

        private void StartPingSession()
        {
            using (CLogTrace.FunctionEntry())
            {
                //Start pinging
                foreach (var Machine in Machines)
                {
                    // Names are matched exactly and case-sensitively; First throws
                    // InvalidOperationException if a name is missing from MachineFolder, and the
                    // machines after it are then not added.
                    var machine = MachineFolder.Instance.Machines.First(x => x.Name == Machine);

                    var PingStatus = new PingStatus();
                    PingStatus.IP = machine.Address;
                    PingStatus.Machine = Machine;
                    PingStatus.Status = "Pinging...";
                    PingStatus.Image = PingStatus.StatusImages.busy;
                    PingStatus.NrAttempts = 0;

                    // The PingStatus row is passed as the client reference, which is how the IPing
                    // callbacks find the row to update.
                    var PingObject = new Cynotor.Ng.Zennetra.Session.Ping(PingStatus, this);
                    PingObject.MaxRetries = -1;
                    PingObject.NameOrIpAddress = machine.Address;

                    s.Add(PingObject);
                    Results.Add(PingStatus);
                }

                s.start("Ping", s.Count, this, 1, 0); 
            }
        }

        //interface IPing
        void IPing.Status(object ClientReference, string status)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(0, "{0}", status))
                {
                    // A "Pinging..." status counts as one timed-out attempt: the row turns
                    // Unreachable and the third such report shows "Timeout nr 3". Any other status
                    // is split on ':' and counts as success only with a "ping" prefix, so
                    // "ping:12" shows "12ms".
                    PingStatus ps = ClientReference as PingStatus;
                    // The row update goes through App.ExecuteOrInvoke and takes the shared lock
                    // again inside, because the delegate may run outside the outer lock.
                    App.ExecuteOrInvoke(() =>
                    {
                        lock (cynotor.ng.synchronization)
                        {
                            if(status == "Pinging..."){
                                ps.Status = "Unreachable";
                                ps.Result = "Timeout nr "+ ++ps.NrAttempts;
                                ps.Image = PingStatus.StatusImages.close;
                            }
                            else
                            {
                                string[] s = status.Split(':');
                                if (s[0] == "ping")
                                {
                                    ps.Status = "Success";
                                    ps.Result = s[1] + "ms";
                                    ps.Image = PingStatus.StatusImages.check;
                                }                               
                            }
                           
                        }
                    });
                }
            }
        }

        //interface IPing
        void IPing.Error(object ClientReference)
        {
            using (CLogTrace.FunctionEntry())
            {
            }
        }

        //interface ISessionList
        void ISessionList.Finished(object ClientReference)
        {
            using (CLogTrace.FunctionEntry())
            {
            }
        }

        //interface IPing
        void IPing.Success(object ClientReference, string result)
        {
            (ClientReference as PingStatus).Status = "Finished";
            (ClientReference as PingStatus).Image = PingStatus.StatusImages.check;
            (ClientReference as PingStatus).Result = result + "ms";
        }

        private void PingInfoGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            StartRDP();
        }

        private void StartRDP()
        {
            //Start RDP session
            var rdpSession = new ZENNETRASession("RDP", this);

            // The names of all selected rows are passed together to StartRDP.
            var SelectedItems = new List<string>();
            foreach (PingStatus p in PingInfoGrid.SelectedItems)
            {
                SelectedItems.Add(p.Machine);
            }
            rdpSession.StartRDP(SelectedItems, 0);
        }

        //Interface IIFMSession
        void IIFMSession.IIFMSession_Done(object ClientReference)
        {
            using (CLogTrace.FunctionEntry())
            {
            } 
        }

        //Interface IIFMSession
        void IIFMSession.IIFMSession_Error(object ClientReference, string error)
        {
            using (CLogTrace.FunctionEntry())
            {
            }
        }

        void Window_Closed(object sender, EventArgs e)
        {
            // The session is cancelled and _iPingWindow told of the close only when
            // ThreadsThatAreBusy reports busy threads; otherwise closing does neither.
            if (ThreadsThatAreBusy.BusyThreads.Count > 0)
            {
                lock (cynotor.ng.synchronization)
                {
                    using (CLogTrace.FunctionEntry())
                    {
                        s.cancel();
                        _iPingWindow.Closed();
                    }
                }
            }
        }

        private void PingInfoGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                foreach (PingStatus p in PingInfoGrid.SelectedItems)
                {
                    // Names are removed from Machines, not from Results, so the grid selection
                    // does not change while it is walked; RestartPinging then rebuilds every row
                    // from the remaining names.
                    Machines.Remove(p.Machine);
                }
                RestartPinging();
            }
        }
    }
}
