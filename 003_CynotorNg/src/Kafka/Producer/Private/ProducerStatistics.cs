using System;

namespace Cynotor.Ng.Kafka.Producer.Private {
	/// <summary>
	/// These are a snapshot of the producer's statistics
	/// </summary>
	public class ProducerStatistics {
		private DateTime? lastTime;
		private ulong lastRead;
		private ulong lastSpeed;

		/// <summary>
		/// The name of the topic to which these statistics belongs
		/// </summary>
		public string Topic { get; internal set; }
		/// <summary>
		/// How many messages the producer has successfully produced
		/// </summary>
		public ulong MessagesProduced { get; internal set; }
		/// <summary>
		/// How many messages the producer has tried but failed to produced
		/// </summary>
		public ulong MessagesFailed { get; internal set; }


		/// <summary>
		/// The speed of the producer in messages per seconds.
		/// Will be updated every two seconds.
		/// </summary>
		public ulong MessagesProducedPerSecond {
			// The first read, or a counter that went backwards, restarts the measurement and
			// returns 0.
			get {
				DateTime now = DateTime.UtcNow;
				if(lastTime == null || lastRead > MessagesProduced) {
					lastTime = DateTime.UtcNow;
					lastRead = MessagesProduced;
					lastSpeed = 0;
				} else {
					double FrameSeconds = (now - lastTime.Value).TotalSeconds;
					// The rate is recomputed only when two seconds have passed, for example 500
					// messages in 2.5 s gives 200; calls in between return the last value.
					if(FrameSeconds >= 2) {
						lastSpeed = (ulong) ((MessagesProduced - lastRead) / FrameSeconds);
						lastTime = now;
						lastRead = MessagesProduced;
					}
				}
				return lastSpeed;
			}
		}

	}
}
