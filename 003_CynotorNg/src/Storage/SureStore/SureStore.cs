/*
 * Entry point for a named message store. Start returns a store reference, which the writer's and
 * reader's Start methods, Cancel, IsProcessingMessages and MessagesInStore all take. Optional
 * Start settings cover a client reference, a status callback, serialization, the number of
 * concurrent reads (default 5) and crash protection. VerifyMessageQueuingIsOperational returns a
 * bool and also hands back a reason string.
 */
using Cynotor.Ng.Messaging;
using Cynotor.Ng.Storage.SureStore.Writer;
using Cynotor.Ng.Storage.SureStore.Reader;

namespace Cynotor.Ng.Storage.SureStore
{
    public interface SureStore
    {
        Writer.Writer writer { get; }

        Reader.Reader reader { get; }

        bool VerifyMessageQueuingIsOperational(out string failReason);

        void Start<TMessage>(string storeName, out object systemReferenceSureStore, object clientReference = null, ISureStore_Status interfaceStatus = null, bool enforceSerialization = false, int maxConcurrentReads = 5, bool disableCrashProtection = false) where TMessage : CMessage, new();

        void Cancel(object systemReferenceSureStore);

        bool IsProcessingMessages(object systemReferenceSureStore);

        int MessagesInStore(object systemReferenceSureStore);
    }
}
