/*
 * Delivers received RTP payload slices with their sequence number and timestamp, or a failure
 * description.
 */
namespace Cynotor.Ng.Connections.Vtp
{
    public interface IMedia
    {
        void RtpData(object systemReference, object clientReference, byte[] data, int offset, int count, short sequenceNumber, int timestamp);
        void Failed(object systemReference, object clientReference, string description);
    }
}
