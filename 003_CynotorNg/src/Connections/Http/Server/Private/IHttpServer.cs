using System.Net.Sockets; // first sync test
using System.Security.Cryptography.X509Certificates; // Http Post

using System.Collections; // queue
using System.Collections.Specialized; // name value collection
using System.Net.Security; // ssl stream

namespace Cynotor.Ng.Connections.Http.Server.Private
{
    /// <summary>
    /// Receives each parsed request together with its system reference and the caller's client
    /// reference.
    /// </summary>
    public interface IHttpServer
    {
        void IHttpServerRequestReceived(object systemReferenceRequest, object clientReference, Request reader);
    }

}
