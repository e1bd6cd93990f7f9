/*
 * Result of a velocity query: success yields the velocity results; failure yields a result code
 * and a description.
 */
using System.Collections.Generic;
using Cynotor.Ng.Velocity.Messages;

namespace Cynotor.Ng.Velocity
{
    public interface IGetVelocity
    {
        void IGetVelocitySuccess(object systemReference, object clientReference, IEnumerable<VelocityResult> velocities);
        void IGetVelocityFailed(object systemReference, object clientReference, Messages.VelocityMessage.Result.ECode code, string description);
    }
}
