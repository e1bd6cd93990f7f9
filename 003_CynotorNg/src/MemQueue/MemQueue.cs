/*
 * A singleton front end for in-memory queues. Create builds a private MemQueue<T> and returns it
 * as an opaque object, and Stop casts it back. The writer and reader fields expose the shared
 * Writer and Reader singletons. The T given to Stop must match the one used at Create, or the `as`
 * cast yields null.
 */
using Cynotor.Ng.MemQueue.Private;

namespace Cynotor.Ng.MemQueue
{
    public class MemQueue
    {
        internal static MemQueue Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Each Create starts a new background delivery thread, from the queue's constructor.
        /// </summary>
        public void Create<T>( out object SystemReference )
        {
            SystemReference = new Cynotor.Ng.MemQueue.Private.MemQueue<T>();
        }
        

        public void Stop<T>( object SystemReference, object ClientReference = null )
        {
            ( SystemReference as Cynotor.Ng.MemQueue.Private.MemQueue<T> ).Stop( ClientReference );
        }

        public Writer writer = Writer.Instance;

        public Reader reader = Reader.Instance;

        private static readonly MemQueue instance = new MemQueue();


    }
}
