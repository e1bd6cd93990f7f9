/*
 * Deletes the control-table row that matches a given step set id and hash pair, as an asynchronous
 * non-query. Start builds the parameterised DELETE, starts it through the shared query layer and
 * keeps the handle until a callback or Cancel clears it. The callbacks pass the result to the
 * IQueryResult supplied to Start. A delete that removes no row is reported as an error with
 * sqlState "notfound", so the row is expected to exist when Start is called.
 */
using System.Data.SqlClient;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using Cynotor.Ng.DbsV2.StepControl.Private;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.DbsV2.StepControl.Step.Private
{
    internal class Query_SS_DeleteFromStepControl : INonQuery
    {
        /// <summary>
        /// Cleared by Cancel, so callbacks that arrive later are ignored.
        /// </summary>
        private IQueryResult _ItfResult;
        private object _QueryRef;
        private long _Hash1;
        private long _Hash2;

        /// <summary>
        /// Only the table name goes into the SQL text, while stepSetId, hash1 and hash2 are bound
        /// as parameters. The ushort stepSetId is cast to short, so 40000 is bound as -25536.
        /// </summary>
        public void Start(object transactionObject, IQueryResult interfaceQueryResult, object clientReference, StepControlTables stepControlTables, ushort stepSetId,
                            long hash1, long hash2)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _ItfResult = interfaceQueryResult;
                _Hash1 = hash1;
                _Hash2 = hash2;

                CLogTrace.Instance.FwTrace(Activity.StepControl, "delete from {0} where stepsetid={1} and hash1={2} and hash2={3}", stepControlTables.ControlTableName, stepSetId, hash1, hash2);

                ParameterBinding[] parameterBits = { 
                                                       new ParameterBindingInteger( (short)stepSetId, "@stepsetid"), 
                                                       new ParameterBindingInteger( hash1, "@hash1"),
                                                       new ParameterBindingInteger( hash2, "@hash2" ) 
                                                   };
                string sqlDeleteRecords = string.Format(@"delete from {0} where stepsetid=@stepsetid and hash1=@hash1 and hash2=@hash2", stepControlTables.ControlTableName);
                cynotor.ng.dbsV2.query.StartNonQuery(transactionObject, this, clientReference, out _QueryRef, sqlDeleteRecords, 
                                        parameterBits, 16, false);
            }
        }

        public int RowsAffected { get; private set; }

        /// <summary>
        /// Nulls the receiver before cancelling, so a late callback cannot report. A second call
        /// finds no handle and does nothing.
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

        /// <summary>
        /// The caller receives the message with the hashes appended, along with the original
        /// sqlState. The same text is traced and mailed.
        /// </summary>
        void INonQuery.INonQueryError(object systemReferenceQuery, object clientReferenceQuery, string description, string sqlState)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _QueryRef = null;
                if (_ItfResult != null)
                {
                    var errorMessage = string.Format("Error:{0} deleting from stepcontrol hash1:{1} hash2:{2}", description, _Hash1, _Hash2);
                    CLogTrace.Instance.FwTrace(Activity.StepControl, errorMessage);
                    cynotor.ng.guard.SendMailToProgrammer(errorMessage);
                    _ItfResult.IQueryResult_Error(this, clientReferenceQuery, errorMessage, sqlState);
                }
            }
        }

        /// <summary>
        /// Zero deleted rows becomes an error with sqlState "notfound", and any other count is Ok.
        /// RowsAffected is assigned first, so it is readable on either path.
        /// </summary>
        void INonQuery.INonQuerySuccess(object systemReferenceQuery, object clientReferenceQuery, int rowsAffected)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _QueryRef = null;
                RowsAffected = rowsAffected;
                if (RowsAffected == 0)
                {
                    if (_ItfResult != null)
                    {
                        var errorMessage = string.Format("Error step not found for deletion hash1:{0} hash2:{1}",_Hash1, _Hash2);
                        CLogTrace.Instance.FwTrace(Activity.StepControl, errorMessage);
                        cynotor.ng.guard.SendMailToProgrammer(errorMessage);
                        _ItfResult.IQueryResult_Error(this, clientReferenceQuery, errorMessage, "notfound");
                    }
                    return;
                }
                if (_ItfResult != null)
                {
                    _ItfResult.IQueryResult_Ok(this, clientReferenceQuery);
                }
            }
        }
    }
}
