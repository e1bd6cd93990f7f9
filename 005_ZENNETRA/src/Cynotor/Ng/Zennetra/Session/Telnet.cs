/*
 * Opens a Telnet session through PuttyTelnet as a queued Session. Start pings the host. A
 * successful ping that was not cancelled starts PuttyTelnet with the host and putty location only,
 * with no credentials. The IPuttyTelnet callbacks mark the session finished and call Finished(id)
 * so SessionList can move on. Cancel sets a flag that later callbacks read; it does not stop
 * anything already running.
 */
namespace Cynotor.Ng.Zennetra.Session
{
    using System;
    using System.Net.NetworkInformation;
    using Cynotor.Ng.Connections;
    using Connections = Cynotor.Ng.Connections;
    using Cynotor.Ng.Zennetra;
    using Cynotor.Ng.LogTrace;

    internal class Telnet : Session, Connections.IPing, IPuttyTelnet
    {
        private object _ClientReference;
        private ITelnet _iTelnet;
        public String NameOrIpAddress
        {
            get { return _NameOrIpAddress; }
            set { _NameOrIpAddress = value; }
        }

        private String _NameOrIpAddress;

        public String puttylocation
        {
            get { return _puttylocation; }
            set { _puttylocation = value; }
        }

        private String _puttylocation;

        private Connections.Ping _Ping = new Connections.Ping();
        private PuttyTelnet _PuttyTelnet = new PuttyTelnet();

        private int _sessionId;
        /// <summary>
        /// Read by every callback and never reset; Cancel is the only writer.
        /// </summary>
        private bool _Canceled = false;

        public Telnet(object ClientReference, ITelnet iTelnet)
        {
            _ClientReference = ClientReference;
            _iTelnet = iTelnet;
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
                // The reply is handled asynchronously by the IPing callbacks implemented on this
                // object.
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
                        // A cancelled session stops here and is marked finished without calling
                        // Finished.
                        if (!_Canceled)
                        {
                            _PuttyTelnet.Start(_NameOrIpAddress, _puttylocation, this);
                        }
                        else
                        {
                            finished = true;
                        }
                    }
                    else
                    {
                        // Unreachable is reported to the client whether or not Cancel was called,
                        // and then the slot is freed.
                        finished = true;
                        _iTelnet.Error(_ClientReference, "Unreachable");
                        Finished(_sessionId);
                    }
                }
            }
        }

        /// <summary>
        /// Ping errors matter only for a cancelled session: it is marked finished and the ping is
        /// cancelled.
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
        /// The slot is freed only for a session that was not cancelled; finished is set either way.
        /// </summary>
        void IPuttyTelnet.IPuttyTelnet_Done()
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
        /// Runs without the synchronization lock, sends no error text to the client, and frees the
        /// slot even after Cancel.
        /// </summary>
        void IPuttyTelnet.IPuttyTelnet_Error()
        {
            using (var t = CLogTrace.FunctionEntry(E_TF.E_TF1))
            {
                finished = true;
                Finished(_sessionId);
            }
        }
    }
}
