/*
 * Carries a VTP client's traffic over an SSL connection to the proxy and reports its state back to
 * the owning VtpPrivate. connect starts an SSL client toward the proxy, and Success or Failed then
 * arrives through Ssl.IClient. Once connected, received bytes and stop events arrive through
 * IConnection. The client handle is held while connecting and the connection handle once
 * connected; reset cancels whichever is set.
 */
using System.Net.Sockets;

namespace Cynotor.Ng.Connections.Vtp
{
    public class SslConnection : Ssl.IClient, IConnection
    {
        private Cynotor.Ng.Connections.Vtp.Private.VtpPrivate context;

        /// <summary>
        /// Handle of the SSL client attempt: set by connect, and cleared when the attempt succeeds,
        /// fails or is cancelled.
        /// </summary>
        private object _systemReferenceClient;
        /// <summary>
        /// Handle of the established SSL connection. Success sets it, and Stopped uses it to
        /// recognise its own connection.
        /// </summary>
        public object SystemReferenceConnection { get; private set; }

        public SslConnection(Cynotor.Ng.Connections.Vtp.Private.VtpPrivate context)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                this.context = context;
                this.SystemReferenceConnection = null;
            }
        }

        public void reset()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                if (_systemReferenceClient != null)
                {
                    cynotor.ng.connections.ssl.client.Cancel(_systemReferenceClient);
                    _systemReferenceClient = null;
                }

                if (SystemReferenceConnection != null)
                {
                    cynotor.ng.connections.ssl.connection.Cancel(SystemReferenceConnection);
                    SystemReferenceConnection = null;
                }
            }
        }

        public void connect(Cynotor.Ng.Connections.Vtp.proxy.VtpSettings.Proxy proxy)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                // Port 443, with the proxy's integer address converted to text. Raw framing has a
                // header size of 0, so bytes pass through without a length header.
                cynotor.ng.connections.ssl.client.Start(this, null, out _systemReferenceClient, Cynotor.Ng.Connections.Vtp.Private.IpAddress.IntToString(proxy.Address), 443, DataProtocol.Raw, true, "", "");
            }
        }

        // Cynotor.Ng.Connections.Ssl.IClient
        public void disconnect(bool SignalState)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                // Cancels any pending attempt or open connection before telling the context,
                // passing SignalState through.
                reset();
                context.sslDisconnected(SignalState);
            }
        }

        void Ssl.IClient.Success(object systemReferenceClient, object clientReferenceClient, object systemReferenceConnection, out IConnection interFace, ref object clientReferenceConnection)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                // The attempt has finished, so only the connection handle is kept.
                _systemReferenceClient = null;
                SystemReferenceConnection = systemReferenceConnection;
                interFace = this;
                context.sslConnected();
            }
        }

        void Ssl.IClient.Failed(object systemReferenceClient, object clientReferenceClient, string description)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                _systemReferenceClient = null;
                context.sslDisconnected(true);
            }
        }

        // Cynotor.Ng.Connections.IConnection
        void IConnection.Data(object SystemReference, object ClientReference, byte[] Data, int Offset, int Count)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                context.sslData(Data, Count);
            }
        }

        void IConnection.Stopped(object systemReference, object ClientReference, bool bAbnormal, string abnormalReason)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                // Only a stop of the current connection is reported. A stop from a connection
                // already replaced or cleared by reset is ignored.
                if (systemReference == SystemReferenceConnection)
                {
                    SystemReferenceConnection = null;
                    context.sslDisconnected(true);
                }
            }
        }
    }
}
