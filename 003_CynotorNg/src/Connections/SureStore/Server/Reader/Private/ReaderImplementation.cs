using System;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Storage.SureStore.Reader;

namespace Cynotor.Ng.Connections.SureStore.Server.Reader.Private
{
    //!enableCodeCheck
    /// <summary>
    /// Actual implementation of Cynotor.Ng.Connections.SureStore.Server.Reader
    /// </summary>
    internal class ReaderImplementation : Reader
    {
        /// <summary>
        /// Start the reader to read all stored messages from the attachted SureStore
        /// </summary>
        /// <typeparam name="TMessage">Type of the messages in the SureStore</typeparam>
        /// <param name="systemReferenceServer"></param>
        /// <param name="interfaceReader"></param>
        /// <param name="clientReference"></param>
        /// <param name="systemReferenceReader"></param>
        public void Start<TMessage>(object systemReferenceServer, IReader<TMessage> interfaceReader, object clientReference, out object systemReferenceReader) where TMessage : CMessage, new()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SureStoreServer)) {
                // The server reference is untyped, so it must be the ServerInstance built with the
                // same TMessage; a reference created for another message type fails this cast.
                Cynotor.Ng.Connections.SureStore.Server.Private.ServerInstance<TMessage> iO = systemReferenceServer as Cynotor.Ng.Connections.SureStore.Server.Private.ServerInstance<TMessage>;
                if (iO != null) {
                    // The reader runs against the store owned by the server instance, so it reads
                    // exactly what that server wrote.
                    cynotor.ng.storage.surestore.reader.Start<TMessage>(iO.StoreRef, interfaceReader, clientReference, out systemReferenceReader);
                } else {
                    // Thrown for a null reference or a mismatched TMessage as well as for a
                    // foreign object, and systemReferenceReader is never assigned on this path.
                    throw new ArgumentException("systemReferenceServer is not a valid SureStoreServer reference");
                }
            }
        }

        /// <summary>
        /// Aborts reading a message from the attachted SureStore
        /// </summary>
        /// <param name="systemReferenceReader"></param>
        public void Cancel(object systemReferenceReader)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SureStoreServer)) {
                // No type check here, unlike Start; the reference is passed through to the storage
                // reader as it is.
                cynotor.ng.storage.surestore.reader.Cancel(systemReferenceReader);
            }
        }
        /// <summary>
        /// Singleton instance of Cynotor.Ng.Connections.SureStore.Server.Reader
        /// </summary>
        internal static readonly ReaderImplementation Instance = new
            ReaderImplementation();
    }
}
