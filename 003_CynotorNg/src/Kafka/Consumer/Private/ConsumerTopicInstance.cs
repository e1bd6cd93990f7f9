/*
 * Reads one Kafka topic through a ZooKeeper-coordinated consumer connector and hands each decoded
 * message to an IConsumer callback. Start calls CreateConsumer, which returns early until a topic,
 * a consumer group and ZooKeeper addresses are available. Once they are, it builds a connect
 * string and starts a thread that creates the connector and one stream thread per returned stream.
 * Each stream thread runs HandleStream, which decodes messages through the subclass's
 * DecodeMessage, calls the consumer, and commits offsets after 100 messages, after 5000 ms or
 * before a pause; Pause and Resume gate these threads through per-stream AutoResetEvents. Failed
 * creation is retried through a timer whose expiry calls CreateConsumer again. Cancel detaches the
 * connector, joins every thread and only then shuts the connector down, with shared fields changed
 * under locks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using Kafka.Client.Consumers;
using Kafka.Client.Messages;
using Kafka.Client.Serializers;
using Kafka.Client.Utils;
using Kafka.Client.ZKClient.Exceptions;
using Newtonsoft.Json;
using Cynotor.Ng.Kafka.Common;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.Stoppable;
using Cynotor.Ng.Stoppable.Private;
using Cynotor.Ng.TimersV2;
using Activity = Cynotor.Ng.LogTrace.Activity;

namespace Cynotor.Ng.Kafka.Consumer.Private
{
    internal abstract class ConsumerTopicInstance<T, TKafkaKey, TKafkaMessage> : StoppableInstance, IConsumerTopicInstance, ITimers
    {
        /// <summary>
        /// Decodes bytes as UTF-16 little-endian (Encoding.Unicode), so the bytes 0x41 0x00 decode
        /// to "A"; keys and string payloads must be written in that encoding.
        /// </summary>
        protected class UTF16StringDecoder : IDecoder<string>
        {
            public string FromBytes(byte[] bytes)
            {
                return Encoding.Unicode.GetString(bytes);
            }
        }

        /// <summary>
        /// Static and shared by all instances; used only as a random sort key to shuffle the
        /// configured ZooKeeper order on each CreateConsumer call.
        /// </summary>
        private static readonly Random ZookeeperRandomizer = new Random();
        /// <summary>
        /// HandleStream commits whenever its per-thread message count is a multiple of this value.
        /// </summary>
        private const int OFFSET_COMMIT_INTERVAL_MSG = 100;
        /// <summary>
        /// Serves both as the time-based commit interval in HandleStream and as the delay before a
        /// timer retries CreateConsumer.
        /// </summary>
        private const int OFFSET_COMMIT_INTERVAL_MS = 5000;
        /// <summary>
        /// Passed as ConsumerTimeoutMs: stream iteration throws ConsumerTimeoutException after this
        /// long with no message, which lets HandleStream commit and recheck Cancelled while the
        /// topic is idle.
        /// </summary>
        private const int CONSUMER_TIMEOUT = 2500;
        /// <summary>
        /// Number of streams requested for the topic, which gives one stream thread per instance.
        /// </summary>
        private const int THREAD_COUNT = 1;
        /// <summary>
        /// Starts true; Start clears it, and only the cancel thread sets it back, after every
        /// thread has ended and the connector is shut down.
        /// </summary>
        private bool _IsStopped;
        private string _StopStatus;
        /// <summary>
        /// Opaque value passed back unchanged on every IConsumerMessage call.
        /// </summary>
        private readonly object clientReference;
        private readonly string consumerId;
        private IConsumer<T> interfaceConsumer;
        private string ConsumerGroup;
        /// <summary>
        /// Set by Cancel and never reset; the creation thread and the stream loops read it to
        /// decide whether to keep a new connector or exit.
        /// </summary>
        private bool Cancelled;
        /// <summary>
        /// Holds the creation thread as well as the stream threads; each thread removes itself on
        /// exit, and Cancel joins a snapshot of the list.
        /// </summary>
        private List<Thread> StreamThreads = new List<Thread>();
        private readonly List<ZookeeperBinding> Zookeepers = new List<ZookeeperBinding>();
        /// <summary>
        /// Null until the creation thread stores a connector, and set back to null by Cancel or by
        /// a failed stream setup; CreateConsumer does nothing while it is non-null.
        /// </summary>
        private IConsumerConnector Consumer;
        /// <summary>
        /// One event per stream thread; Resume sets all of them to release threads blocked in
        /// WaitOne.
        /// </summary>
        private readonly List<AutoResetEvent> PauseEvents = new List<AutoResetEvent>();
        /// <summary>
        /// Timer handle for a pending CreateConsumer retry; cleared when Expired fires.
        /// </summary>
        private object _systemReferenceRecreateTimer;
        private bool Paused;

        public ConsumerStatistics Statistics { get; } = new ConsumerStatistics();

        protected abstract IDecoder<TKafkaKey> KeyDecoder { get; }

        protected abstract IDecoder<TKafkaMessage> MessageDecoder { get; }

        protected abstract bool DecodeMessage(TKafkaMessage input, out T output);

        public string Name { get; }

        public string Topic { get; private set; }

        private readonly bool _useNgConfig;
        /// <summary>
        /// When false, HandleStream skips the count, time, pause and timeout commits; the final
        /// commit on thread exit and the public CommitOffsets still run.
        /// </summary>
        private bool _autoCommit { get; } = true;

        /// <summary>
        /// consumerId has the form "name[number]", built from the application name and instance
        /// number. The instance starts stopped, with the status "Not started", until Start is
        /// called.
        /// </summary>
        public ConsumerTopicInstance(IConsumer<T> interfaceConsumer, object clientReference, string name, bool usesNgConfig = false, bool autoCommit = true)
            : base(StoppableInstanceLevel.Level1000, UserStopLevel.First)
        {
            this.interfaceConsumer = interfaceConsumer;
            this.clientReference = clientReference;
            consumerId = string.Format("{0}[{1}]", cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstanceNumber);
            Name = name;
            _useNgConfig = usesNgConfig;
            _autoCommit = autoCommit;

            Cancelled = false;
            _IsStopped = true;
            _StopStatus = "Not started";
            _systemReferenceRecreateTimer = null;

            Statistics.Name = Name;
            Statistics.MessagesRead = 0;
            Statistics.Instance = this;
        }

        public override string InstanceName
        {
            get { return string.Format("Kafka Consumer ({0})", Name); }
        }

        /// <summary>
        /// Stores the values only and does not call CreateConsumer, so it must come before Start;
        /// CreateConsumer returns without scheduling a retry when the topic or group is missing.
        /// </summary>
        public void SetTopic(string topic, string consumerGroup)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Kafka, this))
            {
                Topic = topic;
                ConsumerGroup = consumerGroup;

                Statistics.Topic = topic;
                Statistics.ConsumerGroup = consumerGroup;
            }
        }

        /// <summary>
        /// Duplicates are not filtered out, so an address added twice appears twice in the connect
        /// string.
        /// </summary>
        internal void AddZookeeper(string address, int port)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Kafka, this))
            {
                Zookeepers.Add(new ZookeeperBinding()
                {
                    Address = address,
                    Port = port
                });
            }
        }

        /// <summary>
        /// _IsStopped must be cleared before CreateConsumer runs, because CreateConsumer refuses to
        /// build anything while the instance is stopped.
        /// </summary>
        public void Start()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Kafka, this))
            {
                _IsStopped = false;
                CreateConsumer();
            }
        }

        /// <summary>
        /// Only sets the flag. A stream thread sees it after handling its current message, commits
        /// (when auto-committing), and blocks on its event when the next message arrives. A thread
        /// that receives no messages never blocks.
        /// </summary>
        public void Pause()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Kafka, this))
            {
                Paused = true;
            }
        }

        /// <summary>
        /// The flag is cleared before the events are set, so a released thread does not see Paused
        /// again and block. An event set while no thread is waiting stays signaled, so that
        /// thread's next WaitOne returns at once.
        /// </summary>
        public void Resume()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Kafka, this))
            {
                Paused = false;
                foreach (var pauseEvent in PauseEvents)
                {
                    pauseEvent.Set();
                }
            }
        }

        /// <summary>
        /// Returns at once; joining and shutdown run on a pool thread, and StopStatus and IsStopped
        /// report progress until the final block sets _IsStopped.
        /// </summary>
        public override void Cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Kafka, this))
            {
                Cancelled = true;
                _StopStatus = string.Format("Waiting for {0} threads to stop", StreamThreads.Count);
                cynotor.ng.threadpool.StartThread(string.Format("Cancel Kafka Consumer{{{0}}}", Name), () =>
                {
                    IConsumerConnector theConsumer;
                    List<Thread> threadsToWaitFor;

                    lock (cynotor.ng.synchronization)
                    using (CLogTrace.FwFunctionEntry(Activity.Kafka, this))
                    {
                        // Taking the connector out under the lock means it is shut down only once,
                        // below, after the stream threads holding their own reference have
                        // finished.
                        theConsumer = Consumer;
                        Consumer = null;

                        // A copy is used because exiting threads remove themselves from
                        // StreamThreads while this thread waits on them.
                        threadsToWaitFor = new List<Thread>(StreamThreads);
                        // Releases threads blocked in pauseEvent.WaitOne so they can see Cancelled
                        // and exit; without this, Join would wait forever on a paused stream.
                        Resume();
                    }

                    foreach (Thread aThread in threadsToWaitFor)
                    {
                        // An idle stream thread returns within about CONSUMER_TIMEOUT, when the
                        // timeout exception sends it back to the Cancelled check.
                        aThread.Join();
                    }

                    lock (cynotor.ng.synchronization)
                    {
                        _StopStatus = "Shutting down consumer";
                    }

                    // Null when no connector was ever stored, for example when creation failed or
                    // was still running.
                    if (theConsumer != null)
                    {
                        theConsumer.Shutdown();
                    }

                    lock (cynotor.ng.synchronization)
                    using (CLogTrace.FwFunctionEntry(Activity.Kafka, this))
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.Kafka, "Kafka consumer {0} has stopped", Name);
                        _StopStatus = "Stop completed";
                        _IsStopped = true;
                    }
                });
            }
        }

        /// <summary>
        /// Stop behaves the same as Cancel.
        /// </summary>
        public override void Stop()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Kafka, this))
            {
                Cancel();
            }
        }

        public bool IsPaused { get { return Paused; } }

        public override bool IsStopped { get { return _IsStopped; } }

        public override string StopStatus { get { return _StopStatus; } }


        /// <summary>
        /// Called from Start and from timer expiry. It returns silently when a connector already
        /// exists, the topic or group is missing, no addresses are known or the instance is
        /// stopped; only the ZookeeperManager path with no addresses schedules a retry.
        /// </summary>
        private void CreateConsumer()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Kafka, this))
            {
                if (Consumer != null)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Kafka, "Consumer already created");
                    return;
                }

                if (string.IsNullOrEmpty(Topic) || string.IsNullOrEmpty(ConsumerGroup))
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Kafka, "Waiting for topic");
                    return;
                }

                if (Zookeepers.Count == 0 && !_useNgConfig)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Kafka, "Waiting for zookeeper info");
                    return;
                }

                if (_IsStopped)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Kafka, "Topic is not started");
                    return;
                }

                var theZookeeperBindings = new StringBuilder();
                // Ordering by a random key shuffles the list. Each entry is written as
                // "address:port," so two hosts give "a:2181,b:2181,".
                foreach (var zookeeper in Zookeepers.Select(z => z).OrderBy(z => ZookeeperRandomizer.Next()))
                {
                    theZookeeperBindings.Append(zookeeper.Address).Append(":").Append(zookeeper.Port).Append(",");
                }

                // Addresses from ZookeeperManager are appended after the shuffled local ones,
                // leaving out any that Except matches to a local entry.
                if (_useNgConfig)
                {
                    IEnumerable<ZookeeperBinding> ngList = ZookeeperManager.Instance.GetZookeepers();
                    if (ngList.Count() > 0)
                    {
                        foreach (var zookeeper in ngList.Except(Zookeepers))
                        {
                            theZookeeperBindings.Append(zookeeper.Address).Append(":").Append(zookeeper.Port).Append(",");
                        }
                    }
                    else
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.Kafka, "Waiting for zookeeper info");
                        // With no addresses from either source, CreateConsumer is retried after
                        // OFFSET_COMMIT_INTERVAL_MS through ITimers.Expired.
                        cynotor.ng.timersv2.Start(OFFSET_COMMIT_INTERVAL_MS, this, null, out _systemReferenceRecreateTimer);
                        return;
                    }
                }

                // Drops the trailing comma left by the append loops, so "a:2181,b:2181," becomes
                // "a:2181,b:2181".
                theZookeeperBindings.Remove(theZookeeperBindings.Length - 1, 1);
                cynotor.ng.logtrace.FwTrace(Activity.Kafka, "Using zookeepers: {0}", theZookeeperBindings.ToString());

                // AutoCommitEnable is false because HandleStream commits offsets itself. With
                // AutoOffsetReset "smallest", a group with no stored offset starts at the earliest
                // retained message.
                var Config = new ConsumerConfig()
                {
                    AutoCommitEnable = false,
                    AutoOffsetReset = "smallest",
                    ConsumerId = consumerId,
                    ClientId = Kafka.Instance.ClientId,
                    ConsumerTimeoutMs = CONSUMER_TIMEOUT,
                    RebalanceMaxRetries = 4,
                    GroupId = ConsumerGroup,
                    ZooKeeper = new ZkConfig()
                    {
                        ZkConnect = theZookeeperBindings.ToString(),
                        ZkConnectionTimeoutMs = 6000,
                        ZkSessionTimeoutMs = 6000,
                        ZkSyncTimeMs = 2000
                    }
                };
                _StopStatus = "Starting";
                cynotor.ng.logtrace.FwTrace(Activity.Kafka, string.Format("Starting kafka consumer using consumerId {0}", Config.ConsumerId));
                // Connector creation and stream setup run on their own thread, so Start returns
                // without waiting on ZooKeeper.
                var theThread = new Thread(() =>
                {
                    try
                    {
                        var theConsumer = global::Kafka.Client.Consumers.Consumer.Create(Config);
                        bool keepConsumer;
                        lock (cynotor.ng.synchronization)
                        {
                            // If Cancel ran while Create was blocking, it has already taken the
                            // old (null) Consumer and would never see this connector, so the
                            // connector is shut down here instead of being stored.
                            keepConsumer = !Cancelled;
                            if (keepConsumer) Consumer = theConsumer;
                        }
                        if (!keepConsumer) theConsumer.Shutdown();
                    }
                    catch (Exception e)
                        when (e is ZkTimeoutException || e is TimeoutException)
                    {
                        // Only ZooKeeper and timeout errors are caught here, and each schedules a
                        // retry. Execution still continues into the stream setup below, where a
                        // null Consumer makes that block fail and its own catch log the error.
                        System.Diagnostics.Trace.TraceError("Creating KafkaConsumer threw an exception: {0}", e);
                        lock (cynotor.ng.synchronization)
                        using (CLogTrace.FwFunctionEntry(Activity.Kafka, this))
                        {
                            cynotor.ng.logtrace.FwTrace(Activity.Kafka, "Could not create kafka consumer: {0}", e.GetAllMessages());
                            cynotor.ng.timersv2.Start(OFFSET_COMMIT_INTERVAL_MS, this, null, out _systemReferenceRecreateTimer);
                        }
                    }
                    try
                    {
                        // Reads the shared field, so it sees whatever the first block stored.
                        var theConsumer = Consumer;
                        var TopicCount = new Dictionary<string, int>();
                        TopicCount.Add(Topic, THREAD_COUNT);
                        var consumerMap = theConsumer.CreateMessageStreams(TopicCount, KeyDecoder, MessageDecoder);
                        foreach (var topicMessageStreams in consumerMap)
                        {
                            foreach (var stream in topicMessageStreams.Value)
                            {
                                // Starts unsignaled, so a paused thread blocks until Resume sets
                                // it.
                                var pauseEvent = new AutoResetEvent(false);
                                // Registering the event and thread under the lock means Cancel's
                                // snapshot either includes this thread or was taken before it was
                                // added.
                                lock (cynotor.ng.synchronization)
                                {
                                    var theStreamThread = new Thread(() => HandleStream(stream, pauseEvent));
                                    theStreamThread.Name = string.Format("Kafka Stream{{{0}}}", topicMessageStreams.Key);

                                    PauseEvents.Add(pauseEvent);
                                    StreamThreads.Add(theStreamThread);
                                    theStreamThread.Start();
                                }
                            }
                        }

                        // Status becomes "Started" only after every stream thread has been
                        // started.
                        lock (cynotor.ng.synchronization)
                        using (CLogTrace.FwFunctionEntry(Activity.Kafka, this))
                        {
                            _StopStatus = "Started";
                            cynotor.ng.logtrace.FwTrace(Activity.Kafka, "Kafka consumer started using {0}", Config.ConsumerId);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure here shuts down and clears the connector. No retry is
                        // scheduled on this path, so a new connector is built only if
                        // CreateConsumer is called again.
                        cynotor.ng.logtrace.FwTrace(Activity.Kafka, string.Format("Creating streams threw an exception: {0}", e));
                        IConsumerConnector failedConsumer;
                        lock (cynotor.ng.synchronization)
                        {
                            failedConsumer = Consumer;
                            Consumer = null;
                        }
                        if (failedConsumer != null) failedConsumer.Shutdown();
                    }

                    lock (cynotor.ng.synchronization)
                    {
                        // The creation thread removes itself once setup ends, so Cancel's thread
                        // count reflects only stream threads.
                        StreamThreads.Remove(Thread.CurrentThread);
                    }
                });

                theThread.Name = string.Format("Create Kafka Consumer{{{0}}}", Name);
                StreamThreads.Add(theThread);
                theThread.Start();
            }
        }

        /// <summary>
        /// The while loop re-enters the stream after each consumer timeout, so Cancelled is
        /// rechecked at least every CONSUMER_TIMEOUT when idle. The connector is captured once, so
        /// commits keep going to it after Cancel nulls the field.
        /// </summary>
        private void HandleStream(KafkaStream<TKafkaKey, TKafkaMessage> stream, AutoResetEvent pauseEvent)
        {
            // messagesRead counts this thread's messages; lastCommit records that count at the
            // last commit, so the timeout path skips a commit when nothing new has arrived.
            var messagesRead = 0uL;
            var lastCommit = 0uL;
            var theConsumer = Consumer;
            // Not running until the first Restart after a commit, so before the first commit only
            // the count and pause rules can trigger one.
            var timeSinceCommit = new Stopwatch();

            while (!Cancelled)
            {
                try
                {
                    foreach (var message in stream)
                    {
                        // A message that arrives while paused is held: the thread blocks until
                        // Resume and then handles it.
                        if (Paused)
                        {
                            using (Synchronization.Lock())
                            using (CLogTrace.FwFunctionEntry(Activity.Kafka, this))
                            {
                                cynotor.ng.logtrace.FwTrace(Activity.Kafka, "Pause was requested");
                            }
                            pauseEvent.WaitOne();
                            if (_autoCommit) timeSinceCommit.Start();
                        }
                        messagesRead++;

                        bool pausePending = false;
                        using (Synchronization.Lock())
                        using (CLogTrace.FwFunctionEntry(Activity.Kafka, this))
                        {
                            // Counts every message taken from the stream, including one dropped
                            // because Cancel was seen.
                            Statistics.MessagesRead++;

                            // A message taken after Cancel is counted but never handed to the
                            // consumer. Resume releases the other paused threads, and break ends
                            // the foreach so the while loop exits.
                            if (Cancelled)
                            {
                                if (Paused) Resume();
                                break;
                            }

                            cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Topic    ", message.Topic);
                            cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Partition", message.Partition);
                            cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Offset   ", message.Offset);
                            cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Kafka, "Message  ", message.Message);

                            T theObject;
                            // A message that fails to decode is logged and skipped but still
                            // counts toward messagesRead and the commit triggers.
                            if (DecodeMessage(message.Message, out theObject))
                            {
                                try
                                {
                                    // Handler exceptions are logged and swallowed so the stream
                                    // keeps running. The handler runs while Synchronization.Lock
                                    // is held.
                                    interfaceConsumer.IConsumerMessage(this, clientReference, message.Partition, theObject);
                                }
                                catch (Exception e)
                                {
                                    cynotor.ng.logtrace.FwTrace(Activity.Kafka, string.Format("Consumer message handler threw an exception: {0}", e));
                                }
                            }
                            else
                            {
                                cynotor.ng.logtrace.FwTrace(Activity.Kafka, "Could not decode message");
                            }

                            if (Cancelled)
                            {
                                if (Paused) Resume();
                                break;
                            }

                            // pausePending forces a commit below before the thread blocks on its
                            // next message, so offsets for the messages handled so far are saved
                            // first.
                            if (Paused)
                            {
                                cynotor.ng.logtrace.FwTrace(Activity.Kafka, "Pause was requested");
                                pausePending = true;
                                if (_autoCommit) timeSinceCommit.Reset();
                            }
                        }

                        if (_autoCommit)
                        {
                            // For example, the 100th message commits because 100 % 100 == 0;
                            // messages 101 to 199 commit only if 5000 ms have passed or a pause is
                            // pending.
                            if (pausePending || timeSinceCommit.ElapsedMilliseconds >= OFFSET_COMMIT_INTERVAL_MS || messagesRead % OFFSET_COMMIT_INTERVAL_MSG == 0)
                            {
                                lastCommit = messagesRead;
                                CommitOffsets(theConsumer);
                                timeSinceCommit.Restart();
                            }
                        }
                    }
                }
                catch (ConsumerTimeoutException e)
                {
                    // Raised after CONSUMER_TIMEOUT with no message; a commit happens only if
                    // messages arrived since the last one, then the while loop re-enters the
                    // stream.
                    System.Diagnostics.Trace.TraceError("Handle stream threw an exception: {0}", e);
                    if (lastCommit != messagesRead)
                    {
                        lastCommit = messagesRead;
                        CommitOffsets(theConsumer);
                        timeSinceCommit.Restart();
                    }
                }
            }

            // The final commit runs whatever _autoCommit says.
            CommitOffsets(theConsumer);
            lock(cynotor.ng.synchronization)
            {
                // Deregisters under the lock so Cancel's count and Resume's event list stop
                // including this thread.
                PauseEvents.Remove(pauseEvent);
                StreamThreads.Remove(Thread.CurrentThread);
                _StopStatus = string.Format("Waiting for {0} threads to stop", StreamThreads.Count);
            }
            // Disposed only after its removal from PauseEvents.
            pauseEvent.Dispose();
            Console.WriteLine("Stream thread completed ({0})", Topic);
        }

        /// <summary>
        /// Commits through the current connector field; if no connector is stored, the attempt ends
        /// as a logged exception rather than a thrown one.
        /// </summary>
        public void CommitOffsets()
        {
            CommitOffsets(Consumer);
        }

        /// <summary>
        /// Every failure is logged and swallowed, so callers cannot tell whether the commit
        /// happened; a null argument falls back to the Consumer field.
        /// </summary>
        private void CommitOffsets(IConsumerConnector consumer = null)
        {
            if (consumer == null) consumer = Consumer;
            try
            {
                consumer.CommitOffsets();
                lock (cynotor.ng.synchronization)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Kafka, "Offsets commited");
                }
            }
            catch (Exception e)
            {
                lock (cynotor.ng.synchronization)
                    cynotor.ng.logtrace.Log(string.Format("CommitOffsets threw an exception: {0}", e));
                System.Diagnostics.Trace.TraceError("CommitOffsets threw an exception: {0}", e);
            }
        }

        /// <summary>
        /// The handle is cleared because the timer has fired. CreateConsumer still returns early if
        /// a connector exists or the instance is stopped.
        /// </summary>
        void ITimers.Expired(object systemReference, object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Kafka, this))
            {
                _systemReferenceRecreateTimer = null;
                CreateConsumer();
            }
        }
    }


    /// <summary>
    /// Decodes UTF-16 payloads as JSON into T with Json.NET; a deserialization exception is traced
    /// and reported as false with default(T).
    /// </summary>
    internal sealed class JsonConsumerTopicInstance<T> : ConsumerTopicInstance<T, string, string> where T : new()
    {
        protected override IDecoder<string> KeyDecoder { get; } = new UTF16StringDecoder();
        protected override IDecoder<string> MessageDecoder { get; } = new UTF16StringDecoder();

        public JsonConsumerTopicInstance(IConsumer<T> interfaceConsumer, object clientReference, string name, bool useNgConfig = false, bool autoCommit = true)
            : base(interfaceConsumer, clientReference, name, useNgConfig, autoCommit)
        {
        }

        protected override bool DecodeMessage(string input, out T output)
        {
            try
            {
                output = JsonConvert.DeserializeObject<T>(input);
                return true;
            }
            catch (Exception theException)
            {
                System.Diagnostics.Trace.TraceError("DecodeMessage threw an exception: {0}", theException);
            }
            output = default(T);
            return false;
        }
    }


    /// <summary>
    /// Without the cache, one T instance is reused for every message, so a handler must not keep it
    /// after returning; with the cache, each decode takes an instance from MessageCache.Claim, and
    /// ReleaseMessage hands it back.
    /// </summary>
    internal sealed class NgMessageConsumerTopicInstance<T> : ConsumerTopicInstance<T, string, byte[]> where T : CMessage, new()
    {
        protected override IDecoder<string> KeyDecoder { get; } = new UTF16StringDecoder();
        protected override IDecoder<byte[]> MessageDecoder { get; } = new DefaultDecoder();
        private readonly T Message;
        private readonly MessageCache MessageCache;

        public NgMessageConsumerTopicInstance(IConsumer<T> interfaceConsumer, object clientReference, string name, bool useMessageCache, bool useNgConfig = false, bool autoCommit = true)
            : base(interfaceConsumer, clientReference, name, useNgConfig, autoCommit)
        {
            // Exactly one of Message and MessageCache is set, depending on useMessageCache.
            Message = useMessageCache == false ? new T() : default(T);
            MessageCache = useMessageCache ? new MessageCache() : null;
        }

        protected override bool DecodeMessage(byte[] input, out T output)
        {
            var theMessage = MessageCache?.Claim<T>() ?? Message;
            if (theMessage.Decode(input))
            {
                output = theMessage;
                return true;
            }

            output = default(T);
            return false;
        }

        /// <summary>
        /// Does nothing when the cache is not in use.
        /// </summary>
        public void ReleaseMessage(T message)
        {
            MessageCache?.Release(message);
        }
    }


    /// <summary>
    /// Passes the UTF-16-decoded payload through unchanged, and decoding always reports success.
    /// </summary>
    internal sealed class StringConsumerTopicInstance : ConsumerTopicInstance<string, string, string>
    {
        protected override IDecoder<string> KeyDecoder { get; } = new UTF16StringDecoder();
        protected override IDecoder<string> MessageDecoder { get; } = new UTF16StringDecoder();

        public StringConsumerTopicInstance(IConsumer<string> interfaceConsumer, object clientReference, string name, bool useNgConfig = false, bool autoCommit = true)
            : base(interfaceConsumer, clientReference, name, useNgConfig, autoCommit)
        {
        }

        protected override bool DecodeMessage(string input, out string output)
        {
            output = input;
            return true;
        }
    }


    /// <summary>
    /// Passes the bytes produced by DefaultDecoder through unchanged, and decoding always reports
    /// success.
    /// </summary>
    internal sealed class BinaryConsumerTopicInstance : ConsumerTopicInstance<byte[], string, byte[]>
    {
        protected override IDecoder<string> KeyDecoder { get; } = new UTF16StringDecoder();
        protected override IDecoder<byte[]> MessageDecoder { get; } = new DefaultDecoder();

        public BinaryConsumerTopicInstance(IConsumer<byte[]> interfaceConsumer, object clientReference, string name, bool useNgConfig = false, bool autoCommit = true)
            : base(interfaceConsumer, clientReference, name, useNgConfig, autoCommit)
        {
        }

        protected override bool DecodeMessage(byte[] input, out byte[] output)
        {
            output = input;
            return true;
        }
    }
}
