/*
 * Base for step handlers that keeps a step-control handler running while its dependencies are
 * available. Start records the step set, the step to handle and an optional delay. It then
 * subscribes to the dependency service under the step control's dependency name plus the names of
 * any extra dependencies. From then on the dependency service drives the object:
 * IDependency_Created stores the system references and IDependency_Up starts the step-control
 * handler with them. IDependency_Down cancels the handler so that a later Up can start it again,
 * while Cancel stops it and blocks any further restart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng;
using Cynotor.Ng.DependencyV2;

namespace Cynotor.Ng.DbsV2.StepControl.Handler
{
    public class StepHandlerBase : IDependency
    {
        /// <summary>
        /// Non-null only while a step-control handler is running. Up and Down test it to avoid
        /// starting twice or cancelling nothing.
        /// </summary>
        Object _SystemRefStepHandler;    
        Object _SystemRefStepControl;
        String _DependencyStepControl;
        Enum _StepSetId;
        Enum _StepToBeHandled;
        IStepHandler _itfHandlerStep;
        /// <summary>
        /// Set by Cancel; once true, Up no longer starts a handler.
        /// </summary>
        Boolean _IsCancelled;
        TimeSpan _DelayToUse;
        Dictionary<String, Object> _DepencyLookup;

        protected StepHandlerBase() { }

        protected void Start(IStepHandler interfaceStepHandler, Object systemReferenceStepControl,
                                Enum stepSetId, Enum stepToBeHandled, params Enum[] otherDependencies)
        {
            this._itfHandlerStep = interfaceStepHandler;
            this._DependencyStepControl = cynotor.ng.dbsV2.stepcontrol.GetDepencyV2Name(systemReferenceStepControl);
            this._StepSetId = stepSetId;
            this._StepToBeHandled = stepToBeHandled;
            this._IsCancelled = false;
            // A default TimeSpan is zero, so this overload starts the handler with no delay.
            this._DelayToUse = new TimeSpan();

            Object clientReferenceDependency; // not used!

            // With extra dependencies, the subscription covers the step control name followed by
            // each enum's ToString. For example, extras {A, B} give [step control name, "A", "B"].
            if (otherDependencies.Length > 0)
            {
                List<String> otherDependencyList = new List<String>();
                otherDependencyList.Add(_DependencyStepControl);
                foreach (Enum otherDepency in otherDependencies)
                    otherDependencyList.Add(otherDepency.ToString());

                cynotor.ng.dependencyV2.Subscribe(this, this, out clientReferenceDependency, otherDependencyList.ToArray());
            }
            else
                cynotor.ng.dependencyV2.Subscribe(this, this, out clientReferenceDependency, _DependencyStepControl);
        }

        protected void Start(IStepHandler interfaceStepHandler, Object systemReferenceStepControl,
                                Enum stepSetId, Enum stepToBeHandled, TimeSpan delayToUse, params Enum[] otherDependencies)
        {
            this._itfHandlerStep = interfaceStepHandler;
            this._DependencyStepControl = cynotor.ng.dbsV2.stepcontrol.GetDepencyV2Name(systemReferenceStepControl);
            this._StepSetId = stepSetId;
            this._StepToBeHandled = stepToBeHandled;
            this._IsCancelled = false;
            this._DelayToUse = delayToUse;

            Object clientReferenceDependency; // not used!

            if (otherDependencies.Length > 0)
            {
                List<String> otherDependencyList = new List<String>();
                otherDependencyList.Add(_DependencyStepControl);
                foreach (Enum otherDepency in otherDependencies)
                    otherDependencyList.Add(otherDepency.ToString());

                cynotor.ng.dependencyV2.Subscribe(this, this, out clientReferenceDependency, otherDependencyList.ToArray());
            }
            else
                cynotor.ng.dependencyV2.Subscribe(this, this, out clientReferenceDependency, _DependencyStepControl);
        }

        public void Cancel()
        {
            _IsCancelled = true;
            cynotor.ng.dbsV2.stepcontrol.handler.Cancel(_SystemRefStepHandler);
            _SystemRefStepHandler = null;
        }

        protected Object SystemRefStepControl { get { return _SystemRefStepControl; } }

        /// <summary>
        /// Returns null before IDependency_Created has run, or when the enum's ToString is not a
        /// key of the dependency map.
        /// </summary>
        protected Object SystemRefDepency(Enum dependency)
        {
            if (_DepencyLookup == null)
                return null;

            Object systemRef = null;
            _DepencyLookup.TryGetValue(dependency.ToString(), out systemRef);
            return systemRef;
        } 

        void IDependency.IDependency_Created(object systemReferenceDependency, object clientReference, Dictionary<string, object> dependenciesAndSystemReferences)
        {
            // Throws KeyNotFoundException if the map lacks the step control's name, because the
            // indexer is used here rather than TryGetValue.
            _SystemRefStepControl = dependenciesAndSystemReferences[_DependencyStepControl.ToString()];
            _DepencyLookup = dependenciesAndSystemReferences;
        }

        void IDependency.IDependency_Up(object systemReferenceDependency, object clientReference)
        {
            // Relies on Created having run first, since it starts the handler with the stored
            // _SystemRefStepControl.
            if (_SystemRefStepHandler == null && !_IsCancelled)
                cynotor.ng.dbsV2.stepcontrol.handler.Start(_SystemRefStepControl, _itfHandlerStep, this, out _SystemRefStepHandler, _StepSetId, _StepToBeHandled, _DelayToUse);
        }

        void IDependency.IDependency_Down(object systemReferenceDependency, object clientReference)
        {
            if (_SystemRefStepHandler != null)
            {
                cynotor.ng.dbsV2.stepcontrol.handler.Cancel(_SystemRefStepHandler);
                _SystemRefStepHandler = null;
            }
        }
    }
}
