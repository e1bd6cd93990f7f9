/*
 * Runs a statement with ExecuteNonQuery for pool-internal use and exposes the outcome through the
 * public Result and FailDescription fields instead of a client callback. Execute calls QueryResult
 * under cynotor.ng.synchronization after disposing the command, whatever the outcome. It then sets
 * Result on success, or passes the error to HandleException to decide on a retry. A USERTIMEOUT
 * failure is also forwarded to the connection's InternalQueryTimeout.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Data.Common;
using Cynotor.Ng.DbsV2.ConnectionPool.Private;
using Cynotor.Ng.DbsV2.ConnectionPool.Transaction.Private;
using Cynotor.Ng.DbsV2.ConnectionPool;
using Cynotor.Ng.ThreadPool;
using System.Data;

namespace Cynotor.Ng.DbsV2.ConnectionPool.Query.Private
{
  internal class InternalNonQuery : QueryInstance
  {
    /// <summary>
    /// Becomes true only when ExecuteNonQuery and DisposeCommand both finish without an exception.
    /// </summary>
    public bool Result;
    /// <summary>
    /// Holds the innermost exception message from the latest failed attempt, and is set even when
    /// the query will be retried.
    /// </summary>
    public string FailDescription;
    /// <summary>
    /// Lock-timeout disabling is never requested. ArrayBindCount defaults to null for a single
    /// execution.
    /// </summary>
    internal InternalNonQuery(IConnectionPoolInstance ConnectionPool,
                              TransactionInstance Transaction,
                              IDatabaseConnection DatabaseConnection,
                              object ClientReference,
                              string CommandText,
                              IEnumerable<ParameterBinding> Parameters,
                              int CommandTimeout,
                              int? ArrayBindCount = null) :
      base(ConnectionPool, Transaction, DatabaseConnection, ClientReference, CommandText, Parameters,
           CommandTimeout, false, ArrayBindCount)
    {
      Result = false;
    }

    internal override bool Execute(int TryCount)
    {
      bool AttemptNextNode = false;
      Exception Ex = null;

      try
      {
        Command = PrepareCommand();
        Command.ExecuteNonQuery();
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
          // An exception from DisposeCommand replaces one from the execution, so a statement that
          // ran can still end as a failure.
          Ex = e1;
        }
        lock (cynotor.ng.synchronization)
        {
          QueryResult();
        }
      }

      if (Ex == null)
      {
        // On success only Result changes here; the connection is not released and SendFcr is not
        // called.
        lock (cynotor.ng.synchronization)
        {
          Result = true;
        }
      }
      else
      {
        lock (cynotor.ng.synchronization)
        {
          string SqlState;
          HandleException(Ex, TryCount, out SqlState, out AttemptNextNode);
          FailDescription = Ex.GetBaseException().Message;
          if (!AttemptNextNode)
          {
            DatabaseConnection.QueryCompleted();
            SendFcr(Ex, SqlState);
          }
        }
      }
      // Unlike the client-facing queries, the Cancelled flag does not suppress a retry.
      return AttemptNextNode;
    }

    protected override void QueryFailedCallback(string Message, string SqlState)
    {
      lock (cynotor.ng.synchronization)
      {
        using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Cynotor.Ng.LogTrace.Activity.Database : DatabaseConnection.TraceActivity, this))
        {
          if (DatabaseConnection != null)
          {
            cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), Transaction == null ? String.Empty : String.Format("Transaction[{0}] ", Transaction.GetHashCode()), GetHashCode());

            // Timeouts are also handed to the connection's InternalQueryTimeout; no message goes
            // to a client.
            if (SqlState == "USERTIMEOUT")
            {
              DatabaseConnection.InternalQueryTimeout(this, Message, SqlState);
            }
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
        // Cancel runs on its own thread so the caller does not wait on the driver.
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
            // These exceptions can signal memory corruption, so they go to Log rather than the
            // trace. Otherwise every exception is ignored.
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
  }
}
