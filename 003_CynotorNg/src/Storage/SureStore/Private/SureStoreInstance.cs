/*
 * Adds the message type to a store instance. The constructor passes every setting to the untyped
 * base. StartReader builds a typed ReaderInstance from this instance and the serialization,
 * concurrency and crash-protection settings the base keeps. The created reader is returned through
 * an out parameter as the caller's handle to it.
 */
using Cynotor.Ng.Configuration;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.Storage.SureStore.Reader;
using Cynotor.Ng.Storage.SureStore.Writer;
using Cynotor.Ng.ThreadPool;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Storage.SureStore.Private
{
    /// <summary>
    /// Implements a SureStore instance.
    /// </summary>
    class SureStoreInstance<TMessage> : SureStoreInstance where TMessage : CMessage, new()
    {
        public SureStoreInstance(
            string storeName,
            object clientReference,
            ISureStore_Status interfaceStatus,
            bool enforceSerialization,
            int maxConcurrentReads,
            bool disableCrashProtection ) : base( storeName, clientReference, interfaceStatus, enforceSerialization, maxConcurrentReads, disableCrashProtection )
        {
            // The empty using block exists only for the FwFunctionEntry call and its disposal
            // around construction.
            using( CLogTrace.FwFunctionEntry( Activity.SureStore, this ) )
            {
            }
        }

        public void StartReader( IReader<TMessage> interfaceReader, object clientReference, out object ReaderSystemReference ) 
        {
            using( CLogTrace.FwFunctionEntry( Activity.SureStore, this ) )
            {
                ReaderSystemReference = new Cynotor.Ng.Storage.SureStore.Reader.Private.ReaderInstance<TMessage>( interfaceReader, this, clientReference, EnforceSerialization, MaxConcurrentReads, DisableCrashProtection );
            }
        }

    }
}
