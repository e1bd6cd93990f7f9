/*
 * Runs one remote PowerShell action as a queued Session. Start pings the host first. A successful
 * ping that was not cancelled hands the host, username and password to
 * Connections.SinglePowerShell, which reports back through ISinglePowerShell. The finished flag
 * and Finished(id) tell SessionList when this slot is free. Cancel only sets a flag that later
 * callbacks read, so a launch in flight runs to its end.
 */
namespace Cynotor.Ng.Zennetra.Session
{
    using System;
    using System.Net.NetworkInformation;
    using Cynotor.Ng.Connections;
    using Connections = Cynotor.Ng.Connections;
    using Cynotor.Ng.Zennetra;
    using Cynotor.Ng.LogTrace;

    internal class SinglePowerShell : Session, Connections.IPing, Connections.ISinglePowerShell
    {
        private object _ClientReference;
        private ISinglePowerShell _iSinglePowerShell;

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

        private Connections.Ping _Ping = new Connections.Ping();
        private Connections.SinglePowerShell _SinglePowerShell = new Connections.SinglePowerShell();

        private int _sessionId;
        /// <summary>
        /// Set only by Cancel; the callbacks use it to skip the next step or the list notification.
        /// </summary>
        private bool _Canceled = false;

        public SinglePowerShell(object ClientReference, ISinglePowerShell iSinglePowerShell)
        {
            _ClientReference = ClientReference;
            _iSinglePowerShell = iSinglePowerShell;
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
                Console.WriteLine("Console:" + _NameOrIpAddress + "|Pinging|" + _sessionId);
                // Results arrive asynchronously through the IPing callbacks below, with this
                // object as the receiver.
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
                        // The PowerShell step starts only while not cancelled; otherwise the
                        // session is just marked finished, and Finished is not called.
                        if (!_Canceled)
                        {
                            _SinglePowerShell.Start(_NameOrIpAddress, _username, _password, this);
                        }
                        else
                        {
                            finished = true;
                        }
                    }
                    else
                    {
                        // An unreachable host is reported as "Unreachable" even after Cancel, and
                        // the slot is then freed.
                        finished = true;
                        _iSinglePowerShell.Error(_ClientReference, "Unreachable");
                        Finished(_sessionId);
                    }
                }
            }
        }

        /// <summary>
        /// Errors are ignored unless the session was cancelled; then the session is marked finished
        /// and the ping is cancelled.
        /// </summary>
        void Connections.IPing.IPing_Error()
        {
            if (!_Canceled)
                return;
            finished = true;
            _Ping.Cancel();
        }

        /// <summary>
        /// Does nothing and, unlike the other callbacks here, takes no lock.
        /// </summary>
        void Connections.IPing.IPing_Status(PingCompletedEventArgs e)
        {
            using (var t = CLogTrace.FunctionEntry(E_TF.E_TF1))
            {
                ;
            }
        }

        /// <summary>
        /// Completion always marks the session finished, but frees the slot only when it was not
        /// cancelled.
        /// </summary>
        void Connections.ISinglePowerShell.ISinglePowerShell_Done()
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
        /// Sets finished, reports the error to the client and calls Finished.
        /// </summary>
        void Connections.ISinglePowerShell.ISinglePowerShell_Error()
        {
            // Unlike the done path, this one ignores _Canceled and reports the error even after
            // Cancel.
            lock (cynotor.ng.synchronization)
            {
                using (var t = CLogTrace.FunctionEntry(E_TF.E_TF1))
                {
                    finished = true;
                    _iSinglePowerShell.Error(_ClientReference, "PowerShell error");
                    Finished(_sessionId);
                }
            }
        }
    }
}
