/*
 * Start and Stop for a named worker thread run at a given priority.
 */
using Cynotor.Ng.ThreadPool;

namespace Cynotor.Ng.ThreadPool.Private
{
    internal interface IThread
    {
        void Start(string Name, ThreadPool.Priority Priority, ThreadPool.ThreadFunction Worker);
        void Stop();
    }
}
