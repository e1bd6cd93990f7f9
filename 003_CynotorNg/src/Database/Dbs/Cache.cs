/*
 * Holds the process's registry of database-backed caches. Init subscribes to the configuration
 * store and files each CacheBindSet by lower-cased cache name or connection name. CreateCache
 * builds a DbsCache from those entries or from explicit arguments, registers it in Caches and
 * returns it as an opaque object, which Start, Stop, ForceReload and the query calls cast back.
 * Caches ask for reloads through QueueForReload, and one low-priority thread drains that queue.
 * Configuration callbacks update the stored sets and push new credentials into live caches through
 * SetNewInfo. Init must precede reload requests, and Exit cancels the subscription, stops the
 * caches and ends the thread.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Cynotor.Ng.Database.Dbs.Private;
using System.Xml.XPath;
using Cynotor.Ng.LogTrace;
using System.Xml.Xsl;
using System.Xml.Linq;
using Cynotor.Ng.ConfigurationV2;
using System.Threading;


namespace Cynotor.Ng.Database.Dbs
{
    /// <summary>
    /// Process-wide cache manager: creates DbsCache instances, keeps the cache and connection
    /// configurations received from the configuration subscription, and serializes background
    /// reloads on a single thread. Almost every entry point takes the global
    /// cynotor.ng.synchronization lock, so callbacks from caches must not block on another thread
    /// that needs that lock.
    /// </summary>
    public sealed class Cache
        : ISubScribe<CacheBindSet>
    {
        #region singleton

        /// <summary>
        /// The only instance, built by the static initializer below because the constructor is
        /// private. Every caller in the assembly therefore shares one cache list, one pair of
        /// configuration maps and one reload thread.
        /// </summary>
        internal static Cache Instance { get { return _instance; } }
        static Cache _instance = new Cache();

        /// <summary>
        /// Every cache created by any CreateCache overload, in creation order. Entries are added
        /// without a duplicate check, so two calls with the same name register two caches. Stop
        /// leaves the entry in place, and only Exit clears the list. GetStatistics and the
        /// configuration callbacks walk this list.
        /// </summary>
        internal List<IDbsCache> Caches { get; private set; }
        /// <summary>
        /// Caches waiting for PerformReload, filled by QueueForReload and drained by the reload
        /// thread. It is null before Init and after Exit, so QueueForReload must only run between
        /// the two.
        /// </summary>
        Queue<IDbsCache> ReloadQueue = null;
        /// <summary>
        /// Wakes the reload thread. QueueForReload sets it, the thread resets it under the lock
        /// before dequeuing, and Exit sets it and then disposes it, which makes WaitForReload
        /// return false.
        /// </summary>
        ManualResetEvent ReloadResetEvent = null;
        /// <summary>
        /// Created by the first QueueForReload. One thread serves all caches, so reloads run one
        /// after another and never in parallel.
        /// </summary>
        Thread ReloadThread = null;

        #endregion


        #region private properties

        /// <summary>
        /// Configuration sets that name a cache, keyed by lower-cased CacheName. A set that also
        /// carries a connection name is still filed here.
        /// </summary>
        Dictionary<string, CacheBindSet> CacheConfigurations { get; set; }
        /// <summary>
        /// Sets without a cache name but with a connection name, keyed by lower-cased
        /// ConnectionName. CreateCache consults this only when the cache name has no entry.
        /// </summary>
        Dictionary<string, CacheBindSet> CacheConnectionConfigurations { get; set; }
        /// <summary>
        /// Text of the most recent failure from any caller. One field serves all threads, so it is
        /// read and written under the global lock, and the next failing call overwrites it.
        /// </summary>
        string LastError { get; set; }
        /// <summary>
        /// Handle filled by subscribe.Start in Init and handed back to subscribe.Cancel in Exit.
        /// </summary>
        object _SystemReferenceSubscription = null;
        /// <summary>
        /// Set at the end of Init. Exit does nothing unless it is true, so a second Exit is
        /// harmless.
        /// </summary>
        bool _Inited = false;

        #endregion


        #region constructor

        /// <summary>
        /// Only the collections are created here. The reload event and queue wait for Init.
        /// </summary>
        Cache()
        {
            Caches = new List<IDbsCache>();
            CacheConfigurations = new Dictionary<string, CacheBindSet>();
            CacheConnectionConfigurations = new Dictionary<string, CacheBindSet>();
        }

        #endregion






        #region initialize & exit

        /// <summary>
        /// Creates the event and queue that QueueForReload needs, so it must run before any cache
        /// asks for a reload. It returns true in every path.
        /// </summary>
        internal bool Init()
        {
            // Without a management connection no subscription is made and both maps stay empty.
            // The name-based CreateCache overloads then refuse to create caches.
            if (cynotor.InitParameters.ConnectToManagementService)
            {
                IEnumerable<CacheBindSet> Configurations = null;

                // ... subscribe
                cynotor.ng.configurationV2.subscribe.Start(this, null, out _SystemReferenceSubscription, out Configurations, EConfigLocation.MACHINE_SYSTEM, "database\\caches");

                // Startup data goes through the same NewData path as later "new" notifications, so
                // its duplicate and precedence rules apply here too.
                foreach (CacheBindSet Config in Configurations)
                {
                    NewData(Config);
                }
            }

            ReloadResetEvent = new ManualResetEvent(false);
            ReloadQueue = new Queue<IDbsCache>();

            // Set only after the event and queue exist, so Exit never tears down fields that are
            // still null.
            _Inited = true;
            return true;
        }

        /// <summary>
        /// Teardown order: cancel the subscription so no more configuration callbacks arrive, stop
        /// every cache, drop them, then release the reload machinery.
        /// </summary>
        internal void Exit()
        {
            if (_Inited)
            {
                if (cynotor.InitParameters.ConnectToManagementService)
                {
                    // stop subscribe
                    cynotor.ng.configurationV2.subscribe.Cancel(ref _SystemReferenceSubscription);
                }

                // Caches are stopped before the event is released.
                foreach (IDbsCache DbsCache in Caches)
                {
                    DbsCache.Stop();
                }
                Caches.Clear();

                // The lock keeps the reload thread from resetting or dequeuing mid-teardown. The
                // thread checks the event and queue for null under this same lock.
                lock (cynotor.ng.synchronization)
                {
                    // Setting before disposing releases a thread blocked in WaitOne. Its next
                    // WaitForReload sees a null or disposed event and returns false, ending the
                    // loop.
                    ReloadResetEvent.Set(); // let thread finish work
                    // After disposal a WaitOne raises ObjectDisposedException, which WaitForReload
                    // turns into false.
                    ReloadResetEvent.Dispose();
                    ReloadResetEvent = null;
                    ReloadQueue.Clear();
                    ReloadQueue = null;
                }

                _Inited = false;
            }
        }

        #endregion




        #region Public API



        #region Management

        /// <summary>
        /// Returns the loaded table of a cache. It returns null when the reference is not an
        /// IDbsCache or the cache has no data yet. Unlike most entry points it takes no lock.
        /// </summary>
        public System.Data.DataTable GetDataTable(object FrameworkReferenceCache)
        {

            IDbsCache IDbsCache = FrameworkReferenceCache as IDbsCache;
            if (IDbsCache == null || IDbsCache.Data == null)
            {

                return null;
            }
            else
            {

                return IDbsCache.Data.DataTable;
            }
        }

        /// <summary>
        /// True only says that the reference is a cache. CommandText can still come back null.
        /// </summary>
        internal bool GetCommandText(object FrameworkReferenceCache, out string CommandText)
        {
            CommandText = null;

            IDbsCache IDbsCache = FrameworkReferenceCache as IDbsCache;
            if (IDbsCache == null)
            {
                return false;
            }

            CommandText = IDbsCache.RefreshCommand; // null is allowed

            return true;
        }

        /// <summary>
        /// Read under the lock because another entry point may be writing LastError at the same
        /// time.
        /// </summary>
        public string GetLastError()
        {
            lock (cynotor.ng.synchronization)
            {
                return LastError;
            }
        }



        #region CreateCache

        /// <summary>
        /// Uses the ODBC connection type and no connection name. Only a configuration entry for
        /// CacheName can supply credentials here; otherwise the fallback constructor is used.
        /// </summary>
        public bool CreateCache(object ClientReferenceCache, out object FrameworkReferenceCache, ICache ICache, string CacheName, Boolean InitialLoadFromDisk, string RefreshSql, uint ReloadIntervalSec, params string[] PrimaryKey)
        {
            return CreateCache<System.Data.Odbc.OdbcConnection>(ClientReferenceCache, out FrameworkReferenceCache, ICache, CacheName, string.Empty, InitialLoadFromDisk, RefreshSql, ReloadIntervalSec, PrimaryKey);
        }

        /// <summary>
        /// Same as the generic name-based overload, with OdbcConnection as the connection type.
        /// </summary>
        public bool CreateCache(object ClientReferenceCache, out object FrameworkReferenceCache, ICache ICache, string CacheName, string ConnectionName, Boolean InitialLoadFromDisk, string RefreshSql, uint ReloadIntervalSec, params string[] PrimaryKey)
        {
            return CreateCache<System.Data.Odbc.OdbcConnection>(ClientReferenceCache, out FrameworkReferenceCache, ICache, CacheName, ConnectionName, InitialLoadFromDisk, RefreshSql, ReloadIntervalSec, PrimaryKey);
        }

        /// <param name="TConnection">Which kind of DB connection does the Cachemanager use?</param>
        /// <param name="ClientReferenceCache">This object will be the reference back to client when the Cachesystem reloads</param>
        /// <param name="FrameworkReferenceCache">Reference to Cache used for calls to Caching system</param>
        /// <param name="ICache">Interface which provides callback methods for Caching system</param>
        /// <param name="CacheName">Name of Cache</param>
        /// <param name="ConnectionName">Name of the DB connection in configuration</param>
        /// <param name="InitialLoadFromDisk">Should the cache instance's data be initialized from a disk-cached version (if this is supported)?</param>
        /// <param name="RefreshSql">a SQL statement used to refresh the cache</param>
        /// <param name="ReloadIntervalSec">Reload interval in seconds</param>
        /// <param name="PrimaryKey">Array of strings with column names of fields holding the primary key</param>
        public bool CreateCache<TConnection>(object ClientReferenceCache, out object FrameworkReferenceCache, ICache ICache, string CacheName, string ConnectionName, Boolean InitialLoadFromDisk, string RefreshSql, uint ReloadIntervalSec, params string[] PrimaryKey)
            where TConnection : System.Data.IDbConnection, new()
        {
            // Everything below runs under the global lock. Other API calls and configuration
            // callbacks therefore see either no cache or a fully registered one.
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Database))
                {
                    // Refuses a connection type from a different namespace than the one the dbs
                    // layer already uses. In that case the out reference is null and nothing is
                    // registered.
                    if (!cynotor.ng.dbs.CheckDbConnectionNamespace(typeof(TConnection)))
                    {
                        FrameworkReferenceCache = null;
                        LastError = "TConnection does not use the same namespace as other DB connections. This could cause conflicts.";
                        return false;
                    }

                    // Reads the framework parameters through CCynotor.Instance rather than
                    // cynotor.InitParameters as Init does; without a management connection no
                    // cache is created and the out reference is null.
                    if (!CCynotor.Instance._InitCynotorFrameworkParams.ConnectToManagementService)
                    {
                        FrameworkReferenceCache = null;

                        LastError = "Framework was started without configuration";
                        cynotor.ng.logtrace.Log("Framework was started without configuration");
                        return false;
                    }

                    // Stays null when neither map holds a usable entry. The fallback below then
                    // fills it, so the success path never hands out a null reference.
                    DbsCache<TConnection> DbsCache = null;

                    // first, check for CacheName in config
                    if (CacheConfigurations.ContainsKey(CacheName.ToLower()))
                    {
                        // Keys are lower-cased, so "Rates" and "RATES" find the same entry. A null
                        // CacheName throws at ToLower before this point.
                        CacheBindSet Config = CacheConfigurations[CacheName.ToLower()];

                        // ... in DS/U/P mode?
                        if (!string.IsNullOrEmpty(Config.DataSource) && !string.IsNullOrEmpty(Config.Username) && !string.IsNullOrEmpty(Config.Password))
                        {
                            // Credentials take precedence: with DataSource, Username and Password
                            // all set, any ConnectionString is ignored. The cache takes the
                            // configured Config.CacheName spelling, not the caller's.
                            DbsCache = new DbsCache<TConnection>(ClientReferenceCache, ICache, Config.CacheName, InitialLoadFromDisk, Config.DataSource, Config.Username, Config.Password, RefreshSql, ReloadIntervalSec, PrimaryKey);
                        }

                        // ... in ConnectionString mode?
                        else if (!string.IsNullOrEmpty(Config.ConnectionString))
                        {
                            // Reached only when at least one credential field is empty, for
                            // example a set with DataSource and Username but no Password.
                            DbsCache = new DbsCache<TConnection>(ClientReferenceCache, ICache, Config.CacheName, InitialLoadFromDisk, Config.ConnectionString, RefreshSql, ReloadIntervalSec, PrimaryKey);
                        }
                        else
                        {
                            // The incomplete entry leaves DbsCache null. The fallback below then
                            // runs and logs the same message a second time.
                            LastError = "Missing either DataSource, Username and Password or ConnectionString in cache configuration";
                            cynotor.ng.logtrace.Log("Missing either DataSource, Username and Password or ConnectionString in cache configuration for cache: {0}", CacheName);
                        }
                    }
                    // next check for ConnectionName in config
                    else if (CacheConnectionConfigurations.ContainsKey(ConnectionName.ToLower()))
                    {
                        // Consulted only when the cache name has no entry. An entry for the cache
                        // name that lacks credentials does not fall through to here.
                        CacheBindSet Config = CacheConnectionConfigurations[ConnectionName.ToLower()];

                        // ... in DS/U/P mode?
                        if (!string.IsNullOrEmpty(Config.DataSource) && !string.IsNullOrEmpty(Config.Username) && !string.IsNullOrEmpty(Config.Password))
                        {
                            // Same precedence as the cache-name branch, but the cache keeps the
                            // caller's CacheName because the entry is shared by connection.
                            DbsCache = new DbsCache<TConnection>(ClientReferenceCache, ICache, CacheName, InitialLoadFromDisk, Config.DataSource, Config.Username, Config.Password, RefreshSql, ReloadIntervalSec, PrimaryKey);
                        }

                        // ... in ConnectionString mode?
                        else if (!string.IsNullOrEmpty(Config.ConnectionString))
                        {
                            // Connection-string mode for an entry shared by connection name.
                            DbsCache = new DbsCache<TConnection>(ClientReferenceCache, ICache, CacheName, InitialLoadFromDisk, Config.ConnectionString, RefreshSql, ReloadIntervalSec, PrimaryKey);
                        }
                        else
                        {
                            LastError = "Missing either DataSource, Username and Password or ConnectionString in cache configuration";
                            cynotor.ng.logtrace.Log("Missing either DataSource, Username and Password or ConnectionString in cache configuration for cache: {0}", CacheName);
                        }
                    }

                    // no config for CacheName or ConnectionName... we use a fallback
                    if (DbsCache == null)
                    {
                        // Built from the names alone, and later configuration for either name can
                        // still reach it through SetNewInfo. The cache is registered and true is
                        // returned, so LastError is set even though creation succeeded. Callers
                        // cannot treat a non-empty LastError as proof of failure.
                        DbsCache = new DbsCache<TConnection>(ClientReferenceCache, ICache, CacheName, ConnectionName, InitialLoadFromDisk, ReloadIntervalSec, RefreshSql, PrimaryKey);

                        LastError = "Missing either DataSource, Username and Password or ConnectionString in cache configuration";
                        cynotor.ng.logtrace.Log("Missing either DataSource, Username and Password or ConnectionString in cache configuration for cache: {0}", CacheName);
                    }


                    // The caller holds this only as object, and every later entry point casts it
                    // back.
                    FrameworkReferenceCache = DbsCache;

                    cynotor.ng.logtrace.FwTrace(Activity.Database, "Hashcode={0}", GetHashCode());

                    // Registration makes the cache visible to GetStatistics, the configuration
                    // callbacks and Exit.
                    Caches.Add(DbsCache);

                    return true;
                }
            }
        }

        /// <param name="ClientReferenceCache">This object will be the reference back to client when the Cachesystem reloads</param>
        /// <param name="FrameworkReferenceCache">Reference to Cache used for calls to Caching system</param>
        /// <param name="ICache">Interface which provides callback methods for Caching system</param>
        /// <param name="CacheName">Name of Cache</param>
        /// <param name="InitialLoadFromDisk">Should the cache instance's data be initialized from a disk-cached version (if this is supported)?</param>
        /// <param name="ConnectionString">DB connection string</param>
        /// <param name="RefreshSql">a SQL statement used to refresh the cache</param>
        /// <param name="ReloadIntervalSec">Reload interval in seconds</param>
        /// <param name="PrimaryKey">Array of strings with column names of fields holding the primary key</param>
        public bool CreateCache(object ClientReferenceCache, out object FrameworkReferenceCache, ICache ICache, string CacheName, Boolean InitialLoadFromDisk, string ConnectionString, string RefreshSql, uint ReloadIntervalSec, params string[] PrimaryKey)
        {
            // Explicit connection string with the ODBC connection type and no configuration
            // lookup.
            return CreateCache<System.Data.Odbc.OdbcConnection>(ClientReferenceCache, out FrameworkReferenceCache, ICache, CacheName, InitialLoadFromDisk, ConnectionString, RefreshSql, ReloadIntervalSec, PrimaryKey);
        }

        /// <param name="TConnection">Which kind of DB connection does the Cachemanager use?</param>
        /// <param name="ClientReferenceCache">This object will be the reference back to client when the Cachesystem reloads</param>
        /// <param name="FrameworkReferenceCache">Reference to Cache used for calls to Caching system</param>
        /// <param name="ICache">Interface which provides callback methods for Caching system</param>
        /// <param name="CacheName">Name of Cache</param>
        /// <param name="InitialLoadFromDisk">Should the cache instance's data be initialized from a disk-cached version (if this is supported)?</param>
        /// <param name="ConnectionString">DB connection string</param>
        /// <param name="RefreshSql">a SQL statement used to refresh the cache</param>
        /// <param name="ReloadIntervalSec">Reload interval in seconds</param>
        /// <param name="PrimaryKey">Array of strings with column names of fields holding the primary key</param>
        public bool CreateCache<TConnection>(object ClientReferenceCache, out object FrameworkReferenceCache, ICache ICache, string CacheName, Boolean InitialLoadFromDisk, string ConnectionString, string RefreshSql, uint ReloadIntervalSec, params string[] PrimaryKey)
            where TConnection : System.Data.IDbConnection, new()
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Database))
                {
                    // Same namespace guard as the name-based overload.
                    if (!cynotor.ng.dbs.CheckDbConnectionNamespace(typeof(TConnection)))
                    {
                        FrameworkReferenceCache = null;
                        LastError = "TConnection does not use the same namespace as other DB connections. This could cause conflicts.";
                        return false;
                    }

                    // Unlike the name-based overload, this path skips the management-connection
                    // check and both maps, so it works when the framework runs without
                    // configuration. A later configuration entry with the same cache name can
                    // still replace its settings through NewData and SetNewInfo.
                    DbsCache<TConnection> DbsCache = new DbsCache<TConnection>(ClientReferenceCache, ICache, CacheName, InitialLoadFromDisk, ConnectionString, RefreshSql, ReloadIntervalSec, PrimaryKey);


                    FrameworkReferenceCache = DbsCache;

                    cynotor.ng.logtrace.FwTrace(Activity.Database, "Hashcode={0}", GetHashCode());

                    // Registered like every other cache, so statistics, configuration callbacks
                    // and Exit include it.
                    Caches.Add(DbsCache);

                    return true;
                }
            }
        }

        /// <param name="ClientReferenceCache">This object will be the reference back to client when the Cachesystem reloads</param>
        /// <param name="FrameworkReferenceCache">Reference to Cache used for calls to Caching system</param>
        /// <param name="ICache">Interface which provides callback methods for Caching system</param>
        /// <param name="CacheName">Name of Cache</param>
        /// <param name="DataSource">DB data source</param>
        /// <param name="Username">DB username</param>
        /// <param name="Password">DB password</param>
        /// <param name="RefreshSql">a SQL statement used to refresh the cache</param>
        /// <param name="ReloadIntervalSec">Reload interval in seconds</param>
        /// <param name="PrimaryKey">Array of strings with column names of fields holding the primary key</param>
        public bool CreateCache(object ClientReferenceCache, out object FrameworkReferenceCache, ICache ICache, string CacheName, Boolean InitialLoadFromDisk, string DataSource, string Username, string Password, string RefreshSql, uint ReloadIntervalSec, params string[] PrimaryKey)
        {
            // ODBC default for the credentials form; no configuration lookup.
            return CreateCache<System.Data.Odbc.OdbcConnection>(ClientReferenceCache, out FrameworkReferenceCache, ICache, CacheName, InitialLoadFromDisk, DataSource, Username, Password, RefreshSql, ReloadIntervalSec, PrimaryKey);
        }

        /// <param name="TConnection">Which kind of DB connection does the Cachemanager use?</param>
        /// <param name="ClientReferenceCache">This object will be the reference back to client when the Cachesystem reloads</param>
        /// <param name="FrameworkReferenceCache">Reference to Cache used for calls to Caching system</param>
        /// <param name="ICache">Interface which provides callback methods for Caching system</param>
        /// <param name="CacheName">Name of Cache</param>
        /// <param name="DataSource">DB data source</param>
        /// <param name="Username">DB username</param>
        /// <param name="Password">DB password</param>
        /// <param name="RefreshSql">a SQL statement used to refresh the cache</param>
        /// <param name="ReloadIntervalSec">Reload interval in seconds</param>
        /// <param name="PrimaryKey">Array of strings with column names of fields holding the primary key</param>
        public bool CreateCache<TConnection>(object ClientReferenceCache, out object FrameworkReferenceCache, ICache ICache, string CacheName, Boolean InitialLoadFromDisk, string DataSource, string Username, string Password, string RefreshSql, uint ReloadIntervalSec, params string[] PrimaryKey)
            where TConnection : System.Data.IDbConnection, new()
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Database))
                {
                    if (!cynotor.ng.dbs.CheckDbConnectionNamespace(typeof(TConnection)))
                    {
                        FrameworkReferenceCache = null;
                        LastError = "TConnection does not use the same namespace as other DB connections. This could cause conflicts.";
                        return false;
                    }

                    // DataSource, Username and Password are passed exactly as given. This method
                    // does not check them for empty values.
                    DbsCache<TConnection> DbsCache = new DbsCache<TConnection>(ClientReferenceCache, ICache, CacheName, InitialLoadFromDisk, DataSource, Username, Password, RefreshSql, ReloadIntervalSec, PrimaryKey);


                    FrameworkReferenceCache = DbsCache;

                    cynotor.ng.logtrace.FwTrace(Activity.Database, "Hashcode={0}", GetHashCode());

                    // Added without checking for an existing cache of the same name.
                    Caches.Add(DbsCache);

                    return true;
                }
            }
        }

        #endregion




        /// <summary>
        /// Starting is left to the cache itself. On failure the cache's own error text is copied
        /// into LastError, so GetLastError reports the real cause.
        /// </summary>
        public bool Start(object FrameworkReferenceCache)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Database, this))
                {
                    // Any other object, including null, fails with the generic message.
                    if (FrameworkReferenceCache is IDbsCache)
                    {
                        if (((IDbsCache)FrameworkReferenceCache).Start())
                        {
                            return true;
                        }
                        else
                        {
                            // Read from the cache while still holding the lock, so no other call
                            // can change it in between.
                            LastError = ((IDbsCache)FrameworkReferenceCache).GetLastError();
                            return false;
                        }
                    }
                    else
                    {
                        LastError = "FrameworkReferenceCache is not a valid reference to a cache";
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Stops the cache but keeps it in Caches. The same reference can be started again and
        /// still appears in statistics.
        /// </summary>
        public bool Stop(object FrameworkReferenceCache)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Database, this))
                {
                    if (FrameworkReferenceCache is IDbsCache)
                    {
                        ((IDbsCache)FrameworkReferenceCache).Stop();
                        // Returns true without asking the cache for a result.
                        return true;
                    }
                    else
                    {
                        LastError = "FrameworkReferenceCache is not a valid reference to a cache";
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Force reload NOW!
        /// </summary>
        /// <param name="FrameworkReferenceCache"></param>
        public bool ForceReload(object FrameworkReferenceCache)
        {
            // Delegates to the cache's ForceReload. The returned true reflects only that the
            // reference was a cache.
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Database, this))
                {
                    if (FrameworkReferenceCache is IDbsCache)
                    {
                        ((IDbsCache)FrameworkReferenceCache).ForceReload();
                        return true;
                    }

                    LastError = "FrameworkReferenceCache is not a valid reference to a cache";
                    return false;
                }
            }
        }

        /// <summary>
        /// First of three steps for a primary-key lookup. Prepare here, supply key values with
        /// SetQueryPrimaryKeyValues, then run it with ExecuteQuery. The manager does not keep the
        /// query; only the returned reference does.
        /// </summary>
        public bool PrepareQueryPrimaryKey(object FrameworkReferenceCache, ICacheQuery ICacheQuery, object ClientReferenceCacheQuery, out object FrameworkReferenceCacheQuery)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Database, this))
                {
                    if (FrameworkReferenceCache is IDbsCache)
                    {
                        // Binds the query to the cache reference, the client's own reference and
                        // the callback interface that receives results.
                        DbsCacheQuery Query = new DbsCacheQueryByPrimaryKey(FrameworkReferenceCache, ClientReferenceCacheQuery, ICacheQuery);

                        FrameworkReferenceCacheQuery = Query;

                        cynotor.ng.logtrace.FwTrace(Activity.Database, "Hashcode={0}", GetHashCode());

                        return true;
                    }
                    else
                    {
                        LastError = "FrameworkReferenceCache is not a valid reference to a cache";
                        FrameworkReferenceCacheQuery = null;
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Accepts only primary-key queries. A query-string query passed here fails with the
        /// generic message.
        /// </summary>
        public bool SetQueryPrimaryKeyValues(object FrameworkReferenceCacheQuery, params object[] Values)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Database, this))
                {
                    if (FrameworkReferenceCacheQuery is DbsCacheQueryByPrimaryKey)
                    {
                        if (((DbsCacheQueryByPrimaryKey)FrameworkReferenceCacheQuery).SetValues(Values))
                        {
                            return true;
                        }
                        else
                        {
                            // On failure the query's own error text becomes LastError.
                            LastError = ((DbsCacheQuery)FrameworkReferenceCacheQuery).GetLastError();
                            return false;
                        }
                    }
                    else
                    {
                        LastError = "Reference is not a valid Cache Query";
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Query-string counterpart. Prepare here, set the filter with SetQueryQueryStringString
        /// and optionally the order with SetQueryQueryStringSorting, then call ExecuteQuery.
        /// </summary>
        public bool PrepareQueryQueryString(object FrameworkReferenceCache, ICacheQuery ICacheQuery, object ClientReferenceCacheQuery, out object FrameworkReferenceCacheQuery)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Database, this))
                {
                    if (FrameworkReferenceCache is IDbsCache)
                    {
                        DbsCacheQuery Query = new DbsCacheQueryByQueryString(FrameworkReferenceCache, ClientReferenceCacheQuery, ICacheQuery);

                        FrameworkReferenceCacheQuery = Query;

                        cynotor.ng.logtrace.FwTrace(Activity.Database, "Hashcode={0}", GetHashCode());

                        return true;
                    }
                    else
                    {
                        LastError = "FrameworkReferenceCache is not a valid reference to a cache";
                        FrameworkReferenceCacheQuery = null;
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Accepts only query-string queries. QueryString and Args go to the query unchanged.
        /// </summary>
        public bool SetQueryQueryStringString(object FrameworkReferenceCacheQuery, string QueryString, params object[] Args)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Database, this))
                {
                    if (FrameworkReferenceCacheQuery is DbsCacheQueryByQueryString)
                    {
                        if (((DbsCacheQueryByQueryString)FrameworkReferenceCacheQuery).SetQueryString(QueryString, Args))
                        {
                            return true;
                        }
                        else
                        {
                            LastError = ((DbsCacheQuery)FrameworkReferenceCacheQuery).GetLastError();
                            return false;
                        }
                    }
                    else
                    {
                        LastError = "Reference is not a valid Cache Query";
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the ordering of a query-string query, with the same type check and error copy as
        /// the filter setter.
        /// </summary>
        public bool SetQueryQueryStringSorting(object FrameworkReferenceCacheQuery, string OrderString, params object[] Args)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Database, this))
                {
                    if (FrameworkReferenceCacheQuery is DbsCacheQueryByQueryString)
                    {
                        if (((DbsCacheQueryByQueryString)FrameworkReferenceCacheQuery).SetSortString(OrderString, Args))
                        {
                            return true;
                        }
                        else
                        {
                            LastError = ((DbsCacheQuery)FrameworkReferenceCacheQuery).GetLastError();
                            return false;
                        }
                    }
                    else
                    {
                        LastError = "Reference is not a valid Cache Query";
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Works for both query kinds because it tests only the shared DbsCacheQuery base. True
        /// means the request was queued, not that results have arrived.
        /// </summary>
        public bool ExecuteQuery(object FrameworkReferenceCacheQuery)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Database, this))
                {
                    if (FrameworkReferenceCacheQuery is DbsCacheQuery)
                    {
                        if (((DbsCacheQuery)FrameworkReferenceCacheQuery).QueueRequest())
                        {
                            return true;
                        }
                        else
                        {
                            LastError = ((DbsCacheQuery)FrameworkReferenceCacheQuery).GetLastError();
                            return false;
                        }
                    }
                    else
                    {
                        LastError = "Reference is not a valid Cache Query";
                        return false;
                    }
                }
            }
        }
        #endregion







        #endregion

        #region internal API



        /// <summary>
        /// Queue request to reload Cache in super lock
        /// </summary>
        /// <param name="Cache"></param>
        internal void QueueForReload(IDbsCache Cache)
        {
            // Takes no lock itself. Per its summary the caller holds the global lock, which also
            // guards the queue against the reload thread.
            using (CLogTrace.FwFunctionEntry(Activity.Database))
            {
                // A cache already waiting is not queued twice; a second request while it waits is
                // dropped. A request arriving after it was dequeued queues it again.
                if (ReloadQueue.Contains(Cache))
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Database, "Cache {0} is already queued for reload", Cache.CacheName);
                    return;
                }

                // Enqueued before Set, so the woken thread always finds the entry.
                ReloadQueue.Enqueue(Cache);
                ReloadResetEvent.Set();

                // The thread is started lazily, once, by the first request.
                if (ReloadThread == null)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Database, "Starting reload thread");

                    ReloadThread = new Thread(() => { ReloadCaches(); });
                    ReloadThread.Name = "Cynotor.Ng.Dbs.Cache Reload Thread";
                    ReloadThread.Priority = ThreadPriority.Lowest;    // do not bother normal threads
                    ReloadThread.Start();
                }
            }
        }



        /// <summary>
        /// Body of the reload thread. It loops until WaitForReload returns false after Exit.
        /// </summary>
        void ReloadCaches()
        {
            // Ends once Exit nulls or disposes the event.
            while (WaitForReload(ReloadResetEvent))
            {
                // Cleared on each wake-up, so a wake with an empty queue skips the inner loop.
                IDbsCache Cache = null;

                // Reset and dequeue happen under one lock. Any enqueue after this point sets the
                // event again, so a request is never stranded with the event cleared.
                lock (cynotor.ng.synchronization)
                {
                    if (ReloadResetEvent != null)
                    {
                        ReloadResetEvent.Reset();
                    }
                    // Null when woken by Exit, which clears and nulls the queue.
                    Cache = (ReloadQueue != null && ReloadQueue.Count > 0) ? ReloadQueue.Dequeue() : null;
                }

                // Drains the queue so requests made during one wake-up are served without waiting
                // again. For example, three caches queued while one reloads are handled in a row.
                while (Cache != null)
                {
                    // Runs outside the lock, so API calls and configuration callbacks are not
                    // blocked for the length of a database reload.
                    Cache.PerformReload();

                    // Relocks only to take the next entry. Meanwhile the queue may have grown or
                    // been nulled by Exit.
                    lock (cynotor.ng.synchronization)
                    {
                        Cache = (ReloadQueue != null && ReloadQueue.Count > 0) ? ReloadQueue.Dequeue() : null;
                    }
                }
            }
        }

        /// <summary>
        /// Blocks without a timeout until the event is set. It returns false for a null event or
        /// one already disposed, which is how the thread learns to stop.
        /// </summary>
        private static bool WaitForReload(ManualResetEvent ResetEvent)
        {
            try
            {
                // WaitOne with no timeout returns only true, so false here comes solely from a
                // null event.
                return ResetEvent != null && ResetEvent.WaitOne();
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }


        #endregion






        #region dynamic config feedback
        /// <summary>
        /// Dynamic new info listener
        /// </summary>
        void ISubScribe<CacheBindSet>.ISubScribe_New(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, CacheBindSet newConfig)
        {
            // Handled exactly like startup data, including the duplicate and precedence rules.
            NewData(newConfig);
        }


        /// <summary>
        /// Dynamic, changed info listener
        /// </summary>
        void ISubScribe<CacheBindSet>.ISubScribe_Changed(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, CacheBindSet oldConfig, CacheBindSet newConfig)
        {
            // The live cache whose settings will be replaced, if one is found.
            IDbsCache FrameworkReferenceCache = null;

            // A change without an old set does nothing.
            if (oldConfig != null)
            {
                if (!string.IsNullOrEmpty(oldConfig.CacheName))
                {
                    // Removed under the old name and re-added under the new one, so a renamed
                    // entry moves keys. If the new name is already a key, Dictionary.Add throws
                    // ArgumentException.
                    CacheConfigurations.Remove(oldConfig.CacheName.ToLower());

                    // Finds the cache by the new name, case-insensitively, and stops at the first
                    // match. Only that one cache is updated.
                    foreach (IDbsCache DbsCache in Caches)
                    {
                        if (newConfig != null && !string.IsNullOrEmpty(newConfig.CacheName) && DbsCache.CacheName.ToLower().CompareTo(newConfig.CacheName.ToLower()) == 0)
                        {
                            FrameworkReferenceCache = DbsCache;
                            break;
                        }
                    }

                    // When the new set has no cache name, the old entry is simply dropped and no
                    // cache changes.
                    if (newConfig != null && !string.IsNullOrEmpty(newConfig.CacheName))
                    {
                        CacheConfigurations.Add(newConfig.CacheName.ToLower(), newConfig);

                        if (FrameworkReferenceCache != null)
                        {
                            // Pushes the new credentials and connection string into the running
                            // cache.
                            FrameworkReferenceCache.SetNewInfo(newConfig.DataSource, newConfig.Username, newConfig.Password, newConfig.ConnectionString);
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(oldConfig.ConnectionName))
                {
                    // Connection entries follow the same remove-then-add pattern as cache entries.
                    CacheConnectionConfigurations.Remove(oldConfig.ConnectionName.ToLower());

                    if (newConfig != null && !string.IsNullOrEmpty(newConfig.ConnectionName))
                    {
                        CacheConnectionConfigurations.Add(newConfig.ConnectionName.ToLower(), newConfig);
                    }

                    // Every cache using the connection is updated, not only the first. For
                    // example, two caches on connection "Main" both receive the new password.
                    foreach (IDbsCache DbsCache in Caches)
                    {
                        FrameworkReferenceCache = null;

                        if (newConfig != null && !string.IsNullOrEmpty(newConfig.ConnectionName) && DbsCache.ConnectionName.ToLower().CompareTo(newConfig.ConnectionName.ToLower()) == 0)
                        {
                            FrameworkReferenceCache = DbsCache;

                            if (FrameworkReferenceCache != null)
                            {
                                FrameworkReferenceCache.SetNewInfo(newConfig.DataSource, newConfig.Username, newConfig.Password, newConfig.ConnectionString);
                            }
                        }
                    }
                }
                else
                {
                    // A set with neither name cannot be filed in either map.
                    cynotor.ng.guard.SendMailToProgrammer("Dbs Cache config without Name");
                }
            }
        }



        /// <summary>
        /// Dynamic deleted info listener
        /// </summary>
        void ISubScribe<CacheBindSet>.ISubScribe_Deleted(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, CacheBindSet deletedConfig)
        {
            // Only the stored entry is removed. Caches built from it keep the settings they
            // already have until a new entry arrives.
            if (!string.IsNullOrEmpty(deletedConfig.CacheName))
            {
                CacheConfigurations.Remove(deletedConfig.CacheName.ToLower());
            }
            else if (!string.IsNullOrEmpty(deletedConfig.ConnectionName))
            {
                CacheConnectionConfigurations.Remove(deletedConfig.ConnectionName.ToLower());
            }
        }
        #endregion




        /// <summary>
        /// Stores one configuration set and, if a cache with the matching name already exists,
        /// applies the settings to it.
        /// </summary>
        private void NewData(CacheBindSet newCacheConfig)
        {
            // The cache name takes precedence: a set carrying both names is filed only by cache
            // name.
            if (!string.IsNullOrEmpty(newCacheConfig.CacheName))
            {
                // The first entry wins. A case-insensitive duplicate is logged and ignored, so
                // "Rates" followed by "rates" keeps the first set.
                if (!CacheConfigurations.ContainsKey(newCacheConfig.CacheName.ToLower()))
                {
                    CacheConfigurations.Add(newCacheConfig.CacheName.ToLower(), newCacheConfig);

                    // is this Cache used?
                    IDbsCache FrameworkReferenceCache = Caches.Where(c => (string.Compare(newCacheConfig.CacheName, c.CacheName, true) == 0)).FirstOrDefault();
                    // The comparison above ignores case, matching the lower-cased keys. Only the
                    // first matching cache is updated.
                    if (FrameworkReferenceCache != null)
                    {
                        FrameworkReferenceCache.SetNewInfo(newCacheConfig.DataSource, newCacheConfig.Username, newCacheConfig.Password, newCacheConfig.ConnectionString);
                    }
                }
                else
                {
                    cynotor.ng.logtrace.Log("Duplicate Cache name in configuration: {0}", newCacheConfig.CacheName);
                }
            }
            else if (!string.IsNullOrEmpty(newCacheConfig.ConnectionName))
            {
                // Same first-wins rule, keyed by lower-cased connection name.
                if (!CacheConnectionConfigurations.ContainsKey(newCacheConfig.ConnectionName.ToLower()))
                {
                    CacheConnectionConfigurations.Add(newCacheConfig.ConnectionName.ToLower(), newCacheConfig);

                    // Only the first cache on that connection gets the settings here, whereas the
                    // change callback updates all of them.
                    IDbsCache FrameworkReferenceCache = Caches.Where(c => (string.Compare(newCacheConfig.ConnectionName, c.ConnectionName, true) == 0)).FirstOrDefault();
                    if (FrameworkReferenceCache != null)
                    {
                        FrameworkReferenceCache.SetNewInfo(newCacheConfig.DataSource, newCacheConfig.Username, newCacheConfig.Password, newCacheConfig.ConnectionString);
                    }
                }
                else
                {
                    cynotor.ng.logtrace.Log("Duplicate Connectionname in configuration: {0}", newCacheConfig.ConnectionName);
                }
            }
        }




        /// <summary>
        /// Get a List of Statistics with one entry per Cache
        /// </summary>
        public IEnumerable<TCacheStats> GetStatistics()
        {
            // The list is built under the lock, so it reflects one consistent moment and later
            // CreateCache calls do not alter it.
            lock (cynotor.ng.synchronization)
            {
                List<TCacheStats> retVal = new List<TCacheStats>();
                foreach (IDbsCache DbsCache in Caches)
                {
                    // Pairs each registered cache reference with its Statistics object, one entry
                    // per cache, including stopped ones.
                    retVal.Add(new TCacheStats(DbsCache, DbsCache.Statistics));
                }

                return retVal;
            }
        }



    }
}
