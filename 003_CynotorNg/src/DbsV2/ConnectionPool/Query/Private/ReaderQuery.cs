/*
 * Adds data-reader state to QueryInstance: schema table, records affected and pausing of client
 * callbacks. Pausing cancels the grow timer and creates an unsignalled ManualResetEvent. Resuming
 * restarts the timer through the subclass's StartGrowTimer, signals the event and drops it.
 * Subclasses fill Reader, SchemaTable and RecordsAffected.
 */
using System.Data;
using System.Threading;
using System.Collections.Generic;
using Cynotor.Ng.DbsV2.ConnectionPool.Private;
using Cynotor.Ng.DbsV2.ConnectionPool.Transaction.Private;

namespace Cynotor.Ng.DbsV2.ConnectionPool.Query.Private
{
    /// <summary>
    /// ReaderQuery
    /// </summary>
    internal abstract class ReaderQuery : QueryInstance, IQuerySchema
    {
        #region FIELDS
        protected IDataReader Reader = null;
        protected bool Pause = false;
        /// <summary>
        /// Non-null only while paused or until resumed; Set releases any thread waiting on it.
        /// </summary>
        protected ManualResetEvent WaitHandle = null;
        protected DataTable SchemaTable;
        /// <summary>
        /// Null until a subclass records it; GetRecordsAffected then reports -1.
        /// </summary>
        protected int? RecordsAffected = null;
        /// <summary>
        /// Grow timer reference, cancelled by PauseCallbacks.
        /// </summary>
        protected object SystemReferenceTimer = null;
        #endregion

        protected abstract void StartGrowTimer();

        #region CONSTRUCTION
        internal ReaderQuery (IConnectionPoolInstance ConnectionPool, TransactionInstance Transaction, IDatabaseConnection DatabaseConnection, object ClientReference, string CommandText, IEnumerable<ParameterBinding> Parameters, int CommandTimeout, bool DisableLockTimeout, int? ArrayBindCount)
            : base(ConnectionPool, Transaction, DatabaseConnection, ClientReference, CommandText, Parameters, CommandTimeout, DisableLockTimeout, ArrayBindCount)
		{
		}
        #endregion

        #region ITABLEG_QUERY
        /// <summary>
        /// Get the schema table for this query
        /// </summary>
        /// <returns></returns>
        public DataTable GetSchemaTable()
        {
            return SchemaTable;
        }

        /// <summary>
        /// Get the number of records affected (only use this for non-select statements)
        /// </summary>
        /// <returns></returns>
        public int GetRecordsAffected()
        {
            // Example: before any count is recorded this returns -1, so callers can tell "unknown"
            // from zero rows.
            return RecordsAffected ?? -1;
        }

        /// <summary>
        /// Pause the callbacks to the client
        /// </summary>
        public void PauseCallbacks()
        {
            // Repeated pauses have no effect, and an existing handle is reused.
            if (!Pause)
            {
                if (SystemReferenceTimer != null)
                {
                    cynotor.ng.timersv2.Cancel(ref SystemReferenceTimer);
                }
                Pause = true;
                if (WaitHandle == null)
                {
                    WaitHandle = new ManualResetEvent(false);
                }
            }
        }

        /// <summary>
        /// Resume the callbacks to the client
        /// </summary>
        public void ResumeCallbacks()
        {
            if (Pause)
            {
                // The timer is restarted before Pause is cleared and waiters are released.
                StartGrowTimer();
                Pause = false;
                if (WaitHandle != null)
                {
                    WaitHandle.Set();
                    // Dropped after Set because a ManualResetEvent stays signalled; the next pause
                    // therefore needs a fresh, unsignalled event.
                    WaitHandle = null;
                }
            }
        }
        #endregion
    }
}
