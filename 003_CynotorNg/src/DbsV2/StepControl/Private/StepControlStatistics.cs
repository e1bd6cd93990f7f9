/*
 * StepStatisticsRow is a mutable display row for one step of one StepControlInstance.
 * StepControlStatistics is a singleton reached through Instance that tracks registered instances.
 * GetStats asks each one to refresh and append its rows, so the list reflects live handler
 * counters at the time of the call.
 */
using System;
using System.Collections.Generic;

namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    public class StepStatisticsRow
    {
        /// <summary>
        /// Hash code of the owning StepControlInstance as text. It tells apart rows from different
        /// instances.
        /// </summary>
        public String SystemRef;
        public String StepsetId;
        public String Step;
        public Int32 InProgress;
        public Int32 StepsPerSecond;
        public Int64 TotalSteps;
        public String TableSchema;
        public Boolean UsesMachineExclusiveStepIds;
        public Boolean IsSubStep;
        public Boolean IsActive;
        /// <summary>
        /// "-" when there is no delay, otherwise formatted as dd.hh:mm:ss.
        /// </summary>
        public String TimeSpan;
    }

    class StepControlStatistics
    {
        /// <summary>
        /// Used as a set, with each instance mapped to itself. Register uses Add, so registering
        /// the same instance twice throws.
        /// </summary>
        Dictionary<StepControlInstance, StepControlInstance> _Registrations;
        protected StepControlStatistics()
        {
            _Registrations = new Dictionary<StepControlInstance, StepControlInstance>();
        }
        public void Register(StepControlInstance StepController)
        {
            _Registrations.Add(StepController, StepController);
        }
        public void UnRegister(StepControlInstance StepController)
        {
            _Registrations.Remove(StepController);
        }

        public List<StepStatisticsRow> GetStats
        {
            get
            {
                List<StepStatisticsRow> myList = new List<StepStatisticsRow>();
                foreach (StepControlInstance ds in _Registrations.Keys)
                {
                    ds.FillStatistics(myList);
                }
                return myList;
            }
        }
        /// <summary>
        /// The protected constructor leaves this field as the single shared instance.
        /// </summary>
        public static readonly StepControlStatistics Instance = new StepControlStatistics();
    }
}
