
/*
 * Internal writer behind a message handle: start, write, cancel.
 */
namespace Cynotor.Ng.Kafka.Message.Private
{
    internal interface IMessageInstance
    {
        void Start();
        void Cancel();
        void Write(object message, ValueMeta meta, object partitionKey);
    }
}
