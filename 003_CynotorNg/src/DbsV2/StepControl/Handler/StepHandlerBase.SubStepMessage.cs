/*
 * Adapts untyped step control callbacks to typed step messages and ties a sub-step handler's
 * lifetime to dependency state. StepHandlerBase<StepMessage,SubStepMessage> and
 * SubStepHandlerBase<SubStepMessage> take each execute call, wrap it with message caches, decode
 * the stored state and call the typed handler. A failed decode or an exception from the handler is
 * written into the message's ieFailed element and mailed to the programmer. The step then ends at
 * a next step the handler picks. The non-generic SubStepHandlerBase subscribes to dependencies in
 * Start, stores the references delivered on creation, and starts or cancels its sub-step handler
 * as the dependencies go up or down.
 */
using System;
using System.Collections.Generic;

using Cynotor.Ng;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.DependencyV2;
using Cynotor.Ng.DbsV2.StepControl.Step;
using Cynotor.Ng.LogTrace;


namespace Cynotor.Ng.DbsV2.StepControl.Handler
{
    public class StepHandlerBase<StepMessage,SubStepMessage> :  StepHandlerBase,
                                                                IStepHandler 
            where StepMessage       : StepMessageBase, new()
            where SubStepMessage    : StepMessageBase, new()
    {
        /// <summary>
        /// Typed handler that receives execute, decode-error and exception calls; it is set through
        /// Start.
        /// </summary>
        private IStepHandler<StepMessage, SubStepMessage>   _Itf;
        /// <summary>
        /// Created once per handler and handed to every Step wrapper, so wrappers built for
        /// different executions share the same caches.
        /// </summary>
        private MessageCache<StepMessage>                   _Cache;
        private MessageCache<SubStepMessage>                _CacheSub;

        /// <summary>
        /// If you end up here you haven't called the start function
        /// </summary>
        protected StepHandlerBase()
        {
            _Cache      = new MessageCache<StepMessage>();
            _CacheSub   = new MessageCache<SubStepMessage>();
        }


        protected void Start(   IStepHandler<StepMessage, SubStepMessage>    interfaceStepHandler,
                                object                                      systemReferenceStepControl, 
                                System.Enum                                 stepSetId, 
                                System.Enum                                 stepToBeHandled,
                                params System.Enum[]                        otherDependencies)
        {
            // Assigned before base.Start, so it is already set if an execute call arrives during
            // or after that call.
            _Itf = interfaceStepHandler;
            base.Start(this, systemReferenceStepControl, stepSetId, stepToBeHandled, otherDependencies);
        }
        protected void Start(   IStepHandler<StepMessage, SubStepMessage>    interfaceStepHandler,
                                object                                      systemReferenceStepControl, 
                                System.Enum                                 stepSetId, 
                                System.Enum                                 stepToBeHandled, 
                                TimeSpan                                    delayToUse,
                                params System.Enum[]                        otherDependencies)
        {
            // Same as the other overload, with delayToUse also passed on to base.Start.
            _Itf = interfaceStepHandler;
            base.Start(this, systemReferenceStepControl, stepSetId, stepToBeHandled, delayToUse, otherDependencies);
        }
        void IStepHandler.IStepHandler_Execute(object systemReferenceHandler, object clientReference, Step.Step step)
        {
            // Wraps the untyped step together with both caches to give typed access to the step
            // and sub-step messages.
            Step<StepMessage, SubStepMessage> myStep = new Step<StepMessage, SubStepMessage>(step, _Cache, _CacheSub);

            /*
             * Decode Message
             */
            if (!myStep.StepMessage.Decode(step.StepState))
            {
                // On decode failure the reason is written into the step message itself, with empty
                // exception fields, so the message handed to StopAndCommit carries why the step
                // stopped.
                myStep.StepMessage.ieFailed.Present                   = true;
                myStep.StepMessage.ieFailed.StepWhereProblemOccured   = myStep.MyStep;
                myStep.StepMessage.ieFailed.ExceptionMessage          = "";
                myStep.StepMessage.ieFailed.StackTrace                = "";
                myStep.StepMessage.ieFailed.Description               = "Message decode from StepState failed";

                cynotor.ng.guard.SendMailToProgrammer(myStep.StepMessage.ieFailed.Description);

                System.Enum nextStep;

                // The handler only picks the next step; StopAndCommit ends this execution with a
                // fixed comment, and the return keeps the typed execute from running.
                _Itf.IStepHandler_DecodeError(out nextStep);
                myStep.StopAndCommit(nextStep, myStep.StepMessage, "Decode of stepState failed");
                return;
            }
            // Sub-step state is decoded only when returning from a sub step; for any other step
            // type the sub message is cleared, so the handler sees it empty.
            if (step.MyStepType == StepType.ReturningFromSubStep)
            {
                if (!myStep.SubStepMessage.Decode(step.SubStepState))
                {
                    // A bad sub-step state is recorded in the step message, not the sub message,
                    // because the step message is what StopAndCommit receives.
                    myStep.StepMessage.ieFailed.Present                   = true;
                    myStep.StepMessage.ieFailed.StepWhereProblemOccured   = myStep.MyStep;
                    myStep.StepMessage.ieFailed.ExceptionMessage          = "";
                    myStep.StepMessage.ieFailed.StackTrace                = "";
                    myStep.StepMessage.ieFailed.Description               = "Message decode from SubStepState failed";

                    cynotor.ng.guard.SendMailToProgrammer(myStep.StepMessage.ieFailed.Description);

                    System.Enum nextStep;

                    _Itf.IStepHandler_DecodeError(out nextStep);
                    myStep.StopAndCommit(nextStep, myStep.StepMessage, "Decode of subStepState failed");
                    return;
                }
            }
            else
            {
                myStep.SubStepMessage.Clear();
            }

            /*
             * Execute the itf. 
             * !Important note! - the handler owner can at any time 
             * 1) Call stop, stopsuccess or stop failed in this func or later
             * 2) Call sleep in this func or later
             * 3) Call substeprun in this func or later
             * 4) Call none of the above
             */
            try
            {
                // Passes this base object as the handler reference, together with the wrapper's
                // client reference.
                _Itf.IStepHandler_Execute(this, myStep.ClientReference, myStep);
            }
            catch (Exception ex)
            {
                myStep.StepMessage.ieFailed.Present                   = true;
                myStep.StepMessage.ieFailed.StepWhereProblemOccured   = myStep.MyStep;
                // ExceptionMessage prefers the inner exception's text while Description keeps the
                // outer message, e.g. a wrapper around a timeout records the timeout text and the
                // wrapper text separately.
                myStep.StepMessage.ieFailed.ExceptionMessage          = ex.InnerException == null ? ex.Message : ex.InnerException.Message;
                myStep.StepMessage.ieFailed.StackTrace                = ex.StackTrace;
                myStep.StepMessage.ieFailed.Description               = ex.Message;

                cynotor.ng.guard.SendMailToProgrammer(myStep.StepMessage.ieFailed.Description);

                System.Enum nextStep;

                // An exception thrown by the typed execute is caught here, and the step is closed
                // at the next step returned by IStepHandler_Exception.
                _Itf.IStepHandler_Exception(out nextStep);
                myStep.StopAndCommit(nextStep, myStep.StepMessage, string.Format("Exception:{0}", ex.Message));
            }
        }
    }

