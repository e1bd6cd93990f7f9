/*
 * Exercises the V1 database layer against PostgreSQL: parameterized non-queries, a batched reader
 * and transactions. xUnit creates an instance per test, but the pool and its up signal are static,
 * so the first constructor starts the pool and later ones reuse it. Each query passes the current
 * instance as its callback target. The callbacks store the error, affected rows, fetched rows or
 * commit flag and signal done, which NonQuery, Reader and the transaction test wait on.
 */
using System;
using System.Collections;
using System.Data;
using System.Threading;
using Cynotor.Ng.Database.Dbs;
using Xunit;

namespace Cynotor.Tests.Database
    {
    /// <summary>
    /// The obsolete Dbs V1 layer on PostgreSQL through its default provider, ODBC (DSN cynotor_test).
    /// </summary>
    public class DbsV1Tests : IConnectionPool, IQueryNonQuery, IQueryReader, ITransaction
        {
        /// <summary>
        /// Shared by every test instance; null only until the first constructor starts it.
        /// </summary>
        private static object pool;
        private static readonly ManualResetEvent poolUp = new ManualResetEvent(false);
        private readonly AutoResetEvent done = new AutoResetEvent(false);
        private readonly ArrayList rows = new ArrayList();
        private string error;
        private int rowsAffected;
        private bool committed;

        public DbsV1Tests()
            {
            Framework.Start();
            // The lock keeps the null check and the start together, so the pool is started once
            // even if instances are built concurrently.
            lock (poolUp)
                {
                if (pool == null)
                    {
                    // The pool builds "dsn=...;uid=...;pwd=..." from source, user and password.
                    Assert.True(cynotor.ng.dbs.connectionpool.Start(null, out pool, 2, Db.Dsn, Db.User, Db.Password, this, "v1test"),
                                cynotor.ng.dbs.connectionpool.GetLastError());
                    // IConnectionPoolUp on the instance passed to Start sets this static signal.
                    Db.Wait(poolUp, "V1 pool up");
                    }
                }
            // Created directly on the server, so the table exists before any pool query.
            Db.Sql("create table if not exists v1test (id integer, name varchar(20))");
            }

        public void IConnectionPoolUp(object c, object f) { poolUp.Set(); }
        public void IConnectionPoolDown(object c, object f, string reason) { }
        public void IConnectionPoolStopped(object c, object f) { }
        public void IQueryNonQueryError(object c, object f, string e, string s) { error = e; done.Set(); }
        public void IQueryNonQuerySuccess(object c, object f, int n) { rowsAffected = n; done.Set(); }
        public void IQueryReaderError(object c, object f, string e, string s) { error = e; done.Set(); }
        public void IQueryReaderNoData(object c, object f) { done.Set(); }
        /// <summary>
        /// Called once per fetch batch; rows keeps appending until end of data.
        /// </summary>
        public void IQueryReaderData(object c, object f, ArrayList data) { rows.AddRange(data); }
        public void IQueryReaderEndOfData(object c, object f) { done.Set(); }
        public void ITransactionEndSuccess(object c, object f, bool isCommitted) { committed = isCommitted; done.Set(); }
        public void ITransactionEndFailed(object c, object f, string e, string s) { error = e; done.Set(); }

        /// <summary>
        /// Values bind in order as p0, p1 and so on to the ? markers; an int binds as Int32 and
        /// anything else as String. Returns the affected row count from the success callback.
        /// </summary>
        private int NonQuery(string sql, object transaction = null, params object[] values)
            {
            object query;
            var dbs = cynotor.ng.dbs.connectionpool;
            Assert.True(dbs.CreateQueryNonQuery(null, pool, this, out query, transaction), dbs.GetLastError());
            Assert.True(dbs.query.PrepareStatement(query, sql));
            for (int i = 0; i < values.Length; i++)
                Assert.True(dbs.query.BindParam(query, "p" + i, values[i] is int ? DbType.Int32 : DbType.String, values[i]));
            Assert.True(dbs.query.ExecuteNonQuery(query), dbs.query.GetLastError());
            Db.Wait(done, sql);
            // error stays null until an error callback, and each test has a fresh instance.
            Assert.Null(error);
            return rowsAffected;
            }

        private ArrayList Reader(string sql, params object[] values)
            {
            object query;
            var dbs = cynotor.ng.dbs.connectionpool;
            // Cleared first because IQueryReaderData only appends.
            rows.Clear();
            Assert.True(dbs.CreateQueryReader(null, pool, this, out query), dbs.GetLastError());
            Assert.True(dbs.query.PrepareStatement(query, sql));
            for (int i = 0; i < values.Length; i++)
                Assert.True(dbs.query.BindParam(query, "p" + i, DbType.Int32, values[i]));
            Assert.True(dbs.query.ExecuteReader(query, 2), dbs.query.GetLastError());
            Db.Wait(done, sql);
            Assert.Null(error);
            return rows;
            }

        [Fact]
        public void NonQueryAndReaderWithParameters()
            {
            Db.Sql("delete from v1test");
            Assert.Equal(1, NonQuery("insert into v1test values (?, ?)", null, 1, "one"));
            // The select copies the one existing row as id 2 and adds id 9, so two rows are
            // inserted.
            Assert.Equal(2, NonQuery("insert into v1test select id + 1, name from v1test union all select 9, 'nine'"));

            // Fetch count 2 hands the three rows over in two batches.
            var found = Reader("select id, name from v1test where id >= ? order by id", 1);
            // Rows are 1, 2 and 9 in id order, so index 1 holds the copied "one" and index 2 holds
            // 9.
            Assert.Equal(3, found.Count);
            Assert.Equal("one", ((object[])found[1])[1]);
            Assert.Equal(9, Convert.ToInt32(((object[])found[2])[0]));
            }

        [Fact]
        public void TransactionRollbackThenCommit()
            {
            Db.Sql("delete from v1test");
            var dbs = cynotor.ng.dbs.connectionpool;
            // The rolled-back pass inserts 1 and the committed pass inserts 2, so only 2 remains.
            foreach (bool commit in new[] { false, true })
                {
                object transaction;
                Assert.True(dbs.StartTransaction(pool, this, null, out transaction), dbs.GetLastError());
                NonQuery("insert into v1test values (?, 'tx')", transaction, commit ? 2 : 1);
                Assert.True(dbs.EndTransaction(transaction, commit), dbs.GetLastError());
                Db.Wait(done, "end of transaction");
                Assert.Null(error);
                Assert.Equal(commit, committed);
                }
            // PostgreSQL's sum over an integer column returns bigint, which arrives as a long.
            Assert.Equal(2L, Db.Sql("select sum(id) from v1test"));
            }
        }
    }
