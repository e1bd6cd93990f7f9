using System;
using System.Linq;
using Cynotor.Ng.LogTrace;
using System.Threading;
using System.Collections.Generic;

namespace Cynotor.Ng.Timers
{
	/// <summary>
	/// The generic timer as used by the framework
	/// 
	/// Clients use the Interface ITimers to create and remove/restart/question
	/// timers due to expiration
	/// </summary>
	public class CTimers
	{
		/// <summary>
		/// The timer object questioned by timers with the call to ITimersExpiry
		/// </summary>
		internal class TTimer
		{
			public ITimers iTimers { get; set; }

			/// <summary>
			/// The ClientReference parameter to questioned when the timer expires
			/// </summary>
			public object ClientReference { get; set; }

			/// <summary>
			/// How long in ms. since this timer is expires (is set)
			/// </summary>
			public uint Timeout { get; set; }

			/// <summary>
			/// Convenience variable. Set to CTimers.TickCount + Timeout when the timer is being set, and updated when restarted
			/// If this variable is equal to CTimers.TickCount then it is time to call ITimersExpiry
			/// </summary>
			public ulong End { get; set; }

			/// <summary>
			/// The Repeating variable is false at creation, and the timer will expire one time only. The variable may be changed by the
			/// client in response to ITimersExpiry. If the variable is true the timer is repeating and will expire again
			/// </summary>
			public bool Repeating { get; set; }
		}

        #region Singleton CTimers Instance
        private static readonly CTimers instance = new CTimers();
		// Private constructor for singleton
		private CTimers() { }
		public static CTimers Instance { get { return instance; } }
		#endregion
		/// <summary>
		/// Only one thread is started, by Init, and Exit stops it. Calling Init twice would start a
		/// second thread.
		/// </summary>
		private Thread TheTimerThread = null;
		private bool StopThread = false;

		private List<TTimer> ActiveTimers = new List<TTimer>();

		/// <summary>
		/// Set whenever the earliest expiry may have moved, so the thread recomputes its wait
		/// instead of sleeping through it.
		/// </summary>
		private AutoResetEvent ThreadTrigger = new AutoResetEvent(false);

		internal bool Init()
		{
			StopThread = false;

			// The name is assigned after Start has already been called.
			TheTimerThread = new Thread(new ThreadStart(TimerThread));
			TheTimerThread.Start();
			TheTimerThread.Name = "Framework Timer thread";
			return true;
		}

		internal void Exit()
		{
			// Signal the thread to stop
			StopThread = true;
			
			// Additionally set the the thread event so that it is not waiting for a timeout
			ThreadTrigger.Set();

			// wait for thread to exit
			TheTimerThread.Join();
		}

		/// <summary>
		/// Starts a timer with the timeout in ms.
		/// </summary>
		public void StartTimer(ITimers iTimers, object ClientReference, uint Timeout)
		{
			StartTimer(iTimers, ClientReference, Timeout, false);
		}

