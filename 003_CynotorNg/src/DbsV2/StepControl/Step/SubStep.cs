using System;
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.DbsV2.StepControl.Step
{
    /// <summary>
    /// The sub-step handed to a sub-step handler. It is ended either by returning to the caller or
    /// by moving on to another sub-step.
    /// </summary>
    public interface SubStep
    {
        object      systemReferenceTransaction      { get; } // For advanced usage only

        /// <summary>
        /// Hash1 and Hash2 identify the sub-step row.
        /// </summary>
        long        Hash1                           { get; }
        long        Hash2                           { get; }
        // Should/Will not be cleared
        long        UserInfo                        { get; set; }
        [Obsolete("UserData is obsolete use SubStepState instead")]
        CBinaryField    UserData                    { get; }
        /// <summary>
        /// Binary state of the sub-step, which replaces UserData.
        /// </summary>
        CBinaryField    SubStepState                { get; }
        object      ClientReference                 { get; }

        // If you are STRING groups ofsubsteps together then you need to look inside your
        // state for index information.
        long        MyStepHashed                    { get; }    
        /// <summary>
        /// Name of the sub-step that is running.
        /// </summary>
        string      MyStep                          { get; }

        string      Comment                         { get; set; }

        // 0 = infinite time.
        int         TimeoutWhenStepExecutesForMs { get; set; }

        // TimeoutWhenStepExecutesForMs = 0 / infinite 
        // and 
        // StepToExecuteOnStepTimeout   = null (error), 
        // The system will stop the step after 24 hours and commit it to the database.
        System.Enum StepToExecuteOnStepTimeout { get; set; }

        /// <summary>
        /// Ends the sub-step without committing. When sendCancelFcr is false, the cancel FCR is not
        /// sent.
        /// </summary>
        void CancelAndAbort(bool sendCancelFcr = true);
        /// <summary>
        /// Ends the sub-step and hands subStepResult back to the resume step of the step that
        /// started it.
        /// </summary>
        void StopAndReturnFromSubStep(Cynotor.Ng.Messaging.CMessage subStepResult);
        /// <summary>
        /// Commits and goes on to nextSubStep in the same sub-step set.
        /// </summary>
        void StopCommitAndDoNextSubStep(System.Enum nextSubStep, CMessage subUserMessage, string comment = "", params object[] args);
    }
}
