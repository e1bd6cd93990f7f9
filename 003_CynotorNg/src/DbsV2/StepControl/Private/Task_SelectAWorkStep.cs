/*
 * Selects a batch of candidate work steps, then claims them one at a time until one succeeds or
 * the batch runs out. Start runs the select on the pool; results are queued, and DoWork takes the
 * next candidate, opens its own ReadCommitted transaction and runs an update on it. The update
 * result decides whether the step is returned at once or first goes through the substep queries. A
 * failure on one candidate rolls back its transaction and moves to the next, and an empty queue
 * reports "No more work". TryNext resumes from what is left without a new select.
 */
using System;
using System.Collections.Generic;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.ThreadPool;

namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    class Task_SelectAWorkStep : IQuery_SelectWork, IQuery_UpdateStep, IQuery_SelectStateFromSubStep, IQuery_SelectReturnValuesFromSubSteps, IDeleteSubStep
    {
        object _PoolOrMirrorObject;
        StepControlTables _StepControlTables;
        ITask_SelectAWorkStep _Itf;
        List<HandlerInstance> _handlers;
        /// <summary>
        /// Set by Start and cleared when a step is handed out or the search ends without one.
        /// TryNext refuses to run while it is set.
        /// </summary>
        bool _SearchActive;
        object _ClientReference;
        /// <summary>
        /// Candidates returned by the select that have not yet been tried, claimed in arrival
        /// order.
        /// </summary>
        Queue<SelectedWorkSet> _WorkQueue;
        Query_SelectWork _QuerySelectWork;
        Query_UpdateStep _QueryUpdateStep;
        Query_SelectStateFromSubStep _QuerySelectStateFromSubStep;
        Query_SelectReturnValuesFromSubStep _QueryReturnValuesFromSubStep;
        Query_DeleteSubStep _QueryDeleteSubStep;

        public Task_SelectAWorkStep(ITask_SelectAWorkStep interfaceSelectAWorkStep, object clientReference, object poolOrMirrorReference, StepControlTables stepControlTables)
        {
            _Itf = interfaceSelectAWorkStep;
            _PoolOrMirrorObject = poolOrMirrorReference;
            _StepControlTables = stepControlTables;
            _WorkQueue = new Queue<SelectedWorkSet>();
            _QuerySelectWork = new Query_SelectWork();
            _QueryUpdateStep = new Query_UpdateStep();
            _QuerySelectStateFromSubStep = new Query_SelectStateFromSubStep();
            _QueryReturnValuesFromSubStep = new Query_SelectReturnValuesFromSubStep();
            _QueryDeleteSubStep = new Query_DeleteSubStep();
            _ClientReference = clientReference;
        }
        public void Start(IEnumerable<HandlerInstance> handlersToUse, int MaxConcurrentSteps, int MaxStepsInProgress, uint instanceCount)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControlGetWork, this))
            {
                // Copies the handlers, so later changes to the caller's sequence do not reach the
                // query.
                _handlers = new List<HandlerInstance>(handlersToUse);
                _SearchActive = true;
                // The select runs on the pool with no transaction and a null client reference. The
                // limits and instance count are passed on unchanged.
                _QuerySelectWork.Start(this, _PoolOrMirrorObject, null, _StepControlTables, MaxConcurrentSteps, MaxStepsInProgress, instanceCount, _handlers);
            }
        }
        public void TryNext(List<HandlerInstance> handlersToUse)
        {
            _handlers = handlersToUse;
            if (_SearchActive)
            {
                cynotor.ng.guard.SendMailToProgrammer("Program logic error, attempt to fetch more work when already a fetch work in is in action");
                return;
            }
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                // With useThread set, an empty queue sends the "No more work" reply from a new
                // thread instead of from inside the caller's call to TryNext.
                DoWork(true);
            }
        }
        public void Cancel()
        {
            // Every query object is cancelled, so results already in progress for this task are
            // stopped before the queue is emptied.
            _QueryDeleteSubStep.Cancel();
            _QueryReturnValuesFromSubStep.Cancel();
            _QuerySelectStateFromSubStep.Cancel();
            _QuerySelectWork.Cancel();
            _QueryUpdateStep.Cancel();
            // Rolls back any transaction still held by an unclaimed work set, so none stays open
            // after cancelling.
            while (_WorkQueue.Count > 0)
            {
                SelectedWorkSet set = _WorkQueue.Dequeue();
                if (set.Transaction != null)
                    cynotor.ng.dbsV2.transaction.CancelAndRollback(set.Transaction);
            }
            _SearchActive = false;
            // Every reply to the owner checks _Itf for null first, so clearing it silences
            // callbacks that still arrive after Cancel.
            if (_Itf != null)
                _Itf = null;
        }
        void DoWork(bool useThread = false)
        {
            // With nothing left to claim, the search ends with a "No more work" failure instead of
            // a new select.
            if (_WorkQueue.Count == 0)
            {
                if (useThread)
                    cynotor.ng.threadpool.StartThread("notify no work left", NoWorkThreadNotify);
                else
                    NoWorkThreadNotify();
                return;
            }
            SelectedWorkSet workSet = _WorkQueue.Dequeue();
            // Each candidate gets its own transaction, written straight into the work set. The
            // work set is passed as both client reference and argument, and the update callbacks
            // cast it back.
            cynotor.ng.dbsV2.transaction.Start(_PoolOrMirrorObject, null, out workSet.Transaction, System.Data.IsolationLevel.ReadCommitted);
            _QueryUpdateStep.Start(this, workSet, _StepControlTables, workSet);
        }
        void NoWorkThreadNotify()
        {
            // Takes the shared synchronization lock, because this can run on a pool thread started
            // by DoWork.
            lock (cynotor.ng.synchronization)
            {
                _SearchActive = false;
                if (_Itf != null)
                    _Itf.ITask_SelectAWorkStep_Failed(this, _ClientReference, "No more work");
            }
        }

        #region IQuery_SelectWork
        void IQuery_SelectWork.IQuery_SelectWork_Success(object systemReferenceQuery, object clientReference, IEnumerable<SelectedWorkSet> result)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                // New results are added behind any candidates still queued from before.
                foreach (SelectedWorkSet setV2 in result)
                    _WorkQueue.Enqueue(setV2);
                CLogTrace.Instance.FwTrace(Activity.StepControl, "Uncommited query resulted in {0} entries", _WorkQueue.Count);
                // Called without a thread, so an empty result sends the no-work reply directly
                // inside this callback.
                DoWork();
            }
        }
        void IQuery_SelectWork.IQuery_SelectWork_NoWork(object systemReferenceQuery, object clientReference)
        {
            // The select found no rows, so the search ends and the owner gets "No work pending"
            // without any transaction being opened.
            _SearchActive = false;
            if (_Itf != null)
                _Itf.ITask_SelectAWorkStep_Failed(this, _ClientReference, "No work pending");
        }
        void IQuery_SelectWork.IQuery_SelectWork_Failed(object systemReferenceQuery, object clientReference, string description, string sqlState)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                cynotor.ng.guard.SendMailToProgrammer("Stepcontrol - Could not query for work, reason:{0}", description);
                _SearchActive = false;
                if (_Itf != null)
                    _Itf.ITask_SelectAWorkStep_Failed(this, _ClientReference, description);
            }
        }
        #endregion

        #region IQuery_UpdateStep
        void IQuery_UpdateStep.IQuery_UpdateSet_Success(object systemReferenceUpdateStep, object clientReference, UpdateStepResult result)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                SelectedWorkSet workSet = clientReference as SelectedWorkSet;
                // The update result replaces the row data read by the select, and Sequence is then
                // raised by one; for example, 4 becomes 5.
                workSet.FromSub = result.FromSub;
                workSet.Sequence = result.Sequence;
                workSet.State = result.State;
                workSet.UserInfo = result.UserInfo;
                workSet.Sequence++;
                switch (workSet.FromSub)
                {
                    // Only a step that was not called as a substep is returned right away, after
                    // clearing the busy flag so TryNext can be used again.
                    case 0: //original step, return it now
                        if (_Itf != null)
                        {
                            _SearchActive = false;
                            CLogTrace.Instance.FwTrace(Activity.StepControl, "Selected step:{0}", workSet);
                            _Itf.ITask_SelectAWorkStep_Success(this, _ClientReference, workSet);
                        }
                        break;
                    case 1: //From substep, restore Stepcount/state/steptype, 
                        // FromSub 1 fetches the caller of the substep. The work set remains the
                        // client reference for the result callbacks.
                        _QueryReturnValuesFromSubStep.Start(this, workSet.Transaction, workSet, _StepControlTables, workSet.UtcTime, workSet.Hash1, workSet.Hash2, workSet.StepSetId);
                        break;
                    case 2:
                        _QuerySelectStateFromSubStep.Start(this, workSet.Transaction, workSet, _StepControlTables, workSet.UtcTime, workSet.Hash1, workSet.Hash2, workSet.StepSetId);
                        break;
                }
            }
        }
        void IQuery_UpdateStep.IQuery_UpdateSet_Failed(object systemReferenceUpdateStep, object clientReference, string description, string sqlState)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                SelectedWorkSet workSet = clientReference as SelectedWorkSet;
                // The claim failed, so this candidate's transaction is rolled back and DoWork
                // tries the next queued candidate.
                cynotor.ng.dbsV2.transaction.CancelAndRollback(workSet.Transaction);
                DoWork();
            }
        }
        #endregion

        #region IQuery_SelectStateFromSubStep
        void IQuery_SelectStateFromSubStep.IQuery_SelectStateFromSubStep_Error(object systemReferenceSelectClass, object clientReference, string description)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                SelectedWorkSet workSet = clientReference as SelectedWorkSet;
                string error = string.Format("{0} Program logic error, we should be capable of reading the state data? Error:{1}",
                    CLogTrace.Instance.Function, description);
                cynotor.ng.logtrace.Log(error);
                cynotor.ng.guard.SendMailToProgrammer(error);
                cynotor.ng.dbsV2.transaction.CancelAndRollback(workSet.Transaction);
                // Clears the handle after the rollback, so the work set no longer refers to the
                // closed transaction.
                workSet.Transaction = null;
                // A failed state read only skips this candidate, and the search goes on with the
                // next one.
                DoWork();
            }
        }
        void IQuery_SelectStateFromSubStep.IQuery_SelectStateFromSubStep_Ok(object systemReferenceSelectClass, object clientReference, byte[] OriginalState)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                SelectedWorkSet workSet = clientReference as SelectedWorkSet;
                // Swaps the states: the state read with the work row becomes SubState, and the
                // original state from the query becomes State.
                workSet.SubState = workSet.State;
                workSet.State = OriginalState;
                // The delete runs in the candidate's own transaction, so the owner commits or
                // rolls it back together with the claim.
                _QueryDeleteSubStep.Start(workSet.Transaction, this, workSet, _StepControlTables, workSet.UtcTime, workSet.Hash1, workSet.Hash2, workSet.StepSetId);
            }
        }
        #endregion

        #region IQuery_SelectReturnValuesFromSubSteps
        void IQuery_SelectReturnValuesFromSubSteps.IQuery_SelectReturnValuesFromSubSteps_Error(object systemReferenceSelectClass, object clientReference, string description)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                SelectedWorkSet workSet = clientReference as SelectedWorkSet;
                string error = string.Format("{0} Program logic error, we should be capable of reading the state data? Error:{1}",
                    CLogTrace.Instance.Function, description);
                cynotor.ng.logtrace.Log(error);
                cynotor.ng.guard.SendMailToProgrammer(error);
                cynotor.ng.dbsV2.transaction.CancelAndRollback(workSet.Transaction);
                // As with the other follow-up errors, the candidate is dropped after its rollback
                // and the next one is tried.
                DoWork();
            }
        }
        void IQuery_SelectReturnValuesFromSubSteps.IQuery_SelectReturnValuesFromSubSteps_Ok(object systemReferenceSelectClass, object clientReference, UInt16 originatingStepSetId, Int64 originatingStep)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                SelectedWorkSet workSet = clientReference as SelectedWorkSet;
                // Copies the calling step set and step returned for the substep onto the work set
                // before the owner receives it.
                workSet.CallingStepId = originatingStepSetId;
                workSet.CallingStep = originatingStep;
                if (_Itf != null)
                {
                    _SearchActive = false;
                    CLogTrace.Instance.FwTrace(Activity.StepControl, "Selected step (returning from substep):{0}", workSet);
                    _Itf.ITask_SelectAWorkStep_Success(this, _ClientReference, workSet);
                }
            }
        }
        #endregion

        #region IDeleteSubStep
        void IDeleteSubStep.IDeleteSubStep_Error(object systemReference, object clientReference, string description)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                SelectedWorkSet workSet = clientReference as SelectedWorkSet;
                string error = string.Format("{0} Program logic error, we should be capable of deleting the substep? Error:{1}",
                    CLogTrace.Instance.Function, description);
                cynotor.ng.logtrace.Log(error);
                cynotor.ng.guard.SendMailToProgrammer(error);
                cynotor.ng.dbsV2.transaction.CancelAndRollback(workSet.Transaction);
                // A failed substep delete also rolls back the claim, and the next candidate is
                // tried.
                DoWork();
            }
        }
        void IDeleteSubStep.IDeleteSubStep_Ok(object systemReference, object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                // Success for FromSub 2: the owner gets the work set with swapped states and the
                // uncommitted delete still in its transaction.
                if (_Itf != null)
                {
                    SelectedWorkSet workSet = clientReference as SelectedWorkSet;
                    _SearchActive = false;
                    CLogTrace.Instance.FwTrace(Activity.StepControl, "Selected substep:{0}", workSet);
                    _Itf.ITask_SelectAWorkStep_Success(this, _ClientReference, workSet);
                }
            }
        }
        #endregion
    }
}
