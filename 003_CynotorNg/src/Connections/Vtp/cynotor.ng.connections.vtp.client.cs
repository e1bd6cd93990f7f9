/*
 * Exposes the VTP client through the Client interface as a single instance. Start creates and
 * starts a VtpPrivate and returns it as an opaque reference, and Cancel and IsConnected must
 * receive that same reference.
 */
using System.Net.Sockets;

namespace Cynotor.Ng.Connections.Vtp
{
    public class ClientImplementation : Client
    {
        internal static readonly ClientImplementation Instance = new ClientImplementation();

        private ClientImplementation()
        { }

        void Client.Start(IClient interFace, object clientReference, out object systemReference, ISettings setting, string vtpProxy)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                Cynotor.Ng.Connections.Vtp.Private.VtpPrivate vtpPrivate = new Private.VtpPrivate(interFace, setting, vtpProxy, clientReference);

                vtpPrivate.start();

                systemReference = vtpPrivate;
            }
        }

        void Client.Cancel(ref object systemReference)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                (systemReference as Private.VtpPrivate).cancel();

                // Cleared through ref, so the caller's handle is not used after cancel.
                systemReference = null;
            }
        }

        bool Client.IsConnected(object systemReference)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                return (systemReference as Private.VtpPrivate).IsConnected;
            }
        }
    }
}
