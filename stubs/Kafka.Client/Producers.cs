// Stands in for the Kafka.Client library (Kafka 0.8-era .NET client): producer side.
// Own small replacement: topics and partitions are files in a local folder (see LocalLog), so a producer
// and a consumer in different processes on one machine meet there; broker addresses are accepted and ignored.
using System;
using System.Collections.Generic;
using System.Linq;
using Kafka.Client.Cfg;
using Kafka.Client.Serializers;

namespace Kafka.Client.Producers
    {
    /// <summary>Chooses the partition of a keyed message.</summary>
    public interface IPartitioner
        {
        int Partition(object key, int numPartitions);
        }

    /// <summary>Partition by the key's hash; without a key a random partition.</summary>
    public class DefaultPartitioner : IPartitioner
        {
        static readonly Random random = new Random();

        public int Partition(object key, int numPartitions)
            {
            if (key == null)
                lock (random)
                    return random.Next(numPartitions);
            return (int)((uint)key.GetHashCode() % (uint)numPartitions);
            }
        }

    /// <summary>A message for a topic with an optional key and partition key.</summary>
    public class KeyedMessage<TKey, TMessage>
        {
        public string Topic { get; private set; }
        public TKey Key { get; private set; }
        public object PartitionKey { get; private set; }
        public TMessage Message { get; private set; }

        public KeyedMessage(string topic, TKey key, object partKey, TMessage message)
            {
            Topic = topic;
            Key = key;
            PartitionKey = partKey;
            Message = message;
            }
        }

    /// <summary>Appends messages to the topic's partition files.</summary>
    public class Producer<TKey, TMessage> : IDisposable
        {
        readonly IPartitioner partitioner;
        readonly IEncoder<TKey> keyEncoder;
        readonly IEncoder<TMessage> encoder;
        bool disposed;

        public Producer(ProducerConfig config)
            {
            partitioner = (IPartitioner)Create(config.PartitionerClass, typeof(DefaultPartitioner));
            keyEncoder = (IEncoder<TKey>)Create(config.KeySerializer, typeof(DefaultEncoder));
            encoder = (IEncoder<TMessage>)Create(config.Serializer, typeof(DefaultEncoder));
            }

        static object Create(string typeName, Type fallback)
            {
            Type type = string.IsNullOrEmpty(typeName) ? fallback : Type.GetType(typeName, true);
            return Activator.CreateInstance(type, true);
            }

        public void Send(IEnumerable<KeyedMessage<TKey, TMessage>> messages)
            {
            if (disposed)
                throw new ObjectDisposedException("Producer");
            foreach (var topicGroup in messages.GroupBy(m => m.Topic))
                {
                var log = LocalLog.Topic(topicGroup.Key);
                int partitions = log.PartitionCount;
                foreach (var partitionGroup in topicGroup.GroupBy(m => partitioner.Partition(m.PartitionKey, partitions)))
                    {
                    if (partitionGroup.Key < 0 || partitionGroup.Key >= partitions)
                        throw new ArgumentOutOfRangeException("partition", partitionGroup.Key, "Invalid partition for topic " + topicGroup.Key);
                    log.Append(partitionGroup.Key, partitionGroup.Select(m => new KeyValuePair<byte[], byte[]>(
                        m.Key == null ? null : keyEncoder.ToBytes(m.Key),
                        m.Message == null ? null : encoder.ToBytes(m.Message))));
                    }
                }
            }

        public void Dispose()
            {
            disposed = true;
            }
        }
    }

namespace Kafka.Client.Producers.Async
    {
    /// <summary>Handles a batch of messages of an asynchronous producer.</summary>
    public interface IEventHandler<TKey, TMessage> : IDisposable
        {
        void Handle(IEnumerable<KeyedMessage<TKey, TMessage>> events);
        }
    }
