/*
 * Fetches provider metadata through DbConnection.GetSchema on the query's connection and reports
 * the resulting DataTable, or an error, to an IGetSchema client. Execute calls the driver outside
 * the lock. It then takes cynotor.ng.synchronization to clear the connection's hanging flag and
 * cancel the timeout timer before choosing the success or failure path. On failure,
 * HandleException decides whether to retry on another node. Expired handles the timeout timer by
 * flagging the connection as hanging, reporting a USERTIMEOUT failure and cancelling.
 */
using System;
using System.Data.Common;
using System.Data;
using Cynotor.Ng.DbsV2.ConnectionPool.Private;
using Cynotor.Ng.DbsV2.ConnectionPool.Transaction.Private;
using Cynotor.Ng.DbsV2.ConnectionPool.Query.Private;
using Cynotor.Ng.DbsV2.ConnectionPool;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.DbsV2.ConnectionPool.Query.Private
{
  internal class GetSchemaQuery : QueryInstance
  {
    private readonly IGetSchema IGetSchema;
    private readonly string Collection;
    private readonly string[] Restrictions;
    private object SystemReferenceTimeoutTimer = null;

    /// <summary>
    /// Null command text and parameters, a CommandTimeout of -1 and no array binding go to the
    /// base, because the work is done by the connection's GetSchema rather than a prepared command.
    /// </summary>
    internal GetSchemaQuery(IConnectionPoolInstance ConnectionPool,
                            TransactionInstance Transaction,
                            IDatabaseConnection DatabaseConnection,
                            object ClientReference,
                            string Collection,
                            string[] Restrictions,
                            IGetSchema IGetSchema) :
      base(ConnectionPool, Transaction, DatabaseConnection, ClientReference, null, null, -1, false, null)
    {
      this.IGetSchema = IGetSchema;
      this.Collection = Collection;
      this.Restrictions = Restrictions;
    }

    internal override bool Execute(int TryCount)
    {
      bool AttemptNextNode = false;
      Exception Ex = null;

      DataTable DataTableSchema = null;
      try
      {
        // GetSchema is defined on DbConnection, not on IDbConnection. Other connection types get
        // an exception stored in Ex without a throw, which sends them down the same failure path
        // as a driver error.
        if (DatabaseConnection.DbConnection is DbConnection)
        {
          DbConnection Conn = (DbConnection)DatabaseConnection.DbConnection;
          // A null or empty Collection uses the parameterless overload, which lists the available
          // metadata collections. A Collection with null Restrictions returns the whole
          // collection; otherwise the restriction values filter it.
          if (String.IsNullOrEmpty(Collection))
          {
            DataTableSchema = Conn.GetSchema();
          }
          else if (Restrictions == null)
          {
            DataTableSchema = Conn.GetSchema(Collection);
          }
          else
          {
            DataTableSchema = Conn.GetSchema(Collection, Restrictions);
          }
        }
        else
        {
          Ex = new Exception("This connection type does not support GetSchema");
        }
      }
      catch (Exception e)
      {
        Ex = e;
      }
      finally
      {
        // Runs on success and failure alike, so the hanging flag is cleared and the timer
        // cancelled before any outcome is delivered.
        lock (cynotor.ng.synchronization)
        {
          using (CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Activity.Database : DatabaseConnection.TraceActivity, this))
          {
            if (DatabaseConnection != null) DatabaseConnection.SetHangingQuery(false);
            if (SystemReferenceTimeoutTimer != null) {
              cynotor.ng.timersv2.Cancel(ref SystemReferenceTimeoutTimer);
            }
          }
        }
      }

      // Starts true, so the table is disposed below unless IGetSchemaSuccess sets the ref flag to
      // false to keep it.
      bool OwnsDataTableSchema = true;
      if (Ex == null)
      {
        lock (cynotor.ng.synchronization)
        {
          using (CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Activity.Database : DatabaseConnection.TraceActivity, this))
          {
            if (DatabaseConnection != null) cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), Transaction == null ? String.Empty : String.Format("Transaction[{0}] ", Transaction.GetHashCode()), GetHashCode());
            DatabaseConnection.ConnectionPool.SetDatabaseDown(false);
            DatabaseConnection.QueryCompleted();
            if (!Cancelled)
            {
              IGetSchema.IGetSchemaSuccess(this, ClientReference, DataTableSchema, ref OwnsDataTableSchema);
            }
          }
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
            // When AttemptNextNode comes back true, the connection is not released and the client
            // hears nothing, because Execute returns true and the query is tried again.
            HandleException(Ex, TryCount, out SqlState, out AttemptNextNode);
            if (!AttemptNextNode)
            {
              DatabaseConnection.QueryCompleted();
              if (!Cancelled)
              {
                // The message comes from the innermost exception, with trailing carriage returns
                // and line feeds stripped.
                IGetSchema.IGetSchemaError(this, ClientReference, Ex.GetBaseException().Message.TrimEnd(new char[] { '\r', '\n' }));
              }

              SendFcr(Ex, SqlState);
            }
          }
        }
      }

      if (OwnsDataTableSchema && DataTableSchema != null)
      {
        DataTableSchema.Dispose();
        DataTableSchema = null;
      }

      // A cancelled query is never retried.
      return AttemptNextNode && !Cancelled;
    }

    protected override void QueryFailedCallback(string Message, string SqlState)
    {
      lock (cynotor.ng.synchronization)
      {
        using (CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Activity.Database : DatabaseConnection.TraceActivity, this))
        {
          if (DatabaseConnection != null) cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), Transaction == null ? String.Empty : String.Format("Transaction[{0}] ", Transaction.GetHashCode()), GetHashCode());
          if (!Cancelled)
          {
            IGetSchema.IGetSchemaError(this, ClientReference, Message);
          }
          SendFcr(new Exception(Message), SqlState);
        }
      }
    }

    /// <summary>
    /// This query holds no command to interrupt, so there is nothing to do here.
    /// </summary>
    protected override void CancelQuery()
    {
      return;
    }

    public override void Expired(object systemReference, object clientReference)
    {
      // Matched by reference. Clearing the field first keeps Execute from cancelling a timer that
      // has already fired.
      if (systemReference == SystemReferenceTimeoutTimer)
      {
        SystemReferenceTimeoutTimer = null;
        Activity TraceActivity = DatabaseConnection == null ? Activity.Database : DatabaseConnection.TraceActivity;
        using (CLogTrace.FwFunctionEntry(TraceActivity, this))
        {
          cynotor.ng.logtrace.FwTrace(TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), Transaction == null ? String.Empty : String.Format("Transaction[{0}] ", Transaction.GetHashCode()), GetHashCode());
          if (DatabaseConnection != null) DatabaseConnection.SetHangingQuery(true);
          cynotor.ng.logtrace.FwTrace(TraceActivity, "Cancelling query because the CommandTimeout passed and the database did not notice this.");
          // Reported before Cancel, since QueryFailedCallback skips the client once Cancelled is
          // true.
          QueryFailedCallback("Query was cancelled because the CommandTimeout passed and the database did not notice this.", "USERTIMEOUT");
          Cancel();
        }
      }
      else
      {
        base.Expired(systemReference, clientReference);
      }
    }
  }
}
