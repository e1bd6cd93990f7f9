using System;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;




namespace Cynotor.Ng.Connections.Ssl
{
    public interface Client
    {
        /// <summary>
        /// allowUntrustedServerCertificate has no default and must be given. displayName and
        /// useClientCertificateWithName default to empty strings. The outcome goes to IClient
        /// Success or Failed.
        /// </summary>
        void Start(IClient interfaceClient, object clientReference, out object systemReference, string endpoint, int port, DataProtocol dataProtocol, Boolean allowUntrustedServerCertificate, string displayName = "", String useClientCertificateWithName = "");
        /// <summary>
        /// Cancel, if interface is not given by OS already created systemreference
        /// </summary>
        void Cancel(object systemReference);

        /// <summary>
        /// Cancel, if interface is not given by OS already created systemReference. The systemReference 'll get a zero.
        /// </summary>
        void Cancel(ref object systemReference);
    }
}
