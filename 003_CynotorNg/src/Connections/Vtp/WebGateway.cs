/*
 * Opens a web gateway to a URL under a started VTP client, returning a Boolean start result and
 * the handle used to send data and cancel.
 */
using System.Net.Sockets;

namespace Cynotor.Ng.Connections.Vtp
{
    public interface WebGateway
    {
         bool Start(object systemReferenceClient, IWebGateway interFace, object clientReferenceWebGateway, out object systemReferenceWebGateway, string url);
        void Cancel(ref object systemReference);        
        void Send(object systemReference, byte[] data);
        void Send(object systemReference, byte[] data, int offset, int count);
    }
}
