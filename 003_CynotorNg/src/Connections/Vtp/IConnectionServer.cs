/*
 * Callbacks of a VTP connection-server channel: connected, received byte slices, and failure with
 * a description.
 */
namespace Cynotor.Ng.Connections.Vtp
{
    public interface IConnectionServer
    {
        void Connected(object systemReference, object clientReference);
        void Data(object systemReference, object clientReference, byte[] data, int offset, int count);
        void Failed(object systemReference, object clientReference, string description);
    }
}
