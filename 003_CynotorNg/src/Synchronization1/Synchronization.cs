/*
 * A single monitor on CSynchronization.Instance serves as the framework lock. LockObject enters it
 * for a using scope and counts nesting in a static counter. UnlockObject releases the current
 * thread's holds so synchronous work can run, then takes the same number back on Dispose.
 * AsyncAwaitWithinLockObject releases the lock around an await and re-takes it on Dispose,
 * flagging that hold in _lockedByThisClass until the next such object or the enclosing
 * AsyncAwaitWithinLockGuardObject exits it. Both unlock paths park FunctionEntry._CurrentEntry and
 * restore it once the lock is back.
 */
using System;
using System.Diagnostics;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.LogTrace._Private;
using Activity = Cynotor.Ng.LogTrace.Activity;

namespace Cynotor.Ng.Synchronization1
{
    /// <summary>
    /// Instances hold no state; the shared Instance is the object whose monitor the lock and unlock
    /// classes below enter and exit.
    /// </summary>
    public sealed class CSynchronization
    {
        private static readonly CSynchronization instance = new CSynchronization();
        public static CSynchronization Instance { get { return instance; } }

        public CSynchronization()
        {
        }

        public bool IsLocked
        {
            get
            {
                // Monitor ownership is per thread, so this is false while another thread holds the
                // lock.
                return System.Threading.Monitor.IsEntered(this);
            }
        }


    }

    //##########################################################################################################################
    //This object will lock the framework, and increment the internal recursion counter
    //This can be used in situations where there are multiple returnpoints from a function and you want to ensure that the
    //framework is locked at all these exitpoints (eg inside a using () { } block
    //##########################################################################################################################
    class LockObject : IDisposable
    {
        /// <summary>
        /// Static and shared by all threads, but changed only between Enter and Exit, so it counts
        /// the nested LockObjects of whichever thread owns the monitor.
        /// </summary>
        static internal int _RecursionCount = 0;

        internal LockObject()
        {
            System.Threading.Monitor.Enter(CSynchronization.Instance);
            _RecursionCount++;
        }

        public void Dispose()
        {
            // Decremented before Exit so the counter is never touched by a thread that no longer
            // owns the lock.
            _RecursionCount--;
            System.Threading.Monitor.Exit(CSynchronization.Instance);

        }
    }

    class UnlockObject : IDisposable
    {
        /// <summary>
        /// One slot per thread, set while that thread has an UnlockObject open; that is how a
        /// nested unlock is detected.
        /// </summary>
        [ThreadStatic]
        static private UnlockObject _CurrentlyActiveUnlockObject = null;

        /// <summary>
        /// Static and shared, so by relock time other threads' unlocks may already have raised it.
        /// </summary>
        static internal uint _StackResumeId = 10;

        FunctionEntry _AssociatedFunctionEntry = null;
        int _RecursionCount = 0;
        int _RecursionCountNative = 0;

