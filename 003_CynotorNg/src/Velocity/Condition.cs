/*
 * A velocity type and maximum, passed to SetVelocity as count or value conditions.
 */
namespace Cynotor.Ng.Velocity
{
    /// <summary>
    /// Velocity Condition.
    /// </summary>
    public class Condition
    {
#pragma warning disable 1591
        public uint VelocityType;
        public ulong MaxValue;
#pragma warning restore 1591
    }
}
