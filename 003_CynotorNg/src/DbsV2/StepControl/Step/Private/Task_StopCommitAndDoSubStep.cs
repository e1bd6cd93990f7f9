/*
 * Moves a running step on to its next substep on the given transaction object by chaining two
 * queries. Start hashes the next substep name, queues a SynchronizeJob under the current step set
 * that pairs that hash with the name, and then launches QuerySetNextStep. Its success starts
 * QueryInsertHistory, and that success reports ITaskStopCommitAndDoSubStep_Ok. The callbacks pick
 * the stage by the type of the sender object. An error at either stage is mailed to the programmer
 * and reported as ITaskStopCommitAndDoSubStep_Error.
 */
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.DbsV2.StepControl.Private;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using Cynotor.Ng.DbsV2.ConnectionPool.Transaction;
using System;

namespace Cynotor.Ng.DbsV2.StepControl.Step.Private
{
    internal class Task_StopCommitAndDoSubStep : Cynotor.Ng.DbsV2.StepControl.Private.IQueryResult
    {
        private ITaskStopCommitAndDoSubStep _InterfaceTask;
        private IStep _InterfaceStep;
        private object _ClientReference;

        private object _SystemReferenceTransaction;

        private StepControlTables _StepControlTables;
        private Int64 _Hash1;
        private Int64 _Hash2;
        /// <summary>
        /// Passed as the target set to QuerySetNextStep and as both the from and the to set in
        /// history, so the next substep stays in the current step set.
        /// </summary>
        private UInt16 _CurrentSubStepSetId;
        private UInt16 _OriginatingSubStepSetId;
        private Int64 _CurrentSubStepHashed;
        private Int64 _NextSubStepHashed;
        private Int64 _UserInfo;
        private String _Comment;
        private Int32 _Sequence;
        private DateTime _UtcTimestamp;
        private QuerySetNextStep _QuerySetNextStep;
        private QueryInsertHistory _QueryInsertHistory;

        public void Start(ITaskStopCommitAndDoSubStep interfaceTaskResult, IStep interfaceStep, object clientReference, object systemReferenceTransaction,
            StepControlTables stepControlTables, DateTime subStepTimeStamp, Int32 sequence, Int64 hash1, Int64 hash2,
            Enum currentStepSetId, Int64 currentStepHashed, String nextSubStepString, UInt16 originatingStepSetId, Int64 userInfo, byte[] currentState,
            bool useMachineExclusiveSteps, String comment)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                ///store client data.  _UtcTimestamp which is different after update trigger fires.  
                _InterfaceTask = interfaceTaskResult;

                _InterfaceStep = interfaceStep;

                _ClientReference = clientReference;

                _SystemReferenceTransaction = systemReferenceTransaction;

                _StepControlTables = stepControlTables;

                _Hash1 = hash1;

                _Hash2 = hash2;

                _CurrentSubStepSetId = Convert.ToUInt16(currentStepSetId);
                _OriginatingSubStepSetId = originatingStepSetId;
                _CurrentSubStepHashed = currentStepHashed;

                // The next substep is given by name and hashed here the same way handlers hash
                // theirs. A handler registered for that name with the same machine-exclusive
                // setting therefore holds the same hash.
                _NextSubStepHashed = HandlerInstance.CreateStepHash(nextSubStepString, useMachineExclusiveSteps);

                _UserInfo = userInfo;

                _Comment = comment;

                _Sequence = sequence;

                // History is stamped with this UtcNow value, while QuerySetNextStep receives the
                // caller's subStepTimeStamp.
                _UtcTimestamp = DateTime.UtcNow;

                var synchronizeJobForSubStep = new SynchronizeJob(currentStepSetId);
                synchronizeJobForSubStep.AddStepNameJob(new StepNameJob(_NextSubStepHashed, nextSubStepString));

                _InterfaceStep.IStep_AddSynchronizeJob(synchronizeJobForSubStep);

                _QuerySetNextStep = new QuerySetNextStep();
                // A null client reference is passed because the callbacks ignore it and dispatch
                // on the sender's type instead.
                _QuerySetNextStep.Start(systemReferenceTransaction, this, null, _StepControlTables, subStepTimeStamp, _OriginatingSubStepSetId, _NextSubStepHashed, _CurrentSubStepSetId, _Hash1, _Hash2, _UserInfo, _Sequence, StepType.ExecutingSubStep, currentState);
            }
        }

        #region IQueryResult Members

        void IQueryResult.IQueryResult_Ok(object systemReferenceQuery, object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                // After QuerySetNextStep succeeds, the history insert runs on the same transaction
                // object; the task is signalled only after both queries succeed.
                if (systemReferenceQuery is QuerySetNextStep)
                {
                    _QuerySetNextStep = null;
                    _QueryInsertHistory = new QueryInsertHistory();
                    _QueryInsertHistory.Start(_SystemReferenceTransaction, this, null, _CurrentSubStepSetId, _CurrentSubStepHashed, _CurrentSubStepSetId, _NextSubStepHashed, _StepControlTables, _UtcTimestamp, _Hash1, _Hash2, _Sequence, _UserInfo, _Comment);

                    return;
                }
                else if (systemReferenceQuery is QueryInsertHistory)
                {
                    _InterfaceTask.ITaskStopCommitAndDoSubStep_Ok(this, _ClientReference);

                    return;
                }
                else
                {
                    // A sender of any other type is mailed as an illegal flow, and the task
                    // receives neither Ok nor Error.
                    cynotor.ng.guard.SendMailToProgrammer("In function {0} an illegal flow was detected", CLogTrace.Instance.Function);
                }
            }
        }

        void IQueryResult.IQueryResult_Error(object systemReferenceQuery, object clientReference, String errorDescription, string sqlState)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                if (systemReferenceQuery is QuerySetNextStep)
                {
                    _QuerySetNextStep = null;
                    cynotor.ng.guard.SendMailToProgrammer("StepControlFlowProblem in function {0} QuerySetNextStep resulted in error:{1}", CLogTrace.Instance.Function, errorDescription);
                }
                else if (systemReferenceQuery is QueryInsertHistory)
                {
                    cynotor.ng.guard.SendMailToProgrammer("StepControlFlowProblem in function {0} QueryInsertHistory resulted in error:{1}", CLogTrace.Instance.Function, errorDescription);
                    _QueryInsertHistory = null;
                }

                // Reached for every failing sender, including unexpected types, so the caller gets
                // one Error per failure.
                _InterfaceTask.ITaskStopCommitAndDoSubStep_Error(this, _ClientReference, errorDescription);
            }
        }
        #endregion
    }
}
