/*
 * Inserts one row linking a numeric step set id to a step hash in the step-set-id-hash table, as
 * an asynchronous non-query. Start stores the result interface and launches the query. The success
 * or error callback clears the query reference and forwards the outcome to that interface, with
 * this object as sender. Duplicate-key failures get extra handling before being forwarded, and
 * Cancel detaches the interface so late outcomes go unreported.
 */
using System;
using Cynotor.Ng.LogTrace;
using Activity = Cynotor.Ng.LogTrace.Activity;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using System.Diagnostics;

namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    #region Query_InsertStepsetIdHash
    internal class Query_InsertStepsetIdHash : INonQuery
    {
        private IQueryResult _ItfResult;
        private Object _QueryRef;

        public void Start(Object transactionObject, IQueryResult interfaceQueryResult, Object clientReference, UInt16 stepSetId, Int64 stepHash, StepControlTables tables)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _ItfResult = interfaceQueryResult;

                // Set before launch, so the receiver can see which hash this result is for.
                this.HashInserted = stepHash;

                CLogTrace.Instance.FwTrace(Activity.StepControl, "insert into {0} (stepsetid,stephash) values ({1},{2})", tables.StepSetIdHashTableName, stepSetId, stepHash);

                // The id is cast to Int16, so values above 32767 are sent negative; for example,
                // 40000 is sent as -25536.
                ParameterBinding[] parameterBindings = new ParameterBinding[]
                {        
                    new ParameterBindingInteger((Int16)stepSetId,   "@stepsetid"),        
                    new ParameterBindingInteger(stepHash,   "@step"),   
                };

                String liteQuery = string.Format("insert into {0} (stepsetid,stephash) values (@stepsetid,@step)", tables.StepSetIdHashTableName);
                // _QueryRef is cleared by either callback, which keeps Cancel from reaching the
                // pool after completion.
                cynotor.ng.dbsV2.query.StartNonQuery(transactionObject, this, clientReference, out _QueryRef, liteQuery, parameterBindings);
            }
        }


        #region Public members

        public Int32 RowsAffected { get; private set; }
        public Int64 HashInserted { get; private set; }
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
                //ignore FCR
                if ((sqlState.CompareTo("23505")==0) ||/*postgres*/  
                    (sqlState.CompareTo("2627")==0) ||/*MSSQL*/
                    (sqlState.CompareTo("2601")==0))
                {
                    // For the listed PostgreSQL and SQL Server duplicate-key states, false is
                    // passed to SendFcrOnError; the error still reaches the receiver below.
                    cynotor.ng.dbsV2.query.SendFcrOnError(systemReferenceQuery, false);
                }

                _QueryRef = null;

                if (_ItfResult != null)
                {
                    _ItfResult.IQueryResult_Error(this, clientReferenceQuery, description, sqlState);
                }
            }
        }

        void INonQuery.INonQuerySuccess(object systemReferenceQuery, object clientReferenceQuery, Int32 rowsAffected)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _QueryRef = null;

                // Stored before the receiver is called, so it can read RowsAffected in its
                // handler.
                RowsAffected = rowsAffected;

                if (_ItfResult != null)
                {
                    _ItfResult.IQueryResult_Ok(this, clientReferenceQuery);
                }
            }
        }
        #endregion
    }
    #endregion
}
