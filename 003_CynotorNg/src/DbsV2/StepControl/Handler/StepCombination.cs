/*
 * Typed wrappers that pair a step-control step or substep with a pooled, strongly typed message.
 * Each wrapper takes its message or messages from a MessageCache when it is built and forwards
 * step properties and control calls to the wrapped base object. After a terminating call such as
 * StopAndCommit, CancelAndAbort or StopAndRemove, it hands the messages back to the cache. A
 * wrapper should therefore end with one terminating call, after which its message may be given to
 * another step and must not be used. MessageCache is a queue-backed pool that creates new
 * instances only when it is empty.
 */
using System;
using System.Collections.Generic;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.DbsV2.StepControl.Step;

namespace Cynotor.Ng.DbsV2.StepControl.Handler
{
    /// <summary>
    /// Wraps one Step.Step with one message of type MyStepMessage. The wrapper also derives from
    /// Step.Step, but each member shown reads from or calls _myBase rather than its own base state.
    /// </summary>
    public class Step<MyStepMessage> : Step.Step
                                        where MyStepMessage : StepMessageBase, new()
    {
        /// <summary>
        /// The step that all properties and control calls are forwarded to.
        /// </summary>
        private Step.Step _myBase;
        private MessageCache<MyStepMessage> _Cache;
        /// <summary>
        /// Set by the first ReleaseStepMessage so that the message goes back to the cache only
        /// once.
        /// </summary>
        private Boolean _MessageReleased;

        internal Step(Step.Step myBase, MessageCache<MyStepMessage> messageCache)
        {
            _myBase = myBase;
            _Cache = messageCache;
            // Takes a recycled instance if the cache has one, otherwise a new one. A recycled
            // instance still holds whatever it held when it was released.
            StepMessage = _Cache.Fetch;
            _MessageReleased = false;
        }

        public MyStepMessage StepMessage { get; private set; }

        public object systemReferenceTransaction { get { return _myBase.systemReferenceTransaction; } }
        public int Sequence { get { return _myBase.Sequence; } }
        public long Hash1 { get { return _myBase.Hash1; } }
        public long Hash2 { get { return _myBase.Hash2; } }
        public long UserInfo { get { return _myBase.UserInfo; } set { _myBase.UserInfo = value; } }
        public CBinaryField StepState { get { return _myBase.StepState; } }
        /// <summary>
        /// UserData returns the same StepState field as StepState, under a second name;
        /// SubStepUserData below likewise reads SubStepState.
        /// </summary>
        public CBinaryField UserData { get { return _myBase.StepState; } }
        public object ClientReference { get { return _myBase.ClientReference; } }
        public long MyStepHashed { get { return _myBase.MyStepHashed; } }
        public String MyStep { get { return _myBase.MyStep; } }
        public StepType MyStepType { get { return _myBase.MyStepType; } }
        public CBinaryField SubStepUserData { get { return _myBase.SubStepState; } }
        public CBinaryField SubStepState { get { return _myBase.SubStepState; } }
        public string Comment { get { return _myBase.Comment; } set { _myBase.Comment = value; } }
        public int TimeoutWhenStepExecutesForMs { get { return _myBase.TimeoutWhenStepExecutesForMs; } set { _myBase.TimeoutWhenStepExecutesForMs = value; } }
        public Enum StepToExecuteOnStepTimeout { get { return _myBase.StepToExecuteOnStepTimeout; } set { _myBase.StepToExecuteOnStepTimeout = value; } }

        /// <summary>
        /// Records a failure that has no exception. ieFailed is marked present and tagged with the
        /// current step and the description, with the exception message and stack trace blanked.
        /// The programmer is mailed, then the step is committed to nextStepToExecute with
        /// StepMessage as payload and the description as comment, which also releases the message.
        /// </summary>
        public void StopWithError(String errorDescription, Enum nextStepToExecute)
        {
            StepMessage.ieFailed.Present = true;
            StepMessage.ieFailed.StepWhereProblemOccured = this.MyStep;
            StepMessage.ieFailed.ExceptionMessage = "";
            StepMessage.ieFailed.StackTrace = "";
            StepMessage.ieFailed.Description = errorDescription;            
            cynotor.ng.guard.SendMailToProgrammer(errorDescription);
            StopAndCommit(nextStepToExecute, StepMessage, errorDescription);
        }
        /// <summary>
        /// Each terminating call forwards to the base step before releasing. A message passed as
        /// userMessage, such as StepMessage from StopWithError, is therefore handed over before the
        /// cache can reissue it.
        /// </summary>
        public void CancelAndAbort(bool sendCancelFcr = true)
        {
            _myBase.CancelAndAbort(sendCancelFcr);
            ReleaseStepMessage();
        }

        public void StopAndCommit(Enum nextStepToExecute, CMessage userMessage, String comment = "", params object[] args)
        {
            _myBase.StopAndCommit(nextStepToExecute, userMessage, comment, args);
            ReleaseStepMessage();
        }
        public void StopCommitAndFinish(Enum nextStepToExecute, CMessage userMessage, String comment = "", params object[] args)
        {
            _myBase.StopCommitAndFinish(nextStepToExecute, userMessage, comment, args);
            ReleaseStepMessage();
        }
        public void StopCommitAndStartSubStep(Enum subStepSetId, Enum subStep, CMessage subSetMessage, Enum resumeStep, CMessage resumeMessage)
        {
            _myBase.StopCommitAndStartSubStep(subStepSetId, subStep, subSetMessage, resumeStep, resumeMessage);
            ReleaseStepMessage();
        }
        public void StopAndRemove()
        {
            _myBase.StopAndRemove();
            ReleaseStepMessage();
        }

        /// <summary>
        /// Returns the message to the cache on the first call only. A second call does not enqueue
        /// the same instance twice, which would let two later steps share it; instead it mails the
        /// programmer with the step's hash pair. This can happen when a handler calls StopAndCommit
        /// and then throws, so the generic handler commits again.
        /// </summary>
        private void ReleaseStepMessage()
        {
            if (!_MessageReleased)
            {
                _Cache.Release(StepMessage);
                _MessageReleased = true;
                return;
            }
            cynotor.ng.guard.SendMailToProgrammer("Step has been released twice => programmer error, Hash {0}-{1}", Hash1, Hash2);
        }
    }

