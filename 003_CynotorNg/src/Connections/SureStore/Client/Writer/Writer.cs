using Cynotor.Ng.ConfigurationV2;
using System.Net.Sockets;

namespace Cynotor.Ng.Connections.SureStore.Client.Writer
{
    /// <summary>
    /// Write to storage.
    /// </summary>
    public interface Writer
    {
        /// <summary>
        /// systemReferenceClient comes from Client.Start. The outcome of writing messageToBeWritten
        /// arrives through IWriter.
        /// </summary>
        void Start(object systemReferenceClient, IWriter interfaceWrite, object clientReference, out object systemReferenceWriter, Cynotor.Ng.Messaging.CMessage messageToBeWritten);

        /// <summary>
        /// Cancel if interface isn't given by OS already created system reference to write (soon available object)
        /// </summary>
        void Cancel(object systemReferenceWrite);
    }
}
