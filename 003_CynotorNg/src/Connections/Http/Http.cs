using System;
using System.Net.Sockets; // first sync test

using System.Net; // Uri
using System.Net.Security;

using System.Security.Cryptography.X509Certificates; // Http Post

using System.Collections; // queue



using System.Collections.Specialized; // name value collection

namespace Cynotor.Ng.Connections.Http
{
    /// <summary>
    /// Entry point that exposes the client and server halves of the HTTP support.
    /// </summary>
    public interface Http
    {
        Cynotor.Ng.Connections.Http.Client.Client client { get; }
        Cynotor.Ng.Connections.Http.Server.Server server { get; }
    }
}
