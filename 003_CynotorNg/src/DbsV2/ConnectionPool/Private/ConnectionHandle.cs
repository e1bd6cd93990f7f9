/*
 * Keeps one database connection open on a background thread and reopens it when asked or after a
 * failure. Start launches ConnectionHandleThread. Each pass calls CheckConnection, updates
 * IsConnected, which raises ConnectionStatusChanged, and then blocks on WaitHandle. Reconnect,
 * Stop and the ConnectionString setter wake the thread by setting WaitHandle. While disconnected,
 * the thread retries every 5 seconds, and FirstConnectAttemptFailed is raised only for the first
 * attempt of a run. Shared state is changed under a lock on cynotor.ng.synchronization, and the
 * thread closes the connection and disposes WaitHandle itself once Stop has been called.
 */
using System;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Fcr;
using Cynotor.Ng.Synchronization1;
using Cynotor.Ng.ThreadPool;
using Cynotor.Ng.TimersV2;

namespace Cynotor.Ng.DbsV2.ConnectionPool.Private
{
    internal class ConnectionHandle<TConnection> : IConnectionHandle, ITimers
        where TConnection : System.Data.IDbConnection, new()
    {
        private readonly DatabaseConnection<TConnection> DatabaseConnection;

        /// <summary>
        /// Backing field for IsConnected. Assign through the property so that every change raises
        /// ConnectionStatusChanged.
        /// </summary>
        private bool _IsConnected;
        /// <summary>
        /// Manual-reset signal that wakes the worker thread. It is set to null after the thread
        /// disposes it at shutdown, which is why Stop and Reconnect check it for null.
        /// </summary>
        private System.Threading.ManualResetEvent WaitHandle;
        private bool IsStopping;
        private string LastConnectionError;
        private string _ConnectionString;
        private object SystemReferenceTimer;
        /// <summary>
        /// Counts passes since the last successful wait. The value 1 marks the first attempt, the
        /// only one that raises FirstConnectAttemptFailed.
        /// </summary>
        private int ConnectionAttempts;

        public System.Data.IDbConnection DbConnection { get; private set; }

        public event EventHandler<ConnectionStatusChangedEventArgs> ConnectionStatusChanged;
        public event EventHandler<ConnectionStatusChangedEventArgs> FirstConnectAttemptFailed;

        /// <summary>
        /// True only when the last check connected, no reconnect is pending, Stop has not been
        /// called and the driver reports the connection as Open.
        /// </summary>
        public bool IsAvailable { get { return IsConnected && !MustReconnect && !IsStopping && DbConnection != null && DbConnection.State == System.Data.ConnectionState.Open; } }
        public bool FirstReconnectFailed { get; private set; }

        public bool IsConnected
        {
            get { return _IsConnected; }
            private set
            {
                // The event is raised while the lock is held, so handlers run inside the lock. It
                // is raised on every assignment, including when the value does not change.
                lock (cynotor.ng.synchronization)
                {
                    var OldConnected = _IsConnected;
                    _IsConnected = value;
                    FireStatusChangedEvent(_IsConnected, OldConnected);
                }
            }
        }

        public bool MustReconnect { get; private set; }
        public bool? ConnectFailed { get; private set; }
        public bool WaitingForReconnect { get; private set; }
        public string ConnectionString
        {
            get { return _ConnectionString; }
            // Any assignment requests a reconnect, even one with an unchanged value. While the
            // connection has a current transaction, only WaitingForReconnect is set and the
            // connection is left alone.
            set
            {
                if (_ConnectionString != value)
                {
                    _ConnectionString = value;
                }
                if (DatabaseConnection.CurrentTransaction != null)
                    WaitingForReconnect = true;
                else
                    Reconnect();
            }
        }

        internal ConnectionHandle(DatabaseConnection<TConnection> DatabaseConnection, string ConnectionString)
        {
            this.DatabaseConnection = DatabaseConnection;
            WaitHandle = new System.Threading.ManualResetEvent(false);
            IsStopping = false;
            // Starts with MustReconnect true so the thread's first CheckConnection opens a
            // connection. A null ConnectFailed means no attempt has finished yet.
            MustReconnect = true;
            ConnectFailed = null;
            _ConnectionString = ConnectionString;
        }

        public void Start()
        {
            using (CLogTrace.FwFunctionEntry(DatabaseConnection.TraceActivity, DatabaseConnection))
            {
                cynotor.ng.threadpool.StartThread(string.Format("DatabaseConnectionHandle[{0}]", DatabaseConnection.DataSource), () => { ConnectionHandleThread(); });
            }
        }
        /// <summary>
        /// Can be called more than once, because the IsStopping guard means only the first call
        /// signals the thread and cancels the timer. The connection itself is closed later by the
        /// worker thread.
        /// </summary>
        public void Stop()
        {
            using (CLogTrace.FwFunctionEntry(DatabaseConnection.TraceActivity, DatabaseConnection))
            {
                if (!IsStopping)
                {
                    IsStopping = true;
                    if (WaitHandle != null) WaitHandle.Set();
                    if (SystemReferenceTimer != null) cynotor.ng.timersv2.Cancel(ref SystemReferenceTimer);
                }
            }
        }
        /// <summary>
        /// Only raises the flag and wakes the thread. The next CheckConnection sees MustReconnect
        /// and replaces the connection.
        /// </summary>
        public void Reconnect()
        {
            MustReconnect = true;
            if (WaitHandle != null) WaitHandle.Set();
        }

        private void ConnectionHandleThread()
        {
            while (!IsStopping)
            {
                // Reset comes before the check, so a Reconnect or Stop that arrives during
                // CheckConnection leaves the handle set and the following WaitOne returns at once.
                WaitHandle.Reset();
                ConnectionAttempts++;
                var NewConnected = CheckConnection();
                lock (cynotor.ng.synchronization)
                {
                    // Example: the first attempt fails with ConnectionAttempts at 1 and the event
                    // fires; the retry 5 seconds later runs with the count at 2 and stays silent.
                    // After a connected wait, the count is reset to 0, so the next pass is a first
                    // attempt again.
                    if (ConnectionAttempts == 1 && !NewConnected)
                    {
                        using (CLogTrace.FwFunctionEntry(DatabaseConnection.TraceActivity, DatabaseConnection))
                        {
                            if (FirstConnectAttemptFailed != null)
                                FirstConnectAttemptFailed(this, new ConnectionStatusChangedEventArgs(DatabaseConnection, this, false, IsConnected, LastConnectionError));
                        }
                    }
                    IsConnected = NewConnected;
                    // Cleared even after a failed attempt. A retry still happens because a
                    // connection that is not Open fails CheckConnection's first condition.
                    MustReconnect = false;
                }
                if (IsConnected && !IsStopping)
                {
                    // While connected, the thread sleeps until Reconnect or Stop signals the
                    // handle.
                    WaitHandle.WaitOne();
                    ConnectionAttempts = 0;
                }
                else if (!IsConnected)
                {
                    WaitHandle.WaitOne(5000);
                }
            }
            // The property is set to null under the lock before closing, so IsAvailable readers
            // see no connection rather than one being torn down. Errors from Close are ignored so
            // that Dispose still runs.
            if (DbConnection != null)
            {
                var dbConn = DbConnection;
                lock (cynotor.ng.synchronization) { DbConnection = null; }
                try
                {
                    dbConn.Close();
                }
                catch { }
                dbConn.Dispose();
            }
            lock (cynotor.ng.synchronization)
            {
                if (WaitHandle != null)
                {
                    WaitHandle.Dispose();
                    WaitHandle = null;
                }
            }
        }
        private void FireStatusChangedEvent(bool IsConnected, bool OldConnected)
        {
            // A trace entry is opened only when the state actually changes. The event itself is
            // raised either way.
            using (IsConnected == OldConnected ? null : CLogTrace.FwFunctionEntry(DatabaseConnection.TraceActivity, null))
            {
                if (ConnectionStatusChanged != null)
                    ConnectionStatusChanged(this, new ConnectionStatusChangedEventArgs(DatabaseConnection, this, IsConnected, OldConnected, LastConnectionError));
            }
        }

        /// <summary>
        /// Does nothing when the connection is open and no reconnect is requested. Otherwise it
        /// drops any old connection, opens a new TConnection with the current ConnectionString and
        /// sends a status message with the outcome.
        /// </summary>
        private bool CheckConnection()
        {
            if (DbConnection == null || DbConnection.State != System.Data.ConnectionState.Open || MustReconnect)
            {
                if (DbConnection == null)
                    IsConnected = false;
                else
                {
                    IsConnected = false;
                    try
                    {
                        DbConnection.Close();
                    }
                    catch { }
                    DbConnection.Dispose();
                    DbConnection = default(TConnection);
                }
                Exception InnerException = null;
                // A failed Open leaves DbConnection non-null but not Open. The next call then
                // closes and disposes it before creating another.
                try
                {
                    DbConnection = new TConnection();
                    DbConnection.ConnectionString = ConnectionString;
                    DbConnection.Open();
                    ConnectFailed = false;
                    MustReconnect = false;
                    LastConnectionError = null;
                }
                catch (Exception e)
                {
                    ConnectFailed = true;
                    InnerException = e;
                }
                lock (cynotor.ng.synchronization)
                {
                    if (SystemReferenceTimer != null) cynotor.ng.timersv2.Cancel(ref SystemReferenceTimer);
                    // The message starts as an OK report and is switched to an error only when
                    // Open threw, so a message is sent for every reconnect attempt, successful or
                    // not.
                    var message = new StatusMessage(StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorDbsConnection);
                    message.AddKeyField(StatusInterfaceData.EField.eFieldDbsAlias, DatabaseConnection.DataSource);
                    if (InnerException != null)
                    {
                        string NextMessage = InnerException.GetAllMessages();
                        // Comparing with LastConnectionError limits the trace entry, and the final
                        // CheckException argument, to a failure message that differs from the
                        // previous one. The same error repeated on each retry is therefore traced
                        // once.
                        using (NextMessage == LastConnectionError ? null : CLogTrace.FwFunctionEntry(DatabaseConnection.TraceActivity, DatabaseConnection))
                        {
                            MustReconnect = true;
                            string Error;
                            bool Repeat, DatabaseDown;
                            ConnectionPoolImplementation.CheckException(DatabaseConnection.TraceActivity, InnerException, 0, out Error, out Repeat, out DatabaseDown, NextMessage != LastConnectionError);
                            message.ErrorType = StatusInterfaceData.EErrorType.eError;
                            message.AddField(StatusInterfaceData.EField.eFieldDbsError, Error);
                            message.AddField(StatusInterfaceData.EField.eFieldDbsProblemDescription, LastConnectionError);
                            LastConnectionError = NextMessage;
                        }
                    }
                    cynotor.ng.fcr.Send(message);
                }
            }
            return DbConnection != null && DbConnection.State == System.Data.ConnectionState.Open;
        }

        /// <summary>
        /// Clears the timer reference, then acts only while the first attempt is still in progress.
        /// It raises the first-attempt failure with a timeout message and marks the handle
        /// disconnected.
        /// </summary>
        void ITimers.Expired(object systemReference, object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(DatabaseConnection.TraceActivity, DatabaseConnection))
            {
                SystemReferenceTimer = null;
                if (ConnectionAttempts == 1)
                {
                    using (CLogTrace.FwFunctionEntry(DatabaseConnection.TraceActivity, DatabaseConnection))
                    {
                        // Raising the count to 2 stops the worker thread from raising
                        // FirstConnectAttemptFailed a second time when the attempt finally
                        // returns.
                        ConnectionAttempts++;
                        LastConnectionError = "[USERTIMEOUT] Connection attempt timed out";
                        if (FirstConnectAttemptFailed != null)
                            FirstConnectAttemptFailed(this, new ConnectionStatusChangedEventArgs(DatabaseConnection, this, false, IsConnected, LastConnectionError));
                        IsConnected = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Immutable payload for both events. It carries the new and previous connected state plus the
    /// last connection error text.
    /// </summary>
    internal class ConnectionStatusChangedEventArgs : EventArgs
    {
        public readonly IDatabaseConnection DatabaseConnection;
        public readonly IConnectionHandle ConnectionHandle;
        public readonly bool Connected;
        public readonly bool OldConnected;
        public readonly string Message;

        internal ConnectionStatusChangedEventArgs(IDatabaseConnection DatabaseConnection, IConnectionHandle ConnectionHandle, bool Connected, bool OldConnected, string Message)
        {
            this.DatabaseConnection = DatabaseConnection;
            this.ConnectionHandle = ConnectionHandle;
            this.Connected = Connected;
            this.OldConnected = OldConnected;
            this.Message = Message;
        }
    }
}
