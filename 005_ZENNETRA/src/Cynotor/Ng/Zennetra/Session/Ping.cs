/*
 * Runs one ping for a session and passes its progress and result to a client callback. Start
 * stores the session id, reports an initial status and hands the host and retry limit to a
 * Connections.Ping, with this object as its callback. Interim replies come back through
 * IPing_Status, the result through IPing_Done and a failure through IPing_Error. IPing_Done runs
 * under the shared synchronization lock and forwards the round-trip time or an error, unless
 * Cancel ran first. Set NameOrIpAddress and MaxRetries before Start.
 */
using System.Net.NetworkInformation;

using Cynotor.Ng.Connections;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Zennetra.Session
{
    class Ping : Session, Cynotor.Ng.Connections.IPing
    {
        /// <summary>
        /// Opaque value handed back unchanged on every client callback.
        /// </summary>
        object _ClientReference;
        IPing _iPing;

        Cynotor.Ng.Connections.Ping _Ping = new Cynotor.Ng.Connections.Ping();

        public string NameOrIpAddress { get { return _NameOrIpAddress; } set { _NameOrIpAddress = value; } }
        string _NameOrIpAddress;

        /// <summary>
        /// Write-only, so it stays 0 if nothing sets it before Start.
        /// </summary>
        public int MaxRetries { set { _MaxRetries =value; }}
        int _MaxRetries;

        int _sessionId;

        /// <summary>
        /// Set by Cancel so that a result arriving later is not reported to the client.
        /// </summary>
        bool _Canceled;

        public Ping(object ClientReference, IPing iPing)
        {
            _ClientReference = ClientReference;
            _iPing = iPing;
        }

        #region Overrides
        protected override void Start(int id)
        {
            start(id);
        }

        void start(int id)
        {
            _sessionId = id;
            using (CLogTrace.FunctionEntry(0, _NameOrIpAddress))
            {
                _iPing.Status(_ClientReference, "Pinging..");
                // Passing this makes the pinger report back through the explicit IPing methods
                // below.
                _Ping.Start(NameOrIpAddress, _MaxRetries, this);
            }
        }

        public override void Cancel()
        {
            _Canceled = true;
            _Ping.Cancel();
            // Cancel does not call Finished. A later IPing_Done only sets finished.
            _iPing.Status(_ClientReference, "Cancelled");
        }
        #endregion

        #region IPing
        void Cynotor.Ng.Connections.IPing.IPing_Done(bool Success, PingCompletedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(0, _NameOrIpAddress))
                {
                    // When cancelled, the client gets no result callback and Finished is not
                    // called.
                    if (_Canceled == false)
                    {
                        if (Success == true)
                        {
                            // PingReply.RoundtripTime is in milliseconds and is sent as text.
                            _iPing.Success(_ClientReference, e.Reply.RoundtripTime.ToString());
                        }
                        else
                        {
                            _iPing.Error(_ClientReference);
                        }

                        Finished(_sessionId);
                        finished = true;
                    }
                    else
                    {
                        finished = true;
                    }
                }
            }
        }

        void Cynotor.Ng.Connections.IPing.IPing_Error()
        {
            // Marks the session finished without telling the client and without calling Finished.
            finished = true;
        }

        void Cynotor.Ng.Connections.IPing.IPing_Status(PingCompletedEventArgs e)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                // A missing reply, or any status other than Success, shows a generic progress
                // text.
                if (e.Reply != null)
                {
                    if (e.Reply.Status == IPStatus.Success)
                    {
                        _iPing.Status(_ClientReference, "ping:" + e.Reply.RoundtripTime);
                    }
                    else
                    {
                        _iPing.Status(_ClientReference, "Pinging...");
                    }
                }
                else
                {
                    _iPing.Status(_ClientReference, "Pinging...");
                }
            }
        }
        #endregion
    }
}
