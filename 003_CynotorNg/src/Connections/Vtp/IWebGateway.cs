/*
 * Web gateway callbacks: data objects with an end-of-data flag, or failure.
 */
namespace Cynotor.Ng.Connections.Vtp
{
    public interface IWebGateway
    {
        void Data(object systemReference, object clientReference, object data, bool endOfData);
        void Failed(object systemReference, object clientReference, string description);
    }
}
