/*
 * Internal connector events: connected, disconnected, and received bytes given as buffer, offset
 * and length.
 */
using Cynotor.Ng.LogTrace;
using System.Net.Sockets;

namespace Cynotor.Ng.Fcr.Private
{
    internal interface ILsrConnector
    {
        void Connected();
        void Disconnected();
        void RxdData(byte[] buf, int offset, int iRxLen);
    }
}
