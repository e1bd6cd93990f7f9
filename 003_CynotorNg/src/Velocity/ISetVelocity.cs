/*
 * Result of a velocity update: success and condition-hit each deliver the resulting velocities
 * through separate methods; failure gives a result code and a description.
 */
using System.Collections.Generic;
using Cynotor.Ng.Velocity.Messages;

namespace Cynotor.Ng.Velocity
{
    public interface ISetVelocity
    {
        void ISetVelocitySuccess(object systemReference, object clientReference, IEnumerable<VelocityResult> velocities);
        void ISetVelocityConditionHit(object systemReference, object clientReference, IEnumerable<VelocityResult> velocities);
        void ISetVelocityFailed(object systemReference, object clientReference, Messages.VelocityMessage.Result.ECode code, string description);
    }
}
