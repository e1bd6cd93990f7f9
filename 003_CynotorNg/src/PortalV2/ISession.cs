/*
 * Callbacks a client implements to follow one session: failure with an error text, stop with a
 * message, and each incoming message. Each call passes back the system reference and the client's
 * own reference.
 */
using Cynotor.Ng.ThreadPool;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.PortalV2.Private;
using Cynotor.Ng.PortalV2.Private.Connection;

namespace Cynotor.Ng.PortalV2
{
    public interface ISession
    {
        void ISessionFailed(object SystemReference, object ClientReference, string sError);
        void ISessionStopped(object SystemReference, object ClientReference, CBinaryField Message);
        void ISessionMessage(object SystemReference, object ClientReference, CBinaryField Message);
    }
}
