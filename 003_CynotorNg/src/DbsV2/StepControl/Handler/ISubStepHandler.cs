/*
 * Callback contracts for running a sub-step in a handler; the generic form types the sub-step's
 * message and also passes back, through out parameters, the System.Enum step to run on a decode
 * error or on an exception.
 */
using System;
using Cynotor.Ng.DbsV2.StepControl.Step;

namespace Cynotor.Ng.DbsV2.StepControl.Handler
{
    public interface ISubStepHandler
    {
        void ISubStepHandler_Execute    (object systemReferenceHandler, 
                                         object clientReference,  
                                         Step.SubStep subStep);
    }
    public interface ISubStepHandler<MySubStepMessage>
        where MySubStepMessage : StepMessageBase, new()
    {
        void ISubStepHandler_Execute    (object systemReferenceHandler, 
                                         object clientReference,  
                                         SubStep<MySubStepMessage> subStep);
        void ISubStepHandler_DecodeError(out System.Enum StepToExecuteOnDecodeError);
        void ISubStepHandler_Exception  (out System.Enum StepToExecuteOnException);
    }
}
