/*
 * Internal contracts of the database cache: connection states, the cache interface with its data,
 * names, statistics, lifecycle and request queue, and a sink for cache statistics.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Data.Odbc;

using System.Collections.Generic;

namespace Cynotor.Ng.Database.Dbs.Private
{
    /// <summary>
    /// eNull comes first, so default(EDbsConnectionState) is eNull.
    /// </summary>
    internal enum EDbsConnectionState
    {
        eNull,
        eIdle,
        eConnecting,
        eConnectFailed,
        eClaimed,
        eExecuting,
        eStopping,
        eStopped
    }

    internal interface IDbsCache
    {
        DataContainer Data { get;}
        String CacheName { get; }
        String ConnectionName { get; }
        String DataSource { get; }
        Int32 PrimaryKeyColumnCount { get; }
        CacheStatistics Statistics { get; }
        String RefreshCommand { get; }
        void SetNewInfo( String DataSource, String Username, String Password, String ConnectionString );
        String GetLastError();
	    Boolean Start();
	    void Stop();
	    void ForceReload();
	    /// <summary>
	    /// Returns a Boolean outcome for queueing the DbsCacheQuery.
	    /// </summary>
	    Boolean QueueRequest( DbsCacheQuery Request );
        void PerformReload();
    }

    internal interface IDbsCacheStatus
    {
        /// <summary>
        /// Receives the statistics of a set of caches in one call.
        /// </summary>
        void update(IEnumerable<CacheStatistics> Statistics);
    }
}
