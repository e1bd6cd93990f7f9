/*
 * Holds a snapshot of one connection pool's counters. An instance is created either with only a
 * pool reference or from a TDbsStats object, whose Statistics values CopyValues casts to int.
 * CopyValues also restarts the rate window, so QueriesPerSecond measures from the moment of the
 * last copy. The rate is recomputed only when at least a second has passed since the previous
 * computation; otherwise the cached figure is returned.
 */
using System;

namespace Cynotor.Ng.DbsV2.ConnectionPool
{
    public class ConnectionPoolStatistics
    {
        public object SystemReferenceConnectionPool { get; private set; }

        public string Database { get; internal set; }
        public string DatabaseType { get; internal set; }
        public int PoolSize { get; internal set; }
        public int Connected { get; internal set; }
        public int Free { get; internal set; }
        public int InUse { get; internal set; }
        public int InUseMax { get; internal set; }
        public int NrOfQueries { get; internal set; }
        public int NrOfClaimsWhileFull { get; internal set; }
        public string LastConnectionError { get; internal set; }
        public int AverageDurationMs { get; internal set; }

        /// <summary>
        /// Start of the current rate window; QueriesPerSecond divides the queries counted since
        /// this moment by the time elapsed.
        /// </summary>
        DateTime LastCalculation;

        /// <summary>
        /// Query count at the start of the window; QueriesPerSecond subtracts it from NrOfQueries.
        /// </summary>
        int LastNrOfQueries;
        /// <summary>
        /// Cached rate returned between recalculations; CopyValues seeds it with the copied rate,
        /// so any read within the first second returns that value.
        /// </summary>
        int LastQueriesPerSecond;

        internal ConnectionPoolStatistics(object SystemReferenceConnectionPool)
        {
            this.SystemReferenceConnectionPool = SystemReferenceConnectionPool;
        }

        internal ConnectionPoolStatistics(Cynotor.Ng.Database.Dbs.TDbsStats StatsV1)
        {
            this.SystemReferenceConnectionPool = StatsV1.FrameworkReferenceConnectionPool;
            CopyValues(StatsV1);
        }

        /// <summary>
        /// Replaces every copied counter and restarts the rate window, so a later QueriesPerSecond
        /// only counts queries added after this call.
        /// </summary>
        internal void CopyValues(Cynotor.Ng.Database.Dbs.TDbsStats StatsV1)
        {
            Database = StatsV1.Statistics.Database;
            PoolSize = (int)StatsV1.Statistics.PoolSize;
            Connected = (int)StatsV1.Statistics.Connected;
            Free = (int)StatsV1.Statistics.Free;
            InUse = (int)StatsV1.Statistics.InUse;
            InUseMax = (int)StatsV1.Statistics.InUseMax;
            NrOfQueries = (int)StatsV1.Statistics.NrOfQueries;
            NrOfClaimsWhileFull = (int)StatsV1.Statistics.NrOfClaimsWhileFull;
            LastQueriesPerSecond = StatsV1.Statistics.QueriesPerSecond;
            // AverageDurationMs is not taken from StatsV1; each copy sets it to -1.
            AverageDurationMs = -1;
            LastCalculation = DateTime.Now;
            LastNrOfQueries = NrOfQueries;
        }

        public int QueriesPerSecond
        {
            get
            {
                DateTime Now = DateTime.Now;
                TimeSpan Duration = Now - LastCalculation;
                // Reads within a second of the last computation return the cached value unchanged.
                // For example, a read 400 ms after CopyValues yields the copied rate.
                if (Duration.TotalMilliseconds >= 1000)
                {
                    // Example: 2500 new queries over 2000 ms give (2500 / 2.0) = 1250.
                    // LastNrOfQueries is set to the copied count when the window restarts, so only new queries count.
                    LastQueriesPerSecond = (int)((NrOfQueries - LastNrOfQueries) / (Duration.TotalMilliseconds / 1000.0));
                    LastCalculation = Now;
                    LastNrOfQueries = NrOfQueries;
                }
                return LastQueriesPerSecond;
            }
        }
    }
}
