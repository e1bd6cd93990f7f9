/*
 * Internal callbacks for a step update: success delivers an UpdateStepResult, failure a
 * description and SQL state.
 */
namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    internal interface IQuery_UpdateStep
    {
        void IQuery_UpdateSet_Success(object systemReferenceUpdateStep, object clientReference, UpdateStepResult result)   ;
        void IQuery_UpdateSet_Failed(object systemReferenceUpdateStep, object clientReference, string description, string sqlState)   ;
    }
}