    /// <summary>
    /// Sub-step counterpart with a single message type; its failures end through
    /// StopCommitAndDoNextSubStep instead of StopAndCommit.
    /// </summary>
    public class SubStepHandlerBase<SubStepMessage> :   SubStepHandlerBase,
                                                        ISubStepHandler
            where SubStepMessage : StepMessageBase, new()
    {
        private ISubStepHandler<SubStepMessage>     _Itf;
        private MessageCache<SubStepMessage>        _Cache;
        protected SubStepHandlerBase()
        {
            _Cache = new MessageCache<SubStepMessage>();
        }
        protected void Start(   ISubStepHandler<SubStepMessage>  interfaceStepHandler,
                                object                          systemReferenceStepControl, 
                                System.Enum                     subStepSetId, 
                                System.Enum                     subStepToBeHandled,
                                params System.Enum[]            otherDependencies)
        {
            _Itf = interfaceStepHandler;
            base.Start(this, systemReferenceStepControl, subStepSetId, subStepToBeHandled, otherDependencies);
        }
        void ISubStepHandler.ISubStepHandler_Execute(object systemReferenceHandler, object clientReference, Step.SubStep subStep)
        {
            // Wraps the untyped sub step with the cache for typed access to its message.
            SubStep<SubStepMessage> mySubStep = new SubStep<SubStepMessage>(subStep, _Cache);

            /*
             * Decode Message
             */
            if (!mySubStep.SubStepMessage.Decode(subStep.SubStepState))
            {
                mySubStep.SubStepMessage.ieFailed.Present                   = true;
                mySubStep.SubStepMessage.ieFailed.StepWhereProblemOccured   = mySubStep.MyStep;
                mySubStep.SubStepMessage.ieFailed.ExceptionMessage          = "";
                mySubStep.SubStepMessage.ieFailed.StackTrace                = "";
                mySubStep.SubStepMessage.ieFailed.Description               = "Message decode from subStepState failed";

                cynotor.ng.guard.SendMailToProgrammer(mySubStep.SubStepMessage.ieFailed.Description);

                System.Enum nextStep;

                _Itf.ISubStepHandler_DecodeError(out nextStep);
                // The handler picks the next sub step, and this sub step is closed with the
                // failure recorded in its own message; the return keeps the typed execute from
                // running.
                mySubStep.StopCommitAndDoNextSubStep(nextStep, mySubStep.SubStepMessage, "Decode of subStepState failed");
                return;
            }

            /*
             * Execute the itf. 
             * !Important note! - the handler owner can at any time 
             * 1) Call stop, stopsuccess or stop failed in this func or later
             * 2) Call sleep in this func or later
             * 3) Call substeprun in this func or later
             * 4) Call none of the above
             */
            try
            {
                _Itf.ISubStepHandler_Execute(this, mySubStep.ClientReference, mySubStep);
            }
            catch (Exception ex)
            {
                mySubStep.SubStepMessage.ieFailed.Present                   = true;
                mySubStep.SubStepMessage.ieFailed.StepWhereProblemOccured   = mySubStep.MyStep;
                mySubStep.SubStepMessage.ieFailed.ExceptionMessage          = ex.InnerException == null ? ex.Message : ex.InnerException.Message;
                mySubStep.SubStepMessage.ieFailed.StackTrace                = ex.StackTrace;
                mySubStep.SubStepMessage.ieFailed.Description               = ex.Message;

                cynotor.ng.guard.SendMailToProgrammer(mySubStep.SubStepMessage.ieFailed.Description);

                System.Enum nextStep;

                _Itf.ISubStepHandler_Exception(out nextStep);
                // An exception from the typed execute is caught here, and the sub step is closed
                // at the next sub step returned by ISubStepHandler_Exception.
                mySubStep.StopCommitAndDoNextSubStep(nextStep, mySubStep.SubStepMessage, string.Format("Exception:{0}", ex.Message));
            }
        }
    }
    public class StepMessageBase : CMessage
    {
        /// <summary>
        /// Failure element carried by every step message; the handlers above set Present and its
        /// string fields when a decode or execute fails.
        /// </summary>
        public Failed ieFailed;

