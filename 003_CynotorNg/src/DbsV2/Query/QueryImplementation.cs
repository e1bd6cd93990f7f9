using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using Cynotor.Ng.DbsV2.ConnectionPool.Query.Private;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.DbsV2.Query
{
    /// <summary>
    /// Carries the reference of the query that failed, so the handler can match the exception to
    /// the query.
    /// </summary>
    public sealed class QueryException : ApplicationException
    {
        public readonly object SystemReferenceQuery;

        internal QueryException(object SystemReferenceQuery, string Message)
            : base(Message)
        {
            this.SystemReferenceQuery = SystemReferenceQuery;
        }
    }

    namespace Private
    {
        /// <summary>
        /// Thin facade that passes every request unchanged to the connection pool's query service.
        /// Defaults such as a 30-second timeout and a fetch count of 1000 are applied here, before
        /// the call is passed on.
        /// </summary>
        internal class QueryImplementation : Query
        {
            #region Query
            public void StartNonQuery(object systemReferenceConnectionPoolOrTransaction, INonQuery interfaceNonQuery, object clientReferenceQuery, out object systemReferenceQuery, string query, IEnumerable<ParameterBinding> parameters = null, int commandTimeout = 30, bool DisableLockTimeout = false, int? arrayBindCount = null)
            {
                cynotor.ng.dbsV2.connectionpool.query.StartNonQuery(systemReferenceConnectionPoolOrTransaction, interfaceNonQuery, clientReferenceQuery, out systemReferenceQuery, query, parameters, commandTimeout, DisableLockTimeout, arrayBindCount);
            }

            /// <summary>
            /// Wraps the untyped reader in a converter and sends it down the generic path with no
            /// row converter, so both overloads reach the pool through the same call.
            /// </summary>
            public void StartReader(object systemReferenceConnectionPoolOrTransaction, IQueryReader interfaceQueryReader, object clientReferenceQuery, out object systemReferenceQuery, string query, UInt32 fetchCount = 1000, IEnumerable<ParameterBinding> parameters = null, bool isReadOnlyQuery = false, int commandTimeout = 30, bool disableLockTimeout = false)
            {
                StartReader(systemReferenceConnectionPoolOrTransaction, new IQueryReaderConverter(interfaceQueryReader), clientReferenceQuery, out systemReferenceQuery, query, unlockedRowToValue: null, fetchCount: fetchCount, parameters: parameters, isReadOnlyQuery: isReadOnlyQuery, commandTimeout: commandTimeout, disableLockTimeout: disableLockTimeout);
            }
            public void StartReader<T>(object systemReferenceConnectionPoolOrTransaction, IQueryReader<T> interfaceQueryReader, object clientReferenceQuery, out object systemReferenceQuery, string query, Converter<object[], T> unlockedRowToValue, UInt32 fetchCount = 1000, IEnumerable<ParameterBinding> parameters = null, bool isReadOnlyQuery = false, int commandTimeout = 30, bool disableLockTimeout = false)
            {
                cynotor.ng.dbsV2.connectionpool.query.StartReader(systemReferenceConnectionPoolOrTransaction, interfaceQueryReader, clientReferenceQuery, out systemReferenceQuery, query, unlockedRowToValue, fetchCount, parameters, isReadOnlyQuery, commandTimeout, disableLockTimeout);
            }
            /// <summary>
            /// Casts the untyped interface to IQueryDataTable&lt;DataTable&gt;. This throws
            /// InvalidCastException if the passed object does not also implement the generic
            /// interface.
            /// </summary>
            public void StartDataTable(object systemReferenceConnectionPoolOrTransaction, IQueryDataTable interfaceQueryDataTable, object clientReferenceQuery, out object systemReferenceQuery, string query, IEnumerable<ParameterBinding> parameters = null, bool isReadOnlyQuery = false, int commandTimeout = 30, bool DisableLockTimeout = false)
            {
                StartDataTable<DataTable>(systemReferenceConnectionPoolOrTransaction, (IQueryDataTable<DataTable>)interfaceQueryDataTable, clientReferenceQuery, out systemReferenceQuery, query, parameters, isReadOnlyQuery, commandTimeout, DisableLockTimeout);
            }
            public void StartDataTable<TDataTable>(object systemReferenceConnectionPoolOrTransaction, IQueryDataTable<TDataTable> interfaceQueryDataTable, object clientReferenceQuery, out object systemReferenceQuery, string query, IEnumerable<ParameterBinding> parameters = null, bool isReadOnlyQuery = false, int commandTimeout = 30, bool DisableLockTimeout = false) where TDataTable : DataTable, new()
            {
                cynotor.ng.dbsV2.connectionpool.query.StartDataTable(systemReferenceConnectionPoolOrTransaction, interfaceQueryDataTable, clientReferenceQuery, out systemReferenceQuery, query, parameters, isReadOnlyQuery, commandTimeout, DisableLockTimeout);
            }
            /// <summary>
            /// Obtain scalar value from query
            /// </summary>
            /// <param name="systemReferenceConnectionPoolOrTransaction">Connection Pool Or Transaction</param>
            /// <param name="interfaceQueryScalar">Handles the query result or error</param>
            /// <param name="clientReferenceQuery">Optional, it will be returned when result or error</param> 
            /// <param name="systemReferenceQuery">Reference to system query</param> 
            /// <param name="query">Query</param>
            /// <param name="parameters">Query parameters</param>
            /// <param name="commandTimeout">Read timeout in seconds. It is not the same as lock timeout, 
            /// which is when no resource is locked</param>
            /// <param name="disableLockTimeout">If true, lockTimeout is disabled for this query
            /// and the query will wait indefinitely for resources to be locked</param>
            public void StartScalar(object systemReferenceConnectionPoolOrTransaction, IQueryScalar interfaceQueryScalar, object clientReferenceQuery, out object systemReferenceQuery, string query, IEnumerable<ParameterBinding> parameters = null, bool isReadOnlyQuery = false, int commandTimeout = 30, bool disableLockTimeout = false)
            {
                // Same cast pattern: the IQueryScalar object must also implement
                // IQueryScalar<object>, or the cast throws.
                StartScalar<object>(systemReferenceConnectionPoolOrTransaction, (IQueryScalar<object>)interfaceQueryScalar, clientReferenceQuery, out systemReferenceQuery, query, parameters, isReadOnlyQuery, commandTimeout, disableLockTimeout);
            }
            /// <summary>
            /// Obtain scalar value from query
            /// </summary>
            /// <param name="systemReferenceConnectionPoolOrTransaction">Connection Pool Or Transaction</param>
            /// <param name="interfaceQueryScalar">Handles the query result or error</param>
            /// <param name="clientReferenceQuery">Optional, it will be returned when result or error</param> 
            /// <param name="systemReferenceQuery">Reference to system query</param> 
            /// <param name="query">Query</param>
            /// <param name="parameters">Query parameters</param>
            /// <param name="commandTimeout">Read timeout in seconds. It is not the same as lock timeout, 
            /// which is when no resource is locked</param>
            /// <param name="disableLockTimeout">If true, lockTimeout is disabled for this query
            /// and the query will wait indefinitely for resources to be locked</param>
            public void StartScalar<TOut>(object systemReferenceConnectionPoolOrTransaction, IQueryScalar<TOut> interfaceQueryScalar, object clientReferenceQuery, out object systemReferenceQuery, string query, IEnumerable<ParameterBinding> parameters = null, bool isReadOnlyQuery = false, int commandTimeout = 30, bool disableLockTimeout = false)
            {
                cynotor.ng.dbsV2.connectionpool.query.StartScalar(systemReferenceConnectionPoolOrTransaction, interfaceQueryScalar, clientReferenceQuery, out systemReferenceQuery, query, parameters, isReadOnlyQuery, commandTimeout, disableLockTimeout);
            }
            /// <summary>
            /// Obtain Schema
            /// </summary>
            /// <param name="systemReferenceConnectionPoolOrTransaction">Transaction object or System reference to a connection pool</param>
            /// <param name="systemReferenceQuery">System reference to query</param>
            /// <param name="interfaceGetSchema">Handles the schema result or error</param>
            /// <param name="clientReferenceQuery">Optional reference provided back at interfaceGetSchema</param>
            /// <param name="collection">Name of Schema</param>
            /// <param name="restrictions">Schema restrictions</param>
            public void StartGetSchema(object systemReferenceConnectionPoolOrTransaction, IGetSchema interfaceGetSchema, object clientReferenceQuery, out object systemReferenceQuery, string collection = null, string[] restrictions = null)
            {
                cynotor.ng.dbsV2.connectionpool.query.StartGetSchema(systemReferenceConnectionPoolOrTransaction, interfaceGetSchema, clientReferenceQuery, out systemReferenceQuery, collection, restrictions);
            }
            /// <summary>
            /// Used for Single Query Failover (SQF). Preserves query for immediate retry if database
            /// connection fails.
            /// </summary>
            /// <param name="systemReferenceQuery">Reference as returned by StartNonQuery or StartReader</param>
            /// <param name="enable">True to re&#45;execute query if database connection fails. False for default behavior.</param>
            public void SendFcrOnError(object systemReferenceQuery, bool enable)
            {
                cynotor.ng.dbsV2.connectionpool.query.SendFcrOnError(systemReferenceQuery, enable);
            }
            /// <summary>
            /// Cancel a Query.
            /// </summary>
            /// <param name="systemReferenceQuery">Reference as returned when the query was started. It makes no effect if query has already finished.</param>
            public void Cancel(object systemReferenceQuery)
            {
                cynotor.ng.dbsV2.connectionpool.query.Cancel(systemReferenceQuery);
            }
            /// <summary>
            /// Cancel a Query.
            /// </summary>
            /// <param name="systemReferenceQuery">Reference as returned when the query was started. It makes no effect if query has already finished.</param>
            public void Cancel(ref object systemReferenceQuery)
            {
                Cancel(systemReferenceQuery);
                systemReferenceQuery = null;
            }
            /// <summary>
            /// Pauses reader. If connection already paused it makes no changes.
            /// </summary>
            /// <param name="systemReferenceReaderQuery">Reference as returned by StartReaderQuery</param>
            public void PauseReader(object systemReferenceReaderQuery)
            {
                cynotor.ng.dbsV2.connectionpool.query.PauseReader(systemReferenceReaderQuery);
            }
            /// <summary>
            /// Resumes reader. If connection is not paused it makes no changes.
            /// </summary>
            /// <param name="systemReferenceReaderQuery">Reference as returned by StartReaderQuery</param>
            public void ResumeReader(object systemReferenceReaderQuery)
            {
                cynotor.ng.dbsV2.connectionpool.query.ResumeReader(systemReferenceReaderQuery);
            }
            public DataTable GetSchemaTable(object systemReferenceReaderOrDataTableQuery)
            {
                return cynotor.ng.dbsV2.connectionpool.query.GetSchemaTable(systemReferenceReaderOrDataTableQuery);
            }
            /// <summary>
            /// Number of records affected by the query
            /// </summary>
            /// <param name="systemReferenceReaderOrDataTableQuery">Query Reference</param>
            /// <returns>Number of records affected</returns>
            public int GetRecordsAffected(object systemReferenceReaderOrDataTableQuery)
            {
                return cynotor.ng.dbsV2.connectionpool.query.GetRecordsAffected(systemReferenceReaderOrDataTableQuery);
            }
            #endregion
            #region SimpleQuery
            /// <summary>
            /// Callback overload that returns the result through a client reference. The second
            /// overload takes an exception handler instead. autoTransaction defaults to true in
            /// both.
            /// </summary>
            public void StartSimpleQuery(object systemReferenceConnectionPoolOrTransaction, object clientReferenceQuery, out object systemReferenceQuery, UnlockedSimpleQueryExecute simpleQueryExecute, SimpleQueryExecuteResult simpleQueryExecuteResult, int commandTimeout = 30, bool disableLockTimeout = false, bool autoTransaction = true)
            {
                cynotor.ng.dbsV2.connectionpool.query.StartSimpleQuery(systemReferenceConnectionPoolOrTransaction, clientReferenceQuery, out systemReferenceQuery, simpleQueryExecute, simpleQueryExecuteResult, commandTimeout, disableLockTimeout, autoTransaction);
            }
            public void StartSimpleQuery(object systemReferenceConnectionPoolOrTransaction, out object systemReferenceQuery, UnlockedSimpleQueryExecuteResultingAction simpleQueryExecute, SimpleQueryExecuteExceptionHandler simpleQueryExecuteExceptionHandler, int commandTimeout = 30, bool disableLockTimeout = false, bool autoTransaction = true)
            {
                cynotor.ng.dbsV2.connectionpool.query.StartSimpleQuery(systemReferenceConnectionPoolOrTransaction, out systemReferenceQuery, simpleQueryExecute, simpleQueryExecuteExceptionHandler, commandTimeout, disableLockTimeout, autoTransaction);
            }
            #endregion
            public QueryImplementation()
            {

            }
            /// <summary>
            /// Shared instance. The public constructor still allows separate instances, but all of
            /// them forward to the same pool service.
            /// </summary>
            public static readonly QueryImplementation Instance = new QueryImplementation();

        }
    }
}
