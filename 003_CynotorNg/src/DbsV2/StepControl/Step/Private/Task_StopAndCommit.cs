/*
 * Moves a step instance to its next step within the same step set and records the move, using a
 * two-query chain on one transaction. Start stores its inputs in fields, takes one UTC time,
 * queues a SynchronizeJob naming the next step on the IStep, and then starts QuerySetNextStep with
 * this object as the result receiver. When QuerySetNextStep succeeds, IQueryResult_Ok starts
 * QueryInsertHistory, and when that succeeds it reports ITaskStopAndCommit_Ok. An error from
 * either query is mailed to the programmer and passed on to ITaskStopAndCommit_Error. Each query
 * field holds the query that is running and is set to null when its result arrives.
 */
#region Using
using System;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Configuration;
using Cynotor.Ng.DbsV2.StepControl.Private;
#endregion

namespace Cynotor.Ng.DbsV2.StepControl.Step.Private
{
    ////////////////////////////////////////////////////////////////////////////
    internal class Task_StopAndCommit : IQueryResult
    {

        ////////////////////////////////////////////////////////////////////////4
        #region Field(s)

        private ITaskStopAndCommit _InterfaceTask;
        /// <summary>
        /// Used only in Start, to queue the synchronize job.
        /// </summary>
        private IStep _InterfaceStep;
        /// <summary>
        /// The caller's reference, kept so it can be handed back on the final Ok or Error callback;
        /// the queries themselves are started with null in its place.
        /// </summary>
        private object _ClientReference;
        /// <summary>
        /// The transaction handle shared by both queries, so the step update and the history insert
        /// run on the same transaction object.
        /// </summary>
        private object _SystemReferenceTransaction;
        private StepControlTables _StepControlTables;
        private long _Hash1;
        private long _Hash2;
        /// <summary>
        /// The step set id, narrowed from the enum passed to Start. The history insert gets it as
        /// both its first and its second set id.
        /// </summary>
        private UInt16 _CurrentStepSetId;
        private long _CurrentStepHashed;
        private long _NextStepHashed;
        private long _UserInfo;
        private string _Comment;
        private int _Sequence;
        /// <summary>
        /// Taken once in Start, so the step update and the history row carry the same time value.
        /// </summary>
        private DateTime _UtcTimestamp;
        private QuerySetNextStep _QuerySetNextStep;
        private QueryInsertHistory _QueryInsertHistory;

        #endregion

        ////////////////////////////////////////////////////////////////////////4
        #region Public methods

        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// that result will be send to interfaceTaskResult
        /// </summary>
        public void Start(ITaskStopAndCommit interfaceTaskResult,
                          IStep interfaceStep,
                          object clientReference,
                          object systemReferenceTransaction,
                          StepControlTables stepControlTables,
                          int sequence,
                          long hash1,
                          long hash2,
                          System.Enum currentStepSetId,
                          long currentStepHashed,
                          string nextStep,
                          long nextStepHashed,
                          long userInfo,
                          byte[] userState,
                          bool useMachineExclusieveSteps,
                          string comment)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _InterfaceTask = interfaceTaskResult;
                _InterfaceStep = interfaceStep;
                _ClientReference = clientReference;
                _SystemReferenceTransaction = systemReferenceTransaction;
                _StepControlTables = stepControlTables;
                _Hash1 = hash1;
                _Hash2 = hash2;
                // Convert.ToUInt16 on an enum converts its underlying value; a member with value 3
                // becomes 3. A value below 0 or above 65535 throws OverflowException before any
                // query runs.
                _CurrentStepSetId = Convert.ToUInt16(currentStepSetId);
                _CurrentStepHashed = currentStepHashed;
                _NextStepHashed = nextStepHashed;
                _UserInfo = userInfo;
                // Stored as given, so a null comment reaches the history insert as null.
                _Comment = comment;
                _Sequence = sequence;

                _UtcTimestamp = DateTime.UtcNow;

                // Pairs the next step's hash with its readable name and queues it on the step
                // before any query starts. Nothing in the error path removes it again.
                SynchronizeJob synchronizeJob = new SynchronizeJob(currentStepSetId);
                synchronizeJob.AddStepNameJob(new StepNameJob(_NextStepHashed, nextStep));

                _InterfaceStep.IStep_AddSynchronizeJob(synchronizeJob);

                _QuerySetNextStep = new QuerySetNextStep();
                // Null is passed as the query's client reference because the task keeps
                // _ClientReference itself. StepType.Normal and userState go only to this query and
                // not to the history insert.
                _QuerySetNextStep.Start(systemReferenceTransaction,
                                        this,
                                        null,
                                        _StepControlTables,
                                        _UtcTimestamp,
                                        _CurrentStepSetId,
                                        _NextStepHashed,
                                        0,
                                        _Hash1,
                                        _Hash2,
                                        _UserInfo,
                                        _Sequence,
                                        StepType.Normal,
                                        userState);

            }
        }

        #endregion

        ////////////////////////////////////////////////////////////////////////4
        #region IQueryResult

        void IQueryResult.IQueryResult_Ok(object systemReferenceQuery, object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                // The type of the finished query decides the next stage. Each matching branch
                // returns, so a match never falls through to the illegal-flow mail.
                if (systemReferenceQuery is QuerySetNextStep)
                {
                    _QuerySetNextStep = null;
                    // Records the transition from _CurrentStepHashed to _NextStepHashed.
                    // _CurrentStepSetId is passed in both set positions because this task stays
                    // inside one step set.
                    _QueryInsertHistory = new QueryInsertHistory();
                    _QueryInsertHistory.Start(_SystemReferenceTransaction, 
                                              this,
                                              null,
                                              _CurrentStepSetId,
                                              _CurrentStepHashed,
                                              _CurrentStepSetId,
                                              _NextStepHashed,
                                              _StepControlTables,
                                              _UtcTimestamp,
                                              _Hash1,
                                              _Hash2,
                                              _Sequence,
                                              _UserInfo,
                                              _Comment);
                    return;
                }

                if (systemReferenceQuery is QueryInsertHistory)
                {
                    _QueryInsertHistory = null;
                    _InterfaceTask.ITaskStopAndCommit_Ok(this, _ClientReference);
                    return;
                }

                // Reached only for a query type this task never starts. The programmer is mailed,
                // and neither Ok nor Error is sent to _InterfaceTask.
                cynotor.ng.guard.SendMailToProgrammer("In function {0} an illegal flow was detected",
                                           CLogTrace.Instance.Function);
            }
        }

        void IQueryResult.IQueryResult_Error(object systemReferenceQuery, 
                                             object clientReference,
                                             string errorDescription,
                                             string sqlState)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                // The two checks are separate ifs; each mails the programmer and clears its own
                // field. The error then goes to _InterfaceTask for any query type, unlike in
                // IQueryResult_Ok, and no further query is started.
                if (systemReferenceQuery is QuerySetNextStep)
                {
                    cynotor.ng.guard.SendMailToProgrammer("StepControlFlowProblem in function {0} QuerySetNextStep resulted in error:{1}", 
                                               CLogTrace.Instance.Function, 
                                               errorDescription);
                    _QuerySetNextStep = null;
                }

                if (systemReferenceQuery is QueryInsertHistory)
                {
                    cynotor.ng.guard.SendMailToProgrammer("StepControlFlowProblem in function {0} QueryInsertHistory resulted in error:{1}", 
                                               CLogTrace.Instance.Function, 
                                               errorDescription);
                    _QueryInsertHistory = null;
                }

                _InterfaceTask.ITaskStopAndCommit_Error(this, _ClientReference, errorDescription);
            }
        }

        #endregion
    }
}
