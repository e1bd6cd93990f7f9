/*
 * Internal outcome callbacks for a task that stops and commits a step and then starts a sub-step:
 * success or a described error.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.DbsV2.StepControl.Step.Private
{
    internal interface ITaskStopCommitAndStartSubStep
    {
        void ITaskStopCommitAndStartSubStep_Error(object systemRefTask, object clientReference, string description    );
        void ITaskStopCommitAndStartSubStep_Ok   (object systemRefTask, object clientReference)   ;
    }
}
