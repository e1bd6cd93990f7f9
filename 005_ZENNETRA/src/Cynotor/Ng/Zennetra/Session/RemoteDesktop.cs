/*
 * Opens a remote desktop connection to a host after checking whether another user is already
 * connected to it. Start pings the host. A successful ping starts two checks at once: a PowerShell
 * runspace (InitPowerShell, then GetRDPUserIP, then GetRDPUserName) and a portal
 * GetTerminalServerStatus query. Either path can find the host free or fail. Several of those
 * outcomes call StartRDPSessionIfNoOneIsConnected, which cancels every pending check and starts
 * the connection. A session that is found goes to an operator dialog, and accepting it kicks the
 * user through PowerShell or logs off through the portal before connecting. Nullable helper and
 * reference fields act as flags for pending steps. The base-class finished flag sends late
 * callbacks to a branch that only calls Finished.
 */
using System;
using System.Windows;
using System.Management.Automation.Runspaces;

using Cynotor.Ng.Connections;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Zennetra.Session
{
    /// <summary>
    /// Each step's completion interface is implemented explicitly, so every helper and portal
    /// request reports back to this one object.
    /// </summary>
    class RemoteDesktop : Session, Cynotor.Ng.Connections.IPingV2, Cynotor.Ng.Connections.IRemoteDesktop, Cynotor.Ng.Connections.IInitPowerShell, Cynotor.Ng.Connections.IGetRDPUserIP, Cynotor.Ng.Connections.IGetRDPUserName, Cynotor.Ng.Connections.IKickRDPUser, ZENNETRA.IRDPConnectionWindow, ZENNETRA.Portal.PControl.IGetTerminalServerStatus, ZENNETRA.Portal.PControl.ILogoffTerminalServerSession
    {
        object _ClientReference;
        IRemoteDesktop _iRemoteDesktop;

        string _HostName; 
        string _HostAddress;
        string _Username;
        string _Password;
        System.Windows.Forms.Screen _Screen;

        /// <summary>
        /// The portal and ping references are filled through out parameters by the static Start
        /// calls and passed by ref to the matching Cancel. Callbacks set them to null, so a
        /// non-null value marks a request still pending.
        /// </summary>
        object _SystemReferenceGetTerminalServerStatus = null;
        object _SystemReferenceLogoffTerminalServerSession = null;
        object _SystemReferencePing = null;
        InitPowerShell _InitPowerShell = null;
        GetRDPUserIP _GetRDPUserIP = null;
        GetRDPUserName _GetRDPUserName = null;
        KickRDPUser _KickRDPUser = null;

        Cynotor.Ng.Connections.RemoteDesktop _RemoteDesktop = new Cynotor.Ng.Connections.RemoteDesktop();

        bool _UserMustBeKicked = false;

        /// <summary>
        /// Details of the session already on the host, filled by the portal answer or by the
        /// PowerShell lookups. The session ID stays 0 unless the portal reported one, and 0 selects
        /// the PowerShell kick in IRDPConnectionWindow_Done.
        /// </summary>
        string _RemoteConnectedClientName = null;
        string _RemoteConnectedClientAddress = null;
        string _RemoteConnectedClientUsername = null;
        uint _RemoteConnectedClientSessionID = 0;

        /// <summary>
        /// Runspace handed over by InitPowerShell. It is closed before connecting, or when the
        /// operator declines.
        /// </summary>
        Runspace _remoteRunspace = null;
        int _sessionId;


        public RemoteDesktop(object ClientReference, IRemoteDesktop iRemoteDesktop, string hostName, string hostAddress, string username, string password, System.Windows.Forms.Screen screen)
        {
            using (CLogTrace.FunctionEntry(0, this))
            {
                // Settings
                _ClientReference = ClientReference;
                _iRemoteDesktop = iRemoteDesktop;

                _HostName = hostName;
                _HostAddress = hostAddress;
                _Username = username;
                _Password = password;
                _Screen = screen;
            }
        }

        #region Overrides
        protected override void Start(int id)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                start(id);
            }
        }

        void start(int id)
        {
            _sessionId = id;

            using (CLogTrace.FunctionEntry(0))
            {
                // Nothing else starts until the ping answers through IPing_Success or IPing_Error.
                PingV2.Start(this, null, out _SystemReferencePing, _HostAddress, 5);
            }
        }

        /// <summary>
        /// Cancels the pending checks, then sets finished before calling Finished, so callbacks
        /// still in flight take their finished branch.
        /// </summary>
        public override void Cancel()
        {
            using (CLogTrace.FunctionEntry(0))
            {
                if (_SystemReferencePing != null)
                {
                    PingV2.Cancel(ref _SystemReferencePing);
                }

                if (_SystemReferenceGetTerminalServerStatus != null)
                {
                    ZENNETRA.Portal.PControl.GetTerminalServerStatus.Cancel(ref _SystemReferenceGetTerminalServerStatus);
                }

                if (_InitPowerShell != null)
                {
                    _InitPowerShell.Cancel();
                    _InitPowerShell = null;
                }

                if (_GetRDPUserIP != null)
                {
                    _GetRDPUserIP.Cancel();
                    _GetRDPUserIP = null;
                }

                if (_GetRDPUserName != null)
                {
                    _GetRDPUserName.Cancel();
                    _GetRDPUserName = null;
                }

                finished = true;
                Finished(_sessionId);
            }
        }
        #endregion

        #region IPingV2
        void Cynotor.Ng.Connections.IPingV2.IPing_Success(object systemReference, object clientReference, System.Net.NetworkInformation.PingCompletedEventArgs e)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                // Cleared first so that Cancel does not try to cancel a ping that has already
                // completed.
                _SystemReferencePing = null;

                // The PowerShell setup and the portal query below run concurrently. Their
                // callbacks settle the race by testing and nulling each other's fields.
                _InitPowerShell = new InitPowerShell();
                _InitPowerShell.Start(_HostAddress, _Username, _Password, this);

                ZENNETRA.Portal.PControl.GetTerminalServerStatus.Start(this, null, out _SystemReferenceGetTerminalServerStatus, _HostAddress);
            }
        }

        void Cynotor.Ng.Connections.IPingV2.IPing_Error(object systemReference, object clientReference)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                _SystemReferencePing = null;

                // If a portal query is pending, no error is reported here and the outcome is left
                // to that query.
                if (_SystemReferenceGetTerminalServerStatus != null)
                {
                    return;
                }

                finished = true;
                _iRemoteDesktop.Error(_ClientReference);
                Finished(_sessionId);
            }
        }
        #endregion

        #region IInitPowerShell
        /// <summary>
        /// Runs under the shared lock. With a runspace, it kicks the user if flagged, or starts the
        /// IP lookup. It starts nothing when the portal already supplied a client name, because
        /// SuccessRemoteSession has then shown the dialog itself. Without a runspace, the whole
        /// session fails.
        /// </summary>
        void Cynotor.Ng.Connections.IInitPowerShell.IInitPowerShell_Done(Runspace remoteRunspace)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    _InitPowerShell = null;

                    _remoteRunspace = remoteRunspace;

                    if (_remoteRunspace != null)
                    {
                        if (_UserMustBeKicked == true)
                        {
                            cynotor.ng.logtrace.Trace(0, "The user has indicated via the UI that the current session must be kicked");

                            _KickRDPUser = new KickRDPUser();
                            _KickRDPUser.Start(_remoteRunspace, this);
                        }
                        else if (!String.IsNullOrEmpty(_RemoteConnectedClientName))
                        {
                            cynotor.ng.logtrace.Trace(0, "Clientname is not empty, probably already retrieved by the pControl portal");
                        }
                        else
                        {
                            _GetRDPUserIP = new GetRDPUserIP();
                            _GetRDPUserIP.Start(_remoteRunspace, this);
                        }
                    }
                    else
                    {
                        // A missing runspace ends the session with an error even if the portal
                        // could still have answered, so the pending query is cancelled first.
                        if (_SystemReferenceGetTerminalServerStatus != null)
                        {
                            ZENNETRA.Portal.PControl.GetTerminalServerStatus.Cancel(ref _SystemReferenceGetTerminalServerStatus);
                        }

                        finished = true;
                        _iRemoteDesktop.Error(_ClientReference);
                        Finished(_sessionId);
                    }
                }
            }
        }

        /// <summary>
        /// When the portal has already answered, nothing happens here, because its callback has
        /// already chosen the next step.
        /// </summary>
        void Cynotor.Ng.Connections.IInitPowerShell.IInitPowerShell_Error(string error)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(0, error))
                {
                    _InitPowerShell = null;

                    // While the portal query is still pending, the PowerShell failure abandons the
                    // user check completely, including the portal query, and connects straight away.
                    if (_SystemReferenceGetTerminalServerStatus != null)
                    {
                        ZENNETRA.Portal.PControl.GetTerminalServerStatus.Cancel(ref _SystemReferenceGetTerminalServerStatus);

                        StartRDPSessionIfNoOneIsConnected();
                    }
                }
            }
        }
        #endregion

        #region IGetRDPUserIP
        /// <summary>
        /// Runs under the shared lock. If the session already ended, this only calls Finished
        /// again. Otherwise an empty IP means nobody is connected, and the connection starts right
        /// away. Any other IP is stored and used to look up the client name.
        /// </summary>
        void Cynotor.Ng.Connections.IGetRDPUserIP.IGetRDPUserIP_Done(Runspace remoteRunspace, string IP)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    if (!finished)
                    {
                        _GetRDPUserIP = null;

                        if (IP == "")
                        {
                            cynotor.ng.logtrace.Trace(0, "It looks like there is nobody connected");

                            // A failure to close is only logged; the connection still starts.
                            try
                            {
                                if (_remoteRunspace != null)
                                {
                                    _remoteRunspace.Close();
                                    _remoteRunspace = null;
                                }
                            }
                            catch (Exception exc)
                            {
                                cynotor.ng.logtrace.Log("Could not close the runspace: {0}", exc.ToString());
                            }

                            if (_SystemReferenceGetTerminalServerStatus != null)
                            {
                                ZENNETRA.Portal.PControl.GetTerminalServerStatus.Cancel(ref _SystemReferenceGetTerminalServerStatus);
                            }

                            StartRDPSessionIfNoOneIsConnected();
                        }
                        else
                        {
                            _RemoteConnectedClientAddress = IP;

                            _GetRDPUserName = new GetRDPUserName();
                            _GetRDPUserName.Start(_remoteRunspace, IP, this);
                        }
                    }
                    else
                    {
                        Finished(_sessionId);
                    }
                }
            }
        }

        /// <summary>
        /// Not under the lock. On error this only clears the helper and starts no further step. The
        /// session then moves on only through the portal query, if one is pending.
        /// </summary>
        void Cynotor.Ng.Connections.IGetRDPUserIP.IGetRDPUserIP_Error(Runspace remoteRunspace, string error)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                if (!finished)
                {
                    _GetRDPUserIP = null;
                }
                else
                {
                    Finished(_sessionId);
                }
            }
        }
        #endregion

        #region IGetRDPUserName
        /// <summary>
        /// Not under the lock, unlike the IP callback. Once the PowerShell path has found both
        /// address and name, the portal query is cancelled so it cannot open a second dialog. The
        /// user name label shows _RemoteConnectedClientUsername, which only the portal sets, so
        /// here it is null unless the portal answered earlier.
        /// </summary>
        void Cynotor.Ng.Connections.IGetRDPUserName.IGetRDPUserName_Done(string clientname)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                if (!finished)
                {
                    _GetRDPUserName = null;
                    _RemoteConnectedClientName = clientname;
                    cynotor.ng.logtrace.Trace("All info is present and a dialog will be shown");

                    if (_SystemReferenceGetTerminalServerStatus != null)
                    {
                        ZENNETRA.Portal.PControl.GetTerminalServerStatus.Cancel(ref _SystemReferenceGetTerminalServerStatus);
                    }

                    ZENNETRA.App.ExecuteOrInvoke(() => { ShowDialogForUserDescision(_RemoteConnectedClientAddress, _RemoteConnectedClientName, _RemoteConnectedClientUsername); });
                }
                else
                {
                    Finished(_sessionId);
                }
            }
        }

        void Cynotor.Ng.Connections.IGetRDPUserName.IGetRDPUserName_Error(string error)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                if (!finished)
                {
                    _GetRDPUserName = null;

                    // Username check is just a "nice-to-have"
                    ZENNETRA.App.ExecuteOrInvoke(() => { ShowDialogForUserDescision(_RemoteConnectedClientAddress, _RemoteConnectedClientName, error); });
                }
                else
                {
                    Finished(_sessionId);
                }
            }
        }
        #endregion

        #region IRDPConnectionWindow
        /// <summary>
        /// Raised by the operator dialog. Success means the existing session is logged off through
        /// the portal using the stored session ID, or kicked through PowerShell when only the
        /// lookups found it, and the connection only starts when that logoff succeeds.
        /// </summary>
        void ZENNETRA.IRDPConnectionWindow.IRDPConnectionWindow_Done(bool Success)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                // A session ID of 0 means the portal did not report this session, so the kick goes
                // through the open runspace.
                if (Success == true && _RemoteConnectedClientSessionID == 0 && _remoteRunspace != null)
                {
                    _KickRDPUser = new KickRDPUser();
                    _KickRDPUser.Start(_remoteRunspace, this);
                }
                else if (Success == true)
                {
                    // The user has indicated via the UI that current session must be closed
                    cynotor.ng.logtrace.Trace(0, "The current remote session must be kicked off, however Powershell is not yet initialized");

                    // Logs off the session with the ID stored from the portal. The connection
                    // starts only when ILogoffTerminalServerSession.Success arrives.
                    ZENNETRA.Portal.PControl.LogoffTerminalServerSession.Start(this, null, out _SystemReferenceLogoffTerminalServerSession, _HostAddress, _RemoteConnectedClientSessionID);
                }
                else
                {
                    // Declining closes the runspace, stops pending checks and ends the session
                    // without calling the client's Error.
                    try
                    {
                        if (_remoteRunspace != null)
                        {
                            _remoteRunspace.Close();
                            _remoteRunspace = null;
                        }
                    }
                    catch (Exception exc)
                    {
                        cynotor.ng.logtrace.Log("Could not close the runspace: {0}", exc.ToString());
                    }

                    if (_InitPowerShell != null)
                    {
                        _InitPowerShell.Cancel();
                        _InitPowerShell = null;
                    }

                    if (_SystemReferenceGetTerminalServerStatus != null)
                    {
                        ZENNETRA.Portal.PControl.GetTerminalServerStatus.Cancel(ref _SystemReferenceGetTerminalServerStatus);
                    }

                    finished = true;
                    Finished(_sessionId);
                }
            }
        }
        #endregion

        #region IKickRDPUser
        /// <summary>
        /// Does not check finished. After the kick, the runspace is closed and the connection
        /// starts.
        /// </summary>
        void Cynotor.Ng.Connections.IKickRDPUser.IKickRDPUser_Done(Runspace remoteRunspace)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                _KickRDPUser = null;

                try
                {
                    if (_remoteRunspace != null)
                    {
                        _remoteRunspace.Close();
                        _remoteRunspace = null;
                    }
                }
                catch (Exception exc)
                {
                    cynotor.ng.logtrace.Log("Could not close the runspace: {0}", exc.ToString());
                }

                _RemoteDesktop.Start(_HostName, _HostAddress, _Username, _Password, _Screen, this);
            }
        }

        /// <summary>
        /// A failed kick reports an error to the client and ends the session.
        /// </summary>
        void Cynotor.Ng.Connections.IKickRDPUser.IKickRDPUser_Error(Runspace remoteRunspace, string error)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                if (!finished)
                {
                    _KickRDPUser = null;

                    finished = true;
                    _iRemoteDesktop.Error(_ClientReference);
                    Finished(_sessionId);
                }
                else
                {
                    Finished(_sessionId);
                }
            }
        }
        #endregion

        #region IRemoteDesktop
        /// <summary>
        /// The result text is not examined; every completion ends the session.
        /// </summary>
        void Cynotor.Ng.Connections.IRemoteDesktop.IRemoteDesktop_Done(string result)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                finished = true;

                Finished(_sessionId);
            }
        }
        #endregion

        #region pControl Portal GetTerminalServerStatus
        /// <summary>
        /// A failed portal query does not wait for the PowerShell path. The helper cancels that
        /// path and connects.
        /// </summary>
        void ZENNETRA.Portal.PControl.IGetTerminalServerStatus.Failed(object systemReference, object clientReference)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                _SystemReferenceGetTerminalServerStatus = null;

                StartRDPSessionIfNoOneIsConnected();
            }
        }

        /// <summary>
        /// The portal reports no session, so every PowerShell step is dropped and the connection
        /// starts.
        /// </summary>
        void ZENNETRA.Portal.PControl.IGetTerminalServerStatus.SuccessNoRemoteSession(object systemReference, object clientReference)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                _SystemReferenceGetTerminalServerStatus = null;

                if (_InitPowerShell != null)
                {
                    _InitPowerShell.Cancel();
                    _InitPowerShell = null;
                }

                if (_GetRDPUserIP != null)
                {
                    _GetRDPUserIP.Cancel();
                    _GetRDPUserIP = null;
                }

                if (_GetRDPUserName != null)
                {
                    _GetRDPUserName.Cancel();
                    _GetRDPUserName = null;
                }

                StartRDPSessionIfNoOneIsConnected();
            }
        }

        /// <summary>
        /// InitPowerShell is left running. When it completes it sees the stored client name, keeps
        /// the runspace and starts no lookup. The lookups are cancelled so they cannot open a
        /// second dialog.
        /// </summary>
        void ZENNETRA.Portal.PControl.IGetTerminalServerStatus.SuccessRemoteSession(object systemReference, object clientReference, string username, string clientname, string clientaddress, uint sessionID)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                _SystemReferenceGetTerminalServerStatus = null;

                if (_GetRDPUserIP != null)
                {
                    _GetRDPUserIP.Cancel();
                    _GetRDPUserIP = null;
                }

                if (_GetRDPUserName != null)
                {
                    _GetRDPUserName.Cancel();
                    _GetRDPUserName = null;
                }

                _RemoteConnectedClientUsername = username;
                _RemoteConnectedClientAddress = clientaddress;
                _RemoteConnectedClientName = clientname;
                _RemoteConnectedClientSessionID = sessionID;

                // Called directly; ShowDialogForUserDescision moves the window onto the UI thread
                // itself.
                ShowDialogForUserDescision(_RemoteConnectedClientAddress, _RemoteConnectedClientName, _RemoteConnectedClientUsername);
            }
        }
        #endregion

        #region Helper
        /// <summary>
        /// Every path that connects without asking the operator goes through here. It first cancels
        /// whatever check is still pending, so a late answer from the other path cannot start a
        /// second step.
        /// </summary>
        void StartRDPSessionIfNoOneIsConnected()
        {
            using (CLogTrace.FunctionEntry(0))
            {
                if (_InitPowerShell != null)
                {
                    _InitPowerShell.Cancel();
                    _InitPowerShell = null;
                }

                if (_SystemReferenceGetTerminalServerStatus != null)
                {
                    ZENNETRA.Portal.PControl.GetTerminalServerStatus.Cancel(ref _SystemReferenceGetTerminalServerStatus);
                }

                if (_GetRDPUserIP != null)
                {
                    _GetRDPUserIP.Cancel();
                    _GetRDPUserIP = null;
                }
                
                if (_GetRDPUserName != null)
                {
                    _GetRDPUserName.Cancel();
                    _GetRDPUserName = null;
                }
                
                _RemoteDesktop.Start(_HostName, _HostAddress, _Username, _Password, _Screen, this);
            }
        }

        /// <summary>
        /// The window receives this object and is shown modally. The operator's choice comes back
        /// through IRDPConnectionWindow_Done.
        /// </summary>
        void ShowDialogForUserDescision(string clientAddress, string clientName, string username)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                ZENNETRA.App.ExecuteOrInvoke(() => {
                var RDPConnectionWindow = new ZENNETRA.RDPConnectionWindow(this);

                RDPConnectionWindow.MachineIPLabel.Content = clientAddress;
                RDPConnectionWindow.MachineNameLabel.Content = String.Format("{0}", clientName);
                RDPConnectionWindow.UserNameLabel.Content = username;
                RDPConnectionWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                RDPConnectionWindow.ShowDialog();
                });
            }
        }
        #endregion

        /// <summary>
        /// A failed portal logoff reports an error to the client and ends the session. If the
        /// session already ended, this only calls Finished.
        /// </summary>
        void ZENNETRA.Portal.PControl.ILogoffTerminalServerSession.Failed(object systemReference, object clientReference)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                if (!finished)
                {
                    _KickRDPUser = null;

                    finished = true;
                    _iRemoteDesktop.Error(_ClientReference);
                    Finished(_sessionId);
                }
                else
                {
                    Finished(_sessionId);
                }
            }
        }

        /// <summary>
        /// A successful logoff frees the host, so the connection starts unless the session has
        /// already ended.
        /// </summary>
        void ZENNETRA.Portal.PControl.ILogoffTerminalServerSession.Success(object systemReference, object clientReference)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                if (!finished)
                {
                    _SystemReferenceLogoffTerminalServerSession = null;
                    _RemoteDesktop.Start(_HostName, _HostAddress, _Username, _Password, _Screen, this);
                }
                else
                {
                    Finished(_sessionId);
                }
            }    
        }
    }
}
