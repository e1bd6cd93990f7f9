/*
 * Internal callbacks for reading a sub-step's stored state: success passes the original state as
 * raw bytes, failure a description.
 */
namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    internal interface IQuery_SelectStateFromSubStep
    {
        void IQuery_SelectStateFromSubStep_Ok(object systemReferenceSelectClass, object clientReference, byte[] OriginalState);
        void IQuery_SelectStateFromSubStep_Error(object systemReferenceSelectClass, object clientReference, string description );
    }
}
