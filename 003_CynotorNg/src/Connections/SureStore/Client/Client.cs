using Cynotor.Ng.ConfigurationV2;
using System.Net.Sockets;

namespace Cynotor.Ng.Connections.SureStore.Client
{
    public interface Client
    {
        Cynotor.Ng.Connections.SureStore.Client.Writer.Writer writer { get; }
        /// <summary>
        /// signalUpWhenNrOfConnectedServersAtLeast defaults to 2. Writer calls take the
        /// systemReferenceClient returned here.
        /// </summary>
        void Start(IClient interfaceClient, object clientReference, out object systemReferenceClient, string Name, int signalUpWhenNrOfConnectedServersAtLeast = 2);
        
        /// <summary>
        /// Cancel if interface isn't given by OS already created system reference to store (soon available object)
        /// </summary>
        void Cancel(object systemReferenceClient);
    }
}
