using System.Collections.Generic;

namespace Cynotor.Ng.Velocity
{
    /// <summary>
    /// Container Class for Velocity Results.
    /// </summary>
    public class ResultVelocity
    {
        /// <summary>
        /// Flag
        /// </summary>
        public bool Success { get; private set; }

        /// <summary>
        /// List of API Velocities
        /// </summary>
        public IEnumerable<VelocityResult> Velocities { get; private set; }

        /// <summary>
        /// Flag
        /// </summary>
        public bool ConditionHit { get; private set; }

        /// <summary>
        /// Optional Failure Container
        /// </summary>
        public Failure Failure { get; private set; }

        /// <summary>
        /// Container Constructor
        /// </summary>
        /// <param name="success"></param>
        /// <param name="velocities"></param>
        /// <param name="failure"></param>
        /// <param name="conditionHit"></param>
        public ResultVelocity(bool success,
                              IEnumerable<VelocityResult> velocities = null,
                              Failure failure = null,
                              bool conditionHit = false)
        {
            // Velocities are kept in both branches, but a failure never reports a condition hit.
            if (success)
            {
                // Failure is discarded on success, so callers check Success before reading
                // Failure.
                Success = true;
                Failure = null;
                Velocities = velocities;
                ConditionHit = conditionHit;
            }
            else
            {
                Success = false;
                Failure = failure;
                Velocities = velocities;
                ConditionHit = false;
            }
        }       
    }
}
