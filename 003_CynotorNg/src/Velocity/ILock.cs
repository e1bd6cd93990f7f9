/*
 * Result of a lock request: plain success, or failure with a result code and a description.
 */
using Cynotor.Ng.Velocity.Messages;

namespace Cynotor.Ng.Velocity
{
    public interface ILock
    {
        void ILockVelocitySuccess(object systemReference, object clientReference);
        void ILockVelocityFailed(object systemReference, object clientReference, Messages.VelocityMessage.Result.ECode code, string description);
    }
}
