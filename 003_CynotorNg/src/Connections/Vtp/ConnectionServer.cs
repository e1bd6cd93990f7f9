/*
 * Opens a VTP connection-server channel under a started client's system reference, optionally to
 * an explicit endpoint address and port. The channel then sends data and can be cancelled.
 */
using System;
using System.Net.Sockets;

using Cynotor.Ng.Connections.Vtp.Private; // idns resolver
using Cynotor.Ng.Connections.Vtp.proxy; // IRestServer

namespace Cynotor.Ng.Connections.Vtp
{
    public interface ConnectionServer
    {
        /// <summary>
        /// Returns a Boolean start result in addition to the later callbacks on IConnectionServer.
        /// </summary>
        Boolean Start(object systemReferenceClient, IConnectionServer interFace, object clientReferenceConnection, out object systemReferenceConnection, string endpointAddress = null, int? endpointPort = null);
        void Cancel(ref object systemReferenceConnection);        
        void Send(object systemReference, byte[] data);
        void Send(object systemReference, byte[] data, int offset, int count);
    }
}
