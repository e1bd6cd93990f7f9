/*
 * Opens an RTP media channel under a started VTP client to a host and port, with a payload type,
 * samples per frame and payload size. The channel then sends data and can be cancelled.
 */
using System;
using System.Net.Sockets;

namespace Cynotor.Ng.Connections.Vtp
{
    public interface Media
    {        
        Boolean Start(object systemReferenceClient, IMedia interFace, object clientReferenceConnection, out object systemReferenceConnection, string host, int port, byte payloadType, int samplesPerFrame, int payloadSize);        
        void Cancel(ref object systemReferenceConnection);        
        void Send(object systemReference, byte[] data);
        void Send(object systemReference, byte[] data, int offset, int count);
    }
}
