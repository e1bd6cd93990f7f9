/*
 * A static facade whose methods each return a new disposable object for a using block.
 * AsyncResult, for example, holds Lock while it runs a Finished handler, and releases through
 * Unlock while it blocks waiting for completion.
 */
namespace Cynotor.Ng
{
	using System;
	using System.Threading;

	public class Synchronization
	{
        public static IDisposable Lock()
        {
        	return new Synchronization1.LockObject();
        }
        
        public static IDisposable Unlock()
        {
            return new Synchronization1.UnlockObject();
        }

	    public static bool IsLocked
	    {
            get { return Synchronization1.CSynchronization.Instance.IsLocked; }
        }

        /// <summary>
        /// Aims to suppress 'possible violations' found by ICR
        /// </summary>
        public static IDisposable AsyncAwaitWithinLockGuard()
        {
            return new Synchronization1.AsyncAwaitWithinLockGuardObject();
        }
        
        public static IDisposable AsyncAwaitWithinLock()
        {
            return new Synchronization1.AsyncAwaitWithinLockObject();
        }
    }
}
