/*
 * Internal callbacks for a work query: a sequence of SelectedWorkSet on success, NoWork when
 * nothing is selected, or failure with description and SQL state.
 */
using System.Collections.Generic;

namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    internal interface IQuery_SelectWork
    {
        // SearchSchedule_SelectWork.
        void IQuery_SelectWork_Success(object systemReferenceQuery, object clientReference, IEnumerable<SelectedWorkSet> result);
        void IQuery_SelectWork_NoWork(object systemReferenceQuery, object clientReference);
        void IQuery_SelectWork_Failed(object systemReferenceQuery, object clientReference, string description, string sqlState);
    }
}
