/*
 * Client API for velocity counters and item locks, each keyed by an item type and item info. Each
 * callback-style call takes a result interface and a client reference and returns a system
 * reference through out, and Cancel accepts that reference. Results come back through the matching
 * interface, such as IGetVelocity or ILock. Awaitable offers the same six operations as tasks,
 * returning ResultVelocity or ResultSynchronisation instead of using callbacks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cynotor.Ng.Velocity.Messages;

namespace Cynotor.Ng.Velocity
{
    public interface Velocity
    {
        object SystemReferenceVelocityPortal { get; }

        void Start();

        /// <summary>
        /// eventType is nullable and may be omitted here, while SetVelocity and ResetVelocity
        /// require it.
        /// </summary>
        void GetVelocity(IGetVelocity interfaceGetVelocity, object clientReferenceVelocity, out object systemReferenceVelocity, uint itemType, string itemInfo, uint? eventType = null, string searchReference = null);

        /// <summary>
        /// Only value is required beyond the key and event type; count defaults to 1, and time,
        /// both condition lists and searchReference default to null.
        /// </summary>
        void SetVelocity(ISetVelocity interfaceSetVelocity, object clientReferenceVelocity, out object systemReferenceVelocity, uint itemType, string itemInfo, uint eventType, uint value, uint count = 1, DateTime? time = null, IEnumerable<Condition> countConditions = null, IEnumerable<Condition> valueConditions = null, string searchReference = null);

        void ResetVelocity(IResetVelocity interfaceResetVelocity, object clientReferenceVelocity, out object systemReferenceVelocity, uint itemType, string itemInfo, uint eventType);

        void Lock(ILock interfaceLock, object clientReferenceVelocity, out object systemReferenceVelocity, uint itemType, string itemInfo, uint duration, bool block);

        void Unlock(IUnlock interfaceUnlock, object clientReferenceVelocity, out object systemReferenceVelocity, uint itemType, string itemInfo);

        void CheckLock(ICheckLock interfaceCheckLock, object clientReferenceVelocity, out object systemReferenceVelocity, uint itemType, string itemInfo);

        void Cancel(object systemReferenceVelocity);

        /// <summary>
        /// The ref form lets the implementation change the caller's variable, which the by-value
        /// form cannot.
        /// </summary>
        void Cancel(ref object systemReferenceVelocity);

        Awaitable awaitable { get; }
    }

    public interface Awaitable
    {
        /// <summary>
        /// Unlike GetVelocity on Velocity, this form takes no searchReference.
        /// </summary>
        Task<ResultVelocity> GetVelocity(uint itemType, string itemInfo, uint? eventType = null);

        Task<ResultVelocity> SetVelocity(uint itemType, string itemInfo, uint eventType, uint value, uint count = 1, DateTime? time = null, IEnumerable<Condition> countConditions = null, IEnumerable<Condition> valueConditions = null, string searchReference = null);

        Task<ResultVelocity> ResetVelocity(uint itemType, string itemInfo, uint eventType);

        /// <summary>
        /// Lock, Unlock and CheckLock return ResultSynchronisation, while the velocity calls return
        /// ResultVelocity.
        /// </summary>
        Task<ResultSynchronisation> Lock(uint itemType, string itemInfo, uint duration, bool block);

        Task<ResultSynchronisation> Unlock(uint itemType, string itemInfo);

        Task<ResultSynchronisation> CheckLock(uint itemType, string itemInfo);
    }
}
