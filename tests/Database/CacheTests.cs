/*
 * Drives the framework's database cache layers against PostgreSQL: DbsV2 caches over a connection
 * pool, and the older Dbs cache. Each DbsV2 test starts a pool with this object as its callback
 * target, waits for IConnectionPoolUp, and starts a cache. It then waits on the loaded event,
 * which only a load reported with reference "cache" sets, and reads the rows through the framework
 * under its lock. Two tests count cache error lines in the framework log before and after, to show
 * how often a failing table check runs. The V1 tests use separate load and query events and fetch
 * rows by primary key.
 */
using System;
using System.Linq;
using System.Threading;
using Cynotor.Ng.DbsV2.Cache;
using Cynotor.Ng.DbsV2.ConnectionPool;
using Npgsql;
using Xunit;

namespace Cynotor.Tests.Database
    {
    /// <summary>
    /// DbsV2 cache of query rows on PostgreSQL: loads, keeps a dictionary view and reloads on demand.
    /// </summary>
    public class CacheTests : IConnectionPool, ICache
        {
        /// <summary>
        /// Manual reset, so it stays set after an up until a test calls Reset. The pool tests do
        /// that before ending the backends, so the next wait needs a new up.
        /// </summary>
        private readonly ManualResetEvent poolUp = new ManualResetEvent(false);
        /// <summary>
        /// Auto reset: each set is used up by one wait, so every load must be waited for in turn
        /// before the next one is checked.
        /// </summary>
        private readonly AutoResetEvent loaded = new AutoResetEvent(false);
        /// <summary>
        /// Description of the last reported load failure; null means none since it was last
        /// cleared.
        /// </summary>
        private string failure;

        /// <summary>
        /// xUnit makes a new instance per test, so these events start unset in each test.
        /// </summary>
        public CacheTests()
            {
            Framework.Start();
            }

        public void IConnectionPoolUp(object s, object c) { poolUp.Set(); }
        public void IConnectionPoolDown(object s, object c) { }
        public void ICacheLoaded(object s, object c)
            {
            // The dictionary view reports its own load; only the cache's own counts here.
            if ((string)c == "cache")
                loaded.Set();
            }
        public void ICacheLoadFailed(object s, object c, string description) { failure = description; }

        [Fact]
        public void CacheLoadsAndReloads()
            {
            // A fresh table with two rows for each run.
            Db.Sql("drop table if exists v2cache; create table v2cache (id integer, name varchar(20)); insert into v2cache values (1, 'one'), (2, 'two')");
            object pool, cache, byId;
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.connectionpool.Start<NpgsqlConnection>(this, null, out pool, "cachetest", 1, Db.Server, Db.User, Db.Password);
            Db.Wait(poolUp, "pool up");

            // The framework's API is called under its lock, as from its own callbacks. The first
            // load waits for the pool to be seen up; a new view reloads the whole cache.
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.cache.Start<Tuple<int, string>>(pool, this, "cache", out cache, "v2cache", "select id, name from v2cache", 3600, false,
                                                                  row => Tuple.Create((int)row[0], (string)row[1]));
            // First load of both rows, each turned into an (id, name) tuple by the row delegate.
            Db.Wait(loaded, "first load");
            // Keyed by the id in Item1, so byId[3] later finds the row with id 3.
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.cache.RegisterDictionary<int, Tuple<int, string>>(cache, this, "dictionary", out byId, v => v.Item1);
            Db.Wait(loaded, "load for the dictionary");
            // ICacheLoadFailed does not set loaded, so a failed load shows up here or as a
            // timed-out wait.
            Assert.Null(failure);
            lock (cynotor.ng.synchronization)
                Assert.Equal(2, cynotor.ng.dbsV2.cache.GetIEnumerable<Tuple<int, string>>(cache).Count());

            // Row 3 is added directly in the database; the cache sees it after the forced reload
            // below.
            Db.Sql("insert into v2cache values (3, 'three')");
            // Cleared so a failure from the reload is not confused with an earlier one.
            failure = null;
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.cache.ForceReload(cache);
            Db.Wait(loaded, "reload");
            Assert.Null(failure);
            lock (cynotor.ng.synchronization)
                Assert.Equal("three", cynotor.ng.dbsV2.cache.GetDictionary<int, Tuple<int, string>>(byId)[3].Item2);
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.cache.Cancel(cache);
            }

        [Fact]
        public void CacheCancelledWhileItsRowsAreProcessedLetsTheNextCacheLoad()
            {
            Db.Sql("drop table if exists v2cancel; create table v2cancel (id integer); insert into v2cancel values (1), (2)");
            object pool, first, second;
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.connectionpool.Start<NpgsqlConnection>(this, null, out pool, "cachecancel", 1, Db.Server, Db.User, Db.Password);
            Db.Wait(poolUp, "pool up");

            // The first cache is cancelled while its rows are being turned into values; the
            // cache reload thread must then go on to the next cache.
            var processing = new ManualResetEvent(false);
            var cancelled = new ManualResetEvent(false);
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.cache.Start<int>(pool, this, "first", out first, "v2cancelfirst", "select id from v2cancel", 3600, false,
                                                  row => { processing.Set(); cancelled.WaitOne(); return (int)row[0]; });
            Db.Wait(processing, "rows being processed");
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.cache.Cancel(first);
            cancelled.Set();

            // Reference "cache" makes this load set loaded, unlike the first cache's load.
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.cache.Start<int>(pool, this, "cache", out second, "v2cancelsecond", "select id from v2cancel", 3600, false, row => (int)row[0]);
            Db.Wait(loaded, "load after the cancelled one");
            lock (cynotor.ng.synchronization)
                {
                // Two rows from the second cache show that the reload thread moved past the
                // cancelled cache.
                Assert.Equal(2, cynotor.ng.dbsV2.cache.GetIEnumerable<int>(second).Count());
                cynotor.ng.dbsV2.cache.Cancel(second);
                }
            }

        /// <summary>
        /// Opens the log with ReadWrite and Delete sharing, so it can be read while the framework's
        /// logger keeps it open. Counts the lines naming DbsV2.Cache.IQueryReaderError.
        /// </summary>
        private static int CheckErrorsLogged()
            {
            using (var reader = new System.IO.StreamReader(new System.IO.FileStream(cynotor.ng.logtrace.LogFilename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite | System.IO.FileShare.Delete)))
                return reader.ReadToEnd().Split('\n').Count(line => line.Contains("DbsV2.Cache.IQueryReaderError"));
            }

        [Fact]
        public void TableCheckIsNotStartedAgainWhenThePoolComesBackUpDuringItsWait()
            {
            object pool, cache;
            // The application name marks this pool's backends, so the test can end them.
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.connectionpool.Start(this, null, out pool, "cacheauto", 1,
                    connectionString: "dsn=" + Db.Dsn + ";uid=" + Db.User + ";pwd=" + Db.Password + ";pqopt={application_name=v2cacheauto}");
            Db.Wait(poolUp, "pool up");
            // Error lines already in the log from earlier runs; only the increase is checked.
            int before = CheckErrorsLogged();
            // PostgreSQL has no MON_GET_TABLE: the table check fails, is logged and waits 60 s for the next one.
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.cache.Start<int>(pool, this, "cache", out cache, "v2auto", "select 1", new[] { Tuple.Create("public", "v2auto") }, false,
                                                  row => Convert.ToInt32(row[0]));
            // This Start takes a list of (schema, table) pairs instead of the number other tests
            // pass, and the first load still succeeds.
            Db.Wait(loaded, "first load");
            // Polls up to 5 s in 100 ms steps for the check's failure to reach the log, then
            // expects exactly one new line.
            for (int waited = 0; waited < 5000 && CheckErrorsLogged() == before; waited += 100)
                Thread.Sleep(100);
            Assert.Equal(before + 1, CheckErrorsLogged());

            // The pool goes down and up while the check waits: the reload finds the backends ended.
            poolUp.Reset();
            // count() wraps the terminations so the statement returns a single row. Ending these
            // backends is what takes the pool down.
            Db.Sql("select count(pg_terminate_backend(pid)) from pg_stat_activity where application_name = 'v2cacheauto'");
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.cache.ForceReload(cache);
            // Both the new up and the reload are waited for before the log is counted again.
            Db.Wait(poolUp, "pool up again");
            Db.Wait(loaded, "reload");
            // Two seconds is long enough for a check restarted on the new up to fail and log, as
            // the first one did. It is far short of the 60 s wait of the first check, so an extra
            // line could only come from a second start.
            Thread.Sleep(2000);
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.cache.Cancel(cache);
            Assert.Equal(before + 1, CheckErrorsLogged());
            }

        [Fact]
        public void CancelledTableCheckCacheLeavesNoCheckBehindForThePoolsNextUp()
            {
            object pool, cache, plain;
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.connectionpool.Start(this, null, out pool, "cacheautoend", 1,
                    connectionString: "dsn=" + Db.Dsn + ";uid=" + Db.User + ";pwd=" + Db.Password + ";pqopt={application_name=v2cacheautoend}");
            Db.Wait(poolUp, "pool up");
            // Baseline count of matching error lines before this cache starts.
            int before = CheckErrorsLogged();
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.cache.Start<int>(pool, this, "cache", out cache, "v2autoend", "select 1", new[] { Tuple.Create("public", "v2autoend") }, false,
                                                  row => Convert.ToInt32(row[0]));
            Db.Wait(loaded, "first load");
            // Only waits for the table check to fail once before the cache is cancelled; the final
            // count covers the assertion.
            for (int waited = 0; waited < 5000 && CheckErrorsLogged() == before; waited += 100)
                Thread.Sleep(100);
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.cache.Cancel(cache);

            // The last such cache is gone; the pool then goes down and up under a plain cache.
            poolUp.Reset();
            // Ends the backends tagged v2cacheautoend after the last table-check cache is gone.
            Db.Sql("select count(pg_terminate_backend(pid)) from pg_stat_activity where application_name = 'v2cacheautoend'");
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.cache.Start<int>(pool, this, "cache", out plain, "v2autoendplain", "select 1", 3600, false, row => Convert.ToInt32(row[0]));
            // The plain cache takes a number, not a table list. Any check logged after this up
            // could therefore only be one left behind by the cancelled cache.
            Db.Wait(poolUp, "pool up again");
            Db.Wait(loaded, "load of the plain cache");
            Thread.Sleep(2000);
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.cache.Cancel(plain);
            // Exactly one new line: the failure from before the cancel, and none after the new up.
            Assert.Equal(before + 1, CheckErrorsLogged());
            }

        [Fact]
        public void CacheLoadsMoreRowsThanOneReaderBatch()
            {
            // generate_series fills the table with 2500 rows, ids 1 to 2500.
            Db.Sql("drop table if exists v2big; create table v2big (id integer); insert into v2big select generate_series(1, 2500)");
            object pool, cache;
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.connectionpool.Start<NpgsqlConnection>(this, null, out pool, "cachebig", 1, Db.Server, Db.User, Db.Password);
            Db.Wait(poolUp, "pool up");
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.cache.Start<int>(pool, this, "cache", out cache, "v2big", "select id from v2big", 3600, false, row => (int)row[0]);
            Db.Wait(loaded, "load of 2500 rows");
            lock (cynotor.ng.synchronization)
                {
                // All 2500 rows must arrive, not just the first batch.
                Assert.Equal(2500, cynotor.ng.dbsV2.cache.GetIEnumerable<int>(cache).Count());
                cynotor.ng.dbsV2.cache.Cancel(cache);
                }
            }
        }
    }

