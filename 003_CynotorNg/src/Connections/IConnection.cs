/*
 * Per-connection callback: received bytes as a slice of a buffer, and a stop notice that says
 * whether the end was abnormal and why.
 */
namespace Cynotor.Ng.Connections
{
    public interface IConnection
    {
        void Data(object systemReference, object clientReference, byte[] data, int offset, int count);
        void Stopped(object systemReference, object clientReference, bool bAbnormal, string abnormalReason);
    }
}
