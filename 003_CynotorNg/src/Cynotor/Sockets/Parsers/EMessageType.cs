/*
 * Kinds of socket message; numbering starts at 1, so a zero value matches no member.
 */
namespace Cynotor.Sockets.Parsers
{
    public enum EMessageType
    {
        WatchdogRequest = 1,
        WatchdogResponse = 2,
        Data = 3,
        DisableWatchdog = 4,
    }
}
