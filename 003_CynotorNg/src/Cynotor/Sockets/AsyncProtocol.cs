/*
 * Wire protocol a socket uses; CynotorAsync is zero, so it is the default.
 */
namespace Cynotor.Sockets
{
    public enum AsyncProtocol
    {
        CynotorAsync = 0,
        OldCynotorAsync = 1,
        RawTcp = 2,
    }
}
