using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Cynotor.Ng.Fcr;
using Cynotor.Ng.ThreadPool;

namespace Cynotor.Ng.DependencyV2.Private
{
    /// <summary>
    /// This class is the simple data class containing all known info for a single dependency
    /// </summary>
    public class DependencyData
    {
        public string Name;
        public object SystemReference;
        public Boolean IsUp;
        public Boolean Created;
        public string ConfigurationName;
        public Boolean IsUserEnforcedDown;

        /// <summary>
        /// A record made here is only a placeholder. A subscription or a signal can create it
        /// before the resource calls Created.
        /// </summary>
        public DependencyData(string name)
        {
            Name = name;
            SystemReference = null;
            Created = false;
            IsUp = false;
            IsUserEnforcedDown = false;
        }
    }

    /// <summary>
    /// This class is the entry class for this module.
    /// This class will contain the public code accessible from an user.
    /// </summary>
    public class DependencyImplementation : Dependency
    {
        #region
        /// <summary>
        /// This is the link where the user can reach the singleton of this module. Handle must be local in the process
        /// unless some magic code allows us to have a shared singelton among processes.
        /// </summary>
        public static readonly DependencyImplementation Instance = new DependencyImplementation();
        #endregion

        #region dependency info state
        private System.Collections.Generic.Dictionary<string, DependencyData> _depencies;
        /// <summary>
        /// This get accessor is used to read current states for the dependencies.
        /// Purpose is to use this in a graph of the current states.
        /// </summary>
        public IEnumerable<DependencyData> GetStats
        {
            get
            {
                System.Collections.Generic.List<DependencyData> list = new List<DependencyData>();
                foreach (DependencyData data in _depencies.Values)
                {
                    list.Add(data);
                }
                return list;
            }
        }
        #endregion

        #region dependency subscriptions
        private System.Collections.Generic.Dictionary<object, DependencySubscription> _subscriptions;
        #endregion

        #region private methods
        /// <summary>
        /// Private constructor to only get one instance via the singleton, i.e., Instance.
        /// </summary>
        protected DependencyImplementation()
        {
            // The map ignores case, so names that differ only in case share one record.
            _depencies = new System.Collections.Generic.Dictionary<string, DependencyData>(StringComparer.InvariantCultureIgnoreCase);
            _subscriptions = new System.Collections.Generic.Dictionary<object, DependencySubscription>();
            _UserEnforcedDown = false;
            _WorkHandler = new WorkHandler(this);
        }

        #region creategetp
        /// <summary>
        /// Create a record for a dependency if it is not already created. Return the record.
        /// </summary>
        /// <param name="Name">Dependency name to create</param>
        /// <returns>Existing or created record</returns>
        private DependencyData CreateGet(string Name)
        {
            DependencyData data;

            // Lookups from Subscribe and from the signal methods quietly add a placeholder record
            // for an unknown name. Later lookups by index on a subscription's names depend on that
            // record being there.
            if (!_depencies.TryGetValue(Name, out data))
            {
                data = new DependencyData(Name);
                _depencies.Add(Name, data);
            }
            return data;
        }
        #endregion

