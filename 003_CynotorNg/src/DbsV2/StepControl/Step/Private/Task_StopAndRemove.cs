/*
 * Deletes a step instance's step-control data and writes a history entry for it, choosing the
 * delete queries by database type. Start stores its inputs, turns a null or empty comment into an
 * empty string, queues a SynchronizeJob that labels the next step hash "(destroyed)", and starts
 * the first delete with this object as the result receiver. On DB2 the chain is QueryDeleteStep,
 * then QueryInsertHistory. On every other DatabaseType it is Query_SS_DeleteFromStepControl, then
 * Query_SS_DeleteFromStepControlUnique, then QueryInsertHistory. IQueryResult_Ok starts each query
 * when the one before it succeeds and reports ITaskStopAndCommit_Ok after the history insert. Any
 * error is mailed to the programmer and forwarded to ITaskStopAndCommit_Error.
 */
#region Using
using System;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Configuration;
using Cynotor.Ng.DbsV2.StepControl.Private;
using Cynotor.Ng.DbsV2.ConnectionPool;
#endregion

namespace Cynotor.Ng.DbsV2.StepControl.Step.Private
{
    ////////////////////////////////////////////////////////////////////////////
    internal class Task_StopAndRemove : IQueryResult
    {

        ////////////////////////////////////////////////////////////////////////4
        #region Field(s)

        private ITaskStopAndCommit _InterfaceTask;
        /// <summary>
        /// Used only in Start, to queue the synchronize job.
        /// </summary>
        private IStep _InterfaceStep;
        /// <summary>
        /// Handed back on the final Ok or Error callback; every query is started with null as its
        /// client reference instead.
        /// </summary>
        private object _ClientReference;
        private object _SystemReferenceTransaction;
        private StepControlTables _StepControlTables;
        private long _Hash1;
        private long _Hash2;

        private long _UserInfo;
        private int _Sequence;
        private DateTime _UtcTimestamp;

        /// <summary>
        /// Narrowed from the enum in Start. It is passed to every delete query and in both set
        /// positions of the history insert.
        /// </summary>
        private UInt16 _CurrentStepSetId;
        private long _CurrentStepHashed;
        private long _NextStepHashed;
        private StepType _StepType;
        private string _Comment;

        /// <summary>
        /// Selects the query chain in Start: DB2 takes the shorter path, and every other value
        /// takes the two-delete path.
        /// </summary>
        private DatabaseType _DatabaseType;

        /// <summary>
        /// Each of these query fields is non-null only while its query is running and is set to
        /// null when that query's Ok or Error arrives.
        /// </summary>
        private QueryInsertHistory _QueryInsertHistory;
        private QueryDeleteStep _QueryDeleteStep;
        private Query_SS_DeleteFromStepControl _Query_SS_DeleteFromStepControl;
        private Query_SS_DeleteFromStepControlUnique _Query_SS_DeleteFromStepControlUnique;

        #endregion

