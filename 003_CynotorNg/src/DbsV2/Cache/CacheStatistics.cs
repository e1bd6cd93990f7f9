/*
 * Per-cache figures exposed through GetStatistics; the fixed fields are set once by the owning
 * instance, while RowCount, CollectionCount and LastReload can only be updated from inside this
 * assembly.
 */
using System;
using Cynotor.Ng.Synchronization1;

namespace Cynotor.Ng.DbsV2.Cache
{
    public class CacheStatistics
    {
        public readonly object SystemReferenceCache;
        public readonly string CacheName;
        public readonly string Sql;
        /// <summary>
        /// Holds "AutoReload", the interval in seconds formatted with group separators, or
        /// "GeneralInfo (id)", depending on how the owning instance was configured.
        /// </summary>
        public readonly string ReloadInterval;

        internal CacheStatistics(object SystemReferenceCache, string CacheName,  string Sql, string ReloadInterval)
        {
            this.SystemReferenceCache = SystemReferenceCache;
            this.CacheName = CacheName;
            this.Sql = Sql;
            this.ReloadInterval = ReloadInterval;
        }

        public Int32 RowCount { get; internal set; }
        public Int32 CollectionCount { get; internal set; }
        public DateTime LastReload { get; internal set; }
    }
}
