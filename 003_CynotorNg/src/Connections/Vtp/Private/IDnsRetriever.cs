/*
 * Outcome of a proxy retrieval by this retriever: the proxy as text on success, or an error
 * description, each with system and client references.
 */
using System.Net.Sockets;
using System.Net.Cache;
using System.Web;

using Cynotor.Ng.Connections.Vtp.proxy; // IRestServer

namespace Cynotor.Ng.Connections.Vtp.Private
{
    public interface IDnsRetriever
    {        
        void Success(object systemReference, object clientReference,string proxy);
        void Error(object systemReference, object clientReference, string description);        
    }    
}
