/*
 * Buffers outbound messages in an in-memory queue and forwards them to one or more MSMQ
 * destinations, choosing the destination with the smallest estimated backlog for each message.
 * Send writes to the memqueue. The reader callback Data passes the first available element to
 * CreateThread, which starts a thread running StoreThread. StoreThread keeps sending and reading
 * until the queue is empty (it re-arms the async read), the queue is stopped (it notifies the
 * interface given to Stop), or a send fails (it puts the element back and starts a 3000 ms timer).
 * Expired then rechecks the destinations and the MSMQ service state before reading resumes.
 */
namespace Cynotor.Ng.Connections.MsMQ.Private
{
    using System;
    using System.Threading;

    /// <summary>
    /// MQLoadbalancegroup handles all the MQouts that are added to the MQ
    /// setting.
    /// </summary>
    internal class MQLoadbalancegroup : Cynotor.Ng.MemQueue.IMemQueueReader<MQmessage>, Cynotor.Ng.TimersV2.ITimers
    {
        #region private members
        /// <summary>
        /// Number of picks after which IndexToSendTo replaces its running estimates with each
        /// destination's real OutboundCount; the refresh happens on the 1001st pick.
        /// </summary>
        private const int constElementTresholdBeforeFetchingActualQueueCount = 1000;
        /// <summary>
        /// Destinations in the order they were added. While this is null, elements are parked back
        /// in the memqueue with the config alarm on, and nothing is sent.
        /// </summary>
        private MQDestination[] _mqGroup;
        /// <summary>
        /// Estimated outbound backlog per destination, indexed like _mqGroup. Each pick adds one to
        /// the chosen entry. The array is reallocated to all zeros whenever the group changes.
        /// </summary>
        private uint[] _remoteQueueCalculatedSizeArray;
        /// <summary>
        /// Picks counted since the last refresh of real queue counts; reset to zero on every add or
        /// remove.
        /// </summary>
        private int _iNumberOfElementsHandledUntilTreshold;
        /// <summary>
        /// Counters that GetStats reports: the highest memqueue count seen right after a Send, and
        /// the number of messages sent successfully.
        /// </summary>
        private MemQueueStats _memQueueStats = new MemQueueStats();
        private MQalarm _mqAlarm;
        /// <summary>
        /// Handle of the memqueue this group both writes to and reads from; set to null once a
        /// Stopped result has been reported.
        /// </summary>
        private object _memQueueRef;
        /// <summary>
        /// Pending async read handle; set by StartRead and cleared when Data or Stopped fires.
        /// </summary>
        private object _readRef;
        /// <summary>
        /// Pending retry timer handle; set whenever a 3000 ms retry is armed and cleared in
        /// Expired.
        /// </summary>
        private object _timerRef;
        /// <summary>
        /// Receiver of the Stopped notification; it is only set by Stop.
        /// </summary>
        private IMQLoadbalancegroup _Itf;
        /// <summary>
        /// Set by Stop; after that, Send logs and discards new messages instead of queueing them.
        /// </summary>
        private bool _bStopped;
        private bool _bFlushAll;

        #endregion

        #region class definition MemQueueStats
        private class MemQueueStats
        {
            public ulong ui64MaxInMemory;
            public ulong ui64Processed;

            public MemQueueStats()
            {
                ui64MaxInMemory = 0;
                ui64Processed = 0;
            }
        }
        #endregion
        #region constructor/destructor
        /// <summary>
        /// Reading starts at construction, before any destination exists. If an element arrives
        /// first, CreateThread parks it and retries on the timer until AddDestination supplies a
        /// target.
        /// </summary>
        public MQLoadbalancegroup(string sName, string sLoadBalanceGroupName = "")
        {
            _mqAlarm = new MQalarm(sName);
            _mqGroup = null;
            _remoteQueueCalculatedSizeArray = null;
            Name = sName;
            LoadBalanceGroupName = sLoadBalanceGroupName;
            // The group starts with the config alarm cleared; it is raised only when an element is
            // handled while no destination is configured.
            _mqAlarm.FcrConfigAlarmOff();
            cynotor.ng.memqueue.Create<MQmessage>(out _memQueueRef);
            cynotor.ng.memqueue.reader.StartRead<MQmessage>(_memQueueRef, this, this, out _readRef);
        }
        #endregion
        #region Public members

