/*
 * Offers the SSL server operations through one shared instance. Each Start overload creates a new
 * ServerInstance, starts it with its form of endpoint (host and port, port only, or an EndPoint),
 * and hands it back as the opaque systemReference. The caller later passes that reference to
 * Cancel. Certificate lookups go straight to CertificateStore.FindByName.
 */
using System.Security.Cryptography.X509Certificates;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Ssl.Private
{
    class ServerImplementation : Server
    {
        #region Singleton
        /// <summary>
        /// The only instance; the private constructor keeps others from being made.
        /// </summary>
        internal static readonly ServerImplementation Instance = new ServerImplementation();
        private ServerImplementation() {}
        #endregion

        #region Interface
        /// <summary>
        /// Each call creates an independent ServerInstance, so several servers can run at once,
        /// each cancelled through its own reference.
        /// </summary>
        public void Start(IServer interfaceServer, object clientReference, out object systemReference, string serverCertificateNameToUse, string endpoint, int port, DataProtocol dataProtocol, string displayName, System.Collections.Generic.IEnumerable<string> allowThisClientCertificatesOnly)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslServer, this))
            {
                ServerInstance server = new ServerInstance();
                server.Start(endpoint, port, dataProtocol, interfaceServer, clientReference, serverCertificateNameToUse, displayName, allowThisClientCertificatesOnly);
                systemReference = server;
            }
        }
        public void Start(IServer interfaceServer, object clientReference, out object systemReference, string serverCertificateNameToUse, int port, DataProtocol dataProtocol, string displayName, System.Collections.Generic.IEnumerable<string> allowThisClientCertificatesOnly)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslServer, this))
            {
                ServerInstance server = new ServerInstance();
                server.Start(port, dataProtocol, interfaceServer, clientReference, serverCertificateNameToUse, displayName, allowThisClientCertificatesOnly);

                // send this system refernece up to be able to cancel the connection later
                systemReference = server;
            }
        }
        public void Start(IServer interfaceServer, object clientReference, out object systemReference, string serverCertificateNameToUse, System.Net.EndPoint endPoint, DataProtocol dataProtocol, string displayName, System.Collections.Generic.IEnumerable<string> allowThisClientCertificatesOnly)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslServer, this))
            {
                ServerInstance server = new ServerInstance();
                server.Start(endPoint, dataProtocol, interfaceServer, clientReference, serverCertificateNameToUse, displayName, allowThisClientCertificatesOnly);

                // send this system refernece up to be able to cancel the connection later
                systemReference = server;
            }
        }

        /// <summary>
        /// The reference must be one returned by a Start overload; stopConnections is handed to
        /// ServerInstance.Cancel.
        /// </summary>
        public void Cancel(object systemReference, bool stopConnections)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslServer, this))
            {
                (systemReference as ServerInstance).Cancel(stopConnections);
            }
        }
        /// <summary>
        /// Also sets the caller's variable to null, so the same reference cannot be used again by
        /// mistake.
        /// </summary>
        public void Cancel(ref object systemReference, bool stopConnections)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslServer, this))
            {
                Cancel(systemReference, stopConnections);
                systemReference = null;
            }
        }

        /// <summary>
        /// True when FindByName returns a certificate for the name.
        /// </summary>
        public bool CertificateExists(string certificateName)
        {
            return (Private.CertificateStore.FindByName(certificateName) != null);
        }
        #endregion
        
        #region Certificate and secure stream functions
        public X509Certificate2 FetchCertificate(string certificateName)
        {
            return Private.CertificateStore.FindByName(certificateName);
        }
        #endregion
    }
}
