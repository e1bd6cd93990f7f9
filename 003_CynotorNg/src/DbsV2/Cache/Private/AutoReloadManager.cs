/*
 * Watches database table activity so that caches are reloaded when the tables they depend on
 * change. AutoReloadManager keeps one DatabaseReloadInstance per connection pool reference. It
 * creates and starts that instance on the first cache registration and cancels it when its last
 * watched table is removed. Each instance waits for the pool's up event, then runs a grouped query
 * of per-table read, insert, update and delete counters. It compares each row with the counters a
 * cache recorded at its last load and queues reloads for tables that changed or disappeared. After
 * each complete result or query error it arms a 60 second timer whose expiry runs the check again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Cynotor.Ng.TimersV2;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Fcr;
using Cynotor.Ng.DbsV2.ConnectionPool;
using Cynotor.Ng.DbsV2.ConnectionPool.Private;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;


namespace Cynotor.Ng.DbsV2.Cache.Private
{
	// ***********************************************************************
	internal class AutoReloadManager
	{
		/// <summary>
		/// Keyed by the pool's system reference object, so all caches on the same pool share one
		/// poller.
		/// </summary>
		private readonly Dictionary<object, DatabaseReloadInstance> ReloadList = new Dictionary<object, DatabaseReloadInstance>();
		/// <summary>
		/// Process-wide singleton; the private constructor below prevents any other instance.
		/// </summary>
		public static readonly AutoReloadManager Instance = new AutoReloadManager();

		private AutoReloadManager()
		{
		}

		/// <summary>
		/// The poller is created and started only the first time a cache registers on a pool, so
		/// Start runs once per poller; later caches are only added to it.
		/// </summary>
		public void RegisterForReload(object SystemReferenceConnectionPool, CacheInstance Cache)
		{
			DatabaseReloadInstance Instance;

			if (!ReloadList.TryGetValue(SystemReferenceConnectionPool, out Instance))
			{
				Instance = new DatabaseReloadInstance(SystemReferenceConnectionPool);
				ReloadList.Add(SystemReferenceConnectionPool, Instance);
				Instance.Start();
			}

			Instance.Add(Cache);
		}

		/// <summary>
		/// Does nothing for a pool that was never registered. Count counts distinct tables, not
		/// caches: two caches watching the same single table keep it at 1 until both are removed,
		/// and only then is the poller cancelled and dropped.
		/// </summary>
		public void UnregisterForReload(object SystemReferenceConnectionPool, CacheInstance Cache)
		{
			DatabaseReloadInstance Instance;
			if (ReloadList.TryGetValue(SystemReferenceConnectionPool, out Instance))
			{
				Instance.Remove(Cache);
				if (Instance.Count == 0)
				{
					Instance.Cancel();
					ReloadList.Remove(SystemReferenceConnectionPool);
				}
			}
		}
	}

	/// <summary>
	/// Per-pool poller that receives pool up and down events, timer expiries and query results for
	/// the table-activity check, and passes the results to the caches watching each table.
	/// </summary>
	internal class DatabaseReloadInstance : IQueryReader<TableData>, ITimers, IConnectionPool
	{
		private readonly object SystemReferenceConnectionPool;
		/// <summary>
		/// Maps (schema, table) to the caches watching it. Query rows are trimmed and upper-cased
		/// before lookup, and tuple string equality is case-sensitive, so keys must be trimmed and
		/// upper-case to ever match.
		/// </summary>
		private readonly Dictionary<Tuple<string, string>, List<CacheInstance>> Caches;
		private readonly string DataSource;
		/// <summary>
		/// Non-null while the 60 second wait before the next check is armed.
		/// </summary>
		private object SystemReferenceQueryTimer = null;
		/// <summary>
		/// Non-null while a check query is running; cleared at end of data or on error.
		/// </summary>
		private object SystemReferenceQuery = null;
		/// <summary>
		/// Set by pool up and down events; StartReloadCheckQuery does nothing while it is false.
		/// </summary>
		private bool IsPoolOrMirrorUp = false;

		// =======================================================================
		public DatabaseReloadInstance(object SystemReferenceConnectionPool)
		{
			this.SystemReferenceConnectionPool = SystemReferenceConnectionPool;
			// Precondition: the pool reference must implement IConnectionPoolInstance, otherwise
			// this cast throws and RegisterForReload stores no poller.
			DataSource = ((IConnectionPoolInstance)SystemReferenceConnectionPool).DataSource;
			Caches = new Dictionary<Tuple<string, string>, List<CacheInstance>>();
		}

		// =======================================================================
		public int Count { get { return Caches.Count; } }

		// =======================================================================
		public void Start()
		{
			// Only subscribes to pool events; the first check runs when IConnectionPoolUp arrives.
			using (CLogTrace.FwFunctionEntry(Activity.Cache, null))
				cynotor.ng.dbsV2.connectionpool.AddInterface(SystemReferenceConnectionPool, this);
		}

		// =======================================================================
		public void Cancel()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache, null))
			{
				if (SystemReferenceQueryTimer is object)
				{
					cynotor.ng.timersv2.Cancel(SystemReferenceQueryTimer);
					SystemReferenceQueryTimer = null;
				}

				if (SystemReferenceQuery is object)
				{
					cynotor.ng.dbsV2.query.Cancel(SystemReferenceQuery);
					SystemReferenceQuery = null;
				}

				// Without this the dropped instance would start polling again at the pool's next up.
				cynotor.ng.dbsV2.connectionpool.RemoveInterface(SystemReferenceConnectionPool, this);
			}
		}

		// =======================================================================
		public void Add(CacheInstance Cache)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache, null))
			{
				// A cache whose TablesToCheck is null adds no entries and so is never reached by
				// the check results.
				if (Cache.TablesToCheck is object)
				{
					foreach (var Table in Cache.TablesToCheck)
					{
						List<CacheInstance> TableCaches;

						if (!Caches.TryGetValue(Table, out TableCaches))
						{
							TableCaches = new List<CacheInstance>();
							Caches.Add(Table, TableCaches);
						}

						TableCaches.Add(Cache);
					}
				}
			}
		}

		// =======================================================================
		public void Remove(CacheInstance Cache)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache, null))
			{
				if (Cache.TablesToCheck is object)
				{
					foreach (var Table in Cache.TablesToCheck)
					{
						List<CacheInstance> TableCaches;
						if (Caches.TryGetValue(Table, out TableCaches))
						{
							TableCaches.Remove(Cache);
							// Dropping empty lists keeps Count equal to the number of watched
							// tables, which UnregisterForReload relies on to decide when to
							// cancel.
							if (TableCaches.Count == 0)
								Caches.Remove(Table);
						}
					}
				}
			}
		}

		private void StartReloadCheckQuery()
		{
			if (IsPoolOrMirrorUp)
			{
				// Takes a snapshot of the watched tables for this run. IQueryReaderData strikes
				// off each table the query returns, so whatever remains at end of data was not
				// reported.
				TablesRegistered.Clear();
				TablesRegistered.AddRange(Caches.Keys);
				cynotor.ng.dbsV2.query.StartReader(SystemReferenceConnectionPool, this, null, out SystemReferenceQuery, "SELECT tabschema, tabname, " +
					"SUM(rows_read) AS total_rows_read, " +
					"SUM(rows_inserted) AS total_rows_inserted, " +
					"SUM(rows_updated) AS total_rows_updated, " +
					"SUM(rows_deleted) AS total_rows_deleted " +
					"FROM TABLE(MON_GET_TABLE('','',-2)) AS t GROUP BY tabschema, tabname", delegate (object[] r)
					{
						// Columns map in order to schema, table and the four summed counters;
						// names are trimmed and upper-cased to line up with the Caches keys.
						return new TableData(Convert.ToString(r[0]).Trim().ToUpper(), Convert.ToString(r[1]).Trim().ToUpper(),
							Convert.ToInt64(r[2]), Convert.ToInt64(r[3]), Convert.ToInt64(r[4]), Convert.ToInt64(r[5]));
					}, 1000, null, true, 30, false);
			}
		}

		void ITimers.Expired(object systemReference, object clientReference)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache, null))
			{
				// Clears the timer reference first. If the pool is down, no query starts and both
				// references are null, so the next IConnectionPoolUp restarts the cycle.
				SystemReferenceQueryTimer = null;
				StartReloadCheckQuery();
			}
		}

		void IQueryReader<TableData>.IQueryReaderError(object systemReferenceQuery, object clientReferenceQuery, string description, string sqlState)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache, null))
			{
				cynotor.ng.logtrace.Log("DbsV2.Cache.IQueryReaderError Error:{0}", description);

				// retry in 60s
				SystemReferenceQuery = null;
				// Uses the same 60 second wait as after a successful run; the expiry comes back
				// through ITimers.Expired.
				cynotor.ng.timersv2.Start(60000, this, null, out SystemReferenceQueryTimer);
			}
		}

		/// <summary>
		/// Pending tables for the current run, plus a reused builder for the "SCHEMA.TABLE" text in
		/// status messages.
		/// </summary>
		private readonly List<Tuple<string, string>> TablesRegistered = new List<Tuple<string, string>>();
		private readonly StringBuilder TableBuilder = new StringBuilder();

		void IQueryReader<TableData>.IQueryReaderData(object systemReferenceQuery, object clientReferenceQuery, IEnumerable<TableData> data, bool endOfData)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache, null))
			{
				// May be called for several batches before endOfData arrives; the TablesRegistered
				// snapshot carries across those calls.
				foreach (var row in data)
				{
					var Table = Tuple.Create(row.SchemaName, row.TableName);
					TablesRegistered.Remove(Table);

					List<CacheInstance> TableCaches;

					if (Caches.TryGetValue(Table, out TableCaches))
					{
						// For each returned table that is watched, an eOk status keyed by data
						// source alias and table name is sent before the per-cache comparison.
						var StatusMessage = new StatusMessage(StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorMissingTable);
						StatusMessage.AddKeyField(StatusInterfaceData.EField.eFieldDbsAlias, DataSource);
						TableBuilder.Clear().Append(row.SchemaName).Append(".").Append(row.TableName);
						StatusMessage.AddKeyField(StatusInterfaceData.EField.eFieldTable, TableBuilder.ToString());
						cynotor.ng.fcr.Send(StatusMessage);

						foreach (var TableCache in TableCaches)
						{
							TableData TableData;
							TableCache.LastLoadTableData.TryGetValue(Table, out TableData);

							// A reload is queued when the cache has no recorded counters for the
							// table, when rows read went down, or when any insert, update or
							// delete total differs. Example: recorded read 500 and inserted 10; a
							// row with read 600 and inserted 10 queues nothing, while inserted 12
							// or read 400 queues a reload.
							if (TableData == null ||
								TableData.TotalRowsRead > row.TotalRowsRead ||
								TableData.TotalRowsInserted != row.TotalRowsInserted ||
								TableData.TotalRowsUpdated != row.TotalRowsUpdated ||
								TableData.TotalRowsDeleted != row.TotalRowsDeleted)
							{
								cynotor.ng.logtrace.FwTrace(Activity.Cache, "Table {0}.{1} has changed since last load of cache {2}", row.SchemaName, row.TableName, TableCache.Name);
								TableCache.QueueForReload(Table, row);
							}
						}
					}
				}

				// All wanted table rows are read. If TablesRegistered is not empty then at least one table is missing
				if (endOfData)
				{
					SystemReferenceQuery = null;

					foreach (var Table in TablesRegistered)
					{
						List<CacheInstance> TableCaches;

						// Every leftover table is a Caches key, since the snapshot was taken from
						// those keys. Caches that had counters at their last load queue a reload
						// with null row data; the others get an error status instead.
						if (Caches.TryGetValue(Table, out TableCaches))
						{
							foreach (var TableCache in TableCaches)
							{
								// do not query missing table if it was not missing when loaded
								if (TableCache.LastLoadTableData.ContainsKey(Table) && TableCache.LastLoadTableData[Table] != null)
								{
									cynotor.ng.logtrace.FwTrace(Activity.Cache, "Table {0}.{1} is no longer present in the AutoReload check. Reloading cache {2}", Table.Item1, Table.Item2, TableCache.Name);
									TableCache.QueueForReload(Table, null);
								}
								else
								{
									// Send error message
									var StatusMessage = new StatusMessage(StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorMissingTable);
									StatusMessage.AddKeyField(StatusInterfaceData.EField.eFieldDbsAlias, DataSource);
									TableBuilder.Clear().Append(Table.Item1).Append(".").Append(Table.Item2);
									StatusMessage.AddKeyField(StatusInterfaceData.EField.eFieldTable, TableBuilder.ToString());

									// The cache-name field joins every watcher of the table, so
									// the same message is sent once for each watcher whose last
									// load lacked the table.
									StatusMessage.AddField(StatusInterfaceData.EField.eFieldCacheName, string.Join(", ", Caches[Table].Select(a => a.Name)));
									cynotor.ng.fcr.Send(StatusMessage);
								}
							}
						}
					}

					// wait 60s and check tables again
					cynotor.ng.timersv2.Start(60000, this, null, out SystemReferenceQueryTimer);
				}
			}
		}

		// =======================================================================
		void IConnectionPool.IConnectionPoolUp(object SystemReferenceConnectionPool, object ClientReferenceConnectionPool)
		{
			IsPoolOrMirrorUp = true;
			// An up event starts a query only when no timer or query is pending, since either of
			// those already leads to the next check.
			if (SystemReferenceQueryTimer == null && SystemReferenceQuery == null)
				StartReloadCheckQuery();
		}

		// =======================================================================
		void IConnectionPool.IConnectionPoolDown(object SystemReferenceConnectionPool, object ClientReferenceConnectionPool)
		{
			// A down event only blocks new queries. A running query or armed timer is left in
			// place, and a timer that fires while the pool is down starts nothing.
			IsPoolOrMirrorUp = false;
		}
	}

	/// <summary>
	/// Immutable snapshot of one table's summed activity counters as returned by the check query,
	/// also kept by caches as their last-load baseline.
	/// </summary>
	public class TableData
	{
		// =======================================================================
		public TableData(string SchemaName, string TableName, long TotalRowsRead, long TotalRowsInserted, long TotalRowsUpdated, long TotalRowsDeleted)
		{
			this.SchemaName = SchemaName;
			this.TableName = TableName;
			this.TotalRowsRead = TotalRowsRead;
			this.TotalRowsInserted = TotalRowsInserted;
			this.TotalRowsUpdated = TotalRowsUpdated;
			this.TotalRowsDeleted = TotalRowsDeleted;
		}

		// =======================================================================
		public string SchemaName { get; private set; }
		public string TableName { get; private set; }
		public long TotalRowsRead { get; private set; }
		public long TotalRowsInserted { get; private set; }
		public long TotalRowsUpdated { get; private set; }
		public long TotalRowsDeleted { get; private set; }

		// =======================================================================
		public override string ToString()
		{
			// Yields "SCHEMA.TABLE" from the stored names, which are upper-case when they come
			// from the check query.
			return string.Format("{0}.{1}", SchemaName, TableName);
		}
	}
}
