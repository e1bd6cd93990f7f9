/*
 * Leaves the current step for a substep and stores the step to resume at afterwards, using three
 * queries chained on one transaction object. Start hashes the resume step name, takes the substep
 * hash as given, queues one SynchronizeJob for each name, and then runs QuerySetNextStep with the
 * substep state. Its success starts QueryInsertHistory, whose success starts Query_InsertSubStep
 * with the resume set id, hash and state; that success reports ITaskStopAndCommit_Ok. The
 * callbacks choose the next stage by the sender's type, and every query receives the same
 * _UtcTimestamp. A failure at any stage is mailed and reported through ITaskStopAndCommit_Error.
 */
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.DbsV2.StepControl.Private;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using Cynotor.Ng.DbsV2.ConnectionPool.Transaction;
using System;

namespace Cynotor.Ng.DbsV2.StepControl.Step.Private
{
    internal class Task_StopCommitAndStartSubStep : Cynotor.Ng.DbsV2.StepControl.Private.IQueryResult
    {
        private ITaskStopAndCommit _InterfaceTask;
        private IStep _InterfaceStep;
        private object _ClientReference;

        private object _SystemReferenceTransaction;

        private StepControlTables _StepControlTables;
        private Int64 _Hash1;
        private Int64 _Hash2;
        private UInt16 _ResumeStepSetId;
        private Int64 _ResumeStepHashed;
        private UInt16 _SubStepSetId;
        private Int64 _SubStepHashed;
        private UInt16 _CurrentStepSetId;
        private Int64 _CurrentStepHashed;
        private Int64 _UserInfo;
        /// <summary>
        /// This state is handed to Query_InsertSubStep with the resume step; the substep state goes
        /// to QuerySetNextStep instead and is not kept.
        /// </summary>
        private byte[] _ResumeStepState;
        private Int32 _Sequence;
        private DateTime _UtcTimestamp;
        private String _Comment;
        private QuerySetNextStep _QuerySetNextStep;
        private QueryInsertHistory _QueryInsertHistory;
        private Query_InsertSubStep _QueryInsertSubStep;

        public void Start(ITaskStopAndCommit interfaceTaskResult, IStep interfaceStep, object clientReference, object systemReferenceTransaction,
            StepControlTables stepControlTables, Int32 sequence, Int64 hash1, Int64 hash2,
            Enum subStepSetId, Enum subStep, Int64 subStepHashed, Enum resumeStepSetId, Enum resumeStep, UInt16 currentStepSetId, Int64 currentStepHashed, Int64 userInfo, byte[] resumeState, byte[] substepState,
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

                _ResumeStepSetId = Convert.ToUInt16(resumeStepSetId);
                // The resume step is hashed from its enum member name, which CreateStepHash
                // lower-cases, so a member Finish is hashed as finish, plus the machine name when
                // machine-exclusive steps are on.
                _ResumeStepHashed = HandlerInstance.CreateStepHash(resumeStep.ToString(), useMachineExclusiveSteps);

                _CurrentStepSetId = currentStepSetId;
                _CurrentStepHashed = currentStepHashed;

                _SubStepSetId = Convert.ToUInt16(subStepSetId);
                // Not recomputed from subStep: the synchronize job below pairs this given hash
                // with subStep.ToString(), so the caller must pass the hash of that name under the
                // same machine-exclusive setting.
                _SubStepHashed = subStepHashed;

                _UserInfo = userInfo;
                _Sequence = sequence;

                _ResumeStepState = resumeState;

                // Taken once and shared by all three queries, so they receive an identical
                // timestamp.
                _UtcTimestamp = DateTime.UtcNow;

                // A null comment becomes an empty string before it reaches the history insert.
                _Comment = comment ?? (_Comment = "");

                var synchronizeJobForSubStep = new SynchronizeJob(subStepSetId);
                synchronizeJobForSubStep.AddStepNameJob(new StepNameJob(_SubStepHashed, subStep.ToString()));

                var synchronizeJobForResumeStep = new SynchronizeJob(resumeStepSetId);
                synchronizeJobForResumeStep.AddStepNameJob(new StepNameJob(_ResumeStepHashed, resumeStep.ToString()));

                // Both name pairings are queued before any query starts, one for each step set
                // involved.
                _InterfaceStep.IStep_AddSynchronizeJob(synchronizeJobForSubStep);
                _InterfaceStep.IStep_AddSynchronizeJob(synchronizeJobForResumeStep);


                _QuerySetNextStep = new QuerySetNextStep();
                // The resume step is not touched here; it is written only in the third stage,
                // after history succeeds.
                _QuerySetNextStep.Start(systemReferenceTransaction, this, null, _StepControlTables, _UtcTimestamp, _CurrentStepSetId, _SubStepHashed, _SubStepSetId, _Hash1, _Hash2, _UserInfo, _Sequence, StepType.ExecutingSubStep, substepState);
            }
        }

