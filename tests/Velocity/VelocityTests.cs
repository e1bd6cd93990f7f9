/*
 * Exercises velocity counters and locks through cynotor.ng.velocity against an in-process
 * VelocityServer on a free local port. The static constructor starts the framework, the server and
 * the velocity client, points the portal at the server, and waits until Status reports the
 * connection up. Every request is started under the framework lock by Wait, which then blocks for
 * up to 15 s. Each test uses a fresh item from Item(), so counters and locks never carry over
 * between tests. The class also implements ICheckLock, whose callbacks complete the task that
 * IsLocked waits on. ServerAwayReportsFailure runs a second framework in its own AppDomain.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cynotor.Ng.Velocity;
using Cynotor.Ng.PortalV2.Signaling;
using Cynotor.Ng.Velocity.Messages;
using Xunit;

namespace Cynotor.Tests.Velocity
    {
    /// <summary>
    /// Velocity counters and locks through cynotor.ng.velocity against the VelocityServerNg stand-in
    /// (stubs/VelocityServer) in this process, joined over 127.0.0.1.
    /// </summary>
    public class VelocityTests : ICheckLock
        {
        /// <summary>
        /// Velocity type the tests read as the hour counter and use in count conditions.
        /// </summary>
        const uint HourWindow = 6;
        /// <summary>
        /// One server instance is shared by every test in the class.
        /// </summary>
        static readonly global::VelocityServer.VelocityServer server = new global::VelocityServer.VelocityServer();

        static VelocityTests()
            {
            Framework.Start();
            int port = Connections.Peer.FreePort();
            server.Start(port);
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.velocity.Start();
                // The configured connection "VelocityServerNg" needs the management service; point the portal at the server directly.
                cynotor.ng.portalV2.signaling.Start(cynotor.ng.velocity.SystemReferenceVelocityPortal, status, null, out object signal);
                cynotor.ng.portalV2.AddTcpClient(cynotor.ng.velocity.SystemReferenceVelocityPortal, "127.0.0.1", port);
                }
            // No test runs until the portal reports the connection up, or this fails after 15 s.
            Assert.True(status.Up.Wait(15000), "velocity server not reached");
            }

        static readonly Status status = new Status();

        /// <summary>
        /// Up follows the portal connection: it is set on up and reset on down.
        /// </summary>
        class Status : IRemoteStatus
            {
            public readonly ManualResetEventSlim Up = new ManualResetEventSlim();

            void IRemoteStatus.IRemoteStatusUp(object SystemReference, object ClientReference)
                {
                Up.Set();
                }

            void IRemoteStatus.IRemoteStatusDown(object SystemReference, object ClientReference)
                {
                Up.Reset();
                }
            }

        /// <summary>
        /// Starts the request under the framework lock, as the framework's thread pool needs, then waits.
        /// </summary>
        static T Wait<T>(Func<Task<T>> start)
            {
            Task<T> task;
            lock (cynotor.ng.synchronization)
                task = start();
            // A faulted task throws AggregateException from Wait; a timeout fails the assertion
            // instead of blocking forever.
            Assert.True(task.Wait(15000), "no answer");
            return task.Result;
            }

        static string Item()
            {
            return "customer-" + Guid.NewGuid().ToString("N");
            }

        [Fact]
        public void SetGetAndReset()
            {
            var velocity = cynotor.ng.velocity.awaitable;
            string item = Item();
            Assert.True(Wait(() => velocity.SetVelocity(0, item, 3, 10)).Success);
            // The extra 2 is counted along with the first call's one, so the hour counter reads
            // count 3 and value 10 + 5 = 15.
            Assert.True(Wait(() => velocity.SetVelocity(0, item, 3, 5, 2)).Success);

            var got = Wait(() => velocity.GetVelocity(0, item, 3));
            Assert.True(got.Success);
            var hour = got.Velocities.Single(v => v.EventType == 3 && v.VelocityType == HourWindow);
            Assert.Equal(3u, hour.Count);
            Assert.Equal(15L, hour.Value);

            Assert.True(Wait(() => velocity.ResetVelocity(0, item, 3)).Success);
            // An unknown event is no failure: it reads as no counters.
            var after = Wait(() => velocity.GetVelocity(0, item, 3));
            Assert.True(after.Success);
            Assert.Empty(after.Velocities);
            }

        [Fact]
        public void CountConditionHit()
            {
            var velocity = cynotor.ng.velocity.awaitable;
            string item = Item();
            var limit = new[] { new Condition() { VelocityType = HourWindow, MaxValue = 1 } };
            // The first set leaves the hour counter at 1, within MaxValue 1; the second takes it
            // to 2, so ConditionHit is set while Success stays true.
            var first = Wait(() => velocity.SetVelocity(0, item, 1, 1, countConditions: limit));
            var second = Wait(() => velocity.SetVelocity(0, item, 1, 1, countConditions: limit));
            Assert.False(first.ConditionHit);
            Assert.True(second.Success);
            Assert.True(second.ConditionHit);
            }

        /// <summary>
        /// Only one lock check is in flight at a time. Each IsLocked call replaces this source
        /// before sending, and the callbacks complete it.
        /// </summary>
        TaskCompletionSource<bool> checkedLock;

        bool IsLocked(string item)
            {
            // The source is created inside the locked start, before CheckLock is sent, so the
            // callback always finds the current one.
            return Wait(() =>
                {
                checkedLock = new TaskCompletionSource<bool>();
                cynotor.ng.velocity.CheckLock(this, null, out object reference, 0, item);
                return checkedLock.Task;
                });
            }

        void ICheckLock.ICheckLockVelocitySuccess(object systemReference, object clientReference, bool locked)
            {
            checkedLock.SetResult(locked);
            }

        void ICheckLock.ICheckLockVelocityFailed(object systemReference, object clientReference, VelocityMessage.Result.ECode code, string description)
            {
            // A failure becomes the task's exception, which Wait then rethrows wrapped in an
            // AggregateException.
            checkedLock.SetException(new Exception(description));
            }

        [Fact]
        public void LockIsExclusiveUntilUnlocked()
            {
            var velocity = cynotor.ng.velocity.awaitable;
            string item = Item();
            Assert.True(Wait(() => velocity.Lock(0, item, 60, true)).Success);
            Assert.True(IsLocked(item));
            // A second blocking lock on a held item fails with code Locked rather than succeeding
            // again.
            var again = Wait(() => velocity.Lock(0, item, 60, true));
            Assert.False(again.Success);
            Assert.Equal(VelocityMessage.Result.ECode.Locked, again.Failure.Code);
            Assert.True(Wait(() => velocity.Unlock(0, item)).Success);
            Assert.False(IsLocked(item));
            }

        [Fact]
        public void CheckLockTaskReportsLockedItem()
            {
            var velocity = cynotor.ng.velocity.awaitable;
            string item = Item();
            // The awaitable CheckLock succeeds on a free item and fails with Locked on a held one,
            // whereas the callback form reports a locked flag.
            Assert.True(Wait(() => velocity.CheckLock(0, item)).Success);
            Assert.True(Wait(() => velocity.Lock(0, item, 60, true)).Success);
            var check = Wait(() => velocity.CheckLock(0, item));
            Assert.False(check.Success);
            Assert.Equal(VelocityMessage.Result.ECode.Locked, check.Failure.Code);
            }

        [Fact]
        public void LockWithoutBlockSendsUnlock()
            {
            var velocity = cynotor.ng.velocity.awaitable;
            string item = Item();
            Assert.True(Wait(() => velocity.Lock(0, item, 60, true)).Success);
            // SetLock sends an Unlock message when block is false.
            Assert.True(Wait(() => velocity.Lock(0, item, 60, false)).Success);
            // After the non-blocking call the item reads as unlocked.
            Assert.False(IsLocked(item));
            }

        /// <summary>A second framework process whose velocity client is pointed at a closed port.</summary>
        public class AwayProcess : MarshalByRefObject
            {
            /// <summary>
            /// Management service, LSR and version server are switched off so this framework needs
            /// only the velocity server. Duplicate instances are allowed because this process
            /// already runs one. The result returns as a plain string so it crosses the AppDomain
            /// boundary.
            /// </summary>
            public string SetVelocity(int port)
                {
                cynotor.InitParameters.ConnectToManagementService = false;
                cynotor.InitParameters.ConnectToLSR = false;
                cynotor.InitParameters.RegisterWithVersionServer = false;
                cynotor.InitParameters.AllowDuplicateInstancesToStart = true;
                Assert.True(cynotor.InitCynotorFramework("CynotorVelocityAway", "0", 1, 0, 0));
                Task<ResultVelocity> task;
                lock (cynotor.ng.synchronization)
                    {
                    cynotor.ng.velocity.Start();
                    cynotor.ng.portalV2.AddTcpClient(cynotor.ng.velocity.SystemReferenceVelocityPortal, "127.0.0.1", port);
                    task = cynotor.ng.velocity.awaitable.SetVelocity(0, "customer", 1, 1);
                    }
                Assert.True(task.Wait(15000), "no answer");
                var result = task.Result;
                // The framework is shut down before returning, so the second domain leaves nothing
                // running.
                cynotor.ExitCynotorFramework();
                return result.Success ? "success" : result.Failure.Code.ToString();
                }
            }

        [Fact]
        public void ServerAwayReportsFailure()
            {
            // The separate domain gets its own framework state apart from the static one here, and
            // the copied setup lets it load the same assemblies.
            AppDomain domain = AppDomain.CreateDomain("VelocityAway", null, AppDomain.CurrentDomain.SetupInformation);
            var process = (AwayProcess)domain.CreateInstanceAndUnwrap(typeof(AwayProcess).Assembly.FullName, typeof(AwayProcess).FullName);
            // No server is started on the FreePort port, so the request is expected to fail with
            // InnerError.
            Assert.Equal(VelocityMessage.Result.ECode.InnerError.ToString(), process.SetVelocity(Connections.Peer.FreePort()));
            }
        }
    }
