/*
 * Internal view of a store instance: exposes its MQset and lets a caller decrement its count of
 * in-flight messages.
 */
using log4net;
using Cynotor.Ng.ThreadPool;
using Cynotor.Ng.Timers;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.Storage.SureStore.Reader;
using Cynotor.Ng.Storage.SureStore.Reader.Private;
using Cynotor.Ng.Storage.SureStore.Writer;
using Cynotor.Ng.Stoppable;

namespace Cynotor.Ng.Storage.SureStore.Private
{
    internal interface ISureStoreInstance
    {
        MQset MQSet { get; }

        void ISureStoreInstance_DecrementInFlightMessages();
    }
}