        internal UnlockObject()
        {
            // Both checks only send a report; construction goes on either way.
            if (LockObject._RecursionCount == 0)
            {
                cynotor.ng.guard.SendMailToProgrammer("Trying to unlock something that is not locked at all, please correct this");
            }
            if (_CurrentlyActiveUnlockObject != null)
            {
                cynotor.ng.guard.SendMailToProgrammer("Nested unlock's are not allowed, please correct this");
            }
            _CurrentlyActiveUnlockObject = this;


            // The current trace entry is parked and cleared, so it is not left current while other
            // threads run; Dispose marks it re-entering and restores it.
            _AssociatedFunctionEntry = FunctionEntry._CurrentEntry;
            FunctionEntry._CurrentEntry = null;

            using (CLogTrace.FwFunctionEntry(Activity.Synchronization, this))
            {
                _StackResumeId++;
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Synchronization, "ManagedThreadId", System.Threading.Thread.CurrentThread.ManagedThreadId);
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Synchronization, "StackResumeId  ", _StackResumeId);
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Synchronization, "_RecursionCount", LockObject._RecursionCount);
                cynotor.ng.logtrace.FwTrace(Activity.Synchronization, "Unlocking thread for synchronous work");
            }

            // Snapshot before zeroing, because Dispose re-enters exactly this many times: with two
            // nested LockObjects, two Exits happen now and two Enters later.
            _RecursionCount = LockObject._RecursionCount;

            cynotor.ng.logtrace.indent.Level = 0;
            // Zeroed so that, while this thread is unlocked, another thread's LockObjects count
            // from zero.
            LockObject._RecursionCount = 0;
            for (int i = 0; i < _RecursionCount; i++)
            {
                System.Threading.Monitor.Exit(CSynchronization.Instance);
            }

            // Holds not made through LockObject, such as lock statements, are released one by one
            // and counted here so Dispose can take them back.
            _RecursionCountNative = 0;
            while (System.Threading.Monitor.IsEntered(cynotor.ng.synchronization))
            {
                _RecursionCountNative++;
                System.Threading.Monitor.Exit(CSynchronization.Instance);
            }
        }

        /// <summary>
        /// LockObject holds are re-taken first, the counter is restored only once the monitor is
        /// owned again, then the other holds follow. Each Enter blocks until the lock is free.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < _RecursionCount; i++)
            {
                System.Threading.Monitor.Enter(CSynchronization.Instance);
            }
            LockObject._RecursionCount = _RecursionCount;
            for (int i = 0; i < _RecursionCountNative; i++)
            {
                System.Threading.Monitor.Enter(CSynchronization.Instance);
            }
            _RecursionCountNative = 0;

            _CurrentlyActiveUnlockObject = null;

            using (CLogTrace.FwFunctionEntry(Activity.Synchronization, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Synchronization, "ManagedThreadId", System.Threading.Thread.CurrentThread.ManagedThreadId);
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Synchronization, "StackResumeId  ", _StackResumeId);
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Synchronization, "_RecursionCount", _RecursionCount);
                cynotor.ng.logtrace.FwTrace(Activity.Synchronization, "Re-locked thread after synchronous work");
                if (_AssociatedFunctionEntry != null)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Synchronization, "Resuming {0}", _AssociatedFunctionEntry._text);
                }
                cynotor.ng.logtrace.indent.Push();
                // With both counts now zero, a second Dispose takes no further holds.
                _RecursionCount = 0;
                cynotor.ng.logtrace.indent.Push();
            }
            if (_AssociatedFunctionEntry != null)
            {
                _AssociatedFunctionEntry.ReEntering = true;
                FunctionEntry._CurrentEntry = _AssociatedFunctionEntry;
            }
        }

        /// <summary>
        /// Writes the call stack to the trace, one Type:Method line per frame from this method
        /// outward; an exception is traced instead of thrown.
        /// </summary>
        private static void TraceCurrentFunctionStack()
        {
            try
            {
                using (CLogTrace.FwFunctionEntry(Activity.Synchronization))
                {

                    // The loop has no bound of its own; it ends at the first frame without a
                    // method or when an exception leaves the try block.
                    for (int i = 0; ; i++)
                    {
                        StackFrame sf = new StackFrame(i);

                        if (sf == null)
                        {
                            break;
                        }

                        if (sf.GetMethod() != null && sf.GetMethod().DeclaringType != null)
                        {
                            cynotor.ng.logtrace.FwTrace(Activity.Synchronization, sf.GetMethod().DeclaringType.FullName + ":" + sf.GetMethod().Name);
                        }
                        else if (sf.GetMethod() != null)
                        {
                            cynotor.ng.logtrace.FwTrace(Activity.Synchronization, "global scope:" + sf.GetMethod().Name);
                        }
                        else
                        {
                            cynotor.ng.logtrace.FwTrace(Activity.Synchronization, "root");
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                cynotor.ng.logtrace.FwTrace(Activity.Synchronization, "Exception: " + e.Message);
            }

        }
    }
    //############################################################################################################################
    //This object is used to mark the end of an await block of function which we started within a synchronous funcion
    //############################################################################################################################
    class AsyncAwaitWithinLockGuardObject : IDisposable
    {
        /// <summary>
        /// Number of guard scopes open, static and not per thread; AsyncAwaitWithinLockObject reads
        /// it to decide whether to keep the lock it re-takes.
        /// </summary>
        internal static int _guardsActive = 0;

        internal AsyncAwaitWithinLockGuardObject()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Synchronization, this))
            {
                _guardsActive++;
            }
        }

        void IDisposable.Dispose()
        {
            _guardsActive--;

            // If the last AsyncAwaitWithinLockObject kept the lock on Dispose, the closing guard
            // gives that hold back, so the lock ends as it was before the guarded block.
            if (AsyncAwaitWithinLockObject._lockedByThisClass)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Synchronization, this))
                {
                    AsyncAwaitWithinLockObject._lockedByThisClass = false;
                    cynotor.ng.logtrace.indent.Level = 0;
                    cynotor.ng.logtrace.FwTrace(Activity.Synchronization, "Unlock");
                }
                System.Threading.Monitor.Exit(CSynchronization.Instance);
            }
            else
            {
                using (CLogTrace.FwFunctionEntry(Activity.Synchronization, this))
                {
                }
            }
        }

    }

    class AsyncAwaitWithinLockObject : IDisposable
    {
        FunctionEntry _AssociatedFunctionEntry = null;
        /// <summary>
        /// True while a hold taken in an AsyncAwaitWithinLockObject Dispose is still kept; the next
        /// constructor or guard Dispose exits it and clears the flag.
        /// </summary>
        internal static bool _lockedByThisClass = false;

        internal AsyncAwaitWithinLockObject()
        {

            if (AsyncAwaitWithinLockGuardObject._guardsActive == 0)
            {
                cynotor.ng.guard.SendMailToProgrammer("You are using an AsyncAwaitWithinLockObject without using the AsyncAwaitWithinLockGuardObject. Put a \"using (AsyncAwaitWithinLockGuard())\" scope around your async function");
            }

            // A previous object kept the lock, so release it before the await. Inside one guard:
            // the first Dispose keeps a hold, the second constructor exits it, the second Dispose
            // re-takes it, and the guard's Dispose exits it, so Enters and Exits balance.
            if (_lockedByThisClass)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Synchronization, this))
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Synchronization, "Unlock");
                    _lockedByThisClass = false;
                }
                cynotor.ng.logtrace.indent.Level = 0;
                _AssociatedFunctionEntry = FunctionEntry._CurrentEntry;
                FunctionEntry._CurrentEntry = null;

                System.Threading.Monitor.Exit(CSynchronization.Instance);
            }
            else
            {
                // No kept hold exists, so the caller's own lock is left alone and only the trace
                // entry is parked.
                using (CLogTrace.FwFunctionEntry(Activity.Synchronization, this))
                {
                }
                cynotor.ng.logtrace.indent.Level = 0;
                _AssociatedFunctionEntry = FunctionEntry._CurrentEntry;
                FunctionEntry._CurrentEntry = null;
            }
        }



        /// <summary>
        /// Always re-enters, then keeps the hold only when the flag is clear and a guard is open,
        /// setting the flag; otherwise it exits again.
        /// </summary>
        void IDisposable.Dispose()
        {
            System.Threading.Monitor.Enter(CSynchronization.Instance);
            using (CLogTrace.FwFunctionEntry(Activity.Synchronization, this))
            {
                cynotor.ng.logtrace.FwTrace(Activity.Synchronization, "Locked");
                if (_AssociatedFunctionEntry != null)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Synchronization, "Resuming {0}", _AssociatedFunctionEntry._text);
                    _AssociatedFunctionEntry.ReEntering = true;
                }
                cynotor.ng.logtrace.indent.Push();
                cynotor.ng.logtrace.indent.Push();
                FunctionEntry._CurrentEntry = _AssociatedFunctionEntry;
                // The constructor clears the flag, so finding it set here means another object's
                // Dispose kept a hold after this one was built.
                if (_lockedByThisClass)
                {
                    cynotor.ng.guard.SendMailToProgrammer("You are using an AsyncAwaitWithinLockObject in a nested way");
                    System.Threading.Monitor.Exit(CSynchronization.Instance);
                }
                else if (AsyncAwaitWithinLockGuardObject._guardsActive == 0)
                {
                    System.Threading.Monitor.Exit(CSynchronization.Instance);
                }
                else
                {
                    _lockedByThisClass = true;
                }
            }
        }

    }

}
