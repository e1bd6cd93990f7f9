namespace Cynotor.Ng
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// A generic priority queue. Items are queued by type T, with an integer priority.
	/// </summary>
	/// <remarks>
	/// Operations lock on the instance. The Count property is read without a lock.
	/// </remarks>
	public class PriorityQueue<T> : IComparer<int>
	{
		/// <summary>
		/// Keys are kept in descending order by the comparer below, so enumerating the dictionary
		/// visits the highest priority first.
		/// </summary>
		readonly SortedDictionary<int, Queue<T>> Queues;

		/// <summary>
		/// Changed only under the instance lock, but read without it, so a reader may see a stale
		/// value.
		/// </summary>
		public int Count { get; private set; }

        public PriorityQueue()
        {
            Queues = new SortedDictionary<int, Queue<T>>(this);
        }

		public void Clear()
		{
			lock (this)
			{
				foreach (KeyValuePair<int, Queue<T>> Kvp in Queues)
				{
					Kvp.Value.Clear();
				}
				Queues.Clear();
				Count = 0;
			}
		}

		public bool Contains(T item)
		{
			lock (this)
			{
				foreach (KeyValuePair<int, Queue<T>> Kvp in Queues)
				{
					if (Kvp.Value.Contains(item))
					{
						return true;
					}
				}
				return false;
			}
		}

		public T Dequeue()
		{
			lock (this)
			{
				// Queues are left in the dictionary after they empty, so empty queues have to be
				// skipped here. The first non-empty one is the highest priority, and within that
				// priority items come out in FIFO order.
				foreach (KeyValuePair<int, Queue<T>> Kvp in Queues)
				{
					if (Kvp.Value.Count > 0)
					{
                        Count--;
						return Kvp.Value.Dequeue();
					}
				}
				throw new InvalidOperationException("The queue is empty");
			}
		}

		public void Enqueue(int Priority, T item)
		{
			lock (this)
			{
				Queue<T> Queue;
				// Each distinct priority gets its own queue the first time it is used.
				if (!Queues.TryGetValue(Priority, out Queue))
				{
					Queue = new Queue<T>();
					Queues.Add(Priority, Queue);
				}

                Queue.Enqueue(item);
                Count++;
			}
		}

		public T Peek()
		{
			lock (this)
			{
				foreach (KeyValuePair<int, Queue<T>> Kvp in Queues)
				{
					if (Kvp.Value.Count > 0)
					{
						return Kvp.Value.Peek();
					}
				}

				throw new InvalidOperationException("The queue is empty");
			}
		}


		/// <summary>
		/// Compare the x and y priorities of ints.
		/// </summary>
		/// <remarks>
		/// By inverting the normal sense of comparison, higher priority numbers come before lower numbers. So
		/// priority 42 comes before priority 2 etc
		/// </remarks>
		int IComparer<int>.Compare(int x, int y)
		{
			// Subtraction can overflow for priorities far apart with opposite signs, for example
			// int.MaxValue and -1, and then the order comes out wrong. Keep priorities in a range
			// where y - x fits in an int.
			return y - x;
		}
	}

}
