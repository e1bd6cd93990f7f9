/*
 * Runs one SQL command on a database connection, either directly or queued inside a
 * DbsTransaction, and reports the outcome through client callback interfaces. The abstract base
 * builds the command in PrepareStatement, adds parameters in BindParam (decrypting encrypted
 * string values first), and hands the query to the connection or transaction in StartQuery. Each
 * subclass then runs the command in Execute and handles failures in QueryError. On the normal path
 * a subclass releases the connection, tells the transaction the query completed, and only then
 * calls the client, all under the shared synchronization lock. Cancel sets CancelQuery, which the
 * reader loop and the client callbacks check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Text;

using Cynotor.Ng.LogTrace;
using Activity = Cynotor.Ng.LogTrace.Activity;

namespace Cynotor.Ng.Database.Dbs.Private
{
    /// <summary>
    /// Subclasses supply Execute to run Command and deliver results, cancel to abort the provider
    /// command, and QueryError to report a failure. The base class owns command setup, parameter
    /// binding, transaction switching and destruction.
    /// </summary>
    internal abstract class DbsQuery : IDisposable
    {
        internal abstract void Execute();
        protected abstract void cancel();
        internal abstract void QueryError(String Error, String SqlState);

        #region Properties
        public IDbsConnection Connection { get; private set; }
        public DbsTransaction Transaction { get; protected set; }
        /// <summary>
        /// True from construction. DestroyQuery only works on queries where this is false, and
        /// DbsTransaction.NewQueryAllowed refuses new work while a running or last-queued query has
        /// it false.
        /// </summary>
        public bool AutoDestroy { get; internal set; }

        #region protected
        /// <summary>
        /// Stays null until PrepareStatement succeeds and becomes null again after Dispose.
        /// BindParam checks it for null, and a non-null value is what stops a second
        /// PrepareStatement.
        /// </summary>
        protected IDbCommand Command { get; set; }
        #endregion
        #endregion
        #region Member
        #region private
        /// <summary>
        /// Set on the first Dispose so the command is disposed only once.
        /// </summary>
        private bool IsDisposing { get; set; }
        private string LastError { get; set; }

        public object ClientReferenceQuery { get; private set; }
        public int Timeout { get; private set; }
        public IQueryClosed IQueryClosed { get; private set; }

        /// <summary>
        /// SqlState values for which SendFcr stays silent. Null means no state is ignored.
        /// </summary>
        private string[] NoFcrSqlStates { get; set; }
        #endregion
        #region internal
        /// <summary>
        /// Set only by Cancel and never cleared. The reader loop, the completion callbacks and
        /// DbsTransaction.StartNextQuery all read it.
        /// </summary>
        public bool CancelQuery { get; private set; }
        private string CommandText { get; set; }
        #endregion
        #endregion

        /// <summary>
        /// LastError starts as an empty string, so GetLastError returns empty rather than null
        /// before any failure.
        /// </summary>
        protected DbsQuery(object ClientReferenceQuery, IDbsConnection Connection, DbsTransaction Transaction, IQueryClosed IQueryClosed)
        {
            this.ClientReferenceQuery = ClientReferenceQuery;
            this.Connection = Connection;
            this.Transaction = Transaction;
            this.IQueryClosed = IQueryClosed;
            AutoDestroy = true;
            LastError = String.Empty;
            CancelQuery = false;
        }

        /// <summary>
        /// Returns the message of the most recent failed call. A later successful call does not
        /// clear it.
        /// </summary>
        public string GetLastError()
        {
            return LastError;
        }
        /// <summary>
        /// Allowed once per query. It creates the command through the connection, enlists it in the
        /// current transaction if there is one, and sets the SQL text, the timeout (ADO.NET
        /// CommandTimeout, in seconds) and CommandType.Text. If command creation fails it returns
        /// false with the connection's error, and Command stays null so the call can be repeated.
        /// </summary>
        internal bool PrepareStatement(string sSql, int iTimeout)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Database, this))
            {
                if (Command != null)
                {
                    LastError = "Cannot call PrepareStatement multiple times";
                    return false;
                }
                Timeout = iTimeout;
                IDbCommand CCommand;
                if (Connection.CreateCommand(out CCommand))
                {
                    CommandText = sSql;
                    Command = CCommand;
                    // The command has to be tied to the transaction's IDbTransaction before it
                    // runs, or the provider would execute it outside the transaction.
                    if (Transaction != null)
                    {
                        Command.Transaction = Transaction.Transaction;
                    }
                    Command.CommandText = sSql;
                    Command.CommandTimeout = iTimeout;
                    Command.CommandType = CommandType.Text;

                    return true;
                }
                else
                {
                    LastError = Connection.GetLastError();
                }
            }
            return false;
        }

        /// <summary>
        /// Handles three cases. A null transaction detaches the query and its command. A different
        /// transaction moves the query to that transaction's connection and re-prepares the
        /// command. The same transaction changes nothing. It returns false only when Prepare
        /// throws, and by then Transaction and Connection have already been switched.
        /// </summary>
        internal bool SetTransaction(DbsTransaction Transaction)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Database, this))
            {
                if (Transaction == null)
                {
                    this.Transaction = null;
                    if (Command != null)
                        Command.Transaction = null;
                    cynotor.ng.logtrace.FwTrace(Activity.Database, "Transaction removed.");
                }
                else if (!Object.ReferenceEquals(this.Transaction, Transaction))
                {
                    this.Transaction = Transaction;

                    // When the new transaction lives on another connection, the query leaves the
                    // old connection's auto-destroy list, the old connection is released, and the
                    // command is pointed at the new DbConnection.
                    IDbsConnection COldConnection = this.Connection;
                    this.Connection = Transaction.Connection;
                    if (Command != null)
                    {
                        if (Transaction != null)
                        {
                            if (!Object.ReferenceEquals(COldConnection, Transaction.Connection))
                            {
                                if (COldConnection.AutoDestroyQueries.Contains(this))
                                {
                                    COldConnection.AutoDestroyQueries.Remove(this);
                                }
                                COldConnection.ReleaseConnection();
                                Command.Connection = Connection.DbConnection;
                            }
                            Command.Transaction = Transaction.Transaction;
                            try
                            {
                                // Provider failures (DbException) and invalid command state
                                // (InvalidOperationException) are turned into LastError using the
                                // innermost exception's message. Other exceptions propagate to the
                                // caller.
                                Command.Prepare();
                            }
                            catch (DbException CWrappedException)
                            {
                                LastError = CWrappedException.GetBaseException().Message;
                                return false;
                            }
                            catch (InvalidOperationException CException)
                            {
                                LastError = CException.GetBaseException().Message;
                                return false;
                            }
                        }
                        else
                        {
                            Command.Transaction = null;
                        }
                    }
                    cynotor.ng.logtrace.FwTrace(Activity.Database, "Transaction changed.");
                }
                else
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Database, "Transaction is already set on this query. Nothing changed.");
                }
                return true;
            }
        }

        /// <summary>
        /// Removes every bound parameter so the prepared command can be bound again. Command must
        /// already exist, so PrepareStatement has to run first.
        /// </summary>
        internal void ClearParams()
        {
            Command.Parameters.Clear();
        }

        /// <summary>
        /// Only works for queries with AutoDestroy false. It refuses while the connection is
        /// executing this query or while the transaction still has it queued. When
        /// Connection.DestroyQuery returns 0 and no transaction is attached, the connection is
        /// released as well, and then the command is disposed.
        /// </summary>
        internal bool DestroyQuery()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Database, this))
            {
                if (!AutoDestroy)
                {
                    if (Object.ReferenceEquals(Connection.QueryToExecute, this))
                    {
                        LastError = "Query is currently executing";
                        return false;
                    }
                    if (Transaction != null && Transaction.ContainsQuery(this))
                    {
                        // The transaction's hash code serves as its identifier in the message, as
                        // in the transaction's trace output.
                        LastError = String.Format("Query is still queued for FrameworkTransactionReference{{{0}}}", Transaction.GetHashCode());
                        return false;
                    }

                    if (Connection.DestroyQuery(this) == 0 && Transaction == null)
                    {
                        Connection.ReleaseConnection();
                    }
                    Dispose();
                    return true;
                }
                else
                {
                    LastError = "Query is auto destroyed. Nothing to do here.";
                    return false;
                }
            }
        }

        internal bool BindParam(string ParameterName, DbType ParameterTypeDb, object ParameterValue, bool EncryptedValue, System.Security.SecureString DecrytionKey)
        {
            if (Command == null)
            {
                LastError = "PrepareStatement was not called";
                return false;
            }
            if (EncryptedValue && ParameterValue == null)
            {
                LastError = "Encrypted values can not be null";
                return false;
            }
            else if (EncryptedValue && !(ParameterValue is String))
            {
                LastError = "Encrypted values can only be strings";
                return false;
            }

            if (EncryptedValue)
            {
                try
                {
                    if (DecrytionKey == null)
                        ParameterValue = cynotor.ng.encryption.aes.Decrypt((String)ParameterValue);
                    else
                        ParameterValue = cynotor.ng.encryption.aes.Decrypt((String)ParameterValue, DecrytionKey);
                }
                catch (Exception CException)
                {
                    LastError = CException.GetBaseException().Message;
                    return false;
                }
            }

            IDbDataParameter CDbParameter = Command.CreateParameter();
            CDbParameter.ParameterName = ParameterName;
            CDbParameter.DbType = ParameterTypeDb;
            // ADO.NET parameters need DBNull.Value rather than null to send SQL NULL.
            CDbParameter.Value = ParameterValue ?? DBNull.Value;

            Command.Parameters.Add(CDbParameter);
            return true;
        }

        /// <summary>
        /// Replaces any earlier list. Calling it with no arguments stores an empty array, which
        /// also ignores nothing.
        /// </summary>
        internal void SetNoFcrSqlStates(params string[] NoFcrSqlStates)
        {
            this.NoFcrSqlStates = NoFcrSqlStates;
        }

        internal bool IsCancelled()
        {
            return CancelQuery;
        }
        /// <summary>
        /// Without a transaction, the connection takes the query directly. With a transaction,
        /// AddQuery either starts it now or queues it behind the running query. On refusal, the
        /// refusing object's error is copied into LastError.
        /// </summary>
        internal bool StartQuery()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Database, this))
            {
                if (Transaction == null)
                {
                    if (Connection.StartQuery(this))
                    {
                        return true;
                    }
                    else
                    {
                        LastError = Connection.GetLastError();
                    }
                }
                else
                {
                    if (Transaction.AddQuery(this))
                    {
                        return true;
                    }
                    else
                    {
                        LastError = Transaction.GetLastError();
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The flag is set first so a running reader loop stops and the completion callbacks are
        /// skipped. Then the subclass aborts the provider command. The connection is released here
        /// only when it is not executing; otherwise the release is left to the running query's
        /// Execute or QueryError path.
        /// </summary>
        internal void Cancel()
        {
            CancelQuery = true;
            cancel();
            if (Connection.GetState() != EDbsConnectionState.eExecuting)
            {
                Connection.ReleaseConnection();
            }
        }

        #region Interface-Implementations
        #region IDisposable
        /// <summary>
        /// Can be called repeatedly. Only the first call disposes Command and sets it to null, so
        /// later BindParam calls fail with "PrepareStatement was not called".
        /// </summary>
        public void Dispose()
        {
            if (!IsDisposing)
            {
                dispose();
            }
        }
        private void dispose()
        {
            IsDisposing = true;
            if (Command != null)
            {
                Command.Dispose();
                Command = null;
            }
        }
        #endregion
        #endregion


        /// <summary>
        /// Sends a repeating DBS error status message only while the connection exists and is
        /// neither stopping nor stopped. The message is keyed by DataSource, and SqlState and the
        /// command text are added only when present.
        /// </summary>
        public void SendFcr(String DataSource, String SqlState, String Message)
        {
            if (Connection != null && Connection.GetState() != EDbsConnectionState.eStopping && Connection.GetState() != EDbsConnectionState.eStopped)
            {
                // SqlState HY008 never produces a message, whatever the ignore list holds.
                if (SqlState == "HY008")
                {
                    return;
                }

                if (NoFcrSqlStates != null)
                {
                    foreach (String CNoFcrSqlState in NoFcrSqlStates)
                    {
                        if (CNoFcrSqlState == SqlState)
                        {
                            cynotor.ng.logtrace.FwTrace(Activity.Database, "Not sending FCR because SqlState{{{0}}} is on the Fcr ignore list.", SqlState);
                            return;
                        }
                    }
                }
                Fcr.StatusMessage CStatusMessage = new Fcr.StatusMessage(Fcr.StatusInterfaceData.EErrorType.eRepeating, Fcr.StatusInterfaceData.EError.eErrorDbsError);
                CStatusMessage.AddKeyField(Fcr.StatusInterfaceData.EField.eFieldDbsAlias, DataSource);
                if (SqlState != null)
                {
                    CStatusMessage.AddField(Fcr.StatusInterfaceData.EField.eFieldDbsError, SqlState);
                }
                // Trailing carriage returns and line feeds are removed in any mix, so
                // "timeout\r\n" becomes "timeout".
                CStatusMessage.AddField(Fcr.StatusInterfaceData.EField.eFieldDbsProblemDescription, Message.TrimEnd('\r', '\n'));
                if (Command != null && !String.IsNullOrEmpty(Command.CommandText))
                {
                    CStatusMessage.AddField(Fcr.StatusInterfaceData.EField.eFieldDbsStatement, Command.CommandText);
                }

                cynotor.ng.fcr.Send(CStatusMessage);
            }
        }
    }


#region DummyQuery
    /// <summary>
    /// A query with no client reference and no callbacks. Execute does nothing, and an error only
    /// releases the connection.
    /// </summary>
    internal sealed class DbsQueryDummyQuery :  DbsQuery
    {
        internal DbsQueryDummyQuery(IDbsConnection Connection, DbsTransaction Transaction) : base(null, Connection, Transaction, null)
        {
        }

        override internal void Execute()
        {
        }

        override protected void cancel()
        {
        }

        override internal void QueryError(String Error, String SqlState)
        {
            Connection.ReleaseConnection();
        }
    }
#endregion

#region ReaderQuery
    /// <summary>
    /// Streams a result set to IQueryReader in batches of FetchCount rows, then signals end of data
    /// or no data.
    /// </summary>
    internal sealed class DbsQueryReaderQuery : DbsQuery
    {
        /// <summary>
        /// Number of rows gathered before each IQueryReaderData call. Execute uses it as the batch
        /// size, so it is normally set through SetFetchCount before the query runs.
        /// </summary>
        private UInt32 FetchCount { get; set; }


        public IQueryReader IQueryReader { get; private set; }
        /// <summary>
        /// When true, every column is read by its type name, with BLOB columns as byte arrays. When
        /// false, GetValues is tried first and the per-column reading is used only if it throws.
        /// </summary>
        private Boolean bbOdbcConnectionDb2BlobCompatible { get; set; }

        internal DbsQueryReaderQuery(object ClientReferenceQuery, IQueryReader IQueryReader, IDbsConnection Connection, DbsTransaction Transaction = null, IQueryClosed IQueryClosed = null, Boolean bOdbcConnectionDb2BlobCompatible = false)
            : base(ClientReferenceQuery, Connection, Transaction, IQueryClosed)
        {
            this.IQueryReader = IQueryReader;
            FetchCount = FetchCount;
            bbOdbcConnectionDb2BlobCompatible = bOdbcConnectionDb2BlobCompatible;
        }

        internal void SetFetchCount(UInt32 FetchCount)
        {
            this.FetchCount = FetchCount;
        }

        /// <summary>
        /// Cancelling the provider command may throw; the exception is written to the console and
        /// not passed on, so Cancel always goes on to release the connection.
        /// </summary>
        override protected void cancel()
        {
            try
            {
                if (Command != null)
                {
                    Command.Cancel();
                }
            }
            catch (Exception CException)
            {
                Console.WriteLine(CException);
            }
        }
        /// <summary>
        /// Reads rows into a reused ArrayList and hands it to the client each time FetchCount rows
        /// are reached, plus once more for any remainder. For example, with FetchCount 100 and 250
        /// rows it delivers 100, 100 and then 50 rows. With 200 rows, the third pass reads nothing,
        /// so no third call is made. Exceptions propagate to the caller after the reader is closed.
        /// </summary>
        override internal void Execute()
        {
            IDataReader CDataReader = null;
            try
            {
                try
                {
                    // An InvalidOperationException that wraps a DbException is unwrapped, so the
                    // caller sees the provider error rather than the wrapper.
                    CDataReader = Command.ExecuteReader();
                }
                catch (System.InvalidOperationException CException2)
                {
                    if (CException2.InnerException != null && CException2.InnerException is DbException)
                    {
                        throw CException2.InnerException;
                    }
                    else
                    {
                        throw;
                    }
                }
                if (CDataReader != null)
                {
                    UInt32 iIndex = 0;
                    Boolean bContinue = true;
                    ArrayList CReader = new ArrayList((int)FetchCount);
                    while (bContinue && !CancelQuery)
                    {
                        Boolean bCallback = false;
                        try
                        {
                            // The inner loop ends when the query is cancelled, when the batch is
                            // full, or when the reader has no more rows.
                            while (!CancelQuery && (!bCallback) && CDataReader.Read())
                            {
                                iIndex++;
                                // A fresh array is created per row because the list stores the
                                // array reference itself.
                                Object[] CRow = new object[CDataReader.FieldCount];
                                //Fixing connecting a DB2-DB with blob fields - do NOT REMOVE - start
                                if (bbOdbcConnectionDb2BlobCompatible == false)
                                {
                                    //Inefficient call most of the time as not all db's have blob field
                                    try
                                    {
                                        // If GetValues fails, the row is read again column by
                                        // column. Non-BLOB columns use GetValue and BLOB columns
                                        // use GetBytes. A column that still fails is read as bytes
                                        // as a last resort.
                                        CDataReader.GetValues(CRow);
                                        CReader.Add(CRow);
                                    }
                                    catch
                                    {
                                        for (int i = 0; i < CDataReader.FieldCount; ++i)
                                        {
                                            try
                                            {
                                                if (!CDataReader.GetDataTypeName(i).ToUpper().Contains("BLOB"))
                                                {
                                                    CRow[i] = CDataReader.GetValue(i);
                                                }
                                                else
                                                {
                                                    // GetBytes with a null buffer returns the field
                                                    // length. The array is then sized to that length and
                                                    // filled in a second call.
                                                    long length = CDataReader.GetBytes(i, 0, null, 0, 0);
                                                    byte[] b = new byte[length];
                                                    CDataReader.GetBytes(i, 0, b, 0, (int)length);
                                                    CRow[i] = b;
                                                }
                                            }
                                            catch
                                            {
                                                long length = CDataReader.GetBytes(i, 0, null, 0, 0);
                                                byte[] b = new byte[length];
                                                CDataReader.GetBytes(i, 0, b, 0, (int)length);
                                                CRow[i] = b;
                                            }
                                        }
                                        CReader.Add(CRow);
                                    }
                                    //Fixing connecting a DB2-DB with blob fields - do NOT REMOVE - end
                                }
                                else
                                {
                                    for (int i = 0; i < CDataReader.FieldCount; ++i)
                                    {
                                        if (!CDataReader.GetDataTypeName(i).ToUpper().Contains("BLOB"))
                                        {
                                            CRow[i] = CDataReader.GetValue(i);
                                        }
                                        else
                                        {
                                            long length = CDataReader.GetBytes(i, 0, null, 0, 0);
                                            byte[] b = new byte[length];
                                            CDataReader.GetBytes(i, 0, b, 0, (int)length);
                                            CRow[i] = b;
                                        }
                                    }
                                    CReader.Add(CRow);
                                }
                                // True when the running row count reaches a multiple of
                                // FetchCount. For example, with FetchCount 100 it is true after
                                // rows 100, 200 and so on.
                                bCallback = (iIndex % FetchCount == 0);
                            }
                        }
                        catch (System.InvalidOperationException CException)
                        {
                            if (CException.InnerException != null && CException.InnerException is DbException)
                            {
                                throw CException.InnerException;
                            }
                            else
                            {
                                throw;
                            }
                        }
                        // A pass that did not fill a batch means the reader ended or the query was
                        // cancelled, so no further pass runs.
                        if (!bCallback)
                        {
                            bContinue = false;
                        }
                        // The client receives the same ArrayList every time, and it is emptied
                        // right after the callback returns, so the client has to copy any rows it
                        // wants to keep.
                        if (CReader.Count > 0 && !CancelQuery)
                        {
                            lock (cynotor.ng.synchronization)
                            {
                                using (CLogTrace.FwFunctionEntry(Activity.Database, this))
                                {
                                    IQueryReader.IQueryReaderData(ClientReferenceQuery, this, CReader);
                                }
                            }
                        }
                        CReader.Clear();
                    }
                    // The connection is released and the transaction informed even after a cancel.
                    // The client callbacks run only when the query was not cancelled. EndOfData is
                    // called if at least one row was read, NoData otherwise, and IQueryClosed is
                    // called last.
                    lock (cynotor.ng.synchronization)
                    {
                        using (CLogTrace.FwFunctionEntry(Activity.Database, this))
                        {
                            Connection.ReleaseConnection();
                            if (Transaction != null)
                            {
                                Transaction.QueryCompleted(this);
                            }
                            if (!CancelQuery)
                            {
                                if (iIndex > 0)
                                {
                                    IQueryReader.IQueryReaderEndOfData(ClientReferenceQuery, this);
                                }
                                else
                                {
                                    IQueryReader.IQueryReaderNoData(ClientReferenceQuery, this);
                                }

                                if (IQueryClosed != null)
                                {
                                    IQueryClosed.IQueryClosedClosed(ClientReferenceQuery, this);
                                }
                            }
                        }
                    }
                }

            }
            finally
            {
                // Runs on every path, including exceptions, so the provider reader is always
                // closed.
                if (CDataReader != null)
                {
                    CDataReader.Close();
                    CDataReader.Dispose();
                }
            }
        }

        /// <summary>
        /// Same order as normal completion: release the connection, inform the transaction, then
        /// report the error to the client unless cancelled. A null SqlState is passed as an empty
        /// string.
        /// </summary>
        override internal void QueryError(String Error, String SqlState)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Database, this))
                {
                    Connection.ReleaseConnection();
                    if (Transaction != null)
                    {
                        Transaction.QueryCompleted(this);
                    }
                    if (CancelQuery == false)
                    {
                        IQueryReader.IQueryReaderError(ClientReferenceQuery, this, Error, SqlState ?? String.Empty);

                        if (IQueryClosed != null)
                        {
                            IQueryClosed.IQueryClosedClosed(ClientReferenceQuery, this);
                        }
                    }
                }
            }
        }
    }
#endregion

#region NonQuery
    /// <summary>
    /// Runs a statement with ExecuteNonQuery and reports the number of affected rows.
    /// </summary>
    internal sealed class DbsQueryNonQuery : DbsQuery
    {
        public IQueryNonQuery IQueryNonQuery { get; private set; }

        internal DbsQueryNonQuery(object ClientReferenceQuery, IQueryNonQuery IQueryNonQuery, IDbsConnection Connection, DbsTransaction Transaction = null, IQueryClosed IQueryClosed = null)
            : base(ClientReferenceQuery, Connection, Transaction, IQueryClosed)
        {
            this.IQueryNonQuery = IQueryNonQuery;
        }

        /// <summary>
        /// Provider exceptions from cancelling are ignored.
        /// </summary>
        override protected void cancel()
        {
            try
            {
                if (Command != null)
                {
                    Command.Cancel();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// bExeption makes the finally block run the completion steps only after ExecuteNonQuery
        /// returned. After an exception, the exception is rethrown and none of the release or
        /// callback steps run here.
        /// </summary>
        override internal void Execute()
        {
            int iAffectedRows = 0;
            Boolean bExeption = false;
            try
            {
                try
                {
                    iAffectedRows = Command.ExecuteNonQuery();
                }
                catch (System.InvalidOperationException CException2)
                {
                    if (CException2.InnerException != null && CException2.InnerException is DbException)
                    {
                        throw CException2.InnerException;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            catch (Exception)
            {
                bExeption = true;
                throw;
            }
            finally
            {
                if (!bExeption)
                {
                    lock (cynotor.ng.synchronization)
                    {
                        using (CLogTrace.FwFunctionEntry(Activity.Database, this))
                        {
                            Connection.ReleaseConnection();
                            if (Transaction != null)
                            {
                                Transaction.QueryCompleted(this);
                            }
                            if (CancelQuery == false)
                            {
                                IQueryNonQuery.IQueryNonQuerySuccess(ClientReferenceQuery, this, iAffectedRows);
                                if (IQueryClosed != null)
                                {
                                    IQueryClosed.IQueryClosedClosed(ClientReferenceQuery, this);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Trailing carriage returns and line feeds are removed from Error before it is traced and
        /// passed to the client. Then the common release, transaction and callback steps follow.
        /// </summary>
        override internal void QueryError(String Error, String SqlState)
        {
            lock (cynotor.ng.synchronization)
            {
                if (Error != null)
                {
                    Error = Error.TrimEnd('\r', '\n');
                }
                using (CLogTrace.FwFunctionEntry(Activity.Database, this))
                {
                    cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "Error", Error);
                    Connection.ReleaseConnection();
                    if (Transaction != null)
                    {
                        Transaction.QueryCompleted(this);
                    }
                    if (CancelQuery == false)
                    {
                        IQueryNonQuery.IQueryNonQueryError(ClientReferenceQuery, this, Error, SqlState ?? String.Empty);

                        if (IQueryClosed != null)
                        {
                            IQueryClosed.IQueryClosedClosed(ClientReferenceQuery, this);
                        }
                    }
                }
            }
        }
    }
#endregion

#region DataTableQuery
    /// <summary>
    /// Loads the whole result into a DataTable and delivers it to the client in one callback.
    /// </summary>
    internal sealed class DbsQueryDataTableQuery : DbsQuery
    {
        public IQueryDataTable IQueryDataTable { get; private set; }

        internal DbsQueryDataTableQuery(object ClientReferenceQuery, IQueryDataTable IQueryDataTable, IDbsConnection Connection, DbsTransaction Transaction = null, IQueryClosed IQueryClosed = null)
            : base(ClientReferenceQuery, Connection, Transaction, IQueryClosed)
        {
            this.IQueryDataTable = IQueryDataTable;
        }

        override protected void cancel()
        {
            try
            {
                if (Command != null)
                {
                    Command.Cancel();
                }
            }
            catch (Exception)
            {
            }
        }
        override internal void Execute()
        {
            DataTable CTable = null;
            IDataReader CDataReader = null;
            Boolean bExeption = false;
            try
            {
                try
                {
                    CTable = new DataTable();
                    CDataReader = Command.ExecuteReader();
                    // If Load left the reader open, its remaining rows are read and discarded
                    // before the reader is closed.
                    CTable.Load(CDataReader);
                    if (!CDataReader.IsClosed)
                    {
                        while (CDataReader.Read()) { }
                    }
                }
                catch (System.InvalidOperationException CException2)
                {
                    if (CException2.InnerException != null && CException2.InnerException is DbException)
                    {
                        throw CException2.InnerException;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            catch (Exception)
            {
                bExeption = true;
                throw;
            }
            finally
            {
                if (!bExeption)
                {
                    lock (cynotor.ng.synchronization)
                    {
                        using (CLogTrace.FwFunctionEntry(Activity.Database, this))
                        {
                            Connection.ReleaseConnection();
                            if (Transaction != null)
                            {
                                Transaction.QueryCompleted(this);
                            }
                            if (CancelQuery == false)
                            {
                                // A table without rows is reported as NoData instead of passing an
                                // empty table.
                                if (CTable != null && CTable.Rows.Count > 0)
                                {
                                    IQueryDataTable.IQueryDataTableData(ClientReferenceQuery, this, CTable);
                                }
                                else
                                {
                                    IQueryDataTable.IQueryDataTableNoData(ClientReferenceQuery, this);
                                }

                                if (IQueryClosed != null)
                                {
                                    IQueryClosed.IQueryClosedClosed(ClientReferenceQuery, this);
                                }
                            }
                        }
                    }
                }
                if (CDataReader != null)
                {
                    CDataReader.Close();
                    CDataReader.Dispose();
                }
                // The table is disposed once the callbacks have returned, so the client has to
                // take what it needs during IQueryDataTableData.
                if (CTable != null)
                {
                    CTable.Dispose();
                }
            }
        }
        /// <summary>
        /// Releases the connection, informs the transaction, and reports the error to the client
        /// unless cancelled; a null SqlState is passed as an empty string.
        /// </summary>
        override internal void QueryError(String Error, String SqlState)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Database, this))
                {
                    Connection.ReleaseConnection();
                    if (Transaction != null)
                    {
                        Transaction.QueryCompleted(this);
                    }
                    if (CancelQuery == false)
                    {
                        IQueryDataTable.IQueryDataTableError(ClientReferenceQuery, this, Error, SqlState ?? String.Empty);

                        if (IQueryClosed != null)
                        {
                            IQueryClosed.IQueryClosedClosed(ClientReferenceQuery, this);
                        }
                    }
                }
            }
        }
    }
#endregion
}
