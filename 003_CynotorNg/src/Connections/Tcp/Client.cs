using System.Net.Sockets;
using System.Collections; // queue





namespace Cynotor.Ng.Connections.Tcp
{
    public interface Client
    {
        /// <summary>
        /// displayName defaults to empty. The result is reported to IClient Success or Failed, not
        /// through a return value.
        /// </summary>
        void Start(IClient interfaceClient, object clientReference, out object systemReference, string endPoint, int port, DataProtocol dataprotocol, string displayName = "");
        /// <summary>
        /// Cancel, if interface is not given by OS already created systemReference.
        /// </summary>
        void Cancel(object systemReference);

        /// <summary>
        /// Cancel, if interface is not given by OS already created systemReference. The systemReference 'll get a zero.
        /// </summary>
        void Cancel(ref object systemReference);
    }
}
