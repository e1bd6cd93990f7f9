/*
 * Internal counterpart of Data: it has the same four outcomes, but each takes the
 * DataImplementation being settled, and the timed abort names its delay as a new timeout in
 * milliseconds.
 */
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Storage.SureStore.Reader.Private
{
    internal interface IReaderInstance<TMessage> where TMessage : CMessage, new()
    {
        void Commit(DataImplementation<TMessage> data);
        void Abort(DataImplementation<TMessage> data);
        void Abort(DataImplementation<TMessage> data, int newTimeoutInMs);
        void CommitToFailedQueue(DataImplementation<TMessage> data);
    }
}
