/*
 * Drives the cynotor.ng.kafka producer, consumer and JSON event writer through the Kafka.Client
 * library. The library is set up by environment variables before the framework starts. Every test
 * uses a topic name made unique with a GUID suffix, so tests never read each other's messages.
 * Consumer callbacks arrive on other threads and are gathered in Received under a lock, and
 * WaitFor polls that list. The broker list and the producer and consumer statistics are
 * non-public, so they are reached by reflection, with GetStatistics called under the framework
 * lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Cynotor.Ng.Kafka.Consumer;
using Cynotor.Ng.Kafka.Message;
using Cynotor.Ng.Kafka.Producer;
using Cynotor.Ng.Kafka.Consumer.Private;
using Cynotor.Ng.Kafka.Producer.Private;
using Kafka.Client.Producers;
using Xunit;

namespace Cynotor.Tests.Kafka
    {
    /// <summary>Sends partition key n to partition n modulo the partition count.</summary>
    public class ByNumber : IPartitioner
        {
        /// <summary>
        /// Unboxes the key as int, so any other key type throws InvalidCastException. With 2
        /// partitions, key 3 gives 3 % 2 = 1.
        /// </summary>
        public int Partition(object key, int numPartitions)
            {
            return (int)key % numPartitions;
            }
        }

    /// <summary>Names a partition the topic does not have.</summary>
    public class Beyond : IPartitioner
        {
        /// <summary>
        /// Valid partitions run from 0 to numPartitions - 1, so returning numPartitions sends every
        /// message to a partition the topic lacks. RefusedBatchIsCountedAsFailed relies on this.
        /// </summary>
        public int Partition(object key, int numPartitions)
            {
            return numPartitions;
            }
        }

    /// <summary>
    /// Producer, consumer group and JSON event writer through cynotor.ng.kafka, on the Kafka.Client stand-in
    /// (topics are files under a temporary folder, two partitions each).
    /// </summary>
    public class KafkaTests
        {
        /// <summary>
        /// Runs once before the first test of the class. The two variables are set before
        /// Framework.Start, so they are in place when the Kafka library is first used.
        /// </summary>
        static KafkaTests()
            {
            Environment.SetEnvironmentVariable("KAFKA_CLIENT_LOGDIR", Path.Combine(Path.GetTempPath(), "cynotor-kafka-" + Guid.NewGuid().ToString("N")));
            Environment.SetEnvironmentVariable("KAFKA_CLIENT_PARTITIONS", "2");
            Framework.Start();
            // Without the management service no "kafka\brokers" entry arrives; give the broker it would name.
            Type brokers = typeof(Cynotor.Ng.Kafka.Kafka).Assembly.GetType("Cynotor.Ng.Kafka.Common.BrokerManager");
            object manager = brokers.GetProperty("Instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            brokers.GetMethod("AddBroker").Invoke(manager, new object[] { new Uri("http://127.0.0.1:9092") });
            }

        /// <summary>
        /// The prefix plus the first 8 hex digits of a new GUID, e.g. events followed by eight hex
        /// characters.
        /// </summary>
        static string Unique(string prefix)
            {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
            }

        /// <summary>
        /// Set by the producer's started callback; StartProducer waits on it.
        /// </summary>
        class Topic : ITopic
            {
            public readonly ManualResetEventSlim Started = new ManualResetEventSlim();

            public void ITopicStarted(object systemReference, object clientReference, string topic)
                {
                Started.Set();
                }
            }

        class Received<T> : IConsumer<T>
            {
            public readonly List<KeyValuePair<int, T>> Messages = new List<KeyValuePair<int, T>>();

            public void IConsumerMessage(object systemReference, object clientReference, int partition, T message)
                {
                lock (Messages)
                    Messages.Add(new KeyValuePair<int, T>(partition, message));
                }

            public void IConsumerError(object systemReference, object clientReference, string description)
                {
                }

            /// <summary>
            /// Polls up to 200 times at 50 ms (about 10 s) and returns a copy as soon as count
            /// messages are in. On timeout it returns whatever it has instead of throwing, so the
            /// caller's assertions report the shortfall.
            /// </summary>
            public List<KeyValuePair<int, T>> WaitFor(int count)
                {
                for (int i = 0; i < 200; i++)
                    {
                    lock (Messages)
                        if (Messages.Count >= count)
                            return Messages.ToList();
                    Thread.Sleep(50);
                    }
                lock (Messages)
                    return Messages.ToList();
                }
            }

        /// <summary>
        /// Starts a producer with the given partitioner type and waits up to 10 s for the started
        /// callback. Only then does it return the producer reference, so the caller's writes go to
        /// a running topic.
        /// </summary>
        static object StartProducer<TPartitioner>(string topic) where TPartitioner : IPartitioner
            {
            var started = new Topic();
            cynotor.ng.kafka.producer.StartTopic<TPartitioner>(started, null, out object producer, topic);
            Assert.True(started.Started.Wait(10000), "producer did not start");
            return producer;
            }

        /// <summary>
        /// Has the shape of the JSON the event writer produces. meta.source maps keys such as
        /// application to values, and values holds each written payload with its ValueMeta.
        /// </summary>
        public class Envelope
            {
            public Source meta;
            public List<Value> values;

            public class Source
                {
                public Dictionary<string, string> source;
                }

            public class Value
                {
                public ValueMeta meta;
                public Payload value;
                }
            }

        public class Payload
            {
            public int Amount;
            public string Text;
            }

        [Fact]
        public void JsonEventWriterRoundTrip()
            {
            string topic = Unique("events");
            // The event writer is started with no producer of the test's own; a JSON consumer on
            // the same topic decodes what it writes into Envelope.
            cynotor.ng.kafka.message.Start(null, out object writer, topic);
            cynotor.ng.kafka.message.Write(writer, new Payload() { Amount = 5, Text = "five" }, new ValueMeta() { ID = "id-1", Type = "test" });

            var consumer = new Received<Envelope>();
            cynotor.ng.kafka.consumer.StartJson(consumer, null, out object reference, "127.0.0.1", 2181, Unique("reader"), topic, "group");
            var messages = consumer.WaitFor(1);
            cynotor.ng.kafka.consumer.Cancel(reference);
            cynotor.ng.kafka.message.Cancel(writer);

            // Exactly one envelope, tagged with this application's name, holding exactly one value
            // with the meta and payload that were written.
            var envelope = Assert.Single(messages).Value;
            Assert.Equal(cynotor.ng.ApplicationName, envelope.meta.source["application"]);
            var value = Assert.Single(envelope.values);
            Assert.Equal("id-1", value.meta.ID);
            Assert.Equal("test", value.meta.Type);
            Assert.Equal(5, value.value.Amount);
            Assert.Equal("five", value.value.Text);
            }

        [Fact]
        public void JsonConsumerSkipsUndecodableMessage()
            {
            string topic = Unique("mixed");
            object producer = StartProducer<ByNumber>(topic);
            // Both messages use key 0, so ByNumber sends both to partition 0 and they are read in
            // order. They are encoded as UTF-16, and the first is not valid JSON.
            cynotor.ng.kafka.producer.WriteTopic(producer, Encoding.Unicode.GetBytes("{not json"), 0);
            cynotor.ng.kafka.producer.WriteTopic(producer, Encoding.Unicode.GetBytes("{\"Amount\":7,\"Text\":\"seven\"}"), 0);

            var consumer = new Received<Payload>();
            cynotor.ng.kafka.consumer.StartJson(consumer, null, out object reference, "127.0.0.1", 2181, Unique("reader"), topic, "group");
            // The first WaitFor returns once one message is in. The extra 500 ms gives any second
            // decoded message time to arrive, so Assert.Single shows that only the valid one got
            // through.
            consumer.WaitFor(1);
            Thread.Sleep(500);
            var messages = consumer.WaitFor(1);
            cynotor.ng.kafka.consumer.Cancel(reference);
            cynotor.ng.kafka.producer.CancelTopic(producer);

            Assert.Equal(7, Assert.Single(messages).Value.Amount);
            }

        /// <summary>
        /// Throws on the first delivery only, counting with Interlocked because deliveries may come
        /// on different threads, and forwards every later message to Handled.
        /// </summary>
        class ThrowsOnFirst : IConsumer<byte[]>
            {
            public readonly Received<byte[]> Handled = new Received<byte[]>();
            private int calls;

            public void IConsumerMessage(object systemReference, object clientReference, int partition, byte[] message)
                {
                if (Interlocked.Increment(ref calls) == 1)
                    throw new InvalidOperationException("handler failed");
                Handled.IConsumerMessage(systemReference, clientReference, partition, message);
                }

            public void IConsumerError(object systemReference, object clientReference, string description)
                {
                }
            }

        [Fact]
        public void ConsumerReadsOnAfterHandlerThrows()
            {
            string topic = Unique("throwing");
            object producer = StartProducer<ByNumber>(topic);
            cynotor.ng.kafka.producer.WriteTopic(producer, Encoding.UTF8.GetBytes("first"), 0);
            cynotor.ng.kafka.producer.WriteTopic(producer, Encoding.UTF8.GetBytes("second"), 0);

            var consumer = new ThrowsOnFirst();
            cynotor.ng.kafka.consumer.Start(consumer, null, out object reference, "127.0.0.1", 2181, Unique("reader"), topic, "group");
            var messages = consumer.Handled.WaitFor(1);
            cynotor.ng.kafka.consumer.Cancel(reference);
            cynotor.ng.kafka.producer.CancelTopic(producer);

            // Only the second message reaches Handled, so the consumer went on after the handler
            // threw and did not deliver the first message again.
            Assert.Equal("second", Encoding.UTF8.GetString(Assert.Single(messages).Value));
            }

        /// <summary>
        /// Loads the implementation type by name, throwing if it is absent, takes its static
        /// Instance field and calls its non-public GetStatistics. ToList copies the sequence inside
        /// the lock, so it is not enumerated after the lock is released.
        /// </summary>
        static IEnumerable<T> Statistics<T>(string implementation)
            {
            Type type = typeof(Cynotor.Ng.Kafka.Kafka).Assembly.GetType(implementation, true);
            object instance = type.GetField("Instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            lock (cynotor.ng.synchronization)
                return ((IEnumerable<T>)type.GetMethod("GetStatistics", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(instance, null)).ToList();
            }

        [Fact]
        public void ProducerAndConsumerStatisticsCountMessages()
            {
            string topic = Unique("counted"), reader = Unique("reader");
            object producer = StartProducer<ByNumber>(topic);
            // Keys 0, 1 and 2 go to partitions 0, 1 and 0 through ByNumber, so the counts cover
            // both partitions.
            for (int i = 0; i < 3; i++)
                cynotor.ng.kafka.producer.WriteTopic(producer, Encoding.UTF8.GetBytes("c" + i), i);
            var consumer = new Received<byte[]>();
            cynotor.ng.kafka.consumer.Start(consumer, null, out object reference, "127.0.0.1", 2181, reader, topic, "stats");
            Assert.Equal(3, consumer.WaitFor(3).Count);

            var produced = Statistics<ProducerStatistics>("Cynotor.Ng.Kafka.Producer.Private.ProducerImplementation").Single(s => s.Topic == topic);
            var read = Statistics<ConsumerStatistics>("Cynotor.Ng.Kafka.Consumer.Private.ConsumerImplementation").Single(s => s.Name == reader);
            cynotor.ng.kafka.consumer.Cancel(reference);
            cynotor.ng.kafka.producer.CancelTopic(producer);

            Assert.Equal(3UL, produced.MessagesProduced);
            Assert.Equal(0UL, produced.MessagesFailed);
            Assert.Equal(topic, read.Topic);
            Assert.Equal("stats", read.ConsumerGroup);
            Assert.Equal(3UL, read.MessagesRead);
            Assert.False(read.IsPaused);
            // Once CancelTopic has run, the producer's statistics no longer list this topic.
            Assert.DoesNotContain(Statistics<ProducerStatistics>("Cynotor.Ng.Kafka.Producer.Private.ProducerImplementation"), s => s.Topic == topic);
            }

        [Fact]
        public void RefusedBatchIsCountedAsFailed()
            {
            string topic = Unique("refused");
            object producer = StartProducer<Beyond>(topic);
            cynotor.ng.kafka.producer.WriteTopic(producer, Encoding.UTF8.GetBytes("x"), 0);
            cynotor.ng.kafka.producer.WriteTopic(producer, Encoding.UTF8.GetBytes("y"), 1);
            // Both writes target a partition that does not exist. The loop re-reads MessagesFailed
            // on this same statistics object, for up to 100 × 50 ms (5 s), until it reaches 2.
            var statistics = Statistics<ProducerStatistics>("Cynotor.Ng.Kafka.Producer.Private.ProducerImplementation").Single(s => s.Topic == topic);
            for (int i = 0; i < 100 && statistics.MessagesFailed < 2; i++)
                Thread.Sleep(50);
            cynotor.ng.kafka.producer.CancelTopic(producer);

            Assert.Equal(2UL, statistics.MessagesFailed);
            Assert.Equal(0UL, statistics.MessagesProduced);
            }
        }
    }
