/*
 * Runs one pooled database connection whose transactions and queries go through a priority event
 * queue, drained by its own thread. Callers enqueue work through Query, StartTransaction and
 * EndTransaction. QueueItem sets the queue wait handle. EventLoop wakes on the stop, queue or
 * connect handle, reconnects when the connection is not open, and passes each item to
 * HandleEventQueueItem, which can request a retry. CheckAvailable turns changes in availability
 * into Available and Unavailable events and, when cleanup is allowed, runs an idle timer that asks
 * the pool to stop the connection. Start must run before queued work is processed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;

using Cynotor.Ng.DbsV2.ConnectionPool;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using Cynotor.Ng.DbsV2.ConnectionPool.Query.Private;
using Cynotor.Ng.DbsV2.ConnectionPool.Transaction.Private;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.ThreadPool;
using Cynotor.Ng.TimersV2;


namespace Cynotor.Ng.DbsV2.ConnectionPool.Private
{
    /// <summary>
    /// Implements ITimers so the idle timer started with this as target calls back Expired;
    /// TConnection is the provider connection type that ConnectionHandle is made generic over.
    /// </summary>
    internal class DatabaseConnection<TConnection> : IDatabaseConnection, ITimers
        where TConnection : IDbConnection, new()
    {
        #region Private fields

        /// <summary>
        /// Owning pool, used to report the database as down or up, record query durations and
        /// statistics, check sibling connections and stop this connection.
        /// </summary>
        private readonly ConnectionPoolInstance<TConnection> _ConnectionPool;
        /// <summary>
        /// Owns the IDbConnection and its reconnect logic; its two events are hooked in the
        /// constructor and unhooked when EventLoop exits.
        /// </summary>
        private readonly ConnectionHandle<TConnection> _ConnectionHandle;

        /// <summary>
        /// Indices into WaitHandles. WaitHandle.WaitAny returns the lowest signaled index, so when
        /// several are set, stop is served before queue and queue before connect.
        /// </summary>
        private const int STOPHANDLE = 0;
        private const int QUEUEHANDLE = 1;
        private const int CONNECTHANDLE = 2;

        /// <summary>
        /// New work is enqueued with PRIONORMAL and retried items with PRIOHIGH; which is dequeued
        /// first is decided by PriorityQueue.
        /// </summary>
        private const int PRIONORMAL = 0;
        private const int PRIOHIGH = 1;

        /// <summary>
        /// Manual-reset events, so the loop resets only the one it woke on; a Set that arrives
        /// while the loop is busy stays signaled and is seen on the next WaitAny. They are disposed
        /// and nulled when the loop ends.
        /// </summary>
        private readonly ManualResetEvent[] WaitHandles = new ManualResetEvent[]
                                                          {
                                                              new ManualResetEvent(false),
                                                              new ManualResetEvent(false),
                                                              new ManualResetEvent(false)
                                                          };

        #endregion //Private fields

        #region Private properties

        /// <summary>
        /// Filled by caller threads through QueueItem and retry re-enqueueing, drained by the
        /// EventLoop thread and also by ConnectionStatusChanged and SetHangingQuery.
        /// </summary>
        private readonly PriorityQueue<EventQueueItem> EventQueue;
        /// <summary>
        /// Transactions handed to StartTransaction; the head is the one being worked on, and any
        /// entry makes IsAvailable false.
        /// </summary>
        public readonly Queue<TransactionInstance> CurrentTransactions = new Queue<TransactionInstance>();

        // Allow only one transaction at the time, even if we support more
        private bool TransactionStarted = false;

        /// <summary>
        /// Set by the handle's FirstConnectAttemptFailed event so queued items are processed
        /// instead of waiting for a connection; after the queue drains, EventLoop reports the
        /// database down and stops this connection if cleanup is allowed. Cleared when the
        /// connection comes up.
        /// </summary>
        private bool FirstConnectionAttemptFailed = false;

        /// <summary>
        /// Last availability state announced through the events, so Available and Unavailable fire
        /// only on transitions.
        /// </summary>
        private bool _IsAvailableCallback;

        // Used when timing when the connection was last used. Only used if cleanup is allowed.
        private object LastUsedTimerReference;

        /// <summary>
        /// When true the connection may be stopped after five idle minutes or a failed first
        /// connect, and it is not available until it has connected once.
        /// </summary>
        public readonly bool IsCleanupAllowed;
        /// <summary>
        /// Starts true and is set back to true on connection loss or when a lock timeout statement
        /// completes with a failed result, forcing HandleQuery to resend a DB2 lock timeout setting
        /// whatever LockTimeoutDisabled says.
        /// </summary>
        private bool EnforceLockTimeout = true;
        /// <summary>
        /// Set on the first successful connect and never cleared here; with cleanup allowed it
        /// gates IsAvailable.
        /// </summary>
        private bool HasBeenConnected = false;
        /// <summary>
        /// Records which DB2 lock timeout statement last succeeded on this session: true after "not
        /// wait", false after "wait".
        /// </summary>
        private bool LockTimeoutDisabled;
        /// <summary>
        /// Reset to false each time the connection comes up.
        /// </summary>
        public bool CheckConnectionQueryExecuted;

        public IConnectionPoolInstance ConnectionPool
        {
            get { return _ConnectionPool; }
        }

        public Cynotor.Ng.LogTrace.Activity TraceActivity
        {
            get { return ConnectionPool.TraceActivity; }
        }

        public IConnectionHandle ConnectionHandle
        {
            get { return _ConnectionHandle; }
        }

        // Database name from connection string
        public string DataSource { get; private set; }

        /// <summary>
        /// Set by Claim, cleared by Release. It is not part of IsAvailable, but each change reruns
        /// CheckAvailable.
        /// </summary>
        public bool IsClaimed { get; private set; }

        // Available if not stopping, connection available and no transaction active

        public bool IsAvailable
        {
            get
            {
                // Example: cleanup allowed, handle available, no transactions, but never connected
                // gives false; the same state after one successful connect gives true.
                return !IsStopping
                       && _ConnectionHandle.IsAvailable
                       && CurrentTransactions.Count == 0
                       && (!IsCleanupAllowed || HasBeenConnected);
            }
        }

        /// <summary>
        /// Set once by Stop and never cleared; it blocks availability and is part of the EventLoop
        /// exit condition.
        /// </summary>
        public bool IsStopping { get; private set; }

        public IDbConnection DbConnection
        {
            get { return _ConnectionHandle.DbConnection; }
        }

        /// <summary>
        /// Null while a transaction is only queued; it becomes the queue head once
        /// HandleEventQueueItem sets TransactionStarted, and null again when the transaction is
        /// torn down. Calling it with TransactionStarted true and an empty queue would make Peek
        /// throw.
        /// </summary>
        public TransactionInstance CurrentTransaction
        {
            get { return TransactionStarted ? CurrentTransactions.Peek() : null; }
        }

        #endregion //Private properties

        #region Construction

        /// <summary>
        /// Nothing runs until Start; the handle is created with this connection as its owner and
        /// its status events are wired to this instance.
        /// </summary>
        public DatabaseConnection(ConnectionPoolInstance<TConnection> ConnectionPool, string connectionString, bool isCleanupAllowed)
        {
            _ConnectionPool = ConnectionPool;
            // Database name extracted from the connection string; used in the worker thread name.
            DataSource = ConnectionPoolImplementation.ExtractDatabaseName(connectionString);
            IsStopping = false;
            _IsAvailableCallback = false;
            EventQueue = new PriorityQueue<EventQueueItem>();
            _ConnectionHandle = new ConnectionHandle<TConnection>(this, connectionString);
            _ConnectionHandle.ConnectionStatusChanged += ConnectionStatusChanged;
            _ConnectionHandle.FirstConnectAttemptFailed += FirstConnectAttemptFailed;
            IsCleanupAllowed = isCleanupAllowed;
        }

        #endregion //Construction

        #region Callback support

        /// <summary>
        /// Raised only from MakeAvailable and MakeUnavailable, on transitions of
        /// _IsAvailableCallback.
        /// </summary>
        public event EventHandler Available;
        public event EventHandler Unavailable;

        /// <summary>
        ///     Starts timing how long the connection has been unused. A timer that is already running is restarted.
        /// </summary>
        private void startLastUsedTimer()
        {
	        // Cancels any running timer first, so at most one idle timer is tracked in
	        // LastUsedTimerReference.
	        using (CLogTrace.FwFunctionEntry(ConnectionPool.TraceActivity, this))
	        {
	            if (LastUsedTimerReference != null)
	            {
	                cynotor.ng.logtrace.FwTrace(TraceActivity, "stopping already running last used timer");

                    cynotor.ng.timersv2.Cancel(ref LastUsedTimerReference);
	            }

	            // The delay is 60 * 1000 * 5 = 300000, the five minutes the comment gives; the
	            // callback target is this and the client reference null, which ITimers.Expired
	            // ignores.
	            cynotor.ng.logtrace.FwTrace(TraceActivity, "starting last used timer");

                // Use 5 minutes as max time we can leave a connection unused before it's cleaned up.
	            cynotor.ng.timersv2.Start((60u*1000u*5u), this, null, out LastUsedTimerReference);
	        }
        }

        /// <summary>
        /// Does nothing when no timer is tracked; called on claim, on becoming unavailable and from
        /// Stop.
        /// </summary>
        private void stopLastUsedTimer()
        {
	        using (CLogTrace.FwFunctionEntry(ConnectionPool.TraceActivity, this))
	        {
	            if (LastUsedTimerReference != null)
	            {
	                cynotor.ng.logtrace.FwTrace(TraceActivity, "stopping last used timer");

                    cynotor.ng.timersv2.Cancel(ref LastUsedTimerReference);
	            }
	        }
        }

        /// <summary>
        /// Re-evaluates IsAvailable after any state change; the helpers compare with
        /// _IsAvailableCallback, so repeated calls with an unchanged state raise no events.
        /// </summary>
        private void CheckAvailable()
        {
            if (IsAvailable)
            {
                MakeAvailable();
            }
            else
            {
                MakeUnavailable();
            }
        }

        /// <summary>
        /// The flag is set before the event is raised, so a handler that re-enters CheckAvailable
        /// sees the new state and does not fire Available again.
        /// </summary>
        private void MakeAvailable()
        {
            if (!_IsAvailableCallback)
            {
	            using (CLogTrace.FwFunctionEntry(ConnectionPool.TraceActivity, this))
	            {
	                _IsAvailableCallback = true;
	                if (Available != null)
	                {
	                    Available(this, EventArgs.Empty);
	                }

	                // No idle timer is started once stopping, since the connection is going away
	                // anyway.
	                if (IsCleanupAllowed && !IsStopping)
	                {
                        // Connectio is available. Start timing how long time it's been unused
	                    startLastUsedTimer();
	                }
	            }
            }
        }

        /// <summary>
        /// The idle timer is stopped here even while stopping; Stop also cancels it afterwards.
        /// </summary>
        private void MakeUnavailable()
        {
            if (_IsAvailableCallback)
            {
	            using (CLogTrace.FwFunctionEntry(ConnectionPool.TraceActivity, this))
	            {
	                _IsAvailableCallback = false;
	                if (Unavailable != null)
	                {
	                    Unavailable(this, EventArgs.Empty);
	                }

	                // An unavailable connection is busy or down, not idle, so idle timing is
	                // suspended.
	                if (IsCleanupAllowed)
	                {
                        // Connectio is not available. Stop timing how long time it's been unused
	                    stopLastUsedTimer();
	                }
	            }
            }
        }
        #endregion //Callback support

        #region Execution

        /// <summary>
        /// Set only through SetHangingQuery.
        /// </summary>
        public bool IsHanging { get; private set; }
        /// <summary>
        /// Copied from every status event, including ones where the connected state did not change.
        /// </summary>
        public string LastConnectionError { get; private set; }

        /// <summary>
        /// Under the shared synchronization lock, starts the handle so it begins connecting, then
        /// launches the thread running EventLoop, named after DataSource.
        /// </summary>
        public void Start()
        {
            lock (cynotor.ng.synchronization)
            {
	            using (CLogTrace.FwFunctionEntry(ConnectionPool.TraceActivity, this))
	            {
	                // Start connection handle to create connection
	                _ConnectionHandle.Start();

	                // Start main thread
	                cynotor.ng.threadpool.StartThread(string.Format("DatabaseConnection[{0}]", DataSource),
	                                              delegate { EventLoop(); });
	            }
            }
        }

        /// <summary>
        /// Guarded by IsStopping, so only the first call acts. The order matters: IsStopping makes
        /// IsAvailable false so Unavailable fires, then STOPHANDLE wakes the loop. The loop exits
        /// only once no transaction is current and the handle is available or the queue is empty.
        /// </summary>
        public void Stop()
        {
	        using (CLogTrace.FwFunctionEntry(ConnectionPool.TraceActivity, this))
	        {
	            if (!IsStopping)
	            {
	                IsStopping = true;
	                CheckAvailable();

                    cynotor.ng.logtrace.FwTrace(TraceActivity, "Setting STOP wait handle");

	                // Wakes EventLoop so it rechecks its exit condition even if no other event
	                // arrives.
	                WaitHandles[STOPHANDLE].Set();

	                stopLastUsedTimer();
	            }
	        }
        }

        /// <summary>
        /// Passes the new string to the handle; whether that reconnects is up to the handle.
        /// Availability is then rechecked.
        /// </summary>
        public void UpdateConnectionString(string newConnectionString)
        {
	        using (CLogTrace.FwFunctionEntry(ConnectionPool.TraceActivity, this))
	        {
	            _ConnectionHandle.ConnectionString = newConnectionString;
	            CheckAvailable();
	        }
        }

        /// <summary>
        /// Returns false if already claimed, else marks the connection claimed and stops idle
        /// timing.
        /// </summary>
        public bool Claim()
        {
	        using (CLogTrace.FwFunctionEntry(ConnectionPool.TraceActivity, this))
	        {
	            if (!IsClaimed)
	            {
	                IsClaimed = true;
	                CheckAvailable();

	                if (IsCleanupAllowed)
	                {
                        // Claim off connection. Stop timing how long it's been unused
	                    stopLastUsedTimer();
	                }

	                return true;
	            }

	            // Already claimed: the caller did not get the connection.
	            return false;
	        }
        }

        /// <summary>
        /// Runs under the shared lock and acts only when claimed. It restarts idle timing when
        /// cleanup is allowed, whether or not the connection is currently available. Called from
        /// QueryCompleted, TransactionEnded and on reconnect.
        /// </summary>
        public void Release()
        {
            lock (cynotor.ng.synchronization)
            {
	            using (CLogTrace.FwFunctionEntry(ConnectionPool.TraceActivity, this))
	            {
	                if (IsClaimed)
	                {
	                    IsClaimed = false;
	                    CheckAvailable();

	                    // The timer is restarted here even if CheckAvailable just started it;
	                    // startLastUsedTimer cancels the first one.
	                    if (IsCleanupAllowed)
	                    {
                            // Release connection. Start timing how long it's been unused
	                        startLastUsedTimer();
	                    }
	                }
	            }
            }
        }

        /// <summary>
        /// EventLoop passes false, so its own forced reconnects do not make the pool check every
        /// sibling connection.
        /// </summary>
        public void Reconnect(bool CheckOtherConnections)
        {
	        using (CLogTrace.FwFunctionEntry(ConnectionPool.TraceActivity, this))
	        {
	            _ConnectionHandle.Reconnect();
	            CheckAvailable();
	            if (CheckOtherConnections)
	            {
	                _ConnectionPool.CheckConnections();
	            }
	        }
        }

        public void CheckOtherConnections()
        {
	        using (CLogTrace.FwFunctionEntry(ConnectionPool.TraceActivity, this))
	        {
	            _ConnectionPool.CheckConnections();
	        }
        }


        /// <summary>
        /// Records the message on every event but acts only on a real change of connected state.
        /// </summary>
        private void ConnectionStatusChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            LastConnectionError = e.Message;
            if (e.Connected == e.OldConnected)
            {
                return;
            }

	        using (CLogTrace.FwFunctionEntry(ConnectionPool.TraceActivity, this))
	        {
	            cynotor.ng.logtrace.FwTraceFunctionParameter(ConnectionPool.TraceActivity, "Connected", e.Connected);

	            // On loss, the session lock timeout is unknown, so the flags are reset to make the
	            // next DB2 query resend its setting.
	            if (!e.Connected)
	            {
	                // Connection is now down
	                LockTimeoutDisabled = false;
	                EnforceLockTimeout = true;

	                // Cancel current transaction if one exists
	                if (CurrentTransaction != null && !CurrentTransaction.RetryStart)
	                {
	                    // A transaction marked RetryStart is kept so its start can be retried
	                    // after reconnect; any other is invalidated and torn down.
	                    CurrentTransaction.Invalid = true;

                        cynotor.ng.logtrace.FwTrace(ConnectionPool.TraceActivity, "Connection lost while Transaction was active.");

	                    // Because a transaction was running it may have been other items in the event queue that are
	                    // waiting for the transaction. Go through the queue and cancel these requests
	                    while (EventQueue.Count > 0 && CurrentTransaction != null)
	                    {
	                        // Drains the queue only while a transaction is current; tearing it
	                        // down below makes CurrentTransaction null and stops the drain. Queued
	                        // queries are failed because they may depend on the lost transaction.
	                        EventQueueItem Item = EventQueue.Dequeue();
	                        switch (Item.Type)
	                        {
	                            case EventQueueItem.EEventQueueType.TransactionCommit:
	                            case EventQueueItem.EEventQueueType.TransactionRollback:
	                                if ((TransactionInstance) Item.SystemReference == CurrentTransaction)
	                                {
	                                    // Cancel the transaction
	                                    CurrentTransaction.TransactionEnded -= TransactionEnded;
	                                    CurrentTransaction.Dispose();
	                                    TransactionStarted = false;

	                                    CurrentTransactions.Dequeue();
	                                }
	                                else
	                                {
	                                    // A commit or rollback for another transaction breaks the
	                                    // one-transaction-at-a-time rule and is reported by
	                                    // exception.
	                                    throw new ArgumentException(
		                                    string.Format(
			                                    "Received Commit/Rollback for the wrong transaction (is {0}, should be {1})",
			                                    sender.GetHashCode(), CurrentTransaction != null ? CurrentTransaction.GetHashCode() : -1));
	                                }
	                                break;
	                            case EventQueueItem.EEventQueueType.QueryExecute:
	                                ((QueryInstance) Item.SystemReference).FailedToStart(
	                                                                                        "Connection was lost during the transaction",
	                                                                                        null);
	                                break;
	                        }
	                    }

	                    // No commit or rollback for the lost transaction was queued, so it is torn
	                    // down here instead.
	                    if (CurrentTransaction != null)
	                    {
	                        // Cancel the transaction
	                        CurrentTransaction.TransactionEnded -= TransactionEnded;
	                        CurrentTransaction.Dispose();
	                        TransactionStarted = false;

	                        CurrentTransactions.Dequeue();
	                    }
	                }
	            }
	            else
	            {
	                // Connection is now up
	                FirstConnectionAttemptFailed = false;
	                CheckConnectionQueryExecuted = false;

	                // On reconnect, a pending transaction has RetryStart cleared. Otherwise, if
	                // the connection is available, a claimed connection is released.
	                if (CurrentTransaction != null)
	                {
	                    CurrentTransaction.RetryStart = false;
	                }
	                else if (IsAvailable)
	                {
	                    // On the very first connect with cleanup allowed, HasBeenConnected is
	                    // still false here, so IsAvailable was false and this is skipped; the
	                    // CheckAvailable at the end then sees the new state.
	                    Release();
	                }

	                // Kick the event loop into action again
                    cynotor.ng.logtrace.FwTrace(TraceActivity, "Setting CONNECT wait handle");
	                // Wakes EventLoop, including the inner wait in the queue loop that holds items
	                // while the connection is down.
	                WaitHandles[CONNECTHANDLE].Set();

	                HasBeenConnected = true;

	                // The database is reachable, reset status.
	                _ConnectionPool.SetDatabaseDown(false);
	            }

	            // Runs for both up and down transitions so listeners and the idle timer follow the
	            // new state.
	            CheckAvailable();
	        }
        }

        /// <summary>
        /// Sets FirstConnectionAttemptFailed and wakes EventLoop, so items waiting for a connection
        /// are handed to their handlers instead of blocking forever.
        /// </summary>
        private void FirstConnectAttemptFailed(object sender, ConnectionStatusChangedEventArgs e)
        {
	        using (CLogTrace.FwFunctionEntry(ConnectionPool.TraceActivity, this))
	        {
	            FirstConnectionAttemptFailed = true;

                // Kick the event loop into action again
                cynotor.ng.logtrace.FwTrace(TraceActivity, "Setting CONNECT wait handle");
                WaitHandles[CONNECTHANDLE].Set();
	        }
        }

        /// <summary>
        ///     Event queue
        /// </summary>
        private class EventQueueItem
        {
            /// <summary>
            /// Transaction items reference a TransactionInstance; QueryExecute items reference a
            /// QueryInstance.
            /// </summary>
            public enum EEventQueueType
            {
                TransactionStart,
                TransactionCommit,
                TransactionRollback,
                QueryExecute
            }

            /// <summary>
            /// Incremented before each handling, so the first attempt passes 1 to
            /// DoStartTransaction or Execute; it is kept across retries.
            /// </summary>
            public int TryCount;
            public EEventQueueType Type;
            /// <summary>
            /// Cast back to the instance type chosen by Type.
            /// </summary>
            public object SystemReference;
            /// <summary>
            /// Set by HandleEventQueueItem. When true, EventLoop enqueues the same item again at
            /// PRIOHIGH.
            /// </summary>
            public bool Retry;

            public EventQueueItem(EEventQueueType type, object systemReference)
            {
                TryCount = 0;
                Type = type;
                SystemReference = systemReference;
                Retry = false;
            }
        }

        /// <summary>
        ///     Event loop for the driver, monitors if something has hapened that needs handling
        /// </summary>
        private void EventLoop()
        {
            // Example of the exit check: stopping with a queued item, a down handle and no
            // transaction keeps the loop alive so the item can still be handled. With an empty
            // queue it exits.
            while (true)
            {
                if (IsStopping
                    && (_ConnectionHandle.IsAvailable || EventQueue.Count == 0)
                    && CurrentTransaction == null)
                {
                    break;
                }

                // Under the lock, forces a reconnect when the connection is missing or not open,
                // then refreshes availability before sleeping.
                lock (cynotor.ng.synchronization)
                {
                    // In some cases (where the connection establishment fails without raising an exception)
                    // there is no event indicating that the connection is down. In these cases we force
                    // a re-connect.

                    if (DbConnection == null || DbConnection.State != ConnectionState.Open)
                    {
	                    using (CLogTrace.FwFunctionEntry(ConnectionPool.TraceActivity, this))
	                    {
	                        cynotor.ng.logtrace.FwTrace(ConnectionPool.TraceActivity,
	                                          "Reconnecting because connection is null or state is not open.");
	                        Reconnect(false);
	                    }
                    }

                    // Catches state changes made without an event.
                    CheckAvailable();
                }

                // Wait for something to happen
                int signaled = WaitHandle.WaitAny(WaitHandles);

                // Resets only the handle that fired; the others stay set and wake the next WaitAny
                // at once.
                WaitHandles[signaled].Reset();

                lock (cynotor.ng.synchronization)
                {
                    // Whatever woke the loop, a handle that is not available is asked to reconnect
                    // before work continues.
                    if (!_ConnectionHandle.IsAvailable)
                    {
	                    using (CLogTrace.FwFunctionEntry(ConnectionPool.TraceActivity, this))
	                    {
	                        cynotor.ng.logtrace.FwTrace(ConnectionPool.TraceActivity,
	                                          "Reconnecting because connection handle is not available.");
	                        Reconnect(false);
	                    }
                    }
                }

                // Only the queue signal processes items; stop and connect signals just loop back
                // to the exit check and the reconnect check.
                if (signaled == QUEUEHANDLE)
                {
                    // Handle items in event queue
                    while (EventQueue.Count > 0)
                    {
                        // Read under the lock. Items are held while the connection is down unless
                        // the first connect attempt has failed.
                        bool wait;
                        lock (cynotor.ng.synchronization)
                            wait = !_ConnectionHandle.IsAvailable && !FirstConnectionAttemptFailed;

                        // Blocks until stop or connect. After a stop wakes it, the items are still
                        // dequeued and handled.
                        if (wait)
                        {
                            // Connection not up, wait for reconnect or shutdown event to arrive
                            ManualResetEvent[] wh = new ManualResetEvent[]
                                                    {
                                                        WaitHandles[STOPHANDLE],
                                                        WaitHandles[CONNECTHANDLE]
                                                    };
                            int reconnect = WaitHandle.WaitAny(wh);
                            // wh holds the same event objects as WaitHandles, so this resets the
                            // shared handle that fired.
                            wh[reconnect].Reset();
                        }

                        // The count is checked again under the lock because
                        // ConnectionStatusChanged or SetHangingQuery may have emptied the queue
                        // since the while test.
                        EventQueueItem Item = null;
                        lock (cynotor.ng.synchronization)
                        {
                            if (EventQueue.Count > 0)
                            {
                                Item = EventQueue.Dequeue();
                            }
                        }

                        // Items are handled outside the lock, since handling may block on the
                        // database.
                        if (Item != null)
                        {
                            HandleEventQueueItem(Item);
                            // A retried item is re-enqueued without setting QUEUEHANDLE; the
                            // enclosing while loop still picks it up because the count is
                            // non-zero.
                            if (Item.Retry)
                            {
                                // Retry with high priority
                                EventQueue.Enqueue(PRIOHIGH, Item);
                            }
                        }
                    }

                    // Runs after the queue is drained. The flag is cleared so the next round waits
                    // for a connection again.
                    if (FirstConnectionAttemptFailed)
                    {
                        FirstConnectionAttemptFailed = false;

                        lock (cynotor.ng.synchronization)
                        {
	                        using (CLogTrace.FwFunctionEntry(ConnectionPool.TraceActivity, this))
	                        {
	                            // Stop this connection if cleanup is allowed.
	                            // Otherwise cleanup won't be allowed. Callers must not use this connection.
	                            if (IsCleanupAllowed)
	                            {
	                                // With cleanup allowed, the pool stops this connection;
	                                // otherwise it stays in place and the database is just marked
	                                // down.
	                                _ConnectionPool.StopConnection(this);
	                            }
	                            // Tells the pool the database is unreachable; a later successful
	                            // connect clears this in ConnectionStatusChanged.
	                            _ConnectionPool.SetDatabaseDown(true);
	                            continue;
	                        }
                        }
                    }
                }
            }

            // Reached only through the exit check. Shutdown runs under the shared lock.
            lock (cynotor.ng.synchronization)
            {
                // Connection is about to shut down.
                // Release all resources and handles used

                using (CLogTrace.FwFunctionEntry(ConnectionPool.TraceActivity, this))
                {

                    cynotor.ng.logtrace.FwTrace(ConnectionPool.TraceActivity, "EventLoop completed. Cleaning up and stopping DB Connection.");

                    // Handles are nulled after disposal, and the null check skips any slot already
                    // cleared.
                    for (int i = 0; i < WaitHandles.Length; i++)
                    {
                        // release all wait handles
                        if (WaitHandles[i] != null)
                        {
                            WaitHandles[i].Dispose();
                            WaitHandles[i] = null;
                        }
                    }

                    // Unhooked before the handle is stopped, so status events raised while it
                    // stops no longer reach this object.
                    _ConnectionHandle.ConnectionStatusChanged -= ConnectionStatusChanged;
                    _ConnectionHandle.FirstConnectAttemptFailed -= FirstConnectAttemptFailed;

                    _ConnectionHandle.Stop();
                    return;
                }
            }
        }

        #region Event queue

        /// <summary>
        ///     Handles event queue items
        /// </summary>
        /// <param name="Item"></param>
        private void HandleEventQueueItem(EventQueueItem Item)
        {
            // Counted before dispatch; see TryCount.
            Item.TryCount++;

            switch (Item.Type)
            {
                case EventQueueItem.EEventQueueType.TransactionStart:
                    // Ended or invalidated transactions are dropped without starting, and Retry is
                    // set false so they are not re-enqueued.
                    TransactionInstance transaction = (TransactionInstance) Item.SystemReference;

                    if (transaction.Ended || transaction.Invalid)
                    {
                        Item.Retry = false;
                    }
                    else
                    {
                        lock (cynotor.ng.synchronization)
                        {
                            // Set before DoStartTransaction so CurrentTransaction is non-null
                            // during and after the start, letting a connection loss invalidate it.
                            TransactionStarted = true;
                        }
                        // DoStartTransaction's result decides whether the start item is queued
                        // again.
                        Item.Retry = transaction.DoStartTransaction(Item.TryCount);
                    }
                    break;
                // Commit and rollback never set Retry, so it keeps its constructed false and they
                // run once.
                case EventQueueItem.EEventQueueType.TransactionCommit:
                    ((TransactionInstance) Item.SystemReference).DoCommit();
                    break;
                case EventQueueItem.EEventQueueType.TransactionRollback:
                    ((TransactionInstance) Item.SystemReference).DoRollback();
                    break;
                // HandleQuery returns true only when the query should be queued again.
                case EventQueueItem.EEventQueueType.QueryExecute:
                    Item.Retry = HandleQuery((QueryInstance) Item.SystemReference, Item.TryCount);
                    break;
            }
        }

        /// <summary>
        ///     Returns true if the operation failed temporarily and should be retried
        /// </summary>
        /// <param name="Query"></param>
        /// <param name="TryCount"></param>
        /// <returns></returns>
        private bool HandleQuery(QueryInstance Query, int TryCount)
        {
            // A query tied to a transaction runs only if that transaction started and is still
            // valid. Failures are reported to the query and not retried. An ended transaction is
            // treated as a caller error and throws, which leaves HandleEventQueueItem and the
            // event loop thread.
            if (Query.Transaction != null)
            {
                // The transaction must be started when we get here, otherwise no query should be sent
                if (!Query.Transaction.Started)
                {
                    Query.FailedToStart(String.Format("Transaction start failed: {0}",
                                                      Query.Transaction.ErrorDescription),
                                        Query.Transaction.SqlState);
                    return false;
                }
                if (Query.Transaction.Invalid)
                {
                    Query.FailedToStart("The transaction for the current query is no longer valid.",
                                        null);
                    return false;
                }
                if (Query.Transaction.Ended)
                {
                    throw new QueryException(Query,
                                             "The transaction for the current query was already ended. This indicates a programming error in your application flow. (The query was started after the transaction was ended but before the callback was received.)");
                }
            }

            // Used only in the trace below, to show whether this query changed the session lock
            // timeout.
            bool ChangedForThisQuery = false;

            // If we are running DB2 we need to set the lock timeout before sending the query
            // The reason this is here and not in a higher level is to protect standard queries that are started after this query.
            // There's no guarantee that queries on a connection are called back in the same order as they are received, so we must make sure that
            // the lock timeout is set appropriately on the connection before we send the query.
            if (Query.ConnectionPool.DatabaseType == DatabaseType.DB2)
            {
                // Example: fresh connection, so LockTimeoutDisabled is false and
                // EnforceLockTimeout true. A normal query skips this branch, sends "wait" in the
                // next one, and leaves both flags false; a later normal query sends nothing; a
                // query with DisableLockTimeout then sends "not wait" here.
                if (Query.DisableLockTimeout && (!LockTimeoutDisabled || EnforceLockTimeout))
                {
                    // The internal statement runs in the query's transaction, with the query as
                    // its client reference, so InternalQueryTimeout can find and fail the query.
                    InternalNonQuery IQuery = new InternalNonQuery(
                                                                   ConnectionPool,
                                                                   Query.Transaction,
                                                                   this,
                                                                   Query,
                                                                   "set current lock timeout not wait",
                                                                   null,
                                                                   5);
                    // Execute reports whether the internal statement finished, and Result whether
                    // it succeeded.
                    bool Complete = IQuery.Execute(TryCount);
                    if (!IQuery.Result)
                    {
                        // If the statement finished but failed, the internal query is failed and
                        // EnforceLockTimeout forces a resend; true is returned so the user query
                        // is queued again. If it did not finish, the user query itself is failed
                        // and not retried.
                        if (Complete)
                        {
                            EnforceLockTimeout = true;
                            IQuery.FailedToStart(String.Format("Failed to disable lock timeout: {0}",
                                                               IQuery.FailDescription), null);
                        }
                        else
                        {
                            Query.FailedToStart(String.Format("Failed to disable lock timeout: {0}",
                                                              IQuery.FailDescription), null);
                        }
                        // Returns Complete for both cases described above.
                        return Complete;
                    }
                    ChangedForThisQuery = true;
                    LockTimeoutDisabled = true;
                    EnforceLockTimeout = false;
                }

                // Mirror of the branch above for queries that keep the lock timeout. After the
                // first branch succeeds, LockTimeoutDisabled is true but DisableLockTimeout blocks
                // this one, so at most one statement is sent per query.
                if (!Query.DisableLockTimeout
                    && (LockTimeoutDisabled || EnforceLockTimeout))
                {
                    InternalNonQuery IQuery = new InternalNonQuery(
                                                                   ConnectionPool,
                                                                   Query.Transaction,
                                                                   this,
                                                                   Query,
                                                                   "set current lock timeout wait",
                                                                   null,
                                                                   5);
                    bool Complete = IQuery.Execute(TryCount);
                    if (!IQuery.Result)
                    {
                        if (Complete)
                        {
                            IQuery.FailedToStart(String.Format("Failed to enable lock timeout: {0}",
                                                               IQuery.FailDescription), null);
                            EnforceLockTimeout = true;
                        }
                        else
                        {
                            Query.FailedToStart(String.Format("Failed to enable lock timeout: {0}",
                                                              IQuery.FailDescription), null);
                        }
                        return Complete;
                    }
                    // Success here records that the session now waits on locks and needs no forced
                    // resend.
                    ChangedForThisQuery = true;
                    LockTimeoutDisabled = false;
                    EnforceLockTimeout = false;
                }

                // Trace of the lock timeout state after both branches.
                lock (cynotor.ng.synchronization)
                {
                    using (CLogTrace.FwFunctionEntry(TraceActivity, this))
                    {
                        cynotor.ng.logtrace.FwTrace(TraceActivity,
                                          "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}] LockTimeoutDisabled[{4}] ChangedForThisQuery[{5}]",
                                          ConnectionPool.Name,
                                          GetHashCode(),
                                          (CurrentTransaction == null
                                               ? string.Empty
                                               : String.Format("Transaction[{0}] ", CurrentTransaction.GetHashCode())),
                                          Query.GetHashCode(),
                                          LockTimeoutDisabled,
                                          ChangedForThisQuery);
                    }
                }
            }

            // A query not cancelled runs now. Its Execute result is passed back as the retry
            // decision.
            if (!Query.Cancelled)
            {
                bool FailedTemporarily = Query.Execute(TryCount);
                if (Query.QueryDuration != null)
                {
                    // Duration is reported to the pool only when the query measured one.
                    _ConnectionPool.SetQueryDuration((int) Query.QueryDuration);
                }
                return FailedTemporarily;
            }

            // A cancelled query never runs, but its connection still has to be given back, so
            // QueryCompleted is called directly.
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(TraceActivity, this))
                {
                    cynotor.ng.logtrace.FwTrace(TraceActivity,
                                      "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]",
                                      ConnectionPool.Name,
                                      GetHashCode(),
                                      (CurrentTransaction == null
                                           ? string.Empty
                                           : String.Format("Transaction[{0}] ", CurrentTransaction.GetHashCode())),
                                      Query.GetHashCode());

                    cynotor.ng.logtrace.FwTrace(TraceActivity, "Query was cancelled before it could be started. Call QueryCompleted immediately to release the connection.");

                    // If we have cancelled the query we need to release the connection
                    QueryCompleted();
                }
            }
            // A cancelled query is never retried.
            return false;
        }

        /// <summary>
        /// Records the hanging state. When CallbackOtherQueries is true, queued items are failed
        /// with CONNBUSY until the queue is empty or a rollback has been handled.
        /// </summary>
        public void SetHangingQuery(bool IsHanging, bool CallbackOtherQueries)
        {
            this.IsHanging = IsHanging;

            // Call back all the remaining items in the queue and notify them that the sql is hanging because another query is hogging the connection.
            while (CallbackOtherQueries && EventQueue.Count > 0)
            {
	            using (CLogTrace.FwFunctionEntry(TraceActivity, this))
	            {
	                EventQueueItem Item = EventQueue.Dequeue();
	                switch (Item.Type)
	                {
	                    // Both continue and break in this switch go on to the next queued item;
	                    // only the rollback case ends the loop, by clearing CallbackOtherQueries.
	                    case EventQueueItem.EEventQueueType.TransactionStart:
	                        ((TransactionInstance) Item.SystemReference).Cancel(null);
	                        continue;
	                    // A commit's stop listener, if any, is told the commit could not start,
	                    // then the transaction is cancelled.
	                    case EventQueueItem.EEventQueueType.TransactionCommit:
	                        TransactionInstance instanceCommit = (TransactionInstance) Item.SystemReference;
	                        if (instanceCommit.ITransactionStop != null)
	                        {
	                            cynotor.ng.logtrace.FwTrace(TraceActivity,
	                                              "ConnectionPool[{0}] Connection[{1}] Transaction[{2}]",
	                                              ConnectionPool.Name,
	                                              GetHashCode(),
	                                              instanceCommit.GetHashCode());
	                            instanceCommit.ITransactionStop.ITransactionStopFailed(instanceCommit,
	                                                                                   instanceCommit.ClientReference,
	                                                                                   "Commit failed to start because the connection is still busy.",
	                                                                                   "CONNBUSY");
	                        }
	                        instanceCommit.Cancel(null);
	                        continue;
	                    // A rollback's cancel listener, if any, is told the rollback could not
	                    // start, then the transaction is cancelled.
	                    case EventQueueItem.EEventQueueType.TransactionRollback:
	                        TransactionInstance instanceRollback = (TransactionInstance) Item.SystemReference;
	                        if (instanceRollback.ITransactionCancel != null)
	                        {
	                            cynotor.ng.logtrace.FwTrace(TraceActivity,
	                                              "ConnectionPool[{0}] Connection[{1}] Transaction[{2}]",
	                                              ConnectionPool.Name,
	                                              GetHashCode(),
	                                              instanceRollback.GetHashCode());
	                            instanceRollback.ITransactionCancel.ITransactionCancelFailed(instanceRollback,
	                                                                                         instanceRollback.
	                                                                                             ClientReference,
	                                                                                         "Rollback failed to start because the connection is still busy.",
	                                                                                         "CONNBUSY");
	                        }
	                        instanceRollback.Cancel(null);
	                        // Items after the first rollback stay queued.
	                        CallbackOtherQueries = false;
	                        break;
	                    // Queued queries are failed with CONNBUSY and removed.
	                    case EventQueueItem.EEventQueueType.QueryExecute:
	                        ((QueryInstance) Item.SystemReference).FailedToStart(
	                                                                             "Query failed to start because the connection is still busy.",
	                                                                             "CONNBUSY");
	                        break;
	                }
	            }
            }
        }


        /// <summary>
        ///     Fails and cancels the query for which an internal query timed out
        /// </summary>
        /// <param name="InternalQuery"></param>
        /// <param name="Message"></param>
        /// <param name="SqlState"></param>
        public void InternalQueryTimeout(InternalNonQuery InternalQuery, string Message, string SqlState)
        {
	        using (CLogTrace.FwFunctionEntry(TraceActivity, this))
	        {
	            // Acts only when the internal statement was issued for a user query, which is
	            // failed and then cancelled.
	            if (InternalQuery.ClientReference is QueryInstance)
	            {
	                // The query we issued to check if we can set the lock timeout failed.
	                QueryInstance Query = (QueryInstance) InternalQuery.ClientReference;
	                Query.FailedToStart(Message, SqlState);
	                Query.Cancel();
	            }
	        }
        }

        /// <summary>
        /// Enqueues at normal priority and then wakes EventLoop through QUEUEHANDLE. The item is in
        /// the queue before the signal, so the loop finds it when it wakes.
        /// </summary>
        private void QueueItem(EventQueueItem Item)
        {
            EventQueue.Enqueue(PRIONORMAL, Item);

            WaitHandles[QUEUEHANDLE].Set();
            cynotor.ng.logtrace.FwTrace(TraceActivity, "Setting QUEUE wait handle");
        }

        #endregion //Event queue

        /// <summary>
        ///     Execute a query
        /// </summary>
        /// <param name="Query"></param>
        public void Query(QueryInstance Query)
        {
            // Counted in the pool statistics when queued, whether or not the query later runs.
            _ConnectionPool.Statistics.NrOfQueries++;
            QueueItem(new EventQueueItem(EventQueueItem.EEventQueueType.QueryExecute, Query));
        }

        /// <summary>
        ///     Start a transaction.
        /// </summary>
        /// <param name="Transaction"></param>
        public void StartTransaction(TransactionInstance Transaction)
        {
            // Hooks TransactionEnded and adds the transaction to CurrentTransactions, which makes
            // IsAvailable false, before its start item is queued.
            Transaction.TransactionEnded += TransactionEnded;

            CurrentTransactions.Enqueue(Transaction);
            QueueItem(new EventQueueItem(EventQueueItem.EEventQueueType.TransactionStart, Transaction));
        }

        public void EndTransaction(TransactionInstance Transaction, bool Commit)
        {
            // Commit and rollback go through the same queue as queries, so they are handled by the
            // loop thread in queue order.
            QueueItem(new EventQueueItem((Commit ? EventQueueItem.EEventQueueType.TransactionCommit : EventQueueItem.EEventQueueType.TransactionRollback), Transaction));
        }

        /// <summary>
        ///     Notifies the database connection that the query has completed so it's possible to release
        ///     the connection (if no transaction is active)
        /// </summary>
        public void QueryCompleted()
        {
            // Inside a transaction the connection stays held until TransactionEnded releases it.
            if (CurrentTransaction == null)
            {
                Release();
            }
        }

        private void TransactionEnded(object sender, EventArgs e)
        {
	        using (CLogTrace.FwFunctionEntry(TraceActivity, this))
	        {
	            // Only the head transaction may end. Its handler is unhooked and it is disposed
	            // before being dequeued. Peek throws InvalidOperationException if no transaction
	            // is queued.
	            if (sender == CurrentTransactions.Peek())
	            {
	                TransactionInstance transaction = (TransactionInstance) sender;
	                transaction.TransactionEnded -= TransactionEnded;
	                transaction.Dispose();

	                TransactionStarted = false;
	                CurrentTransactions.Dequeue();

	                // If the handle deferred a reconnect until the transaction ended, that
	                // reconnect runs now instead of the release.
	                if (_ConnectionHandle.WaitingForReconnect)
	                {
	                    _ConnectionHandle.Reconnect();
	                }
	                else
	                {
	                    Release();
	                }
	                // The transaction is gone, so the connection may become available again.
	                CheckAvailable();
	            }
	            else
	            {
	                // An end event from a transaction that is not the head is reported by
	                // exception.
	                throw new ArgumentException(
		                string.Format(
			                "Received TransactionEnded for the wrong transaction (is {0}, should be {1})",
			                sender.GetHashCode(), CurrentTransaction != null ? CurrentTransaction.GetHashCode() : -1));
	            }
	        }
        }

        #endregion //Execution

        /// <summary>
        /// Called when five idle minutes pass without the timer being cancelled.
        /// </summary>
        void ITimers.Expired(object SystemReference, object ClientReference)
        {
	        using (CLogTrace.FwFunctionEntry(TraceActivity, this))
	        {
            	// The timer has fired, so the reference is cleared and stopLastUsedTimer will not
            	// cancel it again.
            	LastUsedTimerReference = null;

	            // With cleanup allowed, the pool stops this connection.
	            if (IsCleanupAllowed)
	            {
	                cynotor.ng.logtrace.FwTrace(TraceActivity, "Connection has not been used for 5 minutes. Time to clean up.");
	                _ConnectionPool.StopConnection(this);
	            }
	            else
	            {
	                // Without cleanup the timer should not have been started, so the event is
	                // reported through the guard.
	                cynotor.ng.guard.SendMailToProgrammer(
	                                                  "Last used timer expired for a connection[{0}] on which clean up is NOT allowed",
	                                                  GetHashCode());
	            }
	        }
        }
    }
}
