/*
 * Single-method contract for objects offering a Clear reset.
 */
namespace Cynotor.Ng.Messaging
{
    public interface IClearable
    {
        void Clear();
    }
}
