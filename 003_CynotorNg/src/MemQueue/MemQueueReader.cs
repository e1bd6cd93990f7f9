/*
 * Reading a memory queue ends in one of three EReadResult outcomes, and the reader callback
 * receives elements through Data and the stop through Stopped.
 */
namespace Cynotor.Ng.MemQueue
{
    public enum EReadResult
    {
        ElementRead                             = 0,
        NoElements                              = 1,
        Stopped                                 = 2,
    }
    public interface IMemQueueReader<T>
    {
        void Data            (object SystemReference, object ClientReference, T element);
        void Stopped         (object SystemReference, object ClientReference);
    }
}
