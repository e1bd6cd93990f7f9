/*
 * Opens a TightVNC viewer as a queued Session. Start pings the host. A successful ping that was
 * not cancelled starts TightVNC with the host, password and viewer location. The ITightVNC
 * callbacks set finished and call Finished(id) so SessionList can free the slot. The client
 * reference, callback and helpers are readonly, set at construction. Cancel only raises a flag.
 */
namespace Cynotor.Ng.Zennetra.Session
{
    using System;
    using System.Net.NetworkInformation;
    using Cynotor.Ng.Connections;
    using Connections = Cynotor.Ng.Connections;
    using Cynotor.Ng.Zennetra;
    using Cynotor.Ng.LogTrace;

    internal class VNC : Session, Connections.IPing, ITightVNC
    {
        private readonly Object _ClientReference;
        private readonly IVNC _iVNC;
        public String NameOrIpAddress { get; set; }
        public String password { get; set; }
        public String vnclocation { get; set; }

        private readonly Connections.Ping _Ping = new Connections.Ping();
        private readonly TightVNC _TightVNC = new TightVNC();

        private int _sessionId;
        /// <summary>
        /// Written by Cancel alone and checked by the ping and done callbacks.
        /// </summary>
        private bool _Canceled = false;

        public VNC(object ClientReference, IVNC iVNC)
        {
            _ClientReference = ClientReference;
            _iVNC = iVNC;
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
                // NameOrIpAddress must be set before the list starts this session; the reply comes
                // back through IPing.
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
                        // After Cancel a successful ping only marks the session finished, without
                        // calling Finished.
                        if (!_Canceled)
                        {
                            _TightVNC.Start(NameOrIpAddress, password, vnclocation, this);
                        }
                        else
                        {
                            finished = true;
                        }
                    }
                    else
                    {
                        // Unreachable is always reported, even after Cancel, and the slot is
                        // freed.
                        finished = true;
                        _iVNC.Error(_ClientReference, "Unreachable");
                        Finished(_sessionId);
                    }
                }
            }
        }

        /// <summary>
        /// Ignored unless cancelled; a cancelled session is marked finished and the ping is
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
        /// Finished is called only when not cancelled, though the flag is set in both cases.
        /// </summary>
        void ITightVNC.ITightVNC_Done()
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
        /// The error path frees the slot even after Cancel and passes no error to the client.
        /// </summary>
        void ITightVNC.ITightVNC_Error()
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
