using System;

namespace Cynotor.Ng.Kafka.Producer
{
    /// <summary>
    /// Tells the caller that a topic is ready to be written to.
    /// </summary>
    public interface ITopic
    {
        /// <summary>
        /// Called once the topic has started.
        /// </summary>
        void ITopicStarted(object systemReference, 
                           object clientReference, 
                           string topic);
    }

    /// <summary>
    /// Raw byte producer. A topic handle has to be started before WriteTopic is used with it.
    /// </summary>
    public interface Producer
    {
        //=============
        // For 6.0 and onwards configurations are bound directly to handle unknown preconfigured envirnoments
        // such as "telephony_log" and "interceptprovider".
        // The configuration is bound to the handle instead of when you produce data.
        void StartTopic(ITopic topicInterface, 
                        object clientReference, 
                        out object systemReference, 
                        string topic);
        /// <summary>
        /// Same as StartTopic, but partitionKey values go to the Partitioner type given.
        /// </summary>
        void StartTopic<Partitioner>(ITopic topicInterface,
                                     object clientReference,
                                     out object systemReference,
                                     string topic)
            where Partitioner : global::Kafka.Client.Producers.IPartitioner;

        /// <summary>
        /// Writes a whole byte array to the topic.
        /// </summary>
        void WriteTopic(object systemReference, 
                        byte[] data, object partitionKey = null);
        /// <summary>
        /// Writes only the given segment, so the caller does not have to copy a slice of a buffer.
        /// </summary>
        void WriteTopic(object systemReference, 
                        ArraySegment<byte> data, object partitionKey = null);

        /// <summary>
        /// Closes the topic handle.
        /// </summary>
        void CancelTopic(object systemReference);
        /// <summary>
        /// Closes the topic handle. Because the reference is passed by ref, this overload can clear
        /// the caller's copy.
        /// </summary>
        void CancelTopic(ref object systemReference);
    }
}
