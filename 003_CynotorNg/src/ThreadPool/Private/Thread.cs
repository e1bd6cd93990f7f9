/*
 * Runs pool work on one OS thread that is reused across jobs. The constructor lists the thread as
 * available in ThreadPool.Instance and starts a loop that blocks on WaitHandle. Start hands over a
 * worker, signals the handle and moves the thread to the busy list. After each worker returns, the
 * loop puts the thread back on the available list and arms an idle timer. If that timer expires
 * before the next Start, Stop removes the thread from the pool and ends its loop.
 */
using Cynotor.Ng.PortalV2;
using Thread = Cynotor.Ng.ThreadPool.Private.Thread;

namespace Cynotor.Ng.ThreadPool.Private
{
	internal class Thread : IThread, Cynotor.Ng.TimersV2.ITimers
	{
		private readonly System.Threading.Thread					MyThread;
		private bool												Running;
		private object												SystemReferenceTimer;
		private string												ThreadName;
		private Cynotor.Ng.ThreadPool.ThreadPool.Priority				Priority;
		private Cynotor.Ng.ThreadPool.ThreadPool.ThreadFunction			Worker;
		private System.Threading.ManualResetEvent					WaitHandle = new System.Threading.ManualResetEvent(false);

		public Thread()
		{
			Running = true;
			MyThread = new System.Threading.Thread(() => ThreadFunc());
			MyThread.Name = "NG ThreadPool";
			// Must come before Start is ever called, because SetBusy only moves a thread to the
			// running list if it finds it on the available list.
			Cynotor.Ng.ThreadPool.ThreadPool.Instance.ThreadStarted(this);
			MyThread.Start();
		}

		public void Start(string Name, Cynotor.Ng.ThreadPool.ThreadPool.Priority Priority, Cynotor.Ng.ThreadPool.ThreadPool.ThreadFunction Worker)
		{
			this.Worker				= Worker;
			ThreadName				= Name;
			this.Priority			= Priority;
			WaitHandle.Set();
			SetBusy();
		}

		public void Stop()
		{
			if (SystemReferenceTimer != null)
			{
				cynotor.ng.timersv2.Cancel(SystemReferenceTimer);
				SystemReferenceTimer = null;
			}
			Running = false;
			WaitHandle.Set();

			Cynotor.Ng.ThreadPool.ThreadPool.Instance.ThreadStopped(this);
		}


		private System.Threading.ThreadPriority GetPriority(Cynotor.Ng.ThreadPool.ThreadPool.Priority Priority)
		{
			switch (Priority)
			{
				case Cynotor.Ng.ThreadPool.ThreadPool.Priority.Lowest:
					return System.Threading.ThreadPriority.Lowest;
				case Cynotor.Ng.ThreadPool.ThreadPool.Priority.Low:
					return System.Threading.ThreadPriority.BelowNormal;
				case Cynotor.Ng.ThreadPool.ThreadPool.Priority.Normal:
					return System.Threading.ThreadPriority.Normal;
				case Cynotor.Ng.ThreadPool.ThreadPool.Priority.High:
					return System.Threading.ThreadPriority.AboveNormal;
				case Cynotor.Ng.ThreadPool.ThreadPool.Priority.Highest:
					return System.Threading.ThreadPriority.Highest;
				default:
					return System.Threading.ThreadPriority.Normal;
			}
		}

		protected void SetBusy()
		{
			if (SystemReferenceTimer != null)
			{
				cynotor.ng.timersv2.Cancel(SystemReferenceTimer);
				SystemReferenceTimer = null;
			}
			Cynotor.Ng.ThreadPool.ThreadPool.Instance.SetBusy(this);
		}

		protected void SetAvailable()
		{
			Cynotor.Ng.ThreadPool.ThreadPool.Instance.SetAvailable(this);
			if (SystemReferenceTimer == null)
			{
				// The idle period is 5*60*1000 = 300000. The timer is armed once per idle spell
				// and cancelled in SetBusy, so only a thread left unused for that long retires.
				cynotor.ng.timersv2.Start(5*60*1000, this, null, out SystemReferenceTimer);
			}
		}

		protected void ThreadFunc()
		{
			while (Running)
			{
				WaitHandle.WaitOne();
				// The handle is reset right after waking, so the next wait blocks until the
				// following Start or Stop.
				WaitHandle.Reset();

				Cynotor.Ng.ThreadPool.ThreadPool.ThreadFunction	Worker;
				lock (cynotor.ng.synchronization)
				{
					// A Stop with no pending worker ends the loop here. A worker handed over just
					// before Stop still runs once.
					if ((Running == false) && (this.Worker == null)) break;
					Worker						= this.Worker;
					this.Worker					= null;
				}

				if (Worker != null)
				{
					MyThread.Priority			= GetPriority(this.Priority);
					Worker();
				}
				lock (cynotor.ng.synchronization)
				{
					// Checked after the worker returns, so a thread stopped during its job neither
					// rejoins the pool nor arms a new idle timer.
					if (!Running) break;
					SetAvailable();
				}
			}
			WaitHandle.Dispose();
			WaitHandle = null;
		}

		void Cynotor.Ng.TimersV2.ITimers.Expired(object SystemReference, object ClientReference)
		{
			// Cleared before Stop so that Stop does not try to cancel the timer that has just
			// fired.
			SystemReferenceTimer = null;
			Stop();
		}
	}

}
