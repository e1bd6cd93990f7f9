/*
 * Stores encoded messages for one named store, preferring MSMQ queues and falling back to a data
 * file. The constructor sets up the data file, tries to initialize the queue set (retrying every
 * 10 seconds through a timer on failure) and starts a writer thread. Write enqueues requests and
 * signals that thread, which sends each one to the retry or work queue, or to the data file when
 * the file is active or a send throws, and then notifies the request of success or failure. An
 * in-flight counter, raised on queued sends and on data-file queuing and lowered through
 * ISureStoreInstance, drives a busy/idle status callback when it moves away from or back to zero.
 */
using System;
using System.Collections.Generic;
using System.Messaging;
using System.ServiceProcess;

using System.Linq;
using System.Threading;
using Cynotor.Ng.Fcr;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.TimersV2;

// ReSharper disable CheckNamespace
namespace Cynotor.Ng.Storage.SureStore.Private // ReSharper restore CheckNamespace
{
    internal class SureStoreInstance : ITimers, ISureStoreInstance, ISureDataFileReader
    {
        #region Variables

        private readonly string _Name;
        private readonly object _ClientReference;
        private ISureStore_Status _ItfStatus;
        private MQset _mqSet;
        /// <summary>
        /// Messages stored and not yet processed, seeded in Init from the two queue counts; the
        /// status callback reports true when it leaves zero and false when it returns to zero.
        /// </summary>
        private int _MessagesInFlightCount;
        /// <summary>
        /// Guarded by its own lock and shared between Write callers and the writer thread.
        /// </summary>
        private readonly Queue<MQwriteRequest> _WriteQueue;
        /// <summary>
        /// Auto-reset, so several Set calls before the writer waits give a single wake; that is
        /// enough because each wake drains the whole queue.
        /// </summary>
        private readonly AutoResetEvent _evWritten;
        /// <summary>
        /// Set by Cancel: the writer exits after its current drain, and Write ignores requests once
        /// this is set and the queue is empty.
        /// </summary>
        private bool _bWriteStop;
        private object _TimerRef;
        /// <summary>
        /// Starts true so the first Init failure sends a failed status exactly once; later failures
        /// stay quiet until an Init succeeds.
        /// </summary>
        private bool _InitOk;
        private SureStoreDataFile _DataFile;

        #endregion

        #region Public + Internal Functions

