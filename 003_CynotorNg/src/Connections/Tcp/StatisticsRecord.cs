/*
 * Holds counters and descriptive fields of one TCP connection, settable only inside the assembly,
 * and derives transfer rates from the byte counters.
 */
using System;

namespace Cynotor.Ng.Connections.Tcp
{
    public class StatisticsRecord
    {
        public DateTime UtcCreateTime { get; internal set; }
        public enum EState { OutboundConfigured, OutboundConnected, InboundConnected, Disconnected };
        public EState State { get; internal set; }
        public string DisplayName { get; internal set; }
        public string RemoteInfo { get; internal set; }
        public string SourceEP { get; internal set; }
        public string TargetEP { get; internal set; }
        public Int64 BytesTX { get; internal set; }
        public Int64 BytesRX { get; internal set; }
        public int Hashcode { get; internal set; }
        /// <summary>
        /// The rate is recomputed at most once per second of local time and cached in between.
        /// Example: BytesTX rising from 5000 to 8000 over 1500 ms gives 3000 / 1.5 = 2000. On the
        /// first read LastCalculationTx is DateTime.MinValue, so the huge interval truncates the
        /// first rate to practically 0 and only sets the baseline.
        /// </summary>
        public Int32 BytesSecTx
        {
            get
            {

                DateTime now = DateTime.Now;
                TimeSpan ts = now - LastCalculationTx;
                if (ts.TotalMilliseconds >= 1000)
                {
                    LastBytesPerSecondTx = (int)((BytesTX - LastNrOfBytesTx) / (ts.TotalMilliseconds / 1000)); ;
                    LastCalculationTx = now;
                    LastNrOfBytesTx = BytesTX;
                }

                return LastBytesPerSecondTx;

            }
        }

        /// <summary>
        /// Same scheme as BytesSecTx with its own baseline fields, so reading one rate never resets
        /// the other.
        /// </summary>
        public Int32 BytesSecRx
        {
            get
            {
                DateTime now = DateTime.Now;
                TimeSpan ts = now - LastCalculationRx;
                if (ts.TotalMilliseconds >= 1000)
                {
                    LastBytesPerSecondRx = (int)((BytesRX - LastNrOfBytesRx) / (ts.TotalMilliseconds / 1000)); ;
                    LastCalculationRx = now;
                    LastNrOfBytesRx = BytesRX;
                }

                return LastBytesPerSecondRx;
            }
        }

        private DateTime LastCalculationTx;
        private int LastBytesPerSecondTx = 0;
        private long LastNrOfBytesTx = 0;

        private DateTime LastCalculationRx;
        private int LastBytesPerSecondRx = 0;
        private long LastNrOfBytesRx = 0;
    }
}
