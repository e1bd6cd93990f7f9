using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cynotor.Ng.Database.Elastic;
using Cynotor.Ng.Database.Elastic.Query;
using Cynotor.Stubs.ElasticStandIn;
using Cynotor.Stubs.ManagementService;
using Nest;
using Xunit;
using V1 = Cynotor.Ng.Database.Dbs;
using V2 = Cynotor.Ng.DbsV2.ConnectionPool;

namespace Cynotor.Tests.Database
    {
    /// <summary>
    /// Document type for the Elastic calls; only Name is stored, matched and returned in answers.
    /// </summary>
    public class Order
        {
        public string Name { get; set; }
        }

    /// <summary>
    /// A framework started with ConnectToManagementService on, in an AppDomain of its own, so pools
    /// and Elastic clusters are found by name in database\connectionpools and database\elastic.
    /// </summary>
    public class DbConfiguredProcess : MarshalByRefObject, V1.IConnectionPool, V1.IQueryReader, V2.IConnectionPool, V2.Query.IQueryScalar,
                                       IElastic, IElasticIndex, IElasticSearch<Order>, IElasticBulk
        {
        /// <summary>
        /// Signalled by Done from the completing callbacks, or by IQueryReaderEndOfData; being
        /// auto-reset, each wait in Result consumes exactly one completion.
        /// </summary>
        private readonly AutoResetEvent done = new AutoResetEvent(false);
        /// <summary>
        /// Pool-up signal shared by the V1 and V2 pools; it stays set once signalled, which is why
        /// V2PoolQuery resets it before waiting.
        /// </summary>
        private readonly ManualResetEvent up = new ManualResetEvent(false);
        /// <summary>
        /// Last answer written by a callback; Result reads it only after done has been signalled.
        /// </summary>
        private string result;

        /// <summary>
        /// Runs inside the separate AppDomain, called by the fixture on a task limited to 60
        /// seconds. The framework connects to the management service for its configuration and is
        /// allowed to start as a duplicate instance.
        /// </summary>
        public bool Start()
            {
            cynotor.InitParameters.ConnectToLSR = false;
            cynotor.InitParameters.ConnectToManagementService = true;
            cynotor.InitParameters.RegisterWithVersionServer = false;
            cynotor.InitParameters.AllowDuplicateInstancesToStart = true;
            return cynotor.InitCynotorFramework("CynotorDbTests", "0", 1, 0, 0);
            }

        public void Exit() { cynotor.ExitCynotorFramework(); }

        /// <summary>
        /// Waits up to 20 seconds for the next completion; on timeout it returns a text naming the
        /// step, so a failed assertion shows which step hung.
        /// </summary>
        private string Result(string what)
            {
            return done.WaitOne(20000) ? result : "timed out waiting for " + what;
            }

        /// <summary>
        /// Stores the value before signalling so the thread waiting in Result reads this answer.
        /// </summary>
        private void Done(string value) { result = value; done.Set(); }

        /// <summary>V1 pool by name, then a reader query; returns the value read.</summary>
        public string V1PoolQuery(string poolName)
            {
            object pool, query;
            var dbs = cynotor.ng.dbs.connectionpool;
            // Starts the pool by its configured name with a null first argument, which is the only
            // case in which IConnectionPoolUp sets up; a false return makes the framework's last
            // error the answer.
            if (!dbs.Start(null, out pool, poolName, this))
                return dbs.GetLastError();
            // The pool must be up before a query is created on it.
            if (!up.WaitOne(20000))
                return "V1 pool not up";
            // "select 6 * 7" comes back as one row whose first column, 42, IQueryReaderData turns
            // into "42"; IQueryReaderEndOfData then signals done.
            dbs.CreateQueryReader(null, pool, this, out query);
            dbs.query.PrepareStatement(query, "select 6 * 7");
            dbs.query.ExecuteReader(query, 10);
            return Result("V1 reader");
            }

        /// <summary>
        /// Pool started by V1PoolStart and reused by every later V1PoolQueryWithConnections call.
        /// </summary>
        private object changingPool;

        /// <summary>Starts a V1 pool by a name that has no configuration yet.</summary>
        public string V1PoolStart(string poolName)
            {
            var dbs = cynotor.ng.dbs.connectionpool;
            // Passes "changing" as the first argument, so IConnectionPoolUp does not set up for
            // this pool and readiness is read from statistics instead.
            return dbs.Start("changing", out changingPool, poolName, this) ? "started" : dbs.GetLastError();
            }

        /// <summary>
        /// Waits for the pool started by V1PoolStart to have the given number of connections, all
        /// connected and idle, then runs a reader query on it; returns the value read.
        /// </summary>
        public string V1PoolQueryWithConnections(uint connections)
            {
            var dbs = cynotor.ng.dbs.connectionpool;
            // Polls every 100 ms; after 200 sleeps, about 20 seconds, it gives up and reports the
            // counts seen, for example "1 of 2 connections connected".
            for (int i = 0; ; i++)
                {
                V1.ConnectionPoolStatistics statistics = dbs.GetStatistics(changingPool);
                // All three counts must equal the requested number, so a size change has fully
                // taken effect and every connection is connected and free before the query.
                if (statistics.PoolSize == connections && statistics.Connected == connections && statistics.Free == connections)
                    break;
                if (i == 200)
                    return string.Format("{0} of {1} connections connected", statistics.Connected, statistics.PoolSize);
                Thread.Sleep(100);
                }
            object query;
            dbs.CreateQueryReader(null, changingPool, this, out query);
            dbs.query.PrepareStatement(query, "select 6 * 7");
            dbs.query.ExecuteReader(query, 10);
            return Result("V1 reader");
            }

        /// <summary>
        /// Ignores ups reported with a non-null first argument, such as the pool from V1PoolStart.
        /// </summary>
        void V1.IConnectionPool.IConnectionPoolUp(object c, object f) { if (c == null) up.Set(); }
        void V1.IConnectionPool.IConnectionPoolDown(object c, object f, string reason) { }
        void V1.IConnectionPool.IConnectionPoolStopped(object c, object f) { }
        /// <summary>
        /// Errors and no-data answers complete the wait at once with their text.
        /// </summary>
        void V1.IQueryReader.IQueryReaderError(object c, object f, string e, string s) { Done(e); }
        void V1.IQueryReader.IQueryReaderNoData(object c, object f) { Done("no data"); }
        /// <summary>
        /// Stores without signalling: the first column of the first row in this batch becomes the
        /// answer, and IQueryReaderEndOfData signals later.
        /// </summary>
        void V1.IQueryReader.IQueryReaderData(object c, object f, ArrayList data) { result = Convert.ToString(((object[])data[0])[0]); }
        void V1.IQueryReader.IQueryReaderEndOfData(object c, object f) { done.Set(); }

        /// <summary>V2 pool by configuration name, then a scalar query.</summary>
        public string V2PoolQuery(string configurationName)
            {
            object pool, query;
            // Clears a signal left by an earlier V1 pool; otherwise the wait below would return
            // before this pool is up.
            up.Reset();
            // Every call into dbsV2 and the Elastic layer in this class is made while holding
            // cynotor.ng.synchronization.
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.connectionpool.Start(this, null, out pool, configurationName);
            if (!up.WaitOne(20000))
                return "V2 pool not up";
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.query.StartScalar(pool, (V2.Query.IQueryScalar)this, null, out query, "select 6 * 7");
            return Result("V2 scalar");
            }

        /// <summary>
        /// Unlike the V1 handler, any up of a V2 pool sets up.
        /// </summary>
        void V2.IConnectionPool.IConnectionPoolUp(object s, object c) { up.Set(); }
        void V2.IConnectionPool.IConnectionPoolDown(object s, object c) { }
        void V2.Query.IQueryScalar<object>.IQueryScalarError(object s, object c, string d, string state) { Done(d); }
        /// <summary>
        /// The scalar 42 arrives as an object and becomes "42".
        /// </summary>
        void V2.Query.IQueryScalar<object>.IQueryScalarData(object s, object c, object data) { Done(Convert.ToString(data)); }

        /// <summary>
        /// Indexes one document, bulk-indexes two, then searches the index with a query and a missing
        /// index; returns the steps' results.
        /// </summary>
        public string[] Elastic(string clusterName)
            {
            // Each step waits for its callback before the next starts, so the array holds one
            // answer per step, in order: up, index, bulk, search, search.
            var results = new List<string>();
            object cluster, query;
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbs.elastic.Start(this, null, out cluster, clusterName);
            results.Add(Result("Elastic up"));
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbs.elastic.index.Start(cluster, this, null, out query, new Order { Name = "first" }, d => d.Index("orders").Id("1"));
            results.Add(Result("index"));
            // Two index operations sent as one bulk request; success answers "bulk 2".
            var operations = new IBulkOperation[]
                {
                new BulkIndexOperation<Order>(new Order { Name = "second" }) { Index = "orders", Id = "2" },
                new BulkIndexOperation<Order>(new Order { Name = "third" }) { Index = "orders", Id = "3" },
                };
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbs.elastic.bulk.Start(cluster, this, null, out query, operations);
            results.Add(Result("bulk"));
            // The match clause finds all three names and the term clause removes "third", so the
            // expected answer is "found first,second".
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbs.elastic.search.Start<Order>(cluster, this, null, out query,
                    s => s.Index("orders").Query(q => q.Match(m => m.Field(o => o.Name).Query("First second THIRD")) && !q.Term(o => o.Name, "third")));
            results.Add(Result("search"));
            // An index that does not exist answers through the search error callback.
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbs.elastic.search.Start<Order>(cluster, this, null, out query, s => s.Index("nosuch").MatchAll());
            results.Add(Result("search"));
            // Releases the cluster after the last answer has arrived.
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbs.elastic.Cancel(ref cluster);
            return results.ToArray();
            }

        /// <summary>
        /// One request on a cluster: a bulk creating one id twice, or else one index; returns the up
        /// callback and the answer.
        /// </summary>
        public string[] ElasticOnce(string clusterName, bool bulk)
            {
            object cluster, query;
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbs.elastic.Start(this, null, out cluster, clusterName);
            var results = new List<string> { Result("Elastic up") };
            // The lock covers the whole if/else. Both creates use id "twice" in index "checked",
            // so the second one conflicts; the index branch sets no id.
            lock (cynotor.ng.synchronization)
                if (bulk)
                    cynotor.ng.dbs.elastic.bulk.Start(cluster, this, null, out query, new IBulkOperation[]
                        {
                        new BulkCreateOperation<Order>(new Order { Name = "kept" }) { Index = "checked", Id = "twice" },
                        new BulkCreateOperation<Order>(new Order { Name = "lost" }) { Index = "checked", Id = "twice" },
                        });
                else
                    cynotor.ng.dbs.elastic.index.Start(cluster, this, null, out query, new Order { Name = "lost" }, d => d.Index("orders"));
            // On cluster "gone", whose node port had no server, the answer is the error text the
            // test expects to contain "refused".
            results.Add(Result(bulk ? "bulk" : "index"));
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbs.elastic.Cancel(ref cluster);
            return results.ToArray();
            }

        void IElastic.IElasticUp(object s, object c) { Done("up"); }
        void IElastic.IElasticDown(object s, object c) { Done("down"); }
        void IElasticIndex.IElasticIndexSuccess(object s, object c, string id) { Done("indexed " + id); }
        void IElasticIndex.IElasticIndexError(object s, object c, string error) { Done(error); }
        /// <summary>
        /// Names are sorted so the answer does not depend on hit order; with no hits the answer is
        /// "found ".
        /// </summary>
        void IElasticSearch<Order>.IElasticSearchSuccess(object s, object c, ISearchResponse<Order> response)
            {
            Done("found " + string.Join(",", response.Documents.Select(d => d.Name).OrderBy(n => n)));
            }
        void IElasticSearch<Order>.IElasticSearchError(object s, object c, string error) { Done(error); }
        /// <summary>
        /// A null response gives "no response"; otherwise the item count, then each failed item's
        /// id, status and error type, e.g. "bulk 2 with errors: twice 409
        /// version_conflict_engine_exception".
        /// </summary>
        void IElasticBulk.IElasticBulkResponse(object s, object c, BulkResponse response)
            {
            Done(response == null ? "no response" : "bulk " + response.Items.Count + (response.Errors ? " with errors:" : "") +
                 string.Concat(response.ItemsWithErrors.Select(i => " " + i.Id + " " + i.Status + " " + i.Error.Type)));
            }
        }

    /// <summary>
    /// The management-service stand-in with a pool and an Elastic cluster configured, the Elastic
    /// stand-in, and the configured framework in its own AppDomain.
    /// </summary>
    public class DbConfigurationFixture : IDisposable
        {
        /// <summary>
        /// Key prefix for this process's settings: the lower-case machine name, then the
        /// application name and instance "0" that Start passes to InitCynotorFramework.
        /// </summary>
        private readonly string machine = @"\machines\" + Environment.MachineName.ToLowerInvariant() + @"\cynotordbtests\0\system\";
        /// <summary>
        /// Unique temporary folder for the configuration file, deleted in Dispose.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "cynotor-dbconfig-" + Guid.NewGuid().ToString("N"));
        private readonly Agent agent;
        private readonly AppDomain domain;
        public readonly ElasticServer Elastic = new ElasticServer();
        public readonly DbConfiguredProcess Process;
        public readonly bool Started;

        public DbConfigurationFixture()
            {
            Framework.Start();
            Elastic.Start();
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, "configuration.txt"), new[]
                {
                "[" + machine + @"database\connectionpools\conf]", "name = \"confpool\"", "poolsize = 1",
                "datasource = \"" + Db.Dsn + "\"", "username = \"" + Db.User + "\"", "password = \"" + Db.Password + "\"",
                "[" + machine + @"database\elastic\es]", "name = \"orders\"", "sniffingpool = 0",
                "[" + machine + @"database\elastic\es\nodes\n1]", "hostname = \"127.0.0.1\"", "port = " + Elastic.Port,
                "[" + machine + @"database\elastic\gone]", "name = \"gone\"", "sniffingpool = 0",
                "[" + machine + @"database\elastic\gone\nodes\n1]", "hostname = \"127.0.0.1\"", "port = " + Connections.Peer.FreePort(),
                });
            // The agent serves the written file as the management service's store; Set later
            // changes this same store while the framework runs.
            agent = new Agent(new ConfigurationStore(Path.Combine(folder, "configuration.txt")));
            agent.Start();
            // Created with the same setup as the test domain; the framework started there is
            // unloaded with the domain in Dispose.
            domain = AppDomain.CreateDomain("DbConfiguredProcess", null, AppDomain.CurrentDomain.SetupInformation);
            // DbConfiguredProcess derives from MarshalByRefObject, so this is a proxy and every
            // call on it runs in the other domain.
            Process = (DbConfiguredProcess)domain.CreateInstanceAndUnwrap(typeof(DbConfiguredProcess).Assembly.FullName, typeof(DbConfiguredProcess).FullName);
            var start = Task.Run(() => Process.Start());
            // A timeout or a false return leaves Started false, which every test asserts first.
            Started = start.Wait(TimeSpan.FromSeconds(60)) && start.Result;
            }

        /// <summary>Sets integer or string values of one key under this process's system area, as one commit.</summary>
        public void Set(string key, params object[] namesAndValues)
            {
            // namesAndValues alternates names and values; an int is stored as an integer and
            // anything else is cast to string. For example "poolsize", 2 gives one change of
            // poolsize to integer 2 under machine + key. An odd count or a value of another type
            // throws.
            var changes = new List<ConfigurationChange>();
            for (int i = 0; i < namesAndValues.Length; i += 2)
                changes.Add(new ConfigurationChange
                    {
                    Key = machine + key,
                    Name = (string)namesAndValues[i],
                    NewValue = namesAndValues[i + 1] is int ? ConfigurationValue.FromInteger((int)namesAndValues[i + 1]) : ConfigurationValue.FromString((string)namesAndValues[i + 1]),
                    });
            agent.Store.Apply(changes);
            }

        public void Dispose()
            {
            if (Started)
                Process.Exit();
            try { AppDomain.Unload(domain); } catch (CannotUnloadAppDomainException) { }
            agent.Cancel();
            Elastic.Stop();
            try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }

    public class ConfiguredDatabaseTests : IClassFixture<DbConfigurationFixture>
        {
        private readonly DbConfigurationFixture f;

        public ConfiguredDatabaseTests(DbConfigurationFixture fixture) { f = fixture; }

        [Fact]
        public void PoolsStartFromConfiguration()
            {
            Assert.True(f.Started);
            // Both layers open the same configured pool and answer "42" for select 6 * 7.
            Assert.Equal("42", f.Process.V1PoolQuery("confpool"));
            Assert.Equal("42", f.Process.V2PoolQuery("confpool"));
            }

        [Fact]
        public void ConnectionStringPoolKeepsWorkingAfterAChange()
            {
            Assert.True(f.Started);
            // The pool is started before any configuration for "cspool" exists; the Set below
            // creates it with a connection string instead of datasource, username and password.
            Assert.Equal("started", f.Process.V1PoolStart("cspool"));
            f.Set(@"database\connectionpools\cs", "name", "cspool", "poolsize", 1,
                  "connectionstring", "dsn=" + Db.Dsn + ";uid=" + Db.User + ";pwd=" + Db.Password);
            // Waits for one connected, idle connection before querying.
            Assert.Equal("42", f.Process.V1PoolQueryWithConnections(1));

            // A changed pool size reaches the running pool with the configured connection string.
            f.Set(@"database\connectionpools\cs", "poolsize", 2);
            Assert.Equal("42", f.Process.V1PoolQueryWithConnections(2));
            }

        [Fact]
        public void ElasticIndexesBulksAndSearches()
            {
            Assert.True(f.Started);
            var results = f.Process.Elastic("orders");
            // The fifth answer is the missing-index error.
            Assert.Equal(new[] { "up", "indexed 1", "bulk 2", "found first,second" }, results.Take(4));
            Assert.Contains("index_not_found_exception", results[4]);
            }

        [Fact]
        public void BulkItemErrorsReachTheCaller()
            {
            Assert.True(f.Started);
            // The bulk reports both items and the error of the second create.
            Assert.Equal(new[] { "up", "bulk 2 with errors: twice 409 version_conflict_engine_exception" }, f.Process.ElasticOnce("orders", true));
            }

        [Fact]
        public void ServerDownReachesTheErrorCallback()
            {
            Assert.True(f.Started);
            // The cluster still reports up with nothing listening at its node; the index request
            // then fails with a refused connection.
            var answer = f.Process.ElasticOnce("gone", false);
            Assert.Equal("up", answer[0]);
            Assert.Contains("refused", answer[1]);
            }
        }
    }
