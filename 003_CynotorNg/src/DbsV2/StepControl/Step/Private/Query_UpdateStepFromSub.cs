/*
 * Sets the fromsub column of one step row, picked by step set id and two hash values, to a given
 * step type through an asynchronous non-query. Start stores the result interface and the hashes.
 * It then builds a parameterized update against the control table named in the step tables and
 * hands it to the shared query layer, keeping the query reference it gets back. The query layer
 * later calls the success or error method. Either one clears that reference and passes the outcome
 * to the stored result interface, unless Cancel has set that interface to null.
 */
using System;
using Cynotor.Ng.DbsV2.StepControl.Private;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.DbsV2.StepControl.Step.Private
{
    /// <summary>
    /// Updates fromsub column to the given step type
    /// </summary>
    class Query_UpdateStepFromSub : INonQuery
    {
        /// <summary>
        /// Receives the final outcome; once Cancel sets it to null, both callbacks stay silent.
        /// </summary>
        private IQueryResult _ItfResult;
        /// <summary>
        /// Handle of the running query, non-null only between Start and a callback or Cancel, so
        /// Cancel only stops a query that is still in flight.
        /// </summary>
        private Object _QueryRef;
        /// <summary>
        /// Kept only so that error messages can name the row that was targeted.
        /// </summary>
        private Int64 _Hash1;
        private Int64 _Hash2;

        public void Start(Object transactionObject, IQueryResult interfaceQueryResult, Object clientReference, StepControlTables stepTables, Int64 hash1, Int64 hash2,
                 UInt16 StepSetId, StepType StepTypeToSet)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _ItfResult = interfaceQueryResult;
                _Hash1 = hash1;
                _Hash2 = hash2;

                // The trace shows the values written inline, while the statement that actually
                // runs binds them as parameters.
                CLogTrace.Instance.FwTrace(Activity.StepControl, "update {0} set fromsub={1} where stepsetid={2} and hash1={3} and hash2={4}", stepTables.ControlTableName,
                 StepTypeToSet, StepSetId, hash1, hash2);

                // Convert.ToInt16 throws if the step type's value lies outside the 16-bit range.
                ParameterBinding[] parameters = new ParameterBinding[]
                {
                    new ParameterBindingInteger(Convert.ToInt16(StepTypeToSet), "@steptype"),
                    new ParameterBindingInteger((Int16)StepSetId, "@stepsetid"),
                    new ParameterBindingInteger(hash1, "@hash1"),
                    new ParameterBindingInteger(hash2, "@hash2")
                };

                // Only the table name is formatted into the SQL text, and it comes from the step
                // tables rather than from the caller's values.
                String sql = String.Format("update {0} set fromsub=@steptype where stepsetid=@stepsetid and hash1=@hash1 and hash2=@hash2", stepTables.ControlTableName);

                // Passing this registers the object as the INonQuery callback, and the out
                // reference is what Cancel uses later.
                cynotor.ng.dbsV2.query.StartNonQuery(transactionObject, this, clientReference, out _QueryRef, sql, parameters);
            }
        }

        #region PROPERTIES

        public Int32 RowsAffected { get; private set; }

        #endregion

        #region PUBLIC METHODS
        /// <summary>
        /// The result interface is set to null first, so any callback that arrives after this
        /// reports nothing to the caller.
        /// </summary>
        public void Cancel()
        {
            _ItfResult = null;
            if (_QueryRef != null)
            {
                cynotor.ng.dbsV2.query.Cancel(_QueryRef);
                _QueryRef = null;
            }
        }

        #endregion

        #region IMPLEMENTS INTERFACES

        /// <summary>
        /// Clears the query reference so that a later Cancel leaves the finished query alone. If
        /// not canceled, it traces and mails the failure, then passes the database description and
        /// SQL state through unchanged.
        /// </summary>
        void INonQuery.INonQueryError(Object systemReferenceQuery, Object clientReferenceQuery, String description, String sqlState)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _QueryRef = null;
                if (_ItfResult != null)
                {
                    String errString = String.Format("Update step set fromsub error:{0} state:{1} for hash1:{2} hash2:{3}", description, sqlState, _Hash1, _Hash2);
                    CLogTrace.Instance.FwTrace(Activity.StepControl, errString);
                    cynotor.ng.guard.SendMailToProgrammer(errString);
                    _ItfResult.IQueryResult_Error(this, clientReferenceQuery, description, sqlState);
                }
            }
        }

        void INonQuery.INonQuerySuccess(Object systemReferenceQuery, Object clientReferenceQuery, Int32 rowsAffected)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _QueryRef = null;
                this.RowsAffected = rowsAffected;
                // Zero rows means no step matched the three key values. This is reported as an
                // error with SQL state "notfound", so the caller handles a missing row the same
                // way as a database failure.
                if (this.RowsAffected == 0) // ERROR!
                {
                    // Update didn't change fromsub so there was no such step!
                    if (_ItfResult != null)
                    {
                        String errString = String.Format("Update step set fromsub, no row found to update hash1:{0} hash2:{1}", _Hash1, _Hash2);
                        CLogTrace.Instance.FwTrace(Activity.StepControl, errString);
                        cynotor.ng.guard.SendMailToProgrammer(errString);
                        _ItfResult.IQueryResult_Error(this, clientReferenceQuery, errString, "notfound");
                    }
                    return;
                }
                // Any nonzero count is success, and RowsAffected keeps the actual number.
                if (_ItfResult != null)
                    _ItfResult.IQueryResult_Ok(this, clientReferenceQuery);
            }
        }

        #endregion
    }
}
