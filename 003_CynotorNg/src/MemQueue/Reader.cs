using Cynotor.Ng.MemQueue.Private;

namespace Cynotor.Ng.MemQueue
{
    public class Reader
    {
        public static Reader Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Read the next message.
        /// </summary>
        /// <param name="SystemReference"></param>
        /// <returns>ElementRead if an element was read, NoElements or Stopped otherwise</returns>
        public EReadResult Read<T>( object SystemReference, out T Element )
        {
            // The cast to the private queue of T gives null when T differs from the type used at
            // creation, so every call here needs the creation type.
            return ( SystemReference as Cynotor.Ng.MemQueue.Private.MemQueue<T> ).ReadHead(out Element);
        }

        /// <summary>
        /// Insert an element at the head of the queue. 
        /// It will be returned at the next read.
        /// It allows the case the elemement read is too big to be managed.
        /// </summary>
        /// <param name="SystemReference"></param>
        /// <param name="Element"></param>
        public void UnRead<T>( object SystemReference, T Element )
        {
            ( SystemReference as Cynotor.Ng.MemQueue.Private.MemQueue<T> ).AddHead( Element );
        }

        /// <summary>
        /// This is for debugging & tuning purpose.
        /// </summary>
        /// <returns></returns>
        public int Count<T>( object SystemReference )
        {
            // Reads the element list without taking a lock, so the value can already be stale when
            // it returns.
            return ( SystemReference as Cynotor.Ng.MemQueue.Private.MemQueue<T> ).Count;
        }
        
        /// <summary>
        /// Ask for the next element. If anyone is available, working will be perforqmed
        /// in background. Once once has become available, the client will be called back
        /// with the element or notified that the queue is closed.
        /// NOTE: Only ONE element will be returned (otherwise allocation is decoupled form
        /// consumption).
        /// The client can requeue it explicitly as many times as he wants.
        /// </summary>
        /// <param name="Itf">Operations will be done on this interface.</param>
        /// <param name="ClientReference">This will be passed to the interface. The queue itself will not use this reference.</param>
        /// <param name="SystemReference">The reference to be used to cancel. Never null if the call succeeds.</param>
        public void StartRead<T>( object SystemReference, IMemQueueReader<T> Itf, object ClientReference, out object SystemReadReference )
        {
            ( SystemReference as Cynotor.Ng.MemQueue.Private.MemQueue<T> ).StartRead( Itf, ClientReference, out SystemReadReference );
        }
        
        /// <summary>
        /// It is useful only if the client manage multiple queue at the same time.
        /// </summary>
        /// <param name="SystemReference"></param>
        public void CancelRead<T>( object SystemReference, object SystemReadReference )
        {
            ( SystemReference as Cynotor.Ng.MemQueue.Private.MemQueue<T>).CancelRead(SystemReadReference);
        }


        /// <summary>
        /// Single shared instance; Reader keeps no state, so every queue is addressed only through
        /// the reference passed in.
        /// </summary>
        private static readonly Reader _instance = new Reader();

    }
}
