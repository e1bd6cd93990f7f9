/*
 * Typed layer over StepHandlerBase that registers itself as the untyped step handler. For each
 * step the step control delivers, it wraps the step in a Step<StepMessage> with a pooled message,
 * decodes the step's StepState into that message and passes it to the typed handler. Decode
 * failures and exceptions thrown by the typed handler both become a committed step. In each case
 * ieFailed is filled in and the programmer is mailed, and the typed handler picks the next step
 * through IStepHandler_DecodeError or IStepHandler_Exception.
 */
using System;
using System.Linq;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.DbsV2.StepControl.Step;

namespace Cynotor.Ng.DbsV2.StepControl.Handler
{
    public class StepHandlerBase<StepMessage> : StepHandlerBase, IStepHandler
                                                        where StepMessage : StepMessageBase, new()
    {
        IStepHandler<StepMessage> _Itf;
        /// <summary>
        /// One cache per handler instance, shared by all steps it executes.
        /// </summary>
        MessageCache<StepMessage> _Cache;
        
        protected StepHandlerBase()
        {
            _Cache = new MessageCache<StepMessage>();
        }

        protected void Start(IStepHandler<StepMessage> interfaceStepHandler, Object systemReferenceStepControl,
                                    Enum stepSetId, Enum stepToBeHandled, params Enum[] otherDependencies)
        {
            this._Itf = interfaceStepHandler;
            // Passes this, not the typed interface, to the base Start so that execution arrives at
            // the explicit IStepHandler_Execute below. _Itf is set first.
            this.Start(this,systemReferenceStepControl, stepSetId, stepToBeHandled, otherDependencies);
        }
        protected void Start(IStepHandler<StepMessage> interfaceStepHandler, Object systemReferenceStepControl,
                                    Enum stepSetId, Enum stepToBeHandled, TimeSpan delayToUse, params Enum[] otherDependencies)
        {
            this._Itf = interfaceStepHandler;
            this.Start(this, systemReferenceStepControl, stepSetId, stepToBeHandled, delayToUse, otherDependencies);
        }

        /// <summary>
        /// On success the typed handler must end the step itself with one of the wrapper's
        /// terminating calls, because only those return the message to the cache.
        /// </summary>
        void IStepHandler.IStepHandler_Execute(object systemReferenceHandler, object clientReference, Step.Step step)
        {
            Step<StepMessage> my = new Step<StepMessage>(step, _Cache);

            if (!my.StepMessage.Decode(step.StepState))
            {
                my.StepMessage.ieFailed.Present = true;
                my.StepMessage.ieFailed.StepWhereProblemOccured = my.MyStep;
                my.StepMessage.ieFailed.ExceptionMessage = "";
                my.StepMessage.ieFailed.StackTrace = "";
                my.StepMessage.ieFailed.Description = "Message decode from StepState failed";

                cynotor.ng.guard.SendMailToProgrammer(my.StepMessage.ieFailed.Description);

                Enum nextStep;
                _Itf.IStepHandler_DecodeError(out nextStep);
                my.StopAndCommit(nextStep, my.StepMessage, "Decode of stepState failed");
                return;
            }
            try
            {
                _Itf.IStepHandler_Execute(this, my.ClientReference, my);
            }
            catch (Exception e)
            {
                my.StepMessage.ieFailed.Present = true;
                my.StepMessage.ieFailed.StepWhereProblemOccured = my.MyStep;
                // The inner exception's message is used when there is one, while Description still
                // holds the outer message.
                my.StepMessage.ieFailed.ExceptionMessage = e.InnerException != null ? e.InnerException.Message : e.Message;
                my.StepMessage.ieFailed.StackTrace = e.StackTrace;
                my.StepMessage.ieFailed.Description = e.Message;

                cynotor.ng.guard.SendMailToProgrammer(my.StepMessage.ieFailed.Description);

                Enum nextStep;
                _Itf.IStepHandler_Exception(out nextStep);
                my.StopAndCommit(nextStep, my.StepMessage, string.Format("Exception:{0}", e.Message));
            }
        }
    }
}
