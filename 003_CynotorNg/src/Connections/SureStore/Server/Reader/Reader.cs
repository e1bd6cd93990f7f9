using System.Linq;
using Cynotor.Ng.Storage.SureStore.Reader;
using Cynotor.Ng.ConfigurationV2;
using System.Net.Sockets;

namespace Cynotor.Ng.Connections.SureStore.Server.Reader
{
    /// <summary>
    /// Read from storage.
    /// </summary>
    public interface Reader
    {
        /// <summary>
        /// Start a regular reader. This allow reader (to be)(connection to be) NetApp specific to process a request.
        /// </summary>
        void Start<TMessage>(object systemReferenceServer, IReader<TMessage> interfaceReader, object clientReference, out object systemReferenceReader) where TMessage : Cynotor.Ng.Messaging.CMessage, new();

        /// <summary>
        /// Cancel if interface isn't given by OS already created system reference to read (soon available object)
        /// </summary>
        void Cancel(object systemReferenceReader);
    }
}
