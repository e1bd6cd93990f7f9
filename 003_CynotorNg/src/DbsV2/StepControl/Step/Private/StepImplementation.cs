/*
 * Runs one step or substep of a stored step-control workflow for the item named by two hashes,
 * inside the database transaction it is given. After construction, Start hands the step to crash
 * protection. Its start callbacks then do one of three things: run the registered handler under an
 * execution-guard timer, mark the step as crashed, or abort it. The handler ends the step through
 * one of the public Stop or Cancel methods, which encodes any message to bytes and starts a task
 * that writes the next step into the step-control tables. Task and timer callbacks release crash
 * protection, and its end callback commits or rolls back the transaction before IStep_Done is
 * reported to the owner.
 */
using System;
using Cynotor.Ng.DbsV2.ConnectionPool;
using Cynotor.Ng.DbsV2.ConnectionPool.Transaction;
using Cynotor.Ng.DbsV2.StepControl.Handler;
using Cynotor.Ng.DbsV2.StepControl.Private;
using Cynotor.Ng.Fcr;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.TimersV2;

namespace Cynotor.Ng.DbsV2.StepControl.Step.Private
{
    /// <summary>
    /// Implements the transaction, crash-protection, task and timer callback interfaces itself, so
    /// every asynchronous result comes back to this object, which passes itself as the callback
    /// target wherever it starts work.
    /// </summary>
    class StepImplementation : SubStep, Step,
        ITransactionStop, IStepControlCrashProtectionStart, IStepControlCrashProtectionEnd,
        ITaskStopAndCommit, ITaskStopAndRemove, ITaskStopCommitAndFinish,
        ITaskStopCommitAndStartSubStep, ITaskStopAndReturnFromSubStep, ITaskStopCommitAndDoSubStep,
        ITimers
    {
        enum ECrashed
        { Crashed}

        /// <summary>
        /// Delay in milliseconds, 5000 = 5 s, between asking to cancel (CancelAndAbort, or finding
        /// a crash entry this step does not handle) and the actual release or rollback; both cancel
        /// timers use it.
        /// </summary>
        const int TimeoutCancelAndAbortMs = 5000;
        /// <summary>
        /// Default execution budget, 120*1000 = 120000 ms (two minutes); also used as the fallback
        /// when the configured timeout is 1000 ms or less.
        /// </summary>
        const int MaxStepExecutionTimeMs = 120*1000;

        /// <summary>
        /// Open transaction handle; set to null once it has been rolled back, which is what
        /// IStepControlCrashProtectionEnd_Completed tests to see if any transaction is left.
        /// </summary>
        object _SystemReferenceTransaction;
        object _ClientReference;

        /// <summary>
        /// Both hashes are passed unchanged into every trace, alarm and task call; nothing in this
        /// class changes them.
        /// </summary>
        long _Hash1;
        long _Hash2;
        /// <summary>
        /// The step's own stored state, rebuilt from the bytes given to the constructor; UserData
        /// and StepState both expose it, and crash or timeout handling saves it back unchanged.
        /// </summary>
        CBinaryField _MyState;
        /// <summary>
        /// Set by every path that ends the step; a later end call that gets past the guard test
        /// finds it set, mails the programmer and starts no second task.
        /// </summary>
        bool _Ended;
        string _CurrentStep;
        /// <summary>
        /// Target step name, set only by StopAndCommit_Internal and StopCommitAndFinish_Internal,
        /// so it is null before either has run.
        /// </summary>
        string _NextStepToExecute;
        StepControlTables _StepControlTables;
        Enum _StepSetId;
        /// <summary>
        /// Numeric form of _StepSetId, used when reporting IStep_Done and when starting crash
        /// protection.
        /// </summary>
        ushort _StepSetIdNumber;
        ushort _SubStepSetId;

        /// <summary>
        /// Each field holds the running write task for one end path; that task's Ok or Error
        /// callback clears it again.
        /// </summary>
        Task_StopAndCommit _TaskStopAndCommit;
        Task_StopAndRemove _TaskStopAndRemove;
        Task_StopCommitAndStartSubStep _TaskStopAndStartSubStep;
        Task_StopAndReturnFromSubStep _TaskStopAndReturnFromSubStep;
        Task_StopCommitAndDoSubStep _TaskStopCommitAndDoSubStep;
        Task_StopCommitAndFinish _TaskStopCommitAndFinish;

        IStep _interfaceStep;
        long _CurrentStepHashed;
        /// <summary>
        /// Hash of the chosen target step name, computed with HandlerInstance.CreateStepHash when
        /// an end path picks the target.
        /// </summary>
        long _NextStepHashed;
        HandlerInstance _HandlerInstance;
        IStepHandler _ItfStepHandler;
        ISubStepHandler _ItfSubStepHandler;

        /// <summary>
        /// Created in Start; every task callback and the cancel timer call RemoveProtection on it,
        /// so Start must have run before any end path completes.
        /// </summary>
        StepControlCrashProtection _CrashProtection;

        object _SystemPoolOrMirror;		//reference to system pool or mirror	

        StepType _MyStepType;
        /// <summary>
        /// Step set and step hash of the step that started the substep; the return and next-substep
        /// tasks receive them so the item can go back there.
        /// </summary>
        ushort _PreviousStepSetId;
        long _PreviousStepHashed;
        /// <summary>
        /// Run counter handed in by the caller; the end methods treat a value of 100 or more as a
        /// loop.
        /// </summary>
        int _Sequence;

        /// <summary>
        /// Result bytes of a finished substep; built only for a ReturningFromSubStep step and null
        /// for the other step types.
        /// </summary>
        CBinaryField _SubStepState;

        /// <summary>
        /// Timer handles; ITimers.Expired tells them apart by comparing references, and each is set
        /// back to null when its timer fires.
        /// </summary>
        object _TimerCancelAbort;
        object _TimerCrashedCancelAbort;
        object _TimerExecutionGuard;
        DateTime _UtcDateTimeOfStep;

        DatabaseType _DatabaseType;

        /// <summary>
        /// Guard interval for the running step; the handler may change it while it runs, and the
        /// setter restarts an active guard timer.
        /// </summary>
        int _TimeoutWhenStepExecutesForMs;
        /// <summary>
        /// Decides whether a rollback after an abort also sends the cancelled alarm; CancelAndAbort
        /// stores the caller's choice here.
        /// </summary>
        bool _SendCancelFcr;

        /// <summary>
        /// Only stores the values it is given; no timer, task or handler call starts until Start is
        /// called.
        /// </summary>
        public StepImplementation(IStepHandler interfaceStepHandler, ISubStepHandler interfaceSubStepHandler,
                IStep stepInterface, object systemPoolOrMirror, object systemReferenceTransaction, object clientReference,
                HandlerInstance handlerInstance,
                StepControlTables stepControlTables, DateTime utcDateTimeOfStep, int sequence, Enum stepSetId, string myStep, long stepHashed,
                    long hash1, long hash2, long userInfo, byte[] state,
                    short fromSub, ushort subStepSetId, ushort prevStepSetId, long prevStepHashed, byte[] prevState,
                    DatabaseType databaseType )
        {
            _ItfStepHandler = interfaceStepHandler;
            _ItfSubStepHandler = interfaceSubStepHandler;
            _SystemPoolOrMirror = systemPoolOrMirror;

            _UtcDateTimeOfStep = utcDateTimeOfStep;
            _Sequence = sequence;
            _SystemReferenceTransaction = systemReferenceTransaction;
            _ClientReference = clientReference;
            _Hash1 = hash1;
            _Hash2 = hash2;
            this.UserInfo = userInfo;
            _SubStepSetId = subStepSetId;
            _PreviousStepSetId = prevStepSetId;
            _PreviousStepHashed = prevStepHashed;
            // fromSub is cast straight to StepType with no range check, so it must hold one of the
            // enum's values.
            _MyStepType = (StepType)fromSub;
            _TimerCancelAbort = null;
            _DatabaseType = databaseType;

            // A null stored state becomes an empty field, so UserData and StepState are never
            // null.
            if (state == null) _MyState = new CBinaryField();
            else _MyState = new CBinaryField(state);

            // Only a step returning from a substep receives that substep's result bytes.
            if (MyStepType == StepType.ReturningFromSubStep)
            {
                if (prevState == null) _SubStepState = new CBinaryField();
                else _SubStepState = new CBinaryField(prevState);
            }

            _SendCancelFcr = true;
            _Ended = false;
            _CurrentStep = myStep;
            _StepControlTables = stepControlTables;
            _CurrentStepHashed = stepHashed;
            _interfaceStep = stepInterface;
            _StepSetId = stepSetId;
            // Convert.ToUInt16 on the enum converts its underlying value and throws
            // OverflowException here if that value lies outside 0..65535.
            _StepSetIdNumber = Convert.ToUInt16(stepSetId);
            _HandlerInstance = handlerInstance;

            // The step starts with the two-minute default; the handler can change it through
            // TimeoutWhenStepExecutesForMs.
            _TimeoutWhenStepExecutesForMs = MaxStepExecutionTimeMs;
        }

        public object systemReferenceTransaction { get { return _SystemReferenceTransaction; } }

        public int Sequence { get { return _Sequence; } }

        public long Hash1 { get { return _Hash1; } }

        public long Hash2 { get { return _Hash2; } }

        public long UserInfo { get; set; }

        /// <summary>
        /// Same object as StepState; both names give the handler the step's own state.
        /// </summary>
        public CBinaryField UserData { get { return _MyState; } }

        public CBinaryField StepState { get { return _MyState; } }

        public string MyStep { get { return _CurrentStep; } }

        public object ClientReference { get { return _ClientReference; } }

        public long MyStepHashed { get { return _CurrentStepHashed; } }

        public Enum StepSetId { get { return _StepSetId; } }

        public StepType MyStepType { get { return _MyStepType; } }

        public CBinaryField SubStepUserData { get { return _SubStepState; } }

        /// <summary>
        /// An executing substep sees its own state here, a returning step sees the substep's
        /// result, and a normal step gets null.
        /// </summary>
        public CBinaryField SubStepState
        {
            get
            {
                if (_MyStepType == StepType.ExecutingSubStep) return _MyState;
                return _SubStepState;
            }
        }

        public string Comment { get; set; }


        /// <summary>
        /// Changing the value while the guard runs restarts it from now with the full new interval.
        /// For example, setting 60000 ms 30 s into a step makes the guard fire 90 s after the step
        /// began.
        /// </summary>
        public int TimeoutWhenStepExecutesForMs
        {
            get { return _TimeoutWhenStepExecutesForMs; }
            set
            {
                _TimeoutWhenStepExecutesForMs = value;
                if (_TimerExecutionGuard != null)
                {
                    cynotor.ng.timersv2.Cancel(ref _TimerExecutionGuard);
                    cynotor.ng.timersv2.Start((uint) _TimeoutWhenStepExecutesForMs, this, null, out _TimerExecutionGuard);
                }
            }
        }

        /// <summary>
        /// When set, a guard timeout moves the item to this step; when null it goes to MyStep plus
        /// "_StepTimeoutHit".
        /// </summary>
        public Enum StepToExecuteOnStepTimeout { get; set; }

        /// <summary>
        /// Set from outside this class; IStepControlCrashProtectionStart_WithCrashEntryFound reads
        /// it to choose between handling the crash entry itself and aborting.
        /// </summary>
        internal bool CrashEntryFound { get; set; }

        //--------------------------------------------------------------------------
        public void CancelAndAbort(bool sendCancelFcr=true)
        {
            // Does not end the step at once: it marks it ended and waits TimeoutCancelAndAbortMs.
            // When the timer fires, ITimers.Expired releases crash protection with false and calls
            // IStep_StepCancelTimerEnd to pair with the Begin call below.
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                // Stored before the guard test, so the caller's choice is kept even when the call
                // then returns early.
                _SendCancelFcr = sendCancelFcr;
                // StopExecutionGuard returns true when no guard timer is held (never started,
                // already fired or already cancelled), and the call then does nothing. Otherwise
                // the guard has just been cancelled and this call owns the end of the step.
                if (StopExecutionGuard())
                    return;
                if (_Ended)
                { cynotor.ng.guard.SendMailToProgrammer("Step.CancelAndAbort was called a second time while there was already final call made"); return; }

                _Ended = true;
                CLogTrace.Instance.FwTrace(Activity.StepControl, "CancelAndAbort (Hashes:{0},{1})", _Hash1, _Hash2);

                cynotor.ng.timersv2.Start(TimeoutCancelAndAbortMs, this, null, out _TimerCancelAbort);
                _interfaceStep.IStep_StepCancelTimerBegin();
            }
        }