		// Starting a timer
		public void StartTimer(ITimers iTimers, object ClientReference, uint Timeout, bool Repeating)
		{
			TTimer Timer = new TTimer();
			Timer.iTimers = iTimers;
			Timer.ClientReference = ClientReference;
			Timer.Timeout = Timeout;
			Timer.Repeating = Repeating;
			// The expiry time is taken before the lock is acquired, so waiting for the lock does
			// not push back the expiry.
			Timer.End = cynotor.ng.safetickcount.TickCount + Timeout;
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Timers))
				{
					// The earliest timer is read before the new one is added, so the thread is
					// woken only when the new timer becomes the earliest.
					TTimer FirstExpiringTimer = GetFirstExpiringTimer();

					ActiveTimers.Add(Timer);


					if (FirstExpiringTimer == null || Timer.End < FirstExpiringTimer.End)
					{
						cynotor.ng.logtrace.trace.FwTrace(Activity.Timers, "Timer thread triggered");
						ThreadTrigger.Set();
					}
				}
			}
		} 

		/// <summary>
		/// Stops a running timer
		/// </summary>
		/// <remarks>
		/// Stop a timer if it is running. Doesn't matter if it is not - no error is issued to client
		/// </remarks>
		public void StopTimer(object ClientReference)
		{
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Timers))
				{
					// ClientReference identifies a timer. SingleOrDefault throws if two active
					// timers share a reference, so each reference may only be started once while
					// it is active.
					TTimer RunningTimerToStop = ActiveTimers.SingleOrDefault(x => x.ClientReference == ClientReference);
					if (RunningTimerToStop != null)
					{
						TTimer FirstExpiringTimer = GetFirstExpiringTimer();

						ActiveTimers.Remove(RunningTimerToStop);

						// Only wake the timer thread if we changed the timer that was and is about to expire  
						if (FirstExpiringTimer == RunningTimerToStop)
						{
							cynotor.ng.logtrace.trace.FwTrace(Activity.Timers, "Timer thread triggered");
							ThreadTrigger.Set();
						}
					}
				}
			}
		}

		// Restart the timer using same timeout as originally. Typically used for polling of resources
		public void RestartTimer(object ClientReference)
		{
			lock (cynotor.ng.synchronization)
			{
				// Single throws if the reference is not active. Restart works only on a running
				// timer.
				TTimer Timer = ActiveTimers.Single(x => x.ClientReference == ClientReference);
				Timer.End = cynotor.ng.safetickcount.TickCount + Timer.Timeout;

				if (GetFirstExpiringTimer() == Timer)
					ThreadTrigger.Set();
			}
		}
		
		// Restart the timer using a new timeout
		public void RestartTimer(object ClientReference, uint Timeout)
		{
			lock (cynotor.ng.synchronization)
			{
				TTimer Timer = ActiveTimers.Single(x => x.ClientReference == ClientReference);
				Timer.End = cynotor.ng.safetickcount.TickCount + Timeout;

				// Test if the restart of the timer affects the currently first expiring timer...
				TTimer FirstExpiringTimer = GetFirstExpiringTimer();
				// FirstExpiringTimer cannot be null here, because Timer is still in the list.
				if (FirstExpiringTimer == Timer || Timer.End < FirstExpiringTimer.End)
				{
					// ... then cancel the wait and re-examine the list of timers
					ThreadTrigger.Set();
				}
			}
		}

		/// <summary>
		/// Is a timer running 
		/// </summary>
		/// <returns></returns>
		public bool IsTimerRunning(object ClientReference)
		{
			lock (cynotor.ng.synchronization)
			{
				return ActiveTimers.SingleOrDefault(x => x.ClientReference == ClientReference) != null;
			}
		}

		/// <summary>
		/// The thread looking for expiring timers
		/// </summary>
		private void TimerThread()
		{
			TimeSpan Timeout = TimeSpan.FromMilliseconds(-1);
			TTimer LastCalledTimer = null;
			TTimer FirstExpiringTimer = null;
			while (true)
			{
				// Waits until the earliest End, or indefinitely when no timers are active. A
				// trigger only causes the wait to be recomputed.
				bool Triggered = ThreadTrigger.WaitOne(Timeout);


				lock (cynotor.ng.synchronization)
				{
					using (CLogTrace.FwFunctionEntry(Activity.Timers))
					{
						if (StopThread)
						{
							cynotor.ng.logtrace.trace.FwTrace(Activity.Timers, "Thread stopped");
							break;
						}

						if (Triggered)
						{
							cynotor.ng.logtrace.trace.FwTrace(Activity.Timers, "Thread was signaled");
							FirstExpiringTimer = GetFirstExpiringTimer();
						}
						else
						{
							// Timeout did occur, check our timers... First find the first timer if any
							FirstExpiringTimer = GetFirstExpiringTimer();

							// A check that 'the next timer to expire' is actually what did expire - Remember the same timer may be restarted
							// or restarted. We can be fast here that is ignore all timers except the first expiring
							if (LastCalledTimer == FirstExpiringTimer)
							{
								if (LastCalledTimer.End == cynotor.ng.safetickcount.TickCount)
								{
									cynotor.ng.logtrace.trace.FwTrace(Activity.Timers, "Timer expired (exact)");
								}
								else if (LastCalledTimer.End < cynotor.ng.safetickcount.TickCount)
								{
									cynotor.ng.logtrace.trace.FwTrace(Activity.Timers, "Timer expired {0} ms. too late", cynotor.ng.safetickcount.TickCount - LastCalledTimer.End);
								}
								else
								{
									cynotor.ng.logtrace.trace.FwTrace(Activity.Timers, "Timer expired {0} ms. too early", LastCalledTimer.End - cynotor.ng.safetickcount.TickCount);
								}

								// If it was a repeating timer, update the End time - then you just call StopTimer if you don't want to repeat - no need for return values which are easy to mis-use
								if (LastCalledTimer.Repeating)
								{
									cynotor.ng.logtrace.trace.FwTrace(Activity.Timers, "Repeating timer, update the endtime");
									LastCalledTimer.End = cynotor.ng.safetickcount.TickCount + LastCalledTimer.Timeout;
								}
								else
								{
									cynotor.ng.logtrace.trace.FwTrace(Activity.Timers, "No repeating timer, remove it");
									ActiveTimers.Remove(LastCalledTimer);
								}

								// If the expiry of the timer is too early, we still call the client - a test application will need some tolerance anyhow
							
								// Notify the client
								LastCalledTimer.iTimers.ITimersExpiry(LastCalledTimer.ClientReference);

								// Recalculate the FirstExpiringTimer
								FirstExpiringTimer = GetFirstExpiringTimer();
							}
						}

						if (FirstExpiringTimer == null)
						{
							// No timers - set the timeout infinite
							Timeout = TimeSpan.FromMilliseconds(-1);
							cynotor.ng.logtrace.trace.FwTrace(Activity.Timers, "No timers left");
						}
						else
						{
							ulong Now = cynotor.ng.safetickcount.TickCount;

							// At least one timer, recalc the timeout for the wait
							if (FirstExpiringTimer.End < Now)
							{
								// If the End is less than now then we set the timeout to 0 which will expire immediately
								Timeout = TimeSpan.FromMilliseconds(0);
								cynotor.ng.logtrace.trace.FwTrace(Activity.Timers, "Expire immediately");
							}
							else
							{
								Timeout = TimeSpan.FromMilliseconds(FirstExpiringTimer.End - Now);
								cynotor.ng.logtrace.trace.FwTrace(Activity.Timers, "Next timer will expire in: {0} for {1}", Timeout.ToString(), FirstExpiringTimer.ClientReference);
							}
						}
						// This is remembered so the next timeout can be matched to the timer it
						// was computed for.
						LastCalledTimer = FirstExpiringTimer;
					}
				}
			}
		}

		/// <summary>
		/// Function to find the first timer about to expire. This is for efficiency to allow control of the sleeping loop
		/// </summary>
		/// <returns>The first timer to expire or null if there are no active timers</returns>
		private TTimer GetFirstExpiringTimer()
		{
			if (ActiveTimers.Count == 0)
				return null;

			ulong MinTime = ActiveTimers.Min(y => y.End);
			// When several timers share the earliest End, the one added first is returned.
			return ActiveTimers.First(x => x.End == MinTime);
		}
	}
}
