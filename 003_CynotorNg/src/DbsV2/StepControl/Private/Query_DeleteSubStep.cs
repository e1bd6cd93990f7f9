/*
 * Deletes one substep row, matched on hash1, hash2, the originating step set id and the exact UTC
 * timestamp, as an asynchronous non-query, and reports the outcome through IDeleteSubStep. A
 * delete that affects zero rows is treated as a failure. It is traced, mailed to the programmer
 * and reported through IDeleteSubStep_Error, the same path a database error takes. After Cancel
 * clears the interface, neither outcome is traced, mailed or reported.
 */
using System;
using Cynotor.Ng.LogTrace;
using Activity = Cynotor.Ng.LogTrace.Activity;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using System.Diagnostics;

namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    #region Query_DeleteSubStep
    //Facade for deletion
    internal class Query_DeleteSubStep : INonQuery
    {
        private IDeleteSubStep _ItfResult;
        private Object _QueryRef;
        /// <summary>
        /// Kept only to identify the row in error messages.
        /// </summary>
        private Int64 _Hash1;
        private Int64 _Hash2;

        public void Start(Object transactionObject, IDeleteSubStep interfaceDeleteResult, Object clientReference, 
            StepControlTables stepControlTables, DateTime utcTimeStamp, Int64 hash1, Int64 hash2, UInt16 originatingstepSetId)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _ItfResult = interfaceDeleteResult;

                _Hash1 = hash1;

                _Hash2 = hash2;

                // The trace prints the timestamp to microseconds, but the query binds the DateTime
                // itself, so the row matches only if it equals the stored utctimestamp exactly.
                CLogTrace.Instance.FwTrace(Activity.StepControl, "delete from {0} where hash1={1} and hash2={2} and orgstepsetId={3} and utctimestamp={4}", stepControlTables.SubStepTableName, hash1, hash2, originatingstepSetId, utcTimeStamp.ToString("yyyy-MM-dd HH:mm:ss.ffffff"));

                // The step set id is bound as Int16, so ids above 32767 go out negative; for
                // example, 40000 is sent as -25536.
                ParameterBinding[] parameterBindings = new ParameterBinding[]
                {                 
                    new ParameterBindingInteger(hash1,  "@hash1"),
                    new ParameterBindingInteger(hash2,  "@hash2"),
                    new ParameterBindingInteger((Int16)originatingstepSetId,  "@origstepsetid"),
                    new ParameterBindingTimeStamp(utcTimeStamp,  "@utc"), 
                };

                string liteQuery = string.Format("delete from {0} where hash1=@hash1 and hash2=@hash2 and orgstepsetId=@origstepsetid and utctimestamp=@utc", stepControlTables.SubStepTableName);

                // Completion arrives through INonQuerySuccess or INonQueryError, and each clears
                // _QueryRef so Cancel no longer reaches the pool.
                cynotor.ng.dbsV2.query.StartNonQuery(transactionObject, this, clientReference, out _QueryRef, liteQuery, parameterBindings);

            }
        }
        #region Public members

        public Int32 RowsAffected { get; private set; }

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

        #region INonQuery Members

        void INonQuery.INonQueryError(Object systemReferenceQuery, object clientReferenceQuery, String description, String sqlState)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _QueryRef = null;

                // Tracing and mailing happen only while an interface is attached, so a cancelled
                // delete fails silently.
                if (_ItfResult != null)
                {
                    // The pool's description is wrapped with hash1 and hash2. This message, not
                    // sqlState, is what the receiver sees.
                    String message = string.Format("Error:{0} while deleting substep hash1:{1} hash2:{2}", description, _Hash1, _Hash2);
                    CLogTrace.Instance.FwTrace(Activity.StepControl, message);
                    
                    cynotor.ng.guard.SendMailToProgrammer(message);
                    _ItfResult.IDeleteSubStep_Error(this, clientReferenceQuery, message);
                }
            }
        }

        void INonQuery.INonQuerySuccess(object systemReferenceQuery, object clientReferenceQuery, Int32 rowsAffected)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _QueryRef = null;

                RowsAffected = rowsAffected;

                // Zero rows means no substep matched all four keys, for example because the
                // timestamp differed by a microsecond; this is reported as an error rather than a
                // success.
                if (RowsAffected == 0)
                {
                    //an execption. no row found for deletion
                    if (_ItfResult != null)
                    {
                        String message = string.Format("No row found for deleting substep for hash1:{0} hash2:{1}", _Hash1, _Hash2);
                        CLogTrace.Instance.FwTrace(Activity.StepControl, message);
                        
                        cynotor.ng.guard.SendMailToProgrammer(message);
                        _ItfResult.IDeleteSubStep_Error(this, clientReferenceQuery, message);

                    }
                }
                else
                {
                    if (_ItfResult != null)
                    {
                        _ItfResult.IDeleteSubStep_Ok(this, clientReferenceQuery);
                    }
                }
            }
        }
        #endregion
    }
    #endregion
}
