// Stands in for the Kafka.Client library (Kafka 0.8-era .NET client): configuration classes.
// Own small replacement; broker and ZooKeeper addresses are kept but not contacted (see LocalLog).
using System;
using Kafka.Client.Messages;

namespace Kafka.Client.Cfg
    {
    public enum ProducerTypes
        {
        Async
        }

    public class BrokerConfiguration
        {
        public int BrokerId { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        }

    public class ProducerConfig
        {
        public BrokerConfiguration[] Brokers { get; set; }
        public string ClientId { get; set; }
        public ProducerTypes ProducerType { get; set; }
        public CompressionCodecs CompressionCodec { get; set; }
        /// <summary>Type name of the IPartitioner.</summary>
        public string PartitionerClass { get; set; }
        /// <summary>Type names of the message and key encoders.</summary>
        public string Serializer { get; set; }
        public string KeySerializer { get; set; }
        public short RequestRequiredAcks { get; set; }
        }
    }

namespace Kafka.Client.Messages
    {
    public enum CompressionCodecs
        {
        NoCompressionCodec
        }

    /// <summary>One consumed message with where it came from.</summary>
    public class MessageAndMetadata<TKey, TMessage>
        {
        public string Topic { get; internal set; }
        public int Partition { get; internal set; }
        public long Offset { get; internal set; }
        public TKey Key { get; internal set; }
        public TMessage Message { get; internal set; }
        }
    }

namespace Kafka.Client.Utils
    {
    public class ZkConfig
        {
        /// <summary>host:port[,host:port...]</summary>
        public string ZkConnect { get; set; }
        public int ZkConnectionTimeoutMs { get; set; }
        public int ZkSessionTimeoutMs { get; set; }
        public int ZkSyncTimeMs { get; set; }
        }
    }

namespace Kafka.Client.ZKClient.Exceptions
    {
    public class ZkTimeoutException : TimeoutException
        {
        public ZkTimeoutException(string message) : base(message)
            {
            }
        }
    }
