/*
 * Result of an unlock request: plain success, or failure with a result code and a description.
 */
using Cynotor.Ng.Velocity.Messages;

namespace Cynotor.Ng.Velocity
{
    public interface IUnlock
    {
        void IUnlockVelocitySuccess(object systemReference, object clientReference);
        void IUnlockVelocityFailed(object systemReference, object clientReference, Messages.VelocityMessage.Result.ECode code, string description);
    }
}
