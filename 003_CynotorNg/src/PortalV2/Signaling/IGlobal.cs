/*
 * Global callbacks: a portal has started, with its reference and name, or a connection has been
 * identified by application name and instance.
 */
namespace Cynotor.Ng.PortalV2.Signaling
{
    public interface IGlobal
    {
        void IGlobalPortalStarted(object SystemReference, object ClientReference, object SystemReferencePortal, string sPortalName);
        void IGlobalConnectionIdentified(object SystemReference, object ClientReference, object SystemReferenceConnection, string sApplicationName, string sApplicationInstance);
    }
}
