/*
 * Holds one step or substep handler registered on a StepControlInstance, together with its usage
 * counters. Each constructor stores the handler, derives a numeric step set id and a hash of the
 * step name, and queues a SynchronizeJob on the owning instance that pairs that hash with the
 * name. IncrementUse and DecrementUse keep the counts that StepsPerSecond turns into a rate.
 */
using System;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using Cynotor.Ng.DbsV2.StepControl.Handler;

namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    internal class HandlerInstance
    {
        public StepControlInstance StepControlInst { get; private set; }
        public String StepToListenFor { get; private set; }
        public Object ClientReference { get; private set; }
        public IStepHandler StepInterfaceHandler { get; private set; }
        public ISubStepHandler SubStepInterfaceHandler { get; private set; }
        public Int64 StepHashed { get; private set; }
        public Enum StepSetId { get; private set; }
        /// <summary>
        /// Numeric form of StepSetId. Convert.ToUInt16 throws in the constructor if the enum's
        /// value lies outside 0 to 65535.
        /// </summary>
        public UInt16 StepSetIdNumber { get; private set; }

        /// <summary>
        /// Raised by IncrementUse and lowered by DecrementUse, so it stays meaningful only if each
        /// IncrementUse is matched by one DecrementUse.
        /// </summary>
        public Int32 StepsActive { get; private set; }

        public bool IsSubStep { get; private set; }

        public bool UseMachineExclusiveStepSets { get; private set; }
        public TimeSpan TimeSpanOffset { get; private set; }

        /// <summary>
        /// Counts every IncrementUse and is never lowered; StepsPerSecond derives its rate from it.
        /// </summary>
        public Int64 TotalProcessed { get; private set; }

        /// <summary>
        /// Time, count and rate of the last StepsPerSecond sample; the getter reuses the rate until
        /// at least a second has passed.
        /// </summary>
        private DateTime LastCalculation;
        private Int32 LastStepsPerSecond;
        private Int64 LastNrOfSteps;

        public Int32 StepsPerSecond 
        {
            get 
            {
                DateTime dtNow = DateTime.Now;
                TimeSpan spDiff = dtNow - LastCalculation;
                if (spDiff.TotalMilliseconds >= (double)1000)
                {
                    // This is the average over the elapsed window, truncated to int: 30 more steps
                    // over 1500 ms gives 30 / 1.5 = 20.
                    LastStepsPerSecond = (int)(((double)(TotalProcessed - LastNrOfSteps)) / (spDiff.TotalMilliseconds/(double)1000));
                    LastCalculation = dtNow;
                    LastNrOfSteps = TotalProcessed;
                }
                // Within a second of the last sample, the previous rate is returned unchanged;
                // before the first full second has passed, that rate is 0.
                return LastStepsPerSecond;
            }
        }

        /// <summary>
        /// Registers a top-level step handler; SubStepInterfaceHandler stays null and IsSubStep is
        /// false.
        /// </summary>
        public HandlerInstance(StepControlInstance stepControlInstance, IStepHandler interfaceHandler, 
            Object clientReference,
             Enum stepSetId, String stepToListenFor, bool useMachineExclusiveStepsets, TimeSpan selectStepsThatAreOlderThan)
        {
            StepControlInst = stepControlInstance;
            StepInterfaceHandler = interfaceHandler;
            ClientReference = clientReference;
            StepToListenFor = stepToListenFor;
            StepSetId = stepSetId;
            StepSetIdNumber = Convert.ToUInt16(stepSetId);
            StepHashed = HandlerInstance.CreateStepHash(stepToListenFor, useMachineExclusiveStepsets);
            UseMachineExclusiveStepSets = useMachineExclusiveStepsets;
            TimeSpanOffset = selectStepsThatAreOlderThan;
            TotalProcessed = 0;
            LastCalculation = DateTime.Now;
            LastNrOfSteps = 0;
            IsSubStep = false;

            SynchronizeJob synchronizeJobForHandler = new SynchronizeJob(stepSetId);
            synchronizeJobForHandler.AddStepNameJob(new StepNameJob(StepHashed,stepToListenFor));

            stepControlInstance.AddSynchronizeJob(synchronizeJobForHandler);
        }

        /// <summary>
        /// Registers a substep handler; StepInterfaceHandler stays null and IsSubStep is true, and
        /// the rest matches the step constructor.
        /// </summary>
        public HandlerInstance(StepControlInstance stepControlInstance, ISubStepHandler interfaceHandler,
            Object clientReference,
             Enum subStepSetId, String subStepToListenFor, bool useMachineExclusiveStepsets, TimeSpan selectStepsThatAreOlderThan)
        {
            StepControlInst = stepControlInstance;
            SubStepInterfaceHandler = interfaceHandler;
            ClientReference = clientReference;
            StepToListenFor = subStepToListenFor;
            StepSetId = subStepSetId;
            StepSetIdNumber = Convert.ToUInt16(subStepSetId);
            StepHashed = HandlerInstance.CreateStepHash(subStepToListenFor, useMachineExclusiveStepsets);
            UseMachineExclusiveStepSets = useMachineExclusiveStepsets;
            TimeSpanOffset = selectStepsThatAreOlderThan;
            TotalProcessed = 0;
            LastCalculation = DateTime.Now;
            LastNrOfSteps = 0;
            IsSubStep = true;
  
            SynchronizeJob synchronizeJobForHandler = new SynchronizeJob(subStepSetId);
            synchronizeJobForHandler.AddStepNameJob(new StepNameJob(StepHashed, subStepToListenFor));

            stepControlInstance.AddSynchronizeJob(synchronizeJobForHandler);
        }


        public void IncrementUse()
        {
            StepsActive++;
            TotalProcessed++;
        }
        public void DecrementUse()
        {
            StepsActive--;
        }

        /// <summary>
        /// Lower-cases the name before hashing, so "Load" and "load" give the same hash. With
        /// machine exclusivity, Environment.MachineName is appended, so the same step on two
        /// machines hashes differently. The returned value is the Hash1 member of the md5 result.
        /// </summary>
        public static long CreateStepHash(string step, bool useMachineExclusiveStepset)
        {
            if (useMachineExclusiveStepset)
            {
                return cynotor.ng.encryption.md5.Get((step.ToLower() + Environment.MachineName)).Hash1;
            }
            else
            {
                return cynotor.ng.encryption.md5.Get(step.ToLower()).Hash1;
            }
        }
    }

}
