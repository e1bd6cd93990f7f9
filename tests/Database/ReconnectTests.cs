/*
 * Checks that a V2 pool of one connection reports losing it and then reconnects. The test reads
 * the server process id behind the pool's connection and ends that process from a separate Npgsql
 * connection. It then queries again through the pool and expects a different id. The callbacks
 * record pool events in order and hand scalar results or errors back to Scalar through done.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cynotor.Ng.DbsV2.ConnectionPool;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using Npgsql;
using Xunit;

namespace Cynotor.Tests.Database
    {
    /// <summary>
    /// A pool of one ODBC connection whose server process is ended: the loss is reported and the
    /// pool connects again. Only the backend this pool opened is ended.
    /// </summary>
    public class ReconnectTests : IConnectionPool, IQueryScalar
        {
        private readonly AutoResetEvent done = new AutoResetEvent(false);
        private readonly AutoResetEvent up = new AutoResetEvent(false);
        /// <summary>
        /// Locked in each callback; the test expects exactly up, down, up, so a scalar error
        /// recorded here would fail it.
        /// </summary>
        private readonly List<string> events = new List<string>();
        private object scalar;

        public void IConnectionPoolUp(object s, object c) { lock (events) events.Add("up"); up.Set(); }
        public void IConnectionPoolDown(object s, object c) { lock (events) events.Add("down"); }
        /// <summary>
        /// A failed query leaves null as the result and is recorded as an event.
        /// </summary>
        public void IQueryScalarError(object s, object c, string d, string state) { lock (events) events.Add("error " + state + " " + d); scalar = null; done.Set(); }
        public void IQueryScalarData(object s, object c, object data) { scalar = data; done.Set(); }

        private object Scalar(object pool, string sql)
            {
            object query;
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.query.StartScalar(pool, (IQueryScalar)this, null, out query, sql);
            Db.Wait(done, sql);
            return scalar;
            }

        [Fact]
        public void LostConnectionIsReportedAndPoolReconnects()
            {
            Framework.Start();
            object pool;
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.connectionpool.Start(this, null, out pool, "v2reconnect", 1, Db.Dsn, Db.User, Db.Password);
            Db.Wait(up, "pool up");
            var pid = Convert.ToInt32(Scalar(pool, "select pg_backend_pid()"));
            using (var connection = new NpgsqlConnection(Db.Npgsql))
                {
                connection.Open();
                using (var command = new NpgsqlCommand("select pg_terminate_backend(@pid)", connection))
                    {
                    command.Parameters.AddWithValue("pid", pid);
                    // pg_terminate_backend returns true once the backend has been signalled.
                    Assert.Equal(true, command.ExecuteScalar());
                    }
                }
            // psqlODBC reports SQLSTATE 57P01; the connection is rebuilt and the query runs again on it.
            var again = Convert.ToInt32(Scalar(pool, "select pg_backend_pid()"));
            // up is auto-reset, so this waits for a second up after the first one was consumed.
            Db.Wait(up, "pool up again");
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.connectionpool.Cancel(ref pool);
            Assert.Equal(new[] { "up", "down", "up" }, events);
            // A different id shows that the query ran on a new connection.
            Assert.NotEqual(pid, again);
            }
        }
    }