namespace Cynotor.Tests.Database
    {
    using System.Data;
    using Cynotor.Ng.Database.Dbs;

    /// <summary>
    /// The obsolete Dbs V1 cache (a DataTable loaded through ODBC) with a primary-key lookup and a reload.
    /// </summary>
    public class V1CacheTests : Cynotor.Ng.Database.Dbs.ICache, ICacheQuery
        {
        /// <summary>
        /// Set by every load outcome, whether success with data, success without data or failure,
        /// so a wait ends in each case.
        /// </summary>
        private readonly AutoResetEvent loaded = new AutoResetEvent(false);
        /// <summary>
        /// Set by every query outcome: error, no data or rows.
        /// </summary>
        private readonly AutoResetEvent done = new AutoResetEvent(false);
        /// <summary>
        /// Holds the last delivered rows. The error callback leaves it unchanged, so it is null
        /// only if no query on this instance has delivered rows or no-data.
        /// </summary>
        private DataRow[] found;
        private string failure;

        public V1CacheTests()
            {
            Framework.Start();
            }

        public void ICacheDataLoadSuccess(object c, object f) { loaded.Set(); }
        public void ICacheDataLoadSuccessNoData(object c, object f) { loaded.Set(); }
        public void ICacheDataLoadFailed(object c, object f, string e) { failure = e; loaded.Set(); }
        public void ICacheStopped(object c, object f) { }
        public void ICacheQueryError(object c, object f, string e) { failure = e; done.Set(); }
        public void ICacheQueryNoData(object c, object f) { found = new DataRow[0]; done.Set(); }
        public void ICacheQueryData(object c, object f, DataRow[] rows) { found = rows; done.Set(); }

        /// <summary>
        /// Prepares a primary-key query with this object as its target, sets the key value, runs
        /// the query and waits for one of the three query callbacks. Any step that returns false
        /// fails the test with the cache's last error as message.
        /// </summary>
        private DataRow[] Lookup(object cache, int id)
            {
            object query;
            var caches = cynotor.ng.dbs.cache;
            Assert.True(caches.PrepareQueryPrimaryKey(cache, this, null, out query), caches.GetLastError());
            Assert.True(caches.SetQueryPrimaryKeyValues(query, id), caches.GetLastError());
            Assert.True(caches.ExecuteQuery(query), caches.GetLastError());
            Db.Wait(done, "cache query");
            return found;
            }

        [Fact]
        public void CacheLoadsLooksUpAndReloads()
            {
            // Only one row, so id 2 misses before the reload and hits after it.
            Db.Sql("drop table if exists v1cache; create table v1cache (id integer, name varchar(20)); insert into v1cache values (1, 'one')");
            object cache;
            var caches = cynotor.ng.dbs.cache;
            // "id" is the column that the primary-key lookups below match against.
            Assert.True(caches.CreateCache(null, out cache, this, "v1cache", false, Db.Dsn, Db.User, Db.Password, "select id, name from v1cache", 3600, "id"), caches.GetLastError());
            Assert.True(caches.Start(cache), caches.GetLastError());
            Db.Wait(loaded, "first load");
            Assert.Null(failure);
            Assert.Equal("one", Lookup(cache, 1)[0]["name"]);
            // A miss comes back through ICacheQueryNoData as an empty array, not as null.
            Assert.Empty(Lookup(cache, 2));

            Db.Sql("insert into v1cache values (2, 'two')");
            // The reload is waited for on the same loaded event as the first load.
            Assert.True(caches.ForceReload(cache), caches.GetLastError());
            Db.Wait(loaded, "reload");
            Assert.Null(failure);
            Assert.Equal("two", Lookup(cache, 2)[0]["name"]);
            caches.Stop(cache);
            }

        [Fact]
        public void MalformedConnectionStringFailsTheLoad()
            {
            // Setting a connection string that does not parse throws ArgumentException, not a DbException.
            object cache;
            var caches = cynotor.ng.dbs.cache;
            // "uid" without "=" does not parse. CreateCache and Start still return true, and the
            // failure arrives through ICacheDataLoadFailed.
            Assert.True(caches.CreateCache(null, out cache, this, "v1malformed", false, "dsn=" + Db.Dsn + ";uid", "select 1 as id", 3600, "id"), caches.GetLastError());
            Assert.True(caches.Start(cache), caches.GetLastError());
            Db.Wait(loaded, "failed first load");
            Assert.NotNull(failure);
            caches.Stop(cache);
            }

        /// <summary>A query on a cache whose first load failed is answered with an error.</summary>
        [Fact]
        public void QueryOnACacheWithoutDataIsAnsweredWithAnError()
            {
            object cache;
            var caches = cynotor.ng.dbs.cache;
            Assert.True(caches.CreateCache(null, out cache, this, "v1nodata", false, "dsn=" + Db.Dsn + ";uid", "select 1 as id", 3600, "id"), caches.GetLastError());
            Assert.True(caches.Start(cache), caches.GetLastError());
            Db.Wait(loaded, "failed first load");
            // Cleared so the non-null value checked below can only come from ICacheQueryError.
            failure = null;
            // found is still null because the error callback never sets it and no earlier lookup
            // ran on this instance.
            Assert.Null(Lookup(cache, 1));
            Assert.NotNull(failure);
            caches.Stop(cache);
            }
        }
    }
