using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using System.Runtime.InteropServices;
using System.Threading;
using Cynotor.Ng.DbsV2.ConnectionPool.Private;
using Cynotor.Ng.DbsV2.ConnectionPool.Transaction.Private;
using Cynotor.Ng.DbsV2.ConnectionPool;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.ThreadPool;

namespace Cynotor.Ng.DbsV2.ConnectionPool.Query.Private
{
  /// <summary>
  /// This class is used for queries where the results are collected and
  /// delivered to the requesting client in a DataTable.
  /// </summary>
  /// <typeparam name="TDataTable">
  /// DataTable type in which the query results are delivered.
  /// </typeparam>
  /// <remarks>
  /// Use DataTableQuery to perform queries which need to deliver their results as
  /// a DataTable to the calling client. The query results are collected in memory and
  /// delivered in a single DataTable. This class is well suited for fast queries where
  /// the result sets are relatively small.
  /// </remarks>
  internal class DataTableQuery<TDataTable> : QueryInstance, IQuerySchema where TDataTable : DataTable, new()
  {
    /// <summary>
    /// Callback target for the result table or the error text; never called once Cancelled is set.
    /// </summary>
    private readonly IQueryDataTable<TDataTable> IQueryDataTable;
    private TDataTable DataTable;
    /// <summary>
    /// Handle of the stall-check timer; Expired compares against it to tell this timer from the
    /// base class timers.
    /// </summary>
    private object SystemReferenceTimer = null;
    /// <summary>
    /// Row count seen at the previous stall check; an unchanged count between two checks means
    /// loading has stalled.
    /// </summary>
    private int LastDataTableRowCount;
    /// <summary>
    /// Set under cynotor.ng.synchronization once the outcome has been delivered, so a late stall
    /// check does nothing.
    /// </summary>
    private bool Done = false;

    /// <summary>
    /// Captured before loading rows and disposed at the end of Execute, so it is only readable
    /// while Execute runs.
    /// </summary>
    protected DataTable SchemaTable;
    /// <summary>
    /// Null until ExecuteReader succeeds; GetRecordsAffected reports -1 while it is null.
    /// </summary>
    protected int? RecordsAffected;

    /// <summary>
    /// Constructs a DataTableQuery instance.
    /// </summary>
    /// <param name="ConnectionPool">
    /// Reference back to the connection pool which instantiated this instance. 
    /// The query will post querying complete back to the connection pool
    /// after sending its results back to querying clients.
    /// </param>
    /// <param name="Transaction">
    /// Exactly one of the following two optional parameters must be non-null
    /// to specify the database, either directly or through a transaction:
    ///   databaseConnection is the DatabaseConnection on which the query will be executed
    ///   transaction is the Transaction on which the query will be executed
    /// </param>
    /// <param name="DatabaseConnection">
    /// Exactly one of the following two optional parameters must be non-null
    /// to specify the database, either directly or through a transaction:
    ///   databaseConnection is the DatabaseConnection on which the query will be executed
    ///   transaction is the Transaction on which the query will be executed
    /// </param>
    /// <param name="ClientReference">
    /// The object that will be returned via the callback interface.
    /// </param>
    /// <param name="CommandText">
    /// The SQL text of the query, with parameter binding variables marked as "@name".
    /// </param>
    /// <param name="Parameters">
    /// An IEnumerable of method names and parameter values to describe the arguments
    /// that will be bound to the parameters in the CommandText.
    /// </param>
    /// <param name="CommandTimeout">
    /// The amount of time that will be spent waiting for the query to complete
    /// once we have made initial contact with the server.
    /// </param>
    /// <param name="IQueryDataTable">
    /// Interface to receive query results as an ADO.NET DataTable
    /// </param>
    /// <param name="DisableLockTimeout">
    /// Passed on to the query to select how lock timeouts are handled.
    /// </param>
    /// <param name="ArrayBindCount">
    /// Specifies the number of entries in the arrays containing the parameter values for an
    /// array query. This parameter must be non-zero for array queries and must be zero otherwise.
    /// An array query uses arrays in place of individual values. Each entry in the arrays represents
    /// an individual row of inputs to the query.
    /// </param>
    internal DataTableQuery(IConnectionPoolInstance ConnectionPool,
                            TransactionInstance Transaction,
                            IDatabaseConnection DatabaseConnection,
                            object ClientReference,
                            string CommandText,
                            IEnumerable<ParameterBinding> Parameters,
                            int CommandTimeout,
                            IQueryDataTable<TDataTable> IQueryDataTable,
                            bool DisableLockTimeout,
                            int? ArrayBindCount) :
      base(ConnectionPool, Transaction, DatabaseConnection, ClientReference, CommandText, Parameters,
           CommandTimeout, DisableLockTimeout, ArrayBindCount)
    {
      this.IQueryDataTable = IQueryDataTable;
    }

