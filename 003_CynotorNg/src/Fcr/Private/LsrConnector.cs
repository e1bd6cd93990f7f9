/*
 * Keeps a TCP client link to an LSR endpoint open and reports its traffic and state to an
 * ILsrConnector callback. Start asks the client layer to connect. Success stores the connection
 * reference that Write needs, while Failed and Stopped both arm a 10-second timer whose expiry
 * starts a new connect attempt. The three system-reference fields are the shared state: each is
 * set by the call that hands it out and cleared when that object finishes, so Cancel acts only on
 * what is still live.
 */
using System.Net;
using Cynotor.Ng.Connections;
using Cynotor.Ng.Connections.Tcp;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.TimersV2;

namespace Cynotor.Ng.Fcr.Private
{
    internal class LsrConnector : ITimers, IConnection, IClient
    {
        /// <summary>
        /// Callback target for connect, disconnect and received-data events; when it is null, those
        /// notifications are skipped.
        /// </summary>
        private ILsrConnector _itf = null;
        /// <summary>
        /// Loopback address used when no remote address is configured.
        /// </summary>
        private byte[] IpLsrAddress = new byte[] { 127, 0, 0, 1 };
        private IPEndPoint _LsrEndPoint = null;
        private const int IpLsrPort = 10300;

        private object _systemReferenceTimer = null;
        private object _systemReferenceClient = null;
        private object _systemReferenceConnection = null;

        /// <summary>
        /// Delay in milliseconds before retrying after a failed connect or a lost connection.
        /// </summary>
        private const int RetryTimeout = 10000;

        public LsrConnector(ILsrConnector itf)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Fcr))
            {
                IPAddress iPAddress = (cynotor.InitParameters.RemoteLSRAddress != null) ? cynotor.InitParameters.RemoteLSRAddress : new IPAddress(IpLsrAddress);
                int port = (cynotor.InitParameters.RemoteLSRPort != null) ? cynotor.InitParameters.RemoteLSRPort.Value : IpLsrPort;
                
                _LsrEndPoint = new IPEndPoint(iPAddress, port);

                _itf = itf;
            }
        }

        public void Start()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Fcr))
            {
                cynotor.ng.connections.tcp.client.Start(this, null, out _systemReferenceClient, _LsrEndPoint.Address.ToString(), _LsrEndPoint.Port, DataProtocol.Cynotor, "Lsr");
            }
        }

        /// <summary>
        /// Cancels the pending retry timer, the open connection and any connect attempt in
        /// progress, each only if its reference is non-null, passing each field by ref.
        /// </summary>
        public void Cancel()
        {
            if (_systemReferenceTimer != null)
            {
                cynotor.ng.timersv2.Cancel(ref _systemReferenceTimer);
            }

            if (_systemReferenceConnection != null)
            {
                cynotor.ng.connections.tcp.connection.Cancel(ref _systemReferenceConnection);
            }

            if (_systemReferenceClient != null)
            {
                cynotor.ng.connections.tcp.client.Cancel(ref _systemReferenceClient);
            }
        }

        /// <summary>
        /// Returns false without sending when no connection is established, for example while a
        /// retry timer is pending; the send runs under the shared synchronization lock.
        /// </summary>
        public bool Write(byte[] buf, int iLen)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Fcr))
                {
                    if (_systemReferenceConnection == null)
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Not connected, failed sending {{{0}}}bytes", iLen);
                        return false;
                    }
                    cynotor.ng.connections.tcp.connection.Send(_systemReferenceConnection, buf, 0, iLen);
                    cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Successfully written {{{0}}}bytes", iLen);
                    return true;
                }
            }
        }

        #region ITimers Members

        void ITimers.Expired(object SystemReference, object ClientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Fcr))
            {
                // The timer has fired, so its reference is cleared before the new attempt, and a
                // later Cancel will not cancel it again.
                _systemReferenceTimer = null;

                cynotor.ng.connections.tcp.client.Start(this, null, out _systemReferenceClient, _LsrEndPoint.Address.ToString(), _LsrEndPoint.Port, DataProtocol.Cynotor, "Lsr");
            }
        }

        #endregion

        #region IClient Members

        void IClient.Success(object systemReferenceClient, object clientReferenceClient, object systemReferenceConnection, out IConnection interfaceConnection, ref object clientReferenceConnection)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Fcr))
            {
                // The connect attempt is finished; clearing its reference keeps Cancel from
                // cancelling it.
                _systemReferenceClient = null;

                // Registers this object as the connection's handler, so Data and Stopped are
                // delivered here.
                interfaceConnection = this;
                _systemReferenceConnection = systemReferenceConnection;

                cynotor.ng.logtrace.Log("LSR connection established");

                if (_itf != null)
                {
                    _itf.Connected();
                }
            }
        }

        void IClient.Failed(object systemReferenceClient, object clientReferenceClient, string description)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Fcr))
            {
                _systemReferenceClient = null;

                cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Retry connecting to local LSR (start timer)");
                
                // Schedules Expired after RetryTimeout, which starts the next connect attempt, so
                // retries repeat with no limit while attempts keep failing.
                cynotor.ng.timersv2.Start(RetryTimeout, this, null, out _systemReferenceTimer);
            }
        }

        #endregion

        #region IConnection Members

        void IConnection.Data(object systemReference, object clientReference, byte[] data, int offset, int count)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Fcr))
            {
                if (_itf != null)
                {
                    // Received bytes are passed on unchanged, together with their offset and
                    // count.
                    _itf.RxdData(data, offset, count);
                }
            }
        }

        void IConnection.Stopped(object systemReference, object clientReference, bool bAbnormal, string abnormalReason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Fcr))
            {
                if (_itf != null)
                {
                    // The callback runs before the connection reference is cleared below.
                    _itf.Disconnected();
                }

                _systemReferenceConnection = null;

                cynotor.ng.logtrace.Log("LSR connection lost");
                cynotor.ng.logtrace.FwTrace(Activity.Fcr, "Start reconnect timer");

                // Uses the same retry path as a failed connect; bAbnormal is not consulted, so
                // both normal and abnormal stops lead to a reconnect.
                cynotor.ng.timersv2.Start(RetryTimeout, this, null, out _systemReferenceTimer);
            }
        }

        #endregion
    }
}
