/*
 * Accepts incoming TCP connections for a Portal on one fixed address and port, and gives each
 * accepted connection its own unidentified Instance. The constructor only builds the endpoint;
 * Start opens the listener. After that, the connections library calls Connected for each new
 * connection, and Data and Stopped for that connection's traffic and end. The one server object is
 * the IConnection for every connection, and the per-connection Instance passed back from Connected
 * is what tells the callbacks apart. A stopped connection is cleaned up but never re-established
 * from this side.
 */
using System.Net;
using Cynotor.Ng.Connections;
using Cynotor.Ng.Connections.Tcp;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.PortalV2.Private
{
    internal class NonConfiguredTcpServer : IServer, IConnection
    {
        #region Members
        private readonly Portal Portal;
        private readonly EndPoint ListenEndPoint;
        private readonly string ConnectionName;

        /// <summary>
        /// Listener handle filled in by Start and passed by ref to the server Cancel.
        /// </summary>
        private object SystemReferenceServer;
        #endregion

        #region Public Methods

        public NonConfiguredTcpServer(Portal Portal, int ListenPort, string ListenAddress, string ConnectionName)
        {
            this.Portal = Portal;
            this.ConnectionName = ConnectionName;

            ListenEndPoint = new IPEndPoint(IPAddress.Parse(ListenAddress), ListenPort);
        }

        public void Start()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                // Start the server listening
                cynotor.ng.connections.tcp.server.Start(this, null, out SystemReferenceServer, ListenEndPoint, DataProtocol.Cynotor, ConnectionName);
            }
        }

        /// <summary>
        /// Only the listener is cancelled; connections already accepted still report through
        /// Stopped.
        /// </summary>
        public void Cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                // No need to cancel timer here because server
                // is never configured to use one
                if (SystemReferenceServer != null)
                {
                    cynotor.ng.connections.tcp.server.Cancel(ref SystemReferenceServer, false);
                }
            }
        }
        #endregion


        #region IServer Members

        /// <summary>
        /// Each accepted connection starts unidentified; it leaves the portal list either in
        /// Stopped or through code elsewhere that identifies it.
        /// </summary>
        void IServer.Connected(object systemReferenceServer, object clientReferenceServer, object systemReferenceConnection, out IConnection interfaceConnection, ref object clientReferenceConnection)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                // Create an instance associated with the new connection
                // and add it to the list of unidentified instances
                Instance instance = new Instance(systemReferenceConnection, null, Portal.m_eLocalState, Portal.m_sLocalInstanceSpecifier, false);
                Portal.m_lstUnidentifiedInstances.Add(instance);

                // Routes this connection's Data and Stopped callbacks to this object, with the new
                // Instance as their clientReference.
                interfaceConnection = this;
                clientReferenceConnection = instance;
            }
        }

        #endregion


        #region IConnection Members

        void IConnection.Data(object systemReference, object clientReference, byte[] data, int offset, int count)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                Instance instance = clientReference as Instance;
                // Deliver data to the portal
                Portal.DataReceived(instance, data, offset, count);
            }
        }

        void IConnection.Stopped(object systemReference, object clientReference, bool bAbnormal, string abnormalReason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTrace(Activity.Portal, "EndPoint     = {0}", cynotor.ng.connections.tcp.connection.RemoteEndPoint(systemReference));

                // clientReference must be the Instance set in Connected; otherwise instance is
                // null and the next line throws NullReferenceException.
                Instance instance = clientReference as Instance;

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
                    Portal.m_lstUnidentifiedInstances.Remove(instance);
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "Instance was not yet identified");
                }

                // No timer is started here, unlike the client side; new connections arrive only
                // through Connected.
                instance.CleanUp();
            }
        }
        #endregion
    }
}