        public class Failed : CIE
        {
            public CStringField     StepWhereProblemOccured;
            public CStringField     Description;
            public CStringField     ExceptionMessage;
            public CStringField     StackTrace;
        }
    }

    public class SubStepHandlerBase : IDependency
    {
        /// <summary>
        /// Reference of the running sub-step handler; null while none runs, which IDependency_Up
        /// checks before starting one.
        /// </summary>
        private object                                  _SystemRefStepHandler;
        private object                                  _SystemRefStepControl;
        /// <summary>
        /// Step control's dependency name: the first subscription name and the key used to find the
        /// step control's reference in the created dictionary.
        /// </summary>
        private String                                  _DependencyStepControl;
        private System.Enum                             _SubStepSetId;
        private System.Enum                             _SubStepToBeHandled;
        private ISubStepHandler                         _itfHandlerSubStep;
        /// <summary>
        /// Set by Cancel and cleared only by Start, so later up notifications do not restart a
        /// cancelled handler.
        /// </summary>
        private bool                                    _IsCancelled;
        /// <summary>
        /// Dictionary received in IDependency_Created, keyed by dependency name.
        /// </summary>
        private Dictionary<string,object>               _DepencyLookup;

        /// <summary>
        /// If you end up here you haven't called the start function
        /// </summary>
        protected SubStepHandlerBase()
        {
        }

