/*
 * Keeps an outgoing TCP connection from a Portal to one fixed endpoint and retries on a 10000
 * timer whenever a connect attempt fails or an established connection stops. The constructor makes
 * the first attempt. The connections library then reports back through Success or Failed, and
 * later through Data and Stopped. The timer library calls Expired, which starts the next attempt,
 * so the class runs a connect, connected, stopped or failed, wait, reconnect cycle until Cancel is
 * called. Each successful connection gets its own Instance, registered with the portal as
 * unidentified, and that Instance returns as clientReference in the connection's callbacks.
 */
using Cynotor.Ng.Connections;
using Cynotor.Ng.Connections.Tcp;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.TimersV2;

namespace Cynotor.Ng.PortalV2.Private
{
    internal class NonConfiguredTcpClient : IClient, IConnection, ITimers
    {
        #region Members
        private Portal _Portal;
        private string _Endpoint;
        private int _EndpointPort;

        /// <summary>
        /// Handles for the pending retry timer, the pending connect attempt and the live
        /// connection. Each is set by its Start call or callback and nulled when its callback or
        /// Cancel ends it.
        /// </summary>
        private object _SystemReferenceTimer;
        private object _SystemReferenceTcpClient;
        private object _SystemReferenceConnection;

        #endregion


        #region Public Methods

        /// <summary>
        /// connectionName is used only for this first attempt; reconnects started from Expired pass
        /// an empty name.
        /// </summary>
        public NonConfiguredTcpClient(Portal portal, string endpoint, int endpointPort, string connectionName)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                _Portal = portal;
                _Endpoint = endpoint;
                _EndpointPort = endpointPort;

                // Start a new TCP client connection
                cynotor.ng.connections.tcp.client.Start(this, null, out _SystemReferenceTcpClient, _Endpoint, _EndpointPort, DataProtocol.Cynotor, connectionName);
            }
        }

        /// <summary>
        /// Releases whichever handles are still held and nulls each one, so a second Cancel call
        /// does nothing more.
        /// </summary>
        public void Cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                if (_SystemReferenceTcpClient != null)
                {
                    cynotor.ng.connections.tcp.client.Cancel(_SystemReferenceTcpClient);
                    _SystemReferenceTcpClient = null;
                }

                if (_SystemReferenceConnection != null)
                {
                    cynotor.ng.connections.tcp.connection.Cancel(_SystemReferenceConnection);
                    _SystemReferenceConnection = null;
                }

                if (_SystemReferenceTimer != null)
                {
                    cynotor.ng.timersv2.Cancel(_SystemReferenceTimer);
                    _SystemReferenceTimer = null;
                }
            }
        }

        #endregion


        #region IClient Members

        void IClient.Success(object systemReferenceClient, object clientReferenceClient, object systemReferenceConnection, out IConnection interfaceConnection, ref object clientReferenceConnection)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                // The attempt has turned into a connection, so only the connection handle is kept,
                // and Cancel will close that rather than the finished attempt.
                _SystemReferenceTcpClient = null;
                _SystemReferenceConnection = systemReferenceConnection;

                // Create an instance associated with the new connection
                // and add it to the list of unidentified instances
                Instance instance = new Instance(systemReferenceConnection, null, _Portal.m_eLocalState, _Portal.m_sLocalInstanceSpecifier, false);
                _Portal.m_lstUnidentifiedInstances.Add(instance);

                // Returning this routes the new connection's Data and Stopped callbacks here, and
                // the Instance set as clientReferenceConnection is what they receive as
                // clientReference.
                interfaceConnection = this;
                clientReferenceConnection = instance;
            }
        }

        void IClient.Failed(object systemReferenceClient, object clientReferenceSender, string description)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "_Endpoint  ", _Endpoint);
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "SocketError", description);

                // The attempt is over; Expired will start a new one when this timer fires.
                _SystemReferenceTcpClient = null;
                cynotor.ng.timersv2.Start(10000, this, null, out _SystemReferenceTimer);
            }
        }

        #endregion


        #region IConnection Members

        void IConnection.Data(object systemReference, object clientReference, byte[] Data, int Offset, int Count)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                Instance instance = clientReference as Instance;

                // Deliver data to portal
                _Portal.DataReceived(instance, Data, Offset, Count);
            }
        }

        void IConnection.Stopped(object systemReference, object clientReference, bool bAbnormal, string abnormalReason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                // Cleared first so that a later Cancel does not try to close a connection that has
                // already stopped.
                _SystemReferenceConnection = null;

                cynotor.ng.logtrace.FwTrace(Activity.Portal, "EndPoint     = {0}", cynotor.ng.connections.tcp.connection.RemoteEndPoint(systemReference));

                // A direct cast, so a clientReference that is not an Instance throws
                // InvalidCastException here.
                Instance instance = (Instance)clientReference;

                // Identified instances must be be notified that they are no longer active,
                // whereas unidentified instances just need to be removed from the list of unidentified instances
                if (instance.m_bIdentified)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "ComputerName = {0}", instance.RemoteComputerName);
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "Application  = {0}[{1}]", instance.RemoteApplicationName, instance.RemoteInstance);

                    instance.OnConnectionClosed();
                }
                else
                {
                    _Portal.m_lstUnidentifiedInstances.Remove(instance);

                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "Instance was not yet identified");
                }

                // Runs for identified and unidentified instances alike, after the portal list or
                // the instance itself has been updated.
                instance.CleanUp();

                // Try to restart the connection
                cynotor.ng.timersv2.Start(10000, this, null, out _SystemReferenceTimer);
            }
        }

        #endregion


        #region ITimers Members

        void ITimers.Expired(object SystemReference, object ClientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                // Attempt to reconnect to the server after the timeout
                _SystemReferenceTimer = null;
                // Its result arrives again through Success or Failed, which keeps the retry cycle
                // going.
                cynotor.ng.connections.tcp.client.Start(this, null, out _SystemReferenceTcpClient, _Endpoint, _EndpointPort, DataProtocol.Cynotor, "");
            }
        }

        #endregion
    }
}
