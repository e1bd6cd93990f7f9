using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Odbc;
using System.Data.Common;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.ConfigurationV2;

namespace Cynotor.Ng.Database.Dbs
{
	/// <summary>
	/// This class handles the ConnectionPools and Subscriptions to the Management Service. When a new client/application starts, it creates a ConnectionPool via the Framework.
	/// <para>If the framework is running with "ConnectToManagementService" set to true then each ConnectionPool will subscribe to the configuration via the Management Service, otherwise properties must be specified in the Start methods.</para>
	/// </summary>
	public class ConnectionPool : ISubScribe<Private.ConnectionPoolBindSet>
	{
		#region Variables, properties, constructor and instance

		/// <summary>
		/// Framework reference to the configuration subscription
		/// </summary>
		private Object _SystemReferenceSubscription;

		/// <summary>
		/// True when the object has been initialized
		/// </summary>
		private Boolean _Inited;

		/// <summary>
		/// The one and only instance of the ConnectionPool object
		/// </summary>
		internal static ConnectionPool Instance { get { return _instance; } }
		/// <summary>
		/// Created eagerly by the static initializer, so Instance is never null; Init must still
		/// run before pools are created from configuration.
		/// </summary>
		private static ConnectionPool _instance = new ConnectionPool();

		/// <summary>
		/// All client ConnectionPools
		/// </summary>
		internal List<Private.IDbsConnectionPoolObject> ConnectionPools { get; private set; }

		/// <summary>
		/// The last local error for the Framework.
		/// </summary>
		private String LastError { get; set; }

		/// <summary>
		/// All subscribed configurations. Used to map new configurations and already created ConnectionPools
		/// </summary>
		private Dictionary<String, Private.ConnectionPoolBindSet> ConnectionPoolConfigurations { get; set; }
	
		/// <summary>
		/// Querying object
		/// </summary>
		public Query query = Query.Instance;

		/// <summary>
		/// Constructor
		/// </summary>
		private ConnectionPool()
		{
			// Starts empty so GetLastError never returns null before the first failure.
			LastError = String.Empty;
			ConnectionPools = new List<Private.IDbsConnectionPoolObject>();
			ConnectionPoolConfigurations = new Dictionary<String, Private.ConnectionPoolBindSet>();
		}

		#endregion

		#region Framework functions

		/// <summary>
		/// Returns the last error the ConnectionPools instance had, if any
		/// </summary>
		/// <returns>The last error string</returns>
		public String GetLastError()
		{
			lock (cynotor.ng.synchronization)
			{
				// This is read under the shared lock, but Init and the configuration handlers
				// write LastError and the dictionaries without taking it.
				return LastError;
			}
		}

		/// <summary>
		/// Initializes the object. Part of Cynotor.Ng.Dbs framework startup procedure
		/// </summary>
		/// <returns>true if successful, false if not</returns>
		internal Boolean Init()
		{
			// The query object is initialized first, so a failure here leaves the subscription
			// unmade and _Inited false, and Exit then does nothing.
			if (query.Init() == false)
			{
				LastError = "failed to initialize query object";
				return false;
			}
	
			if (cynotor.InitParameters.ConnectToManagementService)
			{
				IEnumerable<Private.ConnectionPoolBindSet> currentConfigs;
				// currentConfigs returns the configurations that already exist at subscription
				// time; they are fed through NewData so they are handled the same way as later
				// ISubScribe_New events.
				cynotor.ng.configurationV2.subscribe.Start<Private.ConnectionPoolBindSet>(this, null, out _SystemReferenceSubscription, out currentConfigs, EConfigLocation.MACHINE_SYSTEM, @"database\connectionpools");
				foreach (Private.ConnectionPoolBindSet configSet in currentConfigs)
				{
					NewData(configSet);
				}
			}

			_Inited = true;
			return true;
		}

		/// <summary>
		/// Cleanup-function. Part of Cynotor.Ng.Dbs framework shutdown procedure.
		/// </summary>
		internal void Exit()
		{
			// The guard makes Exit safe to call twice or without a successful Init.
			if (_Inited)
			{
				if (cynotor.InitParameters.ConnectToManagementService)
				{
					// The subscription is cancelled before the pools are stopped, so no
					// configuration event can reach a pool that is shutting down.
					cynotor.ng.configurationV2.subscribe.Cancel(ref _SystemReferenceSubscription);
				}

				// Stop all active pools, if any.

				foreach (Private.IDbsConnectionPoolObject connectionPool in ConnectionPools)
				{
					// Pools are stopped but not removed from the list; this method never clears
					// ConnectionPools.
					connectionPool.Stop();
				}

				query.Exit();

				_Inited = false;
			}
		}

		#endregion

		#region Public functions

		/// <summary>
		/// Starts a new connection pool (usually used via CFwDLL.dll)
		/// </summary>
		/// <param name="ClientReferenceConnectionPool">Client object reference</param>
		/// <param name="FrameworkReferenceConnectionPool">returns an object used for framework reference</param>
		/// <param name="PoolName">The name of the pool. Must be unique across the system.</param>
		/// <param name="IConnectionPool">An instance of a class implementing the IConnectionPool interface</param>
		/// <param name="iRequiredConnectionCount">The amount of connections the pool should try to maintain (default is 1)</param>
		/// <returns>true if successful, false if not</returns>
		public Boolean Start(Object ClientReferenceConnectionPool, out Object FrameworkReferenceConnectionPool, String PoolName, IConnectionPool IConnectionPool, UInt16 iRequiredConnectionCount = 1)
		{
			lock (cynotor.ng.synchronization)
			{
				// The lock is re-entrant, so the generic overload can take it again on the same
				// thread.
				return this.Start<OdbcConnection>(ClientReferenceConnectionPool, out FrameworkReferenceConnectionPool, PoolName, IConnectionPool, iRequiredConnectionCount); // Set default connection to odbc, when using this method.
			}
		}

