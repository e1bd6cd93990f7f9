/*
 * Loads the crashed steps from the database once, then lets callers test for and consume single
 * entries. Start runs a select whose callbacks come back to this object. On success the rows go
 * into the shared CrashProtectionStores singleton, keyed by the tables. On success or failure the
 * owner is told that loading finished, so it can go on even when the query failed. CheckCrashed
 * asks the same store, which removes a matching entry, so each crashed entry is reported at most
 * once.
 */
using System;

namespace Cynotor.Ng.DbsV2.StepControl.Private.CrashProtection
{
    class CrashProtectionCheck : IQuery_SelectAllCrashedSteps
    {
        StepControlTables _Tables;
        object _DbsPool;
        ICrashProtectionCheck _Itf;
        Query_SelectAllCrashedSteps _QuerySelectAll;

        public CrashProtectionCheck(ICrashProtectionCheck interfaceCheckProtection, object dbsPool, StepControlTables stepControlTables)
        {
            _Tables = stepControlTables;
            _DbsPool = dbsPool;
            _Itf = interfaceCheckProtection;
        }
        public void Start()
        {
            _QuerySelectAll = new Query_SelectAllCrashedSteps();
            _QuerySelectAll.Start(this, _DbsPool, this, _Tables);
        }
        public bool CheckCrashed(UInt16 stepSetId, Int64 hash1, Int64 hash2, Int64 step)
        {
            return CrashProtectionStores.Instance.CheckExistsAndRemove(_Tables, stepSetId, hash1, hash2, step);
        }
        #region IQuery_SelectAllCrashedSteps
        void IQuery_SelectAllCrashedSteps.IQuery_SelectAllCrashedSteps_Success(object systemReferenceQuery, object clientReference, System.Collections.Generic.IEnumerable<CrashProtectionStores.CrashEntry> result)
        {
            CrashProtectionStores.Instance.AddCrashEntry(_Tables, result);
            _Itf.ICrashProtectionCheck_LoadCompleted();
        }
        void IQuery_SelectAllCrashedSteps.IQuery_SelectAllCrashedSteps_Failed(object systemReferenceQuery, object clientReference, string description, string sqlState)
        {
            cynotor.ng.guard.SendMailToProgrammer("Could not query crashed entries? error:{0}",description);
            _Itf.ICrashProtectionCheck_LoadCompleted();
        }
        #endregion
    }
}