    /// <summary>
    /// Variant holding two pooled messages, one for the step and one for a substep, each taken from
    /// its own cache.
    /// </summary>
    public class Step<MyStepMessage, MySubStepMessage> : Step.Step
                                                            where MyStepMessage : StepMessageBase, new()
                                                            where MySubStepMessage : StepMessageBase, new()
    {
        private Step.Step _myBase;
        private MessageCache<MyStepMessage> _Cache;
        private MessageCache<MySubStepMessage> _CacheSub;

        public MyStepMessage StepMessage { get; private set; }
        public MySubStepMessage SubStepMessage { get; private set; }

        internal Step(Step.Step myBase, MessageCache<MyStepMessage> cache, MessageCache<MySubStepMessage> cachesub)
        {
            _myBase = myBase;
            _Cache = cache;
            _CacheSub = cachesub;
            // Both messages are fetched at construction, so both caches are drawn from even if the
            // substep message is never used.
            StepMessage = _Cache.Fetch;
            SubStepMessage = _CacheSub.Fetch;
        }

        public object systemReferenceTransaction { get { return _myBase.systemReferenceTransaction; } }
        public int Sequence { get { return _myBase.Sequence; } }
        public long Hash1 { get { return _myBase.Hash1; } }
        public long Hash2 { get { return _myBase.Hash2; } }
        public long UserInfo { get { return _myBase.UserInfo; } set { _myBase.UserInfo = value; } }
        public CBinaryField StepState { get { return _myBase.StepState; } }
        public CBinaryField UserData { get { return _myBase.StepState; } }
        public object ClientReference { get { return _myBase.ClientReference; } }
        public long MyStepHashed { get { return _myBase.MyStepHashed; } }
        public String MyStep { get { return _myBase.MyStep; } }
        public StepType MyStepType { get { return _myBase.MyStepType; } }
        public CBinaryField SubStepState { get { return _myBase.SubStepState; } }
        public CBinaryField SubStepUserData { get { return _myBase.SubStepState; } }
        public string Comment { get { return _myBase.Comment; } set { _myBase.Comment = value; } }
        public int TimeoutWhenStepExecutesForMs { get { return _myBase.TimeoutWhenStepExecutesForMs; } set { _myBase.TimeoutWhenStepExecutesForMs = value; } }
        public Enum StepToExecuteOnStepTimeout { get { return _myBase.StepToExecuteOnStepTimeout; } set { _myBase.StepToExecuteOnStepTimeout = value; } }

        public void StopWithError(String errorDescription, Enum nextStepToExecute)
        {
            StepMessage.ieFailed.Present = true;
            StepMessage.ieFailed.StepWhereProblemOccured = this.MyStep;
            StepMessage.ieFailed.ExceptionMessage = "";
            StepMessage.ieFailed.StackTrace = "";
            StepMessage.ieFailed.Description = errorDescription;

            cynotor.ng.guard.SendMailToProgrammer(errorDescription);
            StopAndCommit(nextStepToExecute, StepMessage, errorDescription);
        }

        /// <summary>
        /// Terminating calls here release both messages with no released flag, so each wrapper
        /// instance should see only one of them.
        /// </summary>
        public void CancelAndAbort(bool sendCancelFcr = true)
        {
            _myBase.CancelAndAbort(sendCancelFcr);
            _Cache.Release(StepMessage);
            _CacheSub.Release(SubStepMessage);
        }

        public void StopAndCommit(Enum nextStepToExecute, CMessage userMessage, String comment = "", params object[] args)
        {
            _myBase.StopAndCommit(nextStepToExecute, userMessage, comment);
            _Cache.Release(StepMessage);
            _CacheSub.Release(SubStepMessage);
        }
        public void StopCommitAndFinish(Enum nextStepToExecute, CMessage userMessage, String comment = "", params object[] args)
        {
            _myBase.StopCommitAndFinish(nextStepToExecute, userMessage, comment);
            _Cache.Release(StepMessage);
            _CacheSub.Release(SubStepMessage);
        }
        public void StopCommitAndStartSubStep(Enum subStepSetId, Enum subStep, CMessage subSetMessage, Enum resumeStep, CMessage resumeMessage)
        {
            _myBase.StopCommitAndStartSubStep(subStepSetId, subStep, subSetMessage, resumeStep, resumeMessage);
            _Cache.Release(StepMessage);
            _CacheSub.Release(SubStepMessage);
        }
        public void StopAndRemove()
        {
            _myBase.StopAndRemove();
            _Cache.Release(StepMessage);
            _CacheSub.Release(SubStepMessage);
        }

    }
    /// <summary>
    /// Substep counterpart of Step&lt;MyStepMessage&gt;, with one pooled message, forwarded
    /// properties and a release after each ending call.
    /// </summary>
    public class SubStep<MySubStepMessage>  : SubStep
                                            where MySubStepMessage : StepMessageBase, new()
    {
        private SubStep _myBase;
        private MessageCache<MySubStepMessage> _Cache;

        public MySubStepMessage SubStepMessage { get; private set; }
        internal SubStep(SubStep myBase, MessageCache<MySubStepMessage> cache)
        {
            _myBase = myBase;
            _Cache = cache;
            SubStepMessage = cache.Fetch;
        }

        public object systemReferenceTransaction { get { return _myBase.systemReferenceTransaction; } }
        public long Hash1 { get { return _myBase.Hash1; } }
        public long Hash2 { get { return _myBase.Hash2; } }
        public long UserInfo { get { return _myBase.UserInfo; } set { _myBase.UserInfo = value; } }
        public CBinaryField UserData { get { return _myBase.SubStepState; } }
        public CBinaryField SubStepState { get { return _myBase.SubStepState; } }
        public object ClientReference { get { return _myBase.ClientReference; } }
        public long MyStepHashed { get { return _myBase.MyStepHashed; } }
        public String MyStep { get { return _myBase.MyStep; } }
        public string Comment { get { return _myBase.Comment; } set { _myBase.Comment = value; } }
        public int TimeoutWhenStepExecutesForMs { get { return _myBase.TimeoutWhenStepExecutesForMs; } set { _myBase.TimeoutWhenStepExecutesForMs = value; } }
        public Enum StepToExecuteOnStepTimeout { get { return _myBase.StepToExecuteOnStepTimeout; } set { _myBase.StepToExecuteOnStepTimeout = value; } }

        /// <summary>
        /// Same failure recording as the step wrappers. Here, though, the substep continues with
        /// nextStepToExecute as its next substep through StopCommitAndDoNextSubStep, which also
        /// releases the message.
        /// </summary>
        public void StopWithError(String errorDescription, Enum nextStepToExecute)
        {
            SubStepMessage.ieFailed.Present = true;
            SubStepMessage.ieFailed.StepWhereProblemOccured = this.MyStep;
            SubStepMessage.ieFailed.ExceptionMessage = "";
            SubStepMessage.ieFailed.StackTrace = "";
            SubStepMessage.ieFailed.Description = errorDescription;
            cynotor.ng.guard.SendMailToProgrammer(errorDescription);
            StopCommitAndDoNextSubStep(nextStepToExecute, SubStepMessage, errorDescription);
        }

        public void CancelAndAbort(bool sendCancelFcr = true)
        {
            _myBase.CancelAndAbort(sendCancelFcr);
            _Cache.Release(SubStepMessage);
        }

        /// <summary>
        /// Hands subStepResult to the base substep, then returns the substep message to the cache.
        /// </summary>
        public void StopAndReturnFromSubStep(CMessage subStepResult)
        {
            _myBase.StopAndReturnFromSubStep(subStepResult);
            _Cache.Release(SubStepMessage);
        }
        public void StopCommitAndDoNextSubStep(Enum nextSubStep, CMessage subUserMessage, String comment = "", params object[] args)
        {
            _myBase.StopCommitAndDoNextSubStep(nextSubStep, subUserMessage, comment, args);
            _Cache.Release(SubStepMessage);
        }
    }

    /// <summary>
    /// Per-handler pool of message instances. It has no upper bound and keeps every released
    /// message.
    /// </summary>
    internal class MessageCache<TMessage> where TMessage : CMessage, new()
    {
        private Queue<TMessage> _Cache;
        public MessageCache()
        {
            _Cache = new Queue<TMessage>();
        }

        /// <summary>
        /// Dequeues in release order and allocates with new TMessage() only on an empty queue,
        /// which the new() constraint allows. Example: after two releases, two fetches reuse those
        /// instances and a third fetch creates a new one.
        /// </summary>
        public TMessage Fetch
        {
            get
            {
                if (_Cache.Count == 0)
                    return new TMessage();

                return _Cache.Dequeue();
            }
        }
        /// <summary>
        /// Queues the instance as given; nothing here checks for duplicates or clears its content.
        /// </summary>
        public void Release(TMessage message)
        {
            _Cache.Enqueue(message);
        }
    }
}
