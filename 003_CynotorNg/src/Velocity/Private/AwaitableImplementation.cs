/*
 * Turns the callback-based ng.velocity lock and velocity calls into tasks. Each public method
 * creates a fresh adapter and passes it as both of the first two arguments of the matching
 * ng.velocity call. It discards the out reference and returns the adapter's task. One of the
 * adapter's callbacks completes that task once, with a ResultSynchronisation or a ResultVelocity,
 * so the caller gets a result only when a callback runs on the adapter. All request state lives in
 * the per-call adapter, and the class holds no field besides the static Instance.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static cynotor;
using Cynotor.Ng.Velocity.Messages;

namespace Cynotor.Ng.Velocity.Private
{
    internal class AwaitableImplementation : Awaitable
    {
        /// <summary>
        /// One stateless instance serves every caller, because each call builds its own adapter and
        /// nothing is stored between calls.
        /// </summary>
        internal static readonly AwaitableImplementation Instance = new AwaitableImplementation();
        /// <summary>
        /// Private, so Instance is the only object.
        /// </summary>
        private AwaitableImplementation() { }

        /// <summary>
        /// Awaitable Implementation class that enables the caller to execute its code asynchronously and in parallel.
        /// </summary>
        private class AwaitableAdapterSynchronisation : ILock, IUnlock, ICheckLock
        {
            /// <summary>
            /// Completed exactly once per request: TaskCompletionSource.SetResult throws
            /// InvalidOperationException on a second call, so an adapter must receive a single
            /// callback. Because the source is created without options, continuations of this task
            /// may run inline on the thread that invokes the callback.
            /// </summary>
            private TaskCompletionSource<ResultSynchronisation> synchronisationResult = new TaskCompletionSource<ResultSynchronisation>();

            /// <summary>
            /// Handed back to the caller before any callback has run; it stays pending until one of
            /// the methods below completes it.
            /// </summary>
            public Task<ResultSynchronisation> Task { get { return synchronisationResult.Task; } }

            /// <summary>
            /// Every callback here ignores both references passed back to it; a success yields
            /// Success true and Failure null.
            /// </summary>
            public void ILockVelocitySuccess(object systemReference, object clientReference)
            {
                synchronisationResult.SetResult(new ResultSynchronisation(true));
            }

            public void ILockVelocityFailed(object systemReference,
                                            object clientReference,
                                            VelocityMessage.Result.ECode code,
                                            string description)
            {
                // The service's code and description are wrapped in a Failure, so callers read
                // them from ResultSynchronisation.Failure with Success false.
                synchronisationResult.SetResult(new ResultSynchronisation(false, new Failure(code, description)));
            }

            public void IUnlockVelocitySuccess(object systemReference, object clientReference)
            {
                synchronisationResult.SetResult(new ResultSynchronisation(true));
            }

            public void IUnlockVelocityFailed(object systemReference,
                                              object clientReference,
                                              VelocityMessage.Result.ECode code,
                                              string description)
            {
                synchronisationResult.SetResult(new ResultSynchronisation(false, new Failure(code, description)));
            }

            /// <summary>
            /// Example: locked true gives Success false with the Locked failure. Locked false gives
            /// Success true, and the ResultSynchronisation constructor drops the failure, so
            /// Failure is null.
            /// </summary>
            public void ICheckLockVelocitySuccess(object systemReference,
                                                  object clientReference,
                                                  bool locked)
            {
                // A locked item is reported as a failure with code Locked, as a refused Lock is;
                // Success means the item is not locked.
                synchronisationResult.SetResult(new ResultSynchronisation(!locked, new Failure(VelocityMessage.Result.ECode.Locked, "Item is locked")));
            }

            public void ICheckLockVelocityFailed(object systemReference,
                                                 object clientReference,
                                                 VelocityMessage.Result.ECode code,
                                                 string description)
            {
                // Here the code comes from the service rather than being fixed to Locked, which
                // keeps a failed check apart from a locked item.
                synchronisationResult.SetResult(new ResultSynchronisation(false, new Failure(code, description)));
            }
        }

        /// <summary>
        /// Parameters go to ng.velocity.Lock unchanged; the task's result, not the return of this
        /// method, tells whether the lock was obtained.
        /// </summary>
        public Task<ResultSynchronisation> Lock(UInt32 itemType, String itemInfo, UInt32 duration, bool block)
        {
            var awaitable = new AwaitableAdapterSynchronisation();
            Object noReference;
            // The adapter fills both of the first two arguments and the out value is never read,
            // so nothing but the task links the caller to this request.
            ng.velocity.Lock(awaitable, awaitable, out noReference, itemType, itemInfo, duration, block);

            return awaitable.Task;
        }

        public Task<ResultSynchronisation> Unlock(uint itemType, string itemInfo)
        {
            var awaitable = new AwaitableAdapterSynchronisation();
            Object noReference;
            ng.velocity.Unlock(awaitable, awaitable, out noReference, itemType, itemInfo);

            return awaitable.Task;
        }

        /// <summary>
        /// A free item completes the task with Success true; ICheckLockVelocitySuccess shows how a
        /// locked item maps to a failure.
        /// </summary>
        public Task<ResultSynchronisation> CheckLock(uint itemType, string itemInfo)
        {
            var awaitable = new AwaitableAdapterSynchronisation();
            Object noReference;
            ng.velocity.CheckLock(awaitable, awaitable, out noReference, itemType, itemInfo);

            return awaitable.Task;
        }

        /// <summary>
        /// Awaitable Implementation class that enables the caller to execute its code asynchronously and in parallel.
        /// </summary>
        private class AwaitableAdapterVelocities : ISetVelocity, IResetVelocity, IGetVelocity
        {
            /// <summary>
            /// As with the synchronisation adapter, SetResult runs once per adapter, and a second
            /// callback would throw.
            /// </summary>
            private TaskCompletionSource<ResultVelocity> velocityResult = new TaskCompletionSource<ResultVelocity>();

            public Task<ResultVelocity> Task { get { return velocityResult.Task; } }

            public void ISetVelocitySuccess(object systemReference,
                                            object clientReference,
                                            IEnumerable<VelocityResult> velocities)
            {
                // The velocities pass through as given, with ConditionHit false.
                velocityResult.SetResult(new ResultVelocity(true, velocities));
            }

            public void ISetVelocityConditionHit(object systemReference,
                                                 object clientReference,
                                                 IEnumerable<VelocityResult> velocities)
            {
                // A condition hit still counts as success: the result has Success true, the
                // velocities and ConditionHit true, so callers must test ConditionHit separately.
                velocityResult.SetResult(new ResultVelocity(true, velocities, null, true));
            }

            public void ISetVelocityFailed(object systemReference,
                                           object clientReference,
                                           VelocityMessage.Result.ECode code,
                                           string description)
            {
                // Failures carry no velocities, and the ResultVelocity constructor forces
                // ConditionHit to false.
                velocityResult.SetResult(new ResultVelocity(false, null, new Failure(code, description)));
            }

            public void IResetVelocitySuccess(object systemReferenceVelocity,
                                              object clientReferenceVelocity)
            {
                // A reset success returns no velocities, so Velocities is null.
                velocityResult.SetResult(new ResultVelocity(true));
            }
            public void IResetVelocityFailed(object systemReferenceVelocity,
                                             object clientReferenceVelocity,
                                             VelocityMessage.Result.ECode code,
                                             string description)
            {
                velocityResult.SetResult(new ResultVelocity(false, null, new Failure(code, description)));
            }

            public void IGetVelocitySuccess(object systemReference,
                                            object clientReference,
                                            IEnumerable<VelocityResult> velocities)
            {
                velocityResult.SetResult(new ResultVelocity(true, velocities));
            }

            public void IGetVelocityFailed(object systemReference,
                                           object clientReference,
                                           VelocityMessage.Result.ECode code,
                                           string description)
            {
                velocityResult.SetResult(new ResultVelocity(false, null, new Failure(code, description)));
            }

        }

        /// <summary>
        /// A null eventType is passed on as is; IGetVelocitySuccess on the adapter supplies the
        /// velocities.
        /// </summary>
        public Task<ResultVelocity> GetVelocity(UInt32 itemType, String itemInfo, UInt32? eventType = null)
        {
            var awaitable = new AwaitableAdapterVelocities();
            Object noReference;
            ng.velocity.GetVelocity(awaitable, awaitable, out noReference, itemType, itemInfo, eventType);

            return awaitable.Task;
        }

        /// <summary>
        /// Defaults are a count of 1 and a null time, null conditions and a null search reference,
        /// all forwarded unchanged to ng.velocity.SetVelocity.
        /// </summary>
        public Task<ResultVelocity> SetVelocity(uint itemType,
                                                string itemInfo,
                                                uint eventType,
                                                uint value,
                                                uint count = 1,
                                                DateTime? time = null,
                                                IEnumerable<Condition> countConditions = null,
                                                IEnumerable<Condition> valueConditions = null,
                                                string searchReference = null)
        {
            var awaitable = new AwaitableAdapterVelocities();
            Object noReference;
            // Any of the three set callbacks completes the returned task: success, condition hit
            // or failure.
            ng.velocity.SetVelocity(awaitable,
                                    awaitable,
                                    out noReference,
                                    itemType,
                                    itemInfo,
                                    eventType,
                                    value,
                                    count,
                                    time,
                                    countConditions,
                                    valueConditions,
                                    searchReference);

            return awaitable.Task;
        }

        public Task<ResultVelocity> ResetVelocity(uint itemType, string itemInfo, uint eventType)
        {
            var awaitable = new AwaitableAdapterVelocities();
            Object noReference;
            // Completes through IResetVelocitySuccess or IResetVelocityFailed on the same adapter
            // type that Get and Set use.
            ng.velocity.ResetVelocity(awaitable,
                                      awaitable,
                                      out noReference,
                                      itemType,
                                      itemInfo,
                                      eventType);

            return awaitable.Task;
        }

    }
}
