/*
 * Guards a step by writing a marker row into the crashed-step table before work starts and
 * deleting it when the work ends. Start stores the step keys, the tables, the connection reference
 * and the client reference, then runs an insert query with this object as its callback. Each
 * insert outcome becomes one of two start notifications. A duplicate insert means a row for the
 * same step already exists, which is reported as a crash entry found. RemoveProtection must follow
 * Start because it reuses the stored keys, and both outcomes of its delete end in the same
 * completed notification carrying the commit flag.
 */
using System;
using Cynotor.Ng.DbsV2.StepControl.Private;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.DbsV2.StepControl.Step.Private
{
    /// <summary>
    /// Inserts or deletes into crashprotection table
    /// </summary>
    class StepControlCrashProtection : IQuery_InsertIntoCrashProtection, IQuery_DeleteFromCrashProtection
    {
        /// <summary>
        /// Start callback that receives the found or not-found notification from the insert
        /// callbacks.
        /// </summary>
        private IStepControlCrashProtectionStart _ItfStart;
        private IStepControlCrashProtectionEnd _ItfEnd;
        /// <summary>
        /// Stored by RemoveProtection and handed back unchanged by the delete callbacks, so the
        /// caller decides whether to commit after the marker is removed.
        /// </summary>
        private Boolean _CommitWanted;
        /// <summary>
        /// Only one query is held at a time, because RemoveProtection drops the insert query before
        /// it creates the delete query.
        /// </summary>
        private Query_InsertIntoCrashProtection _InsertQuery;
        private Query_DeleteFromCrashProtection _DeleteQuery;
        private Object _ClientReference;
        private UInt16 _StepSetId;
        private Int64 _Hash1;
        private Int64 _Hash2;
        private Int64 _Step;
        private StepControlTables _StepControlTables;
        /// <summary>
        /// Pool or mirror reference given to both queries, so the insert and the delete run against
        /// the same object.
        /// </summary>
        private Object _SystemReferencePoolOrMirror;

        public void Start(IStepControlCrashProtectionStart interfaceStepControlCrashProtection, Object clientReference, 
                Object systemReferencePoolOrMirror, StepControlTables stepControlTables, UInt16 stepSetId, Int64 hash1, Int64 hash2, Int64 step)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _ClientReference = clientReference;
                _ItfStart = interfaceStepControlCrashProtection;
                _StepSetId = stepSetId;
                _Hash1 = hash1;
                _Hash2 = hash2;
                _Step = step;
                _StepControlTables = stepControlTables;
                _SystemReferencePoolOrMirror = systemReferencePoolOrMirror;
                CLogTrace.Instance.FwTrace(Activity.StepControl, "Insert crashentry Id:{0} Hash1:{1} Hash2:{2} Step:{3}", _StepSetId, _Hash1, _Hash2, _Step);
                _InsertQuery = new Query_InsertIntoCrashProtection();
                // This object is passed both as the result interface and as the insert query's
                // client reference. The caller's own reference stays in _ClientReference and is
                // returned with every notification.
                _InsertQuery.Start(this, this, systemReferencePoolOrMirror, stepControlTables, _StepSetId, _Hash1, _Hash2, step);
            }
        }

        /// <summary>
        /// Must be called after Start, since the keys, tables and references it uses are set only
        /// there.
        /// </summary>
        public void RemoveProtection(IStepControlCrashProtectionEnd itfEnd, Boolean commitWork)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _ItfEnd = itfEnd;
                _CommitWanted = commitWork;
                CLogTrace.Instance.FwTrace(Activity.StepControl, "Delete crashentry StepSetId:{0} Hash1:{1} Hash2:{2} Step:{3}", _StepSetId, _Hash1, _Hash2, _Step);
                _InsertQuery = null;
                _DeleteQuery = new Query_DeleteFromCrashProtection();
                // Unlike the insert, the delete receives the caller's client reference directly.
                _DeleteQuery.Start(this, _ClientReference, _SystemReferencePoolOrMirror, _StepControlTables, 
                    _StepSetId, _Hash1, _Hash2, _Step);
            }
        }

        /// <summary>
        /// A successful insert means no marker existed for this step, so the caller goes ahead as
        /// if no crash entry was found.
        /// </summary>
        void IQuery_InsertIntoCrashProtection.IQuery_CrashProtection_Success(object systemReferenceQuery, object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                CLogTrace.Instance.FwTrace(Activity.StepControl, "Insert crashentry success StepSetId:{0} Hash1:{1} Hash2:{2}", _StepSetId, _Hash1, _Hash2);
                if (_ItfStart != null)
                    _ItfStart.IStepControlCrashProtectionStart_NoCrashEntryFound(this, _ClientReference);
            }
        }
     
        /// <summary>
        /// The key is already in the crash table, meaning a marker for this step from an earlier
        /// attempt is still present.
        /// </summary>
        void IQuery_InsertIntoCrashProtection.IQuery_CrashProtection_Duplicate(object systemReferenceQuery, object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                CLogTrace.Instance.FwTrace(Activity.StepControl, "Insert crashentry duplicate Id:{0} Hash1:{1} Hash2:{2}", _StepSetId, _Hash1, _Hash2);
                if (_ItfStart != null)
                    _ItfStart.IStepControlCrashProtectionStart_WithCrashEntryFound(this, _ClientReference);
            }
        }

        /// <summary>
        /// A failed insert is mailed and then treated as no crash entry found, so the step still
        /// goes ahead without a confirmed marker.
        /// </summary>
        void IQuery_InsertIntoCrashProtection.IQuery_CrashProtection_Failed(object systemReferenceQuery, object clientReference, string description, string sqlState)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                cynotor.ng.guard.SendMailToProgrammer("Received a query error on inserting the selected work Stepsetid:{0} Hash1:{1} Hash2:{2} into table:{3} Error:{4}", 
                    _StepSetId, _Hash1, _Hash2, _StepControlTables.CrashedStepTableName, description);
                if (_ItfStart != null)
                    _ItfStart.IStepControlCrashProtectionStart_NoCrashEntryFound(this, _ClientReference);
            }
        }

        void IQuery_DeleteFromCrashProtection.IQuery_DeleteFromCrashProtection_Success(object systemReferenceQuery, object clientReference)
        {
            CLogTrace.Instance.FwTrace(Activity.StepControl, "Delete crashentry success Id:{0} Hash1:{1} Hash2:{2}", _StepSetId, _Hash1, _Hash2);
            if (_ItfEnd != null)
                _ItfEnd.IStepControlCrashProtectionEnd_Completed(this, _ClientReference, _CommitWanted);
        }

        /// <summary>
        /// A failed delete is mailed but still reported as completed with the stored commit flag,
        /// so the caller's flow continues even though the marker row may remain.
        /// </summary>
        void IQuery_DeleteFromCrashProtection.IQuery_DeleteFromCrashProtection_Failed(object systemReferenceQuery, object clientReference, string description, string sqlState)
        {
            cynotor.ng.guard.SendMailToProgrammer("Stepcontrol had a problem with deleting an entry out of the table:{0} reason:{1}", _StepControlTables.CrashedStepTableName, description);
            if (_ItfEnd != null)
                _ItfEnd.IStepControlCrashProtectionEnd_Completed(this, _ClientReference, _CommitWanted);
        }
    }
}
