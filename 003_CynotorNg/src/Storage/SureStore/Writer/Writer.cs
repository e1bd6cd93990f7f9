/*
 * Starts writing one message to a store, with an optional MQ label, and returns a writer reference
 * that Cancel accepts.
 */
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Storage.SureStore.Writer
{
    public interface Writer
    {
        void Start<TMessage>(object systemReferenceSureStore, IWriter<TMessage> interfaceWriter, object clientReference, out object systemReferenceWriter, TMessage message, string mQlabel = null) where TMessage : CMessage, new();

        void Cancel(object systemReferenceWriter);
    }
}