        public string Name
        {
            get;
            private set;
        }

        public string LoadBalanceGroupName
        {
            get;
            set;
        }

        /// <summary>
        /// For an unnamed group only, this is its single destination's queue name followed directly
        /// by its address, e.g. "orders" and "host1" give "ordershost1". It is empty for a named
        /// group or when no destination is set.
        /// </summary>
        public string NonGroupRemoteKey
        {
            get
            {
                if (LoadBalanceGroupName.Length == 0)
                {
                    if (_mqGroup == null)
                        return string.Empty;
                    return string.Format("{0}{1}", _mqGroup[0].QueueName, _mqGroup[0].QueueAddress);
                }
                return string.Empty;
            }
        }

        public int DestinationCount
        {
            get
            {
                if (_mqGroup == null)
                    return 0;
                return _mqGroup.Length;
            }
        }

        public int ElementCount
        {
            get
            {
                // Number of messages still waiting in the memqueue, not messages held by the MSMQ
                // destinations.
                return cynotor.ng.memqueue.reader.Count<MQmessage>(_memQueueRef);
            }
        }

        /// <summary>
        /// Sets the "flush all" flag for the loadbalance group
        /// if true -> no more messages will be forwarded to MQ
        /// </summary>
        /// <param name="bFlushAll"></param>
        public void SetFlushAll(bool bFlushAll)
        {
            // Only Send checks this flag, so messages already in the memqueue are still delivered
            // after it is set.
            _bFlushAll = bFlushAll;
        }

        /// <summary>
        /// Add a destination to the MQLoadbalancegroup
        /// </summary>
        /// <param name="sRemoteQueue">Name of the remote queue</param>
        /// <param name="sRemoteAddress">Address of the remote MQ 'machine'</param>
        /// <param name="bFlushAll">True will blackhole the queue</param>
        public void AddDestination(string sRemoteQueue, string sRemoteAddress, bool bFlushAll)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.MsMQ, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Cynotor.Ng.LogTrace.Activity.MsMQ, "RemoteQueue  ", sRemoteQueue);
                cynotor.ng.logtrace.FwTraceFunctionParameter(Cynotor.Ng.LogTrace.Activity.MsMQ, "RemoteAddress", sRemoteAddress);
                cynotor.ng.logtrace.FwTraceFunctionParameter(Cynotor.Ng.LogTrace.Activity.MsMQ, "FlushAll     ", bFlushAll);

