/*
 * Callback contracts through which the step control runs a step in a handler: a plain form, a form
 * whose step carries a typed message, and a form that adds a typed sub-step message. Every message
 * type must derive from StepMessageBase and have a public parameterless constructor.
 */
using System;
using System.Linq;
using Cynotor.Ng.DbsV2.StepControl.Step;

namespace Cynotor.Ng.DbsV2.StepControl.Handler
{
    public interface IStepHandler
    {
        // Callback from the step control.
        void IStepHandler_Execute    (object systemReferenceHandler, 
                                      object clientReference, 
                                      Step.Step step);
    }
    public interface IStepHandler<MyStepMessage>
        where MyStepMessage : StepMessageBase, new()
    {
        // Callback from the step control.
        void IStepHandler_Execute    (object systemReferenceHandler, 
                                      object clientReference, 
                                      Step<MyStepMessage> step);
        /// <summary>
        /// Passes back, through the out parameter, the step to run when a step's message cannot be
        /// decoded; IStepHandler_Exception does the same for an exception.
        /// </summary>
        void IStepHandler_DecodeError(out System.Enum StepToExecuteOnDecodeError);
        void IStepHandler_Exception  (out System.Enum StepToExecuteOnException);
    }
    public interface IStepHandler<MyStepMessage, MySubStepMessage>
        where MyStepMessage    : StepMessageBase, new()
        where MySubStepMessage : StepMessageBase, new()
    {
        // Callback from the step control.
        void IStepHandler_Execute    (object systemReferenceHandler, 
                                      object clientReference, 
                                      Step<MyStepMessage, MySubStepMessage> step);
        void IStepHandler_DecodeError(out System.Enum StepToExecuteOnDecodeError);
        void IStepHandler_Exception  (out System.Enum StepToExecuteOnException);
    }
}