        #region IQueryResult Members

        void IQueryResult.IQueryResult_Ok(object systemReferenceQuery, object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {

                if (systemReferenceQuery is QuerySetNextStep)
                {
                    ///we are done with substepsetid. we select the resumeSubStep. we insert it into history and execute we resume             
                    _QuerySetNextStep = null;

                    _QueryInsertHistory = new QueryInsertHistory();
                    ///**IMPORTANT 1*/ substep needs cleanup. thats task of resume substep
                    ///originating stepsetid is CurrentStepSetid
                    _QueryInsertHistory.Start(_SystemReferenceTransaction, this, null, _CurrentStepSetId, _CurrentStepHashed, _SubStepSetId, _SubStepHashed, _StepControlTables, _UtcTimestamp, _Hash1, _Hash2, _Sequence, _UserInfo, _Comment);

                    return;
                }
                else if (systemReferenceQuery is QueryInsertHistory)
                {
                    // Stage three inserts the resume step with this task as both receiver and
                    // client reference, carrying the shared timestamp and the resume state.
                    _QueryInsertHistory = null;
                    _QueryInsertSubStep = new Query_InsertSubStep();
                    _QueryInsertSubStep.Start(_SystemReferenceTransaction, this, this, _StepControlTables, _UtcTimestamp, _Hash1, _Hash2, _ResumeStepSetId, _ResumeStepHashed, _ResumeStepState);
                    return;
                }
                else if (systemReferenceQuery is Query_InsertSubStep)
                {
                    _QueryInsertSubStep = null;
                    // The caller hears Ok only once all three queries have succeeded.
                    _InterfaceTask.ITaskStopAndCommit_Ok(this, _ClientReference);

                    return;
                }
                else
                {
                    // An unknown sender is mailed as an illegal flow, and the task gets no result.
                    cynotor.ng.guard.SendMailToProgrammer("In function {0} an illegal flow was detected", CLogTrace.Instance.Function);
                }
            }
        }

        void IQueryResult.IQueryResult_Error(object systemReferenceQuery, object clientReference, String errorDescription, String sqlState)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                // Whichever stage failed, including an unknown sender, the task receives one Error
                // with the database's description, and later stages are never started.
                if (systemReferenceQuery is QuerySetNextStep)
                {
                    _QuerySetNextStep = null;
                    cynotor.ng.guard.SendMailToProgrammer("StepControlFlowProblem in function {0} QuerySetNextStep resulted in error:{1}", CLogTrace.Instance.Function, errorDescription);
                }
                if (systemReferenceQuery is QueryInsertHistory)
                {
                    _QueryInsertHistory = null;
                    cynotor.ng.guard.SendMailToProgrammer("StepControlFlowProblem in function {0} QueryInsertHistory resulted in error:{1}", CLogTrace.Instance.Function, errorDescription);
                }
                if (systemReferenceQuery is Query_InsertSubStep)
                {
                    _QueryInsertSubStep = null;
                    cynotor.ng.guard.SendMailToProgrammer("StepControlFlowProblem in function {0} QueryInsertSubStep resulted in error:{1}", CLogTrace.Instance.Function, errorDescription);
                }

                _InterfaceTask.ITaskStopAndCommit_Error(this, _ClientReference, errorDescription);
            }
        }
        #endregion


    }
}
