/*
 * Launches WinSCP for a host as a queued Session. Start pings the host. A successful ping that was
 * not cancelled passes the host, username, password and program location to Connections.WinSCP.
 * The IWinSCP callbacks set finished and call Finished(id) so SessionList can start the next
 * queued session. Cancel sets a flag that later callbacks check; an open transfer window is not
 * closed by it.
 */
namespace Cynotor.Ng.Zennetra.Session
{
    using System;
    using System.Net.NetworkInformation;
    using Cynotor.Ng.Connections;
    using Connections = Cynotor.Ng.Connections;
    using Cynotor.Ng.Zennetra;
    using Cynotor.Ng.LogTrace;

    internal class WinSCP : Session, Connections.IPing, Connections.IWinSCP
    {
        private readonly Object _ClientReference;
        private readonly IWinSCP _iWinSCP;

        public String NameOrIpAddress
        {
            get { return _NameOrIpAddress; }
            set { _NameOrIpAddress = value; }
        }

        private String _NameOrIpAddress;

        public String username
        {
            get { return _username; }
            set { _username = value; }
        }

        private String _username;

        public String password
        {
            get { return _password; }
            set { _password = value; }
        }

        private String _password;
        
        /// <summary>
        /// Backed by _vnclocation, which IPing_Done passes as the program location to
        /// Connections.WinSCP.Start.
        /// </summary>
        public String winscplocation
        {
            get { return _vnclocation; }
            set { _vnclocation = value; }
        }

        private String _vnclocation;

        private readonly Connections.Ping _Ping = new Connections.Ping();
        private readonly Connections.WinSCP _WinSCP = new Connections.WinSCP();

        private int _sessionId;
        /// <summary>
        /// Set once by Cancel; read when the ping or launch completes.
        /// </summary>
        private bool _Canceled = false;

        public WinSCP(object ClientReference, IWinSCP iWinSCP)
        {
            _ClientReference = ClientReference;
            _iWinSCP = iWinSCP;
        }

        protected override void Start(int id)
        {
            start(id);
        }

        private void start(int id)
        {
            _sessionId = id;
            using (var t = CLogTrace.FunctionEntry(E_TF.E_TF1))
            {
                // The host must already be set; the outcome arrives through the IPing callbacks on
                // this object.
                _Ping.Start(NameOrIpAddress, 5, this);
            }
        }

        public override void Cancel()
        {
            _Canceled = true;
        }

        void Connections.IPing.IPing_Done(bool Success, PingCompletedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (var t = CLogTrace.FunctionEntry(E_TF.E_TF1))
                {
                    if (Success)
                    {
                        // A cancelled session does not launch WinSCP; it is only marked finished,
                        // and the list is not notified.
                        if (!_Canceled)
                        {
                            _WinSCP.Start(_NameOrIpAddress, _username, _password, _vnclocation, this);
                        }
                        else
                        {
                            finished = true;
                        }
                    }
                    else
                    {
                        // The client hears "Unreachable" even after Cancel, then the slot is
                        // freed.
                        finished = true;
                        _iWinSCP.Error(_ClientReference, "Unreachable");
                        Finished(_sessionId);
                    }
                }
            }
        }

        /// <summary>
        /// Only a cancelled session reacts: it is marked finished and the ping is cancelled.
        /// </summary>
        void Connections.IPing.IPing_Error()
        {
            if (!_Canceled)
                return;
            finished = true;
            _Ping.Cancel();
        }

        void Connections.IPing.IPing_Status(PingCompletedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (var t = CLogTrace.FunctionEntry(E_TF.E_TF1))
                {
                    ;
                }
            }
        }

        /// <summary>
        /// Completion sets finished and, unless cancelled, frees the list slot.
        /// </summary>
        void Connections.IWinSCP.IWinSCP_Done()
        {
            lock (cynotor.ng.synchronization)
            {
                using (var t = CLogTrace.FunctionEntry(E_TF.E_TF1))
                {
                    finished = true;
                    if (!_Canceled)
                    {
                        Finished(_sessionId);
                    }
                }
            }
        }

        /// <summary>
        /// Errors free the slot regardless of Cancel and report no text to the client.
        /// </summary>
        void Connections.IWinSCP.IWinSCP_Error()
        {
            lock (cynotor.ng.synchronization)
            {
                using (var t = CLogTrace.FunctionEntry(E_TF.E_TF1))
                {
                    finished = true;
                    Finished(_sessionId);
                }
            }
        }
    }
}
