using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Cynotor.Ng.Database.Dbs;

namespace Cynotor.Ng.Database.Dbs.Private
{
    /// <summary>
    /// Contract for one pooled connection. The pool claims it, runs queries or a single transaction
    /// on it, and releases it again. Reconnection can be forced or decided from a DbException.
    /// </summary>
    internal interface IDbsConnection
    {
        // Queries waiting for destruction due to DbsDestroyQuery.
        // Set to null it no queries are waiting for destruction.
        List <DbsQuery> AutoDestroyQueries { get; }

        // Flag indicating that the connection is to be reconnected.
        bool ReconnectRequired { get; set; }

        // The data source for this connection.
        string DataSource { get; }

        // Flag indicating that the connection is connected.
        bool IsConnected {  get; }

        // The ODBC/DB2 connection.
        IDbConnection DbConnection { get; }

        // Returns the last error.
        string GetLastError();

        // Claim the connection.
        bool Claim();

        // Destroy a query.
        int DestroyQuery(DbsQuery Query);

        // Start the connection.
        bool Start();

        // Stop the connection.
        void Stop();

        // Release the connection.
        void ReleaseConnection();

        // Get the next query waiting for execution.
        DbsQuery QueryToExecute { get; }

        // Return the connection state.
        EDbsConnectionState GetState ();

        // Start a transaction.
        bool StartTransaction(out IDbTransaction Transaction, IsolationLevel IsolationLevel);

        // End a transation.
        bool EndTransaction(DbsTransaction FrameworkTransactionReference, bool Commit);

        // Start a query.
        bool StartQuery(object FrameworkReferenceQuery);

        // Create an IDbCommand.
        bool CreateCommand(out IDbCommand Command);

        // Release the transaction.
        void ReleaseTransaction();

        // Check if a reconnect is required after a database exception.
        void CheckReconnect(DbException ex);

        // Forced reconnection.
        void Reconnect(DbsQuery Query);
    }
    /// <summary>
    /// A pool is known by its PoolName. Connection details can be replaced with a full connection
    /// string or with data source plus credentials, and both forms also reset the pool size.
    /// </summary>
    internal interface IDbsConnectionPoolObject
    {
        // Set new connectioninformation.
        void SetNewInfo(string ConnectionString, uint PoolSize, string PoolName);

        // Set new connectioninformation.
        void SetNewInfo(string DataSource, string Username, string Password, uint PoolSize, string PoolName);

        // Start the connection pool.
        void Start();

        // Stop the connection pool.
        void Stop();

        // Check if the connection pool is up.
        bool IsUp();

        // Last error.
        string GetLastError();

        // Get the name of the pool.
        string GetPoolName();

        /// <summary>
        /// The transaction handle comes back through FrameworkReferenceTransation. Pass that same
        /// object to EndTransaction and as FrameworkReferenceTransaction to the CreateQuery methods
        /// so the work runs on the connection that holds the transaction.
        /// </summary>
        bool StartTransaction( ITransaction ITransaction, object ClientReferenceTransaction, out object FrameworkReferenceTransation, ITransactionQuery ITransactionQuery, IsolationLevel IsolationLevel );
        /// <summary>
        /// Commit selects commit or rollback. The reference must be the one returned by
        /// StartTransaction.
        /// </summary>
        bool EndTransaction(object FrameworkReferenceTransaction, bool Commit);
        /// <summary>
        /// The optional arguments default to null or false, so a caller names only the transaction,
        /// close callback, name or blob mode it actually needs.
        /// </summary>
        bool CreateQueryReader
        (
            object ClientReferenceQuery,
            IQueryReader IQueryReader,
            out object FrameworkReferenceQuery,
            object FrameworkReferenceTransaction = null,
            IQueryClosed IQueryClosed = null,
            string sName = null,
            bool bOdbcConnectionDb2BlobCompatible = false);

        bool CreateQueryNonQuery(object ClientReferenceQuery,
            IQueryNonQuery IQueryNonQuery,
            out object FrameworkReferenceQuery,
            object FrameworkReferenceTransaction = null,
            IQueryClosed IQueryClosed = null,
            string sName = null);

        bool CreateQueryDataTable(object ClientReferenceQuery,
            IQueryDataTable IQueryDataTable,
            out object FrameworkReferenceQuery,
            object FrameworkReferenceTransaction = null,
            IQueryClosed IQueryClosed = null,
            string sName = null);

        // Return statistics for the pool.
        ConnectionPoolStatistics GetStatistics();
    }
    internal interface IDbsConnectionPoolStatus
    {
	    /// <summary>
	    /// Receives statistics as one enumerable batch, not one call per pool.
	    /// </summary>
	    void update(IEnumerable<ConnectionPoolStatistics> Statistics);
    }
}