        #region NotifyAtsubscription
        /// <summary>
        /// This method is used by the subscription method by firing a thread to notify any dependencies already in
        /// created and up state.
        /// </summary>
        /// <param name="subscription"></param>
        /// <param name="AllCreated"></param>
        /// <param name="AllUP"></param>
        private void NotifyAtSubscriptionThread(DependencySubscription subscription, Boolean AllCreated, Boolean AllUP)
        {
            lock(cynotor.ng.synchronization)
            {
                // Created is sent only from NotCreated, and Up only from Created. This stops
                // duplicates when the worker thread has already moved the subscription on.
                if (AllCreated)
                {
                    Dictionary<string, object> allCreated = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
                    foreach (string name in subscription.Dependencies)
                    {
                        // This indexer cannot miss, because Subscribe already called CreateGet for
                        // every name in the subscription.
                        allCreated.Add(name, _depencies[name].SystemReference);
                    }
                    if (subscription.MyState == DependencySubscription.State.NotCreated)
                    {
                        subscription.MyState = DependencySubscription.State.Created;
                        subscription.InterfaceDependency.IDependency_Created(subscription, subscription.ClientReference, allCreated);
                    }
                }
                if (AllUP && subscription.MyState == DependencySubscription.State.Created)
                {
                    // While enforcement is on, the subscription is parked in EnforcedDown without
                    // any call, as in the worker's up path.
                    if (_UserEnforcedDown)
                    {
                        subscription.MyState = DependencySubscription.State.EnforcedDown;
                    }
                    else
                    {
                        subscription.MyState = DependencySubscription.State.Up;
                        subscription.InterfaceDependency.IDependency_Up(subscription, subscription.ClientReference);
                    }
                }
            }
        }
        #endregion

        #region alarm
        /// <summary>
        /// This method alarms if one dependency is down. There will be one alarm text for each dependency.
        /// </summary>
        /// <param name="dependency">Name of the down dependency</param>
        private void AlarmOn(string dependency)
        {
            // Error alarms are held back while the process is stopping, so an ordinary shutdown
            // does not raise dependency alarms. The Ok alarm in AlarmOff is always sent.
            if (!Cynotor.Ng.Stoppable.Private.StoppableInstances.Instance.IsStopping)
            {
                StatusMessage fStatus = new StatusMessage(StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorDependencyError);
                fStatus.AddKeyField(StatusInterfaceData.EField.eFieldDependencyName, dependency);
                cynotor.ng.fcr.Send(fStatus);
            }
        }
        /// <summary>
        /// This method removes an alarm for one dependency
        /// </summary>
        /// <param name="dependency"></param>
        private void AlarmOff(string dependency)
        {
            StatusMessage fStatus = new StatusMessage(StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorDependencyError);
            fStatus.AddKeyField(StatusInterfaceData.EField.eFieldDependencyName, dependency);
            cynotor.ng.fcr.Send(fStatus);
        }
        #endregion
        #endregion

        #region public methods
        /// <summary>
        /// This provides a method to cancel all dependencies in the system. 
        /// </summary>
        public void Cancel()
        {
            _WorkHandler.Cancel();
        } 

        #region Created
        /// <summary>
        /// This method should be called by a resource when it has successfully up and running and that it is
        /// created aka created. The created method is used to supply system reference to get pinpointed to 
        /// a specific resource that is using the dependency. Hence it is a way to locate the resource by name.
        /// For dependent resources that has systemreference external to the dependency module, one can use the
        /// created method with just a dependency name and description, but the system reference set to zero.
        /// </summary>
        /// <param name="dependencyName">Name of the dependency</param>
        /// <param name="systemRefOfDependency">An object that uniqly identify the dependency in the system</param>
        /// <param name="configurationName">Name of the configured resource, that this dependency builds upon</param>
        public void Created(string dependencyName, object systemRefOfDependency, string configurationName)
        {
            using (Cynotor.Ng.LogTrace.FwTrace trace = Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Dependency, this))
            {
                cynotor.ng.logtrace.FwTrace(
                    Cynotor.Ng.LogTrace.Activity.Dependency,
                    "Dependency {0} is Created",
                    dependencyName);

                // Creation raises the alarm, because a created resource counts as down until
                // SignalUp clears it.
                AlarmOn(dependencyName);

                DependencyData data = CreateGet(dependencyName);

                // A second Created for the same name throws. A first Created with a null reference
                // leaves SystemReference null, so that case is not caught here.
                if (data.SystemReference != null)
                {
                    throw (new System.ArgumentException("You can only create a dependency once!"));
                }
                data.Created = true;
                data.SystemReference = systemRefOfDependency;
                // With no configuration name given, the dependency name is used in its place.
                if (String.IsNullOrEmpty(configurationName))
                {
                    data.ConfigurationName = data.Name;
                }
                else
                {
                    data.ConfigurationName = configurationName;
                }
                _WorkHandler.NotifyCreated(dependencyName);
            }
        }


