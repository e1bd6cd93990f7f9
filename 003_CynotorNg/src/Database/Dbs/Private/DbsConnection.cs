using System;
using System.Data;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Threading;

using Cynotor.Ng.Fcr;
using Cynotor.Ng.LogTrace;
using Activity = Cynotor.Ng.LogTrace.Activity;
using Cynotor.Ng.Synchronization1;

namespace Cynotor.Ng.Database.Dbs.Private
{
	/// <summary>
	///	Encapsulates a database connection and command thread to perform queries and handles exceptions
	/// such as connection drops/server shutdowns.
	/// A typical connection cycle:
	///		ChangeState: Null -->Idle
	///		
	///		ngsdlibtest database --> DbsMain<TConnectionType>::CreateConnection()
	///				> ConnectionPool.InitializeConnection()
	///				> DbsConnection.Start()
	///					> ChangeState: Null-->> Idle
	///				> Pool Status changed: 0
	///		
	///		ngsdlibtest database --> DbsMain<TConnectionType>::CreateConnection()
	///				> ConnectionPool.InitializeConnection()
	///				> DbsConnection.Start()
	///					> ChangeState: Null-->> Idle
	///				> Pool Status changed: 0
	///		
	///		ngsdlibtest database --> DbsQuery<DbsSelectQueryDefinition> mDbsSelectQuery10=CreateQuery<DbsSelectQueryDefinition>()
	///
	///		mDbsSelectQuery10 SQL:select tabbedMsisdn from mdn where tabbedMsisdn in (?,?) --> DbsQuery<DbsSelectQueryDefinition>::ExecuteSelect()
	///					> ConnectionPool.ClaimConnection()
	///					> DbsConnection.Claim()
	///						> ChangeState: Idle-->> Claimed
	///					> DbsQuery.TransmitSqlDefinition()
	///					> DbsConnection.StartQuery()
	///						> ChangeState: Claimed--> Executing
	///					> DbsQuery.ProcessResults()
	///					> DbsConnection.ReleaseConnection()
	///						> DbsQuery.Dispose()
	///						> ChangeState: Executing-->> Idle
	///					> ConnectionPool.ReleaseConnection()
	///	
	/// </summary>
	/// <typeparam name="TConnection">
	///	Must be a type for a valid connection.
	/// </typeparam>
	internal sealed class DbsConnection<TConnection> : IDbsConnection where TConnection: System.Data.IDbConnection, new()
	{
		/// <summary>
		/// The db-specific connection string used to open the connection.
		/// </summary>
		private readonly string ConnectionString;

		/// <summary>
		/// The state before the connection failed, restored once it is reconnected.
		/// </summary>
		private EDbsConnectionState PreviousState;

		/// <summary>
		/// A pointer back to our pool, so we can remove ourselves.
		/// </summary>
		private DbsConnectionPool<TConnection> ConnectionPool
		{
			get;
			set;
		}

		/// <summary>
		/// Gets a valid IDbConnection interface to the underlying database type.
		/// </summary>
		public System.Data.IDbConnection DbConnection
		{
			get;
			private set;
		}

		/// <summary>
		/// Used by the query queued thread to wait for a new query.
		/// </summary>
		private ManualResetEvent QueryQueuedEvent
		{
			get;
			set;
		}

		/// <summary>
		/// A Worker thread that handles connecting and query executing for this connection.
		/// </summary>
		private Thread QueryThread
		{
			get;
			set;
		}

		/// <summary>
		/// The current state of the connection.
		/// </summary>
		private EDbsConnectionState State
		{
			get;
			set;
		}

		/// <summary>
		/// Reference to a DbsQuery object that is submitted when a query needs to be begun.
		/// </summary>
		public DbsQuery QueryToExecute
		{
			get;
			private set;
		}

		/// <summary>
		/// When true, the connection should remove the query object from the list and release its reference.
		/// </summary>
		private bool AutoDestroyQuery
		{
			get;
			set;
		}
		/// <summary>
		/// The last error for this connection, set at any point a handler for a database exception is not possible.
		/// </summary>
		private string LastError
		{
			get;
			set;
		}

		/// <summary>
		/// Storage of the SQL state for the last database exception that occurred.
		/// </summary>
		private string LastErrorCode
		{
			get;
			set;
		}

		/// <summary>
		/// Copy of the transaction to store in case of connection drops for cleanup.
		/// </summary>
		private IDbTransaction Transaction
		{
			get;
			set;
		}

		/// <summary>
		/// True if the connection needs to be nuked and reestablished.
		/// </summary>
		public bool ReconnectRequired
		{
			get;
			set;
		}

