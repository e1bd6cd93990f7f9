/*
 * Internal result callbacks for a crashed-step query: success delivers a sequence of
 * CrashProtectionStores.CrashEntry, failure a description and an SQL state.
 */
using System.Collections.Generic;

namespace Cynotor.Ng.DbsV2.StepControl.Private.CrashProtection
{
    internal interface IQuery_SelectAllCrashedSteps
    {
        void IQuery_SelectAllCrashedSteps_Success(object systemReferenceQuery, object clientReference, IEnumerable<CrashProtectionStores.CrashEntry> result);
        void IQuery_SelectAllCrashedSteps_Failed(object systemReferenceQuery, object clientReference, string description, string sqlState);
    }
}
