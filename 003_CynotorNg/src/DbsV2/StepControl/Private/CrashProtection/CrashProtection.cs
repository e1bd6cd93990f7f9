/*
 * Crash-protection bookkeeping for step control. CrashProtectionStores is a process-wide registry
 * that keeps, for each step-control table scheme, a list of crashed steps identified by step set
 * id, step and a hash pair. Entries can be added without duplicates and checked off once.
 * Query_SelectAllCrashedSteps reads such entries from the crashed-step table for the current
 * machine and application instance. It collects rows across reader callbacks and passes the full
 * list to its IQuery_SelectAllCrashedSteps listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.DependencyV2;
using Cynotor.Ng.DbsV2.ConnectionPool;
using Cynotor.Ng.DbsV2.StepControl.Handler;
using Cynotor.Ng.DbsV2.StepControl.Step;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.DbsV2.StepControl.Private.CrashProtection
{
    internal class CrashProtectionStores
    {
        /// <summary>
        /// Singletone instance!
        /// </summary>
        public readonly static CrashProtectionStores Instance = new CrashProtectionStores();

        /// <summary>
        /// Keyed by StepControlTables.TableScheme; a scheme must be added before entries for it are
        /// accepted.
        /// </summary>
        private Dictionary<String, List<CrashEntry>> _Storage;
        protected CrashProtectionStores()
        {
            _Storage = new Dictionary<string, List<CrashEntry>>();
        }

        public void Add(StepControlTables stepTables)
        {
            // Dictionary.Add throws ArgumentException if the scheme is already registered.
            _Storage.Add(stepTables.TableScheme, new List<CrashEntry>());
        }
        public void Remove(StepControlTables stepTables)
        {
            _Storage.Remove(stepTables.TableScheme);
        }

        /// <summary>
        /// Returns false when the scheme is unknown or when an entry with the same StepSetId, Step,
        /// Hash1 and Hash2 already exists. Otherwise it appends the entry and returns true.
        /// </summary>
        public Boolean AddCrashEntry(StepControlTables stepTables, CrashEntry entry)
        {
            List<CrashEntry> list;
            if (!_Storage.TryGetValue(stepTables.TableScheme,out list))
                return false;

            foreach (CrashEntry current in list)
            {
                if (entry.StepSetId == current.StepSetId &&
                    entry.Step == current.Step &&
                    entry.Hash1 == current.Hash1 &&
                    entry.Hash2 == current.Hash2)
                {
                    return false;
                }
            }

            list.Add(entry);
            return true;
        }
        /// <summary>
        /// Stops at the first rejected entry, and entries added before it stay in the list.
        /// Example: for [x, y, x] with x new, x and y are added and the call returns false on the
        /// second x.
        /// </summary>
        public Boolean AddCrashEntry(StepControlTables stepTables, IEnumerable<CrashEntry> entrylist)
        {
            foreach (CrashEntry current in entrylist)
            {
                if (!AddCrashEntry(stepTables,current))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Removes the first matching entry and returns true, so a recorded crash is matched only
        /// once. Removing inside the foreach is allowed because the loop is left right away.
        /// </summary>
        public Boolean CheckExistsAndRemove(StepControlTables stepTables, UInt16 stepSetId, Int64 hash1, Int64 hash2, Int64 step)
        {
            List<CrashEntry> list;
            if (!_Storage.TryGetValue(stepTables.TableScheme, out list))
                return false;

            foreach (CrashEntry current in list)
            {
                if (stepSetId == current.StepSetId &&
                    step == current.Step &&
                    hash1 == current.Hash1 &&
                    hash2 == current.Hash2)
                {
                    list.Remove(current);
                    return true;
                }
            }
            return false;
        }

        public class CrashEntry
        {
            public UInt16 StepSetId;
            public Int64 Hash1;
            public Int64 Hash2;
            public Int64 Step;
        }

    }
    internal class Query_SelectAllCrashedSteps : IQueryReader
    {
        Object _SystemReferenceQuery;
        IQuery_SelectAllCrashedSteps _Itf;

        List<CrashProtectionStores.CrashEntry> _Result;

        public void Start(IQuery_SelectAllCrashedSteps interfaceSelect, Object databaseOrTransactionSystemReference, Object clientReference, StepControlTables stepControlTables)
        {
            _Itf = interfaceSelect;
            _Result = new List<CrashProtectionStores.CrashEntry>();

            // The generation point is the machine name with the application instance in brackets,
            // so only rows written by this instance are read.
            CLogTrace.Instance.FwTrace(Activity.StepControl, "select stepsetid,hash1,hash2 from {0} where generationpoint = {1}",
                                        stepControlTables.CrashedStepTableName, Environment.MachineName + "[" + cynotor.ng.ApplicationInstance + "]");

            ParameterBinding[] parametersToBind = {
                                                    new ParameterBindingString(Environment.MachineName + "[" + cynotor.ng.ApplicationInstance + "]" ,"@generationpoint")
                                                  };

            // The table name is formatted into the command text, while the generation point is
            // bound as a parameter.
            String cmdText = String.Format("select stepsetid,hash1,hash2,step from {0} where generationpoint = @generationpoint", stepControlTables.CrashedStepTableName);

            cynotor.ng.dbsV2.query.StartReader(databaseOrTransactionSystemReference, this, clientReference, out _SystemReferenceQuery,
                                        cmdText, 1000u, parametersToBind,true); 
                                        
        }

        /// <summary>
        /// Clearing _Itf means that callbacks arriving after Cancel report nothing.
        /// </summary>
        public void Cancel()
        {
            if (_SystemReferenceQuery != null)
            {
                cynotor.ng.dbsV2.query.Cancel(_SystemReferenceQuery);
                _SystemReferenceQuery = null;
            }
            _Itf = null;
        }

        void IQueryReader.IQueryReaderError(object systemReferenceQuery, object clientReferenceQuery, string description, string sqlState)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _SystemReferenceQuery = null;
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.StepControl, "Description", description);

                if (_Itf != null)
                    _Itf.IQuery_SelectAllCrashedSteps_Failed(this, clientReferenceQuery, description, sqlState);
            }
        }
        void IQueryReader.IQueryReaderData(object systemReferenceQuery, object clientReferenceQuery, IEnumerable<object[]> data, bool endOfData)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _SystemReferenceQuery = null;
                // An empty batch is taken as the end of the result, and whatever has been
                // collected is reported, whatever endOfData says.
                if (data.Count() == 0)
                {
                    if (_Itf != null)
                        _Itf.IQuery_SelectAllCrashedSteps_Success(this, clientReferenceQuery, _Result);
                    return;
                }

                foreach (object[] currentRow in data)
                {
                    CrashProtectionStores.CrashEntry newEntry = new CrashProtectionStores.CrashEntry();
                    // The column arrives boxed as Int16, so it is unboxed to that exact type
                    // before the unchecked conversion to UInt16. For example, -1 becomes 65535.
                    newEntry.StepSetId = (UInt16)(Int16)currentRow[0];
                    newEntry.Hash1 = (Int64)currentRow[1];
                    newEntry.Hash2 = (Int64)currentRow[2];
                    newEntry.Step = (Int64)currentRow[3];

                    _Result.Add(newEntry);
                }

                // Non-empty batches accumulate in _Result, and success is reported only with the
                // batch that carries endOfData.
                if (endOfData && _Itf != null)
                    _Itf.IQuery_SelectAllCrashedSteps_Success(this, clientReferenceQuery, _Result);
                return;

            }
        }
    }
}
