/*
 * Callback interfaces for database services: a cache, its queries, a connection pool, queries that
 * give a table, a row count or reader rows, and transactions. Each callback gets the client
 * reference and the framework reference of its operation. Failures carry an error text, and query
 * and transaction failures also carry an SqlState.
 */
using System.Collections;
using System.Data;
using System.Data.Odbc;

using Cynotor.Ng.Database.Dbs.Private;

namespace Cynotor.Ng.Database.Dbs
{
    /// <summary>
    /// Load outcome of a cache: data, no data, or failure with an error, plus a stop notice.
    /// </summary>
    public interface ICache
    {
        void ICacheDataLoadSuccess(object ClientReferenceCache, object FrameworkReferenceCache);
        void ICacheDataLoadSuccessNoData(object ClientReferenceCache, object FrameworkReferenceCache);
        void ICacheDataLoadFailed(object ClientReferenceCache, object FrameworkReferenceCache, string Error);
        void ICacheStopped(object ClientReferenceCache, object FrameworkReferenceCache);
    }

    /// <summary>
    /// Result of a cache query: an array of matching DataRows, no data, or an error.
    /// </summary>
    public interface ICacheQuery
    {
        void ICacheQueryError(object ClientReferenceCacheQuery, object FrameworkReferenceCacheQuery, string Error);
        void ICacheQueryNoData(object ClientReferenceCacheQuery, object FrameworkReferenceCacheQuery);
        void ICacheQueryData(object ClientReferenceCacheQuery, object FrameworkReferenceCacheQuery, DataRow[] Rows);
    }

    /// <summary>
    /// Connection pool state: up, down with a reason, or stopped.
    /// </summary>
    public interface IConnectionPool
    {
        void IConnectionPoolUp(object ClientReferenceDbsConnectionPool, object FrameworkReferenceDbsConnectionPool);
        void IConnectionPoolDown(object ClientReferenceDbsConnectionPool, object FrameworkReferenceDbsConnectionPool, string Reason);
        void IConnectionPoolStopped(object ClientReferenceDbsConnectionPool, object FrameworkReferenceDbsConnectionPool);
    }

    /// <summary>
    /// Single notice that a query was closed.
    /// </summary>
    public interface IQueryClosed
    {
        void IQueryClosedClosed(object ClientReferencequery, object FrameworkReferenceQuery);
    }

    public interface IQueryDataTable
    {
        /// <summary>
        /// Error carries the message and the SQL state string; Data delivers a whole DataTable.
        /// </summary>
        void IQueryDataTableError(object ClientReferenceQuery, object FrameworkReferenceQuery, string Error, string SqlState);
        void IQueryDataTableData(object ClientReferenceQuery, object FrameworkReferenceQuery, DataTable Data);
        void IQueryDataTableNoData(object ClientReferenceQuery, object FrameworkReferenceQuery);
    }

    public interface IQueryNonQuery
    {
        void IQueryNonQueryError(object ClientReferenceQuery, object FrameworkReferenceQuery, string Error, string SqlState);
        void IQueryNonQuerySuccess(object ClientReferenceQuery, object FrameworkReferenceQuery, int RowsAffected);
    }

    public interface IQueryReader
    {
        void IQueryReaderError(object ClientReferenceQuery, object FrameworkReferenceQuery, string Error, string SqlState);
        void IQueryReaderNoData(object ClientReferenceQuery, object FrameworkReferenceQuery);
        /// <summary>
        /// Reader results come as ArrayList Data, with separate NoData and EndOfData notices.
        /// </summary>
        void IQueryReaderData(object ClientReferenceQuery, object FrameworkReferenceQuery, ArrayList Data);
        void IQueryReaderEndOfData(object ClientReferenceQuery, object FrameworkReferenceQuery);
    }

    public interface ITransaction
    {
        /// <summary>
        /// Committed tells whether the successful end was a commit.
        /// </summary>
        void ITransactionEndSuccess(object ClientReferenceTransaction, object FrameworkReferenceTransaction, bool Committed);
        void ITransactionEndFailed(object ClientReferenceTransaction, object FrameworkReferenceTransaction, string Error, string SqlState);    
    }

    public interface ITransactionQuery
    {
        /// <summary>
        /// Start, start failure and completion of a query inside a transaction.
        /// </summary>
        void ITransactionQueryStarted(object ClientReferenceQuery, object FrameworkReferenceQuery);
        void ITransactionQueryStartFailed(object ClientReferenceQuery, object FrameworkReferenceQuery);
        void ITransactionQueryCompleted(object ClientReferenceQuery, object FrameworkReferenceQuery);
    }
}
