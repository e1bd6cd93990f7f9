/*
 * Runs one-shot and repeating millisecond timers on a single background thread. Start wraps a
 * callback interface and client reference in a TTimer, returned as the handle, with an absolute
 * end on the SafeTickCount scale, and appends it to an unsorted list. The thread started by Init
 * sleeps on an AutoResetEvent until the earliest end, then, under the framework lock, fires that
 * timer's Expired callback and reschedules. Start, Cancel and Restart signal the event when they
 * make a timer the earliest or remove the earliest; Exit sets a stop flag and signals.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.CompilerServices;
using Cynotor.Ng.ThreadPool;
using Cynotor.Ng.LogTrace;
using System.Linq;

namespace Cynotor.Ng.TimersV2
{
    public class CTimers
    {
        private static readonly CTimers instance = new CTimers();
        /// <summary>
        /// Read by the timer thread only after a wake, under the lock, so Exit must also signal the
        /// event for it to be seen.
        /// </summary>
        private bool StopThread = false;

        public static CTimers Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Kept unsorted; the earliest timer is found by a linear scan on each query.
        /// </summary>
        private List<TTimer> ActiveTimers = new List<TTimer>();
        /// <summary>
        /// Auto-reset: one Set releases one wait and clears itself, so several Sets before the
        /// thread waits count as one wake.
        /// </summary>
        private AutoResetEvent ThreadTrigger = new AutoResetEvent(false);

        class GetFirstExpiringTimerException : Exception
        {
            public int LastAddThreadID { get; private set; }
            public int LastRemoveThreadID { get; private set; }

            public GetFirstExpiringTimerException(int LastAddThreadID, int LastRemoveThreadID, string Message, Exception InnerException) : base(Message, InnerException)
            {
                this.LastAddThreadID = LastAddThreadID;
                this.LastRemoveThreadID = LastRemoveThreadID;
            }

        }
        private CTimers() { }

        private void TimerThread()
        {
            // -1 ms is an infinite wait, so with no timers the thread wakes only when signaled.
            TimeSpan TimeToSleep = TimeSpan.FromMilliseconds(-1);
            TTimer HandledTimer = null;
            TTimer NewTopTimer = null;

            while (true)
            {
                // True when signaled, false when the wait timed out, meaning the timer it slept
                // for should be due.
                bool bTriggered = ThreadTrigger.WaitOne( TimeToSleep );

                // The whole pass, callbacks included, runs holding the framework lock.
                lock ( cynotor.ng.synchronization )
                {
                    using( var fe = CLogTrace.FwFunctionEntry( Activity.Timers ) )
                    {
                        if( StopThread )
                        {
                            cynotor.ng.logtrace.trace.FwTrace( Activity.Timers, "Thread stopped" );
                            break;
                        }

                        // A signal means the list changed; nothing fires, only the sleep is
                        // recomputed.
                        if( bTriggered )
                        {
                            cynotor.ng.logtrace.trace.FwTrace( Activity.Timers, "Thread was signaled" );
                            NewTopTimer = GetFirstExpiringTimer();
                        }
                        else
                        {
                            NewTopTimer = GetFirstExpiringTimer();
                            // Fire only if the front timer is still the one the sleep was computed
                            // for; if the front changed meanwhile, the pass only reschedules.
                            if( HandledTimer == NewTopTimer )
                            {
                                // These branches only trace how the stored end compares with the
                                // current tick, reading TickCount again in each.
                                if( HandledTimer._End == cynotor.ng.safetickcount.TickCount )
                                {
                                    cynotor.ng.logtrace.trace.FwTrace( Activity.Timers, "Timer expired (exact)" );
                                }
                                else if( HandledTimer._End < cynotor.ng.safetickcount.TickCount )
                                {
                                    cynotor.ng.logtrace.trace.FwTrace( Activity.Timers, "Timer expired {0} ms. too early", cynotor.ng.safetickcount.TickCount - HandledTimer._End );
                                }
                                else
                                {
                                    cynotor.ng.logtrace.trace.FwTrace( Activity.Timers, "Timer expired {0} ms. too late", HandledTimer._End - cynotor.ng.safetickcount.TickCount );
                                }

                                if( HandledTimer._Repeating )
                                {
                                    cynotor.ng.logtrace.trace.FwTrace( Activity.Timers, "Repeating timer, update the endtime" );
                                    // The next end is taken from now, not from the old end, so
                                    // lateness carries forward: timeout 100 fired at 1005 for end
                                    // 1000 gives 1105.
                                    HandledTimer._End = cynotor.ng.safetickcount.TickCount + HandledTimer._Timeout;
                                }
                                else
                                {
                                    cynotor.ng.logtrace.trace.FwTrace( Activity.Timers, "No repeating timer, remove it" );
                                    LastRemoveThreadID = Thread.CurrentThread.ManagedThreadId;
                                    // Removed before the callback, so during Expired the timer is
                                    // already gone from ActiveTimers and a Cancel on it only
                                    // reports.
                                    ActiveTimers.Remove( HandledTimer );
                                }
                                cynotor.ng.logtrace.FwTraceFunctionParameter( Activity.Timers, "SystemReference", HandledTimer.GetHashCode() );
                                // The callback runs on this thread with the lock held; a Start,
                                // Cancel or Restart it makes may Set the event, and the next
                                // WaitOne then returns at once as signaled.
                                HandledTimer._Interface.Expired( HandledTimer, HandledTimer._ClientReference );

                                NewTopTimer = GetFirstExpiringTimer();
                            }
                        }

                        if( NewTopTimer == null )
                        {
                            TimeToSleep = TimeSpan.FromMilliseconds( -1 );
                            cynotor.ng.logtrace.trace.FwTrace( Activity.Timers, "No timers left" );
                        }
                        else
                        {
                            ulong Now = cynotor.ng.safetickcount.TickCount;


                            // An overdue end gives a zero wait, which times out at once and fires
                            // the timer in the next pass; an end equal to now also yields zero in
                            // the else branch.
                            if( NewTopTimer._End < Now )
                            {
                                TimeToSleep = TimeSpan.FromMilliseconds( 0 );
                                cynotor.ng.logtrace.trace.FwTrace( Activity.Timers, "Expire immediately" );
                            }
                            else
                            {
                                // Example: end 5000 and now 4800 give a 200 ms wait.
                                TimeToSleep = TimeSpan.FromMilliseconds( (double)( NewTopTimer._End - Now ) );
                                cynotor.ng.logtrace.trace.FwTrace( Activity.Timers, "Next timer will expire in: {0} for {1}", TimeToSleep.ToString(), NewTopTimer._Interface != null?NewTopTimer._Interface.GetType().ToString():"-" );
                            }
                        }

                        // Remembered so that after a timeout the next pass can check the front
                        // timer is still this one.
                        HandledTimer = NewTopTimer;
                    }
                }
            }
        }

        /// <summary>
        /// Thread IDs of the last add and remove, kept only for the report sent when the list scan
        /// fails.
        /// </summary>
        private int LastAddThreadID { get; set; }
        private int LastRemoveThreadID { get; set; }

        /// <summary>
        /// Returns the timer with the smallest end, the earliest added among ties since First scans
        /// in list order, or null for an empty list. An exception from the scan, such as from a
        /// concurrent change, is reported and yields null.
        /// </summary>
        private TTimer GetFirstExpiringTimer()
        {
            try
            {
                if( ActiveTimers.Count == 0 ) return null;
                ulong iMinTime = ActiveTimers.Min( y=>y._End );
                return ActiveTimers.First( x => x._End == iMinTime );
            }
            catch( Exception e )
            {
                cynotor.ng.guard.SendMailToProgrammer( "A thread read/wrote without locking. LastAddThreadId:{0}, LastRemoveThreadId:{1}, exception:{2}", LastAddThreadID, LastRemoveThreadID, e.ToString() );
                return null;
            }
        }

        internal class TTimer
        {
            internal Type _CallingType { get; set;} = null;
            public ITimers _Interface { get; set; } = null;
            public object _ClientReference { get; set; } = null;
            public uint _Timeout { get; set; } = 0;
            /// <summary>
            /// Absolute end on the SafeTickCount millisecond scale, compared directly with
            /// TickCount by the timer thread.
            /// </summary>
            public ulong _End { get; set; } = 0;
            public bool _Repeating { get; set; } = false;
        }

        internal bool Init()
        {
            StopThread = false;

            cynotor.ng.threadpool.StartThread( "TimersV2" , () =>
            {
                TimerThread();
            } );

            return true;
        }

        internal void Exit()
        {
            // Flag first, then Set, so the woken thread sees the flag on its next pass and leaves
            // its loop.
            StopThread = true;
            ThreadTrigger.Set();
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public void Start( uint Timeout, ITimers Interface, object ClientReference, out object SystemReference )
        {
            using( var fe = CLogTrace.FwFunctionEntry( Activity.Timers ) )
            {
                Start( null, Timeout, false, Interface, ClientReference, out SystemReference );
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public void Start( uint Timeout, bool Repeating, ITimers Interface, object ClientReference, out object SystemReference )
        {
            using( var fe = CLogTrace.FwFunctionEntry( Activity.Timers ) )
            {
                Start( null, Timeout, Repeating, Interface, ClientReference, out SystemReference );
            }
        }

        private void Start( Type CallingType ,uint Timeout, bool Repeating, ITimers Interface, object ClientReference, out object SystemReference )
        {
            using( var fe = CLogTrace.FwFunctionEntry( Activity.Timers ) )
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter( Activity.Timers, "CallingType    ", CallingType );
                cynotor.ng.logtrace.FwTraceFunctionParameter( Activity.Timers, "Timeout        ", Timeout );
                cynotor.ng.logtrace.FwTraceFunctionParameter( Activity.Timers, "Repeating      ", Repeating );
                cynotor.ng.logtrace.FwTraceFunctionParameter( Activity.Timers, "Interface      ", Interface.GetHashCode() );

                TTimer Timer = new TTimer() { _CallingType = CallingType, _Interface = Interface, _ClientReference = ClientReference, _Timeout = Timeout, _Repeating = Repeating };
                // A timeout of 0 gives an end equal to now, so the thread computes a zero wait and
                // fires it on its next pass.
                Timer._End = cynotor.ng.safetickcount.TickCount + Timeout;

                // Read before adding, so the comparison below is against the front as it was.
                TTimer top = GetFirstExpiringTimer();

                LastAddThreadID = Thread.CurrentThread.ManagedThreadId;
                // The lock check only reports; the timer is added either way, with the lock taken
                // just around the report.
                if( !Synchronization.IsLocked )
                {
                    lock ( cynotor.ng.synchronization )
                    {
                        cynotor.ng.guard.SendMailToProgrammer( "Starting timer without framework being locked. Stacktrace:{0}", Environment.StackTrace );
                    }
                }
                ActiveTimers.Add( Timer );

                // Wake the thread only if the new timer becomes the front: empty list, or an
                // earlier end, e.g. 1500 against a front of 2000. An equal end does not wake it,
                // since the thread already sleeps until that time.
                if( ( top == null ) || ( Timer._End < top._End ) )
                {
                    cynotor.ng.logtrace.trace.FwTrace( Activity.Timers, "Timer thread triggered" );
                    ThreadTrigger.Set();
                }
                SystemReference = Timer;
                cynotor.ng.logtrace.FwTraceFunctionParameter( Activity.Timers, "SystemReference", SystemReference.GetHashCode() );
            }

        }

        public void Cancel( Object SystemReference )
        {
            using( var fe = CLogTrace.FwFunctionEntry( Activity.Timers ) )
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter( Activity.Timers, "SystemReference", SystemReference.GetHashCode() );

                // A reference that is not a TTimer becomes null, fails the Contains test and is
                // only reported.
                TTimer Timer = SystemReference as TTimer;

                // Cancelling a one-shot timer after it fired lands here: reported, list unchanged.
                if( ActiveTimers.Contains( Timer ) == false )
                {
                    cynotor.ng.guard.SendMailToProgrammer( "Canceling a timer that is not running is not a nice thing to do ({0})", SystemReference.GetHashCode() );
                    return;
                }

                TTimer top = GetFirstExpiringTimer();

                LastRemoveThreadID = Thread.CurrentThread.ManagedThreadId;
                if( !Synchronization.IsLocked )
                {
                    lock ( cynotor.ng.synchronization )
                    {
                        cynotor.ng.guard.SendMailToProgrammer( "Cancelling timer without framework being locked. Stacktrace:{0}", Environment.StackTrace );
                    }
                }
                ActiveTimers.Remove( Timer );

                // Only removing the front changes the thread's sleep; removing any other timer
                // needs no wake.
                if( top == Timer )
                {
                    cynotor.ng.logtrace.trace.FwTrace( Activity.Timers, "Timer thread triggered" );
                    ThreadTrigger.Set();
                }
            }
        }

        public void Cancel( ref Object SystemReference )
        {
            // Clears the caller's variable even when the timer was not running.
            Cancel( SystemReference );
            SystemReference = null;
        }

        public void Restart( Object SystemReference )
        {
            using( var fe = CLogTrace.FwFunctionEntry( Activity.Timers ) )
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter( Activity.Timers, "SystemReference", SystemReference.GetHashCode() );

                TTimer Timer = SystemReference as TTimer;

                if( ActiveTimers.Contains( Timer ) == false )
                {
                    cynotor.ng.guard.SendMailToProgrammer( "Restarting a timer that is not running is not a nice thing to do" );
                    return;
                }

                if( !Synchronization.IsLocked )
                {
                    lock ( cynotor.ng.synchronization )
                    {
                        cynotor.ng.guard.SendMailToProgrammer( "Restarting timer without framework being locked. Stacktrace:{0}", Environment.StackTrace );
                    }
                }
                // Restarts from now, keeping the original timeout and repeat setting.
                Timer._End = cynotor.ng.safetickcount.TickCount + Timer._Timeout;

                // Signals only if the restarted timer is now first. A front timer pushed later
                // sends no signal; the thread wakes at the old time, finds another front and only
                // reschedules.
                if( GetFirstExpiringTimer() == Timer )
                {
                    cynotor.ng.logtrace.trace.FwTrace( Activity.Timers, "Timer thread triggered" );
                    ThreadTrigger.Set();
                }
            }
        }
    }
}
