/*
 * Pings an endpoint and retries each failure until the retry count runs out, reporting through
 * IPingV2. The static Start creates an instance, sends the first ping with clientReference as the
 * user token, and returns the instance through systemReference as a handle for Cancel. Every
 * completion passes the same token along to the callbacks and to the next send. Cancel clears
 * _Interface, so a completion that arrives afterwards only traces "Canceled".
 */
using System;
using System.Net.NetworkInformation;

namespace Cynotor.Ng.Connections
{
    internal class PingV2
    {
        private IPingV2 _Interface;
        private System.Net.NetworkInformation.Ping _Ping = new System.Net.NetworkInformation.Ping();
        private string _Endpoint;
        private int _MaxRetries;

        public static void Start(IPingV2 itf, Object clientReference, out Object systemReference, string endpoint, int maxRetries)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry())
            {
                PingV2 pings = new PingV2();
                pings._Interface = itf;
                pings._Endpoint = endpoint;
                pings._MaxRetries = maxRetries;
                pings._Ping.PingCompleted += new System.Net.NetworkInformation.PingCompletedEventHandler(pings._Ping_PingCompleted);
                pings.SendPingMessage(clientReference);
                // The instance goes back to the caller only as an object, and Cancel casts it back
                // to reach it.
                systemReference = pings;
            }
        }

        public static void Cancel(ref Object systemReference)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry())
            {
                PingV2 pings = systemReference as PingV2;
                // Cancel expects the handle returned by Start: any other object makes the cast
                // yield null and the next line throw.
                pings._Ping.SendAsyncCancel();
                pings._Interface = null;
            }
        }

        void _Ping_PingCompleted(object sender, System.Net.NetworkInformation.PingCompletedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, this))
                {
                    if (_Interface == null)
                    {
                        cynotor.ng.logtrace.Trace(0, "Canceled");
                        return;
                    }

                    // On success the retry count is not touched and no further ping is sent.
                    if (e.Reply != null && e.Reply.Status == IPStatus.Success)
                    {
                        _Interface.IPing_Success(this, e.UserState, e);
                        return;
                    }
                    else
                    {
                        // With maxRetries 3, the third failure calls IPing_Error. A start value of
                        // 0 or below moves away from 0, so failed pings keep being resent.
                        if (--_MaxRetries == 0)
                        {
                            _Interface.IPing_Error(this, e.UserState);
                            return;
                        }
                    }
                    SendPingMessage(e.UserState);                   
                }
            }
        }

        private void SendPingMessage(Object clientReference)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, this))
            {
                _Ping.SendAsync(_Endpoint, 1000, clientReference);
            }
        }
    }
}
