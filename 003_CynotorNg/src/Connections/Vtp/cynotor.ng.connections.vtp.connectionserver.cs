/*
 * Opens, cancels and sends on connection-server sessions over an existing VTP client, through the
 * ConnectionServer interface as a single instance. Start needs the reference returned by the VTP
 * client's Start. The session object it returns is the reference that Cancel and both Send methods
 * expect.
 */
using System.Net.Sockets;

namespace Cynotor.Ng.Connections.Vtp
{
    internal class ConnectionServerImplementation : ConnectionServer
    {
        internal static readonly ConnectionServerImplementation Instance = new ConnectionServerImplementation();

        private ConnectionServerImplementation()
        { }

        bool ConnectionServer.Start(object systemReferenceVtpClient, IConnectionServer interFace, object clientReferenceConnection, out object systemReferenceConnection, string endpointAddress, int? endpointPort)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                // Stays null when session creation fails, so the caller gets false and no
                // reference.
                systemReferenceConnection = null;

                Private.VtpSession session = new Sessions.ConnectionServerSession(systemReferenceVtpClient as Private.VtpPrivate, true, interFace, clientReferenceConnection); 

                if (session.createVtpSession(endpointAddress, endpointPort))
                {
                    systemReferenceConnection = session;
                    return true;
                }

                return false;
            }
        }

        void ConnectionServer.Cancel(ref object systemReference)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                (systemReference as Private.VtpSession).cancelVtpSession();

                // Cleared through ref, so the caller no longer holds the cancelled session.
                systemReference = null;
            }
        }

        void ConnectionServer.Send(object systemReference, byte[] data)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                (systemReference as Private.VtpSession).sendData(data, data.Length);
            }
        }

        /// <summary>
        /// sendData takes an array and a length but no offset. The requested range is therefore
        /// copied into a new array that starts at index 0, and sent with count as its length.
        /// </summary>
        void ConnectionServer.Send(object systemReference, byte[] data, int offset, int count)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Vtp, this))
            {
                byte[] segment = new byte[count];
                System.Buffer.BlockCopy(data, offset, segment, 0, count);
                (systemReference as Private.VtpSession).sendData(segment, count);
            }
        }
    }
}
