/*
 * Outcome of a queue read; eTimeout is zero, so it is the default value.
 */
namespace Cynotor.Queues
{
    public enum EReadResult
    {
        eTimeout = 0,
        eOk = 1,
        eShutdown = 2,
    }
}
