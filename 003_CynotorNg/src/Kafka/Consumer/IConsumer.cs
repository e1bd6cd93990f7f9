/*
 * Callbacks a Kafka consumer user implements for messages with their partition, and for errors.
 */
using Cynotor.Ng.Messaging;


namespace Cynotor.Ng.Kafka.Consumer
{
    /// <summary>
    /// T is contravariant, so an IConsumer&lt;object&gt; can be used where an
    /// IConsumer&lt;string&gt; is expected.
    /// </summary>
    public interface IConsumer<in T>
    {
        void IConsumerMessage(
            object systemReference, object clientReference,
            int partition,
            T message);
        void IConsumerError(
            object systemReference,
            object clientReference,
            string description);
    }
}
