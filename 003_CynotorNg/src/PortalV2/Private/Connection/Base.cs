/*
 * Minimal connection contract: send data with a size, and expose its system reference.
 */
using Cynotor.Sockets.Parsers;

namespace Cynotor.Ng.PortalV2.Private.Connection
{
    internal interface Base
    {
        void Send(byte[] data, int dataSize);

        object SystemReference { get; }
    }
}
