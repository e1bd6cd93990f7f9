/*
 * Singleton entry point for outbound TCP clients. Start creates and starts a ClientInstance and
 * hands it back as an opaque systemReference, and the Cancel overloads take that same object to
 * stop it.
 */
using Cynotor.Ng.Connections;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Tcp.Private
{
    public class ClientImplementation : Client
    {
        internal static readonly ClientImplementation Instance = new ClientImplementation();
        private ClientImplementation() { }

        public void Start(IClient interFace, object clientReference, out object systemReference, string endPoint, int port, DataProtocol dataprotocol, string displayName)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpClient, this))
            {
                ClientInstance clientInstance = new ClientInstance();
                clientInstance.Start(endPoint, port, dataprotocol, interFace, clientReference, displayName);
                systemReference = clientInstance;
            }
        }

        public void Cancel(object systemReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpClient, this))
            {
                (systemReference as ClientInstance).Cancel();
            }
        }

        /// <summary>
        /// Cancels like the other overload and then clears the caller's variable, so the caller
        /// keeps no reference to the stopped instance; systemReference must be the object Start
        /// returned.
        /// </summary>
        public void Cancel(ref object systemReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpClient, this))
            {
                Cancel(systemReference);
                systemReference = null;
            }
        }
    }
}
