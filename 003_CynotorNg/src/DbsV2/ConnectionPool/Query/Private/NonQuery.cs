/*
 * Executes a statement with ExecuteNonQuery and reports the affected row count, or an error
 * message and SQL state, to an INonQuery client. Execute prepares, runs and disposes the command.
 * It then calls QueryResult under a Synchronization.Lock scope on both paths. On success it clears
 * the pool's database-down flag, releases the connection and calls INonQuerySuccess. On failure,
 * HandleException decides whether to retry on another node; only when it does not is the
 * connection released, the client told and SendFcr called. CancelQuery cancels the running command
 * from a thread pool thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using System.Data.Common;
using Cynotor.Ng.DbsV2.ConnectionPool.Private;
using Cynotor.Ng.DbsV2.ConnectionPool.Transaction.Private;
using Cynotor.Ng.DbsV2.ConnectionPool;
using Cynotor.Ng.ThreadPool;
using System.Data;

namespace Cynotor.Ng.DbsV2.ConnectionPool.Query.Private
{
  internal class NonQuery : QueryInstance
  {
    /// <summary>
    /// Every call to this callback happens inside the lock and is skipped once Cancelled is true.
    /// </summary>
    private INonQuery INonQuery;
    internal NonQuery(IConnectionPoolInstance ConnectionPool,
                      TransactionInstance Transaction,
                      IDatabaseConnection DatabaseConnection,
                      object ClientReference,
                      string CommandText,
                      IEnumerable<ParameterBinding> Parameters,
                      int CommandTimeout,
                      INonQuery INonQuery,
                      bool DisableLockTimeout,
                      int? ArrayBindCount) :
      base(ConnectionPool, Transaction, DatabaseConnection, ClientReference, CommandText, Parameters,
           CommandTimeout, DisableLockTimeout, ArrayBindCount)
    {
      this.INonQuery = INonQuery;
    }

    internal override bool Execute(int TryCount)
    {
      bool AttemptNextNode = false;
      Exception Ex = null;
      // Stays -1 if execution throws. Otherwise it holds the ExecuteNonQuery result, which in
      // ADO.NET is the rows affected by UPDATE, INSERT or DELETE and -1 for other statements.
      int RowCount = -1;

      try
      {
        Command = PrepareCommand();
        RowCount = Command.ExecuteNonQuery();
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
          // A disposal failure overwrites the execution outcome and is what gets reported.
          Ex = e1;
        }
        using (Synchronization.Lock())
        {
          // Called on success and failure alike, before the outcome is examined.
          QueryResult();
        }
      }

      if (Ex == null)
      {
        using (Synchronization.Lock())
        {
          using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Cynotor.Ng.LogTrace.Activity.Database : DatabaseConnection.TraceActivity, this))
          {
            if (DatabaseConnection != null)
            {
              cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), Transaction == null ? String.Empty : String.Format("Transaction[{0}] ", Transaction.GetHashCode()), GetHashCode());
              // The flag is cleared and the connection released before INonQuerySuccess runs, so
              // the client is called back with the connection already completed.
              DatabaseConnection.ConnectionPool.SetDatabaseDown(false);
              DatabaseConnection.QueryCompleted();
            }
            if (!Cancelled)
            {
              INonQuery.INonQuerySuccess(this, ClientReference, RowCount);
            }
          }
        }
      }
      else
      {
        using (Synchronization.Lock())
        {
          using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Cynotor.Ng.LogTrace.Activity.Database : DatabaseConnection.TraceActivity, this))
          {
            if (DatabaseConnection != null) cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), Transaction == null ? String.Empty : String.Format("Transaction[{0}] ", Transaction.GetHashCode()), GetHashCode());
            string SqlState;
            // When a retry on another node is chosen, the connection is kept and no error is sent,
            // since the caller runs Execute again.
            HandleException(Ex, TryCount, out SqlState, out AttemptNextNode);
            if (!AttemptNextNode)
            {
              DatabaseConnection.QueryCompleted();
              if (!Cancelled)
              {
                // The client gets the innermost exception's message with trailing CR and LF
                // removed.
                INonQuery.INonQueryError(this, ClientReference, Ex.GetBaseException().Message.TrimEnd(new char[] { '\r', '\n' }), SqlState);
              }

              SendFcr(Ex, SqlState);
            }
          }
        }
      }

      // True only for a retry of a query that was not cancelled.
      return AttemptNextNode && !Cancelled;
    }

    protected override void QueryFailedCallback(string Message, string SqlState)
    {
      using (Synchronization.Lock())
      {
        using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Cynotor.Ng.LogTrace.Activity.Database : DatabaseConnection.TraceActivity, this))
        {
          if (DatabaseConnection != null) cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), Transaction == null ? String.Empty : String.Format("Transaction[{0}] ", Transaction.GetHashCode()), GetHashCode());
          if (!Cancelled) {
            // A null SqlState reaches the client as an empty string, while SendFcr still receives
            // the original value.
            INonQuery.INonQueryError(this, ClientReference, Message, SqlState == null ? String.Empty : SqlState);
          }

          SendFcr(new Exception(Message), SqlState);
        }
      }
    }

    protected override void CancelQuery()
    {
      if (Command != null)
      {
        // Copied into a local so the background thread cancels the command seen now, whatever the
        // field holds later.
        IDbCommand Cmd = Command;
        // Cancel runs on its own thread so the caller does not block on the driver.
        cynotor.ng.threadpool.StartThread("CancelQuery", delegate()
        {
          // Ignore any exceptions resulting from the Cancel() call. These
          // will commonly result when the statement had already successfully
          // completed, and the Query object will therefore have deleted the
          // Command.
          try
          {
            Cmd.Cancel();
          }
          catch (Exception Exception)
          {
            // These exceptions can signal memory corruption, so they are logged with Log instead
            // of the trace. Any other exception is traced and ignored.
            if (Exception is AccessViolationException || Exception is SEHException)
            {
              using (Synchronization.Lock())
              {
                cynotor.ng.logtrace.Log("CancelQuery caught an exception which is associated with possible memory corruption: {0}", Exception);
              }
              return;
            }
            using (Synchronization.Lock()) cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "CancelQuery caught an exception: {0}", Exception);
          }
        });
      }
    }
  }
}
