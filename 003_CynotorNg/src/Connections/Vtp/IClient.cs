/*
 * VTP client callbacks: connected, or failed with a description.
 */
namespace Cynotor.Ng.Connections.Vtp
{
    public interface IClient
    {
        void Connected(object systemReference, object clientReference);
        void Failed(object systemReference, object clientReference, string description);
    }
}
