/*
 * Internal callbacks for selecting sub-step return values: success names the originating step set
 * id and step, failure gives a description.
 */
namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    internal interface IQuery_SelectReturnValuesFromSubSteps
    {
        void IQuery_SelectReturnValuesFromSubSteps_Ok(object systemReferenceSelectClass, object clientReference, ushort originatingStepSetId, long originatingStep);
        void IQuery_SelectReturnValuesFromSubSteps_Error(object systemReferenceSelectClass, object clientReference, string description);
    }
}
