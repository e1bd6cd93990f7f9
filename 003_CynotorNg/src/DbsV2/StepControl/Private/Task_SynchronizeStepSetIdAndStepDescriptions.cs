/*
 * Makes sure the database holds a name row for each step set id, a name row for each step hash,
 * and a link row for each step set and hash pair, using in-memory caches to skip rows already
 * written. Jobs queue up through EnqueueJob and run one at a time once Start has been called.
 * RunQueue drops jobs that the caches already cover. DoWork issues at most one query and returns,
 * and the shared IQueryResult callback updates the caches and calls DoWork again, which walks the
 * step list by index.
 */
using System;
using System.Collections.Generic;

namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    // Internal job for an individual stepname and stepinformation
    class StepNameJob
    {
        public Int64 StepHash;
        public string StepName;

        public StepNameJob(Int64 stepHash, string stepName)
        {
            StepHash = stepHash;
            StepName = stepName;
        }
    }

    // This is the external representation of a stepsetid with its correct stepnames
    class SynchronizeJob
    {
        ushort _StepSetId;
        string _StepSetIdName;
        List<StepNameJob> _StepJobs;

        public SynchronizeJob(Enum stepSetId)
        {
            // Convert.ToUInt16 throws OverflowException when the enum value lies outside the
            // ushort range. The name is the enum member's ToString.
            _StepSetId = Convert.ToUInt16(stepSetId);
            _StepSetIdName = stepSetId.ToString();
            _StepJobs = new List<StepNameJob>();
        }
        public void AddStepNameJob(StepNameJob stepNameJob)
        {
            _StepJobs.Add(stepNameJob);
        }
        public StepNameJob[] GetJobs
        {
            // Returns a new array on each read, so a MyJob built from it is unaffected by later
            // AddStepNameJob calls.
            get { return _StepJobs.ToArray(); }
        }
        public ushort StepSetId
        {
            get { return _StepSetId; }
        }
        public string StepSetName
        {
            get { return _StepSetIdName; }
        }
    }

    class Task_SynchronizeStepSetIdAndStepDescriptions : IQueryResult
    {
        private class MyJob
        {
            public UInt16 StepSetId;
            public string StepSetIdName;
            public StepNameJob[] StepNameJobs;
            /// <summary>
            /// Position in StepNameJobs of the entry being worked on, which the callbacks use to
            /// find the hash that the finished query was for.
            /// </summary>
            public int IndexOfJob;
            /// <summary>
            /// The query fields also act as markers: non-null means that query ran for the current
            /// index, and the callbacks use this to pick the cache to fill.
            /// </summary>
            public QueryMergeStepSetIdToName QueryStepSetId;
            public QueryInsertHashToStep QueryHashToStep;
            public Query_InsertStepsetIdHash QueryInsertStepSetIdHash;
            public bool StepSetIdDone;

            public MyJob(SynchronizeJob job)
            {
                StepSetId = job.StepSetId;
                StepSetIdName = job.StepSetName;
                StepNameJobs = job.GetJobs;
                IndexOfJob = 0;
                StepSetIdDone = false;
            }
        }
        object _DatabasePoolOrMirror;
        StepControlTables _StepControlTables;
        /// <summary>
        /// Caches hold step set id to name, step hash to name, and each (step set id, hash) pair
        /// mapped to its hash; they only fill as queries finish.
        /// </summary>
        Dictionary<UInt16, string> _StepSetIdCache;
        Dictionary<Int64, string> _StepCache;
        Dictionary<Tuple<UInt16, Int64>, Int64> _StepSetIdHashCache;
        Queue<MyJob> _WorkQueue;
        /// <summary>
        /// True while a job's query chain is running, so EnqueueJob does not start a second chain
        /// next to it.
        /// </summary>
        bool _IsRunning;
        /// <summary>
        /// Jobs enqueued before Start stay queued until Start runs them.
        /// </summary>
        bool _DbsStarted;

        public Task_SynchronizeStepSetIdAndStepDescriptions(object DatabasePoolOrMirror, StepControlTables stepControlTables)
        {
            _DatabasePoolOrMirror = DatabasePoolOrMirror;
            _StepControlTables = stepControlTables;
            _StepSetIdCache = new Dictionary<ushort, string>();
            _StepCache = new Dictionary<Int64, string>();
            _WorkQueue = new Queue<MyJob>();
            _StepSetIdHashCache = new Dictionary<Tuple<ushort, Int64>, Int64>();
            _IsRunning = false;
            _DbsStarted = false;
        }
        public void Start()
        {
            if (!_DbsStarted)
            {
                _DbsStarted = true;
                if (_WorkQueue.Count > 0)
                    RunQueue();
            }
        }
        public void EnqueueJob(SynchronizeJob synchronizeJob)
        {
            MyJob job = new MyJob(synchronizeJob);
            _WorkQueue.Enqueue(job);
            if (!_IsRunning && _DbsStarted)
                RunQueue();
        }
        void RunQueue()
        {
            _IsRunning = true;
            if (_WorkQueue.Count > 0)
            {
                // Jobs that the caches fully cover are discarded without any query.
                while (_WorkQueue.Count > 0)
                {
                    MyJob job = _WorkQueue.Dequeue();
                    if (CheckDatabaseActionsNeeded(job))
                    {
                        DoWork(job);
                        // Returns with _IsRunning still true; the callback chain calls RunQueue
                        // again when this job is finished.
                        return;
                    }
                }
            }
            _IsRunning = false;
        }
        void DoWork(MyJob job)
        {
            if (!job.StepSetIdDone)
            {
                string stepSetIdName;
                // Names are compared case-insensitively; for example, a cached "Import" and a job
                // name "IMPORT" count as equal, so no merge query is sent.
                if (!_StepSetIdCache.TryGetValue(job.StepSetId, out stepSetIdName) || stepSetIdName.ToLower().CompareTo(job.StepSetIdName.ToLower()) != 0)
                {
                    job.QueryStepSetId = new QueryMergeStepSetIdToName();
                    job.QueryStepSetId.Start(_DatabasePoolOrMirror, this, job, job.StepSetId, job.StepSetIdName, _StepControlTables);
                    return;
                }
                else
                    job.StepSetIdDone = true;
            }
            while (true)
            {
                // Every entry of this job is done, so the next queued job is taken up.
                if (job.IndexOfJob == job.StepNameJobs.Length)
                {
                    RunQueue();
                    return;
                }
                // Each entry needs a hash name row and then a link row. The index only advances
                // once both are cached, since the loop checks again after every callback.
                if (!_StepCache.ContainsKey(job.StepNameJobs[job.IndexOfJob].StepHash))
                {
                    if (job.QueryHashToStep == null)
                        job.QueryHashToStep = new QueryInsertHashToStep();
                    job.QueryHashToStep.Start(_DatabasePoolOrMirror, this, job, job.StepNameJobs[job.IndexOfJob].StepHash, job.StepNameJobs[job.IndexOfJob].StepName, _StepControlTables);
                    return;
                }
                if (!_StepSetIdHashCache.ContainsKey(new Tuple<ushort, long>(job.StepSetId, job.StepNameJobs[job.IndexOfJob].StepHash)))
                {
                    if (job.QueryInsertStepSetIdHash == null)
                        job.QueryInsertStepSetIdHash = new Query_InsertStepsetIdHash();
                    job.QueryInsertStepSetIdHash.Start(_DatabasePoolOrMirror, this, job, job.StepSetId, job.StepNameJobs[job.IndexOfJob].StepHash, _StepControlTables);
                    return;
                }
                job.IndexOfJob++;
            }
        }
        bool CheckDatabaseActionsNeeded(MyJob job)
        {
            string stepSetIdName;
            if (!_StepSetIdCache.TryGetValue(job.StepSetId, out stepSetIdName))
                return true;
            if (stepSetIdName.ToLower().CompareTo(job.StepSetIdName.ToLower()) != 0)
                return true;
            // Any step hash or pair missing from the caches means the job still needs a query.
            foreach (StepNameJob singleStepJob in job.StepNameJobs)
            {
                if (!_StepCache.ContainsKey(singleStepJob.StepHash))
                    return true;
                if (!_StepSetIdHashCache.ContainsKey(new Tuple<ushort, long>(job.StepSetId, singleStepJob.StepHash)))
                    return true;
            }
            return false;
        }

        #region IQueryResult
        void IQueryResult.IQueryResult_Ok(object systemReferenceQuery, object clientReference)
        {
            MyJob job = clientReference as MyJob;
            // When StepSetIdDone is still false, the finished query was the step set name merge.
            if (job.StepSetIdDone)
            {
                if (job.QueryHashToStep != null) //sql insert of stepinformation was done
                {
                    _StepCache.Add(job.StepNameJobs[job.IndexOfJob].StepHash, job.StepNameJobs[job.IndexOfJob].StepName);
                    job.QueryHashToStep = null;
                }
                if (job.QueryInsertStepSetIdHash != null) //sql insert of stepsetid<->stephash was done
                {
                    _StepSetIdHashCache.Add(new Tuple<ushort, Int64>(job.StepSetId, job.StepNameJobs[job.IndexOfJob].StepHash),
                        job.StepNameJobs[job.IndexOfJob].StepHash);
                    job.QueryInsertStepSetIdHash = null;
                }
            }
            else //sql insert of stepsetid<->stepname was done
            {
                job.StepSetIdDone = true;
                // The indexer replaces an older cached name for this id, for example one that
                // differs only in case.
                _StepSetIdCache[job.StepSetId] = job.StepSetIdName;
            }
            DoWork(job);
        }
        void IQueryResult.IQueryResult_Error(object systemReferenceQuery, object clientReference, string errorDescription, string sqlState)
        {
            MyJob job = clientReference as MyJob;
            if (job.StepSetIdDone)
            {
                // Duplicate-key codes are expected when a row already exists, so only other codes
                // are logged.
                if (sqlState.CompareTo("23505") != 0
                    //sqlserver...
                    && sqlState.CompareTo("2627") != 0
                    && sqlState.CompareTo("2601") != 0) //Expected duplocate, its the whole point of this thing.
                    cynotor.ng.logtrace.Log("Failed stepcontrol maintenance query, reason {0}", errorDescription);
                // The caches are filled even on error, so the entry is not retried and DoWork
                // moves on.
                if (job.QueryHashToStep != null) //sql insert of stepinformation was done
                {
                    _StepCache.Add(job.StepNameJobs[job.IndexOfJob].StepHash, job.StepNameJobs[job.IndexOfJob].StepName);
                    job.QueryHashToStep = null;
                }
                if (job.QueryInsertStepSetIdHash != null) //sql insert of stepsetid<->stephash was done
                {
                    _StepSetIdHashCache.Add(new Tuple<ushort, Int64>(job.StepSetId, job.StepNameJobs[job.IndexOfJob].StepHash),
                        job.StepNameJobs[job.IndexOfJob].StepHash);
                    job.QueryInsertStepSetIdHash = null;
                }
            }
            else //sql insert of stepsetid<->stepname was done
            {
                // The job continues, but this id stays out of the cache, so later jobs with the
                // same id try the merge again.
                job.StepSetIdDone = true;
            }
            DoWork(job);
        }
        #endregion
    }
}
