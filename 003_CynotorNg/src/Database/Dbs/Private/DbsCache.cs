/*
 * Keeps the result of one SQL refresh command in memory as a DataTable, reloads it on a timer,
 * mirrors it to an XML file on disk, and answers queued queries against it on a small pool of
 * worker threads. Start queues a reload through cynotor.ng.dbs.cache.QueueForReload and starts the
 * workers. A reload tries the disk file and the database in an order that depends on whether a
 * first load has finished, then rearms the timer, whose Expired callback queues the next reload.
 * QueueRequest enqueues work, wakes the workers and grows or shrinks the pool from moving averages
 * of request gaps and durations. Data, the queue, the thread list and the statistics are shared
 * and changed under the cynotor.ng.synchronization lock; workers claim the current DataContainer
 * before querying and release it afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using Cynotor.Ng.DbsV2.Cache;
using Cynotor.Ng.DbsV2.Cache.Private;
using Cynotor.Ng.Fcr;
using Cynotor.Ng.LogTrace;
using Activity = Cynotor.Ng.LogTrace.Activity;
using Cynotor.Ng.TimersV2;

namespace Cynotor.Ng.Database.Dbs.Private {
	/// <summary>
	/// TConnection needs a parameterless constructor because LoadFromDatabase creates every
	/// connection with new TConnection(); the ITimers side is Expired, which fires for timers
	/// started with this object as target.
	/// </summary>
	internal class DbsCache<TConnection> : IDbsCache, ITimers where TConnection : System.Data.IDbConnection, new() {

		/// <summary>
		/// Gives each worker its own stop flag and wake event, so one worker can be retired while
		/// the others keep serving the shared queue.
		/// </summary>
		class ThreadContainer {
			public Thread Thread { get; private set; }
			public bool StopThisThread { get; private set; }
			public ManualResetEvent ThreadEvent { get; private set; }

			public ThreadContainer(Thread Thread) {
				this.Thread = Thread;
				this.ThreadEvent = new ManualResetEvent(false);

				this.StopThisThread = false;
			}

			/// <summary>
			/// The flag is set before the event so a worker woken from WaitAny already sees it when
			/// it checks its loop condition.
			/// </summary>
			public void Stop() {
				this.StopThisThread = true;
				this.ThreadEvent.Set();
			}
		}

		/// <summary>
		/// Null until the first successful load; while it is null, workers answer each request with
		/// a "No data loaded in cache" error instead of running it.
		/// </summary>
		public DataContainer Data { get; private set; }

		private readonly uint ReloadIntervalSec;
		private readonly string _RefreshCommand;
		private readonly string[] PrimaryKeyColumns;

		private TConnection DbConnection { get; set; }
		private Queue<DbsCacheQuery> RequestQueue { get; set; }
		private ManualResetEvent RequestQueuedEvent { get; set; }
		private List<ThreadContainer> RequestThreads { get; set; }

		/// <summary>
		/// Write counter for the TimeBetweenRequests ring buffer; it keeps growing and is used
		/// modulo the array length.
		/// </summary>
		private uint TimeBetweenRequestsIndex;
		/// <summary>
		/// Becomes true after more than 500 writes, from which point averages use all 500 slots
		/// instead of only the first TimeBetweenRequestsIndex slots.
		/// </summary>
		private bool TimeBetweenRequestsArrayIsFull;
		private uint RequestDurationsIndex;
		private bool RequestDurationsArrayIsFull;

		/// <summary>
		/// When true, the very first reload reads the disk file before trying the database.
		/// </summary>
		private readonly bool InitialLoadFromDisk;

		private object ReloadTimerReference;
		/// <summary>
		/// Set by a successful ExecuteQuery or LoadFromDisk; it decides the source order in
		/// ReloadThreadFunc and whether SetNewInfo restarts a first load at once.
		/// </summary>
		private bool InitialLoadCompleted;

		private bool IsStarted;
		private bool IsStopping { get; set; }
		/// <summary>
		/// Set by SetNewInfo so LoadFromDatabase closes the current connection and opens one with
		/// the new connection string; it is cleared only after that reconnect block completes
		/// without an exception.
		/// </summary>
		private bool NewInfo;

		public object ClientReferenceCache { get; private set; }
		public string CacheName { get; private set; }
		public string ConnectionName { get; private set; }
		private ICache ICache { get; set; }

		private string ConnectionString;
		public string DataSource { get; private set; }
		public string RefreshCommand { get { return this._RefreshCommand; } }
		/// <summary>
		/// Returns 0 both when no key columns were passed and when the array is null.
		/// </summary>
		public int PrimaryKeyColumnCount { get { return ((this.PrimaryKeyColumns != null) ? this.PrimaryKeyColumns.Length : 0); } }

		private string LastError { get; set; }


		/// <summary>
		/// 500-slot ring buffers in milliseconds: gaps between calls to QueueRequest, and the time
		/// from enqueue to the end of Execute.
		/// </summary>
		private double[] TimeBetweenRequests { get; set; }
		private double[] RequestDurations { get; set; }
		private DateTime LastRequestTime { get; set; }

		/// <summary>
		/// Only ever incremented, so a worker added after another was removed still gets a new
		/// number in its thread name.
		/// </summary>
		private ushort ThreadCounter { get; set; }

		public CacheStatistics Statistics { get; private set; }
		private Thread QueryThread { get; set; }

		/// <summary>
		/// Builds the connection string from the data source and credentials through DbsConnection,
		/// then records the data source for thread names and statistics.
		/// </summary>
		public DbsCache(object ClientReferenceCache, ICache ICache, string CacheName, bool InitialLoadFromDisk, string DataSource, string Username, string Password, string RefreshCommand, uint ReloadIntervalSec, params string[] PrimaryKeyColumns)
			: this(ClientReferenceCache, ICache, CacheName, string.Empty, InitialLoadFromDisk, ReloadIntervalSec, RefreshCommand, PrimaryKeyColumns) {
			this.DataSource = DataSource;
			ConnectionString = DbsConnection<TConnection>.GetConnectionString(typeof(TConnection), DataSource, Username, Password);
			Statistics.Database = DataSource;
		}

		/// <summary>
		/// Uses the given connection string as it is and derives the DataSource shown in statistics
		/// and status messages from it with Dbs.ExtractDatabaseName.
		/// </summary>
		public DbsCache(object ClientReferenceCache, ICache ICache, string CacheName, bool InitialLoadFromDisk, string ConnectionString, string RefreshCommand, uint ReloadIntervalSec, params string[] PrimaryKeyColumns)
			: this(ClientReferenceCache, ICache, CacheName, string.Empty, InitialLoadFromDisk, ReloadIntervalSec, RefreshCommand, PrimaryKeyColumns) {
			DataSource = Dbs.ExtractDatabaseName(ConnectionString);
			this.ConnectionString = ConnectionString;
			Statistics.Database = DataSource;
		}
		/// <summary>
		/// Creates one worker thread but leaves it unstarted, because Start launches every thread
		/// in RequestThreads. With this constructor alone the connection string stays unset, so
		/// Start queues no reload until SetNewInfo supplies one.
		/// </summary>
		public DbsCache(object ClientReferenceCache, ICache ICache, string CacheName, string ConnectionName, bool InitialLoadFromDisk, uint ReloadIntervalSec, string RefreshCommand, params string[] PrimaryKeyColumns) {
			this.Statistics = new CacheStatistics();
			this.ClientReferenceCache = ClientReferenceCache;
			this.ICache = ICache;

			this.CacheName = CacheName;
			this.ConnectionName = ConnectionName;
			this.ReloadIntervalSec = ReloadIntervalSec;
			this.InitialLoadFromDisk = InitialLoadFromDisk;

			this.RequestQueue = new Queue<DbsCacheQuery>();
			this.RequestQueuedEvent = new ManualResetEvent(false);
			this.RequestThreads = new List<ThreadContainer>(1);

			this._RefreshCommand = RefreshCommand;
			this.PrimaryKeyColumns = PrimaryKeyColumns;

			LastError = string.Empty;
			this.LastRequestTime = DateTime.MinValue;

			this.TimeBetweenRequests = new double[500];
			this.RequestDurations = new double[500];
			ThreadCounter = 0;

			Statistics.CacheName = CacheName;

			AddRequestThread(false);

		}

		/// <summary>
		/// Does not load anything itself; it hands this cache to the shared reload queue, and does
		/// nothing once Stop has set IsStopping.
		/// </summary>
		private void StartReloadThread() {
			using(CLogTrace.FwFunctionEntry(Activity.Database,this))
				if(!IsStopping)
					cynotor.ng.dbs.cache.QueueForReload(this);
		}
		/// <summary>
		/// Runs a full reload cycle synchronously on the caller's thread, including rearming the
		/// reload timer.
		/// </summary>
		public void PerformReload() {
			ReloadThreadFunc();
		}
		/// <summary>
		/// An explicit connection string wins; otherwise one is built only when user, password and
		/// data source are all non-empty, and in any other case the old string stays. If the cache
		/// is started but has not loaded yet, the timer is cancelled, the connection disposed and a
		/// reload queued at once; otherwise the timer is simply rearmed at the normal interval and
		/// NewInfo forces a reconnect on that next reload.
		/// </summary>
		public void SetNewInfo(string DataSource, string Username, string Password, string ConnectionString) {
			lock(cynotor.ng.synchronization) {
				using(CLogTrace.FwFunctionEntry(Activity.Database,this)) {
					cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database,"ReloadIntervalSec",ReloadIntervalSec);
					cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database,"DataSource       ",DataSource);
					cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database,"Username         ",Username);
					this.DataSource = DataSource;
					Statistics.Database = DataSource;
					NewInfo = true;
					if(!string.IsNullOrEmpty(ConnectionString))
						this.ConnectionString = ConnectionString;
					else if(!string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password) && !string.IsNullOrEmpty(DataSource))
						this.ConnectionString = DbsConnection<TConnection>.GetConnectionString(typeof(TConnection),DataSource,Username,Password);

					if(!this.InitialLoadCompleted && this.IsStarted) {
						if(this.ReloadTimerReference != null) {
							cynotor.ng.timersv2.Cancel(ReloadTimerReference);
							this.ReloadTimerReference = null;
						}
						if(this.DbConnection != null) {
							this.DbConnection.Dispose();
							this.DbConnection = default(TConnection);
						}

						cynotor.ng.logtrace.FwTrace(Activity.Database,"Starting initial load for cache {{{0}}}",GetHashCode());

						StartReloadThread();
					} else {
						if(ReloadTimerReference != null) {
							cynotor.ng.timersv2.Cancel(ReloadTimerReference);
							ReloadTimerReference = null;
						}

						StartReloadTimer(ReloadIntervalSec);
					}
				}
			}
		}
		/// <summary>
		/// Cancels any pending timer first so only one reload timer is outstanding. An interval of
		/// 0 disables reloading; otherwise seconds become milliseconds, for example 300 becomes
		/// 300000, computed in uint, so it stays exact only up to 4294967 seconds.
		/// </summary>
		private void StartReloadTimer(uint ReloadIntervalSec) {
			using(CLogTrace.FwFunctionEntry(Activity.Database,this)) {
				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database,"ReloadIntervalSec",ReloadIntervalSec);
				if(ReloadTimerReference != null)
					cynotor.ng.timersv2.Cancel(ReloadTimerReference);

				if(!IsStopping && ReloadIntervalSec > 0)
					cynotor.ng.timersv2.Start(ReloadIntervalSec * 1000,this,null,out this.ReloadTimerReference);
			}
		}
		/// <summary>
		/// The timer has fired, so its reference is cleared before the reload is queued; a later
		/// Cancel therefore does not target a finished timer.
		/// </summary>
		public void Expired(object SystemReference,object ClientReference) {
			using(CLogTrace.FwFunctionEntry(Activity.Database,this)) {
				ReloadTimerReference = null;

				StartReloadThread();
			}
		}
		public string GetLastError() {
			return LastError;
		}

		/// <summary>
		/// The pool never grows past Environment.ProcessorCount threads; Start is false only from
		/// the constructor, where the cache's own Start launches the threads later.
		/// </summary>
		private void AddRequestThread(bool Start) {
			if(RequestThreads.Count < Environment.ProcessorCount) {
				Thread t = new Thread(QueryThreadFunc);
				ThreadContainer tc = new ThreadContainer(t);
				lock(cynotor.ng.synchronization) {
					t.Name = string.Format("CacheThread<{0}>`{1}",DataSource,++ThreadCounter);
					RequestThreads.Add(tc);
					Statistics.QueryThreads = (uint)RequestThreads.Count;
				}
				if(Start)
					t.Start(tc);
			}
		}
		/// <summary>
		/// Always keeps at least one worker and retires the newest one; Stop is called outside the
		/// lock, and the worker exits once it finishes its current request.
		/// </summary>
		private void RemoveRequestThread() {
			ThreadContainer thread = null;
			lock(cynotor.ng.synchronization) {
				if(RequestThreads.Count > 1) {
					thread = RequestThreads.Last();
					RequestThreads.Remove(thread);
				}
				Statistics.QueryThreads = (uint)RequestThreads.Count;
			}
			if(thread != null) {
				thread.Stop();
			}
		}

		/// <summary>
		/// A second call returns false with LastError "Already started"; Stop does not reset
		/// IsStarted, so this instance cannot be started again after stopping.
		/// </summary>
		public bool Start() {
			using(CLogTrace.FwFunctionEntry(Activity.Database,null)) {
				if(!this.IsStarted) {
					this.IsStopping = false;

					if(!string.IsNullOrEmpty(ConnectionString))
						StartReloadThread();
					foreach(ThreadContainer tc in this.RequestThreads) {
						tc.Thread.Start(tc);
					}
					this.IsStarted = true;
					return true;
				} else {
					LastError = "Already started";
					return false;
				}
			}
		}
		/// <summary>
		/// IsStopping ends every worker loop, and setting the shared event wakes workers blocked in
		/// WaitAny so they see it; the threads are not joined here.
		/// </summary>
		public void Stop() {
			using(CLogTrace.FwFunctionEntry(Activity.Database,null)) {
				IsStopping = true;
				RequestQueuedEvent.Set();
				if(ReloadTimerReference != null)
					cynotor.ng.timersv2.Cancel(ReloadTimerReference);
				if(Data != null)
					Data.Dispose();
				lock(cynotor.ng.synchronization) {
					ICache.ICacheStopped(ClientReferenceCache,this);
				}
			}
		}
		/// <summary>
		/// Cancels the scheduled reload and queues one immediately; the reload itself then arms a
		/// new timer.
		/// </summary>
		public void ForceReload() {
			using(CLogTrace.FwFunctionEntry(Activity.Database,null)) {
				if(ReloadTimerReference != null) {
					cynotor.ng.timersv2.Cancel(ReloadTimerReference);
					ReloadTimerReference = null;
				}
				StartReloadThread();
			}
		}

		

		/// <summary>
		/// Before the first load with InitialLoadFromDisk, disk is tried first and the database is
		/// tried only if that fails. Before the first load without it, the database goes first and
		/// the disk file is the fallback. After the first load, only the database is used. A
		/// failure callback is requested only for the last source tried.
		/// </summary>
		private void ReloadThreadFunc() {
			bool Success = false;
			bool DataIsLoadFromDisk = false;

			if(!InitialLoadCompleted && InitialLoadFromDisk) {
				Success = LoadFromDisk(false);
				DataIsLoadFromDisk = Success;
			}
			if(!Success) {
				Success = LoadFromDatabase(InitialLoadCompleted || (!InitialLoadCompleted && InitialLoadFromDisk));
			}
			if(!Success && !InitialLoadCompleted && !InitialLoadFromDisk) {
				Success = LoadFromDisk(true);
				DataIsLoadFromDisk = Success;
			}

			lock(cynotor.ng.synchronization) {
				// Rearms at the normal interval only after a database load; a failure or disk data
				// retries in 10 seconds, so disk data is soon replaced by fresh database data.
				StartReloadTimer((Success && !DataIsLoadFromDisk) ? ReloadIntervalSec : 10);
			}
		}


		/// <summary>
		/// Reconnects when NewInfo is set or there is no open connection. Success is judged by the
		/// connection state afterwards, not by whether an exception occurred: unless the connection
		/// is open, the result is false and the query is not run.
		/// </summary>
		private bool LoadFromDatabase(bool CallbackOnFail) {
			try {
				if(NewInfo || DbConnection == null || DbConnection.State != ConnectionState.Open) {

					//Close the old connection if there is one
					if(DbConnection != null) {
						try { DbConnection.Close(); } catch { }

						DbConnection = default(TConnection);
					}

					if(!string.IsNullOrWhiteSpace(ConnectionString)) {
						//Create a new connection to the database
						DbConnection = new TConnection();
						DbConnection.ConnectionString = ConnectionString;
						DbConnection.Open();
						lock(cynotor.ng.synchronization) {
							// An OK status for the invalid-connection-string error once a
							// connection opens, sent with the same key as the error status below.
							StatusMessage msg = new StatusMessage(StatusInterfaceData.EErrorType.eOk,StatusInterfaceData.EError.eErrorInvalidConnectionString);
							msg.AddKeyField(StatusInterfaceData.EField.eFieldCacheName,CacheName);
							cynotor.ng.fcr.Send(msg);
						}
					} else {
						lock(cynotor.ng.synchronization) {
							StatusMessage msg = new StatusMessage(StatusInterfaceData.EErrorType.eError,StatusInterfaceData.EError.eErrorInvalidConnectionString);
							msg.AddKeyField(StatusInterfaceData.EField.eFieldCacheName,CacheName);
							msg.AddField(StatusInterfaceData.EField.eFieldDbsAlias,DataSource);
							msg.AddField(StatusInterfaceData.EField.eFieldErrorDescription,string.Format("ConnectionString: {0} is invalid",ConnectionString));
							cynotor.ng.fcr.Send(msg);
						}
					}
					NewInfo = false;
				}
			} catch(DbException ex) {
				DbException ex2 = ex;
				bool ReconnectSuccess = false;
				// Only errors that Dbs.ShouldReconnect accepts get one more Open on the same
				// connection object; a second failure replaces the error reported in the status
				// message.
				if(Dbs.ShouldReconnect(ex)) {
					try {
						DbConnection.Open();
						ReconnectSuccess = true;
					} catch(DbException second_ex) {
						ex2 = second_ex;
						ReconnectSuccess = false;
					}
				}
				if(!ReconnectSuccess) {
					lock(cynotor.ng.synchronization) {
						StatusMessage msg = new StatusMessage(StatusInterfaceData.EErrorType.eError,StatusInterfaceData.EError.eErrorDbsConnection);
						msg.AddKeyField(StatusInterfaceData.EField.eFieldCacheName,CacheName);
						msg.AddField(StatusInterfaceData.EField.eFieldDbsAlias,DataSource);
						msg.AddField(StatusInterfaceData.EField.eFieldDbsError,ex2.ErrorCode);
						msg.AddField(StatusInterfaceData.EField.eFieldDbsProblemDescription,ex2.GetBaseException().Message.Trim('\r','\n'));
						cynotor.ng.fcr.Send(msg);
					}
				}
			} catch(Exception ex) {
				lock(cynotor.ng.synchronization) {
					StatusMessage msg = new StatusMessage(StatusInterfaceData.EErrorType.eError,StatusInterfaceData.EError.eErrorDbsConnection);
					msg.AddKeyField(StatusInterfaceData.EField.eFieldCacheName,CacheName);
					msg.AddField(StatusInterfaceData.EField.eFieldDbsAlias,DataSource);
					msg.AddField(StatusInterfaceData.EField.eFieldDbsProblemDescription,ex.GetBaseException().Message.Trim('\r','\n'));
					cynotor.ng.fcr.Send(msg);
				}
			}
			if(DbConnection == null || DbConnection.State != ConnectionState.Open)
				return false;

			lock(cynotor.ng.synchronization) {
				StatusMessage msg = new StatusMessage(StatusInterfaceData.EErrorType.eOk,StatusInterfaceData.EError.eErrorDbsConnection);
				msg.AddKeyField(StatusInterfaceData.EField.eFieldCacheName,CacheName);
				cynotor.ng.fcr.Send(msg);
			}

			// The connection is open here, so the load now depends only on the refresh query.
			return ExecuteQuery(CallbackOnFail);
		}

		/// <summary>
		/// The table is named after the refresh command because that name is saved in the XML file,
		/// and LoadFromDisk compares it to detect a changed query. A DbException, either direct or
		/// wrapped in an InvalidOperationException, that Dbs.DidFailover accepts reruns the query
		/// once with retry set and CallbackOnFail forced to true.
		/// </summary>
		private bool ExecuteQuery(bool CallbackOnFail,bool retry = false) {
			DataTable data = new DataTable(this.RefreshCommand);
			try {
				var cmd = DbConnection.CreateCommand();
				cmd.CommandText = this.RefreshCommand;
			
				using(IDataReader rd = cmd.ExecuteReader()) {
					data.Load(rd);
				}

			} catch(InvalidOperationException ex) {
				if(ex.InnerException != null && ex.InnerException is DbException && !retry && Dbs.DidFailover((DbException)ex.InnerException)) {
					return ExecuteQuery(true,true);
				} else {
					data = null;
					lock(cynotor.ng.synchronization) {
						using(CLogTrace.FwFunctionEntry(Activity.Database,this)) {
							cynotor.ng.logtrace.FwTrace(Activity.Database,"Query failed (InvalidOperationException): {0}",ex.GetBaseException().Message);
							if(ex.InnerException is DbException)
								SendQueryFcr((DbException)ex.InnerException);
							if(CallbackOnFail)
								ICache.ICacheDataLoadFailed(ClientReferenceCache,this,@"Query failed");
						}
					}
					QueryThread = null;
					return false;
				}
			} catch(DbException ex) {
				data = null;
				if(!retry && Dbs.DidFailover(ex))
					return ExecuteQuery(true,true);
				lock(cynotor.ng.synchronization) {
					using(CLogTrace.FwFunctionEntry(Activity.Database,this)) {
						cynotor.ng.logtrace.FwTrace(Activity.Database,"Query failed (DbException): {0}",ex.GetBaseException().Message);
						SendQueryFcr(ex);
						if(CallbackOnFail)
							ICache.ICacheDataLoadFailed(ClientReferenceCache,this,string.Format("Query failed: {0}",ex.GetBaseException().Message));
					}
				}
				QueryThread = null;
				return false;
			}

			if(data != null) {
				// Column names are matched case-insensitively; one missing column aborts the whole
				// load, keeps the previous Data and skips writing the disk file.
				if(PrimaryKeyColumnCount > 0) {
					//Copy references to primary key columns in data set
					List<DataColumn> primaryKeys = new List<DataColumn>(this.PrimaryKeyColumns.Length);
					foreach(string pkCol in this.PrimaryKeyColumns) {
						bool columnFound = false;
						foreach(DataColumn column in data.Columns) {
							if(column.ColumnName.ToUpper().CompareTo(pkCol.ToUpper()) == 0) {
								primaryKeys.Add(column);
								columnFound = true;
								break;
							}
						}
						if(!columnFound) {
							lock(cynotor.ng.synchronization) {
								using(CLogTrace.FwFunctionEntry(Activity.Database,this)) {
									cynotor.ng.logtrace.FwTrace(Activity.Database,"Result set does not contain column: {0}",pkCol);
									// ReloadThreadFunc then rearms again with its 10-second retry,
									// and because StartReloadTimer cancels the pending timer
									// first, that shorter retry is the one that remains.
									StartReloadTimer(ReloadIntervalSec);
									if(CallbackOnFail)
										ICache.ICacheDataLoadFailed(ClientReferenceCache,this,string.Format("Result set does not contain column: {0}",pkCol));
								}
							}
							return false;
						}
					}

					//Only add primary key for the result set if we actually got valid column references
					if(primaryKeys.Count > 0) {
						try {
							// Passing true makes this unique constraint the table's primary key;
							// it throws ArgumentException when, for example, key values repeat in
							// the loaded rows.
							data.Constraints.Add("PrimaryKey",primaryKeys.ToArray(),true);
						} catch(ArgumentException ex) {
							lock(cynotor.ng.synchronization) {
								using(CLogTrace.FwFunctionEntry(Activity.Database,this)) {
									cynotor.ng.logtrace.Trace("Invalid Primary Key: {0}",ex.GetBaseException().Message);
									StartReloadTimer(ReloadIntervalSec);
									if(CallbackOnFail)
										ICache.ICacheDataLoadFailed(ClientReferenceCache,this,string.Format("Invalid Primary Key: {0}",ex.GetBaseException().Message));
								}
							}
							return false;
						}
					}
				}
				// Written before the swap; PersistToDisk catches its own errors, so a failed write
				// does not fail the load.
				PersistToDisk(data);

				DataContainer OldData = null;
				// The swap happens under the same lock that workers take when they claim a
				// container, and the old container is disposed only after it leaves the lock.
				lock(cynotor.ng.synchronization) {
					OldData = Data;
					Data = new DataContainer(data);
				}

				if(OldData != null)
					OldData.Dispose();

				lock(cynotor.ng.synchronization) {

					using(CLogTrace.FwFunctionEntry(Activity.Database,this)) {
						cynotor.ng.logtrace.FwTrace(Activity.Database,"Reload DbsCache successful!");
						Statistics.NumberOfRecords = (uint)Data.DataTable.Rows.Count;
						// A result with zero rows still counts as a successful load but is
						// reported through the separate no-data callback.
						if(Data.DataTable.Rows.Count == 0) {
							ICache.ICacheDataLoadSuccessNoData(ClientReferenceCache,this);
						} else {
							ICache.ICacheDataLoadSuccess(ClientReferenceCache,this);
						}
					}
				}

				InitialLoadCompleted = true;
				QueryThread = null;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sent as a repeating status keyed by data source; the SQL state is added only when
		/// Dbs.GetSqlState returns one, and the failing statement is attached when it is not empty.
		/// </summary>
		private void SendQueryFcr(DbException Exception) {
			StatusMessage msg = new StatusMessage(StatusInterfaceData.EErrorType.eRepeating,StatusInterfaceData.EError.eErrorDbsError);
			msg.AddKeyField(StatusInterfaceData.EField.eFieldDbsAlias,DataSource);
			string sqlState = Dbs.GetSqlState(Exception);
			if(sqlState!=null)
				msg.AddField(StatusInterfaceData.EField.eFieldDbsError,sqlState);
			msg.AddField(StatusInterfaceData.EField.eFieldDbsProblemDescription,Exception.GetBaseException().Message.TrimEnd('\r','\n'));
			if(!string.IsNullOrEmpty(this.RefreshCommand))
				msg.AddField(StatusInterfaceData.EField.eFieldDbsStatement,this.RefreshCommand);
			cynotor.ng.fcr.Send(msg);
		}

		public bool QueueRequest(DbsCacheQuery Request) {
			double averageTimeBetweenRequests = -1;
			double averageRequestDuration = -1;
			int numdberOfRequestThreads = -1;
			lock(cynotor.ng.synchronization) {
				// The stopwatch starts at enqueue, so recorded durations include the time a
				// request waits in the queue.
				Request.Stopwatch = Stopwatch.StartNew();
				RequestQueue.Enqueue(Request);
				Statistics.NumberOfQueriesQueued++;
				DateTime now = DateTime.Now;
				// The first request only sets LastRequestTime, so no gap is recorded for it.
				if(LastRequestTime > DateTime.MinValue)
					AddRequestInterval((now - LastRequestTime).TotalMilliseconds);
				LastRequestTime = now;
				// Passes the number of filled slots: all 500 once the buffer has wrapped,
				// otherwise the write index.
				averageTimeBetweenRequests = TimeBetweenRequests.Average((int)(TimeBetweenRequestsArrayIsFull ? (uint)TimeBetweenRequests.Length : TimeBetweenRequestsIndex));
				averageRequestDuration = RequestDurations.Average((int)(RequestDurationsArrayIsFull ? (uint)RequestDurations.Length : RequestDurationsIndex));
				numdberOfRequestThreads = RequestThreads.Count;
			}
			RequestQueuedEvent.Set();

			if(averageTimeBetweenRequests > -1 && averageRequestDuration > -1) {
				// Adds a worker when requests arrive at least as fast as the pool finishes them.
				// For example, 2 workers with a 40 ms average duration can take one request per 20
				// ms, so a 15 ms average gap adds a third. The pool shrinks when the gap exceeds
				// twice that per-worker figure, such as 50 ms against 40, and fewer than 5
				// requests are queued.
				if(averageTimeBetweenRequests <= averageRequestDuration / numdberOfRequestThreads && numdberOfRequestThreads < Environment.ProcessorCount) {
					AddRequestThread(true);
				} else if(numdberOfRequestThreads > 1 && averageTimeBetweenRequests > (averageRequestDuration / numdberOfRequestThreads) * 2 && RequestQueue.Count < 5) {
					RemoveRequestThread();
				}
			}

			if(Data != null) {
				// Data older than twice the reload interval raises an old-data error. For example,
				// with a 60-second interval, data 130 seconds old triggers it; otherwise an OK
				// status clears the error.
				if(ReloadIntervalSec > 0 && (DateTime.Now - Data.TimeLoaded).TotalSeconds > ReloadIntervalSec * 2) {
					StatusMessage msg = new StatusMessage(StatusInterfaceData.EErrorType.eError,StatusInterfaceData.EError.eErrorOldData);
					msg.AddKeyField(StatusInterfaceData.EField.eFieldCacheName,CacheName);
					msg.AddField(StatusInterfaceData.EField.eFieldDbsAlias,DataSource);
					msg.AddField(StatusInterfaceData.EField.eFieldDescription,string.Format("Data is {0} seconds old. Should be refreshed every {1} seconds",(DateTime.Now - Data.TimeLoaded).TotalSeconds,ReloadIntervalSec));
					cynotor.ng.fcr.Send(msg);
				} else {
					//Send FCR OK!
					StatusMessage msg = new StatusMessage(StatusInterfaceData.EErrorType.eOk,StatusInterfaceData.EError.eErrorOldData);
					msg.AddKeyField(StatusInterfaceData.EField.eFieldCacheName,CacheName);
					cynotor.ng.fcr.Send(msg);
				}
			}
			return true;
		}
		/// <summary>
		/// The caller may already hold the lock; C# monitors are re-entrant, so taking it again
		/// here does not block. The 501st value lands in slot 0 and overwrites the oldest entry.
		/// </summary>
		private void AddRequestInterval(double Duration) {
			lock(cynotor.ng.synchronization) {
				TimeBetweenRequests[TimeBetweenRequestsIndex++ % TimeBetweenRequests.Length] = Duration;
				if(!TimeBetweenRequestsArrayIsFull && TimeBetweenRequestsIndex > TimeBetweenRequests.Length) {
					TimeBetweenRequestsArrayIsFull = true;
				}
			}
		}
		private void AddRequestDuration(double Duration) {
			lock(cynotor.ng.synchronization) {
				RequestDurations[RequestDurationsIndex++ % RequestDurations.Length] = Duration;
				if(!RequestDurationsArrayIsFull && RequestDurationsIndex > RequestDurations.Length) {
					RequestDurationsArrayIsFull = true;
				}
			}
		}

		/// <summary>
		/// Waits on either the shared queue event or this worker's own stop event, resets whichever
		/// fired because both are manual-reset, then drains the queue until it is empty before
		/// waiting again.
		/// </summary>
		private void QueryThreadFunc(object data) {
			ThreadContainer tc = (ThreadContainer)data;
			ManualResetEvent[] WaitEvents = new ManualResetEvent[] { RequestQueuedEvent, tc.ThreadEvent };
			while(!IsStopping && !tc.StopThisThread) {
				int index = WaitHandle.WaitAny(WaitEvents);
				WaitEvents[index].Reset();

				while(!IsStopping && !tc.StopThisThread) {
					DbsCacheQuery Request = null;
					lock(cynotor.ng.synchronization) {
						if(RequestQueue.Count > 0) {
							Request = RequestQueue.Dequeue();
							Statistics.NumberOfQueriesQueued--;
							Statistics.NrOfQueries++;
						}
					}
					if(Request == null)
						break;

					DataContainer dataContainer = null;
					// Claiming under the lock that guards the swap means the container cannot be
					// replaced or disposed between reading Data and claiming it.
					lock(cynotor.ng.synchronization) {
						dataContainer = Data;
						if(dataContainer != null)
							dataContainer.Claim();
					}

					if(dataContainer != null) {
						try {
							Request.Execute(dataContainer.DataTable);
							Request.Stopwatch.Stop();
							// A duration is recorded only when Execute returns normally; the
							// finally block still releases the container if Execute throws.
							AddRequestDuration(Request.Stopwatch.ElapsedMilliseconds);
						} finally {
							dataContainer.Release();
						}
					} else {
						// No load has succeeded yet, so the request is answered with an error
						// rather than dropped.
						lock(cynotor.ng.synchronization) {
							using(CLogTrace.FwFunctionEntry(Activity.Database,this))
								Request.ICacheQuery.ICacheQueryError(Request.ClientReferenceCacheQuery,Request,"No data loaded in cache");
						}
					}
				}
			}
			// A worker removed by RemoveRequestThread may have reset the shared event without
			// draining the queue; waking the remaining workers keeps that request from being lost.
			RequestQueuedEvent.Set();
		}

		private bool LoadFromDisk(bool CallbackOnFail) {
			// The file is named "CacheName[DataSource].cache" under CacheFileLocation, the same
			// name PersistToDisk moves its finished file to.
			string filePathMask = Path.Combine(CacheImplementation.Instance.CacheFileLocation,string.Format("{0}[{1}]",CacheName,DataSource));
			DataTable readData = null;
			if(File.Exists(string.Format(@"{0}.cache",filePathMask))) {
				try {
					using(FileStream Stream = File.Open(string.Format(@"{0}.cache",filePathMask),FileMode.Open,FileAccess.Read,FileShare.None)) {
						DataTable table = new DataTable();
						table.ReadXml(Stream);
						readData = table;
					}
				} catch(Exception ex) {
					cynotor.ng.logtrace.Log("Failed to load cache '{0}' from disk: {1}",CacheName,ex.GetBaseException().Message);
				}
			}
			// The table name saved by ExecuteQuery is compared case-insensitively with the current
			// refresh command; data saved for a different query is discarded.
			if(readData != null && string.Compare(this.RefreshCommand,readData.TableName,true) != 0) {
				cynotor.ng.logtrace.Log("Cache '{0}' loaded from disk but query has changed. Not using this data,",CacheName);
				readData.Dispose();
				readData = null;
			}
			if(readData != null) {
				DataContainer OldData = null;
				lock(cynotor.ng.synchronization) {
					OldData = Data;
					Data = new DataContainer(readData);
				}

				if(OldData != null)
					OldData.Dispose();

				lock(cynotor.ng.synchronization) {
					using(CLogTrace.FwFunctionEntry(Activity.Database,this)) {
						cynotor.ng.logtrace.FwTrace(Activity.Database,"Data loaded from disk");
						// A disk load counts as the first load, so later reloads use only the
						// database.
						InitialLoadCompleted = true;
						Statistics.NumberOfRecords = (uint)Data.DataTable.Rows.Count;
						if(Data.DataTable.Rows.Count == 0) {
							ICache.ICacheDataLoadSuccessNoData(ClientReferenceCache,this);
						} else {
							ICache.ICacheDataLoadSuccess(ClientReferenceCache,this);
						}
					}
				}
				return true;
			} else if(CallbackOnFail) {
				lock(cynotor.ng.synchronization) {
					using(CLogTrace.FwFunctionEntry(Activity.Database,this)) {
						ICache.ICacheDataLoadFailed(ClientReferenceCache,this,"Load from disk failed");
					}
				}
			}
			return false;
		}
		/// <summary>
		/// The file is written with its schema, which keeps column types and the table name that
		/// LoadFromDisk checks. Writing to .tmpcache and then moving it means a half-written file
		/// is never left under the .cache name. Status messages are suppressed while stopping.
		/// </summary>
		private void PersistToDisk(DataTable data) {
			try {
				//write file to disk
				string filePathMask = Path.Combine(CacheImplementation.Instance.CacheFileLocation,string.Format("{0}[{1}]",CacheName,DataSource));

				if(!Directory.Exists("Caches"))
					Directory.CreateDirectory("Caches");
				using(FileStream Stream = File.Open(string.Format(@"{0}.tmpcache",filePathMask),FileMode.Create,FileAccess.Write,FileShare.None)) {
					data.WriteXml(Stream,XmlWriteMode.WriteSchema);
					Stream.Flush();
					Stream.Close();
				}

				if(File.Exists(string.Format(@"{0}.cache",filePathMask)))
					File.Delete(string.Format(@"{0}.cache",filePathMask));
				File.Move(string.Format(@"{0}.tmpcache",filePathMask),string.Format(@"{0}.cache",filePathMask));
				if(!this.IsStopping) {
					lock(cynotor.ng.synchronization) {
						StatusMessage msg = new StatusMessage(StatusInterfaceData.EErrorType.eOk,StatusInterfaceData.EError.eErrorCacheDataFileError);
						msg.AddKeyField(StatusInterfaceData.EField.eFieldDescription,string.Format("Datacache {0} failed to save to disk",CacheName));
						msg.AddKeyField(StatusInterfaceData.EField.eFieldDirectory,Directory.GetCurrentDirectory() + "\\Caches");
						cynotor.ng.fcr.Send(msg);
					}
				}
			} catch(Exception ex) {
				if(!this.IsStopping) {
					lock(cynotor.ng.synchronization) {
						StatusMessage msg = new StatusMessage(StatusInterfaceData.EErrorType.eError,StatusInterfaceData.EError.eErrorCacheDataFileError);
						msg.AddKeyField(StatusInterfaceData.EField.eFieldDescription,string.Format("Datacache {0} failed to save to disk",CacheName));
						msg.AddKeyField(StatusInterfaceData.EField.eFieldDirectory,Directory.GetCurrentDirectory() + "\\Caches");
						msg.AddField(StatusInterfaceData.EField.eFieldErrorMsg,ex.GetBaseException().Message);
						cynotor.ng.fcr.Send(msg);
					}
				}
			}
		}
	}
}
