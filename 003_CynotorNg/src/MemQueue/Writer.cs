using Cynotor.Ng.MemQueue.Private;

namespace Cynotor.Ng.MemQueue
{
    public class Writer
    {
        public static Writer Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// This is for debugging & tuning purpose.
        /// </summary>
        /// <returns></returns>
        public int Count<T>( object SystemReference )
        {
            // Same count as Reader.Count; it is not locked against the delivery thread.
            return (SystemReference as Cynotor.Ng.MemQueue.Private.MemQueue<T>).Count;
        }

        /// <summary>
        /// NOTE: memory is allocated here.
        /// </summary>
        /// <param name="SystemReference"></param>
        /// <param name="Element"></param>
        public void Write<T>( object SystemReference, T Element )
        {
            ( SystemReference as Cynotor.Ng.MemQueue.Private.MemQueue<T> ).AddTail( Element );
        }


        /// <summary>
        /// Single shared instance; the writer keeps no state of its own.
        /// </summary>
        private static readonly Writer _instance = new Writer();

    }
}
