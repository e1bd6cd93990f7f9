/*
 * Returns a step instance from a sub step to the step that started it and records the return.
 * Start stores its inputs, takes the originating step set and step hash as the next step, and
 * starts QuerySetNextStep with StepType.ReturningFromSubStep and this object as the result
 * receiver. When that query succeeds, IQueryResult_Ok starts QueryInsertHistory for the move from
 * the current step to the originating one, and reports ITaskStopAndReturnFromSubStep_Ok once that
 * insert succeeds. An error from either query is mailed to the programmer and forwarded to
 * ITaskStopAndReturnFromSubStep_Error.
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
    internal class Task_StopAndReturnFromSubStep : IQueryResult
    {

        ////////////////////////////////////////////////////////////////////////4
        #region Field(s)

        private ITaskStopAndReturnFromSubStep _InterfaceTask;
        private IStep _InterfaceStep;
        /// <summary>
        /// Handed back on the final callback; the queries are started with null as their client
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
        /// The target set here can differ from the current one, because it is the originating step
        /// set passed to Start.
        /// </summary>
        private UInt16 _NextStepSetId;
        private long _NextStepHashed;

        private long _UserInfo;
        /// <summary>
        /// Kept for QuerySetNextStep only; the history insert does not receive it.
        /// </summary>
        private byte[] _UserState;
        private int _Sequence;
        /// <summary>
        /// The time of the return itself. The step row gets subStepUtcTime from Start instead, so
        /// the two rows can carry different times.
        /// </summary>
        private DateTime _UtcTimestamp;
        private string _Comment;

        private QuerySetNextStep _QuerySetNextStep;
        private QueryInsertHistory _QueryInsertHistory;

        #endregion

        ////////////////////////////////////////////////////////////////////////4
        #region Public methods

        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// that result will be send to interfaceTaskResult
        /// </summary>
        public void Start(ITaskStopAndReturnFromSubStep interfaceTaskResult,
                          IStep          interfaceStep,
                          object     clientReference,
                          object     systemReferenceTransaction,
                          StepControlTables stepControlTables,
                          DateTime   subStepUtcTime,
                          int        sequence,
                          long       hash1,
                          long       hash2,
                          UInt16 originatingStepSetId,
                          long originatingStepHashed,
                          System.Enum currentStepSetId,
                          long currentStepHashed,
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

                // Converts the enum's underlying value to UInt16; a value outside 0 to 65535
                // throws OverflowException before any query starts.
                _CurrentStepSetId = Convert.ToUInt16(currentStepSetId);
                _CurrentStepHashed = currentStepHashed;
                _UserState = userState;
                _UserInfo = userInfo;
                _Sequence = sequence;
                // The originating step becomes the next step. For example, originating set 2 with
                // hash H and current set 5 give the history insert 5 and the current hash as its
                // first pair, and 2 and H as its second pair.
                _NextStepSetId = originatingStepSetId;
                _NextStepHashed = originatingStepHashed;
                _UtcTimestamp = DateTime.UtcNow;

				// A null or empty comment is turned into "" before it reaches the history insert.
				if (string.IsNullOrEmpty(comment))
				{
					_Comment = "";
				}
				else
				{
					_Comment = comment;
				}


                // The step row is written with subStepUtcTime rather than _UtcTimestamp, and with
                // StepType.ReturningFromSubStep. Null is passed as the query's client reference.
                _QuerySetNextStep = new QuerySetNextStep();
                _QuerySetNextStep.Start(_SystemReferenceTransaction,
                                        this,
                                        null,
                                        _StepControlTables,
                                        subStepUtcTime,
                                        _NextStepSetId,
                                        _NextStepHashed,
                                        0,
                                        _Hash1,
                                        _Hash2,
                                        _UserInfo,
                                        _Sequence,
                                        StepType.ReturningFromSubStep,
                                        _UserState);

            }
        }

        #endregion

        ////////////////////////////////////////////////////////////////////////4
        #region IQueryResult

        void IQueryResult.IQueryResult_Ok(object systemReferenceQuery, object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {

                // Set-next-step succeeded, so the transition is recorded. The second set id passed
                // is _NextStepSetId, not the current set.
                if (systemReferenceQuery is QuerySetNextStep)
                {
                    _QuerySetNextStep = null;
                    _QueryInsertHistory = new QueryInsertHistory();
                    _QueryInsertHistory.Start(_SystemReferenceTransaction, 
                                              this,
                                              null,
                                              _CurrentStepSetId,
                                              _CurrentStepHashed,
                                              _NextStepSetId,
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
                    // The field is cleared before the callback, and success goes out with the
                    // stored _ClientReference.
                    _QueryInsertHistory = null;
                    _InterfaceTask.ITaskStopAndReturnFromSubStep_Ok(this, _ClientReference);
                    return;
                }

                // A query type this task never starts: the programmer is mailed, and there is no
                // callback to _InterfaceTask.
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
                // Separate checks, one per query type; each mails the programmer and clears its
                // own field.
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

                // Called for every error, whether or not the query type matched, and no further
                // query is started.
                _InterfaceTask.ITaskStopAndReturnFromSubStep_Error(this, _ClientReference, errorDescription);
            }
        }

        #endregion
    }
}