        protected void Start(   ISubStepHandler         interfaceSubStepHandler,
                                object                  systemReferenceStepControl, 
                                System.Enum             subStepSetId, 
                                System.Enum             subStepToBeHandled,
                                params System.Enum[]    otherDependencies)
        {
            this._itfHandlerSubStep      = interfaceSubStepHandler;
            this._DependencyStepControl  = cynotor.ng.dbsV2.stepcontrol.GetDepencyV2Name(systemReferenceStepControl);
            this._SubStepSetId           = subStepSetId;
            this._SubStepToBeHandled     = subStepToBeHandled;
            this._IsCancelled            = false;
            object      systemRefDependency;

            // The step control name always comes first, followed by each extra dependency's enum
            // name, e.g. the step control name, "Ledger", "Mail" for two extras with those member
            // names.
            if (otherDependencies.Length > 0)
            {
                List<string> dp = new List<string>();

                dp.Add(this._DependencyStepControl);

                foreach(Enum e in otherDependencies)
                {
                    dp.Add(e.ToString());
                }


                cynotor.ng.dependencyV2.Subscribe(this, this, out systemRefDependency, dp.ToArray());
            }
            else
            {
                cynotor.ng.dependencyV2.Subscribe(this, this, out systemRefDependency, this._DependencyStepControl);
            }
        }

        /// <remarks>Because this object is created outside the stepcontrol name space
        /// we cannot use code refactoring in visual studio.
        /// If you do so you will receive an error when compiling!
        /// StepControlGenerated is setup with a label17 to refer to this fact and you
        /// probably need to manually do refactoring if required.</remarks>
        public void Cancel()
        {
            // The flag is set before the handler is cancelled, so a later IDependency_Up cannot
            // start a new one.
            this._IsCancelled = true;

            cynotor.ng.dbsV2.stepcontrol.handler.Cancel(this._SystemRefStepHandler);
            this._SystemRefStepHandler  = null;
        }

        /// <remarks>Because this object is created outside the stepcontrol name space
        /// we cannot use code refactoring in visual studio.
        /// If you do so you will receive an error when compiling!
        /// StepControlGenerated is setup with a label17 to refer to this fact and you
        /// probably need to manually do refactoring if required.</remarks>
        protected object SystemRefStepControl
        {
            get
            {
                return this._SystemRefStepControl;
            }
        }

        /// <summary>
        /// Returns null before IDependency_Created has run, or when the enum's name is not among
        /// the subscribed dependencies.
        /// </summary>
        protected object SystemRefDepency(System.Enum dependency)
        {
            if (_DepencyLookup == null)
            {
                return null;
            }

            object      ret = null;

            _DepencyLookup.TryGetValue(dependency.ToString(), out ret);

            return ret;
        }
    
        void IDependency.IDependency_Created(object systemReferenceDependency, object clientReference, Dictionary<string,object> dependenciesAndSystemReferences)
        {
            // The indexer throws KeyNotFoundException if the step control name is missing. The
            // reference stored here is what IDependency_Up passes when starting the handler.
            this._SystemRefStepControl      = dependenciesAndSystemReferences[this._DependencyStepControl.ToString()];
            this._DepencyLookup             = dependenciesAndSystemReferences;
        }
        void IDependency.IDependency_Up(object systemReferenceDependency, object clientReference)
        {
            // Starts the sub-step handler only when none is running and Cancel has not been
            // called, so repeated up notifications do not start duplicates. It relies on
            // IDependency_Created having set the step control reference, and passes this object as
            // the client reference.
            if (this._SystemRefStepHandler == null && !this._IsCancelled)
            {
                cynotor.ng.dbsV2.stepcontrol.handler.Start(  this._SystemRefStepControl,
                                            this._itfHandlerSubStep,
                                            this,
                                            out this._SystemRefStepHandler,
                                            this._SubStepSetId,
                                            this._SubStepToBeHandled);
            }
        }
        void IDependency.IDependency_Down(object systemReferenceDependency, object clientReference)
        {
            // Cancels the running handler and clears the reference so the next up notification can
            // start a fresh one; the cancelled flag is left unchanged.
            if (this._SystemRefStepHandler != null)
            {
                cynotor.ng.dbsV2.stepcontrol.handler.Cancel(this._SystemRefStepHandler);
                this._SystemRefStepHandler = null;
            }
        }

    }
}
