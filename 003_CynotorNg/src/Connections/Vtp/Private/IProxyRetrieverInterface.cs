/*
 * Reports retrieved proxies through Success and the end of retrieval through Finished.
 */
using Cynotor.Ng.Connections.Vtp.proxy;

namespace Cynotor.Ng.Connections.Vtp.Private
{
    public interface IProxyRetrieverInterface
    {
        void Success(object systemReference, object clientReference, VtpSettings.Proxy proxy);
        void Finished(object systemReference, object clientReference);
    }
}
