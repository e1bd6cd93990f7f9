using System;
namespace Cynotor.Ng.Database.Dbs
{

    /// <summary>
    /// Container
    /// </summary>
    public struct TCacheStats
    {
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="FrameworkReferenceCache"></param>
        /// <param name="Statistics"></param>
        public TCacheStats(object FrameworkReferenceCache, CacheStatistics Statistics) : this()
        {
            this.FrameworkReferenceCache = FrameworkReferenceCache;

            this.Statistics = Statistics;
        }


        /// <summary>
        /// ref int cache
        /// </summary>
        public object FrameworkReferenceCache { get; private set; }

        /// <summary>
        /// statistics
        /// </summary>
        public CacheStatistics Statistics { get; private set; }
    }




    /// <summary>
    /// Statistics of a Cache
    /// </summary>
    public class CacheStatistics
    {
        #region Properties

        /// <summary>
        /// Name of DB Connection used...for ex. ODBC:DataSource/User
        /// </summary>
        public string Database { get; internal set; }

        /// <summary>
        /// Name of the Cache
        /// </summary>
        public string CacheName { get; internal set; }

        /// <summary>
        /// Loaded records
        /// </summary>
        public uint NumberOfRecords { get; internal set; }

        /// <summary>
        /// QueryThreads running
        /// </summary>
        public uint QueryThreads { get; internal set; }

        /// <summary>
        /// queries performed by cache
        /// </summary>
        public uint NrOfQueries { get; internal set; }

        /// <summary>
        /// Calculated queries per second...calculated every ~1 second or so
        /// </summary>
        public int QueriesPerSecond
        {
            // Recomputes at most once per second and otherwise returns the cached rate, so
            // frequent polling does not shrink the sampling window. Example: 500 queries over 2500
            // ms gives 200. The first read after creation measures from DateTime.MinValue, so it
            // yields about 0.
            get
            {
                DateTime Dt = DateTime.Now;
                TimeSpan Ts = Dt - LastCalculation;
                if (Ts.TotalMilliseconds >= 1000.0)
                {
                    // Unsigned subtraction; if NrOfQueries wraps past uint.MaxValue the difference
                    // wraps too, and the result still counts the queries made since the last
                    // sample.
                    LastQueriesPerSecond = (int)((double)(NrOfQueries - LastNrOfQueries) / (Ts.TotalMilliseconds / 1000));

                    LastCalculation = Dt;
                    LastNrOfQueries = NrOfQueries;
                }

                return LastQueriesPerSecond;
            }
        }
        private DateTime LastCalculation;
        private uint LastNrOfQueries;
        private int LastQueriesPerSecond;

        /// <summary>
        /// Current number of queued queries...should always be 0
        /// </summary>
        public uint NumberOfQueriesQueued { get; internal set; }

        #endregion

        #region constructor/destructor
        internal CacheStatistics()
        {
        }
        #endregion

        /// <summary>
        /// Equality compares only CacheName; the hash is taken from CacheName as well, so two equal
        /// instances hash alike in hashed collections.
        /// </summary>
        public override int GetHashCode()
        {
            return CacheName == null ? 0 : CacheName.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (!(obj is CacheStatistics))
            {
                return false;
            }

            if (((CacheStatistics)obj).CacheName != CacheName)
            {
                return false;
            }

            return true;
        }
    }
}
