/*
 * Lets a connection block the calling thread until an asynchronous result arrives. Wait sets
 * IsSync and waits on an AutoResetEvent while Synchronization is unlocked. SyncSuccess or
 * SyncFailed then records IsSuccess and releases the waiter.
 */
using System.Threading;
using Cynotor.Ng;
using Cynotor.Ng.LogTrace;

namespace ZENNETRA.kernel.Connections
{
	public class Base
	{
		/// <summary>
		/// An AutoResetEvent resets itself after releasing one waiter, so each Wait needs its own
		/// Set.
		/// </summary>
		private AutoResetEvent _WaitObject = new AutoResetEvent(false);

        private bool IsSync { get; set; }

        protected void Wait()
        {
            using (CLogTrace.FunctionEntry(0))
            {
                IsSync = true;
                using (Synchronization.Unlock())
                    _WaitObject.WaitOne();
            }
        }

        protected void SyncSuccess()
        {
            using (CLogTrace.FunctionEntry(0))
            {
                // A result reported before Wait has set IsSync is dropped.
                if (!IsSync)
                    return;
                IsSuccess = true;
                _WaitObject.Set();
            }
        }
        protected void SyncFailed()
        {
            using (CLogTrace.FunctionEntry(0))
            {
                if (!IsSync)
                    return;
                IsSuccess = false;
                _WaitObject.Set();
            }
        }
        protected bool IsSuccess { get; private set; }
    }
}
