using System;
using System.Collections.Generic;
using System.Net.Sockets; // first sync test
using System.Security.Cryptography.X509Certificates; // Http Post

using System.Collections; // queue
using System.Collections.Specialized; // name value collection
using System.Net.Security; // ssl stream



namespace Cynotor.Ng.Connections.Http.Server
{
    public enum ERequestType { POST, GET, HEAD, UNSUPPORTED } // any get after post for a session is also unsupported
    /// <summary>
    /// HttpUnknown covers any version other than 1.0 and 1.1.
    /// </summary>
    public enum EProtocol { Http1_0, Http1_1, HttpUnknown }

    /// <summary>
    /// reading of http header
    /// </summary>
    public interface HtmlHeader
    {
        ERequestType RequestType { get; }
        EProtocol ProtocolVersion { get; }
        String UrlRequested { get; }
        /// <summary>
        /// Headers maps each name to one value, so a header repeated in the request can keep only
        /// one entry.
        /// </summary>
        Dictionary<string, string> Headers { get; }
    }
}
