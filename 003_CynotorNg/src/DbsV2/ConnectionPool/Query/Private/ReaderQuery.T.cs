/*
 * Runs a reader query on a pooled connection and streams its rows to an IQueryReader<T> in batches
 * of up to FetchCount rows. Execute opens the reader and reads each row through ReadRow, which
 * switches to type-aware column reading when the provider rejects a column type. Each row is
 * converted with RowToObject or cast directly, and each batch goes to IQueryReaderData, with the
 * last batch flagged as end of data. Completion bookkeeping and client callbacks run under the
 * shared cynotor.ng.synchronization lock, which QueryFailedCallback and Expired also take.
 * Failures go through HandleException, which can lead to a retry only while no data has reached
 * the client, and IQueryReaderConverter lets a non-generic IQueryReader receive raw object[] rows.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cynotor.Ng.DbsV2.ConnectionPool.Private;
using Cynotor.Ng.DbsV2.ConnectionPool.Transaction.Private;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.ThreadPool;

namespace Cynotor.Ng.DbsV2.ConnectionPool.Query.Private
{
    /// <summary>
    /// T is the type each row is delivered as; when no converter is given, the raw object[] row
    /// must be castable to T.
    /// </summary>
    internal class ReaderQuery<T> : ReaderQuery
    {
        /// <summary>
        /// Client sink that receives each batch of rows and any error for this query.
        /// </summary>
        private IQueryReader<T> IQueryReader;
        /// <summary>
        /// Maximum number of rows per delivered batch; it is also used as the initial capacity of
        /// the batch list.
        /// </summary>
        private readonly uint FetchCount;
        /// <summary>
        /// Optional row converter; when null, each object[] row is cast directly to T.
        /// </summary>
        private Converter<object[], T> RowToObject;
        /// <summary>
        /// Rows read in the current batch; it is reset to 0 at the start of each batch and compared
        /// by Expired to detect a reader that no longer advances.
        /// </summary>
        private uint RowsFetched;
        private uint LastRowsFetched; // Used to stop growth timer when RowsFetched have had the same value twice during a grow interval, that
        // is, the reader has stopped reading.

        internal ReaderQuery(IConnectionPoolInstance ConnectionPool, TransactionInstance Transaction, IDatabaseConnection DatabaseConnection, object ClientReference, string CommandText, IEnumerable<ParameterBinding> Parameters, int CommandTimeout, IQueryReader<T> IQueryReader, uint FetchCount, Boolean DisableLockTimeout, Converter<object[], T> RowToObject, int? ArrayBindCount) :
            base(ConnectionPool, Transaction, DatabaseConnection, ClientReference, CommandText, Parameters, CommandTimeout, DisableLockTimeout, ArrayBindCount)
        {
            this.IQueryReader = IQueryReader;
            this.FetchCount = FetchCount;
            this.RowToObject = RowToObject;
        }

        /// <summary>
        /// Reads every column of the current row into a new array. The ref flag lives for one
        /// Execute call, so once a column type has been rejected, every later row skips the plain
        /// attempt and goes straight to the compatible pass.
        /// </summary>
        private object[] ReadRow(System.Data.IDataReader Reader, ref Boolean ReadOdbcDb2BlobCompatible)
        {
            object[] Row = new object[Reader.FieldCount];

            if (!ReadOdbcDb2BlobCompatible)
            {
                // Read as is to be able to detect an exception...!
                try
                {
                    for (int i = 0; (i < Reader.FieldCount); i++)
                        Row[i] = Reader.GetValue(i);
                }
                catch (ArgumentException E)
                {
                    // Only the provider's unknown-SQL-type error switches modes; any other
                    // argument error propagates. Columns already read before the failure are
                    // overwritten by the compatible pass below.
                    if (E.Message.StartsWith("Unknown SQL type -"))
                    {
                        ReadOdbcDb2BlobCompatible = true;
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            if (ReadOdbcDb2BlobCompatible)
            {
                for (int i = 0; (i < Reader.FieldCount); i++)
                {
                    // The type name is upper-cased so any casing of a BLOB type name matches the
                    // check.
                    string DataTypeName = Reader.GetDataTypeName(i).ToUpper();
                    if (DataTypeName.Contains("BLOB"))
                    {
                        if (Reader.IsDBNull(i))
                        {
                            Row[i] = null;
                        }
                        else
                        {
                            // GetBytes with a null buffer returns the field length; the second
                            // call then copies that many bytes from offset 0 into the new array.
                            long Length = Reader.GetBytes(i, 0, null, 0, 0);
                            byte[] Buffer = new byte[Length];
                            Reader.GetBytes(i, 0, Buffer, 0, (int)Length);
                            Row[i] = Buffer;
                        }
                    }
                    else if (DataTypeName == "XML")
                    {
                        if (Reader.IsDBNull(i))
                        {
                            Row[i] = null;
                        }
                        else
                        {
                            // XML columns are read as text rather than through GetValue.
                            Row[i] = Reader.GetString(i);
                        }
                    }
                    else
                    {
                        Row[i] = Reader.GetValue(i);
                    }

                }
            }

            return Row;
        }

        /// <summary>
        /// Returns true only when HandleException asks for a retry, no batch has reached the client
        /// and the query was not cancelled; every other outcome is reported to the client inside
        /// this method.
        /// </summary>
        internal override Boolean Execute(int TryCount)
        {
            Boolean Retry = false;
            // Called records that the client has received data, and Done records that the
            // completion bookkeeping (QueryResult, QueryCompleted) has run, so that bookkeeping
            // runs only once.
            Boolean Called = false;
            Exception Exception = null;

            try
            {
                Command = PrepareCommand();
                // A null reader is turned into an exception so it takes the same error path as a
                // provider failure.
                Reader = Command.ExecuteReader();
                if (Reader == null)
                    throw new Exception("ExecuteReader returned null");
                SchemaTable = Reader.GetSchemaTable();
                RecordsAffected = Reader.RecordsAffected;
            }
            catch (Exception E)
            {
                Exception = E;
                // Clearing Reader on failure keeps the read section below from running.
                Reader = null;
            }
            finally
            {
                // QueryResult runs under the shared lock whether or not the command executed
                // successfully.
                lock (cynotor.ng.synchronization)
                {
                    QueryResult();
                }
            }

            Boolean Done = false;
            if ((Exception == null) && (Reader != null) && !Cancelled)
            {
                lock (cynotor.ng.synchronization)
                {
                    StartGrowTimer();
                }
                // One list is reused for every batch and cleared before the next one, so a batch's
                // contents stay valid only until IQueryReaderData returns.
                List<T> Buffer = new List<T>((int)FetchCount);

                Boolean ReadOdbcDb2BlobCompatible = false;
                bool MoreData = false;
                try
                {
                    // This first Read chooses between the batch loop and the no-rows path; if it
                    // fails, the exception is recorded and both paths are skipped.
                    MoreData = Reader.Read();
                }
                catch (InvalidOperationException E)
                {
                    Exception = E;
                }
                catch (System.Data.Common.DbException E)
                {
                    Exception = E;
                }
                if (MoreData)
                {
                    // Example with FetchCount 100 and 250 rows: batches of 100, 100 and 50 are
                    // delivered, and only the third sees Read return false, so only that batch is
                    // flagged as end of data.
                    do
                    {
                        // Clear buffer and read up to FetchCount rows
                        try
                        {
                            RowsFetched = 0;
                            Buffer.Clear();
                            while (true)
                            {
                                // RowsFetched is incremented before the row is read, so the modulo
                                // check below breaks exactly after FetchCount rows.
                                RowsFetched++;
                                object[] Row = ReadRow(Reader, ref ReadOdbcDb2BlobCompatible);
                                T Output;
                                if (RowToObject != null)
                                {
                                    Output = RowToObject(Row);
                                }
                                else
                                {
                                    // Without a converter, this cast succeeds only when an
                                    // object[] is assignable to T; otherwise the cast exception is
                                    // caught below and handled as a query failure.
                                    Output = (T)(object)Row;
                                }
                                Buffer.Add(Output);
                                // On cancellation the batch stops early, and the callback below
                                // does not deliver it because it checks Cancelled.
                                if (Cancelled)
                                    break;
                                bool Result = Reader.Read();
                                MoreData = Result;
                                // MoreData keeps the result of this look-ahead Read, so after a
                                // full batch the reader is already positioned on the first row of
                                // the next batch.
                                if (!Result || (RowsFetched % FetchCount == 0))
                                    break;
                            }

                        }
                        catch (Exception E)
                        {
                            // Any failure while reading or converting ends the loop, and the rows
                            // of this batch are not delivered.
                            Exception = E;
                        }

                        if (Exception == null)
                        {
                            // Check if there has been send a failure to handover connection to next test (i.e., a new query).
                            ManualResetEvent WaitHandleRead;
                            lock (cynotor.ng.synchronization)
                            {
                                // WaitHandle is read under the lock; when it is set, the reading
                                // thread blocks here between batches until it is signalled.
                                WaitHandleRead = WaitHandle;
                            }
                            if (WaitHandleRead != null)
                            {
                                WaitHandleRead.WaitOne();
                                WaitHandleRead.Dispose();
                                WaitHandleRead = null;
                            }

                            // The reader and command are released before the final callback, so
                            // the connection no longer holds them when the client learns the query
                            // is done.
                            if (!MoreData || Cancelled)
                            {
                                if (Reader != null)
                                {
                                    try
                                    {
                                        // A disposal failure is recorded, which skips the delivery
                                        // below and sends the call into the error path.
                                        DisposeCommand();
                                    }
                                    catch (Exception E)
                                    {
                                        Exception = E;
                                    }
                                    Reader.Close();
                                    Reader.Dispose();
                                    Reader = null;
                                }
                            }

                            if (Exception == null)
                            {
                                lock (cynotor.ng.synchronization)
                                {
                                    using (CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Cynotor.Ng.LogTrace.Activity.Database : DatabaseConnection.TraceActivity, this))
                                    {
                                        if (DatabaseConnection != null) cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), Transaction == null ? string.Empty : string.Format("Transaction[{0}] ", Transaction.GetHashCode()), GetHashCode());

                                        // Completion bookkeeping runs before the last batch is
                                        // delivered, and Done keeps the cleanup section from
                                        // running it again.
                                        if (!MoreData || Cancelled)
                                        {
                                            if (SystemReferenceTimer != null)
                                                cynotor.ng.timersv2.Cancel(ref SystemReferenceTimer);
                                            QueryResult();
                                            Done = true;
                                            DatabaseConnection.ConnectionPool.SetDatabaseDown(false);
                                            DatabaseConnection.QueryCompleted();
                                        }
                                        // Called is set even when the query was cancelled, which
                                        // rules out any retry once this point is reached.
                                        Called = true;
                                        // The last argument is true only for the batch after which
                                        // Read returned false.
                                        if (!Cancelled)
                                            IQueryReader.IQueryReaderData(this, ClientReference, Buffer, !MoreData);
                                    }
                                }
                            }
                        }

                    } while (MoreData && !Cancelled && (Exception == null));
                }
                else if (Exception == null)
                {
                    // No rows...!
                    try
                    {
                        // No-rows path: the command and reader are released, the connection is
                        // completed, and the client gets the empty buffer flagged as end of data.
                        DisposeCommand();
                    }
                    catch (Exception E)
                    {
                        Exception = E;
                    }
                    if (Reader != null)
                    {
                        Reader.Dispose();
                        Reader = null;
                    }

                    if (Exception == null)
                    {
                        lock (cynotor.ng.synchronization)
                        {
                            using (CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Cynotor.Ng.LogTrace.Activity.Database : DatabaseConnection.TraceActivity, this))
                            {
                                if (DatabaseConnection != null) cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), Transaction == null ? string.Empty : string.Format("Transaction[{0}] ", Transaction.GetHashCode()), GetHashCode());

                                if (SystemReferenceTimer != null)
                                    cynotor.ng.timersv2.Cancel(ref SystemReferenceTimer);
                                QueryResult();
                                Done = true;
                                DatabaseConnection.ConnectionPool.SetDatabaseDown(false);
                                DatabaseConnection.QueryCompleted();
                                Called = true;
                                if (!Cancelled)
                                    IQueryReader.IQueryReaderData(this, ClientReference, Buffer, !MoreData);
                            }
                        }
                    }
                }
            }

            // Cleanup for paths that left the command or reader open, such as a read failure or a
            // cancellation before reading.
            try
            {
                if (Command != null)
                    DisposeCommand();
            }
            catch (Exception E)
            {
                Exception = E;
            }
            if (Reader != null)
            {
                Reader.Dispose();
                Reader = null;
            }

            ManualResetEvent WaitHandle2;
            // The field is cleared under the lock before the wait, so code that reads it under the
            // lock afterwards sees null.
            lock (cynotor.ng.synchronization)
            {
                WaitHandle2 = WaitHandle;
                WaitHandle = null;
            }
            if (WaitHandle2 != null)
            {
                WaitHandle2.WaitOne();
                WaitHandle2.Dispose();
                WaitHandle2 = null;
            }

            lock (cynotor.ng.synchronization)
            {
                if (Exception == null)
                {
                    // Reached without an exception but before completion, for example when the
                    // query was cancelled before reading began; the client gets an empty final
                    // batch unless cancelled.
                    if (!Done)
                    {
                        using (CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Cynotor.Ng.LogTrace.Activity.Database : DatabaseConnection.TraceActivity, this))
                        {
                            if (DatabaseConnection != null) cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), Transaction == null ? string.Empty : string.Format("Transaction[{0}] ", Transaction.GetHashCode()), GetHashCode());

                            if (SystemReferenceTimer != null)
                                cynotor.ng.timersv2.Cancel(ref SystemReferenceTimer);
                            QueryResult();
                            Done = true;
                            DatabaseConnection.ConnectionPool.SetDatabaseDown(false);
                            DatabaseConnection.QueryCompleted();
                            Called = true;
                            if (!Cancelled)
                                IQueryReader.IQueryReaderData(this, ClientReference, new List<T>(), true);
                        }
                    }
                }
                else
                {
                    using (CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Cynotor.Ng.LogTrace.Activity.Database : DatabaseConnection.TraceActivity, this))
                    {
                        if (DatabaseConnection != null) cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), Transaction == null ? string.Empty : string.Format("Transaction[{0}] ", Transaction.GetHashCode()), GetHashCode());

                        if (SystemReferenceTimer != null)
                            cynotor.ng.timersv2.Cancel(ref SystemReferenceTimer);
                        string SqlState;
                        // HandleException sets Retry and the SQL state; Retry is then dropped if
                        // any rows were already delivered, so the client never receives the same
                        // rows twice.
                        HandleException(Exception, TryCount, out SqlState, out Retry);
                        Retry = Retry && !Called;
                        // Without a retry, the connection is completed if that has not happened
                        // yet, the client gets the base exception message with trailing CR and LF
                        // removed, and SendFcr reports the failure.
                        if (!Retry)
                        {
                            if (!Done)
                            {
                                QueryResult();
                                Done = true;
                                DatabaseConnection.QueryCompleted();
                            }
                            if (!Cancelled)
                                IQueryReader.IQueryReaderError(this, ClientReference, Exception.GetBaseException().Message.TrimEnd(new char[2] { '\r', '\n' }), SqlState);
                            SendFcr(Exception, SqlState);
                        }
                        else if (Cancelled && !Done)
                        {
                            QueryResult();
                            Done = true;
                            DatabaseConnection.QueryCompleted();
                        }
                    }
                }

                // The schema table captured after ExecuteReader is released at the end of every
                // call.
                if (SchemaTable != null)
                {
                    SchemaTable.Dispose();
                    SchemaTable = null;
                }

                // A cancelled query is never retried, even when HandleException asked for a retry.
                return Retry && !Cancelled;
            }
        }

        /// <summary>
        /// Reports a failure raised outside Execute. Under the shared lock the client is told
        /// unless cancelled, a null SqlState is passed on as empty, and SendFcr receives the
        /// message wrapped in a new exception.
        /// </summary>
        protected override void QueryFailedCallback(String Message, String SqlState)
        {
            // @note Can be called from the sequencer.
            // @note This callback must be blocked until Execute has continued the failed callback handling initiated by this callback.
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Cynotor.Ng.LogTrace.Activity.Database : DatabaseConnection.TraceActivity, this))
                {
                    if (DatabaseConnection != null) cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), Transaction == null ? string.Empty : string.Format("Transaction[{0}] ", Transaction.GetHashCode()), GetHashCode());

                    if (!Cancelled)
                        IQueryReader.IQueryReaderError(this, ClientReference, Message, SqlState ?? string.Empty);
                    SendFcr(new Exception(Message), SqlState);
                }
            }
        }

        protected override void CancelQuery()
        {
            // The command is copied to a local so the worker thread cancels the command present
            // now, even if the field changes later.
            System.Data.IDbCommand Cmd = Command;
            if (Cmd != null)
            {
                // @note Cancel must be done on a dedicated thread, since Cancel stops all in-progress sends and receives on the connection
                // and the 'send' was done on an IO thread, without cancel the IO thread would be blocked.
                cynotor.ng.threadpool.StartThread("CancelQuery", delegate ()
                {

                    try
                    {
                        Cmd.Cancel();
                    }
                    catch (Exception E)
                    {
                        // Exceptions linked to native memory corruption go to the general log; all
                        // others go only to the connection's trace, and neither is rethrown.
                        if ((E is AccessViolationException) || (E is System.Runtime.InteropServices.SEHException))
                        {
                            lock (cynotor.ng.synchronization)
                            {
                                cynotor.ng.logtrace.Log("CancelQuery caught an exception which is associated with possible memory corruption: {0}", E);
                            }
                        }
                        else
                        {
                            lock (cynotor.ng.synchronization)
                            {
                                cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "CancelQuery caught an exception: {0}", E);
                            }
                        }
                    }
                });
            }

            // ResumeCallbacks is called whether or not there was a command to cancel.
            ResumeCallbacks();
        }

        protected override void StartGrowTimer()
        {
        }

        /// <summary>
        /// Handles timer expiry: the grow timer checks that the reader is still advancing, and
        /// every other timer is passed to the base class.
        /// </summary>
        public override void Expired(object systemReference, object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(DatabaseConnection == null ? Cynotor.Ng.LogTrace.Activity.Database : DatabaseConnection.TraceActivity, this))
            {
                if (systemReference == SystemReferenceTimer)
                {
                    // Growing timer
                    SystemReferenceTimer = null;
                    // Progress is measured by comparing RowsFetched across two expiries; for
                    // example, 40 then 75 restarts the timer, while 75 then 75 treats the reader
                    // as stalled.
                    if (LastRowsFetched != RowsFetched)
                    {
                        LastRowsFetched = RowsFetched;
                        StartGrowTimer();
                    }
                    else
                    {
                        // Reader stopped reading, cancel the query and force connection to be closed...
                        if (DatabaseConnection != null)
                        {
                            cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "ConnectionPool[{0}] Connection[{1}] {2}Query[{3}]", DatabaseConnection.ConnectionPool.Name, DatabaseConnection.GetHashCode(), Transaction == null ? string.Empty : string.Format("Transaction[{0}] ", Transaction.GetHashCode()), GetHashCode());
                            DatabaseConnection.SetHangingQuery(true, false);
                            cynotor.ng.logtrace.FwTrace(DatabaseConnection.TraceActivity, "Cancelling query because the reader stopped reading.");
                        }

                        // The client gets a USERTIMEOUT error, unless the query is already
                        // cancelled, before Cancel runs.
                        if (!Cancelled)
                            IQueryReader.IQueryReaderError(this, ClientReference, "Reader stopped reading", "USERTIMEOUT");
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

    /// <summary>
    /// Adapts a non-generic IQueryReader to IQueryReader&lt;object[]&gt; by forwarding both
    /// callbacks unchanged, so it can serve as the sink of a ReaderQuery&lt;object[]&gt; whose rows
    /// need no conversion.
    /// </summary>
    internal class IQueryReaderConverter : IQueryReader<object[]>
    {

        readonly IQueryReader IQueryReader;

        public IQueryReaderConverter(IQueryReader IQueryReader)
        {
            this.IQueryReader = IQueryReader;
        }

        /// <summary>
        /// Explicit interface implementations, so this forwarding is reachable only through
        /// IQueryReader&lt;object[]&gt;.
        /// </summary>
        void IQueryReader<object[]>.IQueryReaderError(object systemReferenceQuery, object clientReferenceQuery, string description, string sqlState)
        {
            IQueryReader.IQueryReaderError(systemReferenceQuery, clientReferenceQuery, description, sqlState);
        }

        void IQueryReader<object[]>.IQueryReaderData(object systemReferenceQuery, object clientReferenceQuery, IEnumerable<object[]> data, bool endOfData)
        {
            IQueryReader.IQueryReaderData(systemReferenceQuery, clientReferenceQuery, data, endOfData);
        }
    }
}
