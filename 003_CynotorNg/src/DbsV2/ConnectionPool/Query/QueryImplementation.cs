/*
 * Acts as the single entry point that turns a pool or transaction reference into a running query
 * object: a simple callback query, non-query, reader, data table, scalar or schema lookup. Every
 * Start method follows the same path. It traces which kind of reference it got, resolves a
 * connection through GetConnection, builds the matching query object, tells it whether it still
 * owes a status message, and starts it with any error string GetConnection produced. The started
 * object is returned as an opaque handle, which the control methods further down type-check before
 * cancelling, pausing, resuming or reading schema data from it. BeginNonQuery and EndNonQuery
 * offer the non-query path through an async result object instead of a callback interface.
 */
using Cynotor.Ng.DbsV2.ConnectionPool.Private;
using Cynotor.Ng.DbsV2.ConnectionPool.Query.Private;
using Cynotor.Ng.DbsV2.ConnectionPool.Transaction.Private;
using Cynotor.Ng.Fcr;
using Cynotor.Ng.LogTrace;
using System;
using System.Collections.Generic;
using System.Data;

namespace Cynotor.Ng.DbsV2.ConnectionPool.Query
{
    public class QueryImplementation : Query
    {
        /// <summary>
        /// The only instance; the private constructor below stops any other from being made, so all
        /// callers share this one object.
        /// </summary>
        internal static readonly QueryImplementation Instance = new QueryImplementation();

        private QueryImplementation() : base() { }

        internal bool Init()
        {
            return true;
        }

        internal void Exit()
        {
        }

