using System.Net.Sockets;

namespace Cynotor.Ng.Connections.SureStore.Private
{
}
