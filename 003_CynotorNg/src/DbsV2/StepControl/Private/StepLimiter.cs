/*
 * Counts running steps per (step set id, step hash) key and in total. StepAllowedToRun gates a
 * single step type against MaxConcurrentSteps, and MaxStepsHit compares the total against
 * MaxStepsInProgress. The counts are correct only if each StepStarted is later matched by one
 * StepEnded for the same key. InstanceCount is only stored and exposed here.
 */
using System;
using System.Collections.Generic;

namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    class StepLimiter
    {
        private int _MaxConcurrentSteps = 0;
        private int _MaxStepsInProgress = 0;
        private UInt32 _InstanceCount = 0;
        /// <summary>
        /// Entries are added on a key's first start and never removed, so a finished step type
        /// stays in the dictionary with a count of 0.
        /// </summary>
        private Dictionary<Tuple<UInt16, Int64>, Int32> _DictStep;


        public StepLimiter(Int32 maxConcurrentSteps, Int32 maxStepsInProgress, UInt32 instanceCount)
        {
            _MaxConcurrentSteps = maxConcurrentSteps;
            _MaxStepsInProgress = maxStepsInProgress;
            _InstanceCount = instanceCount;
            _DictStep = new Dictionary<Tuple<UInt16, Int64>, Int32>();
        }

        /// <summary>
        /// A key never started is always allowed, even with a limit of 0. With a limit of 0, the
        /// first step runs, and after StepStarted its count of 1 refuses the next one.
        /// </summary>
        public Boolean StepAllowedToRun(UInt16 StepSetId, Int64 StepHash)
        {//Called from the main thread
            Int32 temp = 0;
            if (_DictStep.TryGetValue(new Tuple<ushort, long>(StepSetId, StepHash), out temp))
            {
                // The comparison is "<", so with a limit of 2 a third step is refused
                // while two already run.
                if (temp < _MaxConcurrentSteps)
                    return true;
                else
                {
                    // The refusal is logged each time the limit blocks a step.
                    cynotor.ng.logtrace.Log("Step limit for stepsetid:{0} step:{1} hit", StepSetId, StepHash);
                    return false;
                }
            }
            return true;
        }

        public void StepEnded(UInt16 StepSetId, Int64 StepHash)
        {//Called from the main thread
            // The total is decremented even when the key is unknown. Only a known key has its own
            // count lowered.
            ActiveSteps--;
            Tuple<UInt16, Int64> key = new Tuple<UInt16, Int64>(StepSetId, StepHash);
            if (_DictStep.ContainsKey(key))
                _DictStep[key]--;
        }

        /// <summary>
        /// The first start of a key adds it with a count of 1. Later starts increment that count.
        /// </summary>
        public void StepStarted(UInt16 StepSetId, Int64 StepHash)
        {//Called from the step select thread
            ActiveSteps++;
            Tuple<UInt16, Int64> key = new Tuple<UInt16, Int64>(StepSetId, StepHash);
            if (_DictStep.ContainsKey(key))
                _DictStep[key]++;
            else
                _DictStep.Add(key, 1);
        }


        public Int32 MaxStepsInProgress
        {
            get
            {
                return _MaxStepsInProgress;
            }
            set
            {
                _MaxStepsInProgress = value;
            }
        }

        public Int32 MaxConcurrentSteps
        {
            get
            {
                return _MaxConcurrentSteps;
            }
            set
            {
                _MaxConcurrentSteps = value;
            }
        }

        public UInt32 InstanceCount
        {
            get { return _InstanceCount; }
            set { _InstanceCount = value; }
        }

        public Boolean MaxStepsHit
        {
            get
            {
                // Uses "greater or equal": with a limit of 10, the tenth active step already
                // reports the limit as hit.
                return ActiveSteps >= _MaxStepsInProgress;
            }
        }

        public Int32 ActiveSteps
        {
            get;
            private set;
        }
    }
}
