/*
 * Starts a reader on a store reference with a callback, returning a reader reference that Cancel
 * and the in-flight count query take.
 */
using Cynotor.Ng.Messaging;
using log4net;

namespace Cynotor.Ng.Storage.SureStore.Reader
{
    public interface Reader
    {
        int InFlight(object systemReferenceReader);

        void Start<TMessage>(object systemReferenceSureStore, IReader<TMessage> interfaceReader, object clientReference, out object systemReferenceReader) where TMessage : CMessage, new();

        void Cancel(object systemReferenceReader);
    }
}
