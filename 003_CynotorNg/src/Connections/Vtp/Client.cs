/*
 * Starts a VTP client from ISettings, optionally with a given proxy, and offers a connection check
 * and cancellation.
 */
using System;
using System.Net.Sockets;


namespace Cynotor.Ng.Connections.Vtp
{
    public interface Client
    {
        void Start(IClient interFace, object clientReference, out object systemReference, ISettings settings, string vtpProxy = null);
        void Cancel(ref object systemReference);
        Boolean IsConnected(Object systemReference);
    }
}
