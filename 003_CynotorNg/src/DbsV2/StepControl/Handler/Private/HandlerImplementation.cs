/*
 * Turns an opaque step control reference into a StepControlInstance and has it start or cancel
 * step and sub-step handlers. Each method checks the reference type first and throws
 * ArgumentException for null or a foreign object. It then forwards the call, passing the enum that
 * names the step on as its name string.
 */
using Cynotor.Ng.DbsV2.StepControl.Private;
using System;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.DbsV2.StepControl.Handler.Private;

namespace Cynotor.Ng.DbsV2.StepControl.Handler.Private
{
    /// <summary>
    /// Interface to StepControl commands.
    /// </summary>
    /// <remarks>
    /// This class is intended for internal use only.
    /// </remarks>
    internal class HandlerImplementation : Handler
    {
        /// <summary>
        /// Shared instance; the class keeps no fields, so one object serves every call.
        /// </summary>
        public static readonly HandlerImplementation    Instance = new HandlerImplementation(); 

        public HandlerImplementation()
        {
        }

        #region Handler interface functions
        /// <summary>
        /// Command to start to listen for a step.
        /// </summary>
        /// <param name="systemReferenceStepControl">System reference of an already created step control instance.</param>
        /// <param name="interfaceStepHandler">Interface to receive cancel and execute calls on.</param>
        /// <param name="clientReference">Optional value that will be passed during calls to interface.</param>
        /// <param name="systemReferenceHandler">System reference instance of the Handler instance started</param>
        public void Start(  object              systemReferenceStepControl, 
                            IStepHandler        interfaceStepHandler, 
                            object              clientReference,
                            out object          systemReferenceHandler,
                            System.Enum         stepSetId,
                            System.Enum         stepToListenFor,
                            TimeSpan            selectStepsThatAreOlderThan)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                StepControlInstance     stepControlInstance = systemReferenceStepControl as StepControlInstance;

                // The is test also rejects null, so stepControlInstance is known to be non-null
                // before HandlerStart.
                if (!(systemReferenceStepControl is StepControlInstance))
                {
                    throw new ArgumentException("systemReferenceStepControl is not a valid stepcontrol reference");
                }
                // stepToListenFor.ToString() gives the member name, e.g. a member Ship becomes
                // "Ship"; selectStepsThatAreOlderThan is passed on unchanged as the age filter.
                stepControlInstance.HandlerStart(   interfaceStepHandler, 
                                                    clientReference, 
                                                    out systemReferenceHandler, 
                                                    stepSetId,
                                                    stepToListenFor.ToString(), 
                                                    selectStepsThatAreOlderThan);
            }
        }
        /// <summary>
        /// Sub-step overload: same check and forwarding, but with no age filter.
        /// </summary>
        public void Start(  object                  systemReferenceStepControl, 
                            ISubStepHandler         interfaceSubStepHandler, 
                            object                  clientReference,
                            out object              systemReferenceHandler,
                            System.Enum             subStepSetId,
                            System.Enum             subStepToListenFor)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                StepControlInstance     stepControlInstance = systemReferenceStepControl as StepControlInstance;

                if (!(systemReferenceStepControl is StepControlInstance))
                {
                    throw new ArgumentException("systemReferenceStepControl is not a valid stepcontrol reference");
                }
                stepControlInstance.HandlerStart(   interfaceSubStepHandler, 
                                                    clientReference, 
                                                    out systemReferenceHandler, 
                                                    subStepSetId,
                                                    subStepToListenFor.ToString());
            }
        }
        /// <summary>
        /// Command to cancel an existing Handler.
        /// </summary>
        public void Cancel(object systemReferenceHandler)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                HandlerInstance     myHandlerSystem = systemReferenceHandler as HandlerInstance;

                // Rejects null and any object that is not a HandlerInstance before myHandlerSystem
                // is used.
                if (!(systemReferenceHandler is HandlerInstance))
                {
                    throw new ArgumentException("systemReferenceHandler is not a valid stepcontrol reference");
                }

                // The handler reference knows its step control through StepControlInst, so the
                // cancel goes back to the instance that started it.
                myHandlerSystem.StepControlInst.HandlerCancel(systemReferenceHandler);
            }
        }
        #endregion


    }
}