		/// <summary>
		/// Starts a new connection pool (usually used via CFwDLL.dll)
		/// </summary>
		/// <typeparam name="TConnection">The type of connection the pool should use. Must derive from IDbConnection</typeparam>
		/// <param name="ClientReferenceConnectionPool">Client object reference</param>
		/// <param name="FrameworkReferenceConnectionPool">returns an object used for framework reference</param>
		/// <param name="PoolName">The name of the pool. Must be unique across the system.</param>
		/// <param name="IConnectionPool">An instance of a class implementing the IConnectionPool interface</param>
		/// <param name="iRequiredConnectionCount">The amount of connections the pool should try to maintain (default is 1)</param>
		/// <returns>true if successful, false if not</returns>
		public Boolean Start<TConnection>(Object ClientReferenceConnectionPool, out Object FrameworkReferenceConnectionPool, String PoolName, IConnectionPool IConnectionPool, UInt16 iRequiredConnectionCount = 1) where TConnection : IDbConnection, new()
		{
			lock (cynotor.ng.synchronization)
			{
				if (cynotor.ng.dbs.CheckDbConnectionNamespace(typeof(TConnection)) == false)
				{
					FrameworkReferenceConnectionPool = null;
					LastError = "TConnection does not use the same namespace as other DB connections. This could cause conflicts.";
					return false;
				}

				// This overload depends on configuration delivered through the management service,
				// so it is refused when the framework runs without it; the explicit-settings
				// overloads are used instead.
				if (CCynotor.Instance._InitCynotorFrameworkParams.ConnectToManagementService == false)
				{
					FrameworkReferenceConnectionPool = null;
					LastError = "Framework was started without configuration";
					return false;
				}

				// Checked for completeness; with an unsigned argument only 0 fails this test.
				if (iRequiredConnectionCount < 1)
				{
					FrameworkReferenceConnectionPool = null;
					LastError = "RequiredConnectionCount cannot be lower than 1";
					return false;
				}

				Private.IDbsConnectionPoolObject objConnPoolRef = null;

				// Pool names are matched case-insensitively: configuration keys are stored
				// lower-cased, so "Main" and "MAIN" resolve to the same configuration entry.
				if (ConnectionPoolConfigurations.ContainsKey(PoolName.ToLower()))
				{
					Private.ConnectionPoolBindSet config = ConnectionPoolConfigurations[PoolName.ToLower()];

					// The configured PoolSize is cast to UInt32 without a range check; the
					// explicit-settings overloads instead reject a size of 0 before this point.
					objConnPoolRef = CreateConnectionPool<TConnection>(ClientReferenceConnectionPool, (UInt32)config.PoolSize, config.DataSource, config.Username, config.Password, config.ConnectionString, IConnectionPool, PoolName, iRequiredConnectionCount);

					if (objConnPoolRef != null)
					{
						// Only pools that already have a configuration are started here; the
						// unconfigured branch below leaves the pool registered but not started.
						objConnPoolRef.Start();
					}
				}
				else
				{
					// With no configuration yet for this name, the pool is registered with zero
					// size and no credentials and is not started; a later configuration event with
					// a matching name supplies its settings through SetNewInfo. The call still
					// returns true in this case.
					objConnPoolRef = CreateConnectionPool<TConnection>(ClientReferenceConnectionPool, 0, null, null, null, null, IConnectionPool, PoolName, iRequiredConnectionCount);
				}

				FrameworkReferenceConnectionPool = objConnPoolRef;
				if (objConnPoolRef != null)
					return true;

				// Reached only when CreateConnectionPool returned null, which happens when the
				// connection type fails the namespace check; the message text does not describe
				// that case.
				LastError = String.Format("No configuration found for pool: {0}", PoolName);
				return false;
			}
		}

		/// <summary>
		/// Starts a new connection pool when "ConnectToManagementService" is false (usually used via CFwDLL.dll)
		/// </summary>
		/// <param name="ClientReferenceConnectionPool">Client object reference</param>
		/// <param name="FrameworkReferenceConnectionPool">returns an object used for framework reference</param>
		/// <param name="iPoolSize">The amount of connections to make in total</param>
		/// <param name="sSource">The data source to use. Used in conjunction with sUsername and sPassword as paramaters to the connection string</param>
		/// <param name="sUsername">The username to login with. Used in conjunction with sSource and sPassword as paramaters to the connection string</param>
		/// <param name="sPassword">The password to login with. Used in conjunction with sSource and sUsername as paramaters to the connection string</param>
		/// <param name="IConnectionPool">An instance of a class implementing the IConnectionPool interface.</param>
		/// <param name="sPoolName">(Optional) A unique name for the connection pool</param>
		/// <param name="iRequiredConnectionCount">The amount of connections the pool should try to maintain (default is 1)</param>
		/// <returns>true if successful, false if not</returns>
		public Boolean Start(Object ClientReferenceConnectionPool, out Object FrameworkReferenceConnectionPool, UInt32 iPoolSize, String sSource, String sUsername, String sPassword, IConnectionPool IConnectionPool, String sPoolName = null, UInt16 iRequiredConnectionCount = 1)
		{
			lock (cynotor.ng.synchronization)
			{
				return this.Start<OdbcConnection>(ClientReferenceConnectionPool, out FrameworkReferenceConnectionPool, iPoolSize, sSource, sUsername, sPassword, IConnectionPool, sPoolName, iRequiredConnectionCount); // Set default connection to odbc, when using this method.
			}
		}

