/*
 * Internal callbacks for inserting a crash-protection entry, with a Duplicate outcome kept apart
 * from success and failure; only failure carries a description and SQL state.
 */
using Cynotor.Ng.LogTrace;  
namespace Cynotor.Ng.DbsV2.StepControl.Step.Private
{
    internal interface IQuery_InsertIntoCrashProtection
    {
        void IQuery_CrashProtection_Success (object systemReferenceQuery, object clientReference);
        void IQuery_CrashProtection_Duplicate(object systemReferenceQuery, object clientReference);
        void IQuery_CrashProtection_Failed   (object systemReferenceQuery, object clientReference, string description, string sqlState);
    }
}
