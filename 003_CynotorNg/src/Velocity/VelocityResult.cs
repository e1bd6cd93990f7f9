
/*
 * Holds one velocity as returned in ResultVelocity.Velocities: event type, velocity type, count
 * and signed value.
 */
namespace Cynotor.Ng.Velocity {
    /// <summary>
    /// Value Container for Velocity.
    /// </summary>
    public class VelocityResult {
        #pragma warning disable 1591
        public uint EventType;
        public uint VelocityType;
        public uint Count;
        public long Value;
        #pragma warning restore 1591
    }
}
