using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.Timer;
using Cynotor.Ng.ThreadPool;
using Cynotor.Ng.Portal.Client;
using Cynotor.Ng.Portal.Client.Private;

namespace Cynotor.Ng.SureStore.Client
{
    #region Includes
    /// <summary>
    /// Callbacks about store hosts, each identified by a short HostReference.
    /// </summary>
    public interface IStoreClientHostCallbacks
    {
        // All callbacks from the store will come here only, so there is not even a store ref.
        void StoreActive(short HostReference, Dictionary<int, HostUsage> hostUsage);

        /// <summary>
        /// The host has become inactive.
        /// </summary>
        void StoreInactive(short HostReference);

        /// <summary>
        /// errorString describes the host error.
        /// </summary>
        void StoreError(short HostReference, string errorString);
    };

    /// <summary>
    /// Callbacks about the store client's lifecycle.
    /// </summary>
    public interface IStoreClient
    {
        /// <summary>
        /// StoreClientError reports an error as text.
        /// </summary>
        void StoreClientError(string errorString);
        /// <summary>
        /// StoreClientInit is called when the client is ready.
        /// </summary>
        void StoreClientInit(StoreClient pStoreClient);
        /// <summary>
        /// StoreClientClosed is called when the client has closed.
        /// </summary>
        void StoreClientClosed(StoreClient pStoreClient);
    }

    /// <summary>
    /// Result callbacks for a get, keyed by catalog and key.
    /// </summary>
    public interface IStoreClientGetCallbacks
    {
        /// <summary>
        /// The record was found.
        /// </summary>
        void StoreClientGetSuccess(StoreClient store, StoreMessage rxShellMessage, string sCatalog, string sKey);

        // Not found or no further destinations or no further winning record etc etc
        void StoreClientGetFailure(StoreClient store, StoreMessage rxShellMessage, string sCatalog, string sKey);

        /// <summary>
        /// The answer pointed to buddy hosts.
        /// </summary>
        void StoreClientGetQuickBuddies(StoreClient store, StoreMessage rxShellMessage, string sCatalog, string sKey);
    }

    /// <summary>
    /// Result callbacks for a put, keyed by catalog and key.
    /// </summary>
    public interface IStoreClientPutCallbacks
    {
        /// <summary>
        /// The record was stored.
        /// </summary>
        void StoreClientPutSuccess(StoreClient pStoreClient, StoreMessage rxShellMessage, string sCatalog, string sKey);

        // Failed to store, no destinations accpeted or errors
        void StoreClientPutFailure(StoreClient pStoreClient, StoreMessage rxShellMessage, string sCatalog, string sKey);

        /// <summary>
        /// The put involved buddy hosts.
        /// </summary>
        void StoreClientPutBuddies(
            StoreClient pStoreClient,
            StoreMessage tmpShellMessage,
            string sCatalog,
            string sKey
            );
    }

    /// <summary>
    /// Callback for a finished hint.
    /// </summary>
    public interface IStoreClientHintCallbacks
    {
        /// <summary>
        /// Reports the session and the hint data for the finished hint.
        /// </summary>
        void StoreClientHintDone(StoreClient pStoreClient, ClientSession objSession, HintData pHintData);
    }
    #endregion Includes
}
