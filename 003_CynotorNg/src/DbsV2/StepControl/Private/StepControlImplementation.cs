/*
 * Public StepControl entry point built around an opaque handle. Start creates a
 * StepControlInstance from the pool or mirror reference and the limits, and returns it as an
 * object. Pause, Cancel, NrOfStepsInProgress, RegisterStep and GetDepencyV2Name cast that handle
 * back and forward the call. A handle that is not a StepControlInstance, including null, raises
 * ArgumentException. The create and handler properties return the shared CreateImplementation and
 * HandlerImplementation instances.
 */
using System;

namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    internal class StepControlImplementation : StepControl
    {
        /// <summary>
        /// Shared instance. The class holds no fields, so any instance created with the public
        /// constructor behaves the same way.
        /// </summary>
        public static readonly StepControlImplementation Instance = new StepControlImplementation();

        public StepControlImplementation()
        { }

        public Create.Create create { get { return Create.Private.CreateImplementation.Instance; } }

        public Handler.Handler handler { get { return Handler.Private.HandlerImplementation.Instance; } }

		public void Start(object poolOrMirrorReference, out object systemReferenceStepControl, string tableScheme, 
            int MaxConcurrentStepsInProgress, int MaxStepsInProgress, uint instanceCount, bool ifDebugUseMachineExclusiveStepsetIds, Enum dependencyV2ToUse,
			 uint activeRetryIntervalMilliSeconds, uint idleRetryIntervalMilliSeconds)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.StepControl, this))
            {
                // The handle is the StepControlInstance itself, and every other method here needs
                // it passed back unchanged.
                systemReferenceStepControl = new StepControlInstance(poolOrMirrorReference, tableScheme, 
                    MaxConcurrentStepsInProgress, MaxStepsInProgress, instanceCount, ifDebugUseMachineExclusiveStepsetIds, dependencyV2ToUse,
					activeRetryIntervalMilliSeconds, idleRetryIntervalMilliSeconds);
            }
        }

        public void Pause(object systemReferenceStepControl, bool pause)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.StepControl,this))
            {
                StepControlInstance instance = systemReferenceStepControl as StepControlInstance;
                if (instance != null)
                    instance.Pause(pause);
                else
                    throw new ArgumentException("systemReferenceStepControl is not a valid StepControl reference");
            }
        }

        public void Cancel(object systemReferenceStepControl)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.StepControl,this))
            {
                StepControlInstance instance = systemReferenceStepControl as StepControlInstance;
                // Cancel maps onto CancelAndDestroy of the instance.
                if (instance != null)
                    instance.CancelAndDestroy();
                else
                    throw new ArgumentException("systemReferenceStepControl is not a valid StepControl reference");
            }
        }

        public int NrOfStepsInProgress(object systemReferenceStepControl)
        {
            // Unlike Start, Pause and Cancel, the query and registration methods write no
            // function-entry trace.
            StepControlInstance instance = systemReferenceStepControl as StepControlInstance;
            if (instance != null)
                return instance.StepsExecuting;
            else
                throw new ArgumentException("systemReferenceStepControl is not a valid StepControl reference");
        }

        public void RegisterStep(object systemReferenceStepControl, bool isSubStep, Enum stepsetId, Enum step, TimeSpan delayed)
        {
            StepControlInstance instance = systemReferenceStepControl as StepControlInstance;
            // The sub-step flag, ids and delay are passed on as given; nothing is checked here
            // beyond the handle.
            if (instance != null)
                instance.RegisterStep(isSubStep, stepsetId, step, delayed);
            else
                throw new ArgumentException("systemReferenceStepControl is not a valid StepControl reference");
        }

        public string GetDepencyV2Name(object systemReferenceStepControl)
        {
            StepControlInstance instance = systemReferenceStepControl as StepControlInstance;
            if (instance != null)
                return instance.DepencyV2Name;
            else
                throw new ArgumentException("systemReferenceStepControl is not a valid StepControl reference");
        }
    }
}
