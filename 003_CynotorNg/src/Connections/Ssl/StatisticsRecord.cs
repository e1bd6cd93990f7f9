/*
 * Holds the description and byte counters of one connection and turns the byte totals into
 * per-second rates on demand. Reading a rate getter is what advances its sample. The getter
 * recomputes at most once per second and otherwise returns the last value it computed.
 */
using System;

namespace Cynotor.Ng.Connections.Ssl
{
	public class StatisticsRecord
	{
		public enum EState
		{
			OutboundConfigured,
			OutboundConnected,
			InboundConnected,
			Disconnected
		}

		public EState State { get; internal set; }
		public string DisplayName { get; internal set; }
		public string CertificateName { get; internal set; }
		public DateTime UtcCreateTime { get; internal set; }
		public string SourceEP { get; internal set; }
		public string TargetEP { get; internal set; }
		public long BytesTX { get; internal set; }
		public long BytesRX { get; internal set; }

		/// <summary>
		/// calculated only on periodic polling
		/// </summary>
		public int BytesSecTx
		{
			get
			{
				var Now = DateTime.Now;
				var ts = Now - LastCalculationTx;
				if (ts.TotalMilliseconds >= 1000)
				{
					// For example, 6000 bytes more than at the last sample over 1500 ms gives 6000
					// / 1.5 = 4000. The first read measures from DateTime.MinValue, so it yields
					// about 0.
					LastBytesPerSecondTx = (int)((BytesTX - LastNrOfBytesTx) / (ts.TotalMilliseconds / 1000));
					LastCalculationTx = Now;
					LastNrOfBytesTx = BytesTX;
				}
				return LastBytesPerSecondTx;
			}
		}
		/// <summary>
		/// Sample state for the Tx rate, kept apart from the Rx fields so the two rates are sampled
		/// independently.
		/// </summary>
		DateTime LastCalculationTx;
		int LastBytesPerSecondTx;
		long LastNrOfBytesTx;

		public int BytesSecRx
		{
			get
			{
				var Now = DateTime.Now;
				var ts = Now - LastCalculationRx;
				if (ts.TotalMilliseconds >= 1000)
				{
					LastBytesPerSecondRx = (int)((BytesRX - LastNrOfBytesRx) / (ts.TotalMilliseconds / 1000));
					LastCalculationRx = Now;
					LastNrOfBytesRx = BytesRX;
				}
				return LastBytesPerSecondRx;
			}
		}
		DateTime LastCalculationRx;
		int LastBytesPerSecondRx;
		long LastNrOfBytesRx;

	}
}
