using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;




namespace Cynotor.Ng.Connections.Ssl
{
    /// <summary>
    /// The three Start overloads differ only in how the listening address is given: a port alone, a
    /// host string with a port, or an EndPoint. All share the certificate name rule and the
    /// optional allow-list of client certificates. Cancel leaves stopConnections false unless asked
    /// otherwise.
    /// </summary>
    public interface Server
    {        
        /// <summary>
        /// Start a Server.
        /// </summary>
        /// <param name="serverCertificateNameToUse">Certificate to use as server certificate derived form the issuer name by removing all of the : / - characters and forcing to UPPER case</param>
        void Start(IServer interfaceServer, object clientReference, out object systemReference, String serverCertificateNameToUse, int port, DataProtocol dataProtocol, string displayName = "", IEnumerable<String> allowThisClientCertificatesOnly = null);

        /// <summary>
        /// Start a Server.
        /// </summary>
        /// <param name="serverCertificateNameToUse">Certificate to use as server certificate derived form the issuer name by removing all of the : / - characters and forcing to UPPER case</param>
        void Start(IServer interfaceServer, object clientReference, out object systemReference, String serverCertificateNameToUse, string endpoint, int port, DataProtocol dataProtocol, string displayName = "", IEnumerable<String> allowThisClientCertificatesOnly = null);

        /// <param name="serverCertificateNameToUse">Certificate to use as server certificate derived form the issuer name by removing all of the : / - characters and forcing to UPPER case</param>
        void Start(IServer interfaceServer, object clientReference, out object systemReference, String serverCertificateNameToUse, EndPoint endPoint, DataProtocol dataprotocol, string displayName = "", IEnumerable<String> allowThisClientCertificatesOnly = null);

        /// <summary>
        /// Cancel, if interface is not given by OS already created systemReference.
        /// </summary>
        void Cancel(object systemReference, Boolean stopConnections = false);

        /// <summary>
        /// Cancel, if interface is not given by OS already created systemReference. The systemReference 'll get a zero.
        /// </summary>
        void Cancel(ref object systemReference, Boolean stopConnections = false);
        /// <summary>
        /// A certificate name can be checked here before it is used as serverCertificateNameToUse
        /// in Start.
        /// </summary>
        bool CertificateExists(string certificateName);
        X509Certificate2 FetchCertificate(string certificateName);
    }
}
