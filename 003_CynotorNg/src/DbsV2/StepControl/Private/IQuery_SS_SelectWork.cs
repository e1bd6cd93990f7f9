/*
 * Internal callbacks for selecting one SelectedWorkSet: delivered on success, NoWork when nothing
 * is selected, or failure with description and SQL state.
 */
namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    internal interface IQuery_SS_SelectWork
    {
        // IQuery_SS_SelectWork
        void IQuery_SS_SelectWork_Success(object systemReferenceQuery, object clientReference, SelectedWorkSet result);
        void IQuery_SS_SelectWork_NoWork(object systemReferenceQuery, object clientReference);
        void IQuery_SS_SelectWork_Failed(object systemReferenceQuery, object clientReference, string description, string sqlState);
    }
}
