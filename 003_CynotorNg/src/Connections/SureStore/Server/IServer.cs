/*
 * Pre-processing hook for a store server. It takes the received message, fills the message to
 * store, an error description and an optional endpoint message, and returns a Boolean verdict.
 */
using System;

namespace Cynotor.Ng.Connections.SureStore.Server
{
    public interface IServer<TMessageIn, TMessageOut> where TMessageIn : Cynotor.Ng.Messaging.CMessage, new() where TMessageOut : Cynotor.Ng.Messaging.CMessage, new()
    {
        /// <summary>
        /// Allow user to preprocess the message.
        /// </summary>
        Boolean IServer_PreProcess(TMessageIn messageReceived, out TMessageOut toStore, out string errorDescription, out byte[] optionalEndpointMessage);
    }
}
