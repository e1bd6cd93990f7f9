/*
 * Internal callbacks reporting whether deleting a sub-step succeeded or failed, the failure
 * carrying a text description.
 */
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.DbsV2.StepControl.Step.Private;

namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    internal interface IDeleteSubStep
    {
        void    IDeleteSubStep_Error(object systemReference, object clientReference, string description);
        void    IDeleteSubStep_Ok   (object systemReference, object clientReference);
    }

}
