/*
 * Timer expiry callback that receives both the system and client references.
 */
namespace Cynotor.Ng.TimersV2
{
    public interface ITimers
    {
        void Expired(object systemReference, object clientReference);
    }
}
