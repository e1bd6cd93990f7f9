/*
 * Internal outcome callbacks for a stop, commit and finish task: success or an error with a
 * description.
 */
namespace Cynotor.Ng.DbsV2.StepControl.Step.Private
{
    internal interface ITaskStopCommitAndFinish
    {
        void ITaskStopCommitAndFinish_Error(object systemRefTask, object clientReference, string description)   ;
        void ITaskStopCommitAndFinish_Ok(object systemRefTask, object clientReference);
    }
}
