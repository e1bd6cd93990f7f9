/*
 * Notifies that the VTP session on a channel ended, with an optional reason.
 */
namespace Cynotor.Ng.Connections.Vtp
{
    public interface IVtpSession
    {
        void vtpSessionEnded(Cynotor.Ng.Connections.Vtp.Private.ChannelInfo channel, string reason = "");
    }
}
