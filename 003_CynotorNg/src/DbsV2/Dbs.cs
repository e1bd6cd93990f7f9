using Cynotor.Ng.DbsV2.Query;
using Cynotor.Ng.DbsV2.Query.Private;
using Cynotor.Ng.DbsV2.StepControl;
using Cynotor.Ng.DbsV2.StepControl.Private;
using Cynotor.Ng.DbsV2.Transaction;
using Cynotor.Ng.DbsV2.Transaction.Private;
using Cynotor.Ng.Dependency;
using Cynotor.Ng.DependencyV2.Private;
using Cynotor.Ng.Fcr;
using Cynotor.Ng.DbsV2.ConnectionPool;
using Cynotor.Ng.DbsV2.Cache;
using Cynotor.Ng.DbsV2.Cache.Private;

namespace Cynotor.Ng.DbsV2
{
    /// <summary>
    /// This class is the module entry to all dbs functions. 
    /// </summary>
    public class Dbs
    {
        #region interfaces
        /// <summary>
        /// Is an interface to the database that acts as database to many clients.
        /// </summary>
        public ConnectionPool.ConnectionPool connectionpool
        {
            get { return ConnectionPoolImplementation.Instance; }
        }

        /// <summary>
        /// Use this only for non processdata database with stepcontrol wrappers.
        /// </summary>
        public StepControl.StepControl stepcontrol
        {
            get { return StepControlImplementation.Instance; }
        }

        public Query.Query query
        {
            get { return QueryImplementation.Instance; }
        }

        public Transaction.Transaction transaction
        {
            get { return TransactionImplementation.Instance; }
        }

        public Cache.Cache cache
        {
            get { return CacheImplementation.Instance; }
        }
        #endregion

        /// <summary>
        /// Private constructor to only use one instance allocated to the static handle Instance.
        /// </summary>
        private Dbs()
        {
        }

        internal static readonly Dbs Instance = new Dbs();

        internal bool Init()
        {
            // Initialisation runs in order: the connection pool first, then the cache.
            if (ConnectionPoolImplementation.Instance.Init())
            {
                if (CacheImplementation.Instance.Init())
                {
                    return true;
                }

                // If the cache fails, the pool that was already started is shut down again, so a
                // failed Init leaves nothing running.
                ConnectionPoolImplementation.Instance.Exit();
                return false;
            }
            return false;
        }

        /// <summary>
        /// This method is called from the system stop not from within the dbs module.
        /// Clients should not call this method.
        /// </summary>
        internal void Exit()
        {
            // Both are shut down under the shared lock, so no other holder of that lock can use
            // them partway through the shutdown.
            lock (cynotor.ng.synchronization)
            {
                ConnectionPoolImplementation.Instance.Exit();
                CacheImplementation.Instance.Exit();
            }
        }
    }
}
