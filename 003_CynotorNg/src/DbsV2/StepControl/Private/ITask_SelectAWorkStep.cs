/*
 * Internal callbacks for a task selecting one work step: success passes the chosen
 * SelectedWorkSet, failure a description.
 */
namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    internal interface ITask_SelectAWorkStep
    {
         void ITask_SelectAWorkStep_Success(object systemReferenceTask, object clientReference, SelectedWorkSet workSet)       ;
        void ITask_SelectAWorkStep_Failed (object systemReferenceTask, object clientReference, string description)      ;
    }
}
