/*
 * Internal outcome callbacks for a task that stops, commits and does a sub-step: success or a
 * described error.
 */
namespace Cynotor.Ng.DbsV2.StepControl.Step.Private
{
    internal interface ITaskStopCommitAndDoSubStep
    {
        void ITaskStopCommitAndDoSubStep_Error(object systemRefTask, object clientReference, string description)   ;
        void ITaskStopCommitAndDoSubStep_Ok(object systemRefTask, object clientReference)   ;
    }
}
