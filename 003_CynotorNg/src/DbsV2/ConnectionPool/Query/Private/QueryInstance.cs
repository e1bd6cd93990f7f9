/*
 * Base class for one database query run on a pooled connection, with optional transaction,
 * parameters and array binding. Start either hands the query to its connection or reports failure
 * on a separate thread. Subclasses implement Execute and CancelQuery. They build the command with
 * PrepareCommand, finish with QueryResult and DisposeCommand, and use HandleException and SendFcr
 * on errors. The stopwatch started in PrepareCommand is read in QueryResult to fill QueryDuration.
 * When the timeout timer fires, Expired marks the connection hanging, reports a USERTIMEOUT
 * failure and cancels the query.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Cynotor.Ng.DbsV2.ConnectionPool.Transaction.Private;
using Cynotor.Ng.DbsV2.ConnectionPool.Private;
using Cynotor.Ng.Fcr;
using Cynotor.Ng.LogTrace;
using Activity = Cynotor.Ng.LogTrace.Activity;

namespace Cynotor.Ng.DbsV2.ConnectionPool.Query.Private
{
    /// <summary>
    /// QueryInstance
    /// </summary>
    internal abstract class QueryInstance : Cynotor.Ng.TimersV2.ITimers
    {
        #region FIELDS
        /// <summary>
        /// May be null when no connection could be assigned; Start then fails the query, and the
        /// trace calls fall back to Activity.Database.
        /// </summary>
        internal readonly IDatabaseConnection DatabaseConnection;
        internal readonly object ClientReference;
        protected readonly string CommandText;
        protected readonly IEnumerable<ParameterBinding> Parameters;
        /// <summary>
        /// When set, PrepareCommand sets the command's array bind count through reflection and
        /// requires every parameter's ArrayLength to equal it.
        /// </summary>
        protected readonly int? ArrayBindCount;
        protected readonly int CommandTimeout;
        internal readonly bool DisableLockTimeout;
        internal readonly TransactionInstance Transaction;
        internal readonly IConnectionPoolInstance ConnectionPool;

        /// <summary>
        /// Started by startStopwatch or PrepareCommand and stopped and cleared by QueryResult; null
        /// means there is no duration to record.
        /// </summary>
        private Stopwatch Stopwatch = null;
        protected IDbCommand Command = null;
        /// <summary>
        /// True only when PrepareCommand began its own transaction (SolidDB with no client
        /// transaction), so that DisposeCommand commits and disposes it.
        /// </summary>
        private bool TransactionCreatedForQuery = false;
        /// <summary>
        /// Cleared by Expired when the timer fires and cancelled by QueryResult if still set, so a
        /// fired timer is never cancelled a second time.
        /// </summary>
        private object SystemReferenceTimeoutTimer = null;
        #endregion

        private string MyHashValue;

        internal abstract bool Execute(int TryCount);
        /// <summary>
        /// Stays null until QueryResult stops a running stopwatch; it then holds whole
        /// milliseconds.
        /// </summary>
        internal int? QueryDuration { get; private set; }
        /// <summary>
        /// Read by SendFcr; SendFcrOnError changes it.
        /// </summary>
        internal bool ShouldSendFcr = true;
        /// <summary>
        /// Set by Cancel before the subclass's CancelQuery runs, whether or not a connection is
        /// assigned.
        /// </summary>
        internal bool Cancelled { get; private set; }

        protected abstract void QueryFailedCallback(string Message, string SqlState = null);

        /// <summary>
        /// CommandTimeout is copied to IDbCommand.CommandTimeout, which ADO.NET measures in
        /// seconds.
        /// </summary>
        internal QueryInstance(IConnectionPoolInstance ConnectionPool, TransactionInstance Transaction, IDatabaseConnection DatabaseConnection, object ClientReference, string CommandText = null, IEnumerable<ParameterBinding> Parameters = null, int CommandTimeout = 30, bool DisableLockTimeout = false, int? ArrayBindCount = null)
        {
            this.ConnectionPool = ConnectionPool;
            this.Transaction = Transaction;
            this.DatabaseConnection = DatabaseConnection;
            this.ClientReference = ClientReference;
            this.CommandText = CommandText;
            this.Parameters = Parameters;
            this.CommandTimeout = CommandTimeout;
            this.DisableLockTimeout = DisableLockTimeout;

            this.MyHashValue = this.GetHashCode().ToString();
            this.QueryDuration = null;
            TransactionCreatedForQuery = false;
            this.ArrayBindCount = ArrayBindCount;
        }

        /// <summary>
        /// Start a query if there was no connection OR start a query using the existing connection
        /// </summary>
        /// <param name="Error">If this or the connection has an error then we cannot start this query. Fail now</param>
        internal void Start(string Error = null)
        {
            using (CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Activity.Database : DatabaseConnection.TraceActivity, this))
            {
                // If this query does not have a database connection assigned (yet) then we start the query failed thread
                // Probably because there were no available connections left at the time we created this query
                if (DatabaseConnection == null)
                {
                    // The failure callback runs on its own thread and Start returns at once; Error
                    // may be null, in which case no message is passed.
                    cynotor.ng.threadpool.StartThread("QueryFailed", () => { QueryFailedCallback(Error); });
                    return;
                }
                // If the database connection had a problem (Hanging/Error/etc) then start the query failed thread and do not use this database connection
                else if (DatabaseConnection.IsHanging)
                {
                    // The connection is not used; the failure carries SQL state CONNBUSY.
                    cynotor.ng.threadpool.StartThread("QueryFailed", () => { QueryFailedCallback("Query could not be started because of a USERTIMEOUT in a previous query.", "CONNBUSY"); });
                    return;
                }

                cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), this.Transaction == null ? string.Empty : string.Format("Transaction[{0}] ", this.Transaction.GetHashCode()), this.GetHashCode());
                // From here the connection takes over running the query.
                DatabaseConnection.Query(this);
            }
        }

        internal void Cancel()
        {
			using (CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Activity.Database : DatabaseConnection.TraceActivity, this))
			{
                if (DatabaseConnection != null)
                {
					cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), this.Transaction == null ? string.Empty : string.Format("Transaction[{0}] ", this.Transaction.GetHashCode()), this.GetHashCode());
                }
                this.Cancelled = true;
                CancelQuery();
			}
        }

        protected abstract void CancelQuery();

        internal void FailedToStart(string Message, string SqlState = null)
        {
			// Unlike Start, the failure callback runs synchronously on the calling thread, under
			// the global synchronization lock.
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Activity.Database : DatabaseConnection.TraceActivity, this))
				{
                    if (DatabaseConnection != null)
                    {
					    cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), this.Transaction == null ? string.Empty : string.Format("Transaction[{0}] ", this.Transaction.GetHashCode()), this.GetHashCode());
                    }
                    this.QueryFailedCallback(Message, SqlState);
				}
			}
        }

        internal void SendFcrOnError(bool Enable)
        {
			using (CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Activity.Database : DatabaseConnection.TraceActivity, this))
			{
                if (DatabaseConnection != null)
                {
					cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), this.Transaction == null ? string.Empty : string.Format("Transaction[{0}] ", this.Transaction.GetHashCode()), this.GetHashCode());
                }
                ShouldSendFcr = Enable;
			}
        }

        /// <summary>
        /// Lets a subclass time a query without PrepareCommand; calling it again replaces any
        /// running stopwatch.
        /// </summary>
        protected void startStopwatch()
        {
            this.Stopwatch = Stopwatch.StartNew();
        }

        protected IDbCommand PrepareCommand()
        {
            // Timing starts before validation, so QueryDuration includes building the command and
            // binding parameters.
            this.Stopwatch = Stopwatch.StartNew();

            if (DatabaseConnection == null)
            {
                throw new Exception("DatabaseConnection is null");
            }
            if (DatabaseConnection.DbConnection == null)
            {
                throw new Exception("DatabaseConnection.DbConnection is null");
            }

            // Kept in the Command field so DisposeCommand can cancel and dispose it later.
            Command = DatabaseConnection.DbConnection.CreateCommand();
            Command.CommandText = CommandText;
            // PostgreSQL (psqlODBC) has no DB2 isolation clause: a trailing WITH UR is dropped there.
            if (DatabaseConnection.DbConnection is System.Data.Odbc.OdbcConnection odbc && odbc.Driver.StartsWith("psqlodbc"))
                Command.CommandText = System.Text.RegularExpressions.Regex.Replace(CommandText, @"\s+WITH\s+UR\s*$", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (Transaction != null)
            {
                // The transaction must be started, not ended and not invalid. HandleException
                // marks it invalid on a retryable error, so later queries in that transaction
                // throw here.
                if (Transaction.Invalid || !Transaction.Started || Transaction.Ended)
                {
                    throw new Exception("Transaction for this query is not valid");
                }

                Command.Transaction = Transaction.DbTransaction;
            }
            else if (DatabaseConnection.ConnectionPool.DatabaseType == DatabaseType.SolidDB)
            {
                // The flag must be set with the transaction so DisposeCommand commits it; without
                // it the transaction would be left open.
                this.TransactionCreatedForQuery = true;
                Command.Transaction = DatabaseConnection.DbConnection.BeginTransaction(IsolationLevel.ReadCommitted);
            }
            else
            {
                Command.Transaction = null;
            }
            Command.CommandTimeout = this.CommandTimeout;

            // Add parameters to the query
            if (Parameters != null)
            {
                // When the provider cannot expose an array bind count property, the command is
                // rejected rather than sent with single values.
                if (this.ArrayBindCount != null)
                {
                    PropertyInfo SetArrayBindCount;
                    if (this.ConnectionPool.GetArrayBindCountProperty(Command, out SetArrayBindCount))
                    {
                        SetArrayBindCount.SetValue(Command, this.ArrayBindCount.Value, null);
                    }
                    else
                    {
                        throw new Exception("Bind parameter arrays to a command is not supported on this connection type");
                    }
                }

                // Index is kept only for the error messages below.
                for (int Index = 0; Index < Parameters.Count(); Index++)
                {
                    ParameterBinding Parameter = Parameters.ElementAt(Index);
                    try
                    {
                        IDataParameter NewDataParameter = Command.CreateParameter();
                        NewDataParameter.ParameterName = Parameter.Name;
                        NewDataParameter.DbType = Parameter.Type;
                        if (Parameter.Precision != null)
                        {
                            ((IDbDataParameter)NewDataParameter).Precision = Parameter.Precision.Value;
                        }
                        if (Parameter.Scale != null)
                        {
                            ((IDbDataParameter)NewDataParameter).Scale = Parameter.Scale.Value;
                        }
                        // The stored value is cast to string, so a non-string value throws
                        // InvalidCastException, which the catch below rewraps. Decryption runs
                        // under the global lock, and a null result is bound as DBNull.
                        if (Parameter.Encrypted)
                        {
                            lock (cynotor.ng.synchronization)
                            {
                                object DecryptedValue = null;
                                if (Parameter.DecriptionKey == null)
                                {
                                    DecryptedValue = cynotor.ng.encryption.aes.Decrypt((string)Parameter.Value);
                                }
                                else
                                {
                                    DecryptedValue =
                                        cynotor.ng.encryption.aes.Decrypt((string)Parameter.Value, Parameter.DecriptionKey);
                                }
                                NewDataParameter.Value = DecryptedValue ?? DBNull.Value;
                            }
                        }
                        else
                        {
                            // ADO.NET providers need DBNull.Value, not null, to send SQL NULL.
                            NewDataParameter.Value = Parameter.Value ?? DBNull.Value;
                        }

                        // If we are using parameter arrays then make sure this parameter has the same number of values as the array
                        if (this.ArrayBindCount != null)
                        {
                            // Example: with ArrayBindCount 3, a parameter whose ArrayLength is 2
                            // or null throws, reporting its index, name, value type, expected 3
                            // and received 2.
                            if (Parameter.ArrayLength == null || Parameter.ArrayLength != this.ArrayBindCount)
                            {
                                string ValueType = Parameter.Value == null ? "<NULL>" : Parameter.Value.GetType().Name;
                                throw new Exception(string.Format("Index: {0}. Name: {1}. Type: {2}. Expected number of values: {3}. Received: {4}", Index, Parameter.Name ?? "N/A", ValueType, this.ArrayBindCount, Parameter.ArrayLength));
                            }
                        }

                        // If we have a different number of parameter array values for this parameter then set the array length appropriately
                        if (this.ArrayBindCount == null && Parameter.ArrayLength != null)
                        {
                            PropertyInfo SetArrayLength;
                            if (this.ConnectionPool.GetArrayLengthProperty(NewDataParameter, out SetArrayLength))
                            {
                                SetArrayLength.SetValue(NewDataParameter, Parameter.ArrayLength.Value, null);
                            }
                            else
                            {
                                throw new Exception("Binding parameter arrays is not supported on this connection type");
                            }
                        }
                        
                        Command.Parameters.Add(NewDataParameter);
                    }
                    catch (InvalidCastException e)
                    {
                        string ValueType = Parameter.Value == null ? "<NULL>" : Parameter.Value.GetType().Name;
                        // Only cast errors are rewrapped, adding index, name, actual value type
                        // and expected DbType, with the original kept as inner exception; other
                        // exceptions pass through unchanged.
                        throw new InvalidCastException(string.Format("Index: {0}. Name: {1}. Type: {2}. Expected Type: {3}.", Index, Parameter.Name ?? "N/A", ValueType, Parameter.Type.ToString()), e);
                    }
                }
            }

            return Command;
        }

        /// <summary>
        /// The command is cancelled first and any error from that is ignored. A transaction this
        /// query began is committed before the command is disposed, and disposed only after it.
        /// </summary>
        protected void DisposeCommand()
        {
            if (Command != null)
            {
                try
                {
                    Command.Cancel();
                }
                catch
                {
                }
                // Read before Dispose, because the command's Transaction is no longer usable
                // afterwards.
                IDbTransaction IDBTransaction = TransactionCreatedForQuery ? Command.Transaction : null;
                if (IDBTransaction != null)
                {
                    IDBTransaction.Commit();
                }
                Command.Dispose();
                lock (cynotor.ng.synchronization)
                {
                    // Cleared under the global lock, as other threads may read Command.
                    Command = null;
                }
                if (IDBTransaction != null)
                {
                    IDBTransaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Ends a query: records the duration, clears the connection's hanging flag and cancels a
        /// pending timeout timer.
        /// </summary>
        protected void QueryResult()
        {
			var TraceActivity = (DatabaseConnection == null ? Activity.Database : DatabaseConnection.TraceActivity);
            using (CLogTrace.FwFunctionEntry(TraceActivity, this))
            {
                if (DatabaseConnection != null)
                {
				    cynotor.ng.logtrace.FwTrace(TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), this.Transaction == null ? string.Empty : string.Format("Transaction[{0}] ", this.Transaction.GetHashCode()), this.GetHashCode());
                }
				
                if(Stopwatch != null)
                {
                    this.Stopwatch.Stop();
                    // Example: a stopwatch showing 1500 ms gives QueryDuration 1500.
                    this.QueryDuration = (int) this.Stopwatch.ElapsedMilliseconds;
                    this.Stopwatch = null;
                }
                if (DatabaseConnection != null)
                {
                    DatabaseConnection.SetHangingQuery(false, false);
                }
				if (SystemReferenceTimeoutTimer != null)
				{
                    cynotor.ng.timersv2.Cancel(ref SystemReferenceTimeoutTimer);
				}
            }
        }

        /// <summary>
        /// CheckException classifies the error into SqlState, Reconnect and RetryQuery, with
        /// TryCount passed through. Reconnect takes precedence, so a retry's transaction handling
        /// runs only when no reconnect is needed. RetryQuery is returned for the caller to act on.
        /// </summary>
        protected void HandleException(Exception e, int TryCount, out string SqlState, out bool RetryQuery)
        {
			bool Reconnect = false;
			ConnectionPoolImplementation.CheckException(this.DatabaseConnection.TraceActivity, e, TryCount, out SqlState, out Reconnect, out RetryQuery, true);

			if (Reconnect)
			{
				using (CLogTrace.FwFunctionEntry(this.DatabaseConnection.TraceActivity, this))
				{
                    cynotor.ng.logtrace.FwTrace(this.DatabaseConnection.TraceActivity, "Reconnecting because we encountered an exception that requires it.");
					// The DatabaseConnection should be added to the HangingConnections list
					this.DatabaseConnection.Reconnect(true);
				}
			}
			else if (RetryQuery)
			{
				using (CLogTrace.FwFunctionEntry(this.DatabaseConnection.TraceActivity, this))
				{
					if (this.Transaction != null)
					{
						// The transaction is ended on this connection and marked invalid, so
						// PrepareCommand rejects any later query that uses it.
						DatabaseConnection.EndTransaction(this.Transaction, false);
						this.Transaction.SetInvalid();
					}
                    cynotor.ng.logtrace.FwTrace(this.DatabaseConnection.TraceActivity, "Checking other connections because we encountered an exception that requires it.");
					DatabaseConnection.CheckOtherConnections();
				}
			}
        }

        protected void SendFcr(Exception e, string SqlState)
        {
            // Nothing is reported when reporting is disabled or the SQL state is HY008.
            if (ShouldSendFcr && SqlState != "HY008")
            {
                // Pool name and data source are key fields; SQL state, message and statement are
                // plain fields added only when present.
                StatusMessage Message = new StatusMessage(StatusInterfaceData.EErrorType.eRepeating, StatusInterfaceData.EError.eErrorDbsError);
                if (this.ConnectionPool != null)
                {
                    Message.AddKeyField(StatusInterfaceData.EField.eFieldDbsPoolName, this.ConnectionPool.Name);
                }
                if (DatabaseConnection != null)
                {
                    Message.AddKeyField(StatusInterfaceData.EField.eFieldDbsAlias, DatabaseConnection.DataSource);
                }
                if (!string.IsNullOrEmpty(SqlState))
                {
                    Message.AddField(StatusInterfaceData.EField.eFieldDbsError, SqlState);
                }
                // Uses the innermost exception's message with trailing CR and LF removed.
                Message.AddField(StatusInterfaceData.EField.eFieldDbsProblemDescription, e.GetBaseException().Message.TrimEnd('\r','\n'));
                if (!string.IsNullOrEmpty(CommandText))
                {
                    Message.AddField(StatusInterfaceData.EField.eFieldDbsStatement, CommandText);
                }
                cynotor.ng.fcr.Send(Message);
            }
        }
        /// <summary>
        /// Query timer
        /// </summary>
        /// <param name="systemReference"></param>
        /// <param name="clientReference"></param>
        public virtual void Expired(object systemReference, object clientReference)
        {
			var TraceActivity = (this.DatabaseConnection == null ? Activity.Database : this.DatabaseConnection.TraceActivity);
            using (CLogTrace.FwFunctionEntry(TraceActivity, this))
            {
                SystemReferenceTimeoutTimer = null;

                if (DatabaseConnection != null)
                {
                    cynotor.ng.logtrace.FwTrace(TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", this.DatabaseConnection.ConnectionPool.Name, this.DatabaseConnection.GetHashCode(), this.Transaction == null ? string.Empty : string.Format("Transaction[{0}] ", this.Transaction.GetHashCode()), this.GetHashCode());
                }

                if (DatabaseConnection != null)
                {
                    // Set hanging flag on connection, preventing it from being used for other queries in the pool
                    DatabaseConnection.SetHangingQuery(true, false);
                }

                cynotor.ng.logtrace.FwTrace(TraceActivity, "Cancelling query because the CommandTimeout passed and the database did not notice this.");
                // The client gets the USERTIMEOUT failure before Cancel sets Cancelled and runs
                // CancelQuery.
                QueryFailedCallback("Query was cancelled because the CommandTimeout passed and the database did not notice this.", "USERTIMEOUT");
                this.Cancel();
            }
        }
    }

}
