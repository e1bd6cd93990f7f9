/*
 * Result of a lock check: success reports whether the item is locked; failure gives a result code
 * and a description.
 */
using Cynotor.Ng.Velocity.Messages;

namespace Cynotor.Ng.Velocity
{
    public interface ICheckLock
    {
        void ICheckLockVelocitySuccess(object systemReference, object clientReference, bool locked);
        void ICheckLockVelocityFailed(object systemReference, object clientReference, Messages.VelocityMessage.Result.ECode code, string description);
    }
}
