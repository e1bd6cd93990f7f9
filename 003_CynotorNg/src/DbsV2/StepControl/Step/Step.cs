using System;
using System.Linq;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.DbsV2.StepControl.Step.Private;

namespace Cynotor.Ng.DbsV2.StepControl.Step
{
    /// <summary>
    /// Tells a handler why its step is running: a plain step, a step that runs a sub-step, or a
    /// step resuming after a sub-step returned.
    /// </summary>
    public enum StepType
    {
        Normal              = 0,
        ExecutingSubStep    = 1,
        ReturningFromSubStep = 2
    };

    /// <summary>
    /// The step handed to a handler. The handler ends it with exactly one of the Stop or Cancel
    /// calls.
    /// </summary>
    public interface Step
    {
        object      systemReferenceTransaction { get; } // For advanced usage only

        // For advanced usage only.
        int         Sequence                            { get; }
        /// <summary>
        /// Hash1 and Hash2 identify the step row. They are meant for advanced use.
        /// </summary>
        long        Hash1                               { get; }
        long        Hash2                               { get; }

        /// <summary>
        /// Free number kept with the step for the caller's own use.
        /// </summary>
        long        UserInfo                            { get; set; }
        [Obsolete("UserData is obsolete use StepState instead")]
        CBinaryField UserData                           { get; }
        /// <summary>
        /// Binary state stored with the step, which replaces UserData.
        /// </summary>
        CBinaryField StepState                          { get; }
        object      ClientReference                     { get; }

        /// <summary>
        /// Hashed form of MyStep, used for lookups.
        /// </summary>
        long        MyStepHashed                        { get; }
        string      MyStep                              { get; }
        StepType    MyStepType                          { get; }

        [Obsolete("SubStepUserData is obsolete use SubStepState instead")]
        CBinaryField SubStepUserData                    { get; }
        /// <summary>
        /// Binary state of the sub-step that is running or has just returned.
        /// </summary>
        CBinaryField SubStepState                       { get; }

        string      Comment                             { get; set; }

        // 0 = infinite time.
        int         TimeoutWhenStepExecutesForMs        { get; set; }

        // TimeoutWhenStepExecutesForMs = 0 / infinite 
        // and 
        // StepToExecuteOnStepTimeout   = null (error), 
        // The system will stop the step after 24 hours and commit it to the database.
        System.Enum StepToExecuteOnStepTimeout          { get; set; }

        /// <summary>
        /// Ends the step without committing. When sendCancelFcr is false, the cancel FCR is not
        /// sent.
        /// </summary>
        void    CancelAndAbort(bool sendCancelFcr = true);
        /// <summary>
        /// Commits the step and schedules nextStepToExecute. userMessage and the formatted comment
        /// are stored with it.
        /// </summary>
        void    StopAndCommit           (System.Enum nextStepToExecute, CMessage userMessage = null, string comment = "", params object[] args);
        /// <summary>
        /// Commits the step and ends the chain at finishingStep.
        /// </summary>
        void    StopCommitAndFinish     (System.Enum finishingStep, CMessage userMessage = null, string comment = "", params object[] args);
        /// <summary>
        /// Commits the step, starts subStep in subStepSetId with subSetMessage, and resumes at
        /// resumeStep with resumeMessage when the sub-step returns.
        /// </summary>
        void    StopCommitAndStartSubStep(System.Enum subStepSetId, System.Enum subStep, CMessage subSetMessage, System.Enum resumeStep, CMessage resumeMessage);
        void    StopAndRemove();   // In some cases this is needed and it only removes the step from stepcontrol processing.
    }
}
