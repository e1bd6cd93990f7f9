/*
 * Keeps a set of database connections for one data source and lends idle ones to transactions and
 * queries. Each connection reports its state changes to OnConnectionStateChanged, which moves it
 * between the state lists, rebuilds the statistics and decides whether to tell the IConnectionPool
 * owner that the pool is up, down or stopped. The pool is configured in the constructor and then
 * through either SetNewInfo overload: the first call starts the pool, and later calls replace or
 * add connections. A claim succeeds only after a connection has reached eIdle. Stop finishes only
 * when the live lists have drained.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Runtime.CompilerServices;
using System.Threading;
using Cynotor.Ng.Fcr;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Database.Dbs.Private;

namespace Cynotor.Ng.Database.Dbs.Private
{
	/// <summary>
	/// Pool of DbsConnection objects kept in five disjoint lists by state: starting, available
	/// (idle), unavailable (connecting, claimed, executing or stopping), failed, and old. A
	/// connection moves between lists only in OnConnectionStateChanged, under
	/// cynotor.ng.synchronization, so every list access must hold that lock.
	/// </summary>
	internal sealed class DbsConnectionPool<TConnection> : IDbsConnectionPoolObject
		where TConnection : IDbConnection, new()
	{
		public object ClientReferenceConnectionPool { get; private set; }

		private string PoolName { get; set; }
		public string DataSource { get; private set; }
		private string Username { get; set; }
		private string Password { get; set; }
		private string ConnectionString { get; set; }
		public uint PoolSize { get; private set; }

		public IConnectionPool IConnectionPool { get; private set; }
		public Boolean? IsConnectionPoolDown { get; private set; }

		public bool IsStarted { get; private set; }
		private string LastError { get; set; }

		private bool IsStopping { get; set; }

		private List<DbsConnection<TConnection>> StartingConnections;
		private List<DbsConnection<TConnection>> AvailableConnections;
		private List<DbsConnection<TConnection>> UnavailableConnections;
		private List<DbsConnection<TConnection>> FailedConnections;
		private List<DbsConnection<TConnection>> OldConnections;

		private bool RequireAllConnectionsBeforeCallback { get; set; }
		
		private ConnectionPoolStatistics Statistics { get; set; }

		private UInt16 RequiredConnectionCount { get; set; }

		public DbsConnectionPool(object ClientReferenceConnectionPool, string DataSource, string Username, string Password, string ConnectionString, uint PoolSize, IConnectionPool IConnectionPool, string PoolName, UInt16 RequiredConnectionCount)
		{
			this.ClientReferenceConnectionPool = ClientReferenceConnectionPool;
			this.DataSource = DataSource;
			this.Username = Username;
			this.Password = Password;
			this.ConnectionString = ConnectionString;
			this.PoolSize = PoolSize;
			this.IConnectionPool = IConnectionPool;
			// Null means no up or down report has been made yet; the first-report branches in
			// OnConnectionStateChanged test for exactly this value.
			this.IsConnectionPoolDown = null;
			this.LastError = string.Empty;
			this.PoolName = PoolName == null ? string.Empty : PoolName;
			this.IsStopping = false;
			// While this is true, the first up report waits until all PoolSize connections are
			// idle. After the first up report it becomes false, and RequiredConnectionCount alone
			// decides up and down.
			this.RequireAllConnectionsBeforeCallback = true;
			this.IsStarted = false;

			// A zero count would make the test AvailableConnections.Count <
			// RequiredConnectionCount always false, so the pool could never go down after it has
			// been up. It is therefore raised to 1.
			if (RequiredConnectionCount == 0)
			{
				RequiredConnectionCount = 1;
			}
			this.RequiredConnectionCount = RequiredConnectionCount;

			// When only a connection string is given, the database name is taken from it, so that
			// status messages and statistics still have a DataSource.
			if (string.IsNullOrEmpty(DataSource) && !string.IsNullOrEmpty(ConnectionString))
			{
				this.DataSource = Dbs.ExtractDatabaseName(ConnectionString);
			}

			StartingConnections = new List<DbsConnection<TConnection>>((int)PoolSize);
			AvailableConnections = new List<DbsConnection<TConnection>>((int)PoolSize);
			UnavailableConnections = new List<DbsConnection<TConnection>>((int)PoolSize);
			FailedConnections = new List<DbsConnection<TConnection>>((int)PoolSize);
			// No capacity is given here, because this list only holds connections that a
			// reconfiguration retired while they were busy.
			OldConnections = new List<DbsConnection<TConnection>>();

			// The error is only reported and construction continues. SetNewInfo later sends an eOk
			// status with this same error code.
			if (DataSource == null && ConnectionString == null)
			{
				StatusMessage Status = new StatusMessage(StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorDbsMissingConfiguration);
				Status.AddKeyField(StatusInterfaceData.EField.eFieldDbsPoolName, PoolName);
                cynotor.ng.fcr.Send(Status);
			}

			Statistics = new ConnectionPoolStatistics();
			Statistics.PoolSize = PoolSize;

			// The comparison ignores case. For example, PoolName "Main" with DataSource "ORDERS"
			// gives "ORDERS (Main)". If the two names are equal, only "ORDERS" is used, and
			// without a DataSource the PoolName is used.
			if (!string.IsNullOrEmpty(PoolName) && !string.IsNullOrEmpty(DataSource) && string.Compare(PoolName, DataSource, true) != 0)
			{
				Statistics.Database = string.Format("{0} ({1})", DataSource, PoolName);
			}
			else if (!string.IsNullOrEmpty(DataSource))
			{
				Statistics.Database = DataSource;
			}
			else
			{
				Statistics.Database = PoolName;
			}
		}

		public string GetLastError()
		{
			// Empty until a claim, a transaction or a query creation fails. After that it holds
			// the most recent such message.
			return LastError;
		}

		public string GetPoolName()
		{
			return PoolName;
		}

		public void SetNewInfo(string ConnectionString, uint PoolSize, string PoolName)
		{
			// Only the first call starts the pool. Later, a different string or a smaller size
			// replaces every connection, a larger size only adds connections, and the same string
			// and size change nothing but the names.
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Database, this))
				{
                    cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "PoolSize", PoolSize);
                    cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "PoolName", PoolName);
					Statistics.PoolSize = PoolSize;
					
					DataSource = Dbs.ExtractDatabaseName(ConnectionString);
					// Clearing the credentials makes Start choose the connection-string
					// constructor, because Start uses credentials only when DataSource, Username
					// and Password are all non-null.
					Username = null;
					Password = null;

					this.PoolName = PoolName;

					if (!IsStarted)
					{
						this.ConnectionString = ConnectionString;
						this.PoolSize = PoolSize;

						StatusMessage Status = new StatusMessage (StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorDbsMissingConfiguration);
						Status.AddKeyField(StatusInterfaceData.EField.eFieldDbsPoolName, PoolName);
                        cynotor.ng.fcr.Send(Status);

						Start();
					}

					else if (this.ConnectionString != ConnectionString || this.PoolSize > PoolSize) // snabbt bli av med gamla connectionsen...
					{
						// A shrink also takes this path. For example, going from 6 to 4 retires
						// all six connections and starts four new ones, instead of stopping two.
						this.ConnectionString = ConnectionString;
						this.PoolSize = PoolSize;

                        cynotor.ng.logtrace.FwTrace(Activity.Database, "Starting new connections");
						// Copy the idle, starting and failed connections before Start, because Start
						// refills StartingConnections. Stopping from the copy afterwards leaves
						// only the new set in the lists.
						List<DbsConnection<TConnection>> TempAvailableConnections = new List<DbsConnection<TConnection>>(AvailableConnections);
						TempAvailableConnections.AddRange(StartingConnections);
						TempAvailableConnections.AddRange(FailedConnections);
						// Clearing these lists means the FailedConnections.Count == PoolSize check
						// and the starting list count only the connections that the next Start
						// creates.
						FailedConnections.Clear();
						
						StartingConnections.Clear();

						Start();

                        cynotor.ng.logtrace.FwTrace(Activity.Database, "Stopping available connections");
						// Old idle connections are not removed from AvailableConnections here.
						// They leave it when OnConnectionStateChanged handles their own stopping
						// and stopped reports.
						foreach (DbsConnection<TConnection> Connection in TempAvailableConnections)
						{
							Connection.Stop();
						}
						TempAvailableConnections.Clear();

                        cynotor.ng.logtrace.FwTrace(Activity.Database, "Stopping unavailable connections");
						// Busy connections are not stopped now. In OldConnections they are
						// unhooked and stopped at their first later state that is neither eClaimed
						// nor eExecuting, so work in progress can finish.
						foreach (DbsConnection<TConnection> Connection in UnavailableConnections)
						{
							OldConnections.Add(Connection);
						}

                        cynotor.ng.logtrace.FwTrace(Activity.Database, "Clearing Unavailable list");
						UnavailableConnections.Clear();
					}

					else if (this.PoolSize < PoolSize)
					{
						// Only the difference is started. For example, going from 4 to 6 starts 2
						// connections. They are not added to StartingConnections, so they reach a
						// live list only when their state changes from eNull.
						for (uint i = 0; i < (PoolSize - this.PoolSize); i++)
						{
							DbsConnection<TConnection> Connection;

								// These extra connections use the ConnectionString argument, which
								// in this branch equals the stored one.
								Connection = new DbsConnection<TConnection>(this, ConnectionString);
							
							Connection.OnConnectionStateChanged += new DbsConnection<TConnection>.ConnectionStateChangedHandler(OnConnectionStateChanged);
							Connection.Start();
						}

						// The size is updated only after the loop, because the loop bound uses the
						// old this.PoolSize. For example, going from 4 to 6 runs the loop twice.
						this.PoolSize = PoolSize;
					}
				}
			}
		}

		public void SetNewInfo(string DataSource, string Username, string Password, uint PoolSize, string PoolName)
		{
			// Same flow as the connection-string overload, but for DataSource, user and password.
			// Here, a change in any of these three, or a smaller size, replaces every connection.
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Database, this))
				{
                    cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "DataSource", DataSource);
                    cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "Username  ", Username);
                    cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "PoolSize  ", PoolSize);
                    cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "PoolName  ", PoolName);
					Statistics.PoolSize = PoolSize;

					// With the connection string cleared, the pool relies on the credentials.
					// Start uses them only when all three are non-null.
					ConnectionString = null;

					this.PoolName = PoolName;

					if (!IsStarted)
					{
						this.DataSource = DataSource;
						this.Username = Username;
						this.Password = Password;
						this.PoolSize = PoolSize;

						StatusMessage Status = new StatusMessage (StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorDbsMissingConfiguration);
						Status.AddKeyField(StatusInterfaceData.EField.eFieldDbsPoolName, PoolName);
                        cynotor.ng.fcr.Send(Status);
						
						Start();
					}

					else if (this.DataSource != DataSource
						|| this.Username != Username
						|| this.Password != Password
						|| this.PoolSize > PoolSize) // snabbt bli av med gamla connectionsen...
					{
						this.DataSource = DataSource;
						this.Username = Username;
						this.Password = Password;
						this.PoolSize = PoolSize;

                        cynotor.ng.logtrace.FwTrace(Activity.Database, "Starting new connections");
						List<DbsConnection<TConnection>> TempAvailableConnections = new List<DbsConnection<TConnection>>(AvailableConnections);
						TempAvailableConnections.AddRange(StartingConnections);
						TempAvailableConnections.AddRange(FailedConnections);
						FailedConnections.Clear();

						StartingConnections.Clear();

						Start();

                        cynotor.ng.logtrace.FwTrace(Activity.Database, "Stopping available connections");
						foreach (DbsConnection<TConnection> Connection in TempAvailableConnections)
						{
							Connection.Stop();
						}
						TempAvailableConnections.Clear();

                        cynotor.ng.logtrace.FwTrace(Activity.Database, "Stopping unavailable connections");
						foreach (DbsConnection<TConnection> Connection in UnavailableConnections)
						{
							OldConnections.Add(Connection);
						}

                        cynotor.ng.logtrace.FwTrace(Activity.Database, "Clearing Unavailable list");
						UnavailableConnections.Clear();
					}

					else if (this.PoolSize < PoolSize)
					{
						for (uint i = 0; i < (PoolSize - this.PoolSize); i++)
						{
							DbsConnection<TConnection> Connection;

							// The new connections use the DataSource, Username and Password
							// arguments, which in this branch equal the stored values.
							Connection = new DbsConnection<TConnection>(this, DataSource, Username, Password);
							
							Connection.OnConnectionStateChanged += new DbsConnection<TConnection>.ConnectionStateChangedHandler(OnConnectionStateChanged);
							Connection.Start();
						}

						this.PoolSize = PoolSize;
					}

					// Unlike the other overload, this one rebuilds the statistics name from the
					// new DataSource. For example, PoolName "Main" with DataSource "ORDERS" gives
					// "ORDERS (Main)", and an empty PoolName gives "ORDERS".
					Statistics.PoolSize = PoolSize;
					if (!string.IsNullOrEmpty(PoolName) && string.Compare(PoolName, DataSource, true) != 0)
					{
						Statistics.Database = string.Format("{0} ({1})", DataSource, PoolName);
					}
					else
					{
						Statistics.Database = DataSource;
					}
				}
			}
		}

		public void Start()
		{
			// Start takes no lock of its own; both SetNewInfo overloads call it while holding
			// cynotor.ng.synchronization. It creates PoolSize new connections on top of whatever
			// the lists already hold.
			using (CLogTrace.FwFunctionEntry(Activity.Database, null))
			{
                if (DataSource != null) cynotor.ng.logtrace.TraceFunctionParameter(8, "DataSource", DataSource);
                cynotor.ng.logtrace.TraceFunctionParameter(8, "PoolSize", PoolSize);
                cynotor.ng.logtrace.TraceFunctionParameter(8, "PoolName", PoolName);
				// create the connections and start them...
				for (uint i = 0; i < PoolSize; i++)
				{
					DbsConnection<TConnection> Connection = null;

					// Credentials are used only when DataSource, Username and Password are all
					// non-null; in every other case the connection string is used.
					if (DataSource != null && Username != null && Password != null)
					{
						Connection = new DbsConnection<TConnection>(this, DataSource, Username, Password);
					}
					else
					{
						Connection = new DbsConnection<TConnection>(this, ConnectionString);
					}

					// The handler is attached before Start, so the connection's first transition
					// out of eNull reaches the pool and moves it out of StartingConnections.
					Connection.OnConnectionStateChanged += new DbsConnection<TConnection>.ConnectionStateChangedHandler(OnConnectionStateChanged);
					Connection.Start();

					StartingConnections.Add(Connection);
				}

				// Before any connection has reported, the pool is marked unavailable in the status
				// channel. PoolUp later sends eOk with this same error code.
				StatusMessage Status = new StatusMessage (StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorDbsConnectionPool);
				Status.AddKeyField(StatusInterfaceData.EField.eFieldDbsAlias, DataSource);
				Status.AddField(StatusInterfaceData.EField.eFieldDescription, string.Format("All connections in this connectionpool are unavailable. PoolSize: {0}", PoolSize));
                cynotor.ng.fcr.Send(Status);

				IsStarted = true;
			}
		}

		// callback on when a connections state has changed
		private void OnConnectionStateChanged(DbsConnection<TConnection> Connection, EDbsConnectionState OldState, EDbsConnectionState NewState)
		{
			// Every list move happens here, under the shared lock. After the move, the statistics
			// are rebuilt from the lists and the up/down/stopped decision chain runs, and the
			// first matching branch wins.
			lock (cynotor.ng.synchronization)
			{
				if (Connection != null)
				{
					// Connections retired while busy never touch the live lists or the statistics
					// again. Once they leave eClaimed and eExecuting, they are unhooked, stopped
					// and forgotten.
					if (OldConnections.Contains(Connection))
					{
						if (NewState != EDbsConnectionState.eClaimed && NewState != EDbsConnectionState.eExecuting)
						{
							Connection.OnConnectionStateChanged -= new DbsConnection<TConnection>.ConnectionStateChangedHandler(OnConnectionStateChanged);
							Connection.Stop();
							OldConnections.Remove(Connection);
						}
						return;
					}

					// Reports from a connection that was already stopped are ignored.
					if (OldState == EDbsConnectionState.eStopped)
					{
						return;
					}

					switch (NewState)
					{
						case EDbsConnectionState.eExecuting:
							// Counts every entry into eExecuting, so one claimed connection that
							// runs three queries adds 3.
							Statistics.NrOfQueries++;
							break;
					}

					switch (NewState)
					{
						// The list to remove from depends on the old state: eIdle means available,
						// eNull means starting, and any other state means unavailable. The
						// connection always ends in FailedConnections.
						case EDbsConnectionState.eConnectFailed:
							if (OldState == EDbsConnectionState.eIdle)
							{
								AvailableConnections.Remove(Connection);
								FailedConnections.Add(Connection);
							}
							else if (OldState == EDbsConnectionState.eNull)
							{
								StartingConnections.Remove(Connection);
								FailedConnections.Add(Connection);
							}
							else
							{
								UnavailableConnections.Remove(Connection);
								FailedConnections.Add(Connection);
							}
							break;
						// These are busy or transitional states. A connection coming from eIdle,
						// eNull or eConnectFailed moves to UnavailableConnections. From any other
						// old state it is already there, so nothing moves.
						case EDbsConnectionState.eConnecting:
						case EDbsConnectionState.eClaimed:
						case EDbsConnectionState.eExecuting:
						case EDbsConnectionState.eStopping:
							if (OldState == EDbsConnectionState.eIdle)
							{
								AvailableConnections.Remove(Connection);
								UnavailableConnections.Add(Connection);
							}
							else if (OldState == EDbsConnectionState.eNull)
							{
								StartingConnections.Remove(Connection);
								UnavailableConnections.Add(Connection);
							}
							else if (OldState == EDbsConnectionState.eConnectFailed)
							{
								FailedConnections.Remove(Connection);
								UnavailableConnections.Add(Connection);
							}
							break;
						case EDbsConnectionState.eIdle:
							// An eIdle report that follows eIdle moves nothing. Any other old
							// state except eNull is taken from UnavailableConnections.
							if (OldState == EDbsConnectionState.eNull)
							{
								StartingConnections.Remove(Connection);
								AvailableConnections.Add(Connection);
							}
							else if (OldState != EDbsConnectionState.eIdle)
							{
								UnavailableConnections.Remove(Connection);
								AvailableConnections.Add(Connection);
							}
							break;
						case EDbsConnectionState.eStopped:
							// A stopped connection leaves the list of its old state: available for
							// eIdle, unavailable for old states other than eNull. A connection
							// stopped straight from eNull is not removed from any list.
							if (OldState == EDbsConnectionState.eIdle)
							{
								AvailableConnections.Remove(Connection);
							}
							else if (OldState != EDbsConnectionState.eNull)
							{
								UnavailableConnections.Remove(Connection);
							}
							break;
					}

					// Statistics are rebuilt from scratch on each change. Free counts idle
					// connections. Connected counts connected ones in the available, unavailable
					// and old lists. InUse counts claimed or executing connections in the
					// unavailable and old lists; starting and failed connections count toward
					// neither.
					Statistics.Connected = 0;
					Statistics.InUse = 0;
					Statistics.Free = (uint)AvailableConnections.Count;
					
					foreach (DbsConnection<TConnection> ConnectionTemp in AvailableConnections)
					{
						if (((IDbsConnection)ConnectionTemp).IsConnected)
						{
							Statistics.Connected += 1;
						}
					}

					foreach (IDbsConnection ConnectionTemp in UnavailableConnections)
					{
						if (ConnectionTemp.IsConnected)
						{
							Statistics.Connected += 1;
						}
						if (ConnectionTemp.GetState() == EDbsConnectionState.eClaimed || ConnectionTemp.GetState() == EDbsConnectionState.eExecuting)
						{
							Statistics.InUse += 1;
						}
					}
					
					foreach (IDbsConnection ConnectionTemp in OldConnections)
					{
						if (ConnectionTemp.IsConnected)
						{
							Statistics.Connected += 1;
						}
						if (ConnectionTemp.GetState() == EDbsConnectionState.eClaimed || ConnectionTemp.GetState() == EDbsConnectionState.eExecuting)
						{
							Statistics.InUse += 1;
						}
					}

					// InUseMax is a high-water mark that only ever grows. For example, InUse
					// values of 2, 4 and then 1 leave it at 4.
					Statistics.InUseMax = Math.Max(Statistics.InUseMax, Statistics.InUse);

                    // The first report waits for a clear outcome. With PoolSize 3, three failed
                    // connections report the pool down with the last connection's error, and three
                    // idle ones report it up. A mix of failed and idle connections reports nothing
                    // yet.
                    if (IsConnectionPoolDown == null && RequireAllConnectionsBeforeCallback && FailedConnections.Count == PoolSize)
                    {
                        // all failed...
                        PoolDown(Connection.GetLastError());
                    }
                    else if (IsConnectionPoolDown == null && RequireAllConnectionsBeforeCallback && AvailableConnections.Count == PoolSize)
                    {
						// all is ok...
						RequireAllConnectionsBeforeCallback = false;

						PoolUp();
					}
					else if (IsStopping && AvailableConnections.Count == 0 && UnavailableConnections.Count == 0 && FailedConnections.Count == 0) // shutdown complete...
					{
                        IsConnectionPoolDown = false;

						IConnectionPool.IConnectionPoolStopped(ClientReferenceConnectionPool, this);
					}
					else if (IsConnectionPoolDown == false && AvailableConnections.Count < RequiredConnectionCount)
					{
						IsConnectionPoolDown = true;

						if (!IsStopping)
						{
                            PoolDown("All connections are in use");
						}
					}
					else if (IsConnectionPoolDown == true)
					{
						// Recovery from the initial all-failed report, where
						// RequireAllConnectionsBeforeCallback is still true, needs every
						// connection idle. After that, RequiredConnectionCount idle connections
						// are enough; for example, 2 of 5.
						if ((RequireAllConnectionsBeforeCallback && AvailableConnections.Count == PoolSize)
							|| (!RequireAllConnectionsBeforeCallback && AvailableConnections.Count >= RequiredConnectionCount))
						{
							// if we are up and running again...
							RequireAllConnectionsBeforeCallback = false;
							
							PoolUp();
						}
					}
				}
			}
		}

		public bool IsUp()
		{
			// A null flag, meaning nothing has been reported yet, counts as not up, just like
			// true.
			return IsConnectionPoolDown == false;
		}

		private void PoolDown(string reason)
		{
			// PoolDown is called from OnConnectionStateChanged inside the shared lock, so the
			// owner's IConnectionPoolDown callback runs while holding cynotor.ng.synchronization.
			using (CLogTrace.FwFunctionEntry(Activity.Database, this))
			{
                IsConnectionPoolDown = true;

				StatusMessage Status = new StatusMessage (StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorDbsConnectionPool);
				Status.AddKeyField(StatusInterfaceData.EField.eFieldDbsAlias, DataSource);
				Status.AddField(StatusInterfaceData.EField.eFieldDescription, string.Format("All connections in this connectionpool are unavailable. PoolSize: {0}", PoolSize));
                cynotor.ng.fcr.Send(Status);

				IConnectionPool.IConnectionPoolDown(ClientReferenceConnectionPool, this, reason);
			}
		}

		private void PoolUp()
		{
			// PoolUp also runs inside the shared lock, so IConnectionPoolUp is called while
			// holding cynotor.ng.synchronization.
			using (CLogTrace.FwFunctionEntry(Activity.Database, this))
			{
                IsConnectionPoolDown = false;

				StatusMessage Status = new StatusMessage (StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorDbsConnectionPool);
				Status.AddKeyField(StatusInterfaceData.EField.eFieldDbsAlias, DataSource);
                cynotor.ng.fcr.Send(Status);

				IConnectionPool.IConnectionPoolUp(ClientReferenceConnectionPool, this);
			}
		}

		public void Stop()
		{
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Database, this))
				{
					// Setting IsStopping switches the decision chain in OnConnectionStateChanged
					// to wait for the lists to empty, and it stops the pool-down callback.
					IsStopping = true;

					// Starting and failed connections are copied and stopped at once. The copy
					// keeps the loop valid if a Stop call reports a state change on this thread,
					// because the lock is reentrant and the handler then edits the lists.
					List<DbsConnection<TConnection>> TempConnections = new List<DbsConnection<TConnection>>(StartingConnections);
					TempConnections.AddRange(FailedConnections);

					foreach (DbsConnection<TConnection> ConnectionTemp in TempConnections)
					{
						ConnectionTemp.Stop();
					}

					if (AvailableConnections.Count == 0 && UnavailableConnections.Count == 0)
					{
						// When nothing is idle or busy, there may be no further state change to
						// trigger the shutdown-complete branch, so a separate thread reports the
						// stop. Its callback waits for the lock and therefore runs only after this
						// method has released it.
						Thread IConnectionPool_WaitingThread = new Thread(new ParameterizedThreadStart(
							delegate(object systemRef)
							{
								lock (cynotor.ng.synchronization)
								{
									IConnectionPool.IConnectionPoolStopped(ClientReferenceConnectionPool, systemRef);
								}
							}));
						IConnectionPool_WaitingThread.Start(this);
						return; // avvakta callbacks innan vi rensar...
					}
					else
					{
						// Here completion is reported later by OnConnectionStateChanged, once the
						// stopped connections have left every live list. The copies guard against
						// the lists changing during the loops.
						List<DbsConnection<TConnection>> TempAvailableConnections = new List<DbsConnection<TConnection>>(AvailableConnections);
						List<DbsConnection<TConnection>> TempUnavailableConnections = new List<DbsConnection<TConnection>>(UnavailableConnections);

						foreach (DbsConnection<TConnection> Connection in TempAvailableConnections)
						{
							Connection.Stop();
						}

						foreach (DbsConnection<TConnection> Connection in TempUnavailableConnections)
						{
							Connection.Stop();
						}
					}
				}
			}
		}

		private bool GetAvailableConnection(out DbsConnection<TConnection> Connection)
		{
			// The scan starts from the end of the list, so with three idle connections it tries
			// indexes 2, 1 and 0, and the first successful Claim wins. A claimed connection stays
			// in AvailableConnections until its eClaimed report moves it.
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Database, this))
				{
					if (AvailableConnections.Count > 0)
					{
                        cynotor.ng.logtrace.FwTrace(Activity.Database, "{0} more connections available. Pool: {1}", AvailableConnections.Count, PoolName);

						for (int i = AvailableConnections.Count - 1; i >= 0; i--)
						{
							Connection = AvailableConnections[i];

							if (Connection.Claim())
							{
								StatusMessage Status = new StatusMessage (StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorDbsConnectionPool);
								Status.AddKeyField(StatusInterfaceData.EField.eFieldDbsAlias, DataSource);
                                cynotor.ng.fcr.Send(Status);

                                cynotor.ng.logtrace.FwTrace(Activity.Database, "FrameworkReferenceConnection{{{0}}}", Connection.GetHashCode());
								return true;
							}
						}
					}

					// This point is reached both when the list is empty and when every Claim
					// failed. Either way, the failure is counted, reported and stored in
					// LastError, and Connection is null.
					Statistics.NrOfClaimsWhileFull++;

					StatusMessage Status2 = new StatusMessage (StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorDbsConnectionPool);
					Status2.AddKeyField(StatusInterfaceData.EField.eFieldDbsAlias, DataSource);
					Status2.AddField(StatusInterfaceData.EField.eFieldDbsProblemDescription, string.Format("No more connections available in ConnectionPool. PoolSize: {0}", PoolSize));
                    cynotor.ng.fcr.Send(Status2);

					LastError = string.Format("No more connections available. Pool: {0}", PoolName);
				
					Connection = null;
					return false;
				}
			}
		}

		public void ResetConnection(DbsConnection<TConnection> Connection)
		{
			// A null connection is ignored. Any other connection is handed back through
			// ReleaseConnection, without taking the pool lock.
			if (Connection == null)
			{
				return;
			}

			using (CLogTrace.FwFunctionEntry(Activity.Database, this))
			{
				Connection.ReleaseConnection();
			}
		}

		public bool StartTransaction(ITransaction ITransaction, object ClientReferenceTransaction, out object FrameworkReferenceTransation, ITransactionQuery ITransactionQuery, IsolationLevel IsolationLevel)
		{
			// Claims an idle connection and starts a transaction on it. If the transaction cannot
			// start, the connection's error is copied to LastError and the connection is released,
			// so it does not stay claimed.
			using (CLogTrace.FwFunctionEntry(Activity.Database, this))
			{
				DbsConnection<TConnection> Connection = null;
				if (GetAvailableConnection(out Connection))
				{
					IDbTransaction TransactionObject = null;
					if (Connection.StartTransaction(out TransactionObject, IsolationLevel))
					{
						// The DbsTransaction carries the claimed connection. Queries created with
						// this reference run on that same connection instead of claiming a new
						// one.
						FrameworkReferenceTransation = new DbsTransaction(ClientReferenceTransaction, this, Connection, TransactionObject, ITransaction, ITransactionQuery);
						cynotor.ng.logtrace.FwTrace(Activity.Database, "FrameworkReferenceTransaction{{{0}}}", FrameworkReferenceTransation.GetHashCode());
						return true;
					}
					else
					{
						LastError = Connection.GetLastError();
						ResetConnection(Connection);
					}
				}
				FrameworkReferenceTransation = null;
				return false;
			}
		}

		public bool EndTransaction(object FrameworkReferenceTransaction, bool Commit)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Database, this))
			{
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "Commit", Commit);
				// Only a DbsTransaction is accepted; for anything else, the error is set and false
				// is returned. The connection is taken from the transaction and does its own
				// commit or rollback.
				if (FrameworkReferenceTransaction is DbsTransaction)
				{
					DbsTransaction TransactionObject = (DbsTransaction)FrameworkReferenceTransaction;
					DbsConnection<TConnection> Connection = (DbsConnection<TConnection>)TransactionObject.Connection;

					if (Connection.EndTransaction(TransactionObject, Commit))
					{
						return true;
					}
					else
					{
						LastError = Connection.GetLastError();
					}
				}
				else
				{
					LastError = "Reference is not a valid transaction";
				}
				return false;
			}
		}

		public bool CreateQueryReader(object ClientReferenceQuery, IQueryReader IQueryReader, out object FrameworkReferenceQuery, object FrameworkReferenceTransaction = null, IQueryClosed IQueryClosed = null, string sName = null, bool bOdbcConnectionDb2BlobCompatible = false)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Database, this))
			{
                if (FrameworkReferenceTransaction != null)
                {
                    cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "FrameworkReferenceTransaction", FrameworkReferenceTransaction.GetHashCode());
                }
				
				DbsConnection<TConnection> Connection = null;
				DbsTransaction Transaction = null;


				// With a transaction, the reader runs on the transaction's connection and no new
				// claim is made. Without one, an idle connection is claimed, and if that fails
				// LastError is already set by GetAvailableConnection.
				if (FrameworkReferenceTransaction != null)
				{
					if (FrameworkReferenceTransaction is DbsTransaction)
					{
						Transaction = (DbsTransaction)FrameworkReferenceTransaction;
						Connection = (DbsConnection<TConnection>)Transaction.Connection;
					}
					else
					{
						FrameworkReferenceQuery = null;
						LastError = "Transaction is not valid";
						return false;
					}
				}
				else if (!GetAvailableConnection(out Connection))
				{
					FrameworkReferenceQuery = null;
					return false;
				}

				// Of the three query kinds, only the reader query receives the
				// bOdbcConnectionDb2BlobCompatible flag.
				DbsQueryReaderQuery Query = new DbsQueryReaderQuery(ClientReferenceQuery, IQueryReader, Connection, Transaction, IQueryClosed, bOdbcConnectionDb2BlobCompatible);

                FrameworkReferenceQuery = Query;
                cynotor.ng.logtrace.FwTrace(Activity.Database, "FrameworkReferenceQuery{{{0}}}", FrameworkReferenceQuery.GetHashCode());

				return true;
			}
		}

		public bool CreateQueryNonQuery(object ClientReferenceQuery, IQueryNonQuery IQueryNonQuery, out object FrameworkReferenceQuery, object FrameworkReferenceTransaction = null, IQueryClosed IQueryClosed = null, string sName = null)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Database, this))
			{
                if (FrameworkReferenceTransaction != null)
                {
                    cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "FrameworkReferenceTransaction", FrameworkReferenceTransaction.GetHashCode());
                }

				DbsConnection<TConnection> Connection = null;
				DbsTransaction Transaction = null;

				// Same connection choice as CreateQueryReader: the transaction's connection if a
				// transaction is given, otherwise a newly claimed idle one.
				if (FrameworkReferenceTransaction != null)
				{
					if (FrameworkReferenceTransaction is DbsTransaction)
					{
						Transaction = (DbsTransaction)FrameworkReferenceTransaction;
						Connection = (DbsConnection<TConnection>)Transaction.Connection;
					}
					else
					{
						FrameworkReferenceQuery = null;
						LastError = "Transaction is not valid";
						return false;
					}
				}
				else if (!GetAvailableConnection(out Connection))
				{
					FrameworkReferenceQuery = null;
					return false;
				}

				DbsQueryNonQuery Query = new DbsQueryNonQuery(ClientReferenceQuery, IQueryNonQuery, Connection, Transaction, IQueryClosed);

				FrameworkReferenceQuery = Query;

				cynotor.ng.logtrace.FwTrace(Activity.Database, "FrameworkReferenceQuery{{{0}}}", FrameworkReferenceQuery.GetHashCode());

				return true;
			}
		}

		public bool CreateQueryDataTable(object ClientReferenceQuery, IQueryDataTable IQueryDataTable, out object FrameworkReferenceQuery, object FrameworkReferenceTransaction = null, IQueryClosed IQueryClosed = null, string sName = null)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Database, this))
			{
                if (FrameworkReferenceTransaction != null)
                {
                    cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "FrameworkReferenceTransaction", FrameworkReferenceTransaction.GetHashCode());
                }

				DbsConnection<TConnection> Connection = null;
				DbsTransaction Transaction = null;

				// Same connection choice as the other two query methods: the transaction's
				// connection if a transaction is given, otherwise a newly claimed idle one.
				if (FrameworkReferenceTransaction != null)
				{
					if (FrameworkReferenceTransaction is DbsTransaction)
					{
						Transaction = (DbsTransaction)FrameworkReferenceTransaction;
						Connection = (DbsConnection<TConnection>)Transaction.Connection;
					}
					else
					{
						FrameworkReferenceQuery = null;
						LastError = "Transaction is not valid";
						return false;
					}
				}
				else if (!GetAvailableConnection(out Connection))
				{
					FrameworkReferenceQuery = null;
					return false;
				}

				DbsQueryDataTableQuery Query = new DbsQueryDataTableQuery(ClientReferenceQuery, IQueryDataTable, Connection, Transaction, IQueryClosed);

				FrameworkReferenceQuery = Query;

                cynotor.ng.logtrace.FwTrace(Activity.Database, "FrameworkReferenceQuery{{{0}}}", FrameworkReferenceQuery.GetHashCode());

				return true;
			}
		}

		public ConnectionPoolStatistics GetStatistics()
		{
			// Statistics is read under the same lock that OnConnectionStateChanged holds while
			// rebuilding it.
			lock (cynotor.ng.synchronization)
			{
				return Statistics;
			}
		}
	}
}