    /// <summary>
    /// Returns a System.Data.DataTable describing the schema of the query
    /// results. This method redirects to DbDataReader.GetSchemaTable.
    /// </summary>
    public DataTable GetSchemaTable()
    {
      return SchemaTable;
    }

    /// <summary>
    /// Returns the number of rows affected by a query, or -1 if it is not known.
    /// </summary>
    public int GetRecordsAffected()
    {
      if (RecordsAffected != null)
      {
        return RecordsAffected.Value;
      }
      else
      {
        return -1;
      }
    }


    /// <summary>
    /// Prepare the command, execute it, retrieve results into a DataTable,
    /// and deliver results back to the calling client.
    /// </summary>
    /// <param name="TryCount">
    /// The number of times that this query has been previously attempted.
    /// The first attempt is attempted with TryCount=0.
    /// </param>
    internal override bool Execute(int TryCount)
    {
      bool QueryResultCalled = false;
      bool AttemptNextNode = false;
      Exception Ex = null;

      // A fresh table on every attempt, so rows from a failed try on another node never reach the
      // client.
      DataTable = new TDataTable();
      try
      {
        Command = PrepareCommand();
        using (IDataReader DataReader = Command.ExecuteReader())
        {
          if (DataReader == null)
          {
            throw new Exception("ExecuteReader returned null");
          }
          try
          {
            // Schema and affected-row count are read before QueryResult so they are already set
            // when the pool is told the server answered.
            SchemaTable = DataReader.GetSchemaTable();
            RecordsAffected = DataReader.RecordsAffected;

            // QueryResult must run exactly once; the flag lets the finally block call it for
            // failures that happen before this point.
            lock (cynotor.ng.synchronization)
            {
              if (!QueryResultCalled)
              {
                QueryResultCalled = true;
                QueryResult();
              }
            }

            // Load can run for a long time; Expired watches Rows.Count while this call fills the
            // table.
            DataTable.Load(DataReader);
          }
          finally
          {
            try
            {
              // Close errors are swallowed so they cannot replace the exception, or the success,
              // of the query itself.
              DataReader.Close();
            }
            catch
            {
            }
          }
        }
      }
      catch (Exception e)
      {
        Ex = e;
      }
      finally
      {
        try
        {
          DisposeCommand();
        }
        catch (Exception e1)
        {
          // A failure while disposing the command overrides any earlier error and turns a
          // successful load into a failure.
          Ex = e1;
        }
        lock (cynotor.ng.synchronization)
        {
          // It's important to ensure that expiration of the InterfaceQueryTimeout
          // timer doesn't disable the associated node even after we know that the
          // operation completed. The Timer could already be in the Dispatcher queue,
          // waiting only for cynotor.ng.synchronization to be able to run. When it
          // runs we won't know that the query had already completed.
          if (SystemReferenceTimer != null)
          {
            cynotor.ng.timersv2.Cancel(ref SystemReferenceTimer);
          }

          // Covers the paths where ExecuteReader or PrepareCommand threw before QueryResult was
          // reached.
          if (!QueryResultCalled)
          {
            QueryResultCalled = true;
            QueryResult();
          }
        }
      }

      if (Ex == null)
      {
        // The callback may set this to false to keep the table; otherwise it is disposed here
        // after the callback returns.
        bool IOwnTheDataTable = true;
        lock (cynotor.ng.synchronization)
        {
          using (CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Activity.Database : DatabaseConnection.TraceActivity, this))
          {
            if (DatabaseConnection != null) cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), Transaction == null ? String.Empty : String.Format("Transaction[{0}] ", Transaction.GetHashCode()), GetHashCode());
            // A successful query marks the database as up again before the client is told.
            DatabaseConnection.ConnectionPool.SetDatabaseDown(false);
            DatabaseConnection.QueryCompleted();

            if (!Cancelled)
            {
              this.IQueryDataTable.IQueryDataTableData(this, ClientReference, DataTable, ref IOwnTheDataTable);
            }

            Done = true;
          }
        }
        if (IOwnTheDataTable)
        {
          DataTable.Dispose();
          DataTable = null;
        }
      }
      else
      {
        lock (cynotor.ng.synchronization)
        {
          using (CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Activity.Database : DatabaseConnection.TraceActivity, this))
          {
            if (DatabaseConnection != null) cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), Transaction == null ? String.Empty : String.Format("Transaction[{0}] ", Transaction.GetHashCode()), GetHashCode());
            string SqlState;
            // HandleException decides whether the pool retries on another node; only when it does
            // not is the client told and the connection released.
            HandleException(Ex, TryCount, out SqlState, out AttemptNextNode);
            if (!AttemptNextNode)
            {
              DatabaseConnection.QueryCompleted();
              if (!Cancelled)
              {
                IQueryDataTable.IQueryDataTableError(this, ClientReference, Ex.GetBaseException().Message.TrimEnd(new char[] { '\r', '\n' }), SqlState);
              }
              SendFcr(Ex, SqlState);
            }
            // Set even when a retry follows, since this attempt's table is about to be disposed.
            Done = true;
          }
        }
        // The error path always disposes the table; the client never received it.
        if (DataTable != null)
        {
          DataTable.Dispose();
          DataTable = null;
        }
      }
      if (SchemaTable != null)
      {
        SchemaTable.Dispose();
        SchemaTable = null;
      }
      // Returning true asks the caller to run the query again on another node; a cancelled query
      // is never retried.
      return AttemptNextNode && !Cancelled;
    }

    /// <summary>
    /// Cancel is issued on a separate thread because IDbCommand.Cancel can block; Command is copied
    /// first since DisposeCommand may clear it meanwhile.
    /// </summary>
    protected override void CancelQuery()
    {
      if (Command != null)
      {
        IDbCommand Cmd = Command;
        cynotor.ng.threadpool.StartThread("CancelQuery", delegate()
        {
          // Ignore any exceptions resulting from the Cancel() call. These
          // will commonly result when the statement had already successfully
          // completed, and the Query object will therefore have deleted the
          // Command.
          try
          {
            if (Cmd != null) Cmd.Cancel();
          }
          catch (Exception Exception)
          {
            // Access violations and SEH exceptions are written to the main log rather than only
            // the trace, since they may mean memory corruption.
            if (Exception is AccessViolationException || Exception is SEHException)
            {
              lock (cynotor.ng.synchronization)
              {
                cynotor.ng.logtrace.Log("CancelQuery caught an exception which is associated with possible memory corruption: {0}", Exception);
              }
              return;
            }
            lock (cynotor.ng.synchronization) cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "CancelQuery caught an exception: {0}", Exception);
          }
        });
      }
    }

    /// <summary>
    /// Reports a failure raised outside Execute, such as a timeout; the client callback is skipped
    /// when cancelled but SendFcr always runs.
    /// </summary>
    protected override void QueryFailedCallback(string Message, string SqlState)
    {
      lock (cynotor.ng.synchronization)
      {
        using (CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Activity.Database : DatabaseConnection.TraceActivity, this))
        {
          if (DatabaseConnection != null) cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), Transaction == null ? String.Empty : String.Format("Transaction[{0}] ", Transaction.GetHashCode()), GetHashCode());
          if (!Cancelled)
          {
            IQueryDataTable.IQueryDataTableError(this, ClientReference, Message, SqlState == null ? String.Empty : SqlState);
          }
          SendFcr(new Exception(Message), SqlState);
        }
      }
    }

    public override void Expired(object systemReference, object clientReference)
    {
      // Only the stall-check timer is handled here; every other timer goes to the base class.
      if (systemReference == SystemReferenceTimer)
      {
        SystemReferenceTimer = null;
        // No check once the result is delivered or the table has been released.
        if (!Done && DataTable != null)
        {
          // Rows still arriving: remember the count and treat the load as alive. Example: 500 rows
          // at one check and 500 at the next triggers cancellation.
          if (LastDataTableRowCount != DataTable.Rows.Count)
          {
            LastDataTableRowCount = DataTable.Rows.Count;
          }
          else
          {
            using (CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Activity.Database : DatabaseConnection.TraceActivity, this))
            {
              if (DatabaseConnection != null)
              {
                cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), Transaction == null ? String.Empty : String.Format("Transaction[{0}] ", Transaction.GetHashCode()), GetHashCode());
                // Flags the connection as hung before the cancel so the pool can treat the node
                // accordingly.
                DatabaseConnection.SetHangingQuery(true);
                cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "Cancelling query because the DataTable stopped growing.");
              }
              if (!Cancelled)
              {
                // The client gets the error before Cancel sets Cancelled, which would otherwise
                // suppress this callback.
                IQueryDataTable.IQueryDataTableError(this, ClientReference, "DataTable stopped growing", "USERTIMEOUT");
              }
              Cancel();
            }
          }
        }
      }
      else
      {
        base.Expired(systemReference, clientReference);
      }
    }
  }
}
