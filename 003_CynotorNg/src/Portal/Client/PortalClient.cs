using System;
using System.Collections.Generic;
using Cynotor.Ng.ConfigurationV2;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.Portal.Client.Private;
using Cynotor.Ng.Portal.Private;

namespace Cynotor.Ng.Portal.Client
{
    /// <summary>
    /// Use this class to communicate with an NG portal server.
    /// </summary>
    public class PortalClient :
        ISubScribe<GlobalDistributionBindSet>,
        ISubScribe<MachineDistributionBindSet>
    {
        /// <summary>
        /// Created eagerly as a static field, so one shared client exists before any caller reaches
        /// Instance.
        /// </summary>
        private static PortalClient _instance = new PortalClient();
        internal static PortalClient Instance { get { return _instance; } }
        //
        // it shouldn't be possible to create a new object because singleton object
        // is already created above
        //
        internal PortalClient()
        {
            _dataClientConfig = new dataClientConfig();
            _dbsClientInstances = new dbsClientInstances();
            _dbsClientRegistrations = new dbsClientRegistrations();
        }
        //
        // Hang onto our subscription so that we can cancel it at app death
        //
        private object _SystemReferenceGlobalSubscription;
        private object _SystemReferenceMachineSubscription;
        //
        // Hang onto the active data
        //
        private dataClientConfig _dataClientConfig;
        private dbsClientInstances _dbsClientInstances;
        private dbsClientRegistrations _dbsClientRegistrations;
        //
        // Init status
        //
        private bool _Inited;
        //
        // Init function
        //
        internal bool Init()
        {
            // Without the management service no distribution settings arrive, so the configuration
            // never becomes complete and registrations never create instances.
            if (cynotor.InitParameters.ConnectToManagementService)
            {
                //
                // Get the machine distribution configuration
                //
                IEnumerable<MachineDistributionBindSet> distributions;
                // The machine subscription supplies this client's own distribution; the global one
                // below supplies the distribution size. Both are needed before the configuration
                // counts as complete.
                cynotor.ng.configurationV2.subscribe.Start(
                    this,
                    null,
                    out _SystemReferenceMachineSubscription,
                    out distributions,
                    EConfigLocation.MACHINE_SYSTEM,
                    "distribution"
                );
                //
                // Load the current machine distribution settings... maybe multiple to keep the log files
                // more readable
                //
                foreach (var dist in distributions)
                {
                    // A null old value means insert only; nothing is removed first.
                    handleClientChange(null, dist);
                }
                //
                // Get the distribution size used by all portalservers
                //
                IEnumerable<GlobalDistributionBindSet> globaldist;
                cynotor.ng.configurationV2.subscribe.Start(
                    this,
                    null,
                    out _SystemReferenceGlobalSubscription,
                    out globaldist,
                    EConfigLocation.APPLICATIONS_SYSTEM,
                    "distribution"
                );
                //
                // Load the current global distribution settings... maybe multiple to keep the log files
                // more readable
                //
                foreach (var dist in globaldist)
                {
                    handleClientChange(null, dist);
                }
                //
                // Check to see if any clients are waiting
                //
                helpProcessClientRegistration();
            }
            //
            // All done
            //
            _Inited = true;
            return true;
        }
        //
        // Exit function
        //
        internal void Exit()
        {
            if (_Inited)
            {
                //
                // Cancel our subscriptions
                //
                if (cynotor.InitParameters.ConnectToManagementService)
                {
                    // The subscriptions are cancelled before the data is cleared, so no callback
                    // can reinsert distribution values after the clear.
                    cynotor.ng.configurationV2.subscribe.Cancel(ref _SystemReferenceGlobalSubscription);
                    cynotor.ng.configurationV2.subscribe.Cancel(ref _SystemReferenceMachineSubscription);
                }
                //
                // Clear out registrations & instances
                //
                helpStopInstances();
                _dbsClientRegistrations.Clear();
                // Both distribution values are removed, so a later Init starts again from an
                // incomplete configuration.
                _dataClientConfig.RemoveDistribution();
                _dataClientConfig.RemoveDistributionSize();

                _Inited = false;
            }
        }

        /// <summary>
        /// This function creates (and does not start) the session for a portal server.
        /// For a connection to the server call start. It is important that the member c  allbacks in the interfaces are initilized correctly.
        /// </summary>
        /// <param name="sPortalName">The portalname to identify a server by its registration key</param>
        /// <param name="Itf">The client interface used to communicate with the server.</param>
        /// <param name="ItfClientNotify">The notification interface. Can be 0 (null or Nothing) if no notification interface should be used.</param>
        /// <returns></returns>
        [Obsolete("Please use PortalV2")]
        public bool Register<TMessage>(string sPortalName, IPortalClient Itf, IClientNotification ItfClientNotify)
            where TMessage : CMessage, new()
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Portal))
                {
                    // A portal that has an instance cannot be registered again. A registration
                    // that is still deferred raises no exception here; its fate depends on what
                    // Insert does with a repeated name.
                    if (_dbsClientInstances.Exists(sPortalName))
                    {
                        throw new Exception(string.Format("{0} Attempt to register twice for portal {1}", cynotor.ng.logtrace.ClassDotFunction, sPortalName));
                    }

                    var message = new TMessage();
                    //
                    // Save our registration request
                    //
                    var reg = new dataClientRegistration(
                        sPortalName,
                        Itf,
                        ItfClientNotify,
                        message);

                    // The registration is kept even when no instance can be made yet, so
                    // helpStartInstances can create one once the configuration becomes complete.
                    _dbsClientRegistrations.Insert(sPortalName, reg);
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "Saved client registration for portal {0}", sPortalName);
                    //
                    // Determine if we need to create a client instance now (otherwise this is deferred
                    // until a WSA Distribution exists.
                    //
                    if (!_dataClientConfig.Complete)
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "No portal data configuration present at time of registration for portal {0}", sPortalName);
                        // False means the registration was saved but deferred, not rejected.
                        return false;
                    }

                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "Configuration information is present so create and save a new client instance for portal {0}", sPortalName);
                    _dbsClientInstances.SaveInstance(sPortalName, new ClientInstance(reg, _dataClientConfig));
                    return true;
                }
            }
        }
        /// <summary>
        /// The start function is the same as the Register funciton above.
        /// The is only here for backward compatibility.
        /// The client will start automatically if the middleware configuration exists.
        /// </summary>
        /// <param name="sPortalName"></param>
        /// <param name="Itf"></param>
        /// <param name="ItfClientNotify"></param>
        /// <returns></returns>
        [Obsolete("Please use PortalV2")]
        public bool Start<TMessage>(string sPortalName, IPortalClient Itf, IClientNotification ItfClientNotify) where TMessage : CMessage, new()
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Portal))
                {
                    // The lock is taken again inside Register; C# lock is reentrant on the same
                    // thread, so this does not deadlock.
                    return Register<TMessage>(sPortalName, Itf, ItfClientNotify);
                }
            }
        }
        /// <summary>
        /// This function will send the SessionStart message. After the message was sent the ItfPortal interface start function
        /// will be called. This does not mean that the session was started. This is just for information about the created protocol
        /// that is used to communicate with the portal server.
        /// if the session stays active and the cllient is connected to the server then the Response callback function will be called
        /// with the response. 
        /// This function cannot fail. It will always return true.
        /// But if the DataItf given to start is not a valid object or not in a good state then an Exception is thrown.
        /// </summary>
        /// <param name="sPortalName"></param>
        /// <param name="message"></param>
        /// <param name="itf"></param>
        /// <param name="bAutoRepostOnConnectionLost"></param>
        /// <param name="UserReference"></param>
        /// <param name="requestRef"></param>
        /// <returns></returns>
        [Obsolete("Please use PortalV2")]
        public bool SessionStart(string sPortalName, CMessage message, IClientSession itf, bool bAutoRepostOnConnectionLost, Object UserReference, out ClientSession requestRef)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Portal))
                {
                    //
                    // Check args
                    //
                    cynotor.ng.logtrace.TraceMultiLineFunctionParameter(0, "Message", message);
                    //
                    // Lookup the client instance
                    //
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "Lookup client instance for portal {0}", sPortalName);
                    var instance = _dbsClientInstances.Fetch(sPortalName);
                    if (instance == null)
                    {
                        throw new Exception(string.Format("{0} Portalname:{1} is not registered",
                            cynotor.ng.logtrace.ClassDotFunction, sPortalName));
                    }
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "Forward SessionStart to client instance for portal {0}", sPortalName);
                    // A hash of 0 is passed, which is the overload for callers that do not use
                    // hash based distribution.
                    if (instance.SessionStart(message, itf, UserReference, bAutoRepostOnConnectionLost, 0, out requestRef))
                    {
                        return true;
                    }
                    // requestRef is forced to null on failure, so callers never hold a
                    // half-created session.
                    requestRef = null;
                    return false;
                }
            }
        }
        /// <summary>
        /// Overload for using hash tables to load balance messages. The hash value is ignored if there is no hash table defined
        /// </summary>
        /// <param name="sPortalName"></param>
        /// <param name="DistributionHash"></param>
        /// <param name="message"></param>
        /// <param name="itf"></param>
        /// <param name="bAutoRepostOnConnectionLost"></param>
        /// <param name="UserReference"></param>
        /// <param name="requestRef"></param>
        /// <returns></returns>
        [Obsolete("Please use PortalV2")]
        public bool SessionStart(string sPortalName, Int64 DistributionHash, CMessage message, IClientSession itf, bool bAutoRepostOnConnectionLost, Object UserReference, out ClientSession requestRef)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Portal))
                {
                    //
                    // Check args
                    //
                    cynotor.ng.logtrace.TraceMultiLineFunctionParameter(0, "Message", message);
                    //
                    // Lookup the client instance
                    //
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "Lookup client instance for portal {0}", sPortalName);
                    var instance = _dbsClientInstances.Fetch(sPortalName);
                    if (instance == null)
                    {
                        throw new Exception(string.Format("{0} Portalname:{1} is not registered",
                            cynotor.ng.logtrace.ClassDotFunction, sPortalName));
                    }
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "Forward SessionStart to client instance for portal {0}", sPortalName);
                    if (instance.SessionStart(message, itf, UserReference, bAutoRepostOnConnectionLost, DistributionHash, out requestRef))
                    {
                        return true;
                    }
                    requestRef = null;
                    return false;
                }
            }
        }
        /// <summary>
        /// Send a notification message to the server using the portal that is registered for the application
        /// </summary>
        /// <param name="sPortalName"></param>
        /// <param name="message"></param>
        /// <param name="i64HashValue"></param>
        /// <returns></returns>
        [Obsolete("Please use PortalV2")]
        public bool SendNotification(string sPortalName, CMessage message, Int64 i64HashValue)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Portal))
                {
                    //
                    // Check args
                    //
                    cynotor.ng.logtrace.TraceMultiLineFunctionParameter(0, "Message", message);
                    //
                    // Lookup the client instance
                    //
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "Lookup client instance for portal {0}", sPortalName);
                    var instance = _dbsClientInstances.Fetch(sPortalName);
                    if (instance == null)
                    {
                        throw new Exception(string.Format("{0} Portalname:{1} is not registered",
                            cynotor.ng.logtrace.ClassDotFunction, sPortalName));
                    }
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "Forward request to client instance for portal {0}", sPortalName);
                    // Fails with an exception when the portal has no instance, which includes a
                    // portal registered while the configuration was incomplete.
                    return instance.SendNotification(message, i64HashValue);
                }
            }
        }
        /// <summary>
        /// This is the central location for processing configuration changes relating
        /// to the "portalclientsetting" configuration value and messages.distribution setting
        /// </summary>
        #region Management Service Stuff ... ignore
        void ISubScribe<GlobalDistributionBindSet>.ISubScribe_New(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, GlobalDistributionBindSet newConfig)
        {
            // The configuration callbacks do not take the global synchronization lock themselves,
            // unlike the public methods.
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                handleClientChange(null, newConfig);
                helpProcessClientRegistration();
            }
        }
        void ISubScribe<GlobalDistributionBindSet>.ISubScribe_Changed(object systemReferenceSubScribe, object clientReference, ConfigurationV2.EConfigLocation location, string key, GlobalDistributionBindSet oldConfig, GlobalDistributionBindSet newConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                handleClientChange(oldConfig, newConfig);
                helpProcessClientRegistration();
            }
        }
        void ISubScribe<GlobalDistributionBindSet>.ISubScribe_Deleted(object systemReferenceSubScribe, object clientReference, ConfigurationV2.EConfigLocation location, string key, GlobalDistributionBindSet deletedConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                // A deleted setting makes the configuration incomplete, and the following call
                // then stops every running instance.
                helpClientDelete(deletedConfig);
                helpProcessClientRegistration();
            }
        }
        void ISubScribe<MachineDistributionBindSet>.ISubScribe_New(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, MachineDistributionBindSet newConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                handleClientChange(null, newConfig);
                helpProcessClientRegistration();
            }
        }
        void ISubScribe<MachineDistributionBindSet>.ISubScribe_Changed(object systemReferenceSubScribe, object clientReference, ConfigurationV2.EConfigLocation location, string key, MachineDistributionBindSet oldConfig, MachineDistributionBindSet newConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                handleClientChange(oldConfig, newConfig);
                helpProcessClientRegistration();
            }
        }
        void ISubScribe<MachineDistributionBindSet>.ISubScribe_Deleted(object systemReferenceSubScribe, object clientReference, ConfigurationV2.EConfigLocation location, string key, MachineDistributionBindSet deletedConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                helpClientDelete(deletedConfig);
                helpProcessClientRegistration();
            }
        }
        private void handleClientChange(GlobalDistributionBindSet oldPortal, GlobalDistributionBindSet newPortal)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                //
                // Client DELETE
                //
                if (oldPortal != null)
                {
                    // The old value is removed before the new one is set, so a change always
                    // leaves the new value in place.
                    helpClientDelete(oldPortal);
                }

                //
                // Client INSERT
                //
                helpClientInsert(newPortal);
            }
        }
        private void handleClientChange(MachineDistributionBindSet oldPortal, MachineDistributionBindSet newPortal)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                //
                // Client DELETE
                //
                if (oldPortal != null)
                {
                    helpClientDelete(oldPortal);
                }

                //
                // Client INSERT
                //
                helpClientInsert(newPortal);
            }
        }

        private void helpClientDelete(GlobalDistributionBindSet bindSet)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                _dataClientConfig.RemoveDistributionSize();
            }
        }

        private void helpClientDelete(MachineDistributionBindSet bindSet)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                _dataClientConfig.RemoveDistribution();
            }
        }

        private void helpClientInsert(GlobalDistributionBindSet bindSet)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                // Only the distribution size comes from the global setting; the rest of the bind
                // set is not read here.
                _dataClientConfig.SetDistributionSize(bindSet.DistributionSize);
            }
        }

        private void helpClientInsert(MachineDistributionBindSet bindSet)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                _dataClientConfig.SetDistribution(bindSet.Distribution);
            }
        }

        private void helpProcessClientRegistration()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                //
                // Handle DATA transition
                //
                if (_dataClientConfig.StatusChanged)
                {
                    //
                    // No work to do if data & registration presence stayed the same
                    //
                    //
                    // Always stop client instances... in the situation that it did not go from
                    // incomplete to complete
                    //
                    if (_dataClientConfig.Complete)
                    {
                        // Running instances are stopped before new ones start, so each restarted
                        // instance is built from the current configuration and never runs
                        // alongside an old one.
                        helpStopInstances();
                        helpStartInstances();
                    }
                    else
                    {
                        helpStopInstances();
                    }
                }
            }
        }

        private void helpStartInstances()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                dataClientRegistration[] regs;
                if ((regs = _dbsClientRegistrations.FetchAll()) == null)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "No registrations pending, nothing to do");
                    return;
                }
                foreach (var reg in regs)
                {
                    // Portals that already have an instance are skipped, so this can run
                    // repeatedly without creating duplicates.
                    if (_dbsClientInstances.Fetch(reg.PortalName) == null)
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "Starting client instance for portal {{{0}}}", reg.PortalName);
                        _dbsClientInstances.SaveInstance(reg.PortalName,
                            new ClientInstance(reg, _dataClientConfig));
                    }
                }
            }
        }

        private void helpStopInstances()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                ClientInstance[] instances;
                if ((instances = _dbsClientInstances.FetchAll()) == null)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "No client instances active, nothing to do");
                    return;
                }
                foreach (var instance in instances)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "Stopping client instance {{{0}}}", instance);
                    instance.Stop();
                }
                // The store is cleared after every instance has been stopped, so
                // helpStartInstances sees no instances and recreates one for each registration.
                _dbsClientInstances.Clear();
            }
        }
        #endregion
    }
}
