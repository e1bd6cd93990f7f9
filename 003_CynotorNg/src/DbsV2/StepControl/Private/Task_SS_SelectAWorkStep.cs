/*
 * Fetches one work step inside a ReadCommitted transaction and finishes it before reporting to the
 * owner. Where the step came from decides whether up to two follow-up queries run first. Start
 * opens the transaction and passes its handle to the select as both connection and client
 * reference, so the select callbacks receive the transaction as clientReference. After that the
 * SelectedWorkSet itself travels as client reference through the substep queries. Success hands it
 * to the owner with the transaction still open, and every error path rolls the transaction back
 * before reporting a failure.
 */
using System;
using System.Collections.Generic;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    class Task_SS_SelectAWorkStep : IQuery_SS_SelectWork, IQuery_SelectReturnValuesFromSubSteps, IQuery_SelectStateFromSubStep, IDeleteSubStep
    {
        ITask_SelectAWorkStep _Itf;
        object _ClientReference;
        object _PoolOrMirrorObject;
        StepControlTables _StepControlTables;
        List<HandlerInstance> _Handlers;
        /// <summary>
        /// Start checks this flag, and every callback that ends a request with a success or failure
        /// reply resets it to false.
        /// </summary>
        bool _InUse;
        Query_SS_SelectWork _QuerySelectWork;
        Query_SelectReturnValuesFromSubStep _QueryReturnValuesFromSubStep;
        Query_SelectStateFromSubStep _QuerySelectStateFromSubStep;
        Query_DeleteSubStep _QueryDeleteSubStep;

        /// <summary>
        /// The three follow-up query objects are created once and reused for every request, while
        /// the select query is created fresh on each Start.
        /// </summary>
        public Task_SS_SelectAWorkStep(ITask_SelectAWorkStep interfaceSelectAWorkStep, object clientReference, object poolOrMirrorReference, StepControlTables stepControlTables)
        {
            _Itf = interfaceSelectAWorkStep;
            _ClientReference = clientReference;
            _PoolOrMirrorObject = poolOrMirrorReference;
            _StepControlTables = stepControlTables;
            _QueryReturnValuesFromSubStep = new Query_SelectReturnValuesFromSubStep();
            _QuerySelectStateFromSubStep = new Query_SelectStateFromSubStep();
            _QueryDeleteSubStep = new Query_DeleteSubStep();
        }
        public void Start(IEnumerable<HandlerInstance> handlersToUse)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControlGetWork, this))
            {
                if (_InUse)
                {
                    cynotor.ng.guard.SendMailToProgrammer("Start was called twice before an actual result was returned, statemachine error");
                    return;
                }
                // Copies the handlers, so later changes to the caller's sequence do not affect the
                // running query.
                _Handlers = new List<HandlerInstance>(handlersToUse);
                Object xtr;
                // The new transaction handle is used both as the query's connection object and as
                // its client reference, which is why the select callbacks treat clientReference as
                // the transaction.
                cynotor.ng.dbsV2.transaction.Start(_PoolOrMirrorObject, _ClientReference, out xtr, System.Data.IsolationLevel.ReadCommitted);
                _QuerySelectWork = new Query_SS_SelectWork();
                _QuerySelectWork.Start(this, xtr, xtr, _StepControlTables, _Handlers);
            }
        }

        #region IQuery_SS_SelectWork
        void IQuery_SS_SelectWork.IQuery_SS_SelectWork_Success(object systemReferenceQuery, object clientReference, SelectedWorkSet workset)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControlGetWork, this))
            {
                // Keeps the open transaction on the work set, so the later callbacks can roll it
                // back and the owner receives it with the step.
                workset.Transaction = clientReference;
                // Sequence is raised by one before the step is passed on; for example, a row read
                // with sequence 4 goes on as 5.
                workset.Sequence++;
                switch (workset.FromSub)
                {
                    // FromSub 0 needs no follow-up query, so the work set goes to the owner at
                    // once with the transaction still open.
                    case 0: //original step, return it now
                        _InUse = false;
                        _Itf.ITask_SelectAWorkStep_Success(this, _ClientReference, workset);
                        break;
                    case 1: //From substep, restore Stepcount/state/steptype, 
                        // The work set is the client reference here, so the result callbacks cast
                        // it back from clientReference and reuse its stored transaction.
                        _QueryReturnValuesFromSubStep.Start(this, workset.Transaction, workset, _StepControlTables, workset.UtcTime, workset.Hash1, workset.Hash2, workset.StepSetId);
                        break;
                    case 2:
                        // Reads the original state kept for the substep. The Ok callback then
                        // swaps the states and deletes the substep in the same transaction.
                        _QuerySelectStateFromSubStep.Start(this, workset.Transaction, workset, _StepControlTables, workset.UtcTime, workset.Hash1, workset.Hash2, workset.StepSetId);
                        break;
                }
            }
        }
        void IQuery_SS_SelectWork.IQuery_SS_SelectWork_NoWork(object systemReferenceQuery, object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControlGetWork, this))
            {
                _InUse = false;
                // No row was found, so the transaction opened in Start is rolled back before the
                // owner gets the "No work" failure.
                cynotor.ng.dbsV2.transaction.CancelAndRollback(clientReference);
                _Itf.ITask_SelectAWorkStep_Failed(this, _ClientReference, "No work");
            }
        }
        void IQuery_SS_SelectWork.IQuery_SS_SelectWork_Failed(object systemReferenceQuery, object clientReference, string description, string sqlState)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControlGetWork, this))
            {
                _InUse = false;
                // The query failed, so the transaction is rolled back and the owner receives the
                // query's own error description.
                cynotor.ng.dbsV2.transaction.CancelAndRollback(clientReference);
                _Itf.ITask_SelectAWorkStep_Failed(this, _ClientReference, description);
            }
        }
        #endregion

        #region IQuery_SelectReturnValuesFromSubSteps
        void IQuery_SelectReturnValuesFromSubSteps.IQuery_SelectReturnValuesFromSubSteps_Error(object systemReferenceSelectClass, object clientReference, string description)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControlGetWork, this))
            {
                // The work set still carries the transaction stored when the select succeeded, and
                // this handler rolls that transaction back.
                SelectedWorkSet workSet = clientReference as SelectedWorkSet;
                _InUse = false;
                string error = string.Format("{0} Program logic error, we should be capable of reading the state data? Error:{1}",
                    CLogTrace.Instance.Function, description);
                cynotor.ng.logtrace.Log(error);
                cynotor.ng.guard.SendMailToProgrammer(error);
                cynotor.ng.dbsV2.transaction.CancelAndRollback(workSet.Transaction);
                _Itf.ITask_SelectAWorkStep_Failed(this, _ClientReference, description);
            }
        }
        void IQuery_SelectReturnValuesFromSubSteps.IQuery_SelectReturnValuesFromSubSteps_Ok(object systemReferenceSelectClass, object clientReference, UInt16 originatingStepSetId, Int64 originatingStep)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControlGetWork, this))
            {
                SelectedWorkSet workSet = clientReference as SelectedWorkSet;
                _InUse = false;
                // Copies the calling step set and step returned for the substep onto the work set,
                // so the owner receives them along with the step.
                workSet.CallingStepId = originatingStepSetId;
                workSet.CallingStep = originatingStep;
                _Itf.ITask_SelectAWorkStep_Success(this, _ClientReference, workSet);
            }
        }
        #endregion

        #region IQuery_SelectStateFromSubStep
        void IQuery_SelectStateFromSubStep.IQuery_SelectStateFromSubStep_Error(object systemReferenceSelectClass, object clientReference, string description)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                SelectedWorkSet workSet = clientReference as SelectedWorkSet;
                _InUse = false;
                string error = string.Format("{0} Program logic error, we should be capable of reading the state data? Error:{1}",
                    CLogTrace.Instance.Function, description);
                cynotor.ng.logtrace.Log(error);
                cynotor.ng.guard.SendMailToProgrammer(error);
                cynotor.ng.dbsV2.transaction.CancelAndRollback(workSet.Transaction);
                // Only this error path also clears the handle on the work set after rolling back.
                workSet.Transaction = null;
                _Itf.ITask_SelectAWorkStep_Failed(this, _ClientReference, description);
            }
        }
        void IQuery_SelectStateFromSubStep.IQuery_SelectStateFromSubStep_Ok(object systemReferenceSelectClass, object clientReference, byte[] OriginalState)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                SelectedWorkSet workSet = clientReference as SelectedWorkSet;
                // The state read with the work row becomes SubState, and the original state
                // returned by the query becomes State.
                workSet.SubState = workSet.State;
                workSet.State = OriginalState;
                // This query takes the transaction first and the callback target second, the
                // reverse of the other query calls. The delete runs in the step's transaction, so
                // a later rollback by the owner undoes it as well.
                _QueryDeleteSubStep.Start(workSet.Transaction, this, workSet, _StepControlTables, workSet.UtcTime, workSet.Hash1, workSet.Hash2, workSet.StepSetId);
            }
        }
        #endregion

        #region IDeleteSubStep
        void IDeleteSubStep.IDeleteSubStep_Error(object systemReference, object clientReference, string description)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                SelectedWorkSet workSet = clientReference as SelectedWorkSet;
                _InUse = false;
                string error = string.Format("{0} Program logic error, we should be capable of deleting the substep? Error:{1}",
                    CLogTrace.Instance.Function, description);
                cynotor.ng.logtrace.Log(error);
                cynotor.ng.guard.SendMailToProgrammer(error);
                cynotor.ng.dbsV2.transaction.CancelAndRollback(workSet.Transaction);
                _Itf.ITask_SelectAWorkStep_Failed(this, _ClientReference, description);
            }
        }
        void IDeleteSubStep.IDeleteSubStep_Ok(object systemReference, object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                SelectedWorkSet workSet = clientReference as SelectedWorkSet;
                // Last stop for FromSub 2: the owner gets the work set with swapped states and the
                // uncommitted substep delete still in its open transaction.
                _InUse = false;
                _Itf.ITask_SelectAWorkStep_Success(this, _ClientReference, workSet);
            }
        }
        #endregion
    }
}