		/// <summary>
		/// Signalled when the connection is stopping, ending any connection attempts.
		/// </summary>
		ManualResetEvent StopEvent
		{
			get;
			set;
		}
		/// <summary>
		///	Parsed database name (from the connection string).
		/// </summary>
		public string DataSource
		{
			get;
			private set;
		}

		/// <summary>
		/// A list of queries that are marked for auto deletion when they are done executing. Used to clean up AutoDestroy queries when the connection fails or is destroyed.
		/// </summary>
		public List<DbsQuery> AutoDestroyQueries
		{
			get;
			private set;
		}
		
		/// <summary>
		/// True/false if the connection is available.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				// Any state other than Broken, Closed and Connecting counts as connected. That
				// includes Executing and Fetching, not only Open.
				return DbConnection != null && DbConnection.State != ConnectionState.Broken && DbConnection.State != ConnectionState.Closed && DbConnection.State != ConnectionState.Connecting;
			}
		}


		/// <summary>
		/// Check to see if the current database API is indicating a reconnect is necessary.
		/// </summary>
		/// <param name="ex">The db exception that was just raised.</param>
		public void CheckReconnect(DbException ex)
		{
			ReconnectRequired = Dbs.ShouldReconnect(ex);
		}


		/// <summary>
		/// Sets offline the database connection, and establishes a dummyquery in order to test connectivity.
		/// The DbConnection must be reestablised (because a reconnect is required) before the next Claim operation
		/// will succeed. 
		/// </summary>
		/// <param name="Query">Current DbsQuery reference with the framework.</param>
		public void Reconnect(DbsQuery Query)
		{
			//Need to execute a query with no results to test reconnectivity and reconnect.
			using (CLogTrace.FwFunctionEntry(Activity.Database, this))
			{
				DbsQueryDummyQuery DummyQuery = new DbsQueryDummyQuery(this, Query.Transaction);

				// Within a transaction the test query is queued on the transaction, so it runs in
				// order after the transaction's earlier queries. It is not started on the
				// connection directly.
				if (Query.Transaction != null)
				{				
					Query.Transaction.AddQuery(DummyQuery);
					return;
				}

				StartQuery(DummyQuery);		
			}
		}


		internal delegate void ConnectionStateChangedHandler(DbsConnection<TConnection> Connection, EDbsConnectionState OldState, EDbsConnectionState NewState);
		internal event ConnectionStateChangedHandler OnConnectionStateChanged;
		/// <summary>
		///	Handles changing states and raising the state changed event.
		/// </summary>
		/// <param name="NewState">
		///	The new state.
		/// </param>
		private void ChangeState(EDbsConnectionState NewState)
		{
			lock (cynotor.ng.synchronization)
			{
				// Setting the same state again raises no event.
				if (State != NewState)
				{
					using (CLogTrace.FwFunctionEntry(Activity.Database, this))
					{
						cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "OldState", State);
						cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "NewState", NewState);
						EDbsConnectionState OldState = State;
						State = NewState;
						if (OnConnectionStateChanged != null)
						{
							OnConnectionStateChanged(this, OldState, NewState);

							//Connection is no longer usable by its master pool.
							//Clean up the event to prevent memory leaks.
							if (NewState == EDbsConnectionState.eStopped)
							{
								OnConnectionStateChanged = null;
							}
						}
					}
				}
			}
		}
		/// <summary>
		///	Constructor
		/// </summary>
		/// <param name="DataSource">
		///	Db data source to connect to.
		/// </param>
		/// <param name="Username">
		///	Valid Db username for DataSource.
		/// </param>
		/// <param name="Password">
		///	Db Password for DataSource.
		/// </param>
		public DbsConnection(DbsConnectionPool<TConnection> ConnectionPool, string DataSource, string Username, string Password) :
			this(ConnectionPool, GetConnectionString(typeof(TConnection), DataSource, Username, Password))
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="ConnectionString">
		/// A db-specific connection string.
		/// </param>
		public DbsConnection(DbsConnectionPool<TConnection> ConnectionPool, string ConnectionString)
		{
			this.ConnectionPool = ConnectionPool;
			QueryQueuedEvent = new ManualResetEvent(false);

			this.ConnectionString = ConnectionString;
			
			DataSource = Dbs.ExtractDatabaseName(ConnectionString);

			// The worker thread is created here but runs only after Start.
			QueryThread = new Thread(QueryThreadFunc);
			QueryThread.Name = string.Format("DbThread<{0}>", DataSource);
			StopEvent = new ManualResetEvent(false);
			State = EDbsConnectionState.eNull;
			LastError = string.Empty;
			LastErrorCode = string.Empty;
			ReconnectRequired = false;

			AutoDestroyQueries = new List<DbsQuery>();
		}


		/// <summary>
		/// Claims the connection for query processing.
		/// </summary>
		/// <returns></returns>
		public bool Claim()
		{
			// Only an idle connection can be claimed. Any other state returns false, and the pool
			// is expected to try another connection.
			if (State == EDbsConnectionState.eIdle)
			{
				ChangeState(EDbsConnectionState.eClaimed);
				return true;
			}
			return false;
		}


		/// <summary>
		/// Destroys an autodestroy query reference and removes it from the AutoDestroyQueries list.
		/// </summary>
		/// <param name="Query">The query to destroy.</param>
		/// <returns>Count of queries in the auto destroy list.</returns>
		public int DestroyQuery(DbsQuery Query)
		{
			if (AutoDestroyQueries.Contains(Query))
			{
				AutoDestroyQueries.Remove(Query);
			}
			// The remaining count lets the caller tell when no listed queries are left.
			return AutoDestroyQueries.Count;
		}

		/// <summary>
		/// Gets the last error that occurred.
		/// </summary>
		/// <returns>A string indicating problem description.</returns>
		public string GetLastError()
		{
			return LastError;
		}

		/// <summary>
		///	Starts the connection.
		/// </summary>
		/// <returns>
		///	True on success.
		/// </returns>
		public bool Start()
		{
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Database, this))
				{
					cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "DataSource", DataSource);
					// Start only works from eNull. A second call returns false and starts no
					// second thread.
					if (State == EDbsConnectionState.eNull)
					{
						try
						{
							// The worker is started first, so it is already waiting when the
							// connect thread and callers begin signalling it.
							QueryThread.Start();

							//Start connection thread
							Thread ConnectThread = new Thread(() =>
								{
									// A separate thread makes the first connection, so Start
									// returns without waiting for the database. It retries every
									// second until connected, stopped, or StopEvent is set.
									while (!checkConnection() && State != EDbsConnectionState.eStopped)
									{
										if (StopEvent.WaitOne(1000))
										{									
											break;
										}
									}									
								});
							ConnectThread.Name = string.Format("DbConnectThread<{0}>", DataSource);
							ConnectThread.Start();
							

							return true;
						}
						catch (Exception ex)
						{
							LastError = ex.GetBaseException().Message;
							LastErrorCode = string.Empty;
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		///	Stops the connection.
		/// </summary>
		public void Stop()
		{
			////just mark the action for shutting down. queries should return immediately
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Database, this))
				{
					cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "DataSource", DataSource);
					
					// Cancel the running query first, so the worker returns from execution and
					// sees eStopping.
					if (State == EDbsConnectionState.eExecuting)
					{
						QueryToExecute.Cancel();
					}

					// eStopping must be set before the events below. The worker and the connect
					// loops look at State or StopEvent on waking and exit.
					ChangeState(EDbsConnectionState.eStopping);

					QueryQueuedEvent.Set();
					StopEvent.Set();

					// DbConnection can still be null if no connect attempt has created it yet.
					if (DbConnection != null)
					{
						DbConnection.Close();
					}
				}
			}
		}

		/// <summary>
		///	Gets the current connection state.
		/// </summary>
		/// <returns>
		///	An enum indicating the current state of the connection.
		/// </returns>
		public EDbsConnectionState GetState()
		{
			return State;
		}



		/// <summary>
		/// Given the connection type, return the connection string to be fed to this DB provider's interface.
		/// </summary>
		/// <param name="TConnectionType">A connection implementation type.</param>
		/// <param name="DataSource">Standard data source string for this database type.</param>
		/// <param name="Username">Valid username.</param>
		/// <param name="Password">Valid password (no confirmation, please).</param>
		/// <returns>A string containing a fully formatted connection string contains data source and credentials.</returns>
		internal static string GetConnectionString(Type TConnectionType, string DataSource, string Username, string Password)
		{
			const string DB2_CONNECTION_FORMAT = "Database={0};User ID={1};Password={2}";
			const string SQLSERVER_CONNECTION_FORMAT = "Data source={0};User ID={1};Password={2}";
			const string DEFAULT_CONNECTION_FORMAT = "dsn={0};uid={1};pwd={2};pooling=false";

			// Choice is by the namespace of the connection type. Any provider other than DB2 or
			// SqlClient gets the ODBC-style string. Example: DataSource "X", user "u", password
			// "p" gives "dsn=X;uid=u;pwd=p;pooling=false".
			switch (TConnectionType.Namespace)
			{
				case "IBM.Data.DB2":
					return string.Format(DB2_CONNECTION_FORMAT, DataSource, Username, Password);
				case "System.Data.SqlClient":
					return string.Format(SQLSERVER_CONNECTION_FORMAT, DataSource, Username, Password);
				default:
					return string.Format(DEFAULT_CONNECTION_FORMAT, DataSource, Username, Password);
			}
		}

		/// <summary>
		/// Checks the connection and attempts to reconnect it if necessary depending on the current state.
		/// </summary>
		/// <returns>True if connection is open and ready to go.</returns>
		private bool checkConnection()
		{		
			// Does nothing while stopping or stopped, so the connection is not reopened during
			// shutdown.
			if (State != EDbsConnectionState.eStopping && State != EDbsConnectionState.eStopped)
			{
				if (DbConnection == null || DbConnection.State != ConnectionState.Open || ReconnectRequired)
				{
					EDbsConnectionState OriginalState;

					lock (cynotor.ng.synchronization)
					{
						// Captured once before the retry loop, because each attempt changes State
						// to eConnecting. The outcome of the attempt is decided from this value,
						// not from the current State.
						OriginalState = State;
					}

					//We watch the total amount of time we are trying to connect for.
					int Timeout = 10000;

					if (QueryToExecute == null)
					{
						//just checking connection
						Timeout = -1;
					}
					else if (QueryToExecute.Timeout > 10)
					{
						//connecting due to query execute
						Timeout = QueryToExecute.Timeout * 1000;
					}

					Stopwatch ConnectTimer = Stopwatch.StartNew();
					do
					{
						lock (cynotor.ng.synchronization)
						{
							using (CLogTrace.FwFunctionEntry(Activity.Database, this))
							{
								cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "DbConnection.State", DbConnection == null ? "NULL" : DbConnection.State.ToString());
								cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "ReconnectRequired ", ReconnectRequired);
								ChangeState(EDbsConnectionState.eConnecting);
							}
						}
						try
						{
							// Cleared before the attempt, so a failure during this attempt can set
							// it again.
							ReconnectRequired = false;

							// Always discard the old connection object and build a new one. A
							// connection that was broken or marked for reconnect is never reused.
							if (DbConnection != null)
							{
								if (DbConnection.State != ConnectionState.Closed)
								{
									DbConnection.Close();
								}
								DbConnection.Dispose();
								DbConnection = null;
							}

							DbConnection = new TConnection();
							DbConnection.ConnectionString = ConnectionString;
							DbConnection.Open();
						}
						catch (System.ArgumentOutOfRangeException ex)
						{
							lock (cynotor.ng.synchronization)
							{
								//Helpful null error.
								LastError = ex.GetBaseException().Message.Trim(new char[] { '\r', '\n' });
								// Null, not empty, so the status message below omits the error
								// field.
								LastErrorCode = null;
								LastError = LastError + " datasource =" + DataSource + " ConnectionState=" + DbConnection.State.ToString();

								using (CLogTrace.FwFunctionEntry(Activity.Database, this))
								{
									cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "DbConnection.State", DbConnection.State);
									cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "ReconnectRequired ", ReconnectRequired);

									//Log that we couldn't connect just this moment.
									StatusMessage DbOpenFailed = new StatusMessage(StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorDbsConnection);
									DbOpenFailed.AddKeyField(StatusInterfaceData.EField.eFieldDbsAlias, DataSource);

									// A null LastErrorCode means no SQL state is known, and the
									// error field is left out of the status message.
									if (LastErrorCode != null)
									{
										DbOpenFailed.AddField(StatusInterfaceData.EField.eFieldDbsError, LastErrorCode);
									}

									DbOpenFailed.AddField(StatusInterfaceData.EField.eFieldDbsProblemDescription, LastError);

									cynotor.ng.fcr.Send(DbOpenFailed);


									cynotor.ng.logtrace.Log(@"Connection to DataSource{{{0}}} Failed: {1}", DataSource, LastError);

									// PreviousState is saved only on the first failure in a run.
									// If repeated failures overwrote it with eConnectFailed,
									// reconnecting could never restore the state that held before
									// the outage.
									if (OriginalState != EDbsConnectionState.eConnectFailed)
									{
										PreviousState = OriginalState;
									}
									ChangeState(EDbsConnectionState.eConnectFailed);
								}
							}
						}
						catch (InvalidOperationException ex)
						{
							lock (cynotor.ng.synchronization)
							{
								LastError = ex.GetBaseException().Message.Trim(new char[] { '\r', '\n' });
								if (ex.InnerException != null && ex.InnerException is DbException)
								{
									LastErrorCode = Dbs.GetSqlState(ex.InnerException as DbException);
								}
								else
								{
									LastErrorCode = null;
								}

								using (CLogTrace.FwFunctionEntry(Activity.Database, this))
								{
									cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "DbConnection.State", DbConnection.State);
									cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "ReconnectRequired ", ReconnectRequired);

									//Log that we couldn't connect just this moment.
									StatusMessage DbOpenFailed = new StatusMessage(StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorDbsConnection);
									DbOpenFailed.AddKeyField(StatusInterfaceData.EField.eFieldDbsAlias, DataSource);

									if (LastErrorCode != null)
									{
										DbOpenFailed.AddField(StatusInterfaceData.EField.eFieldDbsError, LastErrorCode);
									}

									DbOpenFailed.AddField(StatusInterfaceData.EField.eFieldDbsProblemDescription, LastError);

									cynotor.ng.fcr.Send(DbOpenFailed);


									cynotor.ng.logtrace.Log(@"Connection to DataSource{{{0}}} Failed: {1}", DataSource, LastError);

									// Same rule as the first handler: keep the state from before
									// the first failure.
									if (OriginalState != EDbsConnectionState.eConnectFailed)
									{
										PreviousState = OriginalState;
									}
									ChangeState(EDbsConnectionState.eConnectFailed);
								}
							}
						}
						catch (DbException ex)
						{
							LastError = ex.GetBaseException().Message.Trim(new char[] { '\r', '\n' });
							LastErrorCode = Dbs.GetSqlState(ex);
							lock (cynotor.ng.synchronization)
							{
								using (CLogTrace.FwFunctionEntry(Activity.Database, this))
								{
									cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "DbConnection.State", DbConnection.State);
									cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "ReconnectRequired ", ReconnectRequired);

									//Log that we couldn't connect just this moment.
									StatusMessage DbOpenFailed = new StatusMessage(StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorDbsConnection);
									DbOpenFailed.AddKeyField(StatusInterfaceData.EField.eFieldDbsAlias, DataSource);
									DbOpenFailed.AddField(StatusInterfaceData.EField.eFieldDbsError, ex.ErrorCode);
									DbOpenFailed.AddField(StatusInterfaceData.EField.eFieldDbsProblemDescription, LastError);

									cynotor.ng.fcr.Send(DbOpenFailed);


									cynotor.ng.logtrace.Log(@"Connection to DataSource{{{0}}} Failed: {1}", DataSource, LastError);

									// Same rule as the other handlers: keep the state from before
									// the first failure.
									if (OriginalState != EDbsConnectionState.eConnectFailed)
									{
										PreviousState = OriginalState;
									}
									ChangeState(EDbsConnectionState.eConnectFailed);
								}
							}
						}

						// Open is the only success test. Each failure handler has already set
						// eConnectFailed.
						if (DbConnection.State == ConnectionState.Open)
						{
							lock (cynotor.ng.synchronization)
							{
								using (CLogTrace.FwFunctionEntry(Activity.Database, this))
								{
									cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "DbConnection.State", DbConnection.State);
									cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "ReconnectRequired ", ReconnectRequired);
									// Report recovery to the status service unless the connection
									// is shutting down. A stopping connection reports nothing.
									if (State != EDbsConnectionState.eStopping && State != EDbsConnectionState.eStopped)
									{
										//Log that we connected success.
										StatusMessage DbOpenSuccess = new StatusMessage(StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorDbsConnection);
										DbOpenSuccess.AddKeyField(StatusInterfaceData.EField.eFieldDbsAlias, DataSource);
										cynotor.ng.fcr.Send(DbOpenSuccess);
									}
									// Pick the state after a successful open. A first connect
									// (eNull or eConnecting) becomes eIdle. A recovery after
									// failures returns to the state saved before the first
									// failure. Anything else returns to the state held when this
									// check began, such as eClaimed while a query waits.
									if (OriginalState == EDbsConnectionState.eNull || OriginalState == EDbsConnectionState.eConnecting)
									{
										ChangeState(EDbsConnectionState.eIdle);
									}
									else if (OriginalState == EDbsConnectionState.eConnectFailed)
									{
										ChangeState(PreviousState);
									}
									else
									{
										ChangeState(OriginalState);
									}
								}
							}
						}

						if (DbConnection.State == ConnectionState.Open)
						{
							//Connection is up and running.
							break;
						}

						//Connection is broken, keep retrying or fail.
					} while (!StopEvent.WaitOne(Timeout == -1 ? 15000 : 1000) && (Timeout == -1 || ConnectTimer.ElapsedMilliseconds < Timeout/2));
				}
			}

			// Reports the current state even when no reconnect was tried.
			return DbConnection != null && DbConnection.State == ConnectionState.Open;
		}
		/// <summary>
		///	Manages the connect, query, and disconect cycle.
		/// </summary>
		private void QueryThreadFunc()
		{
			// QueryQueuedEvent is a manual-reset event, so it is reset right after the wake-up. A
			// Set during the work that follows then causes one more pass instead of being lost.
			while (QueryQueuedEvent.WaitOne())
			{
				QueryQueuedEvent.Reset();
				lock (cynotor.ng.synchronization)
				{
					if (State == EDbsConnectionState.eStopping || State == EDbsConnectionState.eStopped)
					{
						break;
					}
				}

				// Taken before checkConnection, because the failure path clears QueryToExecute.
				// This copy still tells whether the pending query belonged to a transaction.
				DbsQuery Query = QueryToExecute;
				if (!checkConnection())
				{
					lock (cynotor.ng.synchronization)
					{
						using (CLogTrace.FwFunctionEntry(Activity.Database, this))
						{
							// Fail the waiting query at once with the connect error instead of
							// holding its caller through the outage.
							if (QueryToExecute != null)
							{	
								//Update query status before waiting for connection.
								QueryToExecute.QueryError(LastError, LastErrorCode);			
								QueryToExecute = null;
							}

							cynotor.ng.logtrace.FwTrace(Activity.Database, "Database connection is not available. Keeping connection locked down until it is reconnected.");
						}
					}

					// Block this worker until the database is back, polling every 5 seconds. If
					// Stop is called meanwhile, the thread marks itself eStopped and exits.
					while (!checkConnection())
					{
						lock (cynotor.ng.synchronization)
						{
							if (State == EDbsConnectionState.eStopping || State == EDbsConnectionState.eStopped)
							{
								using (CLogTrace.FwFunctionEntry(Activity.Database, this))
								{
									ChangeState(EDbsConnectionState.eStopped);
									return;
								}
							}
						}

						Thread.Sleep(5000);
					}

					lock (cynotor.ng.synchronization)
					{
						using (CLogTrace.FwFunctionEntry(Activity.Database, this))
						{
							cynotor.ng.logtrace.FwTrace(Activity.Database, "Database connection is available again.");
							// After recovery, a transaction moves on to its next queued query. A
							// lone query's connection is released back to the pool.
							if (Query != null && Query.Transaction != null)
							{
								Query.Transaction.StartNextQuery();
							}
							else
							{
								ReleaseConnection();
							}
						}
					}
				}
				else
				{
					lock (cynotor.ng.synchronization)
					{
						if (State == EDbsConnectionState.eStopping || State == EDbsConnectionState.eStopped)
						{
							break;
						}

						// A query is already executing, so this pass skips execution and the
						// end-of-pass checks.
						if (State == EDbsConnectionState.eExecuting)
						{
							continue; //thread already safe.
						}

						if (Query != null)
						{
							ChangeState(EDbsConnectionState.eExecuting);
						}
					}

					if (Query != null)
					{
						ExecuteQuery();
					}
					// The end of a transaction always returns the connection to eIdle, whatever
					// ReleaseConnection decided.
					if (Query is EndTransactionQuery)
					{
						lock (cynotor.ng.synchronization)
						{
							ChangeState(EDbsConnectionState.eIdle);
						}					
					}
					else if (ReconnectRequired)
					{
						lock (cynotor.ng.synchronization)
						{
							ChangeState(EDbsConnectionState.eIdle);
						}
					}
				}

				lock (cynotor.ng.synchronization)
				{
					if (State == EDbsConnectionState.eStopping || State == EDbsConnectionState.eStopped)
					{
						break;
					}
				}

				// Wake the worker again so the next pass runs checkConnection and rebuilds the
				// connection.
				if (ReconnectRequired)
				{
					QueryQueuedEvent.Set();
				}
			}


			// Reached only by leaving the loop. ChangeState then clears OnConnectionStateChanged.
			lock (cynotor.ng.synchronization)
			{
				ChangeState(EDbsConnectionState.eStopped);
			}
		}

		/// <summary>
		/// Sets the connection state to idle or claimed based on transaction state.
		/// </summary>
		public void ReleaseConnection()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Database, this))
			{
				lock (cynotor.ng.synchronization)
				{
					if (State == EDbsConnectionState.eExecuting)
					{
						// Read before QueryToExecute is cleared below. ExecuteQuery's finally
						// block uses it to decide whether to dispose the query.
						AutoDestroyQuery = QueryToExecute != null ? QueryToExecute.AutoDestroy : false;

						// The connection goes back to eIdle only when there is no transaction on
						// the connection or the query, and the query list is empty. Otherwise it
						// stays eClaimed for the same owner.
						if (Transaction == null && (QueryToExecute == null || (QueryToExecute.Transaction == null && AutoDestroyQueries.Count == 0)))
						{
							ChangeState(EDbsConnectionState.eIdle);
						}
						else
						{
							ChangeState(EDbsConnectionState.eClaimed);
								
							//Don't touch parameters on a autodestruct query, the release connection releases their AddRef
							//after we done with it, so its possible we end up touching null.
							if (!QueryToExecute.AutoDestroy)
							{
								QueryToExecute.ClearParams();
							}
						}
						QueryToExecute = null;
					}
					else if (State == EDbsConnectionState.eClaimed)
					{
						// A claimed connection with an open transaction stays claimed until
						// ReleaseTransaction.
						if (Transaction == null)
						{
							ChangeState(EDbsConnectionState.eIdle);
						}
					}
				}
			}
		}

		/// <summary>
		/// Executes the QueryToExecute member on this connection; if QueryToExecute is null then nothing is done.
		/// </summary>
		private void ExecuteQuery()
		{
			DbsQuery Query = null;
			try
			{
				if (QueryToExecute != null && QueryToExecute.IsCancelled() == false)
				{				
					Query = QueryToExecute;

					//Throws exception if connection has some disconnect error.
					//Connection reestablishement is handled on QueryThread and QueryQueuedEvent.
					Query.Execute();
				}
			}
			catch (DbException ex)
			{
				// After a failover, the query is run once more on the same connection before the
				// error is reported.
				if (Dbs.DidFailover(ex))
				{
					try
					{
						Query.Execute();
					}
					catch (DbException ex2)
					{
						ReconnectRequired = Dbs.ShouldReconnect(ex);

						string State = Dbs.GetSqlState(ex2);
						lock (cynotor.ng.synchronization)
						{
							Query.SendFcr(DataSource, State, ex2.ToString());			
							Query.QueryError(ex2.GetBaseException().Message, State);			
						}
					}
					catch (InvalidOperationException ex3)
					{
						if (ex3.InnerException != null && ex3.InnerException is DbException)
						{
							ReconnectRequired = Dbs.ShouldReconnect((DbException)ex3.InnerException);
						}
						lock (cynotor.ng.synchronization)
						{
							Query.SendFcr(DataSource, null, ex3.ToString());			
							Query.QueryError(ex3.GetBaseException().Message, string.Empty);			
						}
					}
				}
				else
				{
					ReconnectRequired = Dbs.ShouldReconnect(ex);
					
					string State = Dbs.GetSqlState(ex);
					lock (cynotor.ng.synchronization)
					{
						Query.SendFcr(DataSource, State, ex.ToString());			
						Query.QueryError(ex.GetBaseException().Message, State);			
					}
				}
			}
			catch (InvalidOperationException ex)
			{
				lock (cynotor.ng.synchronization)
				{
					Query.SendFcr(DataSource, null, ex.ToString());			
					Query.QueryError(ex.GetBaseException().Message, string.Empty);			
				}
			}
			catch (InvalidCastException ex)
			{
				lock (cynotor.ng.synchronization)
				{
					Query.SendFcr(DataSource, null, ex.ToString());			
					Query.QueryError(ex.GetBaseException().Message, string.Empty);			
				}
			}
			finally
			{
				lock (cynotor.ng.synchronization)
				{
					if (Query != null && AutoDestroyQuery == true)
					{
						// The transaction's next query is started before this query is disposed,
						// so the chain continues even when this query failed.
						if (Query.Transaction != null)
						{
							Query.Transaction.StartNextQuery();
						}
						Query.Dispose();
						Query = null;
					}
				}
			}
		}

		/// <summary>
		/// Creates a command on the connection once the connection is established.
		/// </summary>
		/// <param name="Command">IDbCommand ready for execution.</param>
		/// <returns>True if DbConnection reference was valid.</returns>
		public bool CreateCommand(out System.Data.IDbCommand Command)
		{
			//Handle Sql/Oracle Connections.
			if (DbConnection != null)
			{
				Command = DbConnection.CreateCommand();
				return true;
			}
			// Only an assigned DbConnection can make a command. Before the first connect attempt
			// this returns false.
			LastError = "Connection is not valid";
			LastErrorCode = string.Empty;
			Command = null;
			return false;
		}

		/// <summary>
		/// Attempts to start a new database transaction. Transaction reference is null on failure.
		/// </summary>
		/// <param name="Transaction">Output reference to the new transaction object.</param>
		/// <param name="IsolationLevel">Database IsolationLevel value.</param>
		/// <returns>True on successful creation of transaction object.</returns>
		public bool StartTransaction(out IDbTransaction Transaction, IsolationLevel IsolationLevel)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Database, this))
			{
				Transaction = null;

				try
				{
					Transaction = DbConnection.BeginTransaction(IsolationLevel);
					// Kept so ReleaseConnection holds the connection claimed until
					// ReleaseTransaction clears it.
					this.Transaction = Transaction;
					return true;
				}
				catch (DbException ex)
				{
					//log as failure
					StatusMessage BeginTransactionFailure = new StatusMessage(StatusInterfaceData.EErrorType.eRepeating, StatusInterfaceData.EError.eErrorDbsError);
					BeginTransactionFailure.AddKeyField(StatusInterfaceData.EField.eFieldDbsAlias, DataSource);
					BeginTransactionFailure.AddField(StatusInterfaceData.EField.eFieldDbsError, ex.ErrorCode);
					BeginTransactionFailure.AddField(StatusInterfaceData.EField.eFieldDbsProblemDescription, ex.GetBaseException().Message);
					cynotor.ng.fcr.Send(BeginTransactionFailure);

					LastError = ex.GetBaseException().Message;
					LastErrorCode = Dbs.GetSqlState(ex);
				}

				return false;
			}
		}

		/// <summary>
		/// Releases this connection objects reference to a transaction.
		/// </summary>
		public void ReleaseTransaction()
		{
			//This basically resets the transaction member.
			Transaction = null;

			// Clears the transaction before releasing, so an eClaimed connection can return to
			// eIdle.
			ReleaseConnection();
		}

		/// <summary>
		///	Ends an existing transaction by queuing a EndTransactionQuery on the transaction.
		/// </summary>
		/// <param name="FrameworkTransactionReference">The transaction to end.</param>
		/// <param name="Commit">True to commit, false to roll back.</param>
		public bool EndTransaction(DbsTransaction FrameworkTransactionReference, bool Commit)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Database, this))
			{
				EndTransactionQuery EndQuery = new EndTransactionQuery(FrameworkTransactionReference, Commit);
				// If the transaction refuses the end query, the transaction stays open and its
				// error is copied here.
				if (!FrameworkTransactionReference.AddQuery(EndQuery))
				{
					LastError = FrameworkTransactionReference.GetLastError();
					return false;
				}

				FrameworkTransactionReference.EndTransaction();
				return true;
			}
		}

		/// <summary>
		/// Starts a new query on the database connection using the supplied reference.
		/// </summary>
		/// <param name="FrameworkReferenceQuery">Supplied reference should always be a DbsQuery object.</param>
		/// <returns>True on success for the query to be begun, false otherwise.</returns>
		public bool StartQuery(object FrameworkReferenceQuery)
		{
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Database, this))
				{
					cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "DataSource", DataSource);

					// A query can be started only on a claimed connection, with no other query
					// pending.
					if (State != EDbsConnectionState.eClaimed)
					{
						LastError = "State for this connection was not Claimed";
						LastErrorCode = string.Empty;
						return false;
					}

					if (QueryToExecute != null)
					{
						LastError = "Query already in progress";
						LastErrorCode = string.Empty;
						return false;
					}

					if (FrameworkReferenceQuery is DbsQuery)
					{
						QueryToExecute = (DbsQuery)FrameworkReferenceQuery;

						// Queries that are not AutoDestroy are kept in AutoDestroyQueries and
						// AutoDestroy ones are removed. ReleaseConnection keeps the connection
						// claimed while the list is not empty.
						if (QueryToExecute.AutoDestroy == false)
						{
							if (!AutoDestroyQueries.Contains(QueryToExecute))
							{
								AutoDestroyQueries.Add(QueryToExecute);
							}
						}
						else if (AutoDestroyQueries.Contains(QueryToExecute))
						{
							AutoDestroyQueries.Remove(QueryToExecute);
						}


						// Wakes the worker, which runs the query on its own thread. The return
						// value means the query was queued, not that it ran.
						if (QueryQueuedEvent.Set())
						{
							return true;
						}

						LastError = "Failed to start query";
						LastErrorCode = string.Empty;				
					}

					return false;
				}
			}
		}
	}
}
