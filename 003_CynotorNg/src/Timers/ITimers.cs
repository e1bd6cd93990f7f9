
/*
 * Timer expiry callback that receives only the client reference.
 */
namespace Cynotor.Ng.Timers
{
    public interface ITimers
    {
        void ITimersExpiry(object ClientReference);
    }
}
