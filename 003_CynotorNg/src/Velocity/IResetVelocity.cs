/*
 * Result of a velocity reset: plain success, or failure with a result code and a description.
 */
using Cynotor.Ng.Velocity.Messages;

namespace Cynotor.Ng.Velocity
{
    public interface IResetVelocity
    {
        void IResetVelocitySuccess(object systemReferenceVelocity, object clientReferenceVelocity);
        void IResetVelocityFailed(object systemReferenceVelocity, object clientReferenceVelocity, Messages.VelocityMessage.Result.ECode code, string description);
    }
}
