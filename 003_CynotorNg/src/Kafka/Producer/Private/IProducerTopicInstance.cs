using System;
using Cynotor.Ng.Kafka.Common;
namespace Cynotor.Ng.Kafka.Producer.Private
{
    /// <summary>
    /// This is the Actual Topic Instance which lives a life of its own.
    /// Odd at times but the kafka system requires us to create and hold instance for a long time.
    /// </summary>
    internal interface IProducerTopicInstance
    {
        /// <summary>
        /// Topic names the topic, and Statistics counts writes for it.
        /// </summary>
        string Topic { get; }
        ProducerStatistics Statistics       { get; }

        // Initiate and connet to the kafka system.
        void Start();

        /// <summary>
        /// Disconnects this topic instance.
        /// </summary>
        void Cancel();

        /// <summary>
        /// partitionKey can be null.
        /// </summary>
        void Write(ArraySegment<byte> data, object partitionKey);
    }
}
