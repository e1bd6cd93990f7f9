using System;
using Cynotor.Ng.ConfigurationV2;
using System.Net.Sockets;

namespace Cynotor.Ng.Connections.SureStore.Server
{
    /// <summary>
    /// The single-type Start stores messages as received. The two-type Start passes each TMessageIn
    /// to IServer_PreProcess and stores the TMessageOut it returns. interfaceConnectionStatus and
    /// clientReference are optional.
    /// </summary>
    public interface Server
    {
        Cynotor.Ng.Connections.SureStore.Server.Reader.Reader reader { get; }
        /// <summary>
        /// This is a store.
        /// </summary>
        void Start<TMessage>(String name, out object systemReferenceServer, IConnectionStatus interfaceConnectionStatus = null, object clientReference = null) where TMessage : Cynotor.Ng.Messaging.CMessage, new();

        /// <summary>
        /// This is a store server pre process as well.
        /// </summary>
        void Start<TMessageIn, TMessageOut>(IServer<TMessageIn, TMessageOut> interfaceServerPreProcess, String name, out object systemReferenceServer, IConnectionStatus interfaceConnectionStatus = null, object clientReference = null) where TMessageIn : Cynotor.Ng.Messaging.CMessage, new() where TMessageOut : Cynotor.Ng.Messaging.CMessage, new();

        /// <summary>
        /// Cancel, if interface is not given by OS already created systemReferenceServer.
        /// </summary>
        void Cancel(object systemReferenceServer);
    }
}
