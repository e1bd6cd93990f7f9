/*
 * Upserts the description for a numeric step set id in the step-set-id-to-name table with one
 * MERGE statement, run as an asynchronous non-query. A matching stepsetid row has its description
 * updated; otherwise a new row is inserted, so repeating the call with the same id does not hit a
 * duplicate-key error. The callbacks clear the query reference and forward the outcome to the
 * stored IQueryResult. Cancel drops that interface, so later outcomes go unreported.
 */
using System;
using Cynotor.Ng.LogTrace;
using Activity = Cynotor.Ng.LogTrace.Activity;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using System.Diagnostics;

namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    internal class QueryMergeStepSetIdToName : INonQuery
    {
        private IQueryResult _ItfResult;
        private Object _QueryRef;

        public void Start(Object databaseObject, IQueryResult interfaceQueryResult, Object clientReference, UInt16 stepSetId, String stepSetIdName, StepControlTables tables)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _ItfResult = interfaceQueryResult;

                // Stored before the query starts, so the result receiver can tell which id was
                // written.
                this.StepSetIdUpdated = stepSetId;

                CLogTrace.Instance.FwTrace(Activity.StepControl, "merge into {0} n using (values (cast( {1} as smallint),cast({2} as varchar(40))))t(stepsetid,description) on t.stepsetid=n.stepsetid when matched then update set description = t.description when not matched then insert values (t.stepsetid,t.description);", 
                    tables.StepSetIdToNameTableName, stepSetId, stepSetIdName);

                // The id is bound as Int16 to match the smallint cast, so values above 32767 wrap
                // to negative; for example, 40000 is sent as -25536. The name goes through
                // Truncate(40), the same width as the varchar(40) cast, and is bound as @stepname
                // although the column it fills is description.
                ParameterBinding[] parameterBindings = new ParameterBinding[]
                {        
                    new ParameterBindingInteger((Int16)stepSetId, "@stepsetid"),
                    new ParameterBindingString(stepSetIdName.Truncate(40), "@stepname"), 
                };

                string liteQuery = string.Format("merge into {0} n using (values (cast( @stepsetid as smallint),cast(@stepname as varchar(40))))t(stepsetid,description) on t.stepsetid=n.stepsetid when matched then update set description = t.description when not matched then insert values (t.stepsetid,t.description);", tables.StepSetIdToNameTableName);
                // _QueryRef is set by StartNonQuery and cleared by either callback, so a Cancel
                // after completion does nothing.
                cynotor.ng.dbsV2.query.StartNonQuery(databaseObject, this, clientReference, out _QueryRef, liteQuery, parameterBindings);
            }
        }
        #region Public members

        public Int32 RowsAffected { get; private set; }
        public UInt16 StepSetIdUpdated { get; private set; }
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
                // Unlike the insert queries, errors here get no duplicate-key special case, since
                // the MERGE already updates an existing row.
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

                RowsAffected = rowsAffected;

                if (_ItfResult != null)
                {
                    _ItfResult.IQueryResult_Ok(this, clientReferenceQuery);
                }
            }
        }
        #endregion
    }

}