                // The first destination is always accepted, whether or not the group has a name.
                if (_mqGroup == null)
                {
                    _mqGroup = new MQDestination[1];
                    _mqGroup[0] = new MQDestination(Name, sRemoteQueue, sRemoteAddress, bFlushAll);
                }
                else
                {
                    // An unnamed group is limited to one destination. A second add is logged and
                    // ignored, leaving the array and the estimates unchanged.
                    if (LoadBalanceGroupName.Length == 0)
                    {
                        cynotor.ng.logtrace.Log("Trying to append a destination to a nameless balancegroupname is not allowed");
                        return;
                    }
                    // The array grows by exactly one: existing destinations are copied in order
                    // and the new one goes last.
                    int iLength = _mqGroup.Length;
                    MQDestination[] newArray = new MQDestination[iLength + 1];
                    for (int i = 0; i < iLength; i++)
                    {
                        newArray[i] = _mqGroup[i];
                    }
                    newArray[iLength] = new MQDestination(Name, sRemoteQueue, sRemoteAddress, bFlushAll);
                    _mqGroup = newArray;
                }
                // All estimates restart at zero, so picks rotate until the next refresh. With
                // three destinations the estimates go [1,0,0], [1,1,0], [1,1,1], so the picks run
                // 0, 1, 2, 0.
                _remoteQueueCalculatedSizeArray = new uint[_mqGroup.Length];
                for (int i = 0; i < _mqGroup.Length; i++)
                {
                    _remoteQueueCalculatedSizeArray[i] = 0;
                }
                _iNumberOfElementsHandledUntilTreshold = 0;
            }
        }

        /// <summary>
        /// Remove a destination from the MQLoadbalancegroup
        /// </summary>
        /// <param name="sRemoteQueue">Name of the remote queue</param>
        /// <param name="sRemoteAddress">Address of the remote MQ 'machine'</param>
        public bool RemoveDestination(string sRemoteQueue, string sRemoteAddress)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.MsMQ, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Cynotor.Ng.LogTrace.Activity.MsMQ, "RemoteQueue  ", sRemoteQueue);
                cynotor.ng.logtrace.FwTraceFunctionParameter(Cynotor.Ng.LogTrace.Activity.MsMQ, "RemoteAddress", sRemoteAddress);

                if (_mqGroup == null)
                    return false;

                // Only the first destination that matches both queue name and address is removed.
                int iIndexToRemove = -1;
                for (int i = 0; i < _mqGroup.Length; i++)
                {
                    if (_mqGroup[i].QueueName == sRemoteQueue &&
                        _mqGroup[i].QueueAddress == sRemoteAddress)
                    {
                        iIndexToRemove = i;
                        break;
                    }
                }
                if (iIndexToRemove == -1)
                    return false;
                // Removing the last destination closes it and nulls the group. The estimate array
                // is left as is, and AddDestination reallocates it before IndexToSendTo can run
                // again.
                if (_mqGroup.Length == 1)
                {
                    _mqGroup[0].Close();
                    _mqGroup = null;
                    return true;
                }
                // Copies every destination except the removed one, keeping their order, and closes
                // the removed one as it is skipped.
                MQDestination[] newGroup = new MQDestination[_mqGroup.Length - 1];
                int iDestIndex = 0;
                for (int i = 0; i < _mqGroup.Length; i++)
                {
                    if (i != iIndexToRemove)
                        newGroup[iDestIndex++] = _mqGroup[i];
                    else
                        _mqGroup[i].Close();
                }
                _mqGroup = newGroup;
                // After the shrink the estimates are reset, like in AddDestination, so the indexes
                // stay aligned with the new array.
                _remoteQueueCalculatedSizeArray = new uint[_mqGroup.Length];
                for (int i = 0; i < _mqGroup.Length; i++)
                {
                    _remoteQueueCalculatedSizeArray[i] = 0;
                }
                _iNumberOfElementsHandledUntilTreshold = 0;
                return true;
            }
        }

        /// <summary>
        /// Adds a message to the outbound queue
        /// </summary>
        /// <param name="mes">Message to encode and send</param>
        /// <param name="sMessageHeader">Name of the message</param>
        /// <param name="bTraceMessage">true = Trace content of the message</param>
        public void Send(Cynotor.Ng.Messaging.CMessage mes, string sMessageHeader, bool bTraceMessage = true)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.MsMQ, this))
            {
                // In flush mode the message is dropped before anything is queued or traced as
                // queued.
                if (_bFlushAll)
                {
                    cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.MsMQ, "message for destination {0} flushed into oblivion,", Name);
                    return;
                }
                if (bTraceMessage)
                {
                    cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.MsMQ, "Queueing message for destination {0} message {1},", Name, mes.ToString());
                }
                else
                {
                    cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.MsMQ, "Queueing message for destination {0}", Name);
                }
                if (!_bStopped)
                {
                    // Only queues the message. The actual MSMQ send happens later on the thread
                    // that StoreThread runs on.
                    cynotor.ng.memqueue.writer.Write(_memQueueRef, new MQmessage(mes, sMessageHeader));
                    // The count is read right after the write and kept as a high-water mark, e.g.
                    // a count of 5 against a previous maximum of 3 raises the maximum to 5.
                    UInt64 ui64InMemory = System.Convert.ToUInt64(cynotor.ng.memqueue.writer.Count<MQmessage>(_memQueueRef));
                    if (ui64InMemory > _memQueueStats.ui64MaxInMemory)
                        _memQueueStats.ui64MaxInMemory = ui64InMemory;
                }
                else
                {
                    cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.MsMQ, "Queueing message for destination {0} ignored because Loadbalancegroup has stopped,", Name);
                }
            }
        }
        /// <summary>
        /// Adds a message to the outbound queue
        /// </summary>
        /// <param name="buffer">Encoded message</param>
        /// <param name="sMessageHeader">Name of the message</param>
        public void Send(byte[] buffer, string sMessageHeader)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.MsMQ, this))
            {
                if (_bFlushAll)
                {
                    cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.MsMQ, "message for destination {0} flushed into oblivion,", Name);
                    return;
                }
                cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.MsMQ, "Queueing message for destination {0},", Name);
                if (!_bStopped)
                {
                    // Same path as the CMessage overload, except that the buffer is already
                    // encoded and MQmessage copies it.
                    cynotor.ng.memqueue.writer.Write(_memQueueRef, new MQmessage(buffer, sMessageHeader));
                    UInt64 ui64InMemory = System.Convert.ToUInt64(cynotor.ng.memqueue.writer.Count<MQmessage>(_memQueueRef));
                    if (ui64InMemory > _memQueueStats.ui64MaxInMemory)
                        _memQueueStats.ui64MaxInMemory = ui64InMemory;
                }
                else
                {
                    cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.MsMQ, "Queueing message for destination {0} ignored because Loadbalancegroup has stopped,", Name);
                }
            }
        }

        /// <summary>
        /// Stops the queue processing
        /// </summary>
        public void Stop(IMQLoadbalancegroup itf)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.MsMQ, this))
            {
                cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.MsMQ, "Loadbalancegroup for destination {0} stopped,", Name);
                // The interface is stored before the memqueue is stopped, so the Stopped result
                // seen by StoreThread, Expired or the Stopped callback can reach it.
                _Itf = itf;
                _bStopped = true;
                cynotor.ng.memqueue.Stop<MQmessage>(_memQueueRef, null);
            }
        }

        /// <summary>
        /// Gets statistics for this MQLoadbalancegroup
        /// </summary>
        /// <param name="list">List where statistics will be added to</param>
        public void GetStats(MQStatisticsList list)
        {
            // With no destination, a single "<Unconfigured>" row keeps the group visible.
            // Otherwise there is one row per destination, each repeating the shared memqueue
            // figures.
            if (_mqGroup == null)
            {
                MQStatistics stats = new MQStatistics();
                stats.DestinationName = Name;
                stats.LoadBalanceGroup = LoadBalanceGroupName;
                stats.MemQueueInMemory = System.Convert.ToUInt64(cynotor.ng.memqueue.writer.Count<MQmessage>(_memQueueRef));
                stats.MemQueueMaxInMemory = _memQueueStats.ui64MaxInMemory;
                stats.MemQueueProcessed = _memQueueStats.ui64Processed;
                stats.SystemReference = this;
                stats.Path = "<Unconfigured>";
                stats.MessagesSend = 0;
                stats.Open = false;
                list.Add(stats);
            }
            else
            {
                foreach (var destination in _mqGroup)
                {
                    MQStatistics stats = new MQStatistics();
                    stats.DestinationName    = Name;
                    stats.LoadBalanceGroup   = LoadBalanceGroupName;
                    stats.MemQueueInMemory   = System.Convert.ToUInt64(cynotor.ng.memqueue.writer.Count<MQmessage>(_memQueueRef));
                    stats.MemQueueMaxInMemory= _memQueueStats.ui64MaxInMemory;
                    stats.MemQueueProcessed  = _memQueueStats.ui64Processed;
                    stats.SystemReference    = destination;
                    stats.Path               = destination.Path;
                    stats.MessagesSend       = destination.TotalSent;
                    stats.Open               = destination.Open;
                    list.Add(stats);
                }
            }
        }
        /// <summary>
        /// Purges each MSMQ destination; the in-memory queue of this group is not touched.
        /// </summary>
        public void Purge()
        {
            if (_mqGroup != null)
            {
                foreach (var destination in _mqGroup)
                {
                    destination.Purge();

                }
            }
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Create a store thread
        /// </summary>
        /// <param name="element">Element that is fetched</param>
        private void CreateThread(MQmessage element)
        {
            // Called from the Data callback and from Expired with an element that has already been
            // taken from the memqueue.
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.MsMQ, this))
            {
                // FCR may reset during a run, while the queue is filling
                if (_mqGroup == null)
                {
                    // With no destination, the element is put back into the memqueue, the config
                    // alarm is raised, and Expired retries after 3000 ms.
                    _mqAlarm.FcrConfigAlarmOn();
                    cynotor.ng.memqueue.reader.UnRead(_memQueueRef, element);
                    cynotor.ng.timersv2.Start(3000, this, null, out _timerRef);
                    return;
                }
                // clear before it might be re-enabled in inner thread
                _mqAlarm.FcrConfigAlarmOff();
                // One thread is started per burst, not per message. StoreThread keeps reading
                // further elements itself and re-arms the async read only when the queue runs
                // empty.
                Thread t = new Thread
                    (
                        () =>
                        {
                            StoreThread(element);
                        }
                    );
                t.Start();
            }
        }
        /// <summary>
        /// Thread that actually sends to MQ
        /// </summary>
        private void StoreThread(MQmessage element)
        {
            bool bSendFailed = false;
            string sReason = null;

            // Each pass sends one element. The loop ends on an empty queue, a stopped queue, a
            // failed send or an unknown read result.
            while (true)
            {
                MQDestination mqDestination;

                // Selection is done under the shared lock because IndexToSendTo changes the
                // estimates and the group may be replaced or nulled meanwhile.
                lock (cynotor.ng.synchronization)
                {
                    using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.MsMQ, this))
                    {
                        // The group can lose all its destinations while this thread runs. The
                        // element is then parked exactly as in CreateThread.
                        if (_mqGroup == null)
                        {
                            _mqAlarm.FcrConfigAlarmOn();
                            cynotor.ng.memqueue.reader.UnRead(_memQueueRef, element);
                            cynotor.ng.timersv2.Start(3000, this, null, out _timerRef);
                            return;
                        }
                        mqDestination = _mqGroup[IndexToSendTo];
                        _mqAlarm.FcrSendAlarmOff(mqDestination.QueueAddress, mqDestination.QueueName);
                        cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.MsMQ, "Sending to Name:{0} Address:{1} Queue:{2}", mqDestination.Name, mqDestination.QueueAddress, mqDestination.QueueName);
                    }
                }
                try
                {
                    // The send runs outside the lock, so other holders of the lock are not blocked
                    // while MSMQ handles it. Only MessageQueueException is caught here.
                    mqDestination.Send(element);
                }
                catch (System.Messaging.MessageQueueException mqe)
                {
                    sReason = mqe.Message;
                    bSendFailed = true;
                }
                if (bSendFailed)
                {
                    lock (cynotor.ng.synchronization)
                    {
                        using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.MsMQ, this))
                        {
                            cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.MsMQ, "Failed sending a message on MQ name {{{0}}} Error {{{1}}}", Name, sReason);
                            cynotor.ng.logtrace.Log("MQDestinationInstance.StoreThread - Failed sending a message on MQdestination {{{0}}} Error {{{1}}}", Name, sReason);
                            // On failure the element is returned to the memqueue and the send
                            // alarm is raised for that destination. The 3000 ms timer then resumes
                            // through Expired, and break ends this thread's loop.
                            cynotor.ng.memqueue.reader.UnRead(_memQueueRef, element);
                            _mqAlarm.FcrSendAlarmOn(sReason, mqDestination.QueueAddress, mqDestination.QueueName);
                            cynotor.ng.timersv2.Start(3000, this, null, out _timerRef);
                        }
                        break;
                    }
                }
                lock (cynotor.ng.synchronization)
                {
                    using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.MsMQ, this))
                    {
                        // The success is counted before the next read, and under the same lock as
                        // that read.
                        _memQueueStats.ui64Processed++;
                        cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.MsMQ, "MQDestinationInstance.StoreThread - Successfully send a message to MQ name {{{0}}} {1}/{2}", Name, mqDestination.QueueAddress, mqDestination.QueueName);
                        mqDestination = null;
                        switch (cynotor.ng.memqueue.reader.Read<MQmessage>(_memQueueRef, out element))
                        {
                            case Cynotor.Ng.MemQueue.EReadResult.Stopped:
                                // When Stop registered an interface it is notified and the queue
                                // handle is dropped. This thread ends either way.
                                if (_Itf != null)
                                {
                                    _Itf.Stopped(this);
                                    _memQueueRef = null;
                                }
                                return;
                            case Cynotor.Ng.MemQueue.EReadResult.NoElements:
                                // The queue is empty, so the async read is re-armed with a null
                                // client reference; the next element will reach Data and start a
                                // new thread.
                                cynotor.ng.memqueue.reader.StartRead<MQmessage>(_memQueueRef, this, null, out _readRef);
                                return;
                            case Cynotor.Ng.MemQueue.EReadResult.ElementRead:
                                // Another element is available, so it is sent on this same thread
                                // without going back through Data.
                                continue;
                            default:
                                cynotor.ng.logtrace.Log("Unknown readstate returned");
                                cynotor.ng.timersv2.Start(3000, this, null, out _timerRef);
                                return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Uses a loadbalance algoritm, this could even be
        /// made peer configurable, but burst will mostly fill the same
        /// destination because of its latency.
        /// </summary>
        private int IndexToSendTo
        {
            get
            {
                // With one destination there is nothing to balance, and the counters are not
                // touched.
                if (_mqGroup.Length == 1)
                    return 0;
                _iNumberOfElementsHandledUntilTreshold++;
                // Example: the counter reaches 1001 on the 1001st pick, is reset to 0, and every
                // estimate is overwritten with that destination's current OutboundCount.
                if (_iNumberOfElementsHandledUntilTreshold > constElementTresholdBeforeFetchingActualQueueCount)
                {
                    _iNumberOfElementsHandledUntilTreshold = 0;
                    for (int i = 0; i < _mqGroup.Length; i++)
                    {
                        _remoteQueueCalculatedSizeArray[i] = _mqGroup[i].OutboundCount;
                    }
                }
                // find index of remote with lowest number of elements in its queue
                int iIndexLowest = 0;
                for (int i = 0; i < _mqGroup.Length; i++)
                {
                    // The comparison is strict, so ties go to the lowest index.
                    if (_remoteQueueCalculatedSizeArray[i] < _remoteQueueCalculatedSizeArray[iIndexLowest])
                        iIndexLowest = i;
                }
                // The chosen estimate is raised by one so that later picks account for this
                // message before the next refresh, e.g. [3,1] picks 1 and becomes [3,2].
                _remoteQueueCalculatedSizeArray[iIndexLowest]++;
                return iIndexLowest;
            }
        }
        #endregion
        #region Implementation of Cynotor.Ng.MemQueue.IMemQueueReader<MQmessage>.Data and Stopped

        void Cynotor.Ng.MemQueue.IMemQueueReader<MQmessage>.Data(object SystemReference, object ClientReference, MQmessage element)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.MsMQ, this))
            {
                // The async read handle is used up once it delivers an element.
                _readRef = null;
                CreateThread(element);
            }
        }

        void Cynotor.Ng.MemQueue.IMemQueueReader<MQmessage>.Stopped(object SystemReference, object ClientReference)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.MsMQ, this))
            {
                // Fires when the memqueue stops while an async read is pending. The group reports
                // itself stopped and drops its queue handle.
                _readRef = null;
                _Itf.Stopped(this);
                _memQueueRef = null;
            }
        }
        #endregion

        #region Implementation of Cynotor.Ng.TimersV2.ITimers
        /// <summary>
        /// Retry point for parked or failed elements and for unknown read results. Each branch
        /// either re-arms this timer or hands control to a read.
        /// </summary>
        void Cynotor.Ng.TimersV2.ITimers.Expired(object SystemReference, object ClientReference)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.MsMQ, this))
            {
                _timerRef = null;
                // FCR may have been reset, but element lingers in requeue
                if (_mqGroup == null)
                {
                    // Without destinations it just polls again every 3000 ms; the parked element
                    // stays in the memqueue.
                    cynotor.ng.timersv2.Start(3000, this, null, out _timerRef);
                    return;
                }
                // Sending resumes only while the MSMQ service is running. Not installed, not
                // running or any other state raises an alarm or logs, then polls again.
                switch (Ng.Connections.MsMQ.Private.MQoperationalstate.State)
                {
                    case Ng.Connections.MsMQ.Private.MQoperationalstate.MQState.NotInstalled:
                        _mqAlarm.FcrMqStateAlarmOn(Ng.Connections.MsMQ.Private.MQoperationalstate.MQState.NotInstalled);
                        cynotor.ng.timersv2.Start(3000, this, null, out _timerRef);
                        return;
                    case Ng.Connections.MsMQ.Private.MQoperationalstate.MQState.ServiceNotRunning:
                        _mqAlarm.FcrMqStateAlarmOn(Ng.Connections.MsMQ.Private.MQoperationalstate.MQState.ServiceNotRunning);
                        cynotor.ng.timersv2.Start(3000, this, null, out _timerRef);
                        return;
                    case Ng.Connections.MsMQ.Private.MQoperationalstate.MQState.ServiceRunning:
                        _mqAlarm.FcrMqStateAlarmOff();
                        break;
                    default:
                        cynotor.ng.logtrace.Log("Program logic error, Unhandled state {0}", Ng.Connections.MsMQ.Private.MQoperationalstate.State);
                        cynotor.ng.timersv2.Start(3000, this, null, out _timerRef);
                        return;
                }
                MQmessage element;
                // This is a synchronous read, not an async one. An element goes straight to a new
                // send thread, an empty queue re-arms the async read with this as client
                // reference, and a stopped queue notifies the interface given to Stop.
                switch (cynotor.ng.memqueue.reader.Read(_memQueueRef, out element))
                {
                    case Cynotor.Ng.MemQueue.EReadResult.ElementRead:
                        CreateThread(element);
                        break;
                    case Cynotor.Ng.MemQueue.EReadResult.NoElements:
                        cynotor.ng.memqueue.reader.StartRead<MQmessage>(_memQueueRef, this, this, out _readRef);
                        break;
                    case Cynotor.Ng.MemQueue.EReadResult.Stopped:
                        _Itf.Stopped(this);
                        _memQueueRef = null;
                        break;
                    default:
                        cynotor.ng.logtrace.Log("Unknown readstate returned");
                        cynotor.ng.timersv2.Start(3000, this, null, out _timerRef);
                        break;
                    }
            }
        }
        #endregion
    }
}