        public SureStoreInstance(string storeName, object clientReference, ISureStore_Status interfaceStatus,
                                 bool enforceSerialization, int maxConcurrentReads, bool disableCrashProtection)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SureStore, this))
            {
                _Name = storeName;
                _ClientReference = clientReference;
                _ItfStatus = interfaceStatus;
                EnforceSerialization = enforceSerialization;
                MaxConcurrentReads = maxConcurrentReads;
                DisableCrashProtection = disableCrashProtection;

                _WriteQueue = new Queue<MQwriteRequest>();
                _evWritten = new AutoResetEvent(false);
                _bWriteStop = false;

                _InitOk = true;
                // Created before InitLoop because Init hands each new MQ set to the data file.
                _DataFile = new SureStoreDataFile(this, _Name, EnforceSerialization);

                // Runs synchronously; a failure only schedules a retry, so the constructor goes on
                // and the writer thread starts either way.
                InitLoop();

                var writeThread = new Thread(() => { WriteThread(); });
                writeThread.Start();
            }
        }

        public void Cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SureStore, this))
            {
                // Clearing the callback first stops every later status notification, since each
                // one checks for null.
                _ItfStatus = null;
                //after setting this we must assume the class is being destroyed

                _bWriteStop = true;

                // Wakes the writer so it sees the stop flag even when nothing is queued; any
                // queued requests are written before it exits.
                _evWritten.Set();

                // Cancels a pending init retry, if there is one.
                if (_TimerRef != null)
                {
                    cynotor.ng.timersv2.Cancel(_TimerRef);
                    _TimerRef = null;
                }

                _DataFile.Cancel();
            }
        }

        public bool IsProcessingMessages
        {
            get { return _MessagesInFlightCount != 0; }
        }

        #endregion

        #region private Functions

        private void WriteThread()
        {
            // Checked before and again inside the lock, since Cancel may clear it in between;
            // reports the starting busy state from the count Init loaded.
            if (_ItfStatus != null)
            {
                lock (cynotor.ng.synchronization)
                {
                    if (_ItfStatus != null)
                    {
                        if (_MessagesInFlightCount == 0)
                        {
                            _ItfStatus.ISureStore_Status(this, _ClientReference, false);
                        }
                        else
                        {
                            _ItfStatus.ISureStore_Status(this, _ClientReference, true);
                        }
                    }
                }
            }

            // Remembers that a failed send raised an alarm, so the next send through MQ sends
            // AlarmOff once.
            var saveAlarm = false;
            
            int iQueueCount;
            do
            {
                _evWritten.WaitOne();

                lock (_WriteQueue)
                {
                    iQueueCount = _WriteQueue.Count;
                }

                // Drains until empty; the count is read again after each request, so requests
                // added during the drain are handled in the same pass.
                while (iQueueCount > 0)
                {
                    MQwriteRequest request;
                    lock (_WriteQueue)
                    {
                        request = _WriteQueue.Dequeue();
                    }

                    try
                    {
                        string Error;
                        if (_DataFile.IsActive)
                        {
                            //if file is active, we must put new messages in the datafile, preserving send order, otherwise we will try to catchup
                            if (!_DataFile.Write(request.EncodedMessage, out Error))
                            {
                                lock (cynotor.ng.synchronization)
                                {
                                    request.NotifySendFailure(Error);
                                }
                            }
                            else
                            {
                                lock (cynotor.ng.synchronization)
                                {
                                    request.NotifySendOk();
                                }
                            }
                        }
                        else
                        {
                            // Reached only when the data file is inactive, so the message goes to
                            // MQ; a pending alarm from an earlier failure is cleared first.
                            if (saveAlarm)
                            {
                                lock (cynotor.ng.synchronization)
                                {
                                    AlarmOff();
                                }
                                saveAlarm = false;
                            }

                            //try to save in queueing system
                            var message = new Message(request.EncodedMessage);
                            // EnforceSerialization picks the retry queue instead of the work
                            // queue, and the formatter comes from the same queue the message is
                            // sent to.
                            if (EnforceSerialization)
                            {
                                message.Formatter = _mqSet.MQ_Retry.mqueue.Formatter;
                            }
                            else
                            {
                                message.Formatter = _mqSet.MQ_Work.mqueue.Formatter;
                            }

                            // Recoverable makes MSMQ keep the message on disk instead of only in
                            // memory, and undeliverable messages go to the dead-letter queue.
                            message.Recoverable = true;
                            message.UseDeadLetterQueue = true;
                            message.Label = request.MQLabel;

                            //do actual send
                            if (EnforceSerialization)
                            {
                                _mqSet.MQ_Retry.Send(message);
                            }
                            else
                            {
                                _mqSet.MQ_Work.Send(message);
                            }

                            //if we got here, all went well and we have a message in MQ
                            lock (cynotor.ng.synchronization)
                            {
                                if (_ItfStatus != null)
                                {
                                    // The counter rises only after Send returns; moving from zero
                                    // to one reports busy.
                                    if (_MessagesInFlightCount == 0)
                                    {
                                        _ItfStatus.ISureStore_Status(this, _ClientReference, true);
                                    }
                                }
                                _MessagesInFlightCount++;
                                request.NotifySendOk();
                            }

                        }

                    }
                    catch (MessageQueueException e)
                    {
                        // On an MSMQ error the alarm is raised and the request is written to the
                        // data file instead, so the caller still gets success if that write works.
                        lock (cynotor.ng.synchronization)
                        {
                            cynotor.ng.logtrace.Log("Failed to save object reason:{{{0}}}", e.Message);
                            saveAlarm = true;
                            AlarmOn(e.Message);
                        }

                        //mqueue is in proper state, and we are just not able to save
                        string Error;
                        if (!_DataFile.Write(request.EncodedMessage, out Error))
                        {
                            lock (cynotor.ng.synchronization)
                            {
                                request.NotifySendFailure(Error);
                            }
                        }
                        else
                        {
                            lock (cynotor.ng.synchronization)
                            {
                                request.NotifySendOk();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        //weird exception, could have anything, shutdown of mqueue, etc...

                        lock (cynotor.ng.synchronization)
                        {
                            // Any other exception is handled like a queue error: alarm, then
                            // fallback to the data file.
                            cynotor.ng.logtrace.Log("Failed to save object reason:{{{0}}}", e.Message);
                            AlarmOn(e.Message);
                            saveAlarm = true;
                        }

                        string Error;
                        if (!_DataFile.Write(request.EncodedMessage, out Error))
                        {
                            lock (cynotor.ng.synchronization)
                            {
                                request.NotifySendFailure(Error);
                            }
                        }
                        else
                        {
                            lock (cynotor.ng.synchronization)
                            {
                                request.NotifySendOk();
                            }
                        }
                    }


                    lock (cynotor.ng.synchronization)
                    {
                        iQueueCount = _WriteQueue.Count;
                    }
                }

                // The stop flag is checked only after the queue is drained, so requests queued
                // before Cancel are still written.
                lock (cynotor.ng.synchronization)
                {
                    if (_bWriteStop)
                    {
                        break;
                    }
                }


            }
            while (true);

            // The queues are closed only after the loop ends; _mqSet is still null if no Init ever
            // succeeded.
            if (_mqSet != null)
            {
                _mqSet.Close();
            }
        }


        /// <summary>
        /// Fails a request with a message that names this host, under the shared lock like every
        /// other request notification.
        /// </summary>
        private void NotifyFailedThread(MQwriteRequest request)
        {
            lock (cynotor.ng.synchronization)
            {
                request.NotifySendFailure(
                    string.Format("Storage failed because MQ could not be initialized on host:{0}", Environment.MachineName));
            }
        }

        /// <summary>
        /// Error status keyed by the store name, used both as store and queue key, with the error
        /// text; AlarmOff sends the matching ok status with the same keys.
        /// </summary>
        private void AlarmOn(string Error)
        {
            var msg = new StatusMessage(StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorSureStore);
            msg.AddKeyField(StatusInterfaceData.EField.eFieldSureStoreName, _Name);
            msg.AddKeyField(StatusInterfaceData.EField.eFieldQueue, _Name);
            msg.AddField(StatusInterfaceData.EField.eFieldErrorDescription, Error);
            cynotor.ng.fcr.Send(msg);
        }

        private void AlarmOff()
        {
            var msg = new StatusMessage(StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorSureStore);
            msg.AddKeyField(StatusInterfaceData.EField.eFieldSureStoreName, _Name);
            msg.AddKeyField(StatusInterfaceData.EField.eFieldQueue, _Name);
            cynotor.ng.fcr.Send(msg);
        }


        /// <summary>
        /// Called from the constructor and on each timer expiry. A failure schedules another
        /// attempt in 10000 ms with this instance as the timer target, so attempts continue until
        /// Init succeeds or Cancel cancels the timer.
        /// </summary>
        private void InitLoop()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SureStore, this))
            {
                string Error;
                if (!Init(out Error))
                {
                    if (_InitOk)
                    {
                        _InitOk = false;
                        SendStatusInitFailed(Error);
                    }
                    cynotor.ng.logtrace.Log("There was a problem initializing surestore operation Reason:{0}", Error);

                    cynotor.ng.timersv2.Start(10000, this, this, out _TimerRef);
                }
                else
                {
                    // Each successful Init sends an ok status.
                    _InitOk = true;
                    SendStatusInitOk();
                }
            }
        }

        private bool Init(out string Error)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SureStore, this))
            {
                //initialize private message queues
                try
                {
                    if (!VerifyMessageQueueing(out Error))
                    {
                        return false;
                    }

                    // A new MQ set is created on every successful check and passed to the data
                    // file.
                    _mqSet = new MQset(_Name);
                    _DataFile.UpdateMqSet(_mqSet);

                    //initialize the message counter
                    var iWorkCount = _mqSet.MQ_Retry.Count;
                    var iRetryCount = _mqSet.MQ_Work.Count;
                    // A count of -1 is treated as zero. Example: counts of 4 and -1 give 4
                    // messages in flight.
                    if (iWorkCount == -1)
                    {
                        iWorkCount = 0;
                    }
                    if (iRetryCount == -1)
                    {
                        iRetryCount = 0;
                    }
                    _MessagesInFlightCount = iWorkCount + iRetryCount;
                }
                catch (Exception e)
                {
                    // Any exception, such as one from opening the queues, becomes the error text
                    // and a false result, so InitLoop retries.
                    Error = e.Message;
                    return false;
                }

                Error = string.Empty;
                return true;
            }
        }

        private bool VerifyMessageQueueing(out string error)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SureStore, this))
            {
                error = string.Empty;

                ServiceController service;
                try
                {
                    // Looks for an installed service named MSMQ.
                    service = ServiceController.GetServices().ToList().Find(o => o.ServiceName == "MSMQ");
                }
                catch (NotImplementedException)
                {
                    // No service manager (Mono): the queues are those of the System.Messaging stand-in, always there.
                    return true;
                }

                // A missing service or a stopped one returns an error that InitLoop reports and
                // then retries.
                if (service == null)
                {
                    error = "MS MessageQueue service is not installed,\ninstall using CtrlPanel/Programs/Programs and features/Turn Windows features on or off";
                    return false;
                }

                if (service.Status != ServiceControllerStatus.Running)
                {
                    error = "MS MessageQueue service is installed but not running!";
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Sends a status message for the product
        /// </summary>
        private void SendStatusInitOk()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SureStore, this))
            {
                var msg = new StatusMessage(StatusInterfaceData.EErrorType.eOk,
                                            StatusInterfaceData.EError.eErrorSureStore);
                msg.AddKeyField(StatusInterfaceData.EField.eFieldSureStoreName, _Name);

                cynotor.ng.fcr.Send(msg);
            }
        }

        /// <summary>
        /// Sends a status message for the product
        /// </summary>
        private void SendStatusInitFailed(string Error)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SureStore, this))
            {
                var msg = new StatusMessage(StatusInterfaceData.EErrorType.eError,
                                            StatusInterfaceData.EError.eErrorSureStore);
                msg.AddKeyField(StatusInterfaceData.EField.eFieldSureStoreName, _Name);
                msg.AddField(StatusInterfaceData.EField.eFieldDescription, Error);

                cynotor.ng.fcr.Send(msg);
            }
        }

        #endregion

        #region ITimer

        void ITimers.Expired(object SystemReference, object ClientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SureStore, this))
            {
                // Cleared first because the timer has fired; InitLoop may set a new reference.
                _TimerRef = null;

                InitLoop();
            }
        }

        #endregion

        #region ISureDataFileReader

        void ISureDataFileReader.ISureDataFileReader_DataQueued()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SureStore, this))
            {
                // Counts data queued through the data file as in flight and reports busy when the
                // count leaves zero.
                lock (cynotor.ng.synchronization)
                {
                    if (_ItfStatus != null)
                    {
                        if (_MessagesInFlightCount == 0)
                        {
                            _ItfStatus.ISureStore_Status(this, _ClientReference, true);
                        }
                    }

                    _MessagesInFlightCount++;
                }
            }
        }

        #endregion

        #region properties

        internal bool EnforceSerialization { get; private set; }
        internal int MaxConcurrentReads { get; private set; }
        internal bool DisableCrashProtection { get; private set; }
        internal bool IsInitialized { get { return _InitOk; } }

        #endregion

        #region ISureStoreInstance

        MQset ISureStoreInstance.MQSet { get { return _mqSet; } }

        void ISureStoreInstance.ISureStoreInstance_DecrementInFlightMessages()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SureStore, this))
            {
                lock (cynotor.ng.synchronization)
                {
                    // Reaching zero reports idle, provided the callback has not been cleared by
                    // Cancel.
                    _MessagesInFlightCount--;
                    if ((_MessagesInFlightCount == 0) && (_ItfStatus != null))
                    {
                        _ItfStatus.ISureStore_Status(this, _ClientReference, false);
                    }
                }
            }
        }

        #endregion

        public int Count
        {
            get { return _MessagesInFlightCount; }
        }

        public void Write(MQwriteRequest request)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SureStore, this))
            {
                int queueCount;
                lock (_WriteQueue)
                {
                    queueCount = _WriteQueue.Count;
                }

                // After Cancel, a request is ignored only when the queue is empty; otherwise it is
                // still enqueued.
                if (_bWriteStop && (queueCount == 0))
                {
                    cynotor.ng.logtrace.Log("Write attempted when the surestore reference has completed stopping, request ignored");
                    return;
                }


                lock (_WriteQueue)
                {
                    _WriteQueue.Enqueue(request);
                }

                // Signalled after the enqueue, so the writer finds the request when it wakes.
                _evWritten.Set();
            }
        }
    }
}
