/*
 * Internal outcome callbacks for a stop-and-commit task: success, or an error with a description.
 */
namespace Cynotor.Ng.DbsV2.StepControl.Step.Private
{
    internal interface ITaskStopAndCommit
    {
        void ITaskStopAndCommit_Error(object systemRefTask, object clientReference, string description)   ;
        void ITaskStopAndCommit_Ok(object systemRefTask, object clientReference)   ;
    }
}