        //--------------------------------------------------------------------------
        public void StopAndCommit(Enum nextStepToExecute, CMessage userMessage = null, string comment = "",
            params object[] args)
        {
            // For normal and returning steps: commits and moves the item to nextStepToExecute. The
            // enum member's ToString is the stored and hashed step name.
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                if (StopExecutionGuard())
                    return;
                if (_Ended)
                {
                    cynotor.ng.guard.SendMailToProgrammer(
                        "Step.StopAndCommit was called a second time while there was already final call made");
                    return;
                }

                // A substep has to end through StopAndReturnFromSubStep or
                // StopCommitAndDoNextSubStep, so this path refuses it.
                if (_MyStepType == StepType.ExecutingSubStep)
                    throw new ArgumentException(
                        "StopAndCommit may not be invoked when executing a substep! Program logic error");

                // With no message the task receives null as state; otherwise only the first
                // EncodedBufferSize bytes of EncodedBuffer are copied, so the saved state is
                // exactly the encoded length.
                byte[] stateToSave = null;
                if (userMessage != null)
                {
                    userMessage.Encode();
                    stateToSave = new byte[userMessage.EncodedBufferSize];
                    Array.Copy(userMessage.EncodedBuffer, stateToSave, userMessage.EncodedBufferSize);
                }

                // Loop guard. At sequence 100 with next step "Approve", the call logs, mails the
                // programmer, raises the max-sequence alarm and commits to "Approve_MaxSequence"
                // with comment "Max sequence exceeded". The caller's message state is still saved,
                // but the caller's comment is dropped.
                if (_Sequence >= 100)
                {
                    var failureMessage = String.Format(
                        "Step with stepsetid:{0} step:{1} is probably looping because sequence has reached:{2}",
                        StepSetId, nextStepToExecute, _Sequence);
                    cynotor.ng.logtrace.Log(failureMessage);
                    cynotor.ng.guard.SendMailToProgrammer(failureMessage);
                    SendUnattendedAlarmMaxSequenceReached(StepSetId, _NextStepToExecute, _Hash1, _Hash2,
                        "max sequence (100) exceeded");

                    StopAndCommit_Internal(nextStepToExecute.ToString() + "_MaxSequence", stateToSave, "Max sequence exceeded");
                    return;
                }
                // String.Format is applied only when args are given, so a comment with braces and
                // no args is stored literally, such as "50% {done}".
                if (args == null || args.Length == 0)
                    StopAndCommit_Internal(nextStepToExecute.ToString(), stateToSave, comment);
                else
                    StopAndCommit_Internal(nextStepToExecute.ToString(), stateToSave, String.Format(comment, args));
            }
        }


        //--------------------------------------------------------------------------
        public void StopCommitAndFinish(Enum finishingStep, CMessage userMessage = null,
            string comment = "", params object[] args)
        {
            // Same checks and message handling as StopAndCommit; the difference is that
            // StopCommitAndFinish_Internal starts Task_StopCommitAndFinish and also passes the
            // database type.
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {

                if (StopExecutionGuard())
                    return;
                if (_Ended)
                {
                    cynotor.ng.guard.SendMailToProgrammer(
                        "Step.StopCommitAndFinish was called a second time while there was already final call made");
                    return;
                }

                if (_MyStepType == StepType.ExecutingSubStep)
                    throw new ArgumentException(
                        "StopCommitAndFinish may not be invoked when executing a substep! Program logic error");

                byte[] stateToSave = null;
                if (userMessage != null)
                {
                    userMessage.Encode();
                    stateToSave = new byte[userMessage.EncodedBufferSize];
                    Array.Copy(userMessage.EncodedBuffer, stateToSave, userMessage.EncodedBufferSize);
                }
                // The same loop guard: finishing step "Closed" at sequence 100 becomes
                // "Closed_MaxSequence".
                if (_Sequence >= 100)
                {
                    var failureMessage = String.Format(
                        "Step with stepsetid:{0} step:{1} is probably looping because sequence has reached:{2}",
                        StepSetId, finishingStep, _Sequence);
                    cynotor.ng.logtrace.Log(failureMessage);
                    cynotor.ng.guard.SendMailToProgrammer(failureMessage);
                    SendUnattendedAlarmMaxSequenceReached(StepSetId, _NextStepToExecute, _Hash1, _Hash2,
                        "max sequence (100) exceeded");

                    StopCommitAndFinish_Internal(finishingStep.ToString() + "_MaxSequence", stateToSave, "Max sequence exceeded");
                    return;
                }
                if (args == null || args.Length == 0)
                    StopCommitAndFinish_Internal(finishingStep.ToString(), stateToSave, comment);
                else
                    StopCommitAndFinish_Internal(finishingStep.ToString(), stateToSave, String.Format(comment, args));
            }
        }

        //--------------------------------------------------------------------------
        public void StopAndRemove()
        {
            // Ends a normal or returning step without a target step or saved state; the task
            // receives the step type and database type together with the Comment property.
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                if (StopExecutionGuard())
                    return;
                if (_Ended)
                {
                    cynotor.ng.guard.SendMailToProgrammer(
                        "Step.StopAndCommit was called a second time while there was already final call made");
                    return;
                }

                // A substep may not remove the item from here.
                if (_MyStepType == StepType.ExecutingSubStep)
                    throw new ArgumentException(
                        "StopAndRemove may not be invoked when executing a substep! Program logic error");


                CLogTrace.Instance.FwTrace(Activity.StepControl, "StopAndRemove (Hashes:{0},{1})", _Hash1, _Hash2);

                _Ended = true;

                // The hash of the fixed name "(destroyed)" stands in for the next step, so the
                // task still gets a next-step hash.
                _NextStepHashed = HandlerInstance.CreateStepHash("(destroyed)",
                    _HandlerInstance.UseMachineExclusiveStepSets);

                (_TaskStopAndRemove = new Task_StopAndRemove()).Start(this, _interfaceStep, null,
                    _SystemReferenceTransaction, _StepControlTables, _Sequence, _Hash1, _Hash2,
                    _StepSetId, _CurrentStepHashed, _NextStepHashed, UserInfo, _MyStepType,
                    _HandlerInstance.UseMachineExclusiveStepSets, _DatabaseType, Comment);
            }
        }

        //--------------------------------------------------------------------------
        public void StopCommitAndStartSubStep(Enum subStepSetId, Enum subStep, CMessage subSetMessage, Enum resumeStep, CMessage resumeMessage)
        {
            // Commits this step and schedules subStep in subStepSetId. resumeStep and
            // resumeMessage go with it so the outer step set can carry on afterwards. This path
            // has no sequence check.
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                if (StopExecutionGuard())
                    return;
                if (_Ended)
                {
                    cynotor.ng.guard.SendMailToProgrammer(
                        "Step.StopCommitAndStartSubStep was called a second time while there was already final call made");
                    return;
                }

                if (_MyStepType == StepType.ExecutingSubStep)
                    throw new ArgumentException(
                        "StopCommitAndStartSubStep may not be invoked when executing a substep! Program logic error");

                CLogTrace.Instance.FwTrace(Activity.StepControl, "StopCommitAndStartSubStep subStepSetId:{0} subStep:{1} resumeStep:{2} (hashes:{3},{4})",subStepSetId, subStep,resumeStep, _Hash1, _Hash2);
                // Marked ended before the hash, the set conversion and the encoding run, so
                // another end call is turned away even if one of these throws.
                _Ended = true;

                // The next-step hash comes from the substep name, not from a step in this set.
                _NextStepHashed = HandlerInstance.CreateStepHash(subStep.ToString(),
                        _HandlerInstance.UseMachineExclusiveStepSets);

                // The new substep set's number replaces the one given to the constructor; the task
                // itself receives the enum.
                _SubStepSetId = Convert.ToUInt16(subStepSetId);

                // convert the messages
                byte[] subSetState = null;
                byte[] resumeState = null;
                // Each message is encoded on its own, and either may be null, in which case its
                // state is null.
                if (subSetMessage != null)
                {
                    subSetMessage.Encode();
                    subSetState = new byte[subSetMessage.EncodedBufferSize];
                    Array.Copy(subSetMessage.EncodedBuffer, subSetState, subSetMessage.EncodedBufferSize);
                }
                if (resumeMessage != null)
                {
                    resumeMessage.Encode();
                    resumeState = new byte[resumeMessage.EncodedBufferSize];
                    Array.Copy(resumeMessage.EncodedBuffer, resumeState, resumeMessage.EncodedBufferSize);
                }

                (_TaskStopAndStartSubStep = new Task_StopCommitAndStartSubStep()).Start(this, _interfaceStep, null,
                    _SystemReferenceTransaction, _StepControlTables, _Sequence,
                    _Hash1, _Hash2,
                    subStepSetId, subStep, _NextStepHashed,
                    _StepSetId, resumeStep,
                    _StepSetIdNumber,
                    _CurrentStepHashed, UserInfo, resumeState,
                    subSetState,
                    _HandlerInstance.UseMachineExclusiveStepSets, Comment);
            }
        }

        //--------------------------------------------------------------------------
        public void StopAndReturnFromSubStep(CMessage subStepResult)
        {
            // Only an executing substep may call this. It hands control back to the step set and
            // step hash stored at construction as the previous step, together with the encoded
            // result.
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                if (StopExecutionGuard())
                    return;
                if (_Ended)
                {
                    cynotor.ng.guard.SendMailToProgrammer(
                        "Step.StopAndReturnFromSubStep was called a second time while there was already final call made");
                    return;
                }

                // This is the reverse of the check in the step-level methods: here a normal or
                // returning step is refused.
                if (_MyStepType != StepType.ExecutingSubStep)
                    throw new ArgumentException(
                        "StopAndReturnFromSubStep may not be invoked when not executing a substep! Program logic error");

                CLogTrace.Instance.FwTrace(Activity.StepControl, "StopAndReturnFromSubStep (Hashes:{0},{1})", _Hash1, _Hash2);
                _Ended = true;

                // A null result gives null bytes, so the returning step's SubStepState is then
                // built empty.
                byte[] subState = null;
                if (subStepResult != null)
                {
                    subStepResult.Encode();
                    subState = new byte[subStepResult.EncodedBufferSize];
                    Array.Copy(subStepResult.EncodedBuffer, subState, subStepResult.EncodedBufferSize);
                }

                (_TaskStopAndReturnFromSubStep = new Task_StopAndReturnFromSubStep()).Start(this, _interfaceStep,
                    null,
                    _SystemReferenceTransaction, _StepControlTables, _UtcDateTimeOfStep, _Sequence, _Hash1, _Hash2,
                    _PreviousStepSetId, _PreviousStepHashed,
                    _StepSetId, _CurrentStepHashed,
                    UserInfo, subState, _HandlerInstance.UseMachineExclusiveStepSets,
                    Comment);
            }
        }

        //--------------------------------------------------------------------------
        public void StopCommitAndDoNextSubStep(Enum subStep, CMessage subUserMessage, string comment = "", params object[] args)
        {
            // Moves an executing substep on to another substep of the same set. Its loop guard
            // logs and mails the programmer but raises no alarm.
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                if (StopExecutionGuard())
                    return;
                if (_Ended)
                {
                    cynotor.ng.guard.SendMailToProgrammer(
                        "Step.StopAndCommit was called a second time while there was already final call made");
                    return;
                }

                if (_MyStepType != StepType.ExecutingSubStep)
                    throw new ArgumentException(
                        "StopCommitAndDoNextSubStep may not be invoked when not executing a substep! Program logic error");

                byte[] stateToSave = null;
                if (subUserMessage != null)
                {
                    subUserMessage.Encode();
                    stateToSave = new byte[subUserMessage.EncodedBufferSize];
                    Array.Copy(subUserMessage.EncodedBuffer, stateToSave, subUserMessage.EncodedBufferSize);
                }

                // For example, at sequence 100 with subStep "Check", the next substep becomes
                // "Check_MaxSequence" with comment "Max sequence exceeded".
                if (_Sequence >= 100)
                {
                    var failureMessage = String.Format(
                        "SubStep with substepsetid:{0} step:{1} is probably looping because sequence has reached:{2}",
                        _StepSetId, subStep, _Sequence);
                    cynotor.ng.logtrace.Log(failureMessage);
                    cynotor.ng.guard.SendMailToProgrammer(failureMessage);
                    StopCommitAndDoNextSubStep_Internal(subStep.ToString() + "_MaxSequence", stateToSave, "Max sequence exceeded");
                    return;
                }
                if (args == null || args.Length == 0)
                    StopCommitAndDoNextSubStep_Internal(subStep.ToString(), stateToSave, comment);
                else
                    StopCommitAndDoNextSubStep_Internal(subStep.ToString(), stateToSave, String.Format(comment, args));
            }
        }

        //--------------------------------------------------------------------------
        internal void StopCommitAndDoNextSubStep_Internal(string subStep, byte[] subState, string comment = "")
        {
            // Shared by the public call, crash marking and the guard timeout. It runs no guard,
            // _Ended or sequence checks of its own, so callers must do them first. The trace shows
            // the comment as passed, before the fallback below.
            CLogTrace.Instance.FwTrace(Activity.StepControl, "StopCommitAndDoNextSubStep NextSubStep:{0} Comment:{1}", subStep, comment);
            _Ended = true;

            // An explicit comment wins; an empty one is replaced by the Comment property. For
            // example, "" with Comment "retry" saves "retry".
            if (string.IsNullOrEmpty(comment) && !string.IsNullOrEmpty(Comment)) comment = Comment;

            (_TaskStopCommitAndDoSubStep = new Task_StopCommitAndDoSubStep()).Start(this, _interfaceStep, null,
                _SystemReferenceTransaction, _StepControlTables, _UtcDateTimeOfStep, _Sequence, _Hash1, _Hash2,
                _StepSetId, _CurrentStepHashed, subStep,
                _PreviousStepSetId,
                UserInfo, subState, _HandlerInstance.UseMachineExclusiveStepSets,
                comment);
        }

        //--------------------------------------------------------------------------
        internal void StopAndCommit_Internal(string nextStepToExecute, byte[] state, string comment = "")
        {
            // Shared by StopAndCommit, crash marking and the guard timeout; callers have already
            // done the guard and loop checks. Unlike the other task starts, this object is also
            // passed as the task's third argument.
            CLogTrace.Instance.FwTrace(Activity.StepControl, "StopAndCommit NextStep:{0} comment:{1}  (Hashes:{2},{3})", nextStepToExecute, comment, _Hash1, _Hash2);
            _Ended = true;

            _NextStepToExecute = nextStepToExecute;
            // The target name is hashed together with the handler's machine-exclusive setting, the
            // same way as the other end paths.
            _NextStepHashed = HandlerInstance.CreateStepHash(nextStepToExecute,
                        _HandlerInstance.UseMachineExclusiveStepSets);

            if (string.IsNullOrEmpty(comment) && !string.IsNullOrEmpty(Comment)) comment = Comment;

            (_TaskStopAndCommit = new Task_StopAndCommit()).Start(this, _interfaceStep, this, _SystemReferenceTransaction,
                _StepControlTables, _Sequence, _Hash1, _Hash2, _StepSetId, _CurrentStepHashed, nextStepToExecute,
                _NextStepHashed, UserInfo, state,
                _HandlerInstance.UseMachineExclusiveStepSets, comment);
        }

        //--------------------------------------------------------------------------
        internal void StopCommitAndFinish_Internal(string nextStepToExecute, byte[] state = null, string comment = "")
        {
            // Same flow as StopAndCommit_Internal, but the task also receives the database type.
            CLogTrace.Instance.FwTrace(Activity.StepControl, "StopCommitAndFinalize NextStep:{0} comment:{1}  (Hashes:{2},{3})", nextStepToExecute, comment, _Hash1, _Hash2);
            _Ended = true;

            _NextStepToExecute = nextStepToExecute;
            _NextStepHashed = HandlerInstance.CreateStepHash(nextStepToExecute,
                        _HandlerInstance.UseMachineExclusiveStepSets);

            if (string.IsNullOrEmpty(comment) && !string.IsNullOrEmpty(Comment)) comment = Comment;

            (_TaskStopCommitAndFinish = new Task_StopCommitAndFinish()).Start(this, _interfaceStep, this,
                _SystemReferenceTransaction,
                _StepControlTables, _Sequence, _Hash1, _Hash2, _StepSetId, _CurrentStepHashed, nextStepToExecute,
                _NextStepHashed, UserInfo, state,
                _HandlerInstance.UseMachineExclusiveStepSets, comment, _DatabaseType);
        }

		/// <summary>
		/// The commit started in IStepControlCrashProtectionEnd_Completed reports back here.
		/// Success and failure both report IStep_Done with the same arguments, so the owner learns
		/// the step is over in either case.
		/// </summary>
		void ITransactionStop.ITransactionStopSuccess(object systemReferenceTransaction, object clientReferenceTransaction)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _interfaceStep.IStep_Done(this, _HandlerInstance, _StepSetIdNumber, _CurrentStepHashed);
            }
        }

        void ITransactionStop.ITransactionStopFailed(object systemReferenceTransaction, object clientReferenceTransaction, string description, string sqlState)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                // The failure description and sqlState are not passed on; the failure reaches the
                // owner only as an ordinary IStep_Done.
                _interfaceStep.IStep_Done(this, _HandlerInstance, _StepSetIdNumber, _CurrentStepHashed);
            }
        }

        //--------------------------------------------------------------------------
        internal void Start()
        {
            // Must be called once after construction. Crash protection answers through
            // NoCrashEntryFound or WithCrashEntryFound, and this object is passed for two of the
            // arguments.
            _CrashProtection = new StepControlCrashProtection();

            _CrashProtection.Start(this, this, _SystemPoolOrMirror, _StepControlTables,
                    _StepSetIdNumber, _Hash1, _Hash2, _CurrentStepHashed);
        }

        //--------------------------------------------------------------------------
        private void SendUnattendedAlarmCancelled(Enum StepSetid, string Step, long Hash1, long Hash2, string comment)
        {
            // Builds a repeating status message with step name and step set id as key fields and
            // the hashes and description as plain fields, then sends it through fcr. The three
            // alarm helpers differ only in the error code.
            var unAttendedAlarm = new StatusMessage(StatusInterfaceData.EErrorType.eRepeating,
                StatusInterfaceData.EError.eErrorStepControlCancelled);

            unAttendedAlarm.AddKeyField(StatusInterfaceData.EField.eFieldStepName, Step);
            unAttendedAlarm.AddKeyField(StatusInterfaceData.EField.eFieldStepSetId, StepSetId.ToString());

            unAttendedAlarm.AddField(StatusInterfaceData.EField.eFieldStepHash1, Hash1.ToString());
            unAttendedAlarm.AddField(StatusInterfaceData.EField.eFieldStepHash2, Hash2.ToString());

            unAttendedAlarm.AddField(StatusInterfaceData.EField.eFieldDescription, comment);

            cynotor.ng.fcr.Send(unAttendedAlarm);
        }

        //--------------------------------------------------------------------------
        private void SendUnattendedAlarmStepTimeout(Enum StepSetid, string Step, long Hash1, long Hash2, string comment)
        {
            // Timeout alarm, same layout as the cancelled alarm.
            var unAttendedAlarm = new StatusMessage(StatusInterfaceData.EErrorType.eRepeating,
                StatusInterfaceData.EError.eErrorStepControlStepTimeout);

            unAttendedAlarm.AddKeyField(StatusInterfaceData.EField.eFieldStepName, Step);
            unAttendedAlarm.AddKeyField(StatusInterfaceData.EField.eFieldStepSetId, StepSetId.ToString());

            unAttendedAlarm.AddField(StatusInterfaceData.EField.eFieldStepHash1, Hash1.ToString());
            unAttendedAlarm.AddField(StatusInterfaceData.EField.eFieldStepHash2, Hash2.ToString());

            unAttendedAlarm.AddField(StatusInterfaceData.EField.eFieldDescription, comment);

            cynotor.ng.fcr.Send(unAttendedAlarm);
        }

        //--------------------------------------------------------------------------
        private void SendUnattendedAlarmMaxSequenceReached(Enum StepSetid, string Step, long Hash1, long Hash2, string comment)
        {
            // Max-sequence alarm, same layout as the cancelled alarm.
            var unAttendedAlarm = new StatusMessage(StatusInterfaceData.EErrorType.eRepeating,
                StatusInterfaceData.EError.eErrorStepControlMaxSequenceReached);

            unAttendedAlarm.AddKeyField(StatusInterfaceData.EField.eFieldStepName, Step);
            unAttendedAlarm.AddKeyField(StatusInterfaceData.EField.eFieldStepSetId, StepSetId.ToString());

            unAttendedAlarm.AddField(StatusInterfaceData.EField.eFieldStepHash1, Hash1.ToString());
            unAttendedAlarm.AddField(StatusInterfaceData.EField.eFieldStepHash2, Hash2.ToString());

            unAttendedAlarm.AddField(StatusInterfaceData.EField.eFieldDescription, comment);

            cynotor.ng.fcr.Send(unAttendedAlarm);
        }

        //--------------------------------------------------------------------------
        bool StopExecutionGuard()
        {
            // Returns false after cancelling a running guard timer, so the caller goes on to end
            // the step. Returns true when there is no timer, and every caller then returns at
            // once.
            if (_TimerExecutionGuard != null)
            {
                cynotor.ng.timersv2.Cancel(ref _TimerExecutionGuard);
                return false;
            }
            return true;
        }

        #region IStepControlCrashProtection

        //----------------------------------------------------------------------
        void IStepControlCrashProtectionStart.IStepControlCrashProtectionStart_NoCrashEntryFound(
            object systemRefCrashProtection, object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                // The guard is started before the handler is called, so the handler's end call
                // finds it and can cancel it.
                StartStepExecutionGuardTimer();

                // Substeps and steps go to different handler interfaces; each receives the
                // handler's client reference and this object as its step.
                if (_MyStepType == StepType.ExecutingSubStep)
                {
                    CLogTrace.Instance.FwTrace(Activity.StepControl,
                        "Begin executing substep Stepsetid:{0} Step:{1} for Hash1:{2} Hash2:{3}",
                        _HandlerInstance.StepSetId,
                        _HandlerInstance.StepToListenFor, _Hash1, _Hash2);
                    _ItfSubStepHandler.ISubStepHandler_Execute(_HandlerInstance, _HandlerInstance.ClientReference, this);
                }
                else
                {
                    CLogTrace.Instance.FwTrace(Activity.StepControl,
                        "Begin executing step Stepsetid:{0} Step:{1} for Hash1:{2} Hash2:{3}",
                        _HandlerInstance.StepSetId,
                        _HandlerInstance.StepToListenFor, _Hash1, _Hash2);
                    _ItfStepHandler.IStepHandler_Execute(_HandlerInstance, _HandlerInstance.ClientReference, this);
                }
            }
        }

        //----------------------------------------------------------------------
        void IStepControlCrashProtectionStart.IStepControlCrashProtectionStart_WithCrashEntryFound(
            object systemRefCrashProtection, object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                // When CrashEntryFound is set, this step handles the crash entry itself; otherwise
                // it is aborted.
                if (CrashEntryFound)
                {
                    // After a restart following a crash, the step is not run again. For current
                    // step "Validate", the next step becomes "Crashed_Validate", with the stored
                    // state saved unchanged and comment "Marked as crashed". No guard timer is
                    // started, and the internal end paths do not need one.
                    if (cynotor.ng.IsStartedAfterCrash)
                    {
                        if (_MyStepType == StepType.ExecutingSubStep)
                        {
                            cynotor.ng.guard.SendMailToProgrammer(
                                "Substep marked as crashed StepSetid:{0} Step:{1} Hash1:{2} Hash2:{3}", _StepSetId,
                                _CurrentStep,
                                _Hash1, _Hash2);
                            var newStep = "Crashed_" + _CurrentStep;
                            StopCommitAndDoNextSubStep_Internal(newStep, _MyState.Value, "Marked as crashed");
                        }
                        else
                        {
                            cynotor.ng.guard.SendMailToProgrammer(
                                "Step marked as crashed StepSetid:{0} Step:{1} Hash1:{2} Hash2:{3}", _StepSetId,
                                _CurrentStep,
                                _Hash1, _Hash2);
                            var newStep = "Crashed_" + _CurrentStep;
                            StopAndCommit_Internal(newStep, _MyState.Value, "Marked as crashed");
                        }
                    }
                    else
                    {
                        // Without a restart the abandoned step is run again from the start, with a
                        // fresh guard timer, like a first run.
                        StartStepExecutionGuardTimer();

                        if (_MyStepType == StepType.ExecutingSubStep)
                        {
                            cynotor.ng.logtrace.Log("Resuming abandoned substep StepSetid:{0} Step:{1} Hash1:{2} Hash2:{3}",
                                _StepSetId,
                                _CurrentStep, _Hash1, _Hash2);

                            _ItfSubStepHandler.ISubStepHandler_Execute(_HandlerInstance, _HandlerInstance.ClientReference, this);
                        }
                        else
                        {
                            cynotor.ng.logtrace.Log("Resuming abandoned step StepSetid:{0} Step:{1} Hash1:{2} Hash2:{3}",
                                _StepSetId,
                                _CurrentStep,
                                _Hash1, _Hash2);

                            _ItfStepHandler.IStepHandler_Execute(_HandlerInstance, _HandlerInstance.ClientReference, this);
                        }
                    }
                }
                else
                {
                    // The step is not run. A cancelled alarm is sent, and after
                    // TimeoutCancelAndAbortMs ITimers.Expired rolls the transaction back and
                    // reports IStep_Done.
                    cynotor.ng.logtrace.Log(
                        "Due to existence of crash entry the current step was aborted StepSetid:{0} Step:{1} Hash1:{2} Hash2:{3}",
                        _StepSetId,
                        _CurrentStep, _Hash1, _Hash2);

                    SendUnattendedAlarmCancelled(_StepSetId, _CurrentStep, _Hash1, _Hash2,
                        "Due to existence of crash entry the current step was aborted");

                    cynotor.ng.timersv2.Start(TimeoutCancelAndAbortMs, this, null, out _TimerCrashedCancelAbort);
                }
            }
        }

        //--------------------------------------------------------------------------
        private void StartStepExecutionGuardTimer()
        {
            // Values of 1000 ms or less are replaced. For example, 500 or exactly 1000 logs a line
            // and uses 120000 ms, while 1001 is used as given.
            if (TimeoutWhenStepExecutesForMs > 1000)
                cynotor.ng.timersv2.Start((uint)TimeoutWhenStepExecutesForMs, this, null, out _TimerExecutionGuard);
            else
            {
                cynotor.ng.logtrace.Log(
                    "Because of a strange timeout interval of {0} (ms) the default timeout of {1} (ms) was set",
                    TimeoutWhenStepExecutesForMs, MaxStepExecutionTimeMs);
                cynotor.ng.timersv2.Start(MaxStepExecutionTimeMs, this, null, out _TimerExecutionGuard);
            }
        }

        //----------------------------------------------------------------------
        void IStepControlCrashProtectionEnd.IStepControlCrashProtectionEnd_Completed(
            object systemRefCrashProtection, object clientReference, bool commitWork)
        {
            // commitWork true commits with this object as the ITransactionStop callback, so
            // IStep_Done comes later from that callback. commitWork false may send the cancelled
            // alarm, rolls back, clears the handle and reports IStep_Done here.
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                if (_SystemReferenceTransaction != null)
                {
                    if (commitWork)
                    {
                        CLogTrace.Instance.FwTrace(Activity.StepControl, "Commit transaction for hash1:{0} hash2:{1}",
                            _Hash1, _Hash2);
                        cynotor.ng.dbsV2.transaction.StopAndCommit(_SystemReferenceTransaction, this);
                    }
                    else
                    {
                        CLogTrace.Instance.FwTrace(Activity.StepControl, "Abort transaction for hash1:{0} hash2:{1}",
                            _Hash1, _Hash2);
                        // _SendCancelFcr is true unless CancelAndAbort was called with false.
                        if (_SendCancelFcr)
                            SendUnattendedAlarmCancelled(_StepSetId, _CurrentStep, _Hash1, _Hash2,"The step was programmatically aborted");
                        cynotor.ng.dbsV2.transaction.CancelAndRollback(_SystemReferenceTransaction);
                        // Cleared so that a later completion takes the branch below instead of
                        // rolling back a second time.
                        _SystemReferenceTransaction = null;
                        _interfaceStep.IStep_Done(this, _HandlerInstance, _StepSetIdNumber, _CurrentStepHashed);
                    }
                }
                else
                {
                    // With no transaction left there is nothing to commit or roll back, but the
                    // owner still receives IStep_Done.
                    CLogTrace.Instance.FwTrace(Activity.StepControl, "Transaction already aborted? for hash1:{0} hash2:{1}",
                        _Hash1, _Hash2);
                    _interfaceStep.IStep_Done(this, _HandlerInstance, _StepSetIdNumber, _CurrentStepHashed);
                }
            }
        }

        #endregion

        #region Task_StopAndCommitProtection

        //----------------------------------------------------------------------
        void ITaskStopAndCommit.ITaskStopAndCommit_Error(object systemRefTask, object clientReference,
            string description)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                CLogTrace.Instance.FwTrace(Activity.StepControl, "StopAndCommit error for Stepsetid:{0} Step:{1} for Hash1:{2} Hash2:{3}",
                            _HandlerInstance.StepSetId,
                            _HandlerInstance.StepToListenFor, _Hash1, _Hash2);
                // A failed write releases protection with false, so the transaction is rolled back
                // instead of committed.
                _TaskStopAndCommit = null;

                _CrashProtection.RemoveProtection(this, false);
            }
        }

        //----------------------------------------------------------------------
        void ITaskStopAndCommit.ITaskStopAndCommit_Ok(object systemRefTask, object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                // A successful write releases protection with true, which leads to the commit.
                _TaskStopAndCommit = null;

                _CrashProtection.RemoveProtection(this, true);
            }
        }

        #endregion

        #region Task_StopCommitAndFinalizeProtection

        //----------------------------------------------------------------------
        void ITaskStopCommitAndFinish.ITaskStopCommitAndFinish_Error(object systemRefTask, object clientReference,
            string description)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                CLogTrace.Instance.FwTrace(Activity.StepControl, "StopCommitAndFinalize error for Stepsetid:{0} Step:{1} for Hash1:{2} Hash2:{3}",
                            _HandlerInstance.StepSetId,
                            _HandlerInstance.StepToListenFor, _Hash1, _Hash2);
                // Same error handling as StopAndCommit: clear the task, release with false.
                _TaskStopCommitAndFinish = null;

                _CrashProtection.RemoveProtection(this, false);
            }
        }

        //----------------------------------------------------------------------
        void ITaskStopCommitAndFinish.ITaskStopCommitAndFinish_Ok(object systemRefTask, object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                // Same as the StopAndCommit success: clear the task, release with true.
                _TaskStopCommitAndFinish = null;

                _CrashProtection.RemoveProtection(this, true);
            }
        }

        #endregion

        #region Task_StopAndRemoveProtection

        //----------------------------------------------------------------------
        void ITaskStopAndRemove.ITaskStopAndCommit_Error(object systemRefTask, object clientReference,
            string description)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                // Remove task failure: release with false, which leads to the rollback.
                _TaskStopAndRemove = null;

                _CrashProtection.RemoveProtection(this, false);
            }
        }

        //----------------------------------------------------------------------
        void ITaskStopAndRemove.ITaskStopAndCommit_Ok(object systemRefTask, object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                // Remove task success: release with true, which leads to the commit.
                _TaskStopAndRemove = null;

                _CrashProtection.RemoveProtection(this, true);
            }
        }

        #endregion

        #region Task_StopAndStartSubStepProtection

        //----------------------------------------------------------------------
        void ITaskStopCommitAndStartSubStep.ITaskStopCommitAndStartSubStep_Error(object systemRefTask,
            object clientReference, string description)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                // The substep start failed to write: release with false.
                _TaskStopAndStartSubStep = null;

                _CrashProtection.RemoveProtection(this, false);
            }
        }

        //----------------------------------------------------------------------
        void ITaskStopCommitAndStartSubStep.ITaskStopCommitAndStartSubStep_Ok(object systemRefTask,
            object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                // The substep start was written: release with true.
                _TaskStopAndStartSubStep = null;

                _CrashProtection.RemoveProtection(this, true);
            }
        }

        #endregion

        #region Task_StopAndReturnFromSubStepProtection

        //----------------------------------------------------------------------
        void ITaskStopAndReturnFromSubStep.ITaskStopAndReturnFromSubStep_Error(object systemRefTask,
            object clientReference, string description)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                // The return from the substep failed to write: release with false.
                _TaskStopAndReturnFromSubStep = null;

                _CrashProtection.RemoveProtection(this, false);
            }
        }

        //----------------------------------------------------------------------
        void ITaskStopAndReturnFromSubStep.ITaskStopAndReturnFromSubStep_Ok(object systemRefTask,
            object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                // The return from the substep was written: release with true.
                _TaskStopAndReturnFromSubStep = null;

                _CrashProtection.RemoveProtection(this, true);
            }
        }

        #endregion

        #region Task_StopCommitAndDoSubStepProtection

        //----------------------------------------------------------------------
        void ITaskStopCommitAndDoSubStep.ITaskStopCommitAndDoSubStep_Error(object systemRefTask,
            object clientReference, string description)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                // The next-substep write failed: release with false.
                _TaskStopCommitAndDoSubStep = null;

                _CrashProtection.RemoveProtection(this, false);
            }
        }

        //----------------------------------------------------------------------
        void ITaskStopCommitAndDoSubStep.ITaskStopCommitAndDoSubStep_Ok(object systemRefTask, object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                // The next-substep write succeeded: release with true.
                _TaskStopCommitAndDoSubStep = null;

                _CrashProtection.RemoveProtection(this, true);
            }
        }

        #endregion

        #region Timers

        //----------------------------------------------------------------------
        void ITimers.Expired(object SystemReference, object ClientReference)
        {
            // Tells the three timers apart by comparing references with the stored handles; a
            // handle that matches none of them mails the programmer.
            if (SystemReference == _TimerCancelAbort)
            {
                // The handle is cleared first. Releasing with false leads to the rollback, and the
                // cancelled alarm follows unless CancelAndAbort asked to suppress it.
                _TimerCancelAbort = null;
                _CrashProtection.RemoveProtection(this, false);
                _interfaceStep.IStep_StepCancelTimerEnd();
            }
            else if (SystemReference == _TimerCrashedCancelAbort)
            {
                // The crash-entry abort rolls back directly and reports IStep_Done without going
                // through crash protection.
                _TimerCrashedCancelAbort = null;
                cynotor.ng.dbsV2.transaction.CancelAndRollback(_SystemReferenceTransaction);
                _SystemReferenceTransaction = null;
                _interfaceStep.IStep_Done(this, _HandlerInstance, _StepSetIdNumber, _CurrentStepHashed);
            }
            else if (SystemReference == _TimerExecutionGuard)
            {
                // Clearing the handle first makes any late end call from the handler return at
                // StopExecutionGuard, so the timeout outcome below is the one that stands.
                _TimerExecutionGuard = null; 
                // Normal and returning steps commit to a new step; an executing substep moves to
                // another substep.
                switch (_MyStepType)
                {
                    case StepType.Normal:
                    case StepType.ReturningFromSubStep :
					{
						var failureMessage = String.Format(
						"Step with stepsetid:{0} step:{1} is taking longer than {2} ms",
						_StepSetId, MyStep, TimeoutWhenStepExecutesForMs);
						cynotor.ng.logtrace.Log(failureMessage);
						cynotor.ng.guard.SendMailToProgrammer(failureMessage);
						SendUnattendedAlarmStepTimeout(_StepSetId, _NextStepToExecute,
					_Hash1, _Hash2,
						  String.Format("Step timeout hit ({0} ms)", TimeoutWhenStepExecutesForMs));

						// For MyStep "Validate" with no override, the target is
						// "Validate_StepTimeoutHit" and the current state is saved unchanged.
						if (StepToExecuteOnStepTimeout == null)
							StopAndCommit_Internal(MyStep.ToString() + "_StepTimeoutHit", _MyState.Value,
								"Step timeout hit");
						else
							StopAndCommit_Internal(StepToExecuteOnStepTimeout.ToString(), _MyState.Value,
								"Step timeout hit");
							}
                        break;
                    case StepType.ExecutingSubStep:
                        {
                            var failureMessage = String.Format(
                                "SubStep with substepsetid:{0} step:{1} is taking longer than {2} ms",
                                _StepSetId, MyStep, TimeoutWhenStepExecutesForMs);
                            cynotor.ng.logtrace.Log(failureMessage);
                            cynotor.ng.guard.SendMailToProgrammer(failureMessage);
                            SendUnattendedAlarmStepTimeout(_StepSetId, _NextStepToExecute,
                                _Hash1, _Hash2,
                                  String.Format("Step timeout hit ({0} ms)", TimeoutWhenStepExecutesForMs));
                            // The substep timeout follows the same naming, such as
                            // "Check_StepTimeoutHit" when no override is set.
                            if (StepToExecuteOnStepTimeout == null)
                                StopCommitAndDoNextSubStep_Internal(MyStep.ToString() + "_StepTimeoutHit", _MyState.Value,
                                    "Substep timeout hit"); 
                            else
                                StopCommitAndDoNextSubStep_Internal(StepToExecuteOnStepTimeout.ToString(), _MyState.Value,
                                    "Substep timeout hit"); 
                        }
                        break;
                }
            }
            else cynotor.ng.guard.SendMailToProgrammer("Timer fired and don't know what to do");
        }

        #endregion
    }
}