        /// <summary>
        /// Starts a query whose work is done by the caller's execute delegate, with the outcome
        /// delivered to simpleQueryExecuteResult. The defaults give a 30 second command timeout,
        /// keep lock timeouts enabled and turn autoTransaction on; what those flags change is
        /// decided inside SimpleQuery.
        /// </summary>
        public void StartSimpleQuery(object systemReferenceConnectionPoolOrTransaction, object clientReferenceQuery, out object systemReferenceQuery, 
                                     UnlockedSimpleQueryExecute simpleQueryExecute, SimpleQueryExecuteResult simpleQueryExecuteResult, 
                                     int commandTimeout = 30, bool disableLockTimeout = false, bool autoTransaction = true)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Database))
            {
                // Tracing only: a pool is logged by name and a transaction by hash code. Any other
                // reference is not logged here and is rejected later by GetConnection.
                if (systemReferenceConnectionPoolOrTransaction is IConnectionPool)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Database, "PoolName: {0}", ((IConnectionPoolInstance)systemReferenceConnectionPoolOrTransaction).Name);
                }
                else if (systemReferenceConnectionPoolOrTransaction is Transaction.Private.TransactionInstance)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Database, "Transaction[{0}]", systemReferenceConnectionPoolOrTransaction.GetHashCode());
                }

                IConnectionPoolInstance connectionPool;
                IDatabaseConnection connection;
                string error;
                bool fcrSent = false;
                TransactionInstance transaction;
                // Resolves a connection or an error string. GetConnection throws for a reference
                // that is neither pool nor transaction, in which case no query is built and
                // systemReferenceQuery is never assigned.
                GetConnection(systemReferenceConnectionPoolOrTransaction, out error, out connection, out transaction, out connectionPool, out fcrSent);

                SimpleQuery query = new SimpleQuery(connectionPool, transaction, connection, simpleQueryExecute, simpleQueryExecuteResult, clientReferenceQuery, commandTimeout, disableLockTimeout, autoTransaction);
                // When GetConnection has already sent the all-connections-unavailable status
                // message, the query is told not to send one, so a single pool failure is reported
                // once.
                query.ShouldSendFcr = !fcrSent;
                // The query is started even when error is non-null; the failure is passed to the
                // query object rather than thrown from this method.
                query.Start(error);
                // The query object itself is the handle the caller later passes to Cancel or
                // SendFcrOnError.
                systemReferenceQuery = query;
            }
        }

        /// <summary>
        /// Convenience overload for callers that want a plain action instead of a result callback:
        /// no client reference is passed, and whatever the execute delegate yields is later run as
        /// an Action.
        /// </summary>
        public void StartSimpleQuery(object systemReferenceConnectionPoolOrTransaction, out object systemReferenceQuery, UnlockedSimpleQueryExecuteResultingAction simpleQueryExecute,
                                     SimpleQueryExecuteExceptionHandler simpleQueryExecuteExceptionHandler, int commandTimeout = 30, bool disableLockTimeout = false, bool autoTransaction = true)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Database))
            {
                StartSimpleQuery(systemReferenceConnectionPoolOrTransaction, null, out systemReferenceQuery, 
                    sqc => simpleQueryExecute(sqc),
                    (systemRefQuery, clientReferenceQuery, Result, exception) =>
                    {
                        // An exception wins over any result and goes only to the handler. With no
                        // exception, a null result is ignored; otherwise it is cast to Action and
                        // invoked. For example, an execute delegate that yields () => count++ has
                        // count incremented once the result callback fires without an exception.
                        if (exception != null)
                            simpleQueryExecuteExceptionHandler(exception);
                        else if (Result != null)
                            ((Action)Result)();
                    }, commandTimeout, disableLockTimeout, autoTransaction);
            }
        }

        /// <summary>
        /// Starts a statement that returns no rows, reporting to interfaceNonQuery. Unlike the
        /// simple and scalar forms, the timeout and lock flag have no defaults here. arrayBindCount
        /// goes to NonQuery unchanged and stays null when no array binding is wanted.
        /// </summary>
        public void StartNonQuery(object systemReferenceConnectionPoolOrTransaction, INonQuery interfaceNonQuery, object clientReferenceQuery, out object systemReferenceQuery, string query,
                                  IEnumerable<ParameterBinding> parameters, int CommandTimeout, bool DisableLockTimeout, int? arrayBindCount = null)
        {

            using (CLogTrace.FwFunctionEntry(Activity.Database))
            {
                if (systemReferenceConnectionPoolOrTransaction is IConnectionPool)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Database, "PoolName: {0}", ((IConnectionPoolInstance)systemReferenceConnectionPoolOrTransaction).Name);
                }
                else if (systemReferenceConnectionPoolOrTransaction is TransactionInstance)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Database, "Transaction[{0}]", systemReferenceConnectionPoolOrTransaction.GetHashCode());
                }

                IConnectionPoolInstance connectionPool;
                IDatabaseConnection connection;
                string error;
                bool fcrSent = false;
                TransactionInstance transaction;
                // Same resolution as in StartSimpleQuery; an invalid reference throws here before
                // a NonQuery exists.
                GetConnection(systemReferenceConnectionPoolOrTransaction, out error, out connection, out transaction, out connectionPool, out fcrSent);

                NonQuery nonquery = new NonQuery(connectionPool, transaction, connection, clientReferenceQuery, query, parameters, CommandTimeout, interfaceNonQuery, DisableLockTimeout, arrayBindCount);
                // Same one-report rule: a pool failure already reported by GetConnection is not
                // reported again by the query.
                nonquery.ShouldSendFcr = !fcrSent;
                nonquery.Start(error);
                systemReferenceQuery = nonquery;
            }
        }

        /// <summary>
        /// Async-result form of StartNonQuery. The NonQueryAsyncResult created below is passed to
        /// NonQuery in the place of the INonQuery callback, so completion is delivered to that
        /// object. The caller gets only the async result back and no query handle, so this path
        /// gives nothing to pass to Cancel.
        /// </summary>
        public NonQueryAsyncResult BeginNonQuery(object systemReferenceConnectionPoolOrTransaction, string query, IEnumerable<ParameterBinding> parameters, int commandTimeout, bool disableLockTimeout, int? arrayBindCount = null)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Database))
            {
                // Created before tracing and connection lookup so the same object can be wired
                // into NonQuery and then returned.
                NonQueryAsyncResult asyncResult = new NonQueryAsyncResult();
                if (systemReferenceConnectionPoolOrTransaction is IConnectionPool)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Database, "PoolName: {0}", ((IConnectionPoolInstance)systemReferenceConnectionPoolOrTransaction).Name);
                }
                else if (systemReferenceConnectionPoolOrTransaction is TransactionInstance)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Database, "Transaction[{0}]", systemReferenceConnectionPoolOrTransaction.GetHashCode());
                }

                IConnectionPoolInstance connectionPool;
                IDatabaseConnection connection;
                string error;
                bool fcrSent = false;
                TransactionInstance transaction;
                GetConnection(systemReferenceConnectionPoolOrTransaction, out error, out connection, out transaction, out connectionPool, out fcrSent);

                // The client reference is null here; the returned async result is the caller's
                // only link to the operation.
                NonQuery nonquery = new NonQuery(connectionPool, transaction, connection, null, query, parameters, commandTimeout, asyncResult, disableLockTimeout, arrayBindCount);
                nonquery.ShouldSendFcr = !fcrSent;
                // Even with a non-null error, the async result is still returned rather than an
                // exception being thrown from this method.
                nonquery.Start(error);
                return asyncResult;
            }
        }

        /// <summary>
        /// Pairs with BeginNonQuery by calling End on the same async result. What End waits for or
        /// raises is decided by NonQueryAsyncResult.
        /// </summary>
        public void EndNonQuery(NonQueryAsyncResult asyncResult)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Database))
            {
                asyncResult.End();
            }
        }

        /// <summary>
        /// Non-generic reader that wraps the row callbacks in an adapter and yields raw object[]
        /// rows. arrayBindCount is forwarded to the generic overload.
        /// </summary>
        public void StartReader(object systemReferenceConnectionPoolOrTransaction, IQueryReader interfaceQueryReader, object clientReferenceQuery, out object systemReferenceQuery,
                               string query, uint fetchCount, IEnumerable<ParameterBinding> parameters, bool isReadOnlyQuery, int commandTimeout, bool disableLockTimeout, int? arrayBindCount = null)
        {
            StartReader<object[]>(systemReferenceConnectionPoolOrTransaction, new IQueryReaderConverter(interfaceQueryReader), clientReferenceQuery, out systemReferenceQuery,
                                  query, null, fetchCount, parameters, isReadOnlyQuery, commandTimeout, disableLockTimeout, arrayBindCount);
        }

        /// <summary>
        /// Generic reader: rows are read as object[] and converted to T by unlockedRowToValue for
        /// interfaceQueryReader. fetchCount defaults to 1000 and the command timeout to 30 seconds.
        /// </summary>
        public void StartReader<T>(object systemReferenceConnectionPoolOrTransaction, IQueryReader<T> interfaceQueryReader, object clientReferenceQuery, out object systemReferenceQuery,
                                   string query, Converter<object[], T> unlockedRowToValue, uint fetchCount = 1000, IEnumerable<ParameterBinding> parameters = null, 
                                   bool isReadOnlyQuery = false, int commandTimeout = 30, bool disableLockTimeout = false, int? arrayBindCount = null)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Database))
            {
                // This check runs before any connection is taken, so a bad call costs no
                // connection and sends no status message. A null converter is accepted only when T
                // is object[]. For example, StartReader<object[]>(..., null, ...) passes, while
                // StartReader<string>(..., null, ...) throws ArgumentException.
                if (unlockedRowToValue == null && typeof(T) != typeof(object[]))
                    throw new System.ArgumentException("unlockedRowToValue cannot be null when T is not object[]", "unlockedRowToValue");

                if (systemReferenceConnectionPoolOrTransaction is IConnectionPool)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Database, "PoolName: {0}", ((IConnectionPoolInstance)systemReferenceConnectionPoolOrTransaction).Name);
                }
                else if (systemReferenceConnectionPoolOrTransaction is TransactionInstance)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Database, "Transaction[{0}]", systemReferenceConnectionPoolOrTransaction.GetHashCode());
                }

                IConnectionPoolInstance connectionPool;
                IDatabaseConnection connection;
                string error;
                bool fcrSent = false;
                TransactionInstance transaction;
                GetConnection(systemReferenceConnectionPoolOrTransaction, out error, out connection, out transaction, out connectionPool, out fcrSent);

                // The converter and fetchCount go to ReaderQuery, whose row callbacks can later be
                // held and released through PauseReader and ResumeReader.
                ReaderQuery<T> readerQuery = new ReaderQuery<T>(connectionPool, transaction, connection, clientReferenceQuery, query, parameters, commandTimeout, 
                                                                interfaceQueryReader, fetchCount, disableLockTimeout, unlockedRowToValue, arrayBindCount);
                readerQuery.ShouldSendFcr = !fcrSent;
                readerQuery.Start(error);
                // The same handle can be given to GetSchemaTable and GetRecordsAffected, which
                // accept any query implementing IQuerySchema.
                systemReferenceQuery = readerQuery;
            }
        }

        /// <summary>
        /// Plain DataTable form. arrayBindCount is forwarded to the generic overload.
        /// </summary>
        public void StartDataTable(object systemReferenceConnectionPoolOrTransaction, IQueryDataTable interfaceQueryDataTable, object clientReferenceQuery, out object systemReferenceQuery, 
                                   string query, IEnumerable<ParameterBinding> parameters, bool isReadOnlyQuery, int CommandTimeout, bool DisableLockTimeout, int? arrayBindCount = null)
        {
            StartDataTable<DataTable>(systemReferenceConnectionPoolOrTransaction, interfaceQueryDataTable, clientReferenceQuery, out systemReferenceQuery, 
                                      query, parameters, isReadOnlyQuery, CommandTimeout, DisableLockTimeout, arrayBindCount);
        }

        /// <summary>
        /// Loads the result into a TDataTable. The type must be a DataTable with a public
        /// parameterless constructor, such as a typed table subclass.
        /// </summary>
        public void StartDataTable<TDataTable>(object systemReferenceConnectionPoolOrTransaction, IQueryDataTable<TDataTable> interfaceQueryDataTable, object clientReferenceQuery, 
                                               out object systemReferenceQuery, string query, IEnumerable<ParameterBinding> parameters, bool isReadOnlyQuery, int CommandTimeout, 
                                               bool DisableLockTimeout, int? arrayBindCount = null) where TDataTable : DataTable, new()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Database))
            {
                if (systemReferenceConnectionPoolOrTransaction is IConnectionPool)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Database, "PoolName: {0}", ((IConnectionPoolInstance)systemReferenceConnectionPoolOrTransaction).Name);
                }
                else if (systemReferenceConnectionPoolOrTransaction is TransactionInstance)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Database, "Transaction[{0}]", systemReferenceConnectionPoolOrTransaction.GetHashCode());
                }

                IConnectionPoolInstance connectionPool;
                IDatabaseConnection connection;
                string error;
                bool fcrSent = false;
                TransactionInstance transaction;
                GetConnection(systemReferenceConnectionPoolOrTransaction, out error, out connection, out transaction, out connectionPool, out fcrSent);

                DataTableQuery<TDataTable> dataTableQuery = new DataTableQuery<TDataTable>(connectionPool, transaction, connection, clientReferenceQuery, query, parameters, 
                                                                                           CommandTimeout, interfaceQueryDataTable, DisableLockTimeout, arrayBindCount);
                // Same one-report rule as every other Start method.
                dataTableQuery.ShouldSendFcr = !fcrSent;
                dataTableQuery.Start(error);
                systemReferenceQuery = dataTableQuery;
            }
        }

        /// <summary>
        /// Untyped scalar form. arrayBindCount is forwarded to the generic overload.
        /// </summary>
        public void StartScalar(object systemReferenceConnectionPoolOrTransaction, IQueryScalar interfaceQueryScalar, object clientReferenceQuery, out object systemReferenceQuery, 
                                string query, IEnumerable<ParameterBinding> parameters = null, bool isReadOnlyQuery = false, int commandTimeout = 30, 
                                bool disableLockTimeout = false, int? arrayBindCount = null)
        {
            StartScalar<object>(systemReferenceConnectionPoolOrTransaction, interfaceQueryScalar, clientReferenceQuery, out systemReferenceQuery, query, parameters, isReadOnlyQuery, 
                                commandTimeout, disableLockTimeout, arrayBindCount);
        }

        /// <summary>
        /// Scalar form: TOut is the type handed to interfaceQueryScalar, while the untyped overload
        /// above uses object.
        /// </summary>
        public void StartScalar<TOut>(object systemReferenceConnectionPoolOrTransaction, IQueryScalar<TOut> interfaceQueryScalar, object clientReferenceQuery, out object systemReferenceQuery, 
                                      string query, IEnumerable<ParameterBinding> parameters = null, bool isReadOnlyQuery = false, int commandTimeout = 30, bool disableLockTimeout = false, 
                                      int? arrayBindCount = null)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Database))
            {
                if (systemReferenceConnectionPoolOrTransaction is IConnectionPool)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Database, "PoolName: {0}", ((IConnectionPoolInstance)systemReferenceConnectionPoolOrTransaction).Name);
                }
                else if (systemReferenceConnectionPoolOrTransaction is TransactionInstance)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Database, "Transaction[{0}]", systemReferenceConnectionPoolOrTransaction.GetHashCode());
                }

                IConnectionPoolInstance connectionPool;
                IDatabaseConnection connection;
                string error;
                bool fcrSent = false;
                TransactionInstance transaction;
                GetConnection(systemReferenceConnectionPoolOrTransaction, out error, out connection, out transaction, out connectionPool, out fcrSent);

                ScalarQuery<TOut> scalarQuery = new ScalarQuery<TOut>(connectionPool, transaction, connection, clientReferenceQuery, query, parameters, commandTimeout, interfaceQueryScalar, disableLockTimeout, arrayBindCount);
                scalarQuery.ShouldSendFcr = !fcrSent;
                // As elsewhere, a non-null error from GetConnection is handed to the query instead
                // of being thrown.
                scalarQuery.Start(error);
                systemReferenceQuery = scalarQuery;
            }
        }


        /// <summary>
        /// Schema lookup takes no SQL. collection and restrictions default to null and go to
        /// GetSchemaQuery as given; what null means there is decided by that class.
        /// </summary>
        public void StartGetSchema(object systemReferenceConnectionPoolOrTransaction, IGetSchema interfaceGetSchema, object clientReferenceQuery, out object systemReferenceQuery,
                                   string collection = null, string[] restrictions = null)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Database))
            {
                if (systemReferenceConnectionPoolOrTransaction is IConnectionPool)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Database, "PoolName: {0}", ((IConnectionPoolInstance)systemReferenceConnectionPoolOrTransaction).Name);
                }
                else if (systemReferenceConnectionPoolOrTransaction is TransactionInstance)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Database, "Transaction[{0}]", systemReferenceConnectionPoolOrTransaction.GetHashCode());
                }

                IConnectionPoolInstance connectionPool;
                IDatabaseConnection connection;
                string error;
                bool fcrSent = false;
                TransactionInstance transaction;
                GetConnection(systemReferenceConnectionPoolOrTransaction, out error, out connection, out transaction, out connectionPool, out fcrSent);

                Private.GetSchemaQuery getSchemaQuery = new Private.GetSchemaQuery(connectionPool, transaction, connection, clientReferenceQuery, collection, restrictions, interfaceGetSchema);
                // GetSchemaQuery follows the same one-report rule for an exhausted pool.
                getSchemaQuery.ShouldSendFcr = !fcrSent;
                getSchemaQuery.Start(error);
                systemReferenceQuery = getSchemaQuery;
            }
        }

        /// <summary>
        /// Turns a started query's own status-message sending on or off. Any handle that is not a
        /// QueryInstance is rejected with ArgumentException. This includes null, since the is-test
        /// is false for null.
        /// </summary>
        public void SendFcrOnError(object systemReferenceQuery, bool enable)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Database))
            {
                if (systemReferenceQuery is QueryInstance)
                {
                    ((QueryInstance)systemReferenceQuery).SendFcrOnError(enable);
                }
                else
                {
                    throw new System.ArgumentException("systemReferenceQuery is not a valid query reference", "systemReferenceQuery");
                }
            }
        }

        /// <summary>
        /// Cancels through the QueryInstance behind the handle, using the same type check as
        /// SendFcrOnError.
        /// </summary>
        public void Cancel(object systemReferenceQuery)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Database))
            {
                if (systemReferenceQuery is QueryInstance)
                {
                    ((QueryInstance)systemReferenceQuery).Cancel();
                }
                else
                {
                    throw new System.ArgumentException("systemReferenceQuery is not a valid query reference", "systemReferenceQuery");
                }
            }
        }

        /// <summary>
        /// Cancels and then clears the caller's variable so the old handle is not kept. If Cancel
        /// throws for a bad reference, the assignment is skipped and the variable keeps its value.
        /// </summary>
        public void Cancel(ref object systemReferenceQuery)
        {
            Cancel(systemReferenceQuery);
            systemReferenceQuery = null;
        }

        /// <summary>
        /// Holds the row callbacks of a reader query. Any handle that is not a ReaderQuery, null
        /// included, throws ArgumentException.
        /// </summary>
        public void PauseReader(object systemReferenceReaderQuery)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Database))
            {
                if (systemReferenceReaderQuery is ReaderQuery)
                {
                    ((ReaderQuery)systemReferenceReaderQuery).PauseCallbacks();
                }
                else
                {
                    throw new System.ArgumentException("systemReferenceQuery is not a valid reader query reference", "systemReferenceReaderQuery");
                }
            }
        }

        /// <summary>
        /// Counterpart to PauseReader with the same type check; calls ResumeCallbacks on the same
        /// ReaderQuery object.
        /// </summary>
        public void ResumeReader(object systemReferenceReaderQuery)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Database))
            {
                if (systemReferenceReaderQuery is ReaderQuery)
                {
                    ((ReaderQuery)systemReferenceReaderQuery).ResumeCallbacks();
                }
                else
                {
                    throw new System.ArgumentException("systemReferenceQuery is not a valid reader query reference", "systemReferenceReaderQuery");
                }
            }
        }

        /// <summary>
        /// Works on any handle implementing IQuerySchema and returns that query's schema table.
        /// Other handles, including null, throw.
        /// </summary>
        public System.Data.DataTable GetSchemaTable(object systemReferenceReaderOrDataTableQuery)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Database))
            {
                if (systemReferenceReaderOrDataTableQuery is IQuerySchema)
                {
                    return ((IQuerySchema)systemReferenceReaderOrDataTableQuery).GetSchemaTable();
                }
                else
                {
                    throw new System.ArgumentException("systemReferenceReaderOrDataTableQuery is not a valid reader or datatable query reference", "systemReferenceReaderQuery");
                }
            }
        }

        /// <summary>
        /// Returns the count reported by the query object, dispatched the same way as
        /// GetSchemaTable.
        /// </summary>
        public int GetRecordsAffected(object systemReferenceReaderOrDataTableQuery)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Database))
            {
                // Valid for any query that implements IQuerySchema, reader or data-table alike.
                if (systemReferenceReaderOrDataTableQuery is IQuerySchema)
                {
                    return ((IQuerySchema)systemReferenceReaderOrDataTableQuery).GetRecordsAffected();
                }
                else
                {
                    throw new System.ArgumentException("systemReferenceReaderOrDataTableQuery is not a valid reader or datatable query reference", "systemReferenceReaderQuery");
                }
            }
        }

        /// <summary>
        /// Resolves a pool or transaction reference into a connection, plus the pool and
        /// transaction it belongs to. Every out value is assigned on return; the only exception is
        /// an invalid reference, which throws. error stays null only when a usable connection was
        /// found. fcrSent is true only when this method itself sent the status message for an
        /// exhausted pool.
        /// </summary>
        private void GetConnection(object systemReferenceConnectionPoolOrTransaction, out string error, out IDatabaseConnection connection, out TransactionInstance transaction, 
                                   out IConnectionPoolInstance connectionPool, out bool fcrSent)
        {
            // Defaulted first because the transaction branch sets the pool only when the
            // transaction holds a connection.
            connectionPool = null;
            fcrSent = false;
            // A pool reference takes a connection from the pool; no transaction is involved.
            if (systemReferenceConnectionPoolOrTransaction is IConnectionPoolInstance)
            {
                transaction = null;
                connectionPool = (IConnectionPoolInstance)systemReferenceConnectionPoolOrTransaction;
                // When the pool has no connection to give, a repeating-type status message is
                // built and sent. It carries the data source, or "Unknown" if the pool has none,
                // and the pool name when one is set. For example, a pool named Orders with an
                // empty DataSource reports datasource Unknown and pool name Orders.
                if (!connectionPool.GetConnection(out connection))
                {
                    StatusMessage fcr = new Fcr.StatusMessage(Fcr.StatusInterfaceData.EErrorType.eRepeating, Fcr.StatusInterfaceData.EError.eErrorDbsAllConnectionsUnavailable);
                    if (string.IsNullOrEmpty(connectionPool.DataSource)) fcr.AddKeyField(Fcr.StatusInterfaceData.EField.eFieldDatasource, "Unknown");
                    else fcr.AddKeyField(Fcr.StatusInterfaceData.EField.eFieldDatasource, connectionPool.DataSource);
                    if (!string.IsNullOrEmpty(connectionPool.Name)) fcr.AddKeyField(Fcr.StatusInterfaceData.EField.eFieldDbsPoolName, connectionPool.Name);
                    error = "All connections are unavailable";
                    cynotor.ng.fcr.Send(fcr);
                    // Signals the caller to set ShouldSendFcr false, so the query does not report
                    // this failure a second time.
                    fcrSent = true;
                }
                else
                {
                    error = null;
                }
            }
            else if (systemReferenceConnectionPoolOrTransaction is TransactionInstance)
            {
                // A transaction reference reuses the connection the transaction already holds. The
                // pool is read from that connection and stays null if there is none.
                transaction = (TransactionInstance)systemReferenceConnectionPoolOrTransaction;
                connection = transaction.DatabaseConnection;
                if (connection != null) connectionPool = connection.ConnectionPool;

                // Order matters: Ended is checked before Invalid, and both come before the
                // missing-connection check. An ended transaction therefore reports the ended
                // message even if it is also invalid or lacks a connection. In both of the first
                // two cases the connection is cleared, so the query receives none.
                if (transaction.Ended)
                {
                    error = "Transaction could not be started or was already completed.";
                    connection = null;
                }
                else if (transaction.Invalid)
                {
                    error = "The transaction for the current query is no longer valid";
                    connection = null;
                }
                else if (connection == null)
                {
                    // No status message is sent anywhere on the transaction path, so fcrSent stays
                    // false and the query is left with ShouldSendFcr set.
                    error = "Transaction does not contain a valid connection.";
                }
                else
                {
                    error = null;
                }
            }
            else
            {
                // Any other reference, null included, ends the calling Start method here before a
                // query object exists.
                throw new System.ArgumentException("systemReferenceConnectionPoolOrTransaction is not ConnectionPool or Transaction reference", "systemReferenceConnectionPoolOrTransaction");
            }
        }        
    }
}
