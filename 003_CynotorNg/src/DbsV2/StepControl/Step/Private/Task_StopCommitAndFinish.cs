/*
 * Finalizes a step instance's move to its next step and records it in history, choosing the
 * finalize query by database type. Start stores its inputs, takes one UTC time, queues a
 * SynchronizeJob naming the next step on the IStep, and starts QueryFinalizeStep on DB2 or
 * Query_SS_FinalizeStep on any other DatabaseType, both with the same arguments and with this
 * object as the result receiver. Whichever of them succeeds, IQueryResult_Ok then starts the same
 * QueryInsertHistory and reports ITaskStopCommitAndFinish_Ok when it succeeds. Each failure is
 * mailed to the programmer and forwarded to ITaskStopCommitAndFinish_Error. A query field is set
 * while its query runs and set to null when its result comes in.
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
    internal class Task_StopCommitAndFinish : IQueryResult
    {

        ////////////////////////////////////////////////////////////////////////4
        #region Field(s)

        private ITaskStopCommitAndFinish _InterfaceTask;
        /// <summary>
        /// Used only in Start, to queue the synchronize job.
        /// </summary>
        private IStep _InterfaceStep;
        /// <summary>
        /// Handed back on the final callback; each query is started with null as its client
        /// reference.
        /// </summary>
        private object _ClientReference;
        private object _SystemReferenceTransaction;
        private StepControlTables _StepControlTables;
        private long _Hash1;
        private long _Hash2;
        private UInt16 _CurrentStepSetId;
        private long _CurrentStepHashed;
        /// <summary>
        /// Hash of the next step. It is paired with the step's name in the synchronize job and
        /// passed to both the finalize query and the history insert.
        /// </summary>
        private long _NextStepHashed;

        private long _UserInfo;
        /// <summary>
        /// Stored as given, null included; only the history insert uses it.
        /// </summary>
        private string _Comment;
        private int _Sequence;
        /// <summary>
        /// Shared by the finalize query and the history row, so both carry one time.
        /// </summary>
        private DateTime _UtcTimestamp;

        /// <summary>
        /// Only one of these two is started per instance, chosen by _DatabaseType in Start.
        /// </summary>
        private QueryFinalizeStep _QueryFinalizeStep;
        private Query_SS_FinalizeStep _Query_SS_FinalizeStep;
        private QueryInsertHistory _QueryInsertHistory;
        /// <summary>
        /// Decides the finalize query: DB2 gets QueryFinalizeStep, and every other value gets
        /// Query_SS_FinalizeStep.
        /// </summary>
        private Cynotor.Ng.DbsV2.ConnectionPool.DatabaseType _DatabaseType;

        #endregion

        ////////////////////////////////////////////////////////////////////////4
        #region Public methods


        public void Start(ITaskStopCommitAndFinish interfaceTaskResult,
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
                          string comment,
                          Cynotor.Ng.DbsV2.ConnectionPool.DatabaseType databaseType)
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
                // Converts the enum's underlying value; a member with value 7 becomes 7, and a
                // value outside 0 to 65535 throws OverflowException before anything is queued.
                _CurrentStepSetId = Convert.ToUInt16(currentStepSetId);
                _CurrentStepHashed = currentStepHashed;
                _NextStepHashed = nextStepHashed;
                _UserInfo = userInfo;
                _Comment = comment;
                _Sequence = sequence;
                _DatabaseType = databaseType;
                _UtcTimestamp = DateTime.UtcNow;

                // Queued on the step before the finalize query starts, and left in place if that
                // query fails.
                SynchronizeJob synchronizeJob = new SynchronizeJob(currentStepSetId);
                synchronizeJob.AddStepNameJob(new StepNameJob(_NextStepHashed, nextStep));

                _InterfaceStep.IStep_AddSynchronizeJob(synchronizeJob);

                // Both branches pass identical arguments and differ only in the query class, so a
                // change to one argument list has to be made in both.
                switch (_DatabaseType)
                {
                    case Cynotor.Ng.DbsV2.ConnectionPool.DatabaseType.DB2:
                        _QueryFinalizeStep = new QueryFinalizeStep();
                        // userState and StepType.Normal go only to the finalize query; the history
                        // insert gets neither.
                        _QueryFinalizeStep.Start(systemReferenceTransaction,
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
                        break;

                    default:
                        _Query_SS_FinalizeStep = new Query_SS_FinalizeStep();
                        _Query_SS_FinalizeStep.Start(systemReferenceTransaction,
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
                        break;
                }
            }
        }

        #endregion

        ////////////////////////////////////////////////////////////////////////4
        #region IQueryResult

        void IQueryResult.IQueryResult_Ok(object systemReferenceQuery, object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                // DB2 path done: writes history from _CurrentStepHashed to _NextStepHashed, with
                // _CurrentStepSetId in both set positions.
                if (systemReferenceQuery is QueryFinalizeStep)
                {
                    _QueryFinalizeStep = null;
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

                // Non-DB2 path done: this history insert is identical to the DB2 branch, so the
                // outcome reported to the caller is the same whichever finalize query ran.
                if (systemReferenceQuery is Query_SS_FinalizeStep)
                {
                    _Query_SS_FinalizeStep = null;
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

                // Last stage for both paths. Success goes out with the stored _ClientReference,
                // since the queries were started with null.
                if (systemReferenceQuery is QueryInsertHistory)
                {
                    _QueryInsertHistory = null;
                    _InterfaceTask.ITaskStopCommitAndFinish_Ok(this, _ClientReference);
                    return;
                }

                // Query types this task does not start are mailed and get no callback to
                // _InterfaceTask.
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
                // Separate checks per query type; each one mails the programmer and clears its own
                // field before the shared forwarding below.
                if (systemReferenceQuery is QueryFinalizeStep)
                {
                    cynotor.ng.guard.SendMailToProgrammer("StepControlFlowProblem in function {0} QueryFinalizeStep resulted in error:{1}", 
                                               CLogTrace.Instance.Function, 
                                               errorDescription);
                    _QueryFinalizeStep = null;
                }

                if (systemReferenceQuery is Query_SS_FinalizeStep)
                {
                    cynotor.ng.guard.SendMailToProgrammer("StepControlFlowProblem in function {0} Query_SS_FinalizeStep resulted in error:{1}", 
                                               CLogTrace.Instance.Function, 
                                               errorDescription);
                    _Query_SS_FinalizeStep = null;
                }

                if (systemReferenceQuery is QueryInsertHistory)
                {
                    cynotor.ng.guard.SendMailToProgrammer("StepControlFlowProblem in function {0} QueryInsertHistory resulted in error:{1}", 
                                               CLogTrace.Instance.Function, 
                                               errorDescription);
                    _QueryInsertHistory = null;
                }

                // Forwarded for any error along with errorDescription. After a failed finalize, no
                // history insert is started.
                _InterfaceTask.ITaskStopCommitAndFinish_Error(this, _ClientReference, errorDescription);
            }
        }

        #endregion

    }
}