		/// <summary>
		/// Starts a new connection pool when "ConnectToManagementService" is false (usually used via CFwDLL.dll)
		/// </summary>
		/// <typeparam name="TConnection">The type of connection the pool should use. Must derive from IDbConnection</typeparam>
		/// <param name="ClientReferenceConnectionPool">Client object reference</param>
		/// <param name="FrameworkReferenceConnectionPool">returns an object used for framework reference</param>
		/// <param name="iPoolSize">The amount of connections to make in total</param>
		/// <param name="sSource">The data source to use. Used in conjunction with sUsername and sPassword as paramaters to the connection string</param>
		/// <param name="sUsername">The username to login with. Used in conjunction with sSource and sPassword as paramaters to the connection string</param>
		/// <param name="sPassword">The password to login with. Used in conjunction with sSource and sUsername as paramaters to the connection string</param>
		/// <param name="IConnectionPool">An instance of a class implementing the IConnectionPool interface.</param>
		/// <param name="sPoolName">(Optional) A unique name for the connection pool</param>
		/// <param name="iRequiredConnectionCount">The amount of connections the pool should try to maintain (default is 1)</param>
		/// <returns>true if successful, false if not</returns>
		public Boolean Start<TConnection>(Object ClientReferenceConnectionPool, out Object FrameworkReferenceConnectionPool, UInt32 iPoolSize, String sSource, String sUsername, String sPassword, IConnectionPool IConnectionPool, String sPoolName = null, UInt16 iRequiredConnectionCount = 1) where TConnection : IDbConnection, new()
		{
			lock (cynotor.ng.synchronization)
			{
				// The trace label falls back from the pool name to the source, and to an empty
				// string when both are null.
				using (CLogTrace.FwFunctionEntry(Activity.Database, sPoolName ?? sSource ?? String.Empty))
				{
					FrameworkReferenceConnectionPool = null;

					// Pool size must be at least 1. The required connection count is checked
					// separately and is not compared with the pool size.
					if (iPoolSize == 0)
					{
						LastError = "PoolSize cannot be 0";
						return false;
					}

					if (String.IsNullOrEmpty(sSource))
					{
						LastError = "Source cannot be null or empty";
						return false;
					}
					else if (String.IsNullOrEmpty(sUsername))
					{
						LastError = "Username cannot be null or empty";
						return false;
					}
					else if (String.IsNullOrEmpty(sPassword))
					{
						LastError = "Password cannot be null or empty";
						return false;
					}
	
					// The namespace check is repeated in CreateConnectionPool; it is done here as
					// well so the error message can include the type name.
					if (cynotor.ng.dbs.CheckDbConnectionNamespace(typeof(TConnection)) == false)
					{
						LastError = String.Format("{0} connectiontype does not use the same namespace as other DB connections. This could cause conflicts.", typeof(TConnection).Name);
						return false;
					}

					if (iRequiredConnectionCount < 1)
					{
						LastError = "RequiredConnectionCount cannot be lower than 1";
						return false;
					}

					// A null connection string means the pool builds its connection from source,
					// user and password.
					Private.IDbsConnectionPoolObject objConnPoolRef = CreateConnectionPool<TConnection>(ClientReferenceConnectionPool, iPoolSize, sSource, sUsername, sPassword, null, IConnectionPool, sPoolName, iRequiredConnectionCount);

					if (objConnPoolRef != null)
					{
						FrameworkReferenceConnectionPool = objConnPoolRef;
						objConnPoolRef.Start();
						return true;
					}
					return false;
				}
			}
		}

		/// <summary>
		/// Starts a new connection pool when "ConnectToManagementService" is false (usually used via CFwDLL.dll)
		/// </summary>
		/// <param name="ClientReferenceConnectionPool">Client object reference</param>
		/// <param name="FrameworkReferenceConnectionPool">returns an object used for framework reference</param>
		/// <param name="iPoolSize">The amount of connections to make in total</param>
		/// <param name="sConnectionString">The connection string to use, like "Driver={IBM DB2 ODBC DRIVER};Hostname=ip_to_hostname_or_dns;Port=50001;Database=database_name;Uid=username;Pwd=password;"</param>
		/// <param name="IConnectionPool">An instance of a class implementing the IConnectionPool interface.</param>
		/// <param name="sPoolName">(Optional) A unique name for the connection pool</param>
		/// <param name="iRequiredConnectionCount">The amount of connections the pool should try to maintain (default is 1)</param>
		/// <returns>true if successful, false if not</returns>
		public Boolean Start(Object ClientReferenceConnectionPool, out Object FrameworkReferenceConnectionPool, UInt32 iPoolSize, String sConnectionString, IConnectionPool IConnectionPool, String sPoolName = null, UInt16 iRequiredConnectionCount = 1)
		{
			lock (cynotor.ng.synchronization)
			{
				return this.Start<OdbcConnection>(ClientReferenceConnectionPool, out FrameworkReferenceConnectionPool, iPoolSize, sConnectionString, IConnectionPool, sPoolName, iRequiredConnectionCount); // Set default connection to odbc, when using this method.
			}
		}

