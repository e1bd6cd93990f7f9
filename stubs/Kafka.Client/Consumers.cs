// Stands in for the Kafka.Client library (Kafka 0.8-era .NET client): high-level consumer.
// Own small replacement: reads the partition files written by Producer (see LocalLog) and keeps the consumer
// group's committed offsets there; ZooKeeper addresses are accepted and ignored. Each connector reads every
// partition of its topics (no rebalancing between several members of one group).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Kafka.Client.Messages;
using Kafka.Client.Serializers;
using Kafka.Client.Utils;

namespace Kafka.Client.Consumers
    {
    public class ConsumerConfig
        {
        public bool AutoCommitEnable { get; set; }
        /// <summary>"smallest" or "largest": where a group without committed offset starts.</summary>
        public string AutoOffsetReset { get; set; } = "largest";
        public string ConsumerId { get; set; }
        public string ClientId { get; set; }
        /// <summary>Wait for a message before ConsumerTimeoutException; negative waits for ever.</summary>
        public int ConsumerTimeoutMs { get; set; } = -1;
        /// <summary>
        /// RebalanceMaxRetries, ConsumerId and ClientId are stored but never read in this stub,
        /// whereas the real consumer uses the retry count when it rebalances partitions among the
        /// members of a group.
        /// </summary>
        public int RebalanceMaxRetries { get; set; }
        public string GroupId { get; set; }
        public ZkConfig ZooKeeper { get; set; }
        }

    /// <summary>No message arrived within ConsumerConfig.ConsumerTimeoutMs.</summary>
    public class ConsumerTimeoutException : Exception
        {
        public ConsumerTimeoutException() : base("Consumer timed out")
            {
            }
        }

    public interface IConsumerConnector : IDisposable
        {
        IDictionary<string, IList<KafkaStream<TKey, TMessage>>> CreateMessageStreams<TKey, TMessage>(IDictionary<string, int> topicCountDict, IDecoder<TKey> keyDecoder, IDecoder<TMessage> messageDecoder);
        void CommitOffsets();
        void Shutdown();
        }

    public static class Consumer
        {
        public static IConsumerConnector Create(ConsumerConfig config)
            {
            if (string.IsNullOrEmpty(config.GroupId))
                throw new ArgumentException("GroupId missing", "config");
            return new ZookeeperConsumerConnector(config);
            }
        }

    /// <summary>Read position of one partition for a group.</summary>
    internal sealed class PartitionState
        {
        internal LocalLog Log;
        internal string Topic;
        internal int Partition;
        internal long Offset;
        internal long Position;
        internal long CommittedOffset;
        }

    internal sealed class ZookeeperConsumerConnector : IConsumerConnector
        {
        readonly ConsumerConfig config;
        readonly List<PartitionState> partitions = new List<PartitionState>();
        internal volatile bool IsShutdown;

        internal ZookeeperConsumerConnector(ConsumerConfig config)
            {
            this.config = config;
            }

        internal int TimeoutMs { get { return config.ConsumerTimeoutMs; } }

        public IDictionary<string, IList<KafkaStream<TKey, TMessage>>> CreateMessageStreams<TKey, TMessage>(IDictionary<string, int> topicCountDict, IDecoder<TKey> keyDecoder, IDecoder<TMessage> messageDecoder)
            {
            var result = new Dictionary<string, IList<KafkaStream<TKey, TMessage>>>();
            foreach (var topicCount in topicCountDict)
                {
                var log = LocalLog.Topic(topicCount.Key);
                int streamCount = Math.Max(1, topicCount.Value);
                var streams = Enumerable.Range(0, streamCount).Select(_ => new KafkaStream<TKey, TMessage>(this, keyDecoder, messageDecoder)).ToList();
                for (int partition = 0; partition < log.PartitionCount; partition++)
                    {
                    var state = new PartitionState() { Log = log, Topic = topicCount.Key, Partition = partition };
                    if (!log.ReadOffset(config.GroupId, partition, out state.Offset, out state.Position) && string.Equals(config.AutoOffsetReset, "largest", StringComparison.OrdinalIgnoreCase))
                        log.End(partition, out state.Offset, out state.Position);
                    state.CommittedOffset = state.Offset;
                    lock (partitions)
                        partitions.Add(state);
                    streams[partition % streamCount].Partitions.Add(state);
                    }
                result.Add(topicCount.Key, streams.ToList<KafkaStream<TKey, TMessage>>());
                }
            return result;
            }

        /// <summary>Stores the group's offsets of the messages handed out so far.</summary>
        public void CommitOffsets()
            {
            List<PartitionState> states;
            lock (partitions)
                states = partitions.ToList();
            foreach (var state in states)
                {
                long offset, position;
                lock (state)
                    {
                    offset = state.Offset;
                    position = state.Position;
                    }
                if (offset != state.CommittedOffset)
                    {
                    state.Log.CommitOffset(config.GroupId, state.Partition, offset, position);
                    state.CommittedOffset = offset;
                    }
                }
            }

        public void Shutdown()
            {
            IsShutdown = true;
            // With AutoCommitEnable set, this stub commits offsets only here at shutdown, with no
            // periodic commit during consumption as the real connector makes at its auto-commit
            // interval, so offsets handed out before a crash are not stored.
            if (config.AutoCommitEnable)
                CommitOffsets();
            }

        public void Dispose()
            {
            Shutdown();
            }
        }

    /// <summary>
    /// Messages of the partitions given to this stream, in order per partition. Enumerating waits for new
    /// messages; it throws ConsumerTimeoutException after ConsumerTimeoutMs without one and ends on Shutdown.
    /// </summary>
    public class KafkaStream<TKey, TMessage> : IEnumerable<MessageAndMetadata<TKey, TMessage>>
        {
        readonly ZookeeperConsumerConnector connector;
        readonly IDecoder<TKey> keyDecoder;
        readonly IDecoder<TMessage> messageDecoder;
        internal readonly List<PartitionState> Partitions = new List<PartitionState>();

        internal KafkaStream(ZookeeperConsumerConnector connector, IDecoder<TKey> keyDecoder, IDecoder<TMessage> messageDecoder)
            {
            this.connector = connector;
            this.keyDecoder = keyDecoder;
            this.messageDecoder = messageDecoder;
            }

        public IEnumerator<MessageAndMetadata<TKey, TMessage>> GetEnumerator()
            {
            var waiting = Stopwatch.StartNew();
            int next = 0;
            while (!connector.IsShutdown)
                {
                MessageAndMetadata<TKey, TMessage> item = null;
                for (int i = 0; i < Partitions.Count && item == null; i++)
                    {
                    var state = Partitions[(next + i) % Partitions.Count];
                    lock (state)
                        {
                        long position = state.Position;
                        byte[] key, message;
                        if (state.Log.Read(state.Partition, ref position, out key, out message))
                            {
                            item = new MessageAndMetadata<TKey, TMessage>()
                                {
                                Topic = state.Topic,
                                Partition = state.Partition,
                                Offset = state.Offset,
                                Key = key == null ? default(TKey) : keyDecoder.FromBytes(key),
                                Message = message == null ? default(TMessage) : messageDecoder.FromBytes(message)
                                };
                            state.Offset++;
                            state.Position = position;
                            next = (next + i + 1) % Partitions.Count;
                            }
                        }
                    }
                if (item != null)
                    {
                    yield return item;
                    waiting.Restart();
                    }
                else if (connector.TimeoutMs >= 0 && waiting.ElapsedMilliseconds >= connector.TimeoutMs)
                    throw new ConsumerTimeoutException();
                else
                    Thread.Sleep(20);
                }
            }

        IEnumerator IEnumerable.GetEnumerator()
            {
            return GetEnumerator();
            }
        }
    }
