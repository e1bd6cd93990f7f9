/*
 * Fetches and dispatches database work steps for one table scheme. Handlers registered through
 * HandlerStart are stored in _Handlers, keyed by step set number and step hash. A
 * StateMachineFetchWork drives the cycle and calls back through IStatemachineFetchWork to load
 * crashed steps, to start a search task chosen by database type, and to start or stop the retry
 * timer. Each found work set arrives in ITask_SelectAWorkStep_Success, is checked against the
 * handler table and the per-step limit, and runs as a StepImplementation. IStep_Done then feeds
 * StepEnded back into the state machine. Connection pool events start the state machine and signal
 * the named dependency up or down.
 */
using System;
using System.Collections.Generic;
using Cynotor.Ng.DbsV2.StepControl.Step.Private;
using Cynotor.Ng.DbsV2.StepControl.Handler;
using Cynotor.Ng.TimersV2;
using Cynotor.Ng.DbsV2.StepControl.Private.CrashProtection;
using Cynotor.Ng.DbsV2.ConnectionPool;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Stoppable.Private;
using Cynotor.Ng.Stoppable;


namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    class StepControlInstance : StoppableInstance, ITask_SelectAWorkStep, IConnectionPool, ITimers, ICrashProtectionCheck, IStep, IStatemachineFetchWork
    {
        private StepControlTables _StepControlTables;
        private string _TableScheme= null;
        private object _PoolOrMirrorReference = null;
        /// <summary>
        /// Keyed by (step set number, step hash), the same key that found work sets and the
        /// statistics rows use. The key is unique, so each step set and step pair can have only one
        /// handler.
        /// </summary>
        private Dictionary<Tuple<UInt16, Int64>, HandlerInstance> _Handlers;
        /// <summary>
        /// Rows are added but never removed. When a handler is cancelled, its row stays and is
        /// marked inactive by UpdateStaticRowStatus.
        /// </summary>
        private Dictionary<Tuple<UInt16, Int64>, StepStatisticsRow> _StatRows;
        /// <summary>
        /// Not null while a retry timer is running. The timer callbacks use it to refuse a second
        /// concurrent timer.
        /// </summary>
        private Object _TimerRef = null;
        private Boolean _UseMachineExclusiveStepsets = false;
        private Task_SynchronizeStepSetIdAndStepDescriptions _TaskSynchronizeStepSetIdAndStepDescriptions = null;
        private Task_SelectAWorkStep _TaskSelectAWorkStep = null;
        private Task_SS_SelectAWorkStep _Task_SS_SelectAWorkStep = null;
        /// <summary>
        /// Readonly, but the constructor overwrites both defaults with its interval parameters.
        /// </summary>
        private readonly UInt32 retryIntervalMilliSecondsLong = 200;
        private readonly UInt32 retryIntervalMilliSecondsShort = 50;
        private CrashProtectionCheck _CrashProtectionCheck = null;
        private StateMachineFetchWork _SmFetchWork = null;
        private String _DepencyV2Name;
        /// <summary>
        /// Stays Unknown until the connection pool reports up. While Unknown,
        /// IStatemachineFetchWork_StartSearch takes the default branch.
        /// </summary>
        private DatabaseType _DatabaseType = DatabaseType.Unknown;

        /// <summary>
        /// The fetch state machine is created before the connection pool interface is added,
        /// because IConnectionPoolUp sends it the Init event.
        /// </summary>
        public StepControlInstance(Object poolOrMirrorReference,
                                   String tableScheme,
                                   Int32 maxConcurrentStepsInProgress,
                                   Int32 maxStepsInProgress,
                                   UInt32 instanceCount,
                                   Boolean ifDebugUseMachineExclusiveStepsetIds,
                                   Enum dependencyV2ToUse,
                                   UInt32 activeRetryIntervalMilliSeconds,
                                   UInt32 idleRetryIntervalMilliSeconds)
            : base(StoppableInstanceLevel.Level200, UserStopLevel.First)
        {
            StepControlStatistics.Instance.Register(this);
            _PoolOrMirrorReference = poolOrMirrorReference;

            _TableScheme = tableScheme;
            _StepControlTables = new StepControlTables(tableScheme);
            _Handlers = new Dictionary<Tuple<UInt16, Int64>, HandlerInstance>();
            _StatRows = new Dictionary<Tuple<UInt16, Int64>, StepStatisticsRow>();

            _TaskSynchronizeStepSetIdAndStepDescriptions = new Task_SynchronizeStepSetIdAndStepDescriptions(poolOrMirrorReference, _StepControlTables);

            _CrashProtectionCheck = new CrashProtectionCheck(this, poolOrMirrorReference, _StepControlTables);

            // With no dependency enum given, the name is built from the scheme. For example,
            // scheme "APP" gives "StepControl_APP".
            if (dependencyV2ToUse == null)
                _DepencyV2Name = String.Format("StepControl_{0}", tableScheme);
            else
                _DepencyV2Name = dependencyV2ToUse.ToString();

            // The active interval feeds the short retry timer and the idle interval feeds the long
            // one.
            retryIntervalMilliSecondsShort = activeRetryIntervalMilliSeconds;
            retryIntervalMilliSecondsLong = idleRetryIntervalMilliSeconds;

            _SmFetchWork = new StateMachineFetchWork(this, maxConcurrentStepsInProgress, maxStepsInProgress, instanceCount);
            cynotor.ng.dependencyV2.Created(_DepencyV2Name, this, String.Format("StepControl_{0}", tableScheme));
            cynotor.ng.dbsV2.connectionpool.AddInterface(poolOrMirrorReference, this, null);
            CrashProtectionStores.Instance.Add(_StepControlTables);
            // Machine-exclusive step sets start off. Only SetMachineExclusiveStepSets turns them
            // on.
            _UseMachineExclusiveStepsets = false;
        }

        public StepControlTables StepControlTables
        {
            get
            {
                return _StepControlTables;
            }
        }
        public Object PoolOrMirrorReference
        {
            get
            {
                return _PoolOrMirrorReference;
            }
        }
        public Boolean UseMachineExclusiveStepSet
        {
            get
            {
                return _UseMachineExclusiveStepsets;
            }
        }

        public String DepencyV2Name
        {
            get
            {
                return _DepencyV2Name;
            }
        }

        /// <summary>
        /// Undoes the constructor's registrations with the statistics singleton, the connection
        /// pool and the crash protection stores. It also sends Cancel to the state machine and
        /// drops all handlers.
        /// </summary>
        public override void Cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                StepControlStatistics.Instance.UnRegister(this);
                _SmFetchWork.RunStateMachine(StateMachineFetchWork.Events.Cancel, 0, 0);
                _Handlers.Clear();
                cynotor.ng.dbsV2.connectionpool.RemoveInterface(_PoolOrMirrorReference, this, null);
                CrashProtectionStores.Instance.Remove(_StepControlTables);
            }
        }

        public override Boolean IsStopped
        {
            get
            {
                // Pausing alone is not enough. Steps still running keep the instance reported as
                // not stopped until StepsInProgress drops to 0.
                if (_SmFetchWork.IsPaused && _SmFetchWork.StepsInProgress == 0)
                    return true;
                return false;
            }
        }

        public override String StopStatus
        {
            get
            {
                if (_SmFetchWork.StepsInProgress == 1)
                    return "1 step in progress";
                return String.Format("{0} steps in progress", _SmFetchWork.StepsInProgress);
            }
        }

        public override String InstanceName
        {
            get
            {
                return _DepencyV2Name;
            }
        }
        /// <summary>
        /// Only pauses fetching. Running steps finish on their own, and IsStopped reports when they
        /// have drained.
        /// </summary>
        public override void Stop()
        {
            Pause(true);
        }

        /// <summary>
        /// Refreshes the rows from the live handlers first, then appends the row objects themselves
        /// to the caller's list.
        /// </summary>
        internal void FillStatistics(List<StepStatisticsRow> myList)
        {
            UpdateStaticRowStatus();
            foreach (StepStatisticsRow row in _StatRows.Values)
                myList.Add(row);

        }

        /// <summary>
        /// Creates a row for each handler that lacks one and refreshes the live counters on
        /// existing rows. Rows whose handler is gone are then marked inactive.
        /// </summary>
        private void UpdateStaticRowStatus()
        {
            foreach (HandlerInstance hi in _Handlers.Values)
            {
                StepStatisticsRow SSR;
                Tuple<UInt16, Int64> SSRKey = new Tuple<UInt16, Int64>(hi.StepSetIdNumber, hi.StepHashed);
                if (!_StatRows.TryGetValue(SSRKey, out SSR))
                {
                    SSR = new StepStatisticsRow();
                    SSR.SystemRef = this.GetHashCode().ToString();
                    SSR.TableSchema = _TableScheme;
                    // A zero offset is shown as "-". Otherwise, for example, 1 day 2 h 3 min 4 s
                    // is shown as "01.02:03:04".
                    if (hi.TimeSpanOffset == TimeSpan.Zero)
                        SSR.TimeSpan = "-";
                    else
                        SSR.TimeSpan = hi.TimeSpanOffset.ToString(@"dd\.hh\:mm\:ss");
                    SSR.IsActive = true;
                    SSR.IsSubStep = hi.IsSubStep;
                    SSR.StepsetId = hi.StepSetId.ToString();
                    SSR.Step = hi.StepToListenFor;
                    SSR.InProgress = hi.StepsActive;
                    SSR.UsesMachineExclusiveStepIds = hi.UseMachineExclusiveStepSets;
                    SSR.StepsPerSecond = hi.StepsPerSecond;
                    SSR.TotalSteps = hi.TotalProcessed;
                    _StatRows.Add(SSRKey, SSR);
                }
                else
                {
                    if (SSR.InProgress != hi.StepsActive)
                        SSR.InProgress = hi.StepsActive;
                    SSR.IsActive = true;
                    SSR.StepsPerSecond = hi.StepsPerSecond;
                    SSR.TotalSteps = hi.TotalProcessed;
                }
            }
            // Rows outnumber handlers only when some rows have no handler. This check skips the
            // scan in the common case where every row has one.
            if (_Handlers.Count < _StatRows.Count)
            {//someone have removed some steps...I set them to inactive
                List<Tuple<UInt16, Int64>> listStepsRemoved = new List<Tuple<ushort, long>>();
                foreach (Tuple<UInt16, Int64> t in _StatRows.Keys)
                {
                    if (!_Handlers.ContainsKey(t))
                        listStepsRemoved.Add(t);
                }
                foreach (Tuple<UInt16, Int64> t in listStepsRemoved)
                {
                    StepStatisticsRow SSR = _StatRows[t];
                    // The row is kept for display but its counters are zeroed, so stale rates are
                    // not reported.
                    SSR.IsActive = false;
                    SSR.InProgress = 0;
                    SSR.StepsPerSecond = 0;
                    SSR.TotalSteps = 0;

                }
            }
        }
        /// <summary>
        /// The new handler takes the current machine-exclusive setting. Its reference is returned
        /// as an opaque object for HandlerCancel. If a handler with the same key already exists,
        /// AddStep throws and Start is never sent.
        /// </summary>
        public void HandlerStart(IStepHandler interfaceListen, Object clientReference, out Object systemReferenceListen, Enum stepsetId, String stepToListenFor, TimeSpan selectStepsThatAreOlderThan)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.StepControl, "StepIDToListenFor", stepsetId);
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.StepControl, "StepToListenFor  ", stepToListenFor);
                HandlerInstance HI = new HandlerInstance(this, interfaceListen, clientReference, stepsetId, stepToListenFor, _UseMachineExclusiveStepsets, selectStepsThatAreOlderThan);
                AddStep(HI);
                systemReferenceListen = HI;
                _SmFetchWork.RunStateMachine(StateMachineFetchWork.Events.Start, 0, 0);
            }
        }


        /// <summary>
        /// Sub-step variant. It has no age filter, so the handler gets a zero TimeSpan, which
        /// statistics show as "-".
        /// </summary>
        public void HandlerStart(ISubStepHandler interfaceListen, Object clientReference, out Object systemReferenceListen, Enum subStepsetId, String subStepToListenFor)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.StepControl, "SubStepIDToListenFor", subStepsetId);
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.StepControl, "SubStepToListenFor  ", subStepToListenFor);
                HandlerInstance HI = new HandlerInstance(this, interfaceListen, clientReference, subStepsetId, subStepToListenFor, _UseMachineExclusiveStepsets, default(TimeSpan));
                AddStep(HI);
                systemReferenceListen = HI;
                _SmFetchWork.RunStateMachine(StateMachineFetchWork.Events.Start, 0, 0);
            }
        }

        /// <summary>
        /// Anything that is not a HandlerInstance, including null, throws ArgumentException.
        /// Removing the last handler pauses fetching so the search does not run with nothing to
        /// dispatch.
        /// </summary>
        public void HandlerCancel(Object systemReferenceRegistration)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                HandlerInstance hi = systemReferenceRegistration as HandlerInstance;
                if (hi == null)
                    throw new System.ArgumentException("systemReferenceRegistration is not a valid registration reference");
                RemoveStep(hi);
                if (_Handlers.Count == 0)
                    _SmFetchWork.RunStateMachine(StateMachineFetchWork.Events.Pause_On, 0, 0);
            }
        }


        public void Pause(Boolean pause)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                if (pause)
                    _SmFetchWork.RunStateMachine(StateMachineFetchWork.Events.Pause_On, 0, 0);
                else
                    _SmFetchWork.RunStateMachine(StateMachineFetchWork.Events.Pause_Off, 0, 0);
            }
        }

        /// <summary>
        /// Creates an inactive statistics row so that a step appears in the statistics before any
        /// handler listens for it. The key is the enum's numeric step set value plus the hash of
        /// the step name under the current machine-exclusive setting.
        /// </summary>
        public void RegisterStep(Boolean isSubStep, Enum stepSetId, Enum step, TimeSpan delayed)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                CLogTrace.Instance.FwTrace(Activity.StepControl, "Registering stepsetid:{0} step:{1} IsSubStep:{2}", stepSetId, step, isSubStep);
                StepStatisticsRow SSR = new StepStatisticsRow();
                SSR.IsActive = false;
                SSR.InProgress = 0;
                SSR.IsSubStep = isSubStep;
                SSR.StepsetId = stepSetId.ToString();
                SSR.Step = step.ToString();
                SSR.StepsPerSecond = 0;
                SSR.SystemRef = this.GetHashCode().ToString();
                SSR.TableSchema = _TableScheme;
                SSR.TotalSteps = 0;
                SSR.UsesMachineExclusiveStepIds = _UseMachineExclusiveStepsets;
                Tuple<UInt16, Int64> keys = new Tuple<UInt16, Int64>(Convert.ToUInt16(stepSetId), HandlerInstance.CreateStepHash(step.ToString(), _UseMachineExclusiveStepsets));
                if (delayed == TimeSpan.Zero)
                    SSR.TimeSpan = "-";
                else
                    SSR.TimeSpan = delayed.ToString(@"dd\.hh\:mm\:ss");
                
                // Dictionary.Add throws on a duplicate key. Registering the same step twice is
                // therefore reported by mail and the existing row is kept.
                try
                {
                    _StatRows.Add(keys, SSR);
                }
                catch
                {
                    cynotor.ng.guard.SendMailToProgrammer("Attempted to register a step twice!");
                }
            }
        }


        public Int32 StepsExecuting
        {
            get
            {
                if (_SmFetchWork == null)
                    return 0;
                else
                    return _SmFetchWork.StepsInProgress;
            }
        }

        /// <summary>
        /// Read only when handlers and statistics rows are created, so keys that already exist keep
        /// the hash they were built with.
        /// </summary>
        public void SetMachineExclusiveStepSets(Boolean turnOn)
        {
            _UseMachineExclusiveStepsets = turnOn;
        }

        internal void AddSynchronizeJob(SynchronizeJob job)
        {
            _TaskSynchronizeStepSetIdAndStepDescriptions.EnqueueJob(job);
        }


        /// <summary>
        /// Releases the handler's use count taken in the success callback. It then reports
        /// StepEnded with the step's key so the per-step limit is lowered again.
        /// </summary>
        void IStep.IStep_Done(Object systemReferenceStep, HandlerInstance handlerInstance, UInt16 stepSetId, Int64 hashOfFinishedStep)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                handlerInstance.DecrementUse();
                _SmFetchWork.RunStateMachine(StateMachineFetchWork.Events.StepEnded, stepSetId, hashOfFinishedStep);

            }
        }

        void IStep.IStep_StepCancelTimerBegin()
        {
            _SmFetchWork.RunStateMachine(StateMachineFetchWork.Events.DelayedCancelStart, 0, 0);
        }

        void IStep.IStep_StepCancelTimerEnd()
        {
            _SmFetchWork.RunStateMachine(StateMachineFetchWork.Events.DelayedCancelEnd, 0, 0);
        }

        private void AddStep(HandlerInstance instance)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                // Dictionary.Add throws on a duplicate key, which makes HandlerStart fail for an
                // already registered step.
                _Handlers.Add(new Tuple<ushort, long>(instance.StepSetIdNumber, instance.StepHashed), instance);
            }
        }
        private void RemoveStep(HandlerInstance instance)
        {
            // Does nothing if the key is absent.
            _Handlers.Remove(new Tuple<ushort, long>(instance.StepSetIdNumber, instance.StepHashed));
        }

        void IStep.IStep_AddSynchronizeJob(SynchronizeJob job)
        {
            _TaskSynchronizeStepSetIdAndStepDescriptions.EnqueueJob(job);
        }

        /// <summary>
        /// The reference is cleared before TimerEnded is sent. The state machine can then start a
        /// new timer from that event without tripping the "already running" check.
        /// </summary>
        void ITimers.Expired(Object SystemReference, Object ClientReference)
        {
            _TimerRef = null;
            _SmFetchWork.RunStateMachine(StateMachineFetchWork.Events.TimerEnded, 0, 0);
        }

        /// <summary>
        /// While paused, the work set is dropped without any state machine event, and its
        /// transaction is rolled back. Otherwise, StepFound and StepEnded are always sent as a
        /// pair, whether the step runs or is refused.
        /// </summary>
        void ITask_SelectAWorkStep.ITask_SelectAWorkStep_Success(Object systemReferenceTask, Object clientReference, SelectedWorkSet workSet)
        {
            if (!_SmFetchWork.IsPaused)
            {
                CLogTrace.Instance.FwTrace(Activity.StepControl, "SelectAWorkStep_Success StepSetId:{0} Hash1:{1} Hash2:{2} Step:{3} UserInfo:{4} FromSub:{5} SubStepSetId:{6} Sequence:{7}",
                                           workSet.StepSetId,
                                           workSet.Hash1,
                                           workSet.Hash2,
                                           workSet.Step,
                                           workSet.UserInfo,
                                           workSet.FromSub,
                                           workSet.SubStepSetId,
                                           workSet.Sequence
                                           );
                
                HandlerInstance tempHandler;
                UInt16 HandlerKey;

                // Work returning from a sub-step is routed by its sub-step set. For example,
                // FromSub=1, StepSetId=3, SubStepSetId=7 gives the key (7, Step).
                if (workSet.FromSub == 1)
                    HandlerKey = workSet.SubStepSetId;
                else
                    HandlerKey = workSet.StepSetId;
                        

                if (_Handlers.TryGetValue(new Tuple<UInt16, Int64>(HandlerKey, (Int64)workSet.Step), out tempHandler))
                {
                    // The per-step concurrency limit is checked here, before any use count or
                    // event is recorded.
                    if (_SmFetchWork.StepAllowedToRun(HandlerKey, (Int64)workSet.Step))
                    {
                        // Paired with DecrementUse in IStep_Done.
                        tempHandler.IncrementUse();
                        StepImplementation si = new StepImplementation(tempHandler.StepInterfaceHandler,
                                                                       tempHandler.SubStepInterfaceHandler,
                                                                       this,
                                                                       _PoolOrMirrorReference,
                                                                       workSet.Transaction,
                                                                       tempHandler.ClientReference,
                                                                       tempHandler,
                                                                       _StepControlTables,
                                                                       workSet.UtcTime,
                                                                       workSet.Sequence,
                                                                       tempHandler.StepSetId,
                                                                       tempHandler.StepToListenFor,
                                                                       tempHandler.StepHashed,
                                                                       workSet.Hash1,
                                                                       workSet.Hash2,
                                                                       workSet.UserInfo,
                                                                       workSet.State,
                                                                       workSet.FromSub,
                                                                       workSet.SubStepSetId,
                                                                       workSet.CallingStepId,
                                                                       workSet.CallingStep,
                                                                       workSet.SubState,                                                                      
                                                                       _DatabaseType);

                        // The crash check runs before Start so the step knows whether a crashed
                        // entry exists for the same hashes.
                        si.CrashEntryFound = _CrashProtectionCheck.CheckCrashed(HandlerKey, workSet.Hash1, workSet.Hash2, tempHandler.StepHashed);
                        // StepFound is sent before si.Start, so the StepEnded later sent by
                        // IStep_Done always follows its own StepFound.
                        _SmFetchWork.RunStateMachine(StateMachineFetchWork.Events.StepFound, HandlerKey, (Int64)workSet.Step);
                        si.Start();
                    }
                    else
                    {
                        // Refused by the limit. StepFound and StepEnded are sent back to back so
                        // the state machine's counts stay balanced, and the fetched transaction is
                        // rolled back.
                        _SmFetchWork.RunStateMachine(StateMachineFetchWork.Events.StepFound, HandlerKey, (Int64)workSet.Step);
                        if (workSet.Transaction != null)
                            cynotor.ng.dbsV2.transaction.CancelAndRollback(workSet.Transaction);
                       _SmFetchWork.RunStateMachine(StateMachineFetchWork.Events.StepEnded, HandlerKey, (Int64)workSet.Step);
                    }
                }
                else
                {
                    // No handler matches the key. The mismatch is reported, then handled like a
                    // refused step with paired events and a rollback.
                    cynotor.ng.guard.SendMailToProgrammer(String.Format("Dbs corruption detected!! Retrieved where to return from subroutine however this step was not found stepsetid:{0} Step:{1} hash1{2} hash2{3}",
                                                 HandlerKey,
                                                 workSet.Step,
                                                 workSet.Hash1,
                                                 workSet.Hash2
                                                 ));
                    _SmFetchWork.RunStateMachine(StateMachineFetchWork.Events.StepFound, HandlerKey, (Int64)workSet.Step);
                    if (workSet.Transaction != null)
                        cynotor.ng.dbsV2.transaction.CancelAndRollback(workSet.Transaction);
                    _SmFetchWork.RunStateMachine(StateMachineFetchWork.Events.StepEnded, HandlerKey, (Int64)workSet.Step);
                }
            }
            else {
                if (workSet.Transaction != null)
                   cynotor.ng.dbsV2.transaction.CancelAndRollback(workSet.Transaction);
            }
        }
        /// <summary>
        /// Clearing the DB2 task makes the next search build a fresh task with Start instead of
        /// calling TryNext.
        /// </summary>
        void ITask_SelectAWorkStep.ITask_SelectAWorkStep_Failed(Object systemReferenceTask, Object clientReference, String description)
        {
            _TaskSelectAWorkStep = null;
            _SmFetchWork.RunStateMachine(StateMachineFetchWork.Events.NoStepsFound, 0, 0);
        }

        void ICrashProtectionCheck.ICrashProtectionCheck_LoadCompleted()
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _SmFetchWork.RunStateMachine(StateMachineFetchWork.Events.InitComplete, 0, 0);
            }
        }

        /// <summary>
        /// Starts the synchronize task and the crash protection load. The load reports back through
        /// ICrashProtectionCheck_LoadCompleted, which sends InitComplete.
        /// </summary>
        void IStatemachineFetchWork.IStatemachineFetchWork_FetchCrashedSteps()
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _TaskSynchronizeStepSetIdAndStepDescriptions.Start();
                _CrashProtectionCheck.Start();
            }
        }

        /// <summary>
        /// Each call hands the task a new list copied from _Handlers, so later handler changes do
        /// not alter a list the task already holds.
        /// </summary>
        void IStatemachineFetchWork.IStatemachineFetchWork_StartSearch()
        {//Here we start retrieving step's
            using (CLogTrace.FwFunctionEntry(Activity.StepControlGetWork, this))
            {
                switch (this._DatabaseType)
                {
                    case DatabaseType.DB2:
                        {
                            // The DB2 task is started with the limits once and is then reused
                            // through TryNext until a failure or cancel clears it.
                            if (_TaskSelectAWorkStep == null)
                            {
                                _TaskSelectAWorkStep = new Task_SelectAWorkStep(this, this, _PoolOrMirrorReference, _StepControlTables);
                                List<HandlerInstance> steps = new List<HandlerInstance>(_Handlers.Values);
                                    _TaskSelectAWorkStep.Start(steps, (Int32)_SmFetchWork.MaxConcurrentSteps,   (Int32)_SmFetchWork.MaxStepsInProgress,_SmFetchWork.InstanceCount);
                               
                            
                            }
                        else
                        {
                            _TaskSelectAWorkStep.TryNext(new List<HandlerInstance>(_Handlers.Values));
                        }
                           
                            break;
                        }
                    case DatabaseType.SolidDB:
                        {
                            // For SolidDB and the default branch, the task object is created once
                            // and Start is called on every search.
                            if (_Task_SS_SelectAWorkStep == null)
                              _Task_SS_SelectAWorkStep = new Task_SS_SelectAWorkStep(this, this, _PoolOrMirrorReference, _StepControlTables);

                            List<HandlerInstance> steps = new List<HandlerInstance>(_Handlers.Values);
                            _Task_SS_SelectAWorkStep.Start(steps);
                            break;
                        }
                    // Also reached while _DatabaseType is still Unknown.
                    default:
                        {
                            if (_Task_SS_SelectAWorkStep == null)
                                _Task_SS_SelectAWorkStep = new Task_SS_SelectAWorkStep(this, this, _PoolOrMirrorReference, _StepControlTables);

                            List<HandlerInstance> steps = new List<HandlerInstance>(_Handlers.Values);
                            _Task_SS_SelectAWorkStep.Start(steps);
                            break;
                        }

                }
            }
        }
        /// <summary>
        /// Only one timer can run at a time. A second start while _TimerRef is set is reported and
        /// no timer is started.
        /// </summary>
        void IStatemachineFetchWork.IStatemachineFetchWork_StartTimer_short()
        {
            if (_TimerRef == null)
                cynotor.ng.timersv2.Start(retryIntervalMilliSecondsShort, this, this, out _TimerRef);
            else
                cynotor.ng.guard.SendMailToProgrammer("Tried to restart short timer when timer was already running, statemachine error!");
        }

        /// <summary>
        /// Uses the idle interval given to the constructor.
        /// </summary>
        void IStatemachineFetchWork.IStatemachineFetchWork_StartTimer_long()
        {
            if (_TimerRef == null)
                cynotor.ng.timersv2.Start(retryIntervalMilliSecondsLong, this, this, out _TimerRef);
            else
                cynotor.ng.guard.SendMailToProgrammer("Tried to restart long timer when timer was already running, statemachine error!");
        }

        /// <summary>
        /// Does nothing when no timer is running. Otherwise it cancels the timer and clears the
        /// reference so a new one may start.
        /// </summary>
        void IStatemachineFetchWork.IStatemachineFetchWork_StopTimer()
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                if (_TimerRef != null)
                {
                    cynotor.ng.timersv2.Cancel(_TimerRef);
                    _TimerRef = null;
                }
            }
        }

        /// <summary>
        /// The database type is read only after Init and SignalUp. Until then it keeps its previous
        /// value, Unknown on the first call.
        /// </summary>
        void IConnectionPool.IConnectionPoolUp(Object SystemReferenceConnectionPool,
                                               Object ClientReferenceConnectionPool)
        {
            _SmFetchWork.RunStateMachine(StateMachineFetchWork.Events.Init, 0, 0);
            cynotor.ng.dependencyV2.SignalUp(_DepencyV2Name);

            this._DatabaseType = cynotor.ng.dbsV2.connectionpool.GetDatabaseType(SystemReferenceConnectionPool);
        }

        /// <summary>
        /// Only the DB2 task is cancelled here. No event is sent to the fetch state machine.
        /// </summary>
        void IConnectionPool.IConnectionPoolDown(Object SystemReferenceConnectionPool,
                                                 Object ClientReferenceConnectionPool)
        {
            if (_TaskSelectAWorkStep != null)
            {
                _TaskSelectAWorkStep.Cancel();
                _TaskSelectAWorkStep = null;
            }
            cynotor.ng.dependencyV2.SignalDown(_DepencyV2Name);
        }

        /// <summary>
        /// Only the DB2 task is cancelled and cleared. The SolidDB task object stays and is reused
        /// by the next search.
        /// </summary>
        void IStatemachineFetchWork.IStatemachineFetchWork_CancelSearch()
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                if (_TaskSelectAWorkStep != null)
                {
                    _TaskSelectAWorkStep.Cancel();
                    _TaskSelectAWorkStep = null;
                }
            }
        }
    }
}
