/*
 * Runs the DbsV2 framework against PostgreSQL through two shared pools, one ODBC and one Npgsql,
 * with the test instance itself as the callback target for every query and transaction. Each call
 * into the framework is made under cynotor.ng.synchronization. The test then blocks on an event
 * that a callback sets, and reads the result the callback left in a field. The alarm test runs a
 * second framework in its own AppDomain through DbsV2AlarmProcess, whose methods execute there.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Cynotor.Ng.DbsV2.ConnectionPool;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using Cynotor.Ng.DbsV2.ConnectionPool.Transaction;
using Cynotor.Stubs.LsrStandIn;
using Npgsql;
using Xunit;

namespace Cynotor.Tests.Database
    {
    /// <summary>
    /// DbsV2 pools on PostgreSQL: the default ODBC pool (DSN cynotor_test, "?" parameters) and an
    /// Npgsql pool ("@name" parameters, as StepControl needs).
    /// </summary>
    public class DbsV2Tests : IConnectionPool, INonQuery, IQueryReader, IQueryScalar, IQueryDataTable, ITransactionStop
        {
        /// <summary>
        /// IConnectionPoolUp sets this event because it is the client reference passed to its
        /// pool's Start. It is manual-reset and static, so it stays set and the constructors of
        /// later test instances pass their wait at once.
        /// </summary>
        private static readonly ManualResetEvent odbcUp = new ManualResetEvent(false);
        private static readonly ManualResetEvent npgsqlUp = new ManualResetEvent(false);
        /// <summary>
        /// xUnit builds a new instance for each fact, so these pools are static and shared by every
        /// instance. The null check under the lock on odbcUp keeps a later constructor from
        /// starting them again.
        /// </summary>
        private static object odbcPool, npgsqlPool;
        /// <summary>
        /// Each completion and error callback sets this auto-reset event, and each wait consumes
        /// one signal. Results travel in the fields below.
        /// </summary>
        private readonly AutoResetEvent done = new AutoResetEvent(false);
        private readonly List<object[]> rows = new List<object[]>();
        private string error, sqlState;
        private object scalar;
        private DataTable table;

        public DbsV2Tests()
            {
            Framework.Start();
            lock (odbcUp)
                {
                if (odbcPool == null)
                    {
                    // The framework's API is called under its lock, as from its own callbacks.
                    lock (cynotor.ng.synchronization)
                        {
                        cynotor.ng.dbsV2.connectionpool.Start(this, odbcUp, out odbcPool, "v2odbc", 2, Db.Dsn, Db.User, Db.Password);
                        cynotor.ng.dbsV2.connectionpool.Start<NpgsqlConnection>(this, npgsqlUp, out npgsqlPool, "v2npgsql", 2, Db.Server, Db.User, Db.Password);
                        }
                    }
                }
            Db.Wait(odbcUp, "ODBC pool up");
            Db.Wait(npgsqlUp, "Npgsql pool up");
            // Several facts share this table, and each one that counts rows empties it first.
            Db.Sql("create table if not exists v2test (id integer, name varchar(20))");
            }

        /// <summary>
        /// The client reference is the event handed to connectionpool.Start, so this one method
        /// serves both pools.
        /// </summary>
        public void IConnectionPoolUp(object s, object c) { ((ManualResetEvent)c).Set(); }
        public void IConnectionPoolDown(object s, object c) { }
        public void INonQueryError(object s, object c, string d, string state) { error = d; sqlState = state; done.Set(); }
        public void INonQuerySuccess(object s, object c, int n) { scalar = n; done.Set(); }
        public void IQueryReaderError(object s, object c, string d, string state) { error = d; sqlState = state; done.Set(); }
        /// <summary>
        /// A reader can deliver rows across several calls. They are gathered in rows, and done is
        /// set only by the call marked endOfData, so the waiting test sees the whole result.
        /// </summary>
        public void IQueryReaderData(object s, object c, IEnumerable<object[]> data, bool endOfData)
            {
            rows.AddRange(data);
            if (endOfData)
                done.Set();
            }
        public void IQueryScalarError(object s, object c, string d, string state) { error = d; sqlState = state; done.Set(); }
        public void IQueryScalarData(object s, object c, object data) { scalar = data; done.Set(); }
        public void IQueryDataTableError(object s, object c, string d, string state) { error = d; sqlState = state; done.Set(); }
        /// <summary>
        /// disposeData is cleared so that the table kept in the field can still be read by the test
        /// after this callback returns.
        /// </summary>
        public void IQueryDataTableData(object s, object c, DataTable data, ref bool disposeData) { table = data; disposeData = false; done.Set(); }
        public void ITransactionStopSuccess(object s, object c) { done.Set(); }
        public void ITransactionStopFailed(object s, object c, string d, string state) { error = d; done.Set(); }

        /// <summary>
        /// Starts one statement on either a pool or a transaction object and blocks until its
        /// callback. A success leaves the affected-row count in scalar.
        /// </summary>
        private void NonQuery(object poolOrTransaction, string sql, params ParameterBinding[] parameters)
            {
            object query;
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.query.StartNonQuery(poolOrTransaction, this, null, out query, sql, parameters);
            Db.Wait(done, sql);
            Assert.Null(error);
            }

        [Fact]
        public void OdbcPoolQueriesWithPositionalParameters()
            {
            Assert.Equal(ConnectionType.ODBC, cynotor.ng.dbsV2.connectionpool.GetConnectionType(odbcPool));
            Db.Sql("delete from v2test");
            NonQuery(odbcPool, "insert into v2test values (?, ?)", new ParameterBindingInteger(1), new ParameterBindingString("one"));
            NonQuery(odbcPool, "insert into v2test values (?, ?)", new ParameterBindingInteger(2), new ParameterBindingString("two"));
            // Both inserts succeeded, and scalar holds the row count of the second one, which is
            // 1.
            Assert.Equal(1, scalar);

            object query;
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.query.StartReader(odbcPool, this, null, out query, "select id, name from v2test order by id", 1);
            Db.Wait(done, "reader");
            Assert.Equal(new[] { "one", "two" }, rows.Select(r => (string)r[1]));

            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.query.StartScalar(odbcPool, (IQueryScalar)this, null, out query, "select name from v2test where id = ?", new[] { new ParameterBindingInteger(2) });
            Db.Wait(done, "scalar");
            Assert.Equal("two", scalar);

            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.query.StartDataTable(odbcPool, (IQueryDataTable)this, null, out query, "select id from v2test");
            Db.Wait(done, "data table");
            Assert.Equal(2, table.Rows.Count);

            // A data-table query also tells how many rows its statement changed.
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.query.StartDataTable(odbcPool, (IQueryDataTable)this, null, out query, "update v2test set name = upper(name) returning id");
            Db.Wait(done, "update as data table");
            Assert.Null(error);
            Assert.Equal(2, table.Rows.Count);
            // The update changed both rows, so GetRecordsAffected on the query object gives 2. Its
            // returning clause also fills the table with two rows.
            Assert.Equal(2, cynotor.ng.dbsV2.query.GetRecordsAffected(query));
            }

        [Fact]
        public void TransactionsCommitThenRollBackRoundAfterRound()
            {
            // Twenty rounds on one Npgsql pool: a row is inserted and committed, then its delete is
            // rolled back; every row stays.
            Db.Sql("delete from v2test");
            // Round i inserts row i and commits, then deletes row i and rolls back. All twenty
            // rows stay, so the final sum is 1 + 2 + … + 20 = 210.
            for (int i = 1; i <= 20; i++)
                foreach (bool commit in new[] { true, false })
                    {
                    object transaction;
                    lock (cynotor.ng.synchronization)
                        cynotor.ng.dbsV2.transaction.Start(npgsqlPool, null, out transaction);
                    // Npgsql takes named parameters, so the binding carries the name @id that the
                    // statement text uses.
                    NonQuery(transaction, commit ? "insert into v2test values (@id, 'tx')" : "delete from v2test where id = @id", new ParameterBindingInteger(i, "@id"));
                    // Only the commit reports back through ITransactionStop. CancelAndRollback is
                    // given no callback, so the rollback branch does not wait on done.
                    if (commit)
                        {
                        lock (cynotor.ng.synchronization)
                            cynotor.ng.dbsV2.transaction.StopAndCommit(transaction, this);
                        Db.Wait(done, "commit " + i);
                        Assert.Null(error);
                        }
                    else
                        lock (cynotor.ng.synchronization)
                            cynotor.ng.dbsV2.transaction.CancelAndRollback(transaction);
                    }
            // In PostgreSQL, sum over an integer column is bigint. Convert.ToInt64 keeps the
            // comparison independent of the boxed type that comes back.
            Assert.Equal(210L, Convert.ToInt64(Db.Sql("select sum(id) from v2test")));
            }

        [Fact]
        public void BadQueryReachesErrorCallbackWithSqlState()
            {
            object query;
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.query.StartReader(npgsqlPool, this, null, out query, "select * from no_such_table");
            Db.Wait(done, "error");
            Assert.Contains("no_such_table", error);
            // 42P01 is PostgreSQL's SQLSTATE for an undefined table, and the error callback passes
            // it on as state.
            Assert.Equal("42P01", sqlState);
            }

        /// <summary>
        /// A framework of its own (the test process's runs without the LSR) whose commit the
        /// database refuses: the Dbs alarm reaches the LSR stand-in.
        /// </summary>
        [Fact]
        public void RefusedCommitRaisesTheDbsAlarm()
            {
            // The unique check is deferred to commit. A duplicate insert therefore succeeds, and
            // only the commit is refused, with SQLSTATE 23505.
            Db.Sql("create table if not exists v2deferred (id integer unique deferrable initially deferred)");
            Db.Sql("delete from v2deferred");
            string file = Path.Combine(Path.GetTempPath(), "dbsv2-lsr-" + Guid.NewGuid().ToString("N") + ".txt");
            int port = Connections.Peer.FreePort();
            var lsr = new Lsr(file);
            lsr.Start(port);
            // The new domain copies the current setup so it loads the same assemblies. The
            // framework started inside it is separate from this process's one.
            AppDomain domain = AppDomain.CreateDomain("DbsV2Alarm", null, AppDomain.CurrentDomain.SetupInformation);
            try
                {
                var process = (DbsV2AlarmProcess)domain.CreateInstanceAndUnwrap(typeof(DbsV2AlarmProcess).Assembly.FullName, typeof(DbsV2AlarmProcess).FullName);
                process.Start(port);
                // Waits up to 100 × 100 ms, about ten seconds, for the logon line in the Lsr file
                // before the duplicate is committed. The assertions below decide the outcome.
                for (int i = 0; i < 100 && !(File.Exists(file) && File.ReadAllText(file).Contains("logon ")); i++)
                    Thread.Sleep(100);
                Assert.Equal("23505", process.CommitADuplicate());
                string alarm = " eRepeating eErrorDbsError .*Name=eFieldDbsError, Value=23505";
                // Runs the same bounded poll for the repeating DbsError alarm carrying 23505.
                // Assert.Matches then fails the test if it never arrived.
                for (int i = 0; i < 100 && !System.Text.RegularExpressions.Regex.IsMatch(File.ReadAllText(file), alarm); i++)
                    Thread.Sleep(100);
                Assert.Matches(alarm, File.ReadAllText(file));
                process.Exit();
                }
            finally
                {
                // Stops the Lsr even when an assertion throws.
                lsr.Cancel();
                }
            }
        }

    /// <summary>
    /// As a MarshalByRefObject created in the second AppDomain, its methods run there with their
    /// own framework, pool and events, while the test calls them through a proxy.
    /// </summary>
    public class DbsV2AlarmProcess : MarshalByRefObject, IConnectionPool, INonQuery, ITransactionStop
        {
        private readonly ManualResetEvent up = new ManualResetEvent(false);
        private readonly AutoResetEvent done = new AutoResetEvent(false);
        private object pool;
        private string sqlState;

        /// <summary>
        /// The pool is started with a null client reference, so this sets the field instead.
        /// </summary>
        public void IConnectionPoolUp(object s, object c) { up.Set(); }
        public void IConnectionPoolDown(object s, object c) { }
        public void INonQueryError(object s, object c, string d, string state) { sqlState = state; done.Set(); }
        public void INonQuerySuccess(object s, object c, int n) { done.Set(); }
        public void ITransactionStopSuccess(object s, object c) { done.Set(); }
        /// <summary>
        /// A refused commit arrives here, and its state is what CommitADuplicate returns.
        /// </summary>
        public void ITransactionStopFailed(object s, object c, string d, string state) { sqlState = state; done.Set(); }

        /// <summary>Starts the framework towards the LSR on lsrPort and an Npgsql pool.</summary>
        public void Start(int lsrPort)
            {
            Assert.True(new StatusProcess().Start("CynotorDbsV2Alarm", 1, 0, 0, lsrPort, false));
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.connectionpool.Start<NpgsqlConnection>(this, null, out pool, "v2alarm", 1, Db.Server, Db.User, Db.Password);
            Db.Wait(up, "pool up");
            }

        /// <summary>Inserts the same id twice in a transaction; returns the SQL state of its commit.</summary>
        public string CommitADuplicate()
            {
            object transaction, query;
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.dbsV2.transaction.Start(pool, null, out transaction);
                cynotor.ng.dbsV2.query.StartNonQuery(transaction, this, null, out query, "insert into v2deferred values (1), (1)");
                }
            // The insert itself goes through because the check is deferred. The next wait picks up
            // the commit's outcome.
            Db.Wait(done, "insert");
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.transaction.StopAndCommit(transaction, this);
            Db.Wait(done, "commit");
            return sqlState;
            }

        public void Exit() { cynotor.ExitCynotorFramework(); }
        }
    }
