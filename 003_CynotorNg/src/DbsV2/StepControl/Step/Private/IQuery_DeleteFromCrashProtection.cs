/*
 * Internal callbacks for removing a crash-protection entry: success carries only the references,
 * failure adds a description and an SQL state.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.DbsV2.StepControl.Step.Private
{
    internal interface IQuery_DeleteFromCrashProtection
    {
        void IQuery_DeleteFromCrashProtection_Success(object systemReferenceQuery, object clientReference);
        void IQuery_DeleteFromCrashProtection_Failed (object systemReferenceQuery, object clientReference, string description, string sqlState);
    }
}
