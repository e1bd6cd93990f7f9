/*
 * Called for a new session; the implementer must assign the ISession out parameter and may replace
 * its own session reference.
 */
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.PortalV2
{
    public interface ISessionAccepter
    {
        void ISessionAccepterNewSession(object SystemReferencePortal, object ClientReferencePortal, object SystemReferenceSession, CBinaryField Message, out ISession ISession, ref object ClientReferenceSession);
    }
}