		/// <summary>
		/// Starts a new connection pool when "ConnectToManagementService" is false (usually used via CFwDLL.dll)
		/// </summary>
		/// <typeparam name="TConnection">The type of connection the pool should use. Must derive from IDbConnection</typeparam>
		/// <param name="ClientReferenceConnectionPool">Client object reference</param>
		/// <param name="FrameworkReferenceConnectionPool">returns an object used for framework reference</param>
		/// <param name="iPoolSize">The amount of connections to make in total</param>
		/// <param name="sConnectionString">The connection string to use, like "Driver={IBM DB2 ODBC DRIVER};Hostname=ip_to_hostname_or_dns;Port=50001;Database=database_name;Uid=username;Pwd=password;"</param>
		/// <param name="IConnectionPool">An instance of a class implementing the IConnectionPool interface.</param>
		/// <param name="sPoolName">(Optional) A unique name for the connection pool</param>
		/// <param name="iRequiredConnectionCount">The amount of connections the pool should try to maintain (default is 1)</param>
		/// <returns>true if successful, false if not</returns>
		public Boolean Start<TConnection>(Object ClientReferenceConnectionPool, out Object FrameworkReferenceConnectionPool, UInt32 iPoolSize, String sConnectionString, IConnectionPool IConnectionPool, String sPoolName = null, UInt16 iRequiredConnectionCount = 1) where TConnection : IDbConnection, new()
		{
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Database, sPoolName ?? String.Empty))
				{
					FrameworkReferenceConnectionPool = null;

					if (iPoolSize == 0)
					{
						LastError = "PoolSize cannot be 0";
						return false;
					}

					if (String.IsNullOrEmpty(sConnectionString))
					{
						LastError = "ConnectionString cannot be null or empty";
						return false;
					}

					if (cynotor.ng.dbs.CheckDbConnectionNamespace(typeof(TConnection)) == false)
					{
						LastError = "TConnection does not use the same namespace as other DB connections. This could cause conflicts.";
						return false;
					}

					if (iRequiredConnectionCount < 1)
					{
						LastError = "RequiredConnectionCount cannot be lower than 1";
						return false;
					}

					// Source, user and password are passed as null so that only the connection
					// string is used.
					Private.IDbsConnectionPoolObject objConnPoolRef = CreateConnectionPool<TConnection>(ClientReferenceConnectionPool, iPoolSize, null, null, null, sConnectionString, IConnectionPool, sPoolName, iRequiredConnectionCount);
					if (objConnPoolRef != null)
					{
						FrameworkReferenceConnectionPool = objConnPoolRef;
						objConnPoolRef.Start();
						return true;
					}
					return false;
				}
			}
		}

		/// <summary>
		/// Helper function to create a connection pool
		/// </summary>
		/// <typeparam name="TConnection">The type of connection the pool should use. Must derive from IDbConnection</typeparam>
		/// <param name="ClientReferenceConnectionPool">Client object reference</param>
		/// <param name="iPoolSize">The amount of connections to make in total</param>
		/// <param name="sSource">The data source to use. Used in conjunction with sUsername and sPassword as paramaters to the connection string</param>
		/// <param name="sUsername">The username to login with. Used in conjunction with sSource and sPassword as paramaters to the connection string</param>
		/// <param name="sPassword">The password to login with. Used in conjunction with sSource and sUsername as paramaters to the connection string</param>
		/// <param name="sConnectionString">Connection string to use. Will override the other parameters above</param>
		/// <param name="IConnectionPool">Client connectionpool object to report to</param>
		/// <param name="sPoolName">(Optional) A unique name for the connection pool</param>
		/// <param name="iRequiredConnectionCount">The amount of connections the pool should try to maintain (default is 1)</param>
		/// <returns>null if failed or a reference to the ConnectionPool</returns>
		private Private.IDbsConnectionPoolObject CreateConnectionPool<TConnection>(Object ClientReferenceConnectionPool, UInt32 iPoolSize, String sSource, String sUsername, String sPassword, String sConnectionString, IConnectionPool IConnectionPool, String sPoolName, UInt16 iRequiredConnectionCount) where TConnection : IDbConnection, new()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Database, sPoolName ?? sSource ?? String.Empty))
			{
				if (cynotor.ng.dbs.CheckDbConnectionNamespace(typeof(TConnection)) == false)
				{
					LastError = "TConnection does not use the same namespace as other DB connections. This could cause conflicts.";
					return null;
				}

				// A null pool name becomes an empty string, so unnamed pools never match a
				// configuration entry by name.
				Private.IDbsConnectionPoolObject objConnPoolRef = new Private.DbsConnectionPool<TConnection>(ClientReferenceConnectionPool, sSource, sUsername, sPassword, sConnectionString, iPoolSize, IConnectionPool, (sPoolName ?? String.Empty), iRequiredConnectionCount);
				cynotor.ng.logtrace.FwTrace(Activity.Database, "FrameworkReferenceConnectionPool{{{0}}}", objConnPoolRef.GetHashCode());

				// Every created pool is tracked here; Stop, Exit and GetStatistics() all work from
				// this list.
				ConnectionPools.Add(objConnPoolRef);
				return objConnPoolRef;
			}
		}

		/// <summary>
		/// Stops a previously started Connection Pool
		/// </summary>
		/// <param name="FrameworkReferenceConnectionPool">The Connection Pool reference that was returned when the pool was started</param>
		public void Stop(Object FrameworkReferenceConnectionPool)
		{
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Database, null))
				{
					// GetHashCode is called without a null check, so passing null throws here
					// instead of being ignored.
					cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "FrameworkReferenceConnectionPool", FrameworkReferenceConnectionPool.GetHashCode());

					if (FrameworkReferenceConnectionPool is Private.IDbsConnectionPoolObject)
					{
						Private.IDbsConnectionPoolObject obj = (Private.IDbsConnectionPoolObject)FrameworkReferenceConnectionPool;
						// References that are unknown or already stopped are silently ignored, so
						// calling Stop twice has no effect.
						if (ConnectionPools.Contains(obj))
						{
							// The pool is removed from the list before it is stopped, so later
							// calls with this reference fail the Contains checks.
							ConnectionPools.Remove(obj);
							obj.Stop();
						}
					}
				}
			}
		}

		/// <summary>
		/// Used to query the status of a ConnectionPool
		/// </summary>
		/// <param name="FrameworkReferenceConnectionPool">The Connection Pool reference that was returned when the pool was started</param>
		/// <returns>true if the pool is up; false if the pool isn't up or the pool reference is invalid</returns>
		public Boolean IsConnectionPoolUp(Object FrameworkReferenceConnectionPool)
		{
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Database, null))
				{
					// Unlike StartTransaction, this does not check for null; a null reference
					// throws here.
					cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "FrameworkReferenceConnectionPool", FrameworkReferenceConnectionPool.GetHashCode());

					// A pool that was stopped but is still referenced is not checked against
					// ConnectionPools; its IsUp result decides.
					if (FrameworkReferenceConnectionPool is Private.IDbsConnectionPoolObject)
					{
						if (((Private.IDbsConnectionPoolObject)FrameworkReferenceConnectionPool).IsUp())
						{
							cynotor.ng.logtrace.FwTrace(Activity.Database, "Pool is UP");
							return true;
						}

						cynotor.ng.logtrace.FwTrace(Activity.Database, "Pool is DOWN");
						return false;
					}
					else
						return false;
				}
			}
		}

		/// <summary>
		/// Starts a new transaction on the connection pool
		/// </summary>
		/// <param name="FrameworkReferenceConnectionPool">The Connection Pool reference that was returned when the pool was started</param>
		/// <param name="ITransaction">An instance of a class implementing the ITransaction interface. This is the instance that is responsible for callbacks</param>
		/// <param name="ClientReferenceTransaction">A client reference to the transaction that is being initiated for reference given in callbacks</param>
		/// <param name="FrameworkReferenceTransaction">A reference to the transaction that is being initiated for reference given in any following calls</param>
		/// <param name="ITransactionQuery">(Optional) A query object that is used to query/update the database with. It is optional to allow for multiple transaction using the same object</param>
		/// <param name="IsolationLevel">(Optional) Specifies the transaction locking behavior for the transaction. When left unspecified, the default of the source is used.</param>
		/// <returns>true if successful, false if not</returns>
		public Boolean StartTransaction(Object FrameworkReferenceConnectionPool, ITransaction ITransaction, Object ClientReferenceTransaction, out Object FrameworkReferenceTransaction, ITransactionQuery ITransactionQuery = null, IsolationLevel IsolationLevel = IsolationLevel.Unspecified)
		{
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Database, null))
				{
					cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "FrameworkReferenceConnectionPool", (FrameworkReferenceConnectionPool == null ? 0 : FrameworkReferenceConnectionPool.GetHashCode()));

					FrameworkReferenceTransaction = null;
					if (FrameworkReferenceConnectionPool == null)
					{
						LastError = "FrameworkReferenceConnectionPool is null";
						return false;
					}

					if (FrameworkReferenceConnectionPool is Private.IDbsConnectionPoolObject)
					{
						Private.IDbsConnectionPoolObject obj = (Private.IDbsConnectionPoolObject)FrameworkReferenceConnectionPool;
						// Rejecting pools that are no longer in the list keeps new transactions
						// off pools that were removed with Stop.
						if (ConnectionPools.Contains(obj))
						{
							if (obj.StartTransaction(ITransaction, ClientReferenceTransaction, out FrameworkReferenceTransaction, ITransactionQuery, IsolationLevel))
							{
								return true;
							}
							else
								LastError = obj.GetLastError();
						}
						else
						{
							LastError = "Pool wasn't found. Was it stopped?";
						}
					}
					else
					{
						LastError = "Reference is not a valid ConnectionPool reference";
					}
					return false;
				}
			}
		}

		/// <summary>
		/// Used to cancel an initiated transaction. This will stop the transaction and rollback any updates.
		/// <para>Transaction must already been run to be cancellable</para>
		/// </summary>
		/// <param name="FrameworkReferenceTransaction">Current Transaction reference that was returned when the transaction was created</param>
		public void CancelTransaction(Object FrameworkReferenceTransaction)
		{
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Database, null))
				{
					// A null reference throws at GetHashCode; a reference of the wrong type is
					// silently ignored and no error is recorded.
					cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "FrameworkReferenceTransaction", FrameworkReferenceTransaction.GetHashCode());

					if (FrameworkReferenceTransaction is Private.DbsTransaction)
					{
						((Private.DbsTransaction)FrameworkReferenceTransaction).Cancel();
					}
				}
			}
		}

		/// <summary>
		/// Used when finishing a transaction; either committing or rollback the changes
		/// <para>Transaction must already been run to be cancellable</para>
		/// </summary>
		/// <param name="FrameworkReferenceTransaction">Current Transaction reference that was returned when the transaction was created</param>
		/// <param name="bCommit">true if changes should be committed, false if changes should be rolled back</param>
		public Boolean EndTransaction(Object FrameworkReferenceTransaction, Boolean bCommit)
		{	
			lock (cynotor.ng.synchronization)
			{			
				using (CLogTrace.FwFunctionEntry(Activity.Database, null))
				{
					cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "FrameworkReferenceTransaction", FrameworkReferenceTransaction.GetHashCode());
					cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "bCommit                      ", bCommit);

					if (FrameworkReferenceTransaction is Private.DbsTransaction)
					{
						Private.DbsTransaction transaction = (Private.DbsTransaction)FrameworkReferenceTransaction;

						// The transaction carries its owning pool, so the caller does not pass a
						// pool reference here.
						if (transaction.ConnectionPool.EndTransaction(FrameworkReferenceTransaction, bCommit))
						{
							return true;
						}
						else
							LastError = transaction.ConnectionPool.GetLastError();
					}
					else
					{
						LastError = "Reference is not a valid transaction";
					}
					return false;
				}
			}
		}

		/// <summary>
		/// Creates a new IQueryReader query task and adds it to the dispatch queue
		/// </summary>
		/// <param name="ClientReferenceQuery">Client reference object for query</param>
		/// <param name="FrameworkReferenceConnectionPool">ConnectionPool reference</param>
		/// <param name="IQueryReader">An instance of a type implementing the IQueryReader interface</param>
		/// <param name="FrameworkReferenceQuery">Returns a Framework reference query object</param>
		/// <param name="FrameworkReferenceTransaction">(Optional) A reference to an already opened transaction</param>
		/// <param name="IQueryClosed">(Optional) A Query Closed interface implemented object</param>
		/// <param name="sName">(Optional) The name of the Query</param>
		/// <param name="bOdbcConnectionDb2BlobCompatible">(Optional) True if transaction should attempt to handle blob data if any</param>
		/// <returns>true if successful, false if not</returns>
		public Boolean CreateQueryReader(Object ClientReferenceQuery, Object FrameworkReferenceConnectionPool, IQueryReader IQueryReader, out Object FrameworkReferenceQuery, Object FrameworkReferenceTransaction = null, IQueryClosed IQueryClosed = null, String sName = null, Boolean bOdbcConnectionDb2BlobCompatible = false)
		{
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Database, null))
				{
					cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "FrameworkReferenceConnectionPool", (FrameworkReferenceConnectionPool == null ? 0 : FrameworkReferenceConnectionPool.GetHashCode()));

					FrameworkReferenceQuery = null;

					if (FrameworkReferenceConnectionPool == null)
					{
						LastError = "FrameworkReferenceConnectionPool is null";
						return false;
					}

					if (IQueryReader == null)
					{
						LastError = "Must supply a IQueryReader implementation";
						return false;
					}

					if (FrameworkReferenceTransaction != null)
					{
						if (FrameworkReferenceTransaction is Private.DbsTransaction)
						{
							// The transaction is checked before the pool reference, so a closed
							// transaction is reported even if the pool reference is also invalid.
							if (((Private.DbsTransaction)FrameworkReferenceTransaction).NewQueryAllowed(null) == false)
							{
								LastError = ((Private.DbsTransaction)FrameworkReferenceTransaction).GetLastError();
								return false;
							}
						}
						else
						{
							LastError = "FrameworkReferenceTransaction is not valid";
							return false;
						}
					}

					// Unlike StartTransaction, query creation does not check ConnectionPools, so a
					// pool stopped through Stop still receives the call.
					if (FrameworkReferenceConnectionPool is Private.IDbsConnectionPoolObject)
					{
						Private.IDbsConnectionPoolObject obj = (Private.IDbsConnectionPoolObject)FrameworkReferenceConnectionPool;
						if (obj.CreateQueryReader(ClientReferenceQuery, IQueryReader, out FrameworkReferenceQuery, FrameworkReferenceTransaction, IQueryClosed, sName, bOdbcConnectionDb2BlobCompatible))
						{
							return true;
						}
						else
							LastError = obj.GetLastError();
					}
					else
					{
						LastError = "Reference is not a valid ConnectionPool";
					}
					return false;
				}
			}
		}

		/// <summary>
		/// Creates a new IQueryNonQuery query task and adds it to the dispatch queue
		/// </summary>
		/// <param name="ClientReferenceQuery">Client reference object for query</param>
		/// <param name="FrameworkReferenceConnectionPool">ConnectionPool reference</param>
		/// <param name="IQueryNonQuery">An instance of a type implementing the IQueryNonQuery interface</param>
		/// <param name="FrameworkReferenceQuery">Returns a Framework reference query object</param>
		/// <param name="FrameworkReferenceTransaction">(Optional) A reference to an already opened transaction</param>
		/// <param name="IQueryClosed">(Optional) A Query Closed interface implemented object</param>
		/// <param name="sName">(Optional) The name of the Query</param>
		/// <returns>true if successful, false if not</returns>
		public Boolean CreateQueryNonQuery(Object ClientReferenceQuery, Object FrameworkReferenceConnectionPool, IQueryNonQuery IQueryNonQuery, out Object FrameworkReferenceQuery, Object FrameworkReferenceTransaction = null, IQueryClosed IQueryClosed = null, String sName = null)
		{
			lock (cynotor.ng.synchronization)
			{			
				using (CLogTrace.FwFunctionEntry(Activity.Database, null))
				{
					cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "FrameworkReferenceConnectionPool", (FrameworkReferenceConnectionPool == null ? 0 : FrameworkReferenceConnectionPool.GetHashCode()));

					FrameworkReferenceQuery = null;

					if (FrameworkReferenceConnectionPool == null)
					{
						LastError = "FrameworkReferenceConnectionPool is null";
						return false;
					}

					if (IQueryNonQuery == null)
					{
						LastError = "Must supply a IQueryNonQuery implementation";
						return false;
					}

					if (FrameworkReferenceTransaction != null)
					{
						if (FrameworkReferenceTransaction is Private.DbsTransaction)
						{
							if (((Private.DbsTransaction)FrameworkReferenceTransaction).NewQueryAllowed(null) == false)
							{
								LastError = ((Private.DbsTransaction)FrameworkReferenceTransaction).GetLastError();
								return false;
							}
						}
						else
						{
							LastError = "FrameworkReferenceTransaction is not valid";
							return false;
						}
					}

					if (FrameworkReferenceConnectionPool is Private.IDbsConnectionPoolObject)
					{
						Private.IDbsConnectionPoolObject obj = (Private.IDbsConnectionPoolObject)FrameworkReferenceConnectionPool;
						if (obj.CreateQueryNonQuery(ClientReferenceQuery, IQueryNonQuery, out FrameworkReferenceQuery, FrameworkReferenceTransaction, IQueryClosed, sName))
						{
							return true;
						}
						else
							LastError = obj.GetLastError();
					}
					else
					{
						LastError = "Reference is not a valid ConnectionPool";
					}
					return false;
				}
			}
		}

		/// <summary>
		/// Creates a new IQueryDataTable query task and adds it to the dispatch queue
		/// </summary>
		/// <param name="ClientReferenceQuery">Client reference object for query</param>
		/// <param name="FrameworkReferenceConnectionPool">ConnectionPool reference</param>
		/// <param name="IQueryDataTable">An instance of a type implementing the IQueryDataTable interface</param>
		/// <param name="FrameworkReferenceQuery">Returns a Framework reference query object</param>
		/// <param name="FrameworkReferenceTransaction">(Optional) A reference to an already opened transaction</param>
		/// <param name="IQueryClosed">(Optional) A Query Closed interface implemented object</param>
		/// <param name="sName">(Optional) The name of the Query</param>
		/// <returns>true if successful, false if not</returns>
		public Boolean CreateQueryDataTable(Object ClientReferenceQuery, Object FrameworkReferenceConnectionPool, IQueryDataTable IQueryDataTable, out Object FrameworkReferenceQuery, Object FrameworkReferenceTransaction = null, IQueryClosed IQueryClosed = null, String sName = null)
		{
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Database, null))
				{
					cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "FrameworkReferenceConnectionPool", (FrameworkReferenceConnectionPool == null ? 0 : FrameworkReferenceConnectionPool.GetHashCode()));

					FrameworkReferenceQuery = null;

					if (FrameworkReferenceConnectionPool == null)
					{
						LastError = "FrameworkReferenceConnectionPool is null";
						return false;
					}

					if (IQueryDataTable == null)
					{
						LastError = "Must supply a IQueryDataTable implementation";
						return false;
					}

					if (FrameworkReferenceTransaction != null)
					{
						if (FrameworkReferenceTransaction is Private.DbsTransaction)
						{
							if (((Private.DbsTransaction)FrameworkReferenceTransaction).NewQueryAllowed(null) == false)
							{
								LastError = ((Private.DbsTransaction)FrameworkReferenceTransaction).GetLastError();
								return false;
							}
						}
						else
						{
							LastError = "FrameworkReferenceTransaction is not valid";
							return false;
						}
					}

					if (FrameworkReferenceConnectionPool is Private.IDbsConnectionPoolObject)
					{
						Private.IDbsConnectionPoolObject obj = (Private.IDbsConnectionPoolObject)FrameworkReferenceConnectionPool;
						if (obj.CreateQueryDataTable(ClientReferenceQuery, IQueryDataTable, out FrameworkReferenceQuery, FrameworkReferenceTransaction, IQueryClosed, sName))
						{
							return true;
						}
						else
							LastError = obj.GetLastError();
					}
					else
					{
						LastError = "Reference is not a valid ConnectionPool";
					}
					return false;
				}
			}
		}

		/// <summary>
		/// Returns a statistics object that holds various information for a Connection Pool
		/// </summary>
		/// <param name="FrameworkReferenceConnectionPool">A reference to a connection pool ($started/valid)</param>
		/// <returns>null if not successful or a ConnectionPoolStatistics object</returns>
		public ConnectionPoolStatistics GetStatistics(Object FrameworkReferenceConnectionPool)
		{
			lock (cynotor.ng.synchronization)
			{
				// The null test is redundant with "is", which is already false for null; the
				// result is the same.
				if (FrameworkReferenceConnectionPool != null && FrameworkReferenceConnectionPool is Private.IDbsConnectionPoolObject)
				{
					return ((Private.IDbsConnectionPoolObject)FrameworkReferenceConnectionPool).GetStatistics();
				}
				LastError = "FrameworkReferenceConnectionPool is not valid";
				return null;
			}
		}

		/// <summary>
		/// Returns a statistics object that holds various information for every Connection Pool
		/// 
		/// Note: If you'd like to collect these information on a regular basis you should do this using the <see cref="GetStatistics(Object)"/> function.
		/// </summary>
		/// <returns>null if not successful or a TConnectionPoolStatistics object</returns>
		public IEnumerable<TDbsStats> GetStatistics()
		{
			lock (cynotor.ng.synchronization)
			{
				// A new list is built under the lock so callers can enumerate it after the lock is
				// released.
				List<TDbsStats> res = new List<TDbsStats>();
				foreach (Private.IDbsConnectionPoolObject cpo in ConnectionPools)
				{
					res.Add(new TDbsStats(cpo, cpo.GetStatistics()));
				}
				return res;
			}
		}

		#endregion

		#region Management handling

		/// <summary>
		/// Triggered when a new ConnectionPool is detected for your user
		/// </summary>
		/// <param name="newConfig">Information about the new ConnectionPool for you</param>
		void ISubScribe<Private.ConnectionPoolBindSet>.ISubScribe_New(Object systemReferenceSubScribe, Object clientReference, EConfigLocation location, string key, Private.ConnectionPoolBindSet newConfig)
		{
			NewData(newConfig);
		}

		/// <summary>
		/// Triggered when settings for a ConnectionPool changes
		/// </summary>
		/// <param name="oldConfig">Old information about the ConnectionPool</param>
		/// <param name="newConfig">New information about the ConnectionPool</param>
		void ISubScribe<Private.ConnectionPoolBindSet>.ISubScribe_Changed(Object systemReferenceSubScribe, Object clientReference, EConfigLocation location, string key, Private.ConnectionPoolBindSet oldConfig, Private.ConnectionPoolBindSet newConfig)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Database, null))
			{
				Private.IDbsConnectionPoolObject _ConnectionPoolRef = null;

				if (oldConfig != null)
				{
					// The old entry is removed first, so a change that keeps the same name is not
					// reported as a duplicate when the new entry is added below.
					ConnectionPoolConfigurations.Remove(oldConfig.PoolName.ToLower());

					// The pool is looked up by its old name so that a renamed configuration still
					// reaches the pool that is already running.
					_ConnectionPoolRef = ConnectionPools.Where(a => a.GetPoolName().ToLower() == oldConfig.PoolName.ToLower()).FirstOrDefault();
				}

				if (newConfig != null)
				{
					if (!ConnectionPoolConfigurations.ContainsKey(newConfig.PoolName.ToLower()))
					{
						ConnectionPoolConfigurations.Add(newConfig.PoolName.ToLower(), newConfig);

						// The pool found under the old name is kept when it exists; otherwise the
						// pool is looked up by the new name.
						if (_ConnectionPoolRef == null)
						{
							_ConnectionPoolRef = ConnectionPools.Where(a => a.GetPoolName().ToLower() == newConfig.PoolName.ToLower()).FirstOrDefault();
						}

						if (_ConnectionPoolRef != null)
						{
							// The connection string form is passed on when the configuration
							// carries one; the name is passed lower-cased, while NewData passes it
							// as configured.
							if (!String.IsNullOrEmpty(newConfig.ConnectionString))
								_ConnectionPoolRef.SetNewInfo(newConfig.ConnectionString, (UInt32)newConfig.PoolSize, newConfig.PoolName.ToLower());
							else
								_ConnectionPoolRef.SetNewInfo(newConfig.DataSource, newConfig.Username, newConfig.Password, (UInt32)newConfig.PoolSize, newConfig.PoolName.ToLower());
						}
					}
					else
					{
						// A changed configuration that collides with another pool's name is
						// dropped; the old entry has already been removed above, so this name then
						// has no configuration at all.
						cynotor.ng.logtrace.Log("Duplicate ConnectionPool name in configuration: {0}", newConfig.PoolName);
					}
				}
			}
		}
		
		/// <summary>
		/// Triggered when settings for a ConnectionPool is removed
		/// </summary>
		/// <param name="deletedConfig">Old information about the ConnectionPool</param>
		void ISubScribe<Private.ConnectionPoolBindSet>.ISubScribe_Deleted(Object systemReferenceSubScribe, Object clientReference, EConfigLocation location, string key, Private.ConnectionPoolBindSet deletedConfig)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Database, null))
			{
				Private.IDbsConnectionPoolObject _ConnectionPoolRef = null;

				if (deletedConfig != null)
				{
					// Remove the configuration
					ConnectionPoolConfigurations.Remove(deletedConfig.PoolName.ToLower());

					foreach (Private.IDbsConnectionPoolObject cpo in ConnectionPools)
					{
						// This comparison is lower-cased, like the lookups used elsewhere, so
						// the pool is found regardless of the configuration's casing.
						if (cpo.GetPoolName().ToLower() == deletedConfig.PoolName.ToLower())
						{
							_ConnectionPoolRef = cpo;
							break;
						}
					}

					if (_ConnectionPoolRef != null)
					{
						// The pool is stopped but stays in ConnectionPools, so client references
						// to it are still accepted by the query and transaction methods.
						_ConnectionPoolRef.Stop();
					}
				}
			}
		}

		/// <summary>
		/// Helper function to handle new configuration data for either a new Connection Pool or overriding a previous new data
		/// </summary>
		/// <param name="newConfig">Configuration for a Connection Pool</param>
		private void NewData(Private.ConnectionPoolBindSet newConfig)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Database, null))
			{
				// The first configuration seen for a name wins; a later entry with the same name,
				// compared case-insensitively, is only logged and does not replace it.
				if (!ConnectionPoolConfigurations.ContainsKey(newConfig.PoolName.ToLower()))
				{
					Boolean gotConnectionString = !String.IsNullOrEmpty(newConfig.ConnectionString);

					// A configuration is accepted when it has either a full
					// DataSource/Username/Password triple or a non-empty ConnectionString; the
					// non-short-circuit "|" evaluates both sides, with the same result as "||"
					// here.
					if ((!String.IsNullOrEmpty(newConfig.DataSource) && !String.IsNullOrEmpty(newConfig.Username) && !String.IsNullOrEmpty(newConfig.Password)) | gotConnectionString)
					{
						ConnectionPoolConfigurations.Add(newConfig.PoolName.ToLower(), newConfig);

						// A pool already started before its configuration arrived is found here
						// and receives its settings now.
						Private.IDbsConnectionPoolObject _ConnectionPoolRef = ConnectionPools.Where(a => a.GetPoolName().ToLower() == newConfig.PoolName.ToLower()).FirstOrDefault();

						if (_ConnectionPoolRef != null)
						{
							// Supply new info to connection pool
							if (gotConnectionString)
								_ConnectionPoolRef.SetNewInfo(newConfig.ConnectionString, (UInt32)newConfig.PoolSize, newConfig.PoolName);
							else
								_ConnectionPoolRef.SetNewInfo(newConfig.DataSource, newConfig.Username, newConfig.Password, (UInt32)newConfig.PoolSize, newConfig.PoolName);
						}
					}
					else
					{
						// Invalid configurations are not stored, so a later valid entry with the
						// same name is still accepted.
						cynotor.ng.logtrace.Log("Received invalid configuration for ConnectionPool: {0}. Missing either DataSource, Username and/or Password, or missing ConnectionString", newConfig.PoolName);
					}
				}
				else
				{
					cynotor.ng.logtrace.Log("Duplicate ConnectionPool name in configuration: {0}", newConfig.PoolName);
				}
			}
		}

		#endregion
	}
}
