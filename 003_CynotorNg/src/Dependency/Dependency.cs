namespace Cynotor.Ng.Dependency
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Cynotor.Ng.Fcr;
    using Cynotor.Ng.LogTrace;
    using System.Windows.Forms;

    /// <summary>
    /// This namespace implements the dependency management of resources in the system.
    /// The dependency module implements a push mechanism in order to inform the local resources in the system having a common interest to use some other resource. When the other resource is unavailable, the dependent resource is notified of this and it may disable functions that need this resource. When the required resource turns available, dependent resources are contacted and functionality may be released. 
    /// 
    /// SD-Module: Dependency
    /// </summary>
    /// 



    /// <summary>
    /// This class contains all state for the module. It may be called by several threads.
    /// </summary>
    public sealed class Dependency
    {
        #region private
        /// <summary>
        /// This static instance will hold the single instance of this class in the process.
        /// </summary>
        private static readonly Dependency _instance = new Dependency();

        private Dependency()
        {
            Dependencies = new List<DependencyReference>();
            Subscriptions = new List<SubscriptionReference>();
            RegisteredFormsCheckBoxes = new List<CheckBox>();
            RegisteredWpfCheckBoxes = new Dictionary<object, bool>();
            AllDependenciesUp = false;
        }

        private void FireDependencyChanged(DependencyReference Dependency)
        {
            // Copying the event into a local first means a handler that unsubscribes on another
            // thread between the null check and the call cannot make the call hit null.
            DependencyChanged Delegate = _OnDependencyChanged;
            if (Delegate != null)
            {
                Delegate(Dependency);
            }
        }
        private void FireDependencyRemoved(DependencyReference Dependency)
        {
            // The local copy keeps the null check and the invocation on the same delegate list,
            // even if a subscriber is removed at the same moment.
            DependencyRemoved Delegate = OnDependencyRemoved;
            if (Delegate != null)
            {
                Delegate(Dependency);
            }
        }
        #endregion

        #region public
        /// <summary>
        /// This is the public handle for all clients to get the single instance of this class in the process.
        /// </summary>
        internal static Dependency Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// This list holds all dependencies registered in the module. They may be up or down.
        /// </summary>
        private List<DependencyReference> Dependencies { get; set; }

        /// <summary>
        /// This list holds all clients that has registered for fast notification at dependencies.
        /// </summary>
        private List<SubscriptionReference> Subscriptions { get; set; }

        /// <summary>
        /// This field holds the last (dependency) error in the module. "Null" means no error.
        /// </summary>
        private string LastError { get; set; }

        /// <summary>
        /// This boolean is "true" if all dependecies was up at last calculation.
        /// </summary>
        private bool AllDependenciesUp { get; set; }

        /// <summary>
        /// This list holds registered checkboxes from winforms.
        /// </summary>
        private List<CheckBox> RegisteredFormsCheckBoxes { get; set; }

        /// <summary>
        /// This list holds registered checkboxes from wpf (System.Windows.Controls.CheckBox keys,
        /// typed object so this class also loads where WPF is missing)
        /// </summary>
        private Dictionary<object, bool> RegisteredWpfCheckBoxes { get; set; }

        /// <summary>
        /// This delegate define how to notify dependency changes
        /// </summary>
        internal delegate void DependencyChanged(DependencyReference Dependency);

        /// <summary>
        /// This event is called when a dependency has been added or changed.
        /// </summary>
        private event DependencyChanged _OnDependencyChanged;
        internal event DependencyChanged OnDependencyChanged
        {
            add
            {
                // A new subscriber is first replayed every dependency that already exists, so it
                // starts with the full current picture and not only later changes. Replaying comes
                // before subscribing, so the new handler cannot be called twice for one change.
                foreach (DependencyReference dep in Dependencies)
                {
                    value(dep);
                }
                this._OnDependencyChanged += value;
            }

            remove
            {
                this._OnDependencyChanged -= value;
            }
        }

        /// <summary>
        /// This delegate define how to notify that the dependency has removed
        /// </summary>
        internal delegate void DependencyRemoved(DependencyReference Dependency);

        internal event DependencyRemoved OnDependencyRemoved;

        #region Properties Count and UpCount
        /// <summary>
        /// Property Count holds number of registered dependencies
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Property UpCount holds number of registered dependencies that are up
        /// </summary>
        public int UpCount { get; private set; }
        #endregion

        #region Interface methods for Dependency

        /// <summary>
        /// This method creates and registeres a dependency.
        /// </summary>
        /// <param name="Name">Name of the dependency</param>
        /// <param name="ClientReference">A reference used when callback is made.</param>
        /// <param name="SystemReference">System reference to pass on cancel.</param>
        public void Create(string Name, object ClientReference, out object SystemReference)
        {
            using (FwTrace fTrace = CLogTrace.FwFunctionEntry(Activity.Dependency))
            {
                SystemReference = null;

                // Names are compared lower-cased, so "Db" and "db" count as the same dependency
                // and the second Create throws.
                if (null == Dependencies.Find(delegate(DependencyReference d) { return d.Name.ToLower() == Name.ToLower(); }))
                {
                    // A new dependency starts in the Down state, so the overall status is
                    // recalculated before listeners hear about it.
                    DependencyReference Dependency = new DependencyReference(ClientReference, Name);
                    Dependencies.Add(Dependency);
                    SystemReference = Dependency;
                    // The recalculation has to come before the change event, so any listener that
                    // reads Count or UpCount sees values that already include this dependency.
                    CheckDependencies();
                    FireDependencyChanged(Dependency);
                }
                else
                {
                    LastError = "A dependency with this name was already registered";
                    throw new System.Exception(string.Format("A dependency with name '{0}' already exists", Name));
                }
            }
        }

        /// <summary>
        /// This method cancel a dependency.
        /// </summary>
        /// <param name="SystemReference">System reference to the dependency to cancel.</param>
        public void Cancel(object SystemReference)
        {
            using (FwTrace fTrace = CLogTrace.FwFunctionEntry(Activity.Dependency))
            {
                if (SystemReference is DependencyReference)
                {
                    // Removing a reference that is not in the list does nothing, but the status is
                    // still recalculated and the removed event is still raised.
                    this.Dependencies.Remove((DependencyReference)SystemReference);
                    CheckDependencies();
                    FireDependencyRemoved((DependencyReference)SystemReference);
                }
            }
        }

        /// <summary>
        /// This method cancels a dependency. It also sets the var to null.
        /// </summary>
        /// <param name="SystemReference">System reference to the dependency to cancel.</param>
        public void Cancel(ref object SystemReference)
        {
            this.Cancel(SystemReference);
            SystemReference = null;
        }

        /// <summary>
        /// This method sets a dependency to up.
        /// </summary>
        /// <param name="SystemReference">System reference to the dependency to be set up.</param>
        public void Up(object SystemReference)
        {
            using (FwTrace fTrace = CLogTrace.FwFunctionEntry(Activity.Dependency))
            {
                if (SystemReference is DependencyReference)
                {
                    DependencyReference dep = (DependencyReference)SystemReference;
                    // A repeated Up does nothing, so subscribers and the status alarm only react
                    // to a real change of state.
                    if (dep.State != EDependencyState.Up)
                    {
                        cynotor.ng.logtrace.Log("Dependency is up: {0}", dep.Name);
                        dep.State = EDependencyState.Up;
                        CheckDependencies();
                        FireDependencyChanged(dep);
                    }
                }
            }
        }

        /// <summary>
        /// This method sets a dependency to down.
        /// </summary>
        /// <param name="SystemReference">System reference to the dependency to be set down.</param>
        public void Down(object SystemReference)
        {
            using (FwTrace fTrace = CLogTrace.FwFunctionEntry(Activity.Dependency))
            {
                if (SystemReference is DependencyReference)
                {
                    DependencyReference dep = (DependencyReference)SystemReference;
                    // A repeated Down does nothing, for the same reason as a repeated Up.
                    if (dep.State != EDependencyState.Down)
                    {
                        cynotor.ng.logtrace.Log("Dependency is down: {0}", dep.Name);
                        dep.State = EDependencyState.Down;
                        CheckDependencies();
                        FireDependencyChanged(dep);
                    }
                }
            }
        }

        /// <summary>
        /// This method registers a checkbox that need to be checked for all dependencies to fire.
        /// </summary>
        /// <param name="CheckBox">The checkbox to register.</param>
        public void RegisterCheckBox(CheckBox CheckBox)
        {
            if (!RegisteredFormsCheckBoxes.Contains(CheckBox))
            {
                RegisteredFormsCheckBoxes.Add(CheckBox);
                // The handler is attached only the first time a box is registered, so a box
                // registered twice still triggers one recalculation per change.
                CheckBox.CheckedChanged += new EventHandler(CheckBox_CheckedChanged);
                CheckDependencies();
            }
        }

        /// <summary>
        /// This method registers a wpf checkbox that need to be checked for all dependencies to fire.
        /// </summary>
        /// <param name="CheckBox">The checkbox to register.</param>
        public void RegisterCheckBoxWpf(System.Windows.Controls.CheckBox CheckBox)
        {
            if (!RegisteredWpfCheckBoxes.ContainsKey(CheckBox))
            {
                // A null or indeterminate IsChecked is stored as false, so such a box holds the
                // overall status down.
                RegisteredWpfCheckBoxes.Add(CheckBox, (CheckBox.IsChecked == true) ? true : false);
                CheckBox.Checked += new System.Windows.RoutedEventHandler(CheckBox_CheckedChangedWpf);
                CheckBox.Unchecked += new System.Windows.RoutedEventHandler(CheckBox_CheckedChangedWpf);
                CheckDependencies();
            }
        }

        private void CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                CheckDependencies();
            }
        }

        private void CheckBox_CheckedChangedWpf(object sender, EventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                System.Windows.Controls.CheckBox c = (System.Windows.Controls.CheckBox)sender;
                // The cached value is refreshed under the shared lock before recalculating,
                // because CheckDependencies reads only the cache and never the box itself.
                RegisteredWpfCheckBoxes[c] = (c.IsChecked == true) ? true : false;
                CheckDependencies();
            }
        }

        /// <summary>
        /// This method allows a client to add a fast subscription of dependencies.
        /// </summary>
        /// <param name="IDependency">This interface is implemented by client.</param>
        /// <param name="ClientReference">This refernce is passed on callback to client.</param>
        /// <param name="SystemReference">This reference can be used to gain access to service.</param>
        public void Subscribe(IDependency IDependency, object ClientReference, out object SystemReference)
        {
            using (FwTrace fTrace = CLogTrace.FwFunctionEntry(Activity.Dependency))
            {
                SubscriptionReference Subscription = new SubscriptionReference(IDependency, ClientReference);
                Subscriptions.Add(Subscription);
                SystemReference = Subscription;
                // A subscriber added after everything is already up would never see the up
                // transition, so it gets one up call of its own on a pool thread.
                if (AllDependenciesUp)
                {
                    // AsyncCallback used to end the invocation and avoid any memory leak
                    Action<SubscriptionReference> method = FireAllUp;
                    method.BeginInvoke(Subscription, new AsyncCallback(AllUpCallback), method);
                }
            }
        }

        private void FireAllUp(SubscriptionReference Subscription)
        {
            lock (cynotor.ng.synchronization)
            {
                // The flag is checked again under the lock, because the state may have gone down
                // between the BeginInvoke and the moment this runs.
                if (AllDependenciesUp)
                {
                    using (FwTrace fTrace = CLogTrace.FwFunctionEntry(Activity.Dependency))
                    {
                        Subscription.IDependency.IDependencyUp(Subscription, Subscription.ClientReference);
                    }
                }
            }
        }

        private void AllUpCallback(IAsyncResult AsyncResult)
        {
            ((Action<SubscriptionReference>)AsyncResult.AsyncState).EndInvoke(AsyncResult);
        }

        /// <summary>
        /// Unsubscribe a subscription
        /// </summary>
        /// <param name="SystemReference">The subscription to unsubscribe</param>
        public void Unsubscribe(object SystemReference)
        {
            using (FwTrace fTrace = CLogTrace.FwFunctionEntry(Activity.Dependency))
            {
                if (SystemReference is SubscriptionReference)
                {
                    SubscriptionReference Subscription = (SubscriptionReference)SystemReference;
                    if (this.Subscriptions.Contains(Subscription))
                    {
                        this.Subscriptions.Remove(Subscription);
                    }
                }
            }
        }

        /// <summary>
        /// Recalculates the overall state. Subscribers are called only when the state flips. While
        /// anything is down, an error status is sent on every call. With no dependencies and no
        /// unchecked boxes, the result is up.
        /// </summary>
        private void CheckDependencies()
        {
            using (FwTrace fTrace = CLogTrace.FwFunctionEntry(Activity.Dependency))
            {
                // Count number of registered dependencies (0 if 0 and checkboxes is registered)
                this.Count = Dependencies.Count;
                // Count number of registered dependencies set up (0 if 0 and checkboxes is registered)
                this.UpCount = 0;

                bool NewStatus = true;
                StringBuilder StatusDesc = new StringBuilder();

                foreach (DependencyReference dep in Dependencies)
                {
                    if (dep.State != EDependencyState.Up)
                    {
                        NewStatus = false;
                        StatusDesc.AppendFormat("{0}, ", dep.Name);
                    }
                    else
                    {
                        // Count number of registered dependencies set up
                        this.UpCount++;
                    }
                }
                foreach (CheckBox box in RegisteredFormsCheckBoxes)
                {
                    if (box.Checked == false)
                    {
                        cynotor.ng.logtrace.Trace("Dependencies are down because a registered checkbox was unchecked");
                        // This text does not end in the ", " separator, so the trim below takes
                        // two real characters off it.
                        StatusDesc.Append("Dependencies are down because a registered checkbox was unchecked.");
                        NewStatus = false;
                        break;
                    }
                }
                foreach (bool value in RegisteredWpfCheckBoxes.Values)
                {
                    if (value == false)
                    {
                        cynotor.ng.logtrace.Trace("Dependencies are down because a registered checkbox was unchecked");
                        StatusDesc.Append("Dependencies are down because a registered checkbox was unchecked.");
                        NewStatus = false;
                        break;
                    }
                }
                // Subscribers are called only on a real transition, so repeated recalculations do
                // not produce duplicate up or down calls.
                if (AllDependenciesUp != NewStatus)
                {
                    AllDependenciesUp = NewStatus;
                    foreach (SubscriptionReference sub in Subscriptions.ToArray())
                    {
                        if (AllDependenciesUp)
                        {
                            sub.IDependency.IDependencyUp(sub, sub.ClientReference);
                        }
                        else
                        {
                            sub.IDependency.IDependencyDown(sub, sub.ClientReference);
                        }
                    }
                    if (AllDependenciesUp)
                    {
                        cynotor.ng.logtrace.Log("All dependencies are up");
                        StatusMessage fStatus = new StatusMessage(StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorDependecies);
                        cynotor.ng.fcr.Send(fStatus);
                    }
                }
                if (AllDependenciesUp == false)
                {
                    StatusMessage fStatus = new StatusMessage(StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorDependecies);

                    // This removes the trailing ", " left by the name loop. For example, "A, B, "
                    // becomes "A, B".
                    if (StatusDesc.Length > 2)
                    {
                        StatusDesc.Remove(StatusDesc.Length - 2, 2);
                    }
                    fStatus.AddField(StatusInterfaceData.EField.eFieldDependeciesProblemDescription, string.Format("Dependencies are down: {0}", StatusDesc.ToString()));
                    cynotor.ng.fcr.Send(fStatus);
                }
            }
        }
        #endregion
        #endregion
    }
}
