using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Linq;
using System.Reflection;
using System.Security;
using Cynotor.Ng.Database.Dbs;
using Cynotor.Ng.Database.Dbs.Private;
using Cynotor.Ng.Database.Elastic;
using Cynotor.Ng.Database.Elastic.Private;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Database.Dbs
{
	/// <summary>
	/// Holds some basic information about the DbsV2 ConnectionPool
	/// </summary>
	public struct TDbsStats
	{
		/// <summary>
		/// Pairs a pool's framework reference with its live statistics object; the statistics are
		/// the same object the pool updates, not a snapshot.
		/// </summary>
		public TDbsStats(object FrameworkReferenceConnectionPool, ConnectionPoolStatistics Statistics) : this()
		{
			this.FrameworkReferenceConnectionPool = FrameworkReferenceConnectionPool;
			this.Statistics = Statistics;
		}
		
		public object FrameworkReferenceConnectionPool { get; private set; }
		public ConnectionPoolStatistics Statistics { get; private set; }
	}

	public class ConnectionPoolStatistics
	{

		//Queries per Second
		private DateTime LastCalculation;
		private uint LastNrOfQueries = 0;
		private int LastQueriesPerSecond = 0;


		internal ConnectionPoolStatistics()
		{
			// Not to be instantiated.
		}


		/// <summary>
		/// Name
		/// </summary>
		public string Database { get; internal set; }

		/// <summary>
		/// Numer of Connctions to Database that exist in total
		/// </summary>
		public uint PoolSize { get; internal set; }

		/// <summary>
		/// Numer of Connctions to Database that are connected
		/// </summary>
		public uint Connected { get; internal set; }

		/// <summary>
		/// Numer of Connctions that are free
		/// </summary>
		public uint Free { get; internal set; }

		/// <summary>
		/// Numer of Connctions that are currently in use
		/// </summary>
		public uint InUse { get; internal set; }

		/// <summary>
		/// Highest Numer of Concurrent Connctions uses
		/// </summary>
		public uint InUseMax { get; internal set; }

		/// <summary>
		/// Number of Queries executed via this Pool
		/// </summary>
		public uint NrOfQueries { get; internal set; }

		/// <summary>
		/// Number of Queries that waited for a connection becoming available
		/// </summary>
		public uint NrOfClaimsWhileFull { get; internal set; }

		/// <summary>
		/// Queries per second executed 
		/// </summary>
		public int QueriesPerSecond
		{
			get
			{
				var TimeStamp = DateTime.Now;
				var Diff = TimeStamp - LastCalculation;

				// LastCalculation starts at DateTime.MinValue, so the first read always
				// recalculates over a huge interval and yields a rate near zero. Later reads
				// measure from that first read.
				if (Diff.TotalMilliseconds >= 1000)
				{
					// Rate is the query delta divided by the real elapsed seconds, not a fixed
					// one-second window. Example: 4500 queries counted over 1.5 s gives 3000. The
					// value is refreshed only when a read comes at least one second after the last
					// calculation; reads inside that second return the cached rate.
					LastQueriesPerSecond = (int) ((NrOfQueries - LastNrOfQueries) / (Diff.TotalMilliseconds / 1000));
					LastCalculation = TimeStamp;
					LastNrOfQueries = NrOfQueries;
				}

				return LastQueriesPerSecond;
			}
		}

		/// <summary>
		/// Equality compares only Database; the hash is taken from Database as well, so two equal
		/// instances hash alike in hashed collections.
		/// </summary>
		public override int GetHashCode()
		{
			return Database == null ? 0 : Database.GetHashCode();
		}

		/// <summary>
		/// Equality is decided by Database name alone, so two statistics objects for the same
		/// database compare equal even when their counters differ.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (!(obj is ConnectionPoolStatistics))
			{
				return false;
			}

			if (((ConnectionPoolStatistics) obj).Database != this.Database)
			{
				return false;
			}

			return true;
		}
	}

	public class Dbs
	{
		internal static Dbs Instance => _instance;

		public Database.Elastic.Elastic elastic { get; } = ElasticImplementation.Instance;

		/// <summary>
		/// Manages queries and connectionpools
		/// </summary>
		[Obsolete("Please use DbsV2.ConnectionPool")]
		public ConnectionPool connectionpool = ConnectionPool.Instance;
		public Cache cache = Cache.Instance;

		#region Singleton Ecapsulation
		Dbs()
		{
		}
		private static Dbs _instance = new Dbs();
		#endregion

		/// <summary>
		/// Get SQLState and SQLCode from Database Exceptions
		/// </summary>
		internal static string GetSqlState(DbException ex)
		{
			Type type = ex.GetType();
			// Reflection lets any DbException subclass that exposes an Errors collection with
			// SQLState items be read without referencing its provider type. Empty string is
			// returned when nothing matches.
			PropertyInfo property = type.GetProperty("Errors");
			if (property != null)
			{
				var enumerable = property.GetValue(ex, null) as System.Collections.IEnumerable;
				FieldInfo errorCollection = type.GetField("Errors");
				if (enumerable != null)
				{
					// The first error carrying a non-null SQLState wins; later errors in the
					// collection are not looked at.
					foreach (Object error in enumerable)
					{
						var p2 = error.GetType().GetProperty("SQLState");
						if (p2 != null)
						{
							var val = p2.GetValue(error, null) as String;
							if (val != null)
							{
								return val;
							}
						}
					}
				}
			}

			return String.Empty;
		}

		internal static string ExtractDatabaseName(string ConnectionString)
		{
			return Cynotor.Ng.DbsV2.ConnectionPool.ConnectionPoolImplementation.ExtractDatabaseName(ConnectionString);
		}

		internal static bool DidFailover(DbException ex)
		{
			OdbcException oex = ex as OdbcException;
			if (oex == null && ex.InnerException != null)
				oex = ex.InnerException as OdbcException;

			if (oex != null)
			{
				// Native error -30108 marks a client that was reconnected to another server after
				// a failover. Only the OdbcException itself or its direct inner exception is
				// inspected here.
				if (oex.Errors.OfType<OdbcError>().Where((e) => e.NativeError == -30108).Count() > 0)
				{
					// error is caused because the client reconnected to another db server due to a failover
					return true;
				}
			}

			var bex = ex.GetBaseException();
			if (bex != null)
			{
				var message = bex.Message;
				if (message != null)
				{
					// Fallback for providers other than ODBC: the failover is recognised from text
					// in the innermost exception's message, so any message containing either code
					// counts as a failover.
					return (message.Contains("SQL30108N") || message.Contains("57016"));
				}
			}

			return false;
		}

		internal static bool ShouldReconnect(DbException ex)
		{
			var bex = ex.GetBaseException();
			if (bex != null)
			{
				var m = bex.Message;
				if (m != null)
				{
					// Reconnect is decided purely by substring match on the innermost exception's
					// message; an SQLSTATE or code that appears anywhere in the text, including in
					// unrelated wording, triggers it.
					return (m.Contains("HY000") || m.Contains("HY010") || m.Contains("SQL30081N") || m.Contains("SQL1776N") ||
							m.Contains("08S01") || m.Contains("57P0") ||
							m.Contains("An existing connection was forcibly closed by the remote host"));
				}
			}

			return false;
		}

		internal bool CheckDbConnectionNamespace(Type connectionType)
		{
			// The first connection type is recorded only while no cache and no pool exist yet;
			// after that every connection must come from the same namespace, so mixing providers
			// is rejected.
			if (cache.Caches.Count == 0 && connectionpool.ConnectionPools.Count == 0)
			{
				DbConnectionNamespace = connectionType.Namespace;
				return true;
			}
			else
			{
				return (DbConnectionNamespace == connectionType.Namespace);
			}
		}

		private string DbConnectionNamespace { get; set; }

		#region Init / Exit
		/// <summary>
		/// Order matters: the cache draws its connections from the pool, so the pool must start
		/// first. If the cache fails, the pool is shut down again so no half-started state remains.
		/// Elastic is started regardless and is not rolled back.
		/// </summary>
		internal bool Init()
		{
			// Init Elastic
			ElasticImplementation.Instance.Init();

			// Init ConnectionPool (shared by cache and query)
			if (connectionpool.Init())
			{
				// Init Cache (is dependent on connectionPool)
				if (cache.Init())
				{
					return true;
				}

				connectionpool.Exit();
			}

			return false;
		}

		/// <summary>
		/// Shutdown runs in reverse of Init: the cache is stopped under the shared lock before the
		/// pool it depends on is closed.
		/// </summary>
		internal void Exit()
		{
			// Exit Elastic
			ElasticImplementation.Instance.Exit();

			lock (cynotor.ng.synchronization)
			{
				// Exit Cache and clear it
				cache.Exit();
			}

			// Exit Connection pool
			connectionpool.Exit();
		}
		#endregion
	}

	public class Query
	{
		internal static Query Instance => _instance;

		private string LastError { get; set; }

		#region Singleton Ecapsulation
		private Query()
		{
			LastError = String.Empty;
		}
		private static Query _instance = new Query();
		#endregion

		#region Init / Exit
		internal bool Init()
		{
			return true;
		}

		internal void Exit()
		{
		}
		#endregion


		/// <summary>
		/// Retrieves the message of the last error. 
		/// </summary>
		/// <returns>Error text</returns>
		public string GetLastError()
		{
			// LastError is shared by all callers of this singleton and is overwritten by the next
			// failing call, so read it right after the failure under the same lock.
			lock (cynotor.ng.synchronization)
			{
				return LastError;
			}
		}

		/// <summary>
		/// Let the Dbs Manager know, which SqlStates should be ignored when trying to identify Failover-Reconnect Errors (FCR). 
		/// This speeds up the process significantly.
		/// (Db2 quite often throws "SQL30108 : A connection to the remote data source cannot be established. (SQLSTATE=01H03)" exceptions )
		/// </summary>
		/// <param name="FrameworkReferenceQuery">Framework Query Reference</param>
		/// <param name="NoFcrSqlStates">Sql States that will be handled as "No Failover-Reconnect Error"</param>
		public void SetNoFcrSqlStates(object FrameworkReferenceQuery, params string[] NoFcrSqlStates)
		{
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Database))
				{
					cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "FrameworkReferenceQuery", FrameworkReferenceQuery.GetHashCode());

					// References that are not a DbsQuery are silently ignored.
					if (FrameworkReferenceQuery is DbsQuery)
					{
						((DbsQuery) FrameworkReferenceQuery).SetNoFcrSqlStates(NoFcrSqlStates);
					}
				}
			}
		}

		/// <summary>
		/// Assigns or removes a transaction for a specific query. To remove the query from the transaction, simply use null.
		/// </summary>
		/// <param name="FrameworkReferenceQuery">Framework Query Reference from which you want to set the transaction.</param>
		/// <param name="FrameworkReferenceTransaction">Framework Transaction Reference to which you want to set the query.</param>
		/// <returns>
		/// True: Transaction was set as requested.
		/// False: Transaction was not set, use GetLastError to retrieve error message.
		/// </returns>
		public bool SetTransaction(object FrameworkReferenceQuery, object FrameworkReferenceTransaction)
		{
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Database))
				{
					cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "FrameworkReferenceQuery", FrameworkReferenceQuery.GetHashCode());

					if (FrameworkReferenceQuery is DbsQuery)
					{
						// Check Transaction
						if (FrameworkReferenceTransaction == null)
						{
							cynotor.ng.logtrace.FwTrace(Activity.Database, "Removing transaction from query");
						}
						else if (FrameworkReferenceTransaction is DbsTransaction)
						{
							cynotor.ng.logtrace.FwTrace(Activity.Database, "Switching query to FrameworkTransactionReference{{{0}}}", FrameworkReferenceTransaction.GetHashCode());
						}
						else
						{
							LastError = "FrameworkReferenceTransaction is not a valid reference";
							return false;
						}

						// Set the transaction or remove the transaction
						if (((DbsQuery) FrameworkReferenceQuery).SetTransaction((DbsTransaction) FrameworkReferenceTransaction))
						{
							return true;
						}
						else
						{
							LastError = ((DbsQuery) FrameworkReferenceQuery).GetLastError();
							return false;
						}
					}
					else
					{
						LastError = "FrameworkReferenceQuery is not a valid reference";
						return false;
					}
				}
			}
		}

		/// <summary>
		/// The query is configured and prepared for execution. This must be done before parameters are bound
		/// </summary>
		/// <param name="FrameworkReferenceQuery">Framework Query Reference to bind</param>
		/// <param name="Sql">SQL String to execute</param>
		/// <param name="Timeout">Timeout in seconds</param>
		/// <returns>
		/// True: Statement was prepared
		/// False: Statement could not be prepared, use GetLastError
		/// </returns>
		public bool PrepareStatement(object FrameworkReferenceQuery, string Sql, int Timeout = 30)
		{
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Database))
				{
					cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "FrameworkReferenceQuery", FrameworkReferenceQuery.GetHashCode());

					if (FrameworkReferenceQuery is DbsQuery)
					{
						if (((DbsQuery) FrameworkReferenceQuery).PrepareStatement(Sql, Timeout))
						{
							return true;
						}
						else
						{
							LastError = ((DbsQuery) FrameworkReferenceQuery).GetLastError();
						}
					}
					else
					{
						LastError = "FrameworkReferenceQuery is not a valid reference";
					}
					return false;
				}
			}
		}

		/// <summary>
		/// Binds a Parameter to a DBMS query.
		/// </summary>
		/// <param name="FrameworkReferenceQuery">Framework Query Reference to bind</param>
		/// <param name="ParameterName">
		/// Name of the Parameter as it appears in the query 
		/// Oracle/Sqlserver: prefixed with @ sign
		/// Db2/odbc:	marked by ? sign, do not use names.
		/// </param>
		/// <param name="ParameterTypeDb">Database type of the parameter (bool, signed/unsigned byte-uint64, single, double, datetime, string}</param>
		/// <param name="ParameterValue">Corresponding value of the parameter</param>
		/// <param name="TraceValue">Value will be made visible in the log</param>
		/// <param name="EncryptedValue">Value will be interpreted as an array of bytes and will be decrypted</param>
		/// <param name="DecryptionKey">Secure-String-Decryption-Key for inline decryption</param>
		/// <returns>
		/// True: Query was bound
		/// False: Query could not be bound, use GetLastError
		/// </returns>
		public bool BindParam(object FrameworkReferenceQuery, string ParameterName, DbType ParameterTypeDb, object ParameterValue, bool TraceValue = false, bool EncryptedValue = false, SecureString DecryptionKey = null)
		{
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Database))
				{
					cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "FrameworkReferenceQuery", FrameworkReferenceQuery.GetHashCode());

					if (TraceValue)
					{
						// The value is written to the log only when the caller asks, so values
						// that should not be traced stay out of the log by default.
						cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "ParameterValue         ", ParameterValue);
					}

					if (FrameworkReferenceQuery is DbsQuery)
					{
						if (((DbsQuery) FrameworkReferenceQuery).BindParam(ParameterName, ParameterTypeDb, ParameterValue, EncryptedValue, DecryptionKey))
						{
							return true;
						}
						else
						{
							LastError = ((DbsQuery) FrameworkReferenceQuery).GetLastError();
						}
					}
					else
					{
						LastError = "FrameworkReferenceQuery is not a valid reference";
					}
					return false;
				}
			}
		}

		/// <summary>
		/// Execute a query that obtains a result set and allows rows to be read
		/// </summary>
		/// <param name="FrameworkReferenceQuery">Framework Query Reference to execute</param>
		/// <param name="FetchCount">Number of rows that will be fetched from the DBMS</param>
		/// <param name="AutoDestroy">If this is true, query will be destroyed after it was read up to the last row. If you set this to false, make sure to call DestroyQuery manually otherwise memory will not be released.</param>
		/// <returns>
		/// True: Query was successfully started. Can be tested with EndOfFile
		/// False: Query could not be started, use GetLastError
		/// </returns>
		public bool ExecuteReader(object FrameworkReferenceQuery, uint FetchCount, bool AutoDestroy = true)
		{
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Database))
				{
					cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "FrameworkReferenceQuery", FrameworkReferenceQuery.GetHashCode());

					if (FrameworkReferenceQuery is DbsQueryReaderQuery)
					{
						DbsQueryReaderQuery Query = (DbsQueryReaderQuery) FrameworkReferenceQuery;

						// Check transaction
						if ((Query.Transaction != null) && (!Query.AutoDestroy))
						{
							if (!Query.Transaction.NewQueryAllowed(Query))
							{
								LastError = Query.Transaction.GetLastError();
								return false;
							}
						}

						// AutoDestroy and fetch count are set before the query starts, because
						// starting uses them.
						Query.AutoDestroy = AutoDestroy;
						Query.SetFetchCount(FetchCount);
						if (Query.StartQuery())
						{
							return true;
						}
						else
						{
							LastError = Query.GetLastError();
						}
					}
					else
					{
						LastError = "FrameworkReferenceQuery is not a ReaderQuery reference";
					}
					return false;
				}
			}
		}

		/// <summary>
		/// Run an INSERT, UPDATE, ALTER, DELETE Query.
		/// </summary>
		/// <param name="FrameworkReferenceQuery">Framework Query Reference to execute</param>
		/// <param name="AutoDestroy">If this is true, query will be destroyed after it was read up to the last row. If you set this to false, make sure to call DestroyQuery manually otherwise memory will not be released.</param>
		/// <returns>
		/// True: Query was successfully started.
		/// False: Query could not be started, use GetLastError
		/// </returns>
		public bool ExecuteNonQuery(object FrameworkReferenceQuery, bool AutoDestroy = true)
		{
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Database))
				{
					cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "FrameworkReferenceQuery", FrameworkReferenceQuery.GetHashCode());

					if (FrameworkReferenceQuery is DbsQueryNonQuery)
					{
						DbsQueryNonQuery Query = (DbsQueryNonQuery) FrameworkReferenceQuery;

						// Check transaction
						if ((Query.Transaction != null) && (!Query.AutoDestroy))
						{
							if (!Query.Transaction.NewQueryAllowed(Query))
							{
								LastError = Query.Transaction.GetLastError();
								return false;
							}
						}

						Query.AutoDestroy = AutoDestroy;
						if (Query.StartQuery())
						{
							return true;
						}
						else
						{
							LastError = Query.GetLastError();
						}
					}
					else
					{
						LastError = "FrameworkReferenceQuery is not a NonQuery reference";
					}
					return false;
				}
			}
		}

		/// <summary>
		/// Runs synchronous query and converts into DataTable
		/// </summary>
		/// <param name="FrameworkReferenceQuery"> Query which will be converted </param>
		/// <param name="AutoDestroy">Destroy query after converting into DataTable</param>
		/// <returns> True if Query was successfully transformed into DataTable, otherwise false </returns>
		public bool ExecuteDataTable(object FrameworkReferenceQuery, bool AutoDestroy = true)
		{
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Database))
				{
					cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "FrameworkReferenceQuery", FrameworkReferenceQuery.GetHashCode());

					if (FrameworkReferenceQuery is DbsQueryDataTableQuery)
					{
						DbsQueryDataTableQuery Query = (DbsQueryDataTableQuery) FrameworkReferenceQuery;

						// Check transaction
						if ((Query.Transaction != null) && (!Query.AutoDestroy))
						{
							if (!Query.Transaction.NewQueryAllowed(Query))
							{
								LastError = Query.Transaction.GetLastError();
								return false;
							}
						}

						Query.AutoDestroy = AutoDestroy;

						if (Query.StartQuery())
						{
							return true;
						}
						else
						{
							LastError = Query.GetLastError();
						}
					}
					else
					{
						LastError = "FrameworkReferenceQuery is not a DataTableQuery reference";
					}
					return false;
				}
			}
		}

		/// <summary>
		/// Cancels a query at the database server
		/// </summary>
		/// <param name="FrameworkReferenceQuery"> Query which will be canceled </param>
		/// <param name="DestroyQuery">Should the Query be destroyed</param>
		/// <returns> True if canceled successfully (note that behaviour is close to undefined, if query was not run yet) </returns>
		public bool Cancel(object FrameworkReferenceQuery, bool DestroyQuery = true)
		{
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Database))
				{
					cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "FrameworkReferenceQuery", FrameworkReferenceQuery.GetHashCode());

					if (FrameworkReferenceQuery is DbsQuery)
					{
						DbsQuery Query = (DbsQuery) FrameworkReferenceQuery;
						Query.Cancel();
						// A query with AutoDestroy already set releases itself, so an explicit
						// destroy is only issued for reusable queries when the caller asked for
						// it.
						if ((!Query.AutoDestroy) && DestroyQuery)
						{
							// Query cancel also releases the query.
							return this.DestroyQuery(FrameworkReferenceQuery);
						}
						else
						{
							return true;
						}
					}
					else
					{
						LastError = "FrameworkReferenceQuery is not a DataTableQuery reference";
						return false;
					}
				}
			}
		}

		/// <summary>
		/// Destroys the reference to a query definition
		/// </summary>
		/// <param name="FrameworkReferenceQuery">Framework Query Reference to Destroy</param>
		/// <returns>
		/// True: Query was released
		/// False: Query could not be released, use GetLastError. 
		/// </returns>
		public bool DestroyQuery(object FrameworkReferenceQuery)
		{
			// Query can be build from object which do not contain the private query.
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Database))
				{
					cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "FrameworkReferenceQuery", FrameworkReferenceQuery.GetHashCode());

					if (FrameworkReferenceQuery is DbsQuery)
					{
						DbsQuery Query = (DbsQuery) FrameworkReferenceQuery;
						// Only queries created with AutoDestroy false may be destroyed here;
						// auto-destroying queries release themselves and report an error instead.
						// A reference that is not a DbsQuery returns false without setting
						// LastError.
						if (!Query.AutoDestroy)
						{
							if (Query.DestroyQuery())
							{
								return true;
							}
							else
							{
								LastError = Query.GetLastError();
							}
						}
						else
						{
							LastError = "Query is not reusable. Nothing to release.";
						}
					}
					return false;
				}
			}
		}
	}
}

