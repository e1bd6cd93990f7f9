/*
 * Drives StepControl on PostgreSQL with the test instance acting as both creator and step handler.
 * A step is created under a key of step set and hash1, and the framework hands it to the handler
 * registered for its current step. The handler's stop call then decides where it goes next. Each
 * test polls the control, passive and history tables directly to see where the row ended up. Every
 * creation result and every handled step sets the one done event, so the tests wait once per
 * expected callback.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cynotor.Ng.DbsV2.ConnectionPool;
using Cynotor.Ng.DbsV2.StepControl.Create;
using Cynotor.Ng.DbsV2.StepControl.Handler;
using Npgsql;
using Xunit;

namespace Cynotor.Tests.Database
    {
    /// <summary>
    /// 7 is the stepsetid that the tests' SQL filters on.
    /// </summary>
    public enum TestStepSet : ushort { Orders = 7 }
    public enum TestStep { Received, Checked, Done, Removed }
    /// <summary>Dependency name of a second step control on the same tables.</summary>
    public enum TestStepControl { StepControlRemove }

    /// <summary>
    /// StepControl on PostgreSQL (tables from 003_CynotorNg/src/DbsV2/StepControl/schema.sql): a step
    /// is created, picked up by its handler, committed to the next step and finished.
    /// </summary>
    public class StepControlTests : IConnectionPool, ICreate, IStepHandler
        {
        /// <summary>
        /// This event is per instance, so each fact starts its own pool and waits for it.
        /// </summary>
        private readonly ManualResetEvent poolUp = new ManualResetEvent(false);
        private readonly AutoResetEvent done = new AutoResetEvent(false);
        /// <summary>
        /// Handler calls can come from framework threads, which is why additions are made under a
        /// lock on the list.
        /// </summary>
        private readonly List<string> executed = new List<string>();
        private string error;
        /// <summary>
        /// ICreate_Ok sets this, and it is true when the key was already present.
        /// </summary>
        private bool existed;

        public StepControlTests()
            {
            Framework.Start();
            }

        public void IConnectionPoolUp(object s, object c) { poolUp.Set(); }
        public void IConnectionPoolDown(object s, object c) { }
        public void ICreate_Error(object s, object c, string description) { error = description; done.Set(); }
        public void ICreate_Ok(object s, object c, bool alreadyExisted) { existed = alreadyExisted; done.Set(); }

        /// <summary>
        /// Step names are compared as strings with the enum names. Removed is stopped and removed
        /// with its comment, and Received is committed on to Checked. Anything else, here Checked,
        /// is committed to Done and finished.
        /// </summary>
        public void IStepHandler_Execute(object systemReferenceHandler, object clientReference, Ng.DbsV2.StepControl.Step.Step step)
            {
            lock (executed)
                executed.Add(step.MyStep);
            if (step.MyStep == TestStep.Removed.ToString())
                {
                // The comment is set before StopAndRemove so that it reaches the history row the
                // second test looks for.
                step.Comment = "no longer wanted";
                step.StopAndRemove();
                }
            else if (step.MyStep == TestStep.Received.ToString())
                step.StopAndCommit(TestStep.Checked, null, "checked");
            else
                step.StopCommitAndFinish(TestStep.Done);
            done.Set();
            }

        [Fact]
        public void StepRunsThroughItsChain()
            {
            // Ticks of the current time give a hash1 unlikely to repeat between runs, so rows from
            // earlier runs stay out of the counts.
            long hash1 = DateTime.UtcNow.Ticks;
            object pool, stepControl, create, h1, h2;
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.connectionpool.Start<NpgsqlConnection>(this, null, out pool, "stepcontrol", 2, Db.Server, Db.User, Db.Password);
            Db.Wait(poolUp, "pool up");
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.dbsV2.stepcontrol.Start(pool, out stepControl, "STEPCONTROL");
                // Each step of the chain, Received and Checked, gets its own handler registration.
                cynotor.ng.dbsV2.stepcontrol.handler.Start(stepControl, this, null, out h1, TestStepSet.Orders, TestStep.Received);
                cynotor.ng.dbsV2.stepcontrol.handler.Start(stepControl, this, null, out h2, TestStepSet.Orders, TestStep.Checked);
                cynotor.ng.dbsV2.stepcontrol.create.Start(stepControl, this, null, out create, TestStepSet.Orders, TestStep.Received, hash1, 2);
                }
            Db.Wait(done, "create");
            Assert.Null(error);
            Assert.False(existed);

            // The second step only exists after the first one commits, so executed holds them in
            // chain order.
            Db.Wait(done, "first step");
            Db.Wait(done, "second step");
            Assert.Equal(new[] { "Received", "Checked" }, executed);

            // The finished step leaves the control table for the passive one; the history has
            // the creation and both executions.
            string key = " where stepsetid = 7 and hash1 = " + hash1;
            // The row can reach the passive table after the handler has signalled, so this polls
            // for up to about ten seconds.
            for (int i = 0; i < 100 && (long)Db.Sql("select count(*) from stepcontrol.stepcontrol_passive" + key) == 0; i++)
                Thread.Sleep(100);
            Assert.Equal(1L, Db.Sql("select count(*) from stepcontrol.stepcontrol_passive" + key));
            Assert.Equal(0L, Db.Sql("select count(*) from stepcontrol.stepcontrol" + key));
            Assert.Equal(3L, Db.Sql("select count(*) from stepcontrol.stepcontrol_history" + key));
            // The passive row carries the finish's own time, the one its history row has.
            Assert.Equal(1L, Db.Sql("select count(*) from stepcontrol.stepcontrol_passive p join stepcontrol.stepcontrol_history h on h.stepsetid = p.stepsetid and h.hash1 = p.hash1 and h.nextstep = p.step and h.utcexecutetime = p.utctimestamp where p.stepsetid = 7 and p.hash1 = " + hash1));

            // The same key again is refused by the unique table and reported as already there.
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.stepcontrol.create.Start(stepControl, this, null, out create, TestStepSet.Orders, TestStep.Received, hash1, 2);
            // The duplicate still arrives through ICreate_Ok rather than ICreate_Error, with
            // alreadyExisted set.
            Db.Wait(done, "second create");
            Assert.Null(error);
            Assert.True(existed);
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.stepcontrol.Cancel(stepControl);
            }

        [Fact]
        public void RemovedStepKeepsItsCommentInTheHistory()
            {
            long hash1 = DateTime.UtcNow.Ticks;
            object pool, stepControl, handler, create;
            lock (cynotor.ng.synchronization)
                cynotor.ng.dbsV2.connectionpool.Start<NpgsqlConnection>(this, null, out pool, "stepremove", 2, Db.Server, Db.User, Db.Password);
            Db.Wait(poolUp, "pool up");
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.dbsV2.stepcontrol.Start(pool, out stepControl, "STEPCONTROL", dependencyV2ToUse: TestStepControl.StepControlRemove);
                cynotor.ng.dbsV2.stepcontrol.handler.Start(stepControl, this, null, out handler, TestStepSet.Orders, TestStep.Removed);
                cynotor.ng.dbsV2.stepcontrol.create.Start(stepControl, this, null, out create, TestStepSet.Orders, TestStep.Removed, hash1, 3);
                }
            // Cancel sits in finally so the step control stops even if an assertion fails.
            try
                {
                Db.Wait(done, "create");
                Assert.Null(error);
                Db.Wait(done, "step");

                // The removed step leaves the control table; its history row carries the comment.
                string key = " where stepsetid = 7 and hash1 = " + hash1;
                // Two history rows are expected, the creation and the removal, so this polls until
                // both are present before counting.
                for (int i = 0; i < 100 && (long)Db.Sql("select count(*) from stepcontrol.stepcontrol_history" + key) < 2; i++)
                    Thread.Sleep(100);
                Assert.Equal(0L, Db.Sql("select count(*) from stepcontrol.stepcontrol" + key));
                Assert.Equal(1L, Db.Sql("select count(*) from stepcontrol.stepcontrol_history" + key + " and comment = 'no longer wanted'"));
                }
            finally
                {
                lock (cynotor.ng.synchronization)
                    cynotor.ng.dbsV2.stepcontrol.Cancel(stepControl);
                }
            }
        }
    }
