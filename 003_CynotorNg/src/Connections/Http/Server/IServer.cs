using System.Net.Sockets; // first sync test
using System.Security.Cryptography.X509Certificates; // Http Post

using System.Collections; // queue
using System.Collections.Specialized; // name value collection
using Cynotor.Ng.ConfigurationV2;
using System.Net.Security; // ssl stream

namespace Cynotor.Ng.Connections.Http.Server
{
    public interface IServer
    {
        /// <summary>
        /// Pass systemReferenceRequest to Server.Respond or Server.QueryEndPoint for this request.
        /// </summary>
        void IServerRequest(object systemReferenceServer, object clientReference, object systemReferenceRequest, Request request);
    }
}
