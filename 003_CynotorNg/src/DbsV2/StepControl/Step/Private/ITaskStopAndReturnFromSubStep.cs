/*
 * Internal outcome callbacks for a task that stops and returns from a sub-step: success or a
 * described error.
 */
namespace Cynotor.Ng.DbsV2.StepControl.Step.Private
{
    internal interface ITaskStopAndReturnFromSubStep
    {
        void ITaskStopAndReturnFromSubStep_Error(object systemRefTask, object clientReference, string description)   ;
        void ITaskStopAndReturnFromSubStep_Ok(object systemRefTask, object clientReference)   ;
    }
}
