/*
 * Serves as the singleton entry point of the store API: it hands out the writer and reader
 * singletons, checks the MSMQ service, and creates, cancels and queries store instances. Instances
 * go back to callers as plain object references, and each method that takes one checks that it is
 * a SureStoreInstance before use.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using Cynotor.Ng.Configuration;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.Storage.SureStore.Reader;
using Cynotor.Ng.Storage.SureStore.Reader.Private;
using Cynotor.Ng.Storage.SureStore.Writer;
using Cynotor.Ng.Storage.SureStore.Writer.Private;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Storage.SureStore.Private
{
    class SureStoreImplementation : SureStore
    {
        public SureStoreImplementation() { }
        /// <summary>
        /// Single shared instance, created when the type is initialised.
        /// </summary>
        internal static readonly SureStoreImplementation Instance = new SureStoreImplementation();

        #region SureStore Api
        public Writer.Writer writer
        {
            get { return WriterImplementation.Instance; }
        }
        public Reader.Reader reader
        {
            get { return ReaderImplementation.Instance; }
        }
        public bool VerifyMessageQueuingIsOperational( out string failReason )
        {
            failReason = string.Empty;
            ServiceController mqService;
            try
            {
                // Looks the service up by its service name "MSMQ"; null means it is not installed.
                mqService = ServiceController.GetServices().ToList().Find( o => o.ServiceName == "MSMQ" );
            }
            catch( NotImplementedException )
            {
                // No service manager (Mono): the queues are those of the System.Messaging stand-in, always there.
                return true;
            }
            if( mqService == null )
            {
                failReason = "MS MessageQueue service is not installed,\ninstall using CtrlPanel/Programs/Programs and features/Turn Windows features on or off";
                return false;
            }
            // Any status other than Running, such as StartPending or Paused, counts as not
            // operational.
            if( mqService.Status != ServiceControllerStatus.Running )
            {
                failReason = "MS MessageQueue service is installed but not running!";
                return false;
            }
            return true;
        }
        #endregion SureStore Api

        #region Internal (SureStoreImplementation)
        public void Start<TMessage>(
            string storeName,
            out object systemReferenceSureStore,
            object clientReference = null,
            ISureStore_Status interfaceStatus = null,
            bool bEnforceSerialization = false,
            int maxConcurrentReads = 5,
            bool disableCrashProtection = false ) where TMessage : CMessage, new()
        {
            using( CLogTrace.FwFunctionEntry( Activity.SureStore, null ) )
            {
                // The instance name joins the store name, application name and application
                // instance: store "Orders" in application "App", instance "0", gives
                // "Orders_App[0]".
                string instanceName = storeName + "_" + cynotor.ng.ApplicationName + "[" + cynotor.ng.ApplicationInstance + "]";
                // The new instance is handed back only through the out parameter; the caller keeps
                // it and passes it to Cancel, IsProcessingMessages and MessagesInStore.
                systemReferenceSureStore = new SureStoreInstance<TMessage>(
                    instanceName,
                    clientReference,
                    interfaceStatus,
                    bEnforceSerialization,
                    maxConcurrentReads,
                    disableCrashProtection );
            }
        }
        public void Cancel( object systemReferenceSureStore )
        {
            using( CLogTrace.FwFunctionEntry( Activity.SureStore, null ) )
            {
                // Unlike the query methods, Cancel throws ArgumentException for a reference it
                // does not recognise, null included.
                if( systemReferenceSureStore is SureStoreInstance )
                {
                    SureStoreInstance instance = (SureStoreInstance)systemReferenceSureStore;
                    instance.Cancel();
                }
                else
                    throw new ArgumentException( "systemReferenceSureStore is not a valid SureStore reference" );
            }
        }

        public bool IsProcessingMessages( object systemReferenceSureStore )
        {
            // An unknown or null reference reports false instead of throwing.
            if( systemReferenceSureStore is SureStoreInstance )
            {
                var instance = (SureStoreInstance) systemReferenceSureStore;
                return instance.IsProcessingMessages;
            }
            return false;
        }

        public int MessagesInStore( object systemReferenceSureStore )
        {
            using( CLogTrace.FwFunctionEntry( Activity.SureStore, null ) )
            {
                if( systemReferenceSureStore is SureStoreInstance )
                {
                    SureStoreInstance instance = (SureStoreInstance)systemReferenceSureStore;
                    // Returns the instance's Count; an unknown reference gives 0.
                    return instance.Count;
                }
            }
            return 0;
        }

        #endregion Internal (SureStoreImplementation)
    }
}
