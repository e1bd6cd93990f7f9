/*
 * Groups the store's server and client services.
 */
using Cynotor.Ng.ConfigurationV2;
using System.Net.Sockets;

namespace Cynotor.Ng.Connections.SureStore
{
    public interface SureStore
    {
        Cynotor.Ng.Connections.SureStore.Server.Server server { get; }
        Cynotor.Ng.Connections.SureStore.Client.Client client { get; }
    }
}
