/*
 * Opens, cancels and sends on media sessions over an existing VTP client, through the Media
 * interface as a single instance. Start builds a MediaSession from the remote host and port and
 * the payload settings. The session it returns is the reference that Cancel and both Send methods
 * expect.
 */
using System.Net.Sockets;

namespace Cynotor.Ng.Connections.Vtp
{
    internal class MediaImplementation : Media
    {
        internal static readonly MediaImplementation Instance = new MediaImplementation();

        private MediaImplementation()
        { }

        bool Media.Start(object systemReferenceVtpClient, IMedia interFace, object clientReferenceConnection, out object systemReferenceConnection, string host, int port, byte payloadType, int samplesPerFrame, int payloadSize)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                systemReferenceConnection = null;

                Private.VtpSession session = new Sessions.MediaSession(systemReferenceVtpClient as Private.VtpPrivate, true, interFace, clientReferenceConnection, host, port, payloadType, samplesPerFrame, payloadSize);

                // The MediaSession already holds the endpoint, so no address or port is passed
                // here. On failure the method returns false with a null reference.
                if (session.createVtpSession(null, null))
                {
                    systemReferenceConnection = session;
                    return true;
                }

                return false;
            }
        }

        void Media.Cancel(ref object systemReference)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                (systemReference as Private.VtpSession).cancelVtpSession();

                systemReference = null;
            }
        }

        void Media.Send(object systemReference, byte[] data)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                (systemReference as Private.VtpSession).sendData(data, data.Length);
            }
        }

        void Media.Send(object systemReference, byte[] data, int offset, int count)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                // Copied because sendData has no offset parameter and reads from index 0 for the
                // given length.
                byte[] segment = new byte[count];
                System.Buffer.BlockCopy(data, offset, segment, 0, count);
                (systemReference as Private.VtpSession).sendData(segment, count);
            }
        }
    }
}
