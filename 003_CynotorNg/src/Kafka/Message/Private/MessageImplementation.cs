/*
 * Provides a singleton facade whose methods pass an opaque systemReference object and cast it back
 * to IMessageInstance on each call. Start builds a MessageInstance for the chosen partitioner
 * type, starts it and returns it as the reference. Write and Cancel forward to that instance. The
 * ref overload of Cancel also clears the caller's variable.
 */
using Kafka.Client.Producers;

namespace Cynotor.Ng.Kafka.Message.Private
{
    class MessageImplementation: Message
    {
        /// <summary>
        /// Private, so the static Instance field is the only object of this class.
        /// </summary>
        private MessageImplementation()
        {
        }

        public void Start(object clientReference, out object systemReference, string name, object meta = null)
        {
            using(Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.Kafka, null))
            {
                // With no partitioner type given, DummyPartitioner is used, and the producer
                // treats it as the default partitioner.
                Start<Producer.Private.DummyPartitioner>(clientReference, out systemReference, name, meta);
            }
        }

        public void Start<Partitioner>(object clientReference, out object systemReference, string name, object meta = null)
            where Partitioner : IPartitioner
        {
            using(Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.Kafka, null))
            {
                // A null topic makes MessageInstance use name as the Kafka topic.
                var instance = new MessageInstance<Partitioner>(name, null, meta);
                // Start runs before the reference is handed out, so callers never get an instance
                // whose topic has not been opened.
                instance.Start();
                systemReference = instance;
            }
        }

        public void Write(object systemReference, object message, ValueMeta meta = null, object partitionKey = null)
        {
            using(Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.Kafka, null))
            {
               ((IMessageInstance)systemReference).Write(message, meta, partitionKey);
            }
        }

        public void Cancel(object systemReference)
        {
            using(Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.Kafka, null))
            {
                ((IMessageInstance)systemReference).Cancel();
            }
        }

        public void Cancel(ref object systemReference)
        {
            using(Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.Kafka, null))
            {
                Cancel(systemReference);
                // Clears the caller's variable so it no longer points at the cancelled instance.
                systemReference = null;
            }
        }

        internal static readonly MessageImplementation Instance = new MessageImplementation();
    }
}
