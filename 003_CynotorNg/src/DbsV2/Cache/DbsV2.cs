/*
 * Declares the public contracts for the second database layer, plus internal interfaces for pool
 * instances and single connections. The public side covers a connection pool, the queries and
 * transactions run on it, a cache loaded by SQL, and a step-control service. Most Start methods
 * take a callback interface and an opaque client reference, return an opaque system reference
 * through an out parameter, and report back through the callback with both references so the
 * caller can match results to requests. References chain from one call to the next: a pool
 * reference feeds Transaction.Start, a pool or transaction reference feeds each query, and a cache
 * reference feeds RegisterDictionary and RegisterIntervalTree.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;

using Cynotor.Ng.DbsV2.Cache;
using Cynotor.Ng.DbsV2.ConnectionPool;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using Cynotor.Ng.DbsV2.ConnectionPool.Query.Private;
using Cynotor.Ng.DbsV2.ConnectionPool.Transaction;
using Cynotor.Ng.DbsV2.ConnectionPool.Transaction.Private;
using Cynotor.Ng.DbsV2.Query;
using Cynotor.Ng.DbsV2.StepControl;
using Cynotor.Ng.DbsV2.StepControl.Create;
using Cynotor.Ng.DbsV2.StepControl.Handler;

namespace Cynotor.Ng.DbsV2.Cache
{
    /// <summary>
    /// The three Start overloads differ in one argument: an int reloadInterval, a generalInfoID
    /// with its table name, or a sequence of string pairs in tablesToCheck. All other arguments are
    /// the same.
    /// </summary>
    public interface Cache
    {
        /// <summary>
        /// unlockedRowToObject turns each object[] row into one TValue. The system reference is an
        /// untyped object, so the compiler cannot check that the TValue given later to
        /// GetIEnumerable or the Register methods matches the one used here.
        /// </summary>
        void Start<TValue>(object systemReferenceConnectionPoolOrMirror, ICache interfaceCache, object clientReferenceCache, out object systemReferenceCache, string name, string sql, int reloadInterval, bool initialLoadFromDisk, Converter<object[], TValue> unlockedRowToObject, string dependencyV1Name = null, object dependencyV2NameOrEnum = null, string dependencyV2ConfigurationName = null);
        /// <summary>
        /// generalInfoTable has a default, so callers only pass it when the id lives in a different
        /// table.
        /// </summary>
        void Start<TValue>(object systemReferenceConnectionPoolOrMirror, ICache interfaceCache, object clientReferenceCache, out object systemReferenceCache, string name, string sql, string generalInfoID, bool initialLoadFromDisk, Converter<object[], TValue> unlockedRowToObject, string generalInfoTable = "STATUSER.GENERALINFO", string dependencyV1Name = null, object dependencyV2NameOrEnum = null, string dependencyV2ConfigurationName = null);
        /// <summary>
        /// Each tuple in tablesToCheck holds two strings. This overload takes neither an interval
        /// nor a general-info id.
        /// </summary>
        void Start<TValue>(object systemReferenceConnectionPoolOrMirror, ICache interfaceCache, object clientReferenceCache, out object systemReferenceCache, string name, string sql, IEnumerable<Tuple<string, string>> tablesToCheck, bool initialLoadFromDisk, Converter<object[], TValue> unlockedRowToObject, string dependencyV1Name = null, object dependencyV2NameOrEnum = null, string dependencyV2ConfigurationName = null);
        /// <summary>
        /// Builds a keyed view over a started cache: it takes the cache reference and returns a
        /// separate collection reference, which is the one GetDictionary expects.
        /// unlockedValueToKey maps each TValue to its TKey.
        /// </summary>
        void RegisterDictionary<TKey, TValue>(object systemReferenceCache, ICache interfaceCache, object clientReferenceCollection, out object systemReferenceCollection, Converter<TValue, TKey> unlockedValueToKey, string dependencyV1Name = null, object dependencyV2NameOrEnum = null, string dependencyV2ConfigurationName = null);
        /// <summary>
        /// Like RegisterDictionary, but maps each value to a Range&lt;TValue&gt;. The returned
        /// collection reference is the one GetIntervalTree takes.
        /// </summary>
        void RegisterIntervalTree<TValue>(object systemReferenceCache, ICache interfaceCache, object clientReferenceCollection, out object systemReferenceCollection, Converter<TValue, Range<TValue>> unlockedValueToRange, string dependencyV1Name = null, object dependencyV2NameOrEnum = null, string dependencyV2ConfigurationName = null);
        void Cancel(object systemReferenceCache);
        /// <summary>
        /// Same as the Cancel above, but takes the reference by ref, so the implementation can
        /// overwrite the caller's variable.
        /// </summary>
        void Cancel(ref object systemReferenceCache);
        void ForceReload(object systemReferenceCache);
        /// <summary>
        /// Takes the cache reference from Start, whereas GetDictionary and GetIntervalTree take a
        /// collection reference from the matching Register call. Mixing them up is not caught at
        /// compile time because all of them are object.
        /// </summary>
        IEnumerable<TValue> GetIEnumerable<TValue>(object systemReferenceCache);
        Dictionary<TKey, TValue> GetDictionary<TKey, TValue>(object systemReferenceCollection);
        IntervalTree<TValue> GetIntervalTree<TValue>(object systemReferenceCollection);
        /// <summary>
        /// Takes no reference, so the call cannot be narrowed to one cache.
        /// </summary>
        IEnumerable<CacheStatistics> GetStatistics();
    }
    public interface ICache
    {
        // 'callback function'
        void ICacheLoaded(object systemReference, object clientReference);
        /// <summary>
        /// description carries the failure text. ICacheLoaded has no such argument.
        /// </summary>
        void ICacheLoadFailed(object systemReference, object clientReference, string description);
    }
}

namespace Cynotor.Ng.DbsV2.ConnectionPool
{
    /// <summary>
    /// Entry point for pools. query and transaction expose the services that run on a pool started
    /// here.
    /// </summary>
    public interface ConnectionPool
    {
        Query.Query query { get; }
        Transaction.Transaction transaction { get; }

        /// <summary>
        /// Takes only a configuration name, so pool size and connection details are not passed by
        /// the caller. downOnAvailableConnectionsBelow defaults to 1 in every Start overload.
        /// </summary>
        void Start(IConnectionPool interfaceConnectionPool, object clientReferenceConnectionPool, out object systemReferenceConnectionPool, string configurationName, uint downOnAvailableConnectionsBelow = 1, string dependencyV1Name = null, object dependencyV2NameOrEnum = null, string dependencyV2ConfigurationName = null);
        /// <summary>
        /// Explicit form: the size and a full connection string are given directly.
        /// </summary>
        void Start(IConnectionPool interfaceConnectionPool, object clientReferenceConnectionPool, out object systemReferenceConnectionPool, string name, uint size, string connectionString, uint downOnAvailableConnectionsBelow = 1, string dependencyV1Name = null, object dependencyV2NameOrEnum = null, string dependencyV2ConfigurationName = null);
        /// <summary>
        /// Explicit form with the connection split into dataSource, username and password instead
        /// of one string.
        /// </summary>
        void Start(IConnectionPool interfaceConnectionPool, object clientReferenceConnectionPool, out object systemReferenceConnectionPool, string name, uint size, string dataSource, string username, string password, uint downOnAvailableConnectionsBelow = 1, string dependencyV1Name = null, object dependencyV2NameOrEnum = null, string dependencyV2ConfigurationName = null);
        /// <summary>
        /// The generic overloads add TConnection. Its IDbConnection and new() constraints let the
        /// implementation create connections of that type through a parameterless constructor.
        /// </summary>
        void Start<TConnection>(IConnectionPool interfaceConnectionPool, object clientReferenceConnectionPool, out object systemReferenceConnectionPool, string configurationName, uint downOnAvailableConnectionsBelow = 1, string dependencyV1Name = null, object dependencyV2NameOrEnum = null, string dependencyV2ConfigurationName = null) where TConnection : IDbConnection, new();
        void Start<TConnection>(IConnectionPool interfaceConnectionPool, object clientReferenceConnectionPool, out object systemReferenceConnectionPool, string name,  uint size, string connectionString, uint downOnAvailableConnectionsBelow = 1, string dependencyV1Name = null, object dependencyV2NameOrEnum = null, string dependencyV2ConfigurationName = null) where TConnection : IDbConnection, new();
        void Start<TConnection>(IConnectionPool interfaceConnectionPool, object clientReferenceConnectionPool, out object systemReferenceConnectionPool, string name,  uint size, string dataSource, string username, string password, uint downOnAvailableConnectionsBelow = 1, string dependencyV1Name = null, object dependencyV2NameOrEnum = null, string dependencyV2ConfigurationName = null) where TConnection : IDbConnection, new();

        /// <summary>
        /// The two Change overloads match the two explicit Start forms. Each takes the running
        /// pool's reference plus a new size and new connection details.
        /// </summary>
        void Change(object systemReferenceConnectionPool, uint poolSize, string dataSource, string username, string password);
        void Change(object systemReferenceConnectionPool, uint poolSize, string connectionString);

        void Cancel(object systemReferenceConnectionPool);
        /// <summary>
        /// ref form of Cancel, so the implementation can overwrite the caller's variable.
        /// </summary>
        void Cancel(ref object systemReferenceConnectionPool);

        bool IsUp(object systemReferenceConnectionPool);

        /// <summary>
        /// Adds another IConnectionPool callback besides the one passed to Start. clientReference
        /// defaults to null.
        /// </summary>
        void AddInterface(object systemReferenceConnectionPool, IConnectionPool interfaceConnectionPool, object clientReference = null);
        void RemoveInterface(object systemReferenceConnectionPool, IConnectionPool interfaceConnectionPool, object clientReference = null);

        /// <summary>
        /// Status callbacks are registered apart from the up/down callbacks and receive connect
        /// errors through IConnectionPoolConnectError.
        /// </summary>
        void AddStatusInterface(object systemReferenceConnectionPool, IConnectionPoolConnectStatus interfaceConnectionPoolConnectStatus, object clientReference = null);
        void RemoveStatusInterface(object systemReferenceConnectionPool, IConnectionPoolConnectStatus interfaceConnectionPoolConnectStatus, object clientReference = null);

        /// <summary>
        /// Accepts either a pool or a transaction reference.
        /// </summary>
        DatabaseType GetDatabaseType(object systemReferenceConnectionPoolOrTransaction);
        ConnectionType GetConnectionType(object systemReferenceConnectionPoolOrTransaction);

        /// <summary>
        /// The parameterless form returns a sequence. The overload below returns one entry for the
        /// given pool reference.
        /// </summary>
        IEnumerable<ConnectionPoolStatistics> GetStatistics();
        ConnectionPoolStatistics GetStatistics(object systemReferenceConnectionPool);
    }

    /// <summary>
    /// Lists database products, while ConnectionType below is a separate list: it has ODBC and
    /// SQLClient, and ORACLE has no DatabaseType member. The two enums number shared names
    /// differently, for example PostgreSQL is 6 here and 8 there, so casting one to the other
    /// changes the meaning.
    /// </summary>
    public enum DatabaseType
    {
        Unknown = 0,
        DB2 = 1,
        SQLServer = 2,
        SolidDB = 3,
        SQLite = 4,
        Impala = 5,
        PostgreSQL = 6,
        MySQL = 7,
        Cassandra = 8,
    }
    public enum ConnectionType
    {
        Unknown = 0,
        DB2 = 1,
        SQLClient = 2,
        ODBC = 3,
        SQLite = 4,
        MySQL = 5,
        Cassandra = 6,
        ORACLE = 7,
        PostgreSQL = 8,
    }

    /// <summary>
    /// Each call hands back the pool's system reference and the client reference given when the
    /// callback was registered.
    /// </summary>
    public interface IConnectionPool
    {
        // 'callback function'
        void IConnectionPoolUp(object SystemReferenceConnectionPool, Object ClientReferenceConnectionPool);
        void IConnectionPoolDown(object SystemReferenceConnectionPool, Object ClientReferenceConnectionPool);
    }
    /// <summary>
    /// name and error describe the failed connect. clientReference is the one given to
    /// AddStatusInterface.
    /// </summary>
    public interface IConnectionPoolConnectStatus
    {
        // 'callback function'
        void IConnectionPoolConnectError(object systemReferenceConnectionPool, object clientReference, string name, string error);
    }

}

// ===============================
//   ConnectionPool::Private
// ===============================

namespace Cynotor.Ng.DbsV2.ConnectionPool.Private
{
    using Cynotor.Ng.DbsV2.ConnectionPool.Transaction;
    using Cynotor.Ng.DbsV2.ConnectionPool.Transaction.Private;
    using Cynotor.Ng.LogTrace;
    using Cynotor.Ng.DbsV2.ConnectionPool.Query;

    /// <summary>
    /// Connection state view that raises ConnectionStatusChanged with its own event arguments.
    /// </summary>
    interface IConnectionHandle
    {
        bool IsConnected { get; }
        bool MustReconnect { get; }

        event EventHandler<ConnectionStatusChangedEventArgs> ConnectionStatusChanged;

        /// <summary>
        /// Nullable, so besides true and false there is a third state, and readers must handle
        /// null.
        /// </summary>
        bool? ConnectFailed { get; }
    }

    /// <summary>
    /// Internal pool instance. Its AddInterface, RemoveInterface, AddStatusInterface and
    /// RemoveStatusInterface match the public ConnectionPool methods minus the system reference
    /// argument.
    /// </summary>
    interface IConnectionPoolInstance
    {
        string Name { get; }
        string DataSource { get; }
        bool UsesNgConfiguration { get;  }
        Activity TraceActivity { get; }

        bool IsUp { get; }
        DatabaseType DatabaseType { get;  }
        ConnectionType ConnectionType { get;  }

        void Start();
        void Cancel();

        /// <summary>
        /// Try pattern: the bool result tells whether DatabaseConnection was filled.
        /// </summary>
        bool GetConnection(out IDatabaseConnection DatabaseConnection);

        /// <summary>
        /// down defaults to true, so a call with no argument passes true, and false must be given
        /// explicitly.
        /// </summary>
        void SetDatabaseDown(bool down = true);

        /// <summary>
        /// Array binding goes through reflection. The two getters each return a PropertyInfo, one
        /// for a command's bind count and one for a parameter's array length, alongside a bool
        /// result.
        /// </summary>
        bool SupportsArrayBinding { get; }
        bool GetArrayBindCountProperty( IDbCommand Command, out System.Reflection.PropertyInfo ArrayLengthProperty );
        bool GetArrayLengthProperty( IDataParameter Parameter, out System.Reflection.PropertyInfo ArrayLengthProperty );

        /// <summary>
        /// Three ways to apply configuration: a binding object, split credentials, or a connection
        /// string, the last two mirroring the public Change overloads.
        /// </summary>
        void HandleConfiguration(ConnectionPoolBinding Binding);
        void HandleConfiguration(uint PoolSize, string DataSource, string Username, string Password);
        void HandleConfiguration(uint PoolSize, string ConnectionString);

        ConnectionPoolStatistics GetStatistics();

        void AddInterface(IConnectionPool interfaceConnectionPool, object clientReference = null);
        void RemoveInterface(IConnectionPool interfaceConnectionPool, object clientReference = null);
        void AddStatusInterface(IConnectionPoolConnectStatus interfaceConnectionPoolConnectStatus, object clientReference = null);
        void RemoveStatusInterface(IConnectionPoolConnectStatus interfaceConnectionPoolConnectStatus, object clientReference = null);
    }

    /// <summary>
    /// One pooled connection. It takes queries and transactions as QueryInstance and
    /// TransactionInstance objects and links back to its pool through ConnectionPool.
    /// </summary>
    interface IDatabaseConnection
    {
        event EventHandler Available;
        event EventHandler Unavailable;

        Activity TraceActivity { get; }

        bool IsClaimed { get; }
        bool IsAvailable { get; }

        string DataSource { get; }
        bool IsHanging { get; }

        IDbConnection DbConnection { get; }

        IConnectionHandle ConnectionHandle { get; }
        IConnectionPoolInstance ConnectionPool { get;  }
        TransactionInstance CurrentTransaction { get; }

        void Start();
        void Stop();
        /// <summary>
        /// The CheckOtherConnections parameter defaults to true and shares its name with the
        /// separate CheckOtherConnections method.
        /// </summary>
        void Reconnect(bool CheckOtherConnections = true);
        void CheckOtherConnections();

        void Query(QueryInstance Query);
        void StartTransaction(TransactionInstance Transaction);
        void EndTransaction(TransactionInstance Transaction, bool Commit);
        void QueryCompleted();

        void SetHangingQuery(bool IsHanging, bool CallbackOtherQueries = false);

        bool Claim();

        void UpdateConnectionString(string newConnectionString);

        /// <summary>
        /// Takes the timed-out internal non-query with a message and SQL state, the same pair of
        /// strings the public error callbacks receive.
        /// </summary>
        void InternalQueryTimeout(InternalNonQuery InternalQuery, string Message, string SqlState);
    }
}

// ===============================
//   ConnectionPool::Query
// ===============================

namespace Cynotor.Ng.DbsV2.ConnectionPool.Query
{
    /// <summary>
    /// Runs with a SimpleQueryContext and returns any object. It is paired with
    /// SimpleQueryExecuteResult in the first StartSimpleQuery overload.
    /// </summary>
    public delegate object UnlockedSimpleQueryExecute( SimpleQueryContext simpleQueryContext);
    /// <summary>
    /// Receives the IDbCommand from SimpleQueryContext.UsingCommand, so the command is reached only
    /// inside this callback.
    /// </summary>
    public delegate void SimpleQueryContextCommandConsumer( IDbCommand cmd);

    /// <summary>
    /// Result and exception arrive in one call, so the handler must tell success from failure
    /// itself.
    /// </summary>
    public delegate void SimpleQueryExecuteResult( object systemReferenceQuery, object clientReferenceQuery, object Result, Exception exception);
    /// <summary>
    /// Returns an Action instead of a value. It is paired with SimpleQueryExecuteExceptionHandler
    /// in the second StartSimpleQuery overload, which takes no client reference.
    /// </summary>
    public delegate Action UnlockedSimpleQueryExecuteResultingAction(SimpleQueryContext simpleQueryContext);

    public delegate void SimpleQueryExecuteExceptionHandler(Exception exception);

    /// <summary>
    /// IsCancelled lets long-running execute code check whether the query has been cancelled.
    /// </summary>
    public interface SimpleQueryContext
    {
        bool IsCancelled { get; }
        void UsingCommand(SimpleQueryContextCommandConsumer commandConsumer);
    }

    /// <summary>
    /// Each Start method accepts either a pool or a transaction reference as its first argument.
    /// </summary>
    public interface Query
    {
        /// <summary>
        /// In both simple-query overloads, commandTimeout defaults to 30, disableLockTimeout to
        /// false and autoTransaction to true.
        /// </summary>
        void StartSimpleQuery(object systemReferenceConnectionPoolOrTransaction, Object clientReferenceQuery, out object systemReferenceQuery, UnlockedSimpleQueryExecute simpleQueryExecute, SimpleQueryExecuteResult simpleQueryExecuteResult, int commandTimeout = 30, bool disableLockTimeout = false, bool autoTransaction = true);
        void StartSimpleQuery(object systemReferenceConnectionPoolOrTransaction, out object systemReferenceQuery, UnlockedSimpleQueryExecuteResultingAction simpleQueryExecute, SimpleQueryExecuteExceptionHandler simpleQueryExecuteExceptionHandler, int commandTimeout = 30, bool disableLockTimeout = false, bool autoTransaction = true);

        void StartNonQuery(object systemReferenceConnectionPoolOrTransaction, INonQuery interfaceNonQuery, Object clientReferenceQuery, out object systemReferenceQuery, string query, IEnumerable<ParameterBinding> parameters = null, int commandTimeout = 30, bool disableLockTimeout = false, int? arrayBindCount = null);
        /// <summary>
        /// Begin/End pair without a callback interface: the NonQueryAsyncResult from BeginNonQuery
        /// is what EndNonQuery takes.
        /// </summary>
        NonQueryAsyncResult BeginNonQuery(object systemReferenceConnectionPoolOrTransaction, string query, IEnumerable<ParameterBinding> parameters = null, int commandTimeout = 30, bool disableLockTimeout = false, int? arrayBindCount = null);
        void EndNonQuery(NonQueryAsyncResult asyncResult);

        /// <summary>
        /// fetchCount defaults to 1000 and isReadOnlyQuery to false. arrayBindCount is nullable and
        /// defaults to null.
        /// </summary>
        void StartReader(object systemReferenceConnectionPoolOrTransaction, IQueryReader interfaceQueryReader, Object clientReferenceQuery, out object systemReferenceQuery, string query,
            uint fetchCount = 1000, IEnumerable<ParameterBinding> parameters = null, bool isReadOnlyQuery = false, int commandTimeout = 30, bool disableLockTimeout = false, int? arrayBindCount = null);
        /// <summary>
        /// Typed form: unlockedRowToValue converts each object[] row to T, the type
        /// IQueryReader&lt;T&gt; receives.
        /// </summary>
        void StartReader<T>(object systemReferenceConnectionPoolOrTransaction, IQueryReader<T> interfaceQueryReader, Object clientReferenceQuery, out object systemReferenceQuery, string query,
            Converter<object[], T> unlockedRowToValue, uint fetchCount = 1000, IEnumerable<ParameterBinding> parameters = null, bool isReadOnlyQuery = false, int commandTimeout = 30, bool disableLockTimeout = false, int? arrayBindCount = null);

        void StartDataTable(object systemReferenceConnectionPoolOrTransaction, IQueryDataTable interfaceQueryDataTable, Object clientReferenceQuery, out object systemReferenceQuery, string query,
            IEnumerable<ParameterBinding> parameters = null, bool isReadOnlyQuery = false, int commandTimeout = 30, bool disableLockTimeout = false, int? arrayBindCount = null);
        /// <summary>
        /// TDataTable must be a DataTable with a parameterless constructor, so the implementation
        /// can create the caller's table type.
        /// </summary>
        void StartDataTable<TDataTable>(object systemReferenceConnectionPoolOrTransaction, IQueryDataTable<TDataTable> interfaceQueryDataTable, Object clientReferenceQuery, out object systemReferenceQuery, string query,
            IEnumerable<ParameterBinding> parameters = null, bool isReadOnlyQuery = false, int commandTimeout = 30, bool disableLockTimeout = false, int? arrayBindCount = null)
            where TDataTable : DataTable, new();

        void StartScalar(object systemReferenceConnectionPoolOrTransaction, IQueryScalar interfaceQueryScalar, Object clientReferenceQuery, out object systemReferenceQuery, string query,
            IEnumerable<ParameterBinding> parameters = null, bool isReadOnlyQuery = false, int commandTimeout = 30, bool disableLockTimeout = false, int? arrayBindCount = null);
        void StartScalar<TOut>(object systemReferenceConnectionPoolOrTransaction, IQueryScalar<TOut> interfaceQueryScalar, Object clientReferenceQuery, out object systemReferenceQuery, string query,
            IEnumerable<ParameterBinding> parameters = null, bool isReadOnlyQuery = false, int commandTimeout = 30, bool disableLockTimeout = false, int? arrayBindCount = null);

        /// <summary>
        /// collection and restrictions both default to null.
        /// </summary>
        void StartGetSchema(object systemReferenceConnectionPoolOrTransaction, IGetSchema interfaceGetSchema, Object clientReferenceQuery, out object systemReferenceQuery,
            string collection = null, string[] restrictions = null);

        /// <summary>
        /// Switches SendFcrOnError for one query reference. Transaction has the same switch for
        /// transaction references.
        /// </summary>
        void SendFcrOnError(object systemReferenceQuery, bool enable);
        void Cancel(object systemReferenceQuery);
        void Cancel(ref object systemReferenceQuery);

        /// <summary>
        /// Both take a reader query's reference.
        /// </summary>
        void PauseReader(object systemReferenceReaderQuery);
        void ResumeReader(object systemReferenceReaderQuery);

        /// <summary>
        /// Both accept a reader or data-table query reference.
        /// </summary>
        DataTable GetSchemaTable(object systemReferenceReaderOrDataTableQuery);
        int GetRecordsAffected(object systemReferenceReaderOrDataTableQuery);
    }

    // 'callback functions'

    public interface INonQuery
    {
        /// <summary>
        /// The error callbacks here pass description and sqlState. INonQuerySuccess reports
        /// rowsAffected as an int.
        /// </summary>
        void INonQueryError(object systemReferenceQuery, object clientReferenceQuery, string description, string sqlState);
        void INonQuerySuccess(object systemReferenceQuery, object clientReferenceQuery, int rowsAffected);
    }

    /// <summary>
    /// Untyped reader callback: data arrives as object[] rows together with an endOfData flag.
    /// </summary>
    public interface IQueryReader
    {
        void IQueryReaderError(object systemReferenceQuery, object clientReferenceQuery, string description, string sqlState);
        void IQueryReaderData(object systemReferenceQuery, object clientReferenceQuery, IEnumerable<object[]> data, bool endOfData);
    }
    /// <summary>
    /// The in modifier makes T contravariant, so an IQueryReader&lt;object&gt; can be passed where
    /// an IQueryReader&lt;string&gt; is expected.
    /// </summary>
    public interface IQueryReader<in T>
    {
        void IQueryReaderError(object systemReferenceQuery, object clientReferenceQuery, string description, string sqlState);
        void IQueryReaderData(object systemReferenceQuery, object clientReferenceQuery, IEnumerable<T> data, bool endOfData);
    }

    public interface IQueryDataTable<in TDataTable> where TDataTable : DataTable, new()
    {
        void IQueryDataTableError(object systemReferenceQuery, object clientReferenceQuery, string description, string sqlState);
        /// <summary>
        /// disposeData is passed by ref, so the callback can change it and the caller sees the new
        /// value on return.
        /// </summary>
        void IQueryDataTableData(object systemReferenceQuery, object clientReferenceQuery, TDataTable data, ref bool disposeData);
    }

    public interface IQueryScalar<in TOut>
    {
        void IQueryScalarError(object systemReferenceQuery, object clientReferenceQuery, string description, string sqlState);
        void IQueryScalarData(object systemReferenceQuery, object clientReferenceQuery, TOut data);
    }

    /// <summary>
    /// Untyped forms taken by StartDataTable and StartScalar.
    /// </summary>
    public interface IQueryDataTable : IQueryDataTable<DataTable>
    {
    }

    /// <summary>
    /// Fixes TOut to object, so the untyped StartScalar delivers its value as object.
    /// </summary>
    public interface IQueryScalar : IQueryScalar<object>
    {
    }

    public interface IGetSchema
    {
        void IGetSchemaError(object systemReferenceQuery, object clientReferenceQuery, string description);
        /// <summary>
        /// Uses the same ref disposeData pattern as IQueryDataTableData.
        /// </summary>
        void IGetSchemaSuccess(object systemReferenceQuery, object clientReferenceQuery, DataTable schema, ref bool disposeData);
    }
}

// ===============================
//   ConnectionPool::Transaction
// ===============================

namespace Cynotor.Ng.DbsV2.ConnectionPool.Transaction
{
    /// <summary>
    /// The system reference from Start can be passed to queries in place of a pool reference.
    /// </summary>
    public interface Transaction
    {
        /// <summary>
        /// IsolationLevel defaults to ReadCommitted.
        /// </summary>
        void Start(object systemReferenceConnectionPool, Object clientReferenceTransaction, out object systemReferenceTransaction, IsolationLevel IsolationLevel = IsolationLevel.ReadCommitted);
        /// <summary>
        /// The commit outcome comes back through ITransactionStop: success, or failure with
        /// description and sqlState.
        /// </summary>
        void StopAndCommit(object systemReferenceTransaction, ITransactionStop interfaceTransactionStop);

        /// <summary>
        /// The rollback forms take no public callback. The ref overload can overwrite the caller's
        /// variable.
        /// </summary>
        void CancelAndRollback( object systemReferenceTransaction );
        void CancelAndRollback( ref object systemReferenceTransaction );

        void SendFcrOnError( object systemReferenceTransaction, bool enable );
    }

    public interface ITransactionStop
    {
        void ITransactionStopSuccess( object systemReferenceTransaction, object clientReferenceTransaction);
        void ITransactionStopFailed( object systemReferenceTransaction, object clientReferenceTransaction, string description, string sqlState);
    }
}

namespace Cynotor.Ng.DbsV2.ConnectionPool.Transaction.Private
{
    /// <summary>
    /// Internal counterpart to ITransactionStop for the rollback path, with the same argument
    /// shapes.
    /// </summary>
    interface ITransactionCancel
    {
        void ITransactionCancelSuccess(object systemReferenceTransaction, object clientReferenceTransaction);
        void ITransactionCancelFailed(object systemReferenceTransaction, object clientReferenceTransaction, string description, string sqlState);
    }

}


// ===============================
//   Query
// ===============================

namespace Cynotor.Ng.DbsV2.Query
{
    using Cynotor.Ng.DbsV2.ConnectionPool.Query;
    using Cynotor.Ng.DbsV2.ConnectionPool.Transaction;
    using Cynotor.Ng.DbsV2.ConnectionPool.Transaction.Private;

    /// <summary>
    /// Same operations as ConnectionPool.Query.Query, without BeginNonQuery and EndNonQuery, and
    /// only StartNonQuery keeps arrayBindCount. Some parameter names are spelled differently from
    /// that interface, which matters for callers using named arguments.
    /// </summary>
    public interface Query
    {
        void StartSimpleQuery(object systemReferenceConnectionPoolOrTransaction, Object clientReferenceQuery, out object systemReferenceQuery, UnlockedSimpleQueryExecute simpleQueryExecute, SimpleQueryExecuteResult simpleQueryExecuteResult, int commandTimeout = 30, bool disableLockTimeout = false, bool autoTransaction = true);
        void StartSimpleQuery(object systemReferenceConnectionPoolOrTransaction, out object systemReferenceQuery, UnlockedSimpleQueryExecuteResultingAction simpleQueryExecute, SimpleQueryExecuteExceptionHandler simpleQueryExecuteExceptionHandler, int commandTimeout = 30, bool disableLockTimeout = false, bool autoTransaction = true);

        void StartNonQuery(object systemReferenceConnectionPoolOrTransaction, INonQuery interfaceNonQuery, Object clientReferenceQuery, out object systemReferenceQuery, string query,
            IEnumerable<ParameterBinding> parameters = null, int commandTimeout = 30, bool DisableLockTimeout = false, int? arrayBindCount = null);

        void StartReader(object systemReferenceConnectionPoolOrTransaction, IQueryReader interfaceQueryReader, Object clientReferenceQuery, out object systemReferenceQuery, string query,
            uint fetchCount = 1000, IEnumerable<ParameterBinding> parameters = null, bool isReadOnlyQuery = false, int commandTimeout = 30, bool DisableLockTimeout = false);
        void StartReader<T>(object systemReferenceConnectionPoolOrTransaction, IQueryReader<T> interfaceQueryReader, Object clientReferenceQuery, out object systemReferenceQuery, string query,
            Converter<object[], T> unlockedRowToValue, uint fetchCount = 1000, IEnumerable<ParameterBinding> parameters = null, bool isReadOnlyQuery = false, int commandTimeout = 30, bool disableLockTimeout = false);

        void StartDataTable(object systemReferenceConnectionPoolOrTransaction, IQueryDataTable interfaceQueryDataTable, Object clientReferenceQuery, out object systemReferenceQuery, string query,
            IEnumerable<ParameterBinding> parameters = null, bool isReadOnlyQuery = false, int commandTimeout = 30, bool DisableLockTimeout = false);
        void StartDataTable<TDataTable>(object systemReferenceConnectionPoolOrTransaction, IQueryDataTable<TDataTable> interfaceQueryDataTable, Object clientReferenceQuery, out object systemReferenceQuery, string query,
            IEnumerable<ParameterBinding> parameters = null, bool isReadOnlyQuery = false, int commandTimeout = 30, bool isableLockTimeout = false)
            where TDataTable : DataTable, new();

        void StartScalar(object systemReferenceConnectionPoolOrTransaction, IQueryScalar interfaceQueryScalar, Object clientReferenceQuery, out object systemReferenceQuery, string query,
            IEnumerable<ParameterBinding> parameters = null, bool isReadOnlyQuery = false, int commandTimeout = 30, bool disableLockTimeout = false);
        void StartScalar<TOut>(object systemReferenceConnectionPoolOrTransaction, IQueryScalar<TOut> interfaceQueryScalar, Object clientReferenceQuery, out object systemReferenceQuery, string query,
            IEnumerable<ParameterBinding> parameters = null, bool isReadOnlyQuery = false, int commandTimeout = 30, bool disableLockTimeout = false);

        void StartGetSchema(object systemReferenceConnectionPoolOrTransaction, IGetSchema interfaceGetSchema, Object clientReferenceQuery, out object systemReferenceQuery,
            string collection = null, string[] restrictions = null);

        void SendFcrOnError(object systemReferenceQuery, bool enable);
        void Cancel(object systemReferenceQuery);
        void Cancel(ref object systemReferenceQuery);

        void PauseReader(object systemReferenceReaderQuery);
        void ResumeReader(object systemReferenceReaderQuery);

        DataTable GetSchemaTable(object systemReferenceReaderOrDataTableQuery);
        int GetRecordsAffected(object systemReferenceReaderOrDataTableQuery);
    }
}

namespace Cynotor.Ng.DbsV2.ConnectionPool.Query.Private
{
    /// <summary>
    /// Same two results as Query.GetSchemaTable and GetRecordsAffected, but taken from the object
    /// itself without a reference argument.
    /// </summary>
    interface IQuerySchema
    {
        DataTable GetSchemaTable();
        int GetRecordsAffected();
    }
}

namespace Cynotor.Ng.DbsV2.StepControl
{
    /// <summary>
    /// create and handler expose the services started against this step control's system reference.
    /// </summary>
    public interface StepControl
    {
        Create.Create create { get; }
        Handler.Handler handler { get; }

        /// <summary>
        /// Started against a pool or mirror reference and a table scheme. Defaults are 5 concurrent
        /// and 20 total steps in progress, 4 instances, and retry intervals of 50 ms when active
        /// and 200 ms when idle.
        /// </summary>
        void Start(object poolOrMirrorReference, out object systemReferenceStepControl, string tableScheme,
                int MaxConcurrentStepsInProgress = 5, int MaxStepsInProgress = 20,
                uint InstanceCount = 4, bool ifDebugUseMachineExclusiveStepsetIds = false, Enum dependencyV2ToUse = null,
                uint activeRetryIntervalMilliSeconds = 50, uint idleRetryIntervalMilliSeconds = 200);

        /// <summary>
        /// pause is a flag, so the same call covers pausing and resuming.
        /// </summary>
        void Pause(object systemReferenceStepControl, bool pause);
        void Cancel(object systemReferenceStepControl);

        /// <summary>
        /// Stepset and step are enums. delayed defaults to a zero TimeSpan.
        /// </summary>
        void RegisterStep(object systemReferenceStepControl, bool IsSubStep, System.Enum StepsetId, System.Enum Step, TimeSpan delayed = default(TimeSpan));

        /// <summary>
        /// Returns an int count for one step-control reference.
        /// </summary>
        int NrOfStepsInProgress(object systemReferenceStepControl);

        string GetDepencyV2Name(object systemReferenceStepControl);
    }
}


namespace Cynotor.Ng.DbsV2.StepControl.Create
{
    using Cynotor.Ng.Messaging;

    public interface Create
    {
        /// <summary>
        /// Takes the step-control reference, a stepset and first step as enums, and two long
        /// hashes. priority, userInfo, userMessage, comment and the step transaction reference are
        /// optional, and comment defaults to an empty string.
        /// </summary>
        void Start(object systemReferenceStepControl, ICreate interfaceCreate, object clientReference, out object systemReferenceCreate,
            Enum stepSetId, Enum firstStepName, long hash1, long hash2, short priority = 0, long userInfo = 0, CMessage userMessage = null, string comment = "",
            object systemReferenceStepTransaction = null);

        void Cancel(object systemReferenceCreate);
    }

    public interface ICreate
    {
        // callback functions
        void ICreate_Error(object systemReferenceCreator, object clientReference, string description);
        /// <summary>
        /// The Ok callback carries alreadyExisted, so that case arrives on the success path and not
        /// through ICreate_Error.
        /// </summary>
        void ICreate_Ok(object systemReferenceCreator, object clientReference, bool alreadyExisted);
    }
}

namespace Cynotor.Ng.DbsV2.StepControl.Handler
{
    public interface Handler
    {
        /// <summary>
        /// There are two Start forms. The step form takes IStepHandler and an optional
        /// selectStepsThatAreOlderThan filter, zero by default. The sub-step form takes
        /// ISubStepHandler and has no such filter.
        /// </summary>
        void Start(object systemReferenceStepControl, IStepHandler interfaceHandler, Object clientReference, out object systemReferenceHandler,
            Enum stepSetId, Enum stepToListenFor, TimeSpan selectStepsThatAreOlderThan = default(TimeSpan));
        void Start(object systemReferenceStepControl, ISubStepHandler interfaceHandler, Object clientReference, out object systemReferenceHandler,
            Enum subStepSetId, Enum subStepToListenFor);

        void Cancel(object systemReferenceHandler);
    }
}
