/*
 * Holds per-reader counters and derives a read rate from MessagesRead that is recomputed at most
 * every two seconds. IsPaused reports false until an instance is attached.
 */
using System;

namespace Cynotor.Ng.Kafka.Consumer.Private
{
	public class ConsumerStatistics
	{
		private DateTime? lastTime = null;
		private UInt64 lastRead = 0;
		private UInt64 lastSpeed = 0;

		public string Name { get; internal set; }
		public string Topic { get; internal set; }
		public string ConsumerGroup { get; internal set; }
		public UInt64 MessagesRead { get; internal set; }
		public bool IsPaused { get { return this.Instance?.IsPaused ?? false; } }

		internal IConsumerTopicInstance Instance { get; set; }

		public UInt64 MessagesReadPerSeconds
		{
			//--------------------------------------------------------------------
			get
			{
				var current = DateTime.UtcNow;

				if (this.lastTime == null || this.lastRead > this.MessagesRead)
				{
					this.lastTime = DateTime.UtcNow;
					this.lastRead = this.MessagesRead;
					this.lastSpeed = 0;
					return this.lastSpeed;
				}

				var diffSeconds = (current - this.lastTime.Value).TotalSeconds;

				if (diffSeconds < 2.0)
					return this.lastSpeed;

				// For example, 1,000 messages at the baseline and 1,500 three seconds later give
				// 500 / 3 = 166 after truncation. A counter lower than the baseline instead resets
				// the baseline and reports 0.
				this.lastSpeed = (UInt64)((this.MessagesRead - this.lastRead) / diffSeconds);
				this.lastTime = current;
				this.lastRead = this.MessagesRead;
				return this.lastSpeed;
			}
		}
	}
}
