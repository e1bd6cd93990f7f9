/*
 * Outcome of a proxy retrieval by this retriever: a VtpSettings.Proxy on success, not text, or an
 * error description, each with both references.
 */
using System.Net.Sockets;
using System.Net.Cache;
using System.Web;

using Cynotor.Ng.Connections.Vtp.proxy; // IRestServer

namespace Cynotor.Ng.Connections.Vtp.Private
{
    public interface IFixedRetriever
    {
        void Success(object systemReference, object clientReference, VtpSettings.Proxy address);

        void Error(object systemReference, object clientReference, string description);
    }    
}
