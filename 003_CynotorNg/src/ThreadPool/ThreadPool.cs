/*
 * Tracks reusable Private.Thread objects in two lists, available and running. StartThread reuses
 * the last available thread or creates a new one. Each thread reports its own moves between the
 * lists through ThreadStarted, SetBusy, SetAvailable and ThreadStopped. Exit stops every thread on
 * either list.
 */
using System.Collections.Generic;

namespace Cynotor.Ng.ThreadPool
{
	public class ThreadPool
	{
		public enum Priority
		{
			Lowest,
			Low,
			Normal,
			High,
			Highest
		}

		public delegate void ThreadFunction();

		public void StartThread(string name, ThreadFunction worker)
		{
			StartThread(name, Priority.Normal, worker);
		}

		public void StartThread(string name, Priority priority, ThreadFunction worker)
		{
			using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.ThreadPool, null))
			{
				lock (cynotor.ng.synchronization)
				{
				Private.Thread Thread = null;
				if (AvailableThreads.Count > 0)
				{
					// SetAvailable appends returning threads, so taking Last reuses the most
					// recently idled thread and leaves older ones to reach their idle timeout.
					Thread = AvailableThreads.Last.Value;
				}
				else
				{
					Thread = new Private.Thread();
				}
				// Start moves the thread to the running list through SetBusy, so the same thread
				// cannot be picked twice.
				Thread.Start(name, priority, worker);
				}
			}
		}

		private readonly LinkedList<Private.Thread> AvailableThreads = new LinkedList<Private.Thread>();
		private readonly LinkedList<Private.Thread> RunningThreads = new LinkedList<Private.Thread>();

		internal static readonly ThreadPool Instance = new ThreadPool();
		private ThreadPool()
		{
		}

		internal bool Init()
		{
			return true;
		}

		internal void Exit()
		{
			// The threads are copied first because Stop calls ThreadStopped, which removes entries
			// from these lists, and changing a LinkedList while enumerating it throws.
			List<Private.Thread> threads = new List<Private.Thread>();

			lock (cynotor.ng.synchronization)
			{
				foreach (Private.Thread thread in AvailableThreads)
				{
					threads.Add(thread);
				}
				foreach (Private.Thread thread in RunningThreads)
				{
					threads.Add(thread);
				}

				foreach (var thread in threads)
				{
					thread.Stop();
				}
			}
		}

		internal void SetBusy(Private.Thread Thread)
		{
			// Only a thread found on the available list is moved; a repeated call finds nothing to
			// remove and changes nothing.
			if (AvailableThreads.Remove(Thread))
			{
				RunningThreads.AddLast(Thread);
			}
		}

		internal void SetAvailable(Private.Thread Thread)
		{
			if (RunningThreads.Remove(Thread))
			{
				AvailableThreads.AddLast(Thread);
			}
		}

		internal void ThreadStarted(Private.Thread Thread)
		{
			AvailableThreads.AddLast(Thread);
		}

		internal void ThreadStopped(Private.Thread Thread)
		{
			AvailableThreads.Remove(Thread);
			RunningThreads.Remove(Thread);
		}
	}
}
