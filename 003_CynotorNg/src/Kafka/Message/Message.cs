/*
 * Handle-based Kafka writer: Start binds a named configuration and optional meta to a system
 * reference, Write sends an object through that reference with optional ValueMeta and partition
 * key, and Cancel takes the reference back.
 */
using Cynotor.Ng.Messaging;
using Kafka.Client.Producers;

namespace Cynotor.Ng.Kafka.Message
{
    public interface Message
    {
        #region Start
        void Start(object clientReference,
                   out object systemReference,
                   string name,
                   object meta = null);

        /// <summary>
        /// Generic form whose Partitioner type argument must implement the Kafka client's
        /// IPartitioner.
        /// </summary>
        void Start<Partitioner>(object clientReference,
                                out object systemReference,
                                string name,
                                object meta = null)
            where Partitioner : IPartitioner;
        #endregion Start

        void Write(object systemReference, object message,
                   ValueMeta meta = null, object partitionKey = null);

        void Cancel(object systemReference);
        void Cancel(ref object systemReference);
    }
}
