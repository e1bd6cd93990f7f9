/*
 * One message handed to a reader, settled by commit, abort with an optional retry delay in
 * milliseconds, or commit to the failed queue.
 */
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Storage.SureStore.Reader
{
    public interface Data<TMessage> where TMessage : CMessage, new()
    {
        TMessage Message { get; }

        void Abort();
        void Abort(int RetryTimeMilliSeconds);
        void Commit();
        void CommitToFailedQueue();
    }
}
