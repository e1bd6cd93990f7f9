/*
 * Runs one Kafka topic producer as a stoppable component. Write copies bytes into a blocking
 * queue. A dedicated thread started by CreateProducer builds the client, reports ITopicStarted,
 * then drains the queue in batches of up to MAX_BULK_SIZE, flushing early when a take waits
 * SEND_TIMEOUT ms with nothing arriving. If no brokers are known or the client constructor throws,
 * a 5000 ms timer calls Expired, which retries CreateProducer unless cancelling. Cancel works on a
 * pool thread: it signals the token, joins the worker (which flushes what is left), disposes the
 * client and marks the instance stopped.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Kafka.Client.Cfg;
using Kafka.Client.Serializers;
using Kafka.Client.Producers;
using Kafka.Client.Producers.Async;

namespace Cynotor.Ng.Kafka.Producer.Private
{
    class ProducerTopicInstance<Partitioner> : Ng.Stoppable.Private.StoppableInstance, IProducerTopicInstance, Ng.TimersV2.ITimers, IEventHandler<string,byte[]>, IDisposable
        where Partitioner: IPartitioner
    {
        /// <summary>
        /// Batch size at which the worker sends without waiting for a quiet period.
        /// </summary>
        const int MAX_BULK_SIZE = 100;
        /// <summary>
        /// Milliseconds TryTake waits before the worker flushes a partial batch.
        /// </summary>
        const int SEND_TIMEOUT = 500;

        ITopic _topicInterface = null;
        object _clientReference = null;
        string _topic;
        bool _IsStopped;
        string _StopStatus;
        /// <summary>
        /// Set once by the first Cancel; it makes later Cancel calls no-ops and stops timer
        /// retries.
        /// </summary>
        bool _Cancelling = false;
        Producer<string, byte[]> _producer = null;
        Thread _producerThread = null;
        /// <summary>
        /// Non-null while a 5000 ms recreate retry is pending.
        /// </summary>
        object _systemReferenceRecreateTimer = null;
        /// <summary>
        /// Null selects the library's DefaultPartitioner by class name in CreateProducer.
        /// </summary>
        string _partitionerClass = null;
        /// <summary>
        /// Unbounded queue, so Write never blocks on capacity; messages wait here while the client
        /// is missing or being recreated.
        /// </summary>
        BlockingCollection<KeyedMessage<string, byte[]>> _produceQueue;
        /// <summary>
        /// Cancelled by Cancel and never replaced; the worker loop checks it and TryTake waits on
        /// it.
        /// </summary>
        CancellationTokenSource _cancellationToken = new CancellationTokenSource();

        public string Topic { get { return _topic; } }
        public override string InstanceName { get { return string.Format("Kafka Producer ({0})", _topic); } }
        public override bool IsStopped { get { return _IsStopped; } }
        public override string StopStatus { get { return _StopStatus; } }
        public ProducerStatistics Statistics { get; } = new ProducerStatistics();

        public ProducerTopicInstance(ITopic topicInterface, object clientReference, string topic)
            : base(Ng.Stoppable.Private.StoppableInstanceLevel.Level1000, Ng.Stoppable.UserStopLevel.First)
        {
            _topicInterface = topicInterface;
            _clientReference = clientReference;
            _topic = topic;
            _produceQueue = new BlockingCollection<KeyedMessage<string, byte[]>>();
            _StopStatus = "Not started";
            // Reports stopped until Start runs.
            _IsStopped = true;

            // DummyPartitioner marks "use the default"; any other type is passed by
            // assembly-qualified name.
            if (typeof(Partitioner) == typeof(DummyPartitioner))
            {
                _partitionerClass = null;
            }
            else
            {
                _partitionerClass = typeof(Partitioner).AssemblyQualifiedName;
            }

            Statistics.Topic = Topic;
            Statistics.MessagesProduced = 0;
            Statistics.MessagesFailed = 0;
        }

        public void Start()
        {
            using(Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.Kafka, this))
            {
                // Cleared before CreateProducer, so the instance reports running even when only a
                // retry timer could be set.
                _IsStopped = false;
                CreateProducer();
            }
        }

        public override void Stop()
        {
            using(Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.Kafka, this))
            {
                Cancel();
            }
        }

        public override void Cancel()
        {
            using(Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.Kafka, this))
            {
                if(!_Cancelling)
                {
                    _Cancelling = true;
                    // A pending retry is cancelled so Expired cannot recreate the producer during
                    // shutdown.
                    if(_systemReferenceRecreateTimer != null)
                    {
                        cynotor.ng.timersv2.Cancel(ref _systemReferenceRecreateTimer);
                    }
                    _StopStatus = "Cancelling..";
                    // Join and Dispose can block, so they run on a pool thread; Cancel itself
                    // returns with status "Cancelling..".
                    cynotor.ng.threadpool.StartThread(string.Format("Cancel Kafka Producer{{{0}}}", _topic), ()=>
                    {
                        Producer<string, byte[]> producer = null;
                        Thread producerThread = null;
                        lock (cynotor.ng.synchronization)
                        {
                            using(Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.Kafka, this))
                            {
                                // The thread reference is copied under the lock, but Join happens
                                // outside it. The worker takes the same lock to send and update
                                // status, so joining while holding it would deadlock.
                                _cancellationToken.Cancel();
                                producerThread = _producerThread;
                            }
                        }
                        // Null when no worker was started or it has already cleared the field.
                        // Joining waits for the final queue drain.
                        producerThread?.Join();
                        lock (cynotor.ng.synchronization)
                        {
                            // Swapping under the lock and disposing outside keeps the lock short.
                            // _producer is null if creation failed.
                            producer = _producer;
                            _producer = null;
                        }
                        producer?.Dispose();
                        lock (cynotor.ng.synchronization)
                        {
                            using(Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.Kafka, this))
                            {
                                cynotor.ng.logtrace.FwTrace(Ng.LogTrace.Activity.Kafka, "Kafka producer {0} has stopped", _topic);
                                // Overwrites the worker's "Stopped" status, since this runs after
                                // the Join.
                                _StopStatus = "Stop completed";
                                _IsStopped = true;
                            }
                        }
                    });
                }
            }
        }

        public void Write(ArraySegment<byte> data, object partitionKey)
        {
            using(Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.Kafka, this))
            {
                // The queued message gets its own copy of the bytes, independent of the caller's
                // array after Write returns.
                byte[] byteArray = new byte[data.Count];
                Buffer.BlockCopy(data.Array, data.Offset, byteArray, 0, data.Count);
                KeyedMessage<string, byte[]> message = new KeyedMessage<string, byte[]>(_topic, null, partitionKey, byteArray);
                _produceQueue.Add(message);
            }
        }

        void CreateProducer()
        {
            using(Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.Kafka, this))
            {
                // The broker list is read again on every attempt, so a timer retry sees brokers
                // that appeared later.
                var Brokers = Ng.Kafka.Common.BrokerManager.Instance.GetBrokerUris();
                if (Brokers?.Count() > 0)
                {

                    // ToArray runs the Select once, so three broker URIs get ids 0, 1 and 2 in
                    // list order.
                    int idx = 0;
                    ProducerConfig Config = new ProducerConfig()
                    {
                        Brokers = Brokers.Select<Uri, BrokerConfiguration>((b) => new BrokerConfiguration()
                        {
                            BrokerId = idx++,
                            Host = b.Host, 
                            Port = b.Port
                        }).ToArray(),

                        ClientId = Kafka.Instance.ClientId,
                        ProducerType = ProducerTypes.Async,
                        CompressionCodec = global::Kafka.Client.Messages.CompressionCodecs.NoCompressionCodec,
                        PartitionerClass = _partitionerClass ?? "Kafka.Client.Producers.DefaultPartitioner",
                        Serializer = typeof(DefaultEncoder).AssemblyQualifiedName,
                        KeySerializer = typeof(StringEncoder).AssemblyQualifiedName,
                        RequestRequiredAcks = 1
                    };
                    // The client is constructed on the worker thread, so Start returns without
                    // waiting for it.
                    Thread producerThread = new Thread(()=>
                    {
                        try
                        {
                            var producer = new Producer<string, byte[]>(Config);
                            lock(cynotor.ng.synchronization)
                            {
                                _producer = producer;
                            }
                        }
                        catch(Exception x)
                        {
                            lock(cynotor.ng.synchronization)
                            {
                                using(Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.Kafka, this))
                                {
                                    // Clearing the field tells Cancel there is no worker to join.
                                    _producerThread = null;
                                    cynotor.ng.logtrace.FwTrace(Ng.LogTrace.Activity.Kafka, string.Format("Could not create kafka producer: {0}", x.GetAllMessages()));
                                    // Schedules a retry through Expired in 5000 ms.
                                    cynotor.ng.timersv2.Start(5000, this, null, out _systemReferenceRecreateTimer);
                                }
                            }
                            return;
                        }
                        lock(cynotor.ng.synchronization)
                        {
                            using(Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.Kafka, this))
                            {
                                // Reported only after the client exists and is stored in
                                // _producer.
                                _topicInterface.ITopicStarted(this, _clientReference, Topic);
                            }
                        }
                        bool workToDo = false;
                        var kafkaInput = new List<KeyedMessage<string, byte[]>>(MAX_BULK_SIZE);
                        while (!_cancellationToken.IsCancellationRequested)
                        {
                            KeyedMessage<string, byte[]> msg;
                            try
                            {
                                // Example: if 7 messages arrive and the queue then stays empty for
                                // 500 ms, TryTake returns false and those 7 are sent. Under steady
                                // load, every 100th message triggers a send.
                                if (_produceQueue.TryTake(out msg, SEND_TIMEOUT, _cancellationToken.Token))
                                {
                                    kafkaInput.Add(msg);
                                    if(kafkaInput.Count >= MAX_BULK_SIZE)
                                    {
                                        workToDo = true;
                                    }
                                }
                                else
                                {
                                    workToDo = true;
                                }
                            }
                            catch (OperationCanceledException )
                            {
                                // Cancellation during TryTake flushes the partial batch; the loop
                                // condition then ends the loop.
                                workToDo = true;
                            }

                            if (workToDo)
                            {
                                if(kafkaInput.Count > 0)
                                {
                                    SendToKafka(kafkaInput);
                                    kafkaInput.Clear();
                                }
                                workToDo = false;
                            }
                        }

                        // Drains what Write queued before or during shutdown. A send happens once
                        // a batch exceeds MAX_BULK_SIZE or the queue empties. Example: 250 left
                        // gives sends of 101, 101 and 48.
                        while (_produceQueue.Count > 0)
                        {
                            kafkaInput.Add(_produceQueue.Take());
                            if (kafkaInput.Count > MAX_BULK_SIZE || _produceQueue.Count == 0)
                            {
                                SendToKafka(kafkaInput);
                                kafkaInput.Clear();
                            }
                            lock(cynotor.ng.synchronization)
                            {
                                _StopStatus = string.Format("{0} records remaining", _produceQueue.Count);
                            }
                        }

                        // Catches a batch left when the token was seen at the loop check with an
                        // empty queue, so the drain loop never ran.
                        if (kafkaInput.Count > 0)
                        {
                            SendToKafka(kafkaInput);
                            kafkaInput.Clear();
                        }

                        lock(cynotor.ng.synchronization)
                        {
                            _StopStatus = "Stopped";
                            _producerThread = null;
                        }
                    });
                    producerThread.Name = string.Format("Kafka Producer{{{0}}}", _topic);
                    _producerThread = producerThread;
                    producerThread.Start();
                }
                else
                {
                    cynotor.ng.logtrace.FwTrace(Ng.LogTrace.Activity.Kafka, "Could not create kafka producer: Missing brokers");
                    cynotor.ng.timersv2.Start(5000, this, null, out _systemReferenceRecreateTimer);
                }
            }
        }

        /// <summary>
        /// Sends a whole batch in one call. On failure, every message in it counts as failed and is
        /// logged; the caller clears the batch either way, so it is not retried. _producer is read
        /// without the lock. It is set before the worker loop starts and nulled only after Cancel
        /// joins the worker.
        /// </summary>
        void SendToKafka(List<KeyedMessage<string, byte[]>> Messages)
        {
            lock (cynotor.ng.synchronization)
            {
                using(Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.Kafka, this))
                {
                    cynotor.ng.logtrace.FwTrace(Ng.LogTrace.Activity.Kafka, "Writing {0} messages to Kafka", Messages.Count);
                }
            }
            try
            {
                _producer.Send(Messages);
                lock (cynotor.ng.synchronization)
                {
                    // The counters are uint and cover all batches since construction.
                    Statistics.MessagesProduced += (uint)Messages.Count;
                }
            }
            catch (Exception exception)
            {
                lock (cynotor.ng.synchronization)
                {
                    using(Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.Kafka, this))
                    {
                        Statistics.MessagesFailed += (uint)Messages.Count;
                        cynotor.ng.logtrace.Log("Error writing messages to Kafka: {0}", exception.GetAllMessages());
                    }
                }
            }
        }

        void Ng.TimersV2.ITimers.Expired(object systemReference, object clientReference)
        {
            using(Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.Kafka, this))
            {
                // The timer has fired, so its reference is dropped before deciding to retry.
                _systemReferenceRecreateTimer = null;
                // A Cancel that arrived while the timer was pending prevents a new producer.
                if (!_Cancelling)
                {
                    CreateProducer();
                }
            }
        }

        /// <summary>
        /// Batches go through Producer.Send; this handler does nothing.
        /// </summary>
        void IEventHandler<string, byte[]>.Handle(IEnumerable<KeyedMessage<string, byte[]>> events)
        {
        }

        void IDisposable.Dispose()
        {
        }
    }
}