namespace Cynotor.Ng.Database.Dbs.Private
{
	/// <summary>
	/// Configuration data for a connection pool
	/// </summary>
	internal class ConnectionPoolBindSet
	{
		// Configuration
		[ConfigurationV2.ConfigNameValue("name")]
		public string PoolName { get; private set; }

		[ConfigurationV2.ConfigNameValue("poolsize")]
		public int PoolSize { get; private set; }

		// Pool Connection configuration
		[ConfigurationV2.ConfigNameValue("datasource", DefaultValue = "")]
		public string DataSource { get; private set; }

		[ConfigurationV2.ConfigNameValue("username", DefaultValue = "")]
		public string Username { get; private set; }

		[ConfigurationV2.ConfigNameValue("password", DefaultValue = "")]
		public string Password { get; private set; }

		[ConfigurationV2.ConfigNameValue("connectionstring", DefaultValue = "")]
		public string ConnectionString { get; private set; }

		/// <summary>
		/// The connection string is used whenever the name, user name or password is missing; all
		/// three must be set to build the connection from parts.
		/// </summary>
		public bool UseConnectionString => string.IsNullOrEmpty(PoolName) || string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password);
	}

	/// <summary>
	/// Configuration for a Cache
	/// </summary>
	internal class CacheBindSet
	{
		// Configuration
		[ConfigurationV2.ConfigNameValue("datasource")]
		public string DataSource { get; private set; }

		[ConfigurationV2.ConfigNameValue("name", DefaultValue = "")]
		public string CacheName { get; private set; }

		// Connection Pool
		[ConfigurationV2.ConfigNameValue("connectionname", DefaultValue = "")]
		public string ConnectionName { get; private set; }

		[ConfigurationV2.ConfigNameValue("username", DefaultValue = "")]
		public string Username { get; private set; }

		[ConfigurationV2.ConfigNameValue("password", DefaultValue = "")]
		public string Password { get; private set; }

		[ConfigurationV2.ConfigNameValue("connectionstring", DefaultValue = "")]
		public string ConnectionString { get; private set; }
	}

	/// <summary>
	/// Container for a DataTable object that is managed in the Cache.
	/// </summary>
	internal class DataContainer : IDisposable
	{
		public UInt16 ReferenceCount { get; private set; }
		/// <summary>
		/// Data among other things gives access to meta-data.
		/// </summary>
		public DataTable DataTable { get; private set; }
		public DateTime TimeLoaded { get; private set; }

		private bool DisposeWhenPossible { get; set; }
		private bool Disposed { get; set; }

		public DataContainer(DataTable DataTable)
		{
			// TimeLoaded records when the container was built, which is when the table was handed
			// to the cache.
			TimeLoaded = DateTime.Now;
			this.DataTable = DataTable;
			ReferenceCount = 0;
			DisposeWhenPossible = false;
			Disposed = false;
		}

		public void Claim()
		{
			lock (cynotor.ng.synchronization)
			{
				ReferenceCount++;
			}
		}

		/// <summary>
		/// Each Claim must be paired with exactly one Release. The count is a 16-bit unsigned
		/// value: a Release without a Claim wraps it to 65535, and that blocks disposal for good.
		/// </summary>
		public void Release()
		{
			lock (cynotor.ng.synchronization)
			{
				ReferenceCount--;
				if (DisposeWhenPossible)
				{
					// Disposal was requested earlier but postponed because the table was still
					// claimed; retry now that one claim is gone.
					dispose();
				}
			}
		}


		public void Dispose()
		{
			lock (cynotor.ng.synchronization)
			{
				// The request is remembered so that a later Release can finish the disposal if
				// claims are still held now.
				DisposeWhenPossible = true;

				dispose();
			}
		}


		private void dispose()
		{
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Database))
				{
					// The Disposed flag makes repeated calls harmless; the table is disposed at
					// most once and only when nobody holds it.
					if (!Disposed && ReferenceCount == 0)
					{
						cynotor.ng.logtrace.FwTrace(Activity.Database, "Disposing old table now");
						Disposed = true;
						DataTable.Dispose();
					}
				}
			}
		}
	}
}