        /// <summary>
        /// This method should be called by a resource when it is successfully up and running and that it is
        /// created aka created. The created method is used to supply system reference to get pinpointed to 
        /// a specific resource that is using the dependency. Hence it is a way to locate the resource by name.
        /// </summary>
        /// <param name="systemRefOfDependency">An object that uniqly identify the dependency in the system</param>
        /// <param name="description">Name of the configured resource, that this dependency builds upon</param>
        /// <param name="dependencyName">An enum of the full name of the dependency that the resource is implementing</param>
        public void Created(Enum dependencyName, object systemRefOfDependency, string description)
        {
            Created(dependencyName.ToString(), systemRefOfDependency, description);
        }
        #endregion

        #region signal up and down
        /// <summary>
        /// This method is called whenever a resource is having its role to provide service and only one shall call.
        /// </summary>
        /// <param name="dependencyName"></param>
        public void SignalUp(string dependencyName)
        {
            using (Cynotor.Ng.LogTrace.FwTrace trace = Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Dependency, this))
            {
                cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Dependency, "Dependency {0} is UP", dependencyName);
                // The alarm is cleared before the created check, so it is also sent when the call
                // then throws.
                AlarmOff(dependencyName);

                DependencyData data = CreateGet(dependencyName);

                if (!data.Created)
                {
                    throw (new System.ArgumentException("You can not signal a dependency up before it was created!"));
                }
                // A repeated SignalUp returns here without queueing any work.
                if (data.IsUp)
                {
                    return;
                }
                else
                {
                    data.IsUp = true;
                    _WorkHandler.NotifyUp(dependencyName);
                }
            }
        }

        /// <summary>
        /// This method is called whenever a resource is having its role to provide service and only one shall call.
        /// </summary>
        /// <param name="dependencyName">An enum of the full name of the dependency that the resource is implementing</param>
        public void SignalUp(Enum dependencyName)
        {
            SignalUp(dependencyName.ToString());
        }

        /// <summary>
        /// This method is called whenever a resource is no longer capable to provide service.
        /// </summary>
        /// <param name="dependencyName"></param>
        public void SignalDown(string dependencyName)
        {
            using (Cynotor.Ng.LogTrace.FwTrace trace = Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Dependency, this))
            {
                cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Dependency, "Dependency {0} is DOWN", dependencyName);
                // The alarm is raised before the created check and the repeat check, so every
                // SignalDown sends it.
                AlarmOn(dependencyName);

                DependencyData data = CreateGet(dependencyName);

                if (!data.Created)
                {
                    throw (new System.ArgumentException("You can not signal a dependency down before it was created!"));
                }
                // A repeated SignalDown, or a down on something never up, queues no work.
                if (!data.IsUp)
                {
                    return;
                }
                else
                {
                    data.IsUp = false;
                    _WorkHandler.NotifyDown(dependencyName);
                }
            }
        }

        /// <summary>
        /// This method is called whenever a resource is no longer capable to provide service.
        /// </summary>
        /// <param name="dependencyName">An enum of the full name of the dependency that the resource is implementing</param>
        public void SignalDown(Enum dependencyName)
        {
            SignalDown(dependencyName.ToString());
        }
        #endregion

        #region UserEnforcedDown
        #region enforce
        /// <summary>
        /// This method triggers a status change for all known dependencies.
        /// We need this method because of lifecycle of CAN driver need.
        /// Fcb's coordinate him self withk master FCB to decide if they
        /// can go to active state or not.
        /// </summary>
        /// <param name="down">Dependency status</param>
        public void UserEnforcedDown(bool down)
        {
            using (Cynotor.Ng.LogTrace.FwTrace trace = Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Dependency, this))
            {
                // The change is queued to the worker thread, so it is applied in order with the
                // created, up and down work.
                _WorkHandler.NotifyNewEnforcedStatus(down);
            }
        }
        #endregion
        #endregion

        #region subscription to dependencies
        /// <summary>
        /// This method can be used to subscribe to knowing when all dependencies are created and when they are all up.
        /// The callback interface "IDependency" implements methods to notifications.
        /// The application can use the returned system reference to query for system references to depndencies.
        /// </summary>
        /// <param name="interfaceDependency">A reference to the callback instance.</param>
        /// <param name="clientReference"> A reference to the client.</param>
        /// <param name="systemReferenceSubscription">A system reference to this subscription.</param>
        /// <param name="dependencies">A paramterlist of dependencies to supervise.</param>
        public void Subscribe(IDependency interfaceDependency, object clientReference, out object systemReferenceSubscription, params string[] dependencies)
        {
            // The shared lock keeps a Subscribe from another thread from changing the maps while
            // the worker thread goes through them.
            using (Cynotor.Ng.LogTrace.FwTrace trace = Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Dependency, this))
            lock (cynotor.ng.synchronization)
            {
                DependencySubscription subscription = new DependencySubscription(interfaceDependency, dependencies, clientReference);
 
                systemReferenceSubscription = subscription;
                
                // Each subscription is its own key, so adding never clashes with another
                // subscription.
                _subscriptions.Add(systemReferenceSubscription, subscription);

                Boolean allCreated = true;
                Boolean allUp = true;

                foreach (string dependency in dependencies)
                {
                    cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Dependency, "Subscribed to {0}", dependency);

                    DependencyData data = CreateGet(dependency);

                    if (!data.Created)
                    {
                        allCreated = false;
                    }
                    if (!data.IsUp)
                    {
                        allUp = false;
                    }
                }
                // A single thread handles both cases. Even when only some dependencies are
                // created, nothing runs until all of them are created or all of them are up.
                if (allCreated | allUp)
                {
                    cynotor.ng.threadpool.StartThread("NotifyAtsubscription", () =>
                    {
                        // allCreated and allUp are captured as they stood at subscribe time. The
                        // thread checks MyState again under the lock before making any call.
                        NotifyAtSubscriptionThread(subscription, allCreated, allUp);
                    });
                }
            }
        }

        /// <summary>
        /// This method can be used to subscribe to knowing when all dependencies are created and when they are all up.
        /// The callback interface "IDependency" implements methods to notifications.
        /// The application can use the returned system reference to query for system references to depndencies.
        /// </summary>
        /// <param name="interfaceDependency">A reference to the callback instance.</param>
        /// <param name="clientReference"> A reference to the client.</param>
        /// <param name="systemReferenceSubscription">A system reference to this subscription.</param>
        /// <param name="dependencies">A paramterlist of dependencies to supervise.</param>
        public void Subscribe(IDependency interfaceDependency, object clientReference, out object systemReferenceSubscription, params Enum[] dependencies)
        {
            // Enum names go through ToString, so they must match the string names given to Created
            // and SignalUp, ignoring case.
            string[] names = new string[dependencies.Length];
            int i = 0;
            foreach (Enum dependency in dependencies)
            {
                names[i++] = dependency.ToString();
            }
            Subscribe(interfaceDependency, clientReference, out systemReferenceSubscription, names);
        }

        /// <summary>
        /// This method can be used to cancle a subscrption to dependencies.
        /// All knowledge about a subscription is deleted resulting in no more callbacks.
        /// </summary>
        /// <param name="systemReferenceSubscription"></param>
        public void Unsubscribe(object systemReferenceSubscription)
        {
            // Held for the same reason as in Subscribe.
            using (Cynotor.Ng.LogTrace.FwTrace trace = Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Dependency, this))
            lock (cynotor.ng.synchronization)
            {
                if (!(systemReferenceSubscription is DependencySubscription))
                {
                    throw (new System.ArgumentException("systemReferenceSubscription appears not to be a valid subscription"));
                }
                // Removing a subscription that is already gone does nothing. Only a wrong type
                // throws.
                _subscriptions.Remove(systemReferenceSubscription);
            }
        }

        /// <summary>
        /// This method can be used to get the system reference to a dependency.
        /// </summary>
        /// <param name="dependencyName">The dependecy's name.</param>
        /// <returns>The system reference to dependency if it is in place or null</returns>
        public object QuerySystemReference(string dependencyName)
        {
            using (Cynotor.Ng.LogTrace.FwTrace trace = Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Dependency, this))
            {
                DependencyData data;
                if (_depencies.TryGetValue(dependencyName, out data))
                {
                    // A placeholder made by a subscription or a signal returns null until Created
                    // has been called for it.
                    if (!data.Created)
                    {
                        return null;
                    }
                    else
                    {
                        return data.SystemReference;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// This method can be used to get the system reference to a dependency.
        /// </summary>
        /// <param name="dependencyName">The dependecy's name.</param>
        /// <returns>The system reference to dependency if it is in place or null</returns>
        public object QuerySystemReference(Enum dependencyName)
        {
            return QuerySystemReference(dependencyName.ToString());
        }
        #endregion
        #endregion

        #region Worker thread routines
        bool _UserEnforcedDown;

        WorkHandler _WorkHandler;

        /// <summary>
        /// WorkToDo class is a simple data class for the workerthread to work with. 
        /// </summary>
        private class WorkToDo
        {
            private EWorkType _EWork;
            private string _DependencyName;
            private bool _EnforcedStatus;

            public WorkToDo(EWorkType eWork, string depencyName, bool enforcedStatus = false)
            {
                _EWork = eWork;
                _DependencyName = depencyName;
                _EnforcedStatus = enforcedStatus;
            }

            public EWorkType work
            {
                get
                {
                    return _EWork;
                }
            }
            public string dependency
            {
                get
                {
                    return _DependencyName;
                }
            }
            public bool enforcedStatus
            {
                get
                {
                    return _EnforcedStatus;
                }
            }
            public enum EWorkType
            {
                NotifyDown,
                NotifyUp,
                NotifyCreated,
                NotifyNewEnforcedStatus
            }
        }
        /// <summary>
        /// WorkHandler class is a class to handle the queue of workerthread events
        /// </summary>
        private class WorkHandler
        {
            private bool _End;
            private bool _Started;
            private DependencyImplementation _Instance;

            public WorkHandler(DependencyImplementation instance)
            {
                _Instance = instance;
                _End = false;
                _Started = false;
            }

            Queue<WorkToDo> _myQueue = new Queue<WorkToDo>();

            System.Threading.ManualResetEvent _event = new System.Threading.ManualResetEvent(false);

            public void Cancel()
            {
                _End = true;
                _event.Set();
            }
            public void NotifyDown(string dependency)
            {
                // The worker thread is started lazily on the first queued item. All four Notify
                // methods must call Start before they enqueue.
                Start();

                _myQueue.Enqueue(new WorkToDo(WorkToDo.EWorkType.NotifyDown, dependency, false));
                _event.Set();
            }

            public void NotifyUp(string dependency)
            {
                Start();
                _myQueue.Enqueue(new WorkToDo(WorkToDo.EWorkType.NotifyUp, dependency, false));
                _event.Set();
            }

            public void NotifyCreated(string dependency)
            {
                Start();
                _myQueue.Enqueue(new WorkToDo(WorkToDo.EWorkType.NotifyCreated, dependency, false));
                _event.Set();
            }

            public void NotifyNewEnforcedStatus(bool Down)
            {
                Start();
                _myQueue.Enqueue(new WorkToDo(WorkToDo.EWorkType.NotifyNewEnforcedStatus, "", Down));
                _event.Set();
            }

            private void Start()
            {
                if (!_Started)
                {
                    _Started = true;
                    cynotor.ng.threadpool.StartThread("WorkThread_depencyV2", () =>
                    {
                        WorkHandlerThread();
                    });
                }
            }

            private void WorkHandlerThread()
            {
                // End is only checked between wake-ups. After Cancel, the items still queued are
                // processed once more before the loop ends.
                while (!_End)
                {
                    // Reset is done under the lock, before the queue is drained, so an item added
                    // during the drain sets the event again and is not lost.
                    _event.WaitOne();

                    lock (cynotor.ng.synchronization)
                    {
                        _event.Reset();
                        // One wake-up handles every queued item in the order it came in, all under
                        // the shared lock that the public callbacks also use.
                        while (_myQueue.Count > 0)
                        {
                            WorkToDo todo = _myQueue.Dequeue();

                            switch (todo.work)
                            {
                                case WorkToDo.EWorkType.NotifyNewEnforcedStatus:
                                    _Instance.NotifyNewEnforcedStatusThread(todo.enforcedStatus);
                                    break;
                                case WorkToDo.EWorkType.NotifyCreated:
                                    _Instance.NotifyCreatedThread(todo.dependency);
                                    break;
                                case WorkToDo.EWorkType.NotifyUp:
                                    _Instance.NotifyUpThread(todo.dependency);
                                    break;
                                case WorkToDo.EWorkType.NotifyDown:
                                    _Instance.NotifyDownThread(todo.dependency);
                                    break;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region NotifyNewEnforcedStatus
        /// <summary>
        /// This method notifies a status change due to enforced down. The status for the dependency before the 
        /// enforced change will be remembered. When the enforced down is resolved the dependency is then set
        /// as up again only if it was earlier up.
        /// </summary>
        /// <param name="down"></param>
        private void NotifyNewEnforcedStatusThread(bool down)
        {
            using (Cynotor.Ng.LogTrace.FwTrace trace = Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Dependency, this))
            {
                _UserEnforcedDown = down;

                // The loops here and in the notify methods below go through copies, so a callback
                // can subscribe or unsubscribe without breaking them.
                foreach (DependencyData data in new List<DependencyData>(_depencies.Values))
                {
                    data.IsUserEnforcedDown = down;
                    // Only dependencies that are up cause subscriptions to change. Even so, the
                    // subscription loop runs once for each up dependency; the state checks keep
                    // each subscription from being notified more than once.
                    if (data.IsUp)
                    {
                        foreach (DependencySubscription subscription in new List<DependencySubscription>(_subscriptions.Values))
                        {
                            if (down)
                            {
                                // Only subscriptions that are Up move to EnforcedDown, so lifting
                                // the enforcement brings back up only the ones it took down or
                                // parked.
                                if (subscription.MyState == DependencySubscription.State.Up)
                                {
                                    subscription.MyState = DependencySubscription.State.EnforcedDown;
                                    subscription.InterfaceDependency.IDependency_Down(
                                        subscription,
                                        subscription.ClientReference);
                                }
                            }
                            else
                            {
                                if (subscription.MyState == DependencySubscription.State.EnforcedDown)
                                {
                                    subscription.MyState = DependencySubscription.State.Up;
                                    subscription.InterfaceDependency.IDependency_Up(
                                        subscription,
                                        subscription.ClientReference);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Notify Created
        private void NotifyCreatedThread(string dependency)
        {
            using (Cynotor.Ng.LogTrace.FwTrace trace = Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Dependency, this))
            {
                Cynotor.Ng.LogTrace.CLogTrace.Instance.FwTraceFunctionParameter(
                    Cynotor.Ng.LogTrace.Activity.Dependency,
                    "Dependency",
                    dependency);
                string dependencyName = dependency.ToLower();
                foreach (DependencySubscription subscription in new List<DependencySubscription>(_subscriptions.Values))
                {
                    if (subscription.MyState == DependencySubscription.State.NotCreated)
                    {
                        Boolean found = false;
                        foreach (string name in subscription.Dependencies)
                        {
                            if (name.ToLower() == dependencyName)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (found)
                        {
                            Dictionary<string, object> allCreated = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
                            Boolean allReady = true;
                            foreach (string name in subscription.Dependencies)
                            {
                                // A name from this subscription is always in the dictionary,
                                // because Subscribe created a record for each one.
                                if (!_depencies[name].Created)
                                {
                                    allReady = false;
                                    break;
                                }
                                allCreated.Add(name, _depencies[name].SystemReference);
                            }
                            if (allReady)
                            {
                                subscription.MyState = DependencySubscription.State.Created;
                                subscription.InterfaceDependency.IDependency_Created(
                                    subscription,
                                    subscription.ClientReference,
                                    allCreated);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Notify UP
        private void NotifyUpThread(string dependency)
        {
            using (Cynotor.Ng.LogTrace.FwTrace trace = Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Dependency, this))
            {
                Cynotor.Ng.LogTrace.CLogTrace.Instance.FwTraceFunctionParameter(
                    Cynotor.Ng.LogTrace.Activity.Dependency,
                    "Dependency",
                    dependency);
                string dependencyName = dependency.ToLower();
                foreach (DependencySubscription subscription in new List<DependencySubscription>(_subscriptions.Values))
                {
                    // A subscription still in NotCreated is skipped here, so Up is never sent
                    // before Created.
                    if (subscription.MyState == DependencySubscription.State.Created
                        || subscription.MyState == DependencySubscription.State.EnforcedDown
                        || subscription.MyState == DependencySubscription.State.Down)
                    {
                        Boolean found = false;
                        foreach (string name in subscription.Dependencies)
                        {
                            if (name.ToLower() == dependencyName)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (found)
                        {
                            Boolean allReady = true;
                            foreach (string name in subscription.Dependencies)
                            {
                                if (!_depencies[name].IsUp)
                                {
                                    allReady = false;
                                    break;
                                }
                            }
                            if (allReady)
                            {
                                // While enforcement is on, a subscription that reaches all-up is
                                // parked in EnforcedDown without any call. Lifting the enforcement
                                // then sends it Up.
                                if (_UserEnforcedDown)
                                {
                                    subscription.MyState = DependencySubscription.State.EnforcedDown;
                                }
                                else
                                {
                                    subscription.MyState = DependencySubscription.State.Up;
                                    subscription.InterfaceDependency.IDependency_Up(
                                        subscription,
                                        subscription.ClientReference);
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Notify DOWN
        private void NotifyDownThread(string dependency)
        {
            using (Cynotor.Ng.LogTrace.FwTrace trace = Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Dependency, this))
            {
                Cynotor.Ng.LogTrace.CLogTrace.Instance.FwTraceFunctionParameter(
                    Cynotor.Ng.LogTrace.Activity.Dependency,
                    "Dependency",
                    dependency);
                string dependencyName = dependency.ToLower();
                foreach (DependencySubscription subscription in new List<DependencySubscription>(_subscriptions.Values))
                {
                    // NotCreated, Created and Down are skipped, so Down is sent only to
                    // subscriptions that had been Up or EnforcedDown, and at most once per drop.
                    if (subscription.MyState != DependencySubscription.State.Down 
                        && subscription.MyState != DependencySubscription.State.Created
                        && subscription.MyState != DependencySubscription.State.NotCreated)
                    {
                        Boolean found = false;
                        foreach (string name in subscription.Dependencies)
                        {
                            if (name.ToLower() == dependencyName)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (found)
                        {
                            subscription.MyState = DependencySubscription.State.Down;
                            subscription.InterfaceDependency.IDependency_Down(
                                subscription,
                                subscription.ClientReference);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
