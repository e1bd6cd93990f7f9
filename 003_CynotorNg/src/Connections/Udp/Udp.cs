/*
 * Starts a UDP endpoint to a host and port, sends count bytes from an array, sets
 * DisableTraceOnData, and cancels through the ref handle.
 */
using System;
using System.Net.Sockets;

namespace Cynotor.Ng.Connections.Udp
{
    public interface Udp
    {
        void Start(IUdp interFace, object clientReference, out object systemReference, String host, int port);
        void Cancel(ref object systemReference);
        void Send(object systemReference, byte[] data, int count);
        void DisableTraceOnData(object systemReference, Boolean enable);
    }
}