        ////////////////////////////////////////////////////////////////////////4
        #region Public methods

        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// that result will be send to interfaceTaskResult
        /// </summary>
        public void Start(ITaskStopAndCommit interfaceTaskResult,
                          IStep          interfaceStep,
                          object     clientReference,
                          object     systemReferenceTransaction,
                          StepControlTables stepControlTables,
                          int        sequence,
                          long       hash1,
                          long       hash2,
                          System.Enum currentStepSetId,
                          long       currentStepHashed,
                          long       nextStepHashed,
                          long       userInfo,
                          StepType   stepType,
                          bool       useMachineExclusieveSteps,
                          DatabaseType databaseType,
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

                _UserInfo = userInfo;
                // Converts the enum's underlying value; a value of 4 becomes 4. A negative value,
                // or one above 65535, throws OverflowException before the synchronize job is
                // queued.
                _CurrentStepSetId = Convert.ToUInt16(currentStepSetId);
                _CurrentStepHashed = currentStepHashed;
                _NextStepHashed = nextStepHashed;
                _StepType = stepType;
                _Sequence = sequence;

                // One timestamp for the whole removal, used by the history row whichever delete
                // path ran.
                _UtcTimestamp = DateTime.UtcNow;

                _DatabaseType = databaseType;

				// A null or empty comment becomes "", so the history insert never receives null
				// here. For example, null gives "", and "x" stays "x".
				if (string.IsNullOrEmpty(comment))
				{
					_Comment = "";
				}
				else
				{
					_Comment = comment;
				}


                // No real step name is given to this task, so the next step hash is labeled with
                // the literal "(destroyed)". The job is queued on the step before the delete
                // starts and stays queued if the delete later fails.
                SynchronizeJob synchronizeJob = new SynchronizeJob(currentStepSetId);
                synchronizeJob.AddStepNameJob(new StepNameJob(_NextStepHashed, "(destroyed)"));

                _InterfaceStep.IStep_AddSynchronizeJob(synchronizeJob);

                // Any DatabaseType other than DB2 falls to default, including any value not named
                // here.
                switch (_DatabaseType)
                {
                    case DatabaseType.DB2:
                                          _QueryDeleteStep = new QueryDeleteStep();
                                          // The delete queries get only the tables, the set id and
                                          // the hash pair. The timestamp, sequence, user info and
                                          // comment go to the history insert afterwards.
                                          _QueryDeleteStep.Start(systemReferenceTransaction,
                                                                 this,
                                                                 null,
                                                                 _StepControlTables,
                                                                 _CurrentStepSetId,
                                                                 _Hash1,
                                                                 _Hash2);
                                          break;

                    default:
                                          // The non-DB2 removal is two deletes in series. The
                                          // second one, Query_SS_DeleteFromStepControlUnique, is
                                          // started from IQueryResult_Ok only after this one
                                          // succeeds.
                                          _Query_SS_DeleteFromStepControl = new Query_SS_DeleteFromStepControl();
                                          _Query_SS_DeleteFromStepControl.Start(systemReferenceTransaction,
                                                                                this,
                                                                                null,
                                                                                _StepControlTables,
                                                                                _CurrentStepSetId,
                                                                                _Hash1,
                                                                                _Hash2);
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

                // DB2 chain: a finished QueryDeleteStep leads straight to the history insert.
                if (systemReferenceQuery is QueryDeleteStep)
                {
                    _QueryDeleteStep = null;
                    _QueryInsertHistory = new QueryInsertHistory();
                    // The history row goes from _CurrentStepHashed to _NextStepHashed within
                    // _CurrentStepSetId, using the timestamp and sequence taken in Start.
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
                
                // Non-DB2 chain, first stage done: starts the unique-table delete with the same
                // set id and hash pair on the same transaction.
                if (systemReferenceQuery is Query_SS_DeleteFromStepControl)
                {
                    _Query_SS_DeleteFromStepControl = null;
                    _Query_SS_DeleteFromStepControlUnique = new Query_SS_DeleteFromStepControlUnique();
                    _Query_SS_DeleteFromStepControlUnique.Start(_SystemReferenceTransaction,
                                                                this,
                                                                null,
                                                                _StepControlTables,
                                                                _CurrentStepSetId,
                                                                _Hash1,
                                                                _Hash2);
                    return;
                }

                // Non-DB2 chain, second stage done: both deletes have succeeded, so the history
                // insert follows with the same arguments as on DB2.
                if (systemReferenceQuery is Query_SS_DeleteFromStepControlUnique)
                {
                    _Query_SS_DeleteFromStepControlUnique = null;
                    _QueryInsertHistory = new QueryInsertHistory();
                    // This path passes _Comment, as the DB2 path does.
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

                // Final stage of both chains. Success is reported with the stored
                // _ClientReference, since the queries were given null.
                if (systemReferenceQuery is QueryInsertHistory)
                {
                    _QueryInsertHistory = null;
                    _InterfaceTask.ITaskStopAndCommit_Ok(this, _ClientReference);
                    return;
                }

                // A query type this task does not start ends up here. The programmer is mailed,
                // and _InterfaceTask gets no callback.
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

                // There is one separate check per query type this task can start; each one clears
                // its own field and mails the programmer.
                if (systemReferenceQuery is QueryDeleteStep)
                {
                    _QueryDeleteStep = null;
                    cynotor.ng.guard.SendMailToProgrammer("StepControlFlowProblem in function {0} QueryDeleteStep resulted in error:{1}", 
                                               CLogTrace.Instance.Function, 
                                               errorDescription);
                }

                if (systemReferenceQuery is QueryInsertHistory)
                {
                    _QueryInsertHistory = null;
                    cynotor.ng.guard.SendMailToProgrammer("StepControlFlowProblem in function {0} QueryInsertHistory resulted in error:{1}", 
                                               CLogTrace.Instance.Function, 
                                               errorDescription);
                }

                if (systemReferenceQuery is Query_SS_DeleteFromStepControl)
                {
                    _Query_SS_DeleteFromStepControl = null;
                    cynotor.ng.guard.SendMailToProgrammer("StepControlFlowProblem in function {0} Query_SS_DeleteFromStepcontrol resulted in error:{1}", 
                                               CLogTrace.Instance.Function, 
                                               errorDescription);
                }

                if (systemReferenceQuery is Query_SS_DeleteFromStepControlUnique)
                {
                    _Query_SS_DeleteFromStepControlUnique = null;
                    cynotor.ng.guard.SendMailToProgrammer("StepControlFlowProblem in function {0} Query_SS_DeleteFromStepcontrolUnique resulted in error:{1}", 
                                               CLogTrace.Instance.Function, 
                                               errorDescription);
                }


                // Forwarded for every error, matched or not, so the caller learns of a failure at
                // any stage of either chain. No later query is started.
                _InterfaceTask.ITaskStopAndCommit_Error(this, _ClientReference, errorDescription);
            }
        }

        #endregion
    }
}
