/*
 * Reports whether a SureStore currently has messages.
 */
namespace Cynotor.Ng.Storage.SureStore
{
    public interface ISureStore_Status
    {
        void ISureStore_Status(object systemReferenceSureStore, object clientReference, bool hasMessages);
    }
}
