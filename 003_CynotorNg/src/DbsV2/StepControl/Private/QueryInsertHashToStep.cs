/*
 * Inserts one row pairing a step hash with its step name into the hash-to-step table, as an
 * asynchronous non-query. Start keeps the result interface and launches the query. The connection
 * pool later calls INonQuerySuccess or INonQueryError, which clear the query reference and forward
 * the outcome to that interface with this object as sender. Cancel drops the interface first, so a
 * late callback reaches no one.
 */
using System;
using Cynotor.Ng.LogTrace;
using Activity = Cynotor.Ng.LogTrace.Activity;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using System.Diagnostics;

namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    #region QueryInsertHashToStep
    internal class QueryInsertHashToStep : INonQuery
    {
        private IQueryResult _ItfResult;
        private Object _QueryRef;

        public void Start(Object transactionObject, IQueryResult interfaceQueryResult, Object clientReference, Int64 stepHash, String stepName, StepControlTables tables)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _ItfResult = interfaceQueryResult;

                // Set before the query starts, so the receiver can read which hash the result
                // belongs to.
                this.HashInserted = stepHash;

                // The trace shows literal values, but the statement actually run binds them as
                // parameters.
                CLogTrace.Instance.FwTrace(Activity.StepControl, "insert into {0} (hash,stepname) values ({1},{2})", tables.HashToStepTableName, stepHash, stepName);

                ParameterBinding[] parameterBindings = new ParameterBinding[]
                {        
                    new ParameterBindingInteger(stepHash,   "@step"),
                    new ParameterBindingString(stepName.Truncate(80), "@stepname"), 
                };

                String liteQuery = string.Format("insert into {0} (hash,stepname) values (@step,@stepname)", tables.HashToStepTableName);

                // _QueryRef is filled here and cleared by either callback, so a Cancel after
                // completion does not cancel again.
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
                    // For the PostgreSQL and SQL Server duplicate-key states listed above, false
                    // is passed to SendFcrOnError; the error is still forwarded below like any
                    // other.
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

                // Stored before the receiver is notified, so it can read RowsAffected in its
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
