using System;
using System.Collections.Generic;
using System.Net.Sockets; // first sync test

using System.Net; // Uri

// Security
using System.Net.Security; // ssl stream
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;


using System.Collections; // queue
using System.Collections.Specialized; // name value collection




namespace Cynotor.Ng.Connections.Http.Server
{
    public interface PostData
    {
        /// <summary>
        /// KeyValues is a Dictionary, so a field name that appears twice in the body keeps only one
        /// value.
        /// </summary>
        Dictionary<string,string> KeyValues { get; }
        byte[] Content { get; }
    }
}
