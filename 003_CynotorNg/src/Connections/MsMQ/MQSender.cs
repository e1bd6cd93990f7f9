/*
 * Routes outgoing messages by destination name to per-name MQNamedConfiguration objects and keeps
 * them in step with the configuration store. Init reads the flush-all and use-v1 settings once. It
 * then loads either the flat v1 records under connections\msmq or the v2 tree of names, groups and
 * servers under connections\msmqv2, subscribing this object so later edits reach its ISubScribe
 * handlers. Send and those handlers share the _cInstances map, keyed by lower-cased name, and the
 * _FlushAll switch, which drops sends and purges every instance on a background thread. Exit
 * cancels the kept subscriptions, stops each instance and waits for every Stopped report.
 */
using System;
using Cynotor.Ng.Connections.MsMQ.Private;
using Cynotor.Ng.ConfigurationV2;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.ThreadPool;
using Cynotor.Ng.Fcr;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cynotor.Ng.LogTrace;
using static Cynotor.Ng.Fcr.StatusInterfaceData;

namespace Cynotor.Ng.Connections.MsMQ
{
    /// <summary>
    /// One process-wide sender that is both the parent its MQNamedConfiguration objects report back
    /// to and the client of six kinds of configuration subscription. Each kind has New, Changed and
    /// Deleted handlers. They are implemented explicitly, so they are reached only through the
    /// interface the configuration service calls, never as public members.
    /// </summary>
    public class MQSender : IMQNamedConfiguration,
        ISubScribe<MQConfigBindSet>,
        ISubScribe<MQFlushAllBindSet>,
        ISubScribe<MQConfigNameBindSet>,
        ISubScribe<MQFlushAllBindSetV2>,
        ISubScribe<MQConfigLbgBindSet>,
        ISubScribe<MQConfigServerBindSet>
    {
        /// <summary>
        /// Created by the static initializer. The constructor is internal, so code outside the
        /// assembly reaches the sender only through Instance. Init must still run before the sender
        /// holds any configuration or subscriptions.
        /// </summary>
        private static readonly MQSender _instance = new MQSender();

        public static MQSender Instance
        {
            get
            {
                return _instance;
            }
        }

        #region Fields

        /// <summary>
        /// Set only at the end of Init. While it is false, Exit returns at once, so an Exit without
        /// a prior Init neither cancels subscriptions nor waits on the event.
        /// </summary>
        private bool _bInitDone = false;

        /// <summary>
        /// Live destinations by name. Every lookup and insert lower-cases the name first, so
        /// "Orders" and "ORDERS" share one entry, and the stored object keeps the letter case it
        /// was first created with. Entries are created on demand by Send and by the config
        /// handlers. They are removed by IMQNamedConfiguration.Stopped and by the name Deleted
        /// handler.
        /// </summary>
        private Dictionary<string, MQNamedConfiguration> _cInstances =
            new Dictionary<string, MQNamedConfiguration>();

        /// <summary>
        /// Null until Exit runs; it then holds the instances still flushing. Stopped uses the null
        /// check to tell a shutdown from an ordinary stop, and signals _evStopped when this list
        /// empties.
        /// </summary>
        private List<MQNamedConfiguration> _listShutdown;
        /// <summary>
        /// Created by Exit and set by Stopped when the last instance on _listShutdown reports. Exit
        /// blocks on it outside the lock and closes it afterwards.
        /// </summary>
        private AutoResetEvent _evStopped;
        /// <summary>
        /// Out target of every subscribe call, including the one-off reads whose results are only
        /// inspected. Only values copied into _listRegistrations are cancelled by Exit.
        /// </summary>
        private object _SystemRefRegistration;
        /// <summary>
        /// Every subscription made with this object as client, for Exit to cancel; each Start
        /// overwrites _SystemRefRegistration, probes included.
        /// </summary>
        private List<object> _listRegistrations = new List<object>();
        /// <summary>
        /// One switch for both layouts, written by SetFlushAll and by SetFlushAllV2, so the last
        /// flush-all setting handled wins. While it is true, both Send overloads drop their message
        /// instead of routing it.
        /// </summary>
        private bool _FlushAll;

        #endregion

        #region Construction 
        /// <summary>
        /// Empty; all state comes from the field initializers and from Init.
        /// </summary>
        internal MQSender()
        {
        }

        #endregion

        #region Interface of FactoryLoadable<MQSender>

        /// <summary>
        /// Chooses and loads a configuration layout under the framework lock, so no Send or
        /// callback sees a half-built map. Two reads with a null client fetch the v2 flush-all and
        /// use-v1 records once, without registering this object for updates. The v2 tree is loaded
        /// only when a v2 flush-all entry exists and the first use-v1 record is false. Flush-all
        /// present with Use_v1_config true, flush-all present with no use-v1 record, or no
        /// flush-all entry at all each lead to LoadConfigV1.
        /// </summary>
        internal void Init()
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.MsMQ, null))
                {
                    // Read Setting from the configuration if FlushAll exist 
                    // the server is actively flushing all the queues if not 
                    // if mean the server is in the process of start and the 
                    // state is uknown.
                    cynotor.ng.configurationV2.subscribe.Start<MQFlushAllBindSetV2>(
                        null,
                        null,
                        out _SystemRefRegistration,
                        out IEnumerable<ConfigurationV2.SubScribe.Config<MQFlushAllBindSetV2>> resultFlushAll,
                        EConfigLocation.MACHINE_SYSTEM,
                        "connections\\msmqv2\\"
                    );

                    // This registration also lands in _SystemRefRegistration, replacing the
                    // previous one, and neither of the two is added to _listRegistrations.
                    cynotor.ng.configurationV2.subscribe.Start<MQUseConfigV1BindSet>(
                        null,
                        null,
                        out _SystemRefRegistration,
                        out IEnumerable<ConfigurationV2.SubScribe.Config<MQUseConfigV1BindSet>> resultUse_v1_config,
                        EConfigLocation.MACHINE_SYSTEM,
                        "connections\\msmqv2\\"
                    );

                    // Without a v2 flush-all entry the v2 tree is never read. LoadConfigV1 runs
                    // instead, and if v1 holds any flush-all record it writes the v2 tree,
                    // flush-all entries included, so a later Init finds one here.
                    if (resultFlushAll.Count() > 0)
                    {
                        if (resultUse_v1_config.Count() > 0)
                        {
                            // Only the first returned use-v1 record is consulted; any further ones
                            // are ignored.
                            if (resultUse_v1_config.ElementAt(0).config.Use_v1_config)
                            {
                                LoadConfigV1();
                            }
                            else 
                            {
                                LoadConfigV2();
                            }
                        }
                        else
                        {
                            LoadConfigV1();
                        }
                    }
                    else
                    {
                        LoadConfigV1();
                    }
                    // Set after loading and still inside the lock, so Exit proceeds only once the
                    // loaders have stored their registrations.
                    _bInitDone = true;
                }
            }
        }

        /// <summary>
        /// Loads the flat v1 layout, one MQConfigBindSet record per destination under
        /// connections\msmq, each carrying name, group, queue, address and flags. Both
        /// subscriptions register this object, so later edits arrive through the MQConfigBindSet
        /// and MQFlushAllBindSet handlers. Enabled records are merged into _cInstances and the
        /// flush-all records are applied. When v1 has any flush-all record, every record is also
        /// copied into the v2 tree.
        /// </summary>
        private void LoadConfigV1()
        {
            using (CLogTrace.FwFunctionEntry(Activity.MsMQ, null))
            {
                cynotor.ng.configurationV2.subscribe.Start<MQConfigBindSet>(
                    this,
                    null,
                    out _SystemRefRegistration,
                    out IEnumerable<ConfigurationV2.SubScribe.Config<MQConfigBindSet>> results,
                    EConfigLocation.MACHINE_SYSTEM,
                    "connections\\msmq\\");
                _listRegistrations.Add(_SystemRefRegistration);

                cynotor.ng.configurationV2.subscribe.Start<MQFlushAllBindSet>(
                    this,
                    null,
                    out _SystemRefRegistration,
                    out IEnumerable<ConfigurationV2.SubScribe.Config<MQFlushAllBindSet>> resultFlushAll,
                    EConfigLocation.MACHINE_SYSTEM,
                    "connections\\msmq\\"
                );
                _listRegistrations.Add(_SystemRefRegistration);

                // Taken before the loops. Any flush-all record at all, whatever its value,
                // triggers the v2 copy below.
                bool bFlushAll = resultFlushAll.Count() > 0;

                // Only enabled records become destinations here. Disabled ones are still copied to
                // v2 below with their disable flag.
                foreach (var result in results)
                {
                    if (!result.config.Disabled)
                    {
                        MQNamedConfiguration configInstance;

                        // Several records with the same name, in any letter case, add their
                        // destinations to one shared instance.
                        if (!_cInstances.TryGetValue(result.config.Name.ToLower(), out configInstance))
                        {
                            configInstance = new MQNamedConfiguration(result.config.Name, this);
                            _cInstances.Add(result.config.Name.ToLower(), configInstance);
                        }

                        configInstance.AddDestination(result.config.LoadBalanceGroup,
                            result.config.RemoteQueue, result.config.RemoteAddress, result.config.FlushAll);

                        cynotor.ng.logtrace.Log(
                            "MQDestinations . Config for name {{{0}}} LoadBalanceGroup{{{1}}} RemoteAddress{{{2}}} RemoteQueue{{{3}}}",
                            result.config.Name, result.config.LoadBalanceGroup, result.config.RemoteAddress, result.config.RemoteQueue);
                    }
                }

                // Save the content into the new configuration container // 

                foreach (var fa in resultFlushAll)
                {
                    // Runs before the copy below, so _FlushAll, which the copy writes into every
                    // name and group key, already holds the v1 value. SetFlushAll ignores keys
                    // that do not end in connections\msmq. For a true value it also starts a purge
                    // thread, and in either case it writes the top-level v2 keys.
                    SetFlushAll(fa.key, fa.config.FlushAll);
                }

                // Copies the records into the v2 tree, disabled ones included. Per record it
                // writes the name key (flushall, name), the group key (flushall, loadbalancegroup,
                // remotequeue) and one server key (remoteaddress, disable). Records sharing a name
                // or group write the same keys again with the same values.
                if (bFlushAll)
                {
                    // Server index counted across all records, not per group. With records A/g1,
                    // A/g1 and B/g2 the servers become name_A\lbg_g1\server0,
                    // name_A\lbg_g1\server1 and name_B\lbg_g2\server2.
                    int i = 0;
                    foreach (var result in results)
                    {
                        // Receives each set call's reference. Every call overwrites it and nothing
                        // reads it.
                        object connectionId = null;

                        // For example, Name "Orders" gives connections\msmqv2\name_Orders. The
                        // name keeps its letter case here, unlike the lower-cased map keys.
                        string key = string.Format("connections\\msmqv2\\name_{0}", result.config.Name);

                        cynotor.ng.configurationV2.set.Start(
                            interfaceSet: null, 
                            clientReference: null,
                            systemReferenceSet: out connectionId, 
                            location: EConfigLocation.MACHINE_SYSTEM, 
                            key: key,
                            name: "flushall",
                            nameValue: Convert.ToInt32(_FlushAll)
                        );

                        cynotor.ng.configurationV2.set.Start(
                            interfaceSet: null, 
                            clientReference: null, 
                            systemReferenceSet: out connectionId, 
                            location: EConfigLocation.MACHINE_SYSTEM, 
                            key: key, 
                            name: "name", 
                            nameValue: result.config.Name
                        );

                        // A record with no group gets a group made of name plus address. Name
                        // "Orders" with RemoteAddress "hostA" gives lbg "Orders_hostA" and the key
                        // ...\name_Orders\lbg_Orders_hostA, so ungrouped records with different
                        // addresses land in separate v2 groups.
                        string lbg = "";
                        if (result.config.LoadBalanceGroup.Length == 0)
                        {
                            lbg = string.Format("{0}_{1}", result.config.Name, result.config.RemoteAddress);
                        }
                        else
                        {
                            lbg = string.Format("{0}", result.config.LoadBalanceGroup);
                        }

                        key = string.Format("connections\\msmqv2\\name_{0}\\lbg_{1}", result.config.Name, lbg);

                        // Server key lies below the group key, for example
                        // ...\lbg_Orders_hostA\server0. Address and disable flag go here, while
                        // queue and flush-all stay on the group.
                        string key_server = string.Format("{0}\\server{1}", key, i);

                        // The group receives the global _FlushAll, not the record's own FlushAll
                        // value.
                        cynotor.ng.configurationV2.set.Start(
                            interfaceSet: null, 
                            clientReference: null, 
                            systemReferenceSet: out connectionId, 
                            location: EConfigLocation.MACHINE_SYSTEM, 
                            key: key,
                            name: "flushall",
                            nameValue: Convert.ToInt32(_FlushAll)
                        );

                        cynotor.ng.configurationV2.set.Start(
                            interfaceSet: null, 
                            clientReference: null,
                            systemReferenceSet: out connectionId,
                            location: EConfigLocation.MACHINE_SYSTEM, 
                            key: key, 
                            name: "loadbalancegroup",
                            nameValue: lbg
                        );

                        cynotor.ng.configurationV2.set.Start(
                            interfaceSet: null, 
                            clientReference: null,
                            systemReferenceSet: out connectionId, 
                            location: EConfigLocation.MACHINE_SYSTEM, 
                            key: key,
                            name: "remotequeue",
                            nameValue: result.config.RemoteQueue
                        );

                        cynotor.ng.configurationV2.set.Start(
                            interfaceSet: null, 
                            clientReference: null,
                            systemReferenceSet: out connectionId,
                            location: EConfigLocation.MACHINE_SYSTEM, 
                            key: key_server, 
                            name: "remoteaddress", 
                            nameValue: result.config.RemoteAddress
                        );

                        // Disabled is stored as 0 or 1 through Convert.ToInt32, the same
                        // conversion used for the flushall values.
                        cynotor.ng.configurationV2.set.Start(
                            interfaceSet: null,
                            clientReference: null, 
                            systemReferenceSet: out connectionId,
                            location: EConfigLocation.MACHINE_SYSTEM, 
                            key: key_server, 
                            name: "disable", 
                            nameValue: Convert.ToInt32(result.config.Disabled)
                        );

                        i += 1;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the v2 tree top-down: the flush-all setting first, then each name record, each
        /// load balance group below it and each server below that. Every level is subscribed with
        /// this object as client and its registration is kept, so edits at any level reach the
        /// matching handler and Exit can cancel them. One destination is added per enabled server,
        /// combining the name's instance, the group's queue and flush-all value, and the server's
        /// address.
        /// </summary>
        private void LoadConfigV2()
        {
            using (CLogTrace.FwFunctionEntry(Activity.MsMQ, null))
            {
                cynotor.ng.configurationV2.subscribe.Start<MQFlushAllBindSetV2>(
                    this, 
                    null, 
                    out _SystemRefRegistration, 
                    out IEnumerable<ConfigurationV2.SubScribe.Config<MQFlushAllBindSetV2>> resultFlushAll,
                    EConfigLocation.MACHINE_SYSTEM, 
                    "connections\\msmqv2\\");
                _listRegistrations.Add(_SystemRefRegistration);

                // A purge thread started by SetFlushAllV2 takes the framework lock to copy the
                // map. Init holds that lock while this runs, so the copy waits and then sees the
                // instances loaded below.
                foreach (var fa in resultFlushAll)
                {
                    SetFlushAllV2(fa.key, fa.config.FlushAll);
                }

                cynotor.ng.configurationV2.subscribe.Start<MQConfigNameBindSet>(
                    this, 
                    null, 
                    out _SystemRefRegistration, 
                    out IEnumerable<ConfigurationV2.SubScribe.Config<MQConfigNameBindSet>> resultNames,
                    EConfigLocation.MACHINE_SYSTEM, 
                    "connections\\msmqv2\\");
                _listRegistrations.Add(_SystemRefRegistration);

                foreach (var name in resultNames)
                {
                    // The name record's own key becomes the root for its group subscription.
                    string key = string.Format("{0}", name.key);

                    cynotor.ng.configurationV2.subscribe.Start<MQConfigLbgBindSet>(
                        this, 
                        null, 
                        out _SystemRefRegistration, 
                        out IEnumerable<ConfigurationV2.SubScribe.Config<MQConfigLbgBindSet>> resultLbgs,
                        EConfigLocation.MACHINE_SYSTEM, 
                        key);
                    _listRegistrations.Add(_SystemRefRegistration);

                    // - 4. load MSMQ server instances as changed configuration (v2 format). 
                    foreach (var lbg in resultLbgs)
                    {
                        // Key now holds the group's key, the root for that group's server records.
                        // The next name iteration reassigns it from name.key.
                        key = string.Format("{0}", lbg.key);
                        cynotor.ng.configurationV2.subscribe.Start<MQConfigServerBindSet>(
                            this, 
                            null, 
                            out _SystemRefRegistration, 
                            out IEnumerable<ConfigurationV2.SubScribe.Config<MQConfigServerBindSet>> resultServers,
                            EConfigLocation.MACHINE_SYSTEM, 
                            key);
                        _listRegistrations.Add(_SystemRefRegistration);

                        foreach (var result in resultServers)
                        {
                            // A disabled server adds nothing here, but the server subscription
                            // above stays active, so enabling it later arrives through the server
                            // Changed handler.
                            if (result.config.Disabled)
                            {
                                continue;
                            }

                            MQNamedConfiguration configInstance;

                            // The instance is created at the name's first enabled server and takes
                            // the name record's flush-all value. A name whose servers are all
                            // disabled or absent gets no entry from this loop.
                            if (!_cInstances.TryGetValue(name.config.Name.ToLower(), out configInstance))
                            {
                                configInstance = new MQNamedConfiguration(name.config.Name, this);
                                configInstance.SetFlushAll(name.config.FlushAll);
                                _cInstances.Add(name.config.Name.ToLower(), configInstance);
                            }

                            configInstance.AddDestination(
                                lbg.config.LoadBalanceGroup,
                                lbg.config.RemoteQueue, 
                                result.config.RemoteAddress, 
                                lbg.config.FlushAll
                            );

                            configInstance.SetFlushAllForLoadBalanceGroup(
                                lbg.config.LoadBalanceGroup, 
                                lbg.config.FlushAll
                            );

                            cynotor.ng.logtrace.Log(
                                "MQDestinations . Config for name {{{0}}} LoadBalanceGroup{{{1}}} RemoteAddress{{{2}}} RemoteQueue{{{3}}}",
                                name.config.Name, lbg.config.LoadBalanceGroup, result.config.RemoteAddress, lbg.config.RemoteQueue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops every destination and blocks until each one has reported Stopped. The subscriptions
        /// are cancelled first so no configuration callback adds destinations during shutdown.
        /// </summary>
        internal void Exit()
        {
            if (!_bInitDone)
            {
                return;
            }

            lock (cynotor.ng.synchronization)
            {
                // Cancels every registration the loaders and the group New handler stored, then
                // empties the list so a second Exit has nothing left to cancel.
                foreach (object registration in _listRegistrations)
                {
                    cynotor.ng.configurationV2.subscribe.Cancel(registration);
                }
                _listRegistrations.Clear();

                // With no instances, nothing would ever call Stopped and the wait would block
                // forever, so return before the event is created.
                if (_cInstances.Count == 0)
                {
                    return;
                }

                // Created before any Stop call, so Stopped, which checks this field for null,
                // counts instances from the first report on.
                _listShutdown = new List<MQNamedConfiguration>();

                _evStopped = new AutoResetEvent(false);

                foreach (KeyValuePair<string, MQNamedConfiguration> p in _cInstances)
                {
                    cynotor.ng.logtrace.Log("Exit MQ sender requested destination {{{0}}} to stop", p.Key);
                    _listShutdown.Add(p.Value);
                    // Completion comes back through IMQNamedConfiguration.Stopped, which removes
                    // the instance from both _cInstances and _listShutdown.
                    p.Value.Stop();
                }

                cynotor.ng.logtrace.Log("Exit MQ sender waiting for all destinations to complete...");
            }

            // Wait for everything to complete 
            _evStopped.WaitOne();

            // Retaken only to close the event after the wait. The wait itself runs outside the
            // lock, so other threads that take the framework lock are not held up while
            // destinations finish.
            lock (cynotor.ng.synchronization)
            {
                cynotor.ng.logtrace.Log("Exit MQ sender all destinations have delivered...");
                _evStopped.Close();
            }
        }

        /// <summary>
        /// Routes one message to the named destination under the framework lock. While _FlushAll is
        /// true the message is dropped with a trace. Otherwise the name is looked up
        /// case-insensitively, and a name no configuration has defined gets a new instance on the
        /// spot, with no destinations added by this method. For example, Send("Orders", ...) after
        /// the name was deleted creates a fresh "Orders" entry.
        /// </summary>
        public void Send(string sName, CMessage mes, string sMessageHeader, bool bTraceMessage = true)
        {
            lock (cynotor.ng.synchronization)
            using (CLogTrace.FwFunctionEntry(Activity.MsMQ, null))
            {
                if (!_FlushAll)
                {
                    MQNamedConfiguration configInstance;

                    // sName must not be null, since ToLower is called on it directly.
                    if (!_cInstances.TryGetValue(sName.ToLower(), out configInstance))
                    {
                        configInstance = new MQNamedConfiguration(sName, this);
                        _cInstances.Add(sName.ToLower(), configInstance);
                    }

                    configInstance.Send(mes, sMessageHeader, bTraceMessage);
                }
                else
                {
                    cynotor.ng.logtrace.FwTrace(Activity.MsMQ, "Flushall was set so discard this message");
                }
            }
        }

        /// <summary>
        /// Byte-buffer form of Send, with the same flush-all drop and on-demand instance creation,
        /// but without the trace switch.
        /// </summary>
        public void Send(string sName, byte[] Buffer, string sMessageHeader)
        {
            lock (cynotor.ng.synchronization)
            using (CLogTrace.FwFunctionEntry(Activity.MsMQ, null))
            {
                if (!_FlushAll)
                {
                    MQNamedConfiguration configInstance;

                    if (!_cInstances.TryGetValue(sName.ToLower(), out configInstance))
                    {
                        configInstance = new MQNamedConfiguration(sName, this);
                        _cInstances.Add(sName.ToLower(), configInstance);
                    }

                    configInstance.Send(Buffer, sMessageHeader);
                }
                else
                {
                    cynotor.ng.logtrace.FwTrace(Activity.MsMQ, "Flushall was set so discard this message");
                }
            }
        }

        /// <summary>
        /// Empties the caller's list, then lets each instance append its own figures, so the list
        /// holds the stats of exactly the instances now in the map.
        /// </summary>
        public void GetStats(MQStatisticsList list)
        {
            list.Clear();
            foreach (var p in _cInstances.Values)
            {
                p.GetStats(list);
            }
        }

        #endregion

        #region Interface of IMQNamedConfiguration

        // A named configuration has finished  flushing messages report status
        void IMQNamedConfiguration.Stopped(MQNamedConfiguration mqNamedConfiguration)
        {
            // Called by an instance once it has finished. It always leaves the map, and during
            // shutdown it also leaves _listShutdown. The event is set only when that list reaches
            // zero; with three instances stopping, the third report releases Exit.
            using (CLogTrace.FwFunctionEntry(Activity.MsMQ, null))
            {
                _cInstances.Remove(mqNamedConfiguration.Name.ToLower());

                if (_listShutdown != null)
                {
                    _listShutdown.Remove(mqNamedConfiguration);

                    cynotor.ng.logtrace.Log("Exit MQ sender destination {{{0}}} reports all messages have been send", mqNamedConfiguration.Name);

                    if (_listShutdown.Count == 0)
                    {
                        _evStopped.Set();
                    }
                }
            }
        }

        #endregion

        //      Subscriptions // 
        // MQConfigBindSet

        void ISubScribe<MQConfigBindSet>.ISubScribe_New(
            object systemReferenceSubScribe, 
            object clientReference, 
            EConfigLocation location,
            string key, 
            MQConfigBindSet newConfig)
        {
            // Applies one new v1 record the same way LoadConfigV1 does per record. Disabled
            // records are ignored; otherwise the destination is added to the instance for the
            // record's name, which is created first if needed.
            using (CLogTrace.FwFunctionEntry(Activity.MsMQ, null))
            {
                if (newConfig.Disabled)
                {
                    return;
                }

                MQNamedConfiguration configInstance;

                if (!_cInstances.TryGetValue(newConfig.Name.ToLower(), out configInstance))
                {
                    configInstance = new MQNamedConfiguration(newConfig.Name, this);
                    _cInstances.Add(newConfig.Name.ToLower(), configInstance);
                }

                configInstance.AddDestination(newConfig.LoadBalanceGroup, newConfig.RemoteQueue, newConfig.RemoteAddress, newConfig.FlushAll);

                cynotor.ng.logtrace.Log(
                    "MQDestinations . Config for name {{{0}}} LoadBalanceGroup{{{1}}} RemoteAddress{{{2}}} RemoteQueue{{{3}}}",
                    newConfig.Name, newConfig.LoadBalanceGroup, newConfig.RemoteAddress, newConfig.RemoteQueue);
            }
        }

        /// <summary>
        /// Treats a v1 edit as remove-then-add. The old destination is removed only if the old
        /// record was enabled, and the new one is added only if the new record is enabled. Disabled
        /// going from true to false only adds, from false to true only removes, and an address
        /// change on an enabled record swaps old for new, possibly under a different name.
        /// </summary>
        void ISubScribe<MQConfigBindSet>.ISubScribe_Changed(
            object systemReferenceSubScribe,
            object clientReference,
            EConfigLocation location,
            string key, 
            MQConfigBindSet oldConfig, 
            MQConfigBindSet newConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.MsMQ, null))
            {
                if (!oldConfig.Disabled)
                {
                    MQNamedConfiguration oldConfigInstance;

                    // A missing instance is only logged; the add below still runs.
                    if (!_cInstances.TryGetValue(oldConfig.Name.ToLower(), out oldConfigInstance))
                    {
                        cynotor.ng.logtrace.Log("Old data not found?? for name {{{0}}}", oldConfig.Name);
                    }
                    else
                    {
                        oldConfigInstance.RemoveDestination(oldConfig.LoadBalanceGroup, oldConfig.RemoteQueue, oldConfig.RemoteAddress);

                        cynotor.ng.logtrace.Log(
                            "MQDestinations . Removed destination for {{{0}}} LoadBalanceGroup{{{1}}} RemoteAddress{{{2}}} RemoteQueue{{{3}}}",
                            oldConfig.Name, oldConfig.LoadBalanceGroup, oldConfig.RemoteAddress, oldConfig.RemoteQueue);
                    }
                }

                if (!newConfig.Disabled)
                {
                    MQNamedConfiguration configInstance;

                    if (!_cInstances.TryGetValue(newConfig.Name.ToLower(), out configInstance))
                    {
                        configInstance = new MQNamedConfiguration(newConfig.Name, this);
                        _cInstances.Add(newConfig.Name.ToLower(), configInstance);
                    }

                    configInstance.AddDestination(newConfig.LoadBalanceGroup, newConfig.RemoteQueue, newConfig.RemoteAddress, newConfig.FlushAll);

                    cynotor.ng.logtrace.Log(
                        "MQDestinations . Config added for name {{{0}}} LoadBalanceGroup{{{1}}} RemoteAddress{{{2}}} RemoteQueue{{{3}}}",
                        newConfig.Name, newConfig.LoadBalanceGroup, newConfig.RemoteAddress, newConfig.RemoteQueue);
                }
            }
        }

        void ISubScribe<MQConfigBindSet>.ISubScribe_Deleted(
            object systemReferenceSubScribe, 
            object clientReference, 
            EConfigLocation location, 
            string key, 
            MQConfigBindSet deletedConfig)
        {
            // Removes the destination of an enabled record. The instance stays in the map even
            // with no destinations left, and a disabled record changes nothing because it never
            // added one.
            using (CLogTrace.FwFunctionEntry(Activity.MsMQ, null))
            {
                if (!deletedConfig.Disabled)
                {
                    MQNamedConfiguration configInstance;

                    if (!_cInstances.TryGetValue(deletedConfig.Name.ToLower(), out configInstance))
                    {
                        cynotor.ng.logtrace.Log("Old data not found?? for name {{{0}}}", deletedConfig.Name);
                    }
                    else
                    {
                        configInstance.RemoveDestination(deletedConfig.LoadBalanceGroup, deletedConfig.RemoteQueue, deletedConfig.RemoteAddress);

                        cynotor.ng.logtrace.Log(
                            "MQDestinations . Removed destination for {{{0}}} LoadBalanceGroup{{{1}}} RemoteAddress{{{2}}} RemoteQueue{{{3}}}",
                            deletedConfig.Name, deletedConfig.LoadBalanceGroup, deletedConfig.RemoteAddress, deletedConfig.RemoteQueue);
                    }

                    cynotor.ng.logtrace.Log("MQDestinations . Configuration deleted for name {{{0}}}", deletedConfig.Name);
                }
            }
        }

        // MQFlushAll 

        private void SetFlushAll(string Key, bool FlushAll)
        {
            // Acts only on v1 keys: after lower-casing and trimming trailing backslashes, the key
            // must end in connections\msmq. "Connections\MsMQ\" passes, while "connections\msmqv2"
            // fails because it ends in msmqv2. For any other key the call does nothing.
            if (Key.ToLower().TrimEnd('\\').EndsWith("connections\\msmq"))
            {
                using (CLogTrace.FwFunctionEntry(Activity.MsMQ, null))
                {
                    cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.MsMQ, "FlushAll", FlushAll);

                    // Set first, so Sends from this point on are dropped while the purge below
                    // runs.
                    _FlushAll = FlushAll;

                    StatusMessage statusMessage;

                    // The same error code is reported either way. Only the severity flips: eError
                    // while flushing, eOk when cleared.
                    statusMessage = new StatusMessage(FlushAll ? EErrorType.eError : EErrorType.eOk, EError.eErrorFlushAllActive);

                    cynotor.ng.fcr.Send(statusMessage);

                    // A purge is started for every true value, repeated ones included. A false
                    // value does not stop a purge that is already running.
                    if (_FlushAll)
                    {
                        cynotor.ng.threadpool.StartThread("FlushAllQueues",
                            delegate()
                            {
                                // Iterates over a copy of the dictionary because Send and the
                                // subscription callbacks keep changing _cInstances while this
                                // thread runs. Enumerating the live dictionary would throw once it
                                // changed, so the copy is taken under the lock they hold.
                                Dictionary<string, MQNamedConfiguration> instances;
                                lock (cynotor.ng.synchronization)
                                    instances = new Dictionary<string, MQNamedConfiguration>(_cInstances);
                                foreach (var p in instances)
                                {
                                    p.Value.Purge();
                                }
                            }
                        );
                    }

                    // Write Changes to the configuration store

                    object connectionId;

                    // Mirrors the v1 value into the top-level v2 key and writes 1 under the name
                    // _use_v1_config beside it. That is the key where Init reads both its
                    // flush-all and use-v1 records.
                    cynotor.ng.configurationV2.set.Start(
                        interfaceSet: null, 
                        clientReference: null,
                        systemReferenceSet: out connectionId, 
                        location: EConfigLocation.MACHINE_SYSTEM,
                        key: "connections\\msmqv2",
                        name: "flushall",
                        nameValue: Convert.ToInt32(FlushAll)
                    );

                    cynotor.ng.configurationV2.set.Start(
                        interfaceSet: null, 
                        clientReference: null,
                        systemReferenceSet: out connectionId, 
                        location: EConfigLocation.MACHINE_SYSTEM, 
                        key: "connections\\msmqv2", 
                        name: "_use_v1_config",
                        nameValue: 1
                    );
                }
            }
        }

        void ISubScribe<MQFlushAllBindSet>.ISubScribe_New(
            object systemReferenceSubScribe, 
            object clientReference, 
            EConfigLocation location, 
            string key, 
            MQFlushAllBindSet newConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.MsMQ, null))
            {
                // New, Changed and Deleted of the v1 flush-all record all route through
                // SetFlushAll, which discards keys outside connections\msmq.
                SetFlushAll(key, newConfig.FlushAll);
            }
        }

        void ISubScribe<MQFlushAllBindSet>.ISubScribe_Changed(
            object systemReferenceSubScribe, 
            object clientReference, 
            EConfigLocation location, 
            string key, 
            MQFlushAllBindSet oldConfig,
            MQFlushAllBindSet newConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.MsMQ, null))
            {
                SetFlushAll(key, newConfig.FlushAll);
            }
        }

        void ISubScribe<MQFlushAllBindSet>.ISubScribe_Deleted(
            object systemReferenceSubScribe, 
            object clientReference, 
            EConfigLocation location, 
            string key, 
            MQFlushAllBindSet deletedConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.MsMQ, null))
            {
                // A deleted flush-all record counts as false, which clears _FlushAll and reports
                // the status as ok.
                SetFlushAll(key, false);
            }
        }

        // NAMES 

        void ISubScribe<MQConfigNameBindSet>.ISubScribe_New(
            object systemReferenceSubScribe,
            object clientReference,
            EConfigLocation location,
            string key,
            MQConfigNameBindSet newConfig)
        {
            // Registers a new v2 name by creating its instance with the name's flush-all value. If
            // the name already has an instance, for example one made by Send or a server record,
            // nothing changes, including its flag.
            using (CLogTrace.FwFunctionEntry(Activity.MsMQ, null))
            {
                MQNamedConfiguration oldConfigInstance;

                if (!_cInstances.TryGetValue(newConfig.Name.ToLower(), out oldConfigInstance))
                {
                    oldConfigInstance = new MQNamedConfiguration(newConfig.Name, this);
                    _cInstances.Add(newConfig.Name.ToLower(), oldConfigInstance);

                    oldConfigInstance.SetFlushAll(newConfig.FlushAll);
                }
            }
        }

        void ISubScribe<MQConfigNameBindSet>.ISubScribe_Changed(
            object systemReferenceSubScribe,
            object clientReference,
            EConfigLocation location,
            string key, 
            MQConfigNameBindSet oldConfig, 
            MQConfigNameBindSet newConfig)
        {
            // Pushes the new flush-all value into the existing instance. An unknown name is not
            // created, but the log line is written either way. The lookup uses the new name, so an
            // instance under the old name is left as it was.
            using (CLogTrace.FwFunctionEntry(Activity.MsMQ, null))
            {
                MQNamedConfiguration oldConfigInstance;

                if (_cInstances.TryGetValue(newConfig.Name.ToLower(), out oldConfigInstance))
                {
                    oldConfigInstance.SetFlushAll(newConfig.FlushAll);
                }

                cynotor.ng.logtrace.Log(
                "MQDestinations . SetFlushAll {0} for name {1}",
                newConfig.FlushAll, newConfig.Name);
            }
        }

        void ISubScribe<MQConfigNameBindSet>.ISubScribe_Deleted(
            object systemReferenceSubScribe,
            object clientReference, 
            EConfigLocation location, 
            string key, 
            MQConfigNameBindSet deletedConfig)
        {
            // Only the map entry is removed, and a later Send under that name creates a fresh,
            // empty instance.
            using (CLogTrace.FwFunctionEntry(Activity.MsMQ, null))
            {
                MQNamedConfiguration oldConfigInstance;

                if (!_cInstances.TryGetValue(deletedConfig.Name.ToLower(), out oldConfigInstance))
                {
                    cynotor.ng.logtrace.Log("Old data not found?? for name {{{0}}}", deletedConfig.Name);
                }
                else 
                {
                    _cInstances.Remove(deletedConfig.Name.ToLower());
                }

                cynotor.ng.logtrace.Log("MQDestinations . Configuration deleted for name {{{0}}}", deletedConfig.Name);
            }
        }

        // LBG

        void ISubScribe<MQConfigLbgBindSet>.ISubScribe_New(
            object systemReferenceSubScribe,
            object clientReference,
            EConfigLocation location,
            string key,
            MQConfigLbgBindSet newConfig)
        {
            // Handles a new group record by finding its name and servers through the key. The key
            // is split on backslashes; "connections\msmqv2\name_A\lbg_B" gives a name read at
            // connections\msmqv2\name_A and a server subscription at ...\name_A\lbg_B. The name is
            // read once. The servers are subscribed with this object as client and kept for Exit,
            // and each enabled server is added as in LoadConfigV2.
            using (CLogTrace.FwFunctionEntry(Activity.MsMQ, null))
            {
                var splitedKey = key.Split('\\');

                // At least three segments are needed to hold a name; shorter keys are ignored
                // entirely.
                if (splitedKey.Count() > 2)
                {
                    var keyToCheck = string.Format("connections\\msmqv2\\{0}", splitedKey[2]);

                    cynotor.ng.configurationV2.subscribe.Start<MQConfigNameBindSet>(
                        null,
                        null,
                        out _SystemRefRegistration,
                        out IEnumerable<ConfigurationV2.SubScribe.Config<MQConfigNameBindSet>> resultNames,
                        EConfigLocation.MACHINE_SYSTEM, 
                        keyToCheck
                    );

                    // The group flag is set only when exactly one name record answers; zero or
                    // several skip this step.
                    if (resultNames.Count() == 1)
                    {
                        MQNamedConfiguration oldConfigInstance;

                        if (!_cInstances.TryGetValue(resultNames.ElementAt(0).config.Name.ToLower(), out oldConfigInstance))
                        {
                            oldConfigInstance = new MQNamedConfiguration(resultNames.ElementAt(0).config.Name, this);
                            _cInstances.Add(resultNames.ElementAt(0).config.Name.ToLower(), oldConfigInstance);
                        }

                        oldConfigInstance.SetFlushAllForLoadBalanceGroup(newConfig.LoadBalanceGroup, newConfig.FlushAll);
                    }

                    // With four or more segments the key also carries the group segment, so that
                    // group's servers can be fetched.
                    if (splitedKey.Count() > 3)
                    {
                        keyToCheck = string.Format("connections\\msmqv2\\{0}\\{1}", splitedKey[2], splitedKey[3]);

                        cynotor.ng.configurationV2.subscribe.Start<MQConfigServerBindSet>(
                            this, 
                            null, 
                            out _SystemRefRegistration, 
                            out IEnumerable<ConfigurationV2.SubScribe.Config<MQConfigServerBindSet>> resultServers,
                            EConfigLocation.MACHINE_SYSTEM, 
                            keyToCheck
                        );
                        // Kept so Exit also cancels server subscriptions made for groups created
                        // at run time.
                        _listRegistrations.Add(_SystemRefRegistration);

                        foreach (var result in resultServers)
                        {
                            // add name if not defined 
                            if (!result.config.Disabled)
                            {
                                MQNamedConfiguration oldConfigInstance;

                                if (!_cInstances.TryGetValue(resultNames.ElementAt(0).config.Name.ToLower(), out oldConfigInstance))
                                {
                                    oldConfigInstance = new MQNamedConfiguration(resultNames.ElementAt(0).config.Name, this);
                                    oldConfigInstance.SetFlushAll(resultNames.ElementAt(0).config.FlushAll);
                                    _cInstances.Add(resultNames.ElementAt(0).config.Name.ToLower(), oldConfigInstance);
                                }

                                oldConfigInstance.AddDestination(
                                    newConfig.LoadBalanceGroup,
                                    newConfig.RemoteQueue, 
                                    result.config.RemoteAddress, 
                                    newConfig.FlushAll
                                );

                                oldConfigInstance.SetFlushAllForLoadBalanceGroup(
                                    newConfig.LoadBalanceGroup, 
                                    newConfig.FlushAll
                                );

                                cynotor.ng.logtrace.Log(
                                    "MQDestinations . Config for name {{{0}}} LoadBalanceGroup{{{1}}} RemoteAddress{{{2}}} RemoteQueue{{{3}}}",
                                    resultNames.ElementAt(0).config.Name, newConfig.LoadBalanceGroup, result.config.RemoteAddress, newConfig.RemoteQueue);
                            }
                        }
                    }
                }
            }
        }

        void ISubScribe<MQConfigLbgBindSet>.ISubScribe_Changed(
            object systemReferenceSubScribe,
            object clientReference,
            EConfigLocation location,
            string key, 
            MQConfigLbgBindSet oldConfig, 
            MQConfigLbgBindSet newConfig)
        {
            // Uses the same key split and name read as New, and applies only the group's flush-all
            // value. Destinations already added keep their queue and addresses.
            using (CLogTrace.FwFunctionEntry(Activity.MsMQ, null))
            {
                var splitedKey = key.Split('\\');

                if (splitedKey.Count() > 2)
                {
                    var keyToCheck = string.Format("connections\\msmqv2\\{0}", splitedKey[2]);

                    cynotor.ng.configurationV2.subscribe.Start<MQConfigNameBindSet>(
                        null,
                        null,
                        out _SystemRefRegistration,
                        out IEnumerable<ConfigurationV2.SubScribe.Config<MQConfigNameBindSet>> resultNames,
                        EConfigLocation.MACHINE_SYSTEM, 
                        keyToCheck
                    );

                    if (resultNames.Count() == 1)
                    {
                        MQNamedConfiguration oldConfigInstance;

                        if (!_cInstances.TryGetValue(resultNames.ElementAt(0).config.Name.ToLower(), out oldConfigInstance))
                        {
                            oldConfigInstance = new MQNamedConfiguration(resultNames.ElementAt(0).config.Name, this);
                            _cInstances.Add(resultNames.ElementAt(0).config.Name.ToLower(), oldConfigInstance);
                        }

                        oldConfigInstance.SetFlushAllForLoadBalanceGroup(newConfig.LoadBalanceGroup, newConfig.FlushAll);
                    }
                }
            }
        }

        void ISubScribe<MQConfigLbgBindSet>.ISubScribe_Deleted(
            object systemReferenceSubScribe,
            object clientReference,
            EConfigLocation location,
            string key, 
            MQConfigLbgBindSet deletedConfig)
        {
            // Removes the whole group from its name's instance once exactly one name record
            // answers. An unknown name is skipped without the log line that the server and v1
            // handlers write.
            using (CLogTrace.FwFunctionEntry(Activity.MsMQ, null))
            {
                var splitedKey = key.Split('\\');

                if (splitedKey.Count() > 2)
                {
                    var keyToCheck = string.Format("connections\\msmqv2\\{0}", splitedKey[2]);

                    cynotor.ng.configurationV2.subscribe.Start<MQConfigNameBindSet>(
                        null,
                        null,
                        out _SystemRefRegistration,
                        out IEnumerable<ConfigurationV2.SubScribe.Config<MQConfigNameBindSet>> resultNames,
                        EConfigLocation.MACHINE_SYSTEM, 
                        keyToCheck
                    );

                    if (resultNames.Count() == 1)
                    {
                        MQNamedConfiguration oldConfigInstance;

                        if (_cInstances.TryGetValue(resultNames.ElementAt(0).config.Name.ToLower(), out oldConfigInstance))
                        {
                            oldConfigInstance.RemoveLoadlanceGroup(deletedConfig.LoadBalanceGroup);
                        }
                    }
                }
            }
        }

        // Server

        void ISubScribe<MQConfigServerBindSet>.ISubScribe_New(
            object systemReferenceSubScribe,
            object clientReference,
            EConfigLocation location,
            string key,
            MQConfigServerBindSet newConfig)
        {
            // Adds a server that appears under an existing group. A server key has at least five
            // segments, for example connections\msmqv2\name_A\lbg_B\server0. The name and group
            // are read back from segments 2 and 3, and the server is used only when each read
            // returns exactly one record. Queue and flush-all come from the group record, the
            // address from the server.
            using (CLogTrace.FwFunctionEntry(Activity.MsMQ, null))
            {
                var splitedKey = key.Split('\\');

                // Four or fewer segments cannot hold name, group and server, so such keys are
                // ignored.
                if (splitedKey.Count() > 4)
                {
                    var keyToCheck = string.Format("connections\\msmqv2\\{0}", splitedKey[2]);

                    cynotor.ng.configurationV2.subscribe.Start<MQConfigNameBindSet>(
                        null,
                        null,
                        out _SystemRefRegistration,
                        out IEnumerable<ConfigurationV2.SubScribe.Config<MQConfigNameBindSet>> resultNames,
                        EConfigLocation.MACHINE_SYSTEM, 
                        keyToCheck
                    );

                    if (resultNames.Count() == 1)
                    {
                        keyToCheck = string.Format("connections\\msmqv2\\{0}\\{1}", splitedKey[2], splitedKey[3]);

                        cynotor.ng.configurationV2.subscribe.Start<MQConfigLbgBindSet>(
                            null,
                            null,
                            out _SystemRefRegistration,
                            out IEnumerable<ConfigurationV2.SubScribe.Config<MQConfigLbgBindSet>> resultlbgs,
                            EConfigLocation.MACHINE_SYSTEM, 
                            keyToCheck
                        );

                        if (resultlbgs.Count() == 1)
                        {
                            // Checked only after both reads. A disabled server adds nothing, and
                            // the using block still disposes the trace scope on return.
                            if (newConfig.Disabled)
                            {
                                return;
                            }

                            MQNamedConfiguration configInstance;

                            if (!_cInstances.TryGetValue(resultNames.ElementAt(0).config.Name.ToLower(), out configInstance))
                            {
                                configInstance = new MQNamedConfiguration(resultNames.ElementAt(0).config.Name, this);
                                configInstance.SetFlushAll(resultNames.ElementAt(0).config.FlushAll);
                                _cInstances.Add(resultNames.ElementAt(0).config.Name.ToLower(), configInstance);
                            }

                            configInstance.AddDestination(
                                resultlbgs.ElementAt(0).config.LoadBalanceGroup,
                                resultlbgs.ElementAt(0).config.RemoteQueue, 
                                newConfig.RemoteAddress, 
                                resultlbgs.ElementAt(0).config.FlushAll
                            );

                            configInstance.SetFlushAllForLoadBalanceGroup(
                                resultlbgs.ElementAt(0).config.LoadBalanceGroup,
                                resultlbgs.ElementAt(0).config.FlushAll
                            );

                            cynotor.ng.logtrace.Log(
                                "MQDestinations . Config for name {{{0}}} LoadBalanceGroup{{{1}}} RemoteAddress{{{2}}} RemoteQueue{{{3}}}",
                                resultNames.ElementAt(0).config.Name, resultlbgs.ElementAt(0).config.LoadBalanceGroup, newConfig.RemoteAddress, resultlbgs.ElementAt(0).config.RemoteQueue);
                        }
                    }
                }
            }
        }

        void ISubScribe<MQConfigServerBindSet>.ISubScribe_Changed(
            object systemReferenceSubScribe,
            object clientReference,
            EConfigLocation location,
            string key, 
            MQConfigServerBindSet oldConfig, 
            MQConfigServerBindSet newConfig)
        {
            // Uses the same reads as New, then remove-then-add. The old address leaves the group
            // if the old server was enabled, and the new address joins if the new one is enabled.
            // Toggling disable from 1 to 0 only adds, while changing an enabled server's address
            // from hostA to hostB swaps them. Both steps use the group's current queue.
            using (CLogTrace.FwFunctionEntry(Activity.MsMQ, null))
            {
                var splitedKey = key.Split('\\');

                if (splitedKey.Count() > 4)
                {
                    var keyToCheck = string.Format("connections\\msmqv2\\{0}", splitedKey[2]);

                    cynotor.ng.configurationV2.subscribe.Start<MQConfigNameBindSet>(
                        null,
                        null,
                        out _SystemRefRegistration,
                        out IEnumerable<ConfigurationV2.SubScribe.Config<MQConfigNameBindSet>> resultNames,
                        EConfigLocation.MACHINE_SYSTEM, 
                        keyToCheck
                    );

                    if (resultNames.Count() == 1)
                    {
                        keyToCheck = string.Format("connections\\msmqv2\\{0}\\{1}", splitedKey[2], splitedKey[3]);

                        cynotor.ng.configurationV2.subscribe.Start<MQConfigLbgBindSet>(
                            null,
                            null,
                            out _SystemRefRegistration,
                            out IEnumerable<ConfigurationV2.SubScribe.Config<MQConfigLbgBindSet>> resultlbgs,
                            EConfigLocation.MACHINE_SYSTEM, 
                            keyToCheck
                        );

                        if (resultlbgs.Count() == 1)
                        {
                            if (!oldConfig.Disabled)
                            {
                                MQNamedConfiguration oldConfigInstance;

                                if (!_cInstances.TryGetValue(resultNames.ElementAt(0).config.Name.ToLower(), out oldConfigInstance))
                                {
                                    cynotor.ng.logtrace.Log("Old data not found?? for name {{{0}}}", resultNames.ElementAt(0).config.Name);
                                }
                                else
                                {
                                    oldConfigInstance.RemoveDestination(
                                        resultlbgs.ElementAt(0).config.LoadBalanceGroup,
                                        resultlbgs.ElementAt(0).config.RemoteQueue,
                                        oldConfig.RemoteAddress
                                    );

                                    cynotor.ng.logtrace.Log(
                                        "MQDestinations . Removed destination for {{{0}}} LoadBalanceGroup{{{1}}} RemoteAddress{{{2}}} RemoteQueue{{{3}}}",
                                        resultNames.ElementAt(0).config.Name, resultlbgs.ElementAt(0).config.LoadBalanceGroup, oldConfig.RemoteAddress, resultlbgs.ElementAt(0).config.RemoteQueue);
                                }
                            }

                            if (!newConfig.Disabled)
                            {
                                MQNamedConfiguration configInstance;

                                if (!_cInstances.TryGetValue(resultNames.ElementAt(0).config.Name.ToLower(), out configInstance))
                                {
                                    configInstance = new MQNamedConfiguration(resultNames.ElementAt(0).config.Name, this);
                                    _cInstances.Add(resultNames.ElementAt(0).config.Name.ToLower(), configInstance);
                                }

                                configInstance.AddDestination(
                                    resultlbgs.ElementAt(0).config.LoadBalanceGroup,
                                    resultlbgs.ElementAt(0).config.RemoteQueue, 
                                    newConfig.RemoteAddress, 
                                    resultlbgs.ElementAt(0).config.FlushAll
                                );

                                cynotor.ng.logtrace.Log(
                                    "MQDestinations . Config added for name {{{0}}} LoadBalanceGroup{{{1}}} RemoteAddress{{{2}}} RemoteQueue{{{3}}}",
                                    resultNames.ElementAt(0).config.Name, resultlbgs.ElementAt(0).config.LoadBalanceGroup, newConfig.RemoteAddress, resultlbgs.ElementAt(0).config.RemoteQueue);
                            }
                        }
                    }
                }
            }
        }

        void ISubScribe<MQConfigServerBindSet>.ISubScribe_Deleted(
            object systemReferenceSubScribe,
            object clientReference,
            EConfigLocation location,
            string key, 
            MQConfigServerBindSet deletedConfig)
        {
            // Uses the same reads as New. An enabled server's address is removed from its group,
            // while a disabled one is skipped because it was never added. The instance stays in
            // the map afterwards.
            using (CLogTrace.FwFunctionEntry(Activity.MsMQ, null))
            {
                var splitedKey = key.Split('\\');

                if (splitedKey.Count() > 4)
                {
                    var keyToCheck = string.Format("connections\\msmqv2\\{0}", splitedKey[2]);

                    cynotor.ng.configurationV2.subscribe.Start<MQConfigNameBindSet>(
                        null,
                        null,
                        out _SystemRefRegistration,
                        out IEnumerable<ConfigurationV2.SubScribe.Config<MQConfigNameBindSet>> resultNames,
                        EConfigLocation.MACHINE_SYSTEM, 
                        keyToCheck
                    );

                    if (resultNames.Count() == 1)
                    {
                        keyToCheck = string.Format("connections\\msmqv2\\{0}\\{1}", splitedKey[2], splitedKey[3]);

                        cynotor.ng.configurationV2.subscribe.Start<MQConfigLbgBindSet>(
                            null,
                            null,
                            out _SystemRefRegistration,
                            out IEnumerable<ConfigurationV2.SubScribe.Config<MQConfigLbgBindSet>> resultlgb,
                            EConfigLocation.MACHINE_SYSTEM, 
                            keyToCheck
                        );

                        if (resultlgb.Count() == 1)
                        {
                            if (deletedConfig.Disabled)
                            {
                                return;
                            }

                            MQNamedConfiguration configInstance;

                            if (!_cInstances.TryGetValue(resultNames.ElementAt(0).config.Name.ToLower(), out configInstance))
                            {
                                cynotor.ng.logtrace.Log("Old data not found?? for name {{{0}}}", resultNames.ElementAt(0).config.Name);
                            }
                            else
                            {
                                configInstance.RemoveDestination(
                                    resultlgb.ElementAt(0).config.LoadBalanceGroup, 
                                    resultlgb.ElementAt(0).config.RemoteQueue, 
                                    deletedConfig.RemoteAddress
                                );

                                cynotor.ng.logtrace.Log(
                                    "MQDestinations . Removed destination for {{{0}}} LoadBalanceGroup{{{1}}} RemoteAddress{{{2}}} RemoteQueue{{{3}}}",
                                    resultNames.ElementAt(0).config.Name, resultlgb.ElementAt(0).config.LoadBalanceGroup, deletedConfig.RemoteAddress, resultlgb.ElementAt(0).config.RemoteQueue);
                            }

                            cynotor.ng.logtrace.Log("MQDestinations . Configuration deleted for name {{{0}}}", resultNames.ElementAt(0).config.Name);
                        }
                    }
                }
            }
        }

        // MQFlushAll 

        private void SetFlushAllV2(string Key, bool FlushAll)
        {
            // V2 counterpart of SetFlushAll. It acts only on keys ending in connections\msmqv2
            // after lower-casing and trimming trailing backslashes, so keys below it such as
            // connections\msmqv2\name_A are ignored. It sets _FlushAll, reports status and purges
            // the same way, but writes nothing back to the store.
            if (Key.ToLower().TrimEnd('\\').EndsWith("connections\\msmqv2"))
            {
                using (CLogTrace.FwFunctionEntry(Activity.MsMQ, null))
                {
                    cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.MsMQ, "FlushAll", FlushAll);

                    _FlushAll = FlushAll;

                    StatusMessage statusMessage;

                    statusMessage = new StatusMessage(FlushAll ? EErrorType.eError : EErrorType.eOk, EError.eErrorFlushAllActive);

                    cynotor.ng.fcr.Send(statusMessage);

                    if (_FlushAll)
                    {
                        cynotor.ng.threadpool.StartThread("FlushAllQueues",
                            delegate()
                            {
                                // Purges a copy of the map, taken under the framework lock, so
                                // changes made meanwhile on other threads do not break the
                                // enumeration.
                                Dictionary<string, MQNamedConfiguration> instances;
                                lock (cynotor.ng.synchronization)
                                    instances = new Dictionary<string, MQNamedConfiguration>(_cInstances);
                                foreach (var p in instances)
                                {
                                    p.Value.Purge();
                                }
                            }
                        );
                    }
                }
            }
        }

        void ISubScribe<MQFlushAllBindSetV2>.ISubScribe_New(
            object systemReferenceSubScribe, 
            object clientReference, 
            EConfigLocation location, 
            string key, 
            MQFlushAllBindSetV2 newConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.MsMQ, null))
            {
                // New, Changed and Deleted of the v2 flush-all record all go through
                // SetFlushAllV2.
                SetFlushAllV2(key, newConfig.FlushAll);
            }
        }

        void ISubScribe<MQFlushAllBindSetV2>.ISubScribe_Changed(
            object systemReferenceSubScribe, 
            object clientReference, 
            EConfigLocation location, 
            string key, 
            MQFlushAllBindSetV2 oldConfig,
            MQFlushAllBindSetV2 newConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.MsMQ, null))
            {
                SetFlushAllV2(key, newConfig.FlushAll);
            }
        }

        void ISubScribe<MQFlushAllBindSetV2>.ISubScribe_Deleted(
            object systemReferenceSubScribe, 
            object clientReference, 
            EConfigLocation location, 
            string key, 
            MQFlushAllBindSetV2 deletedConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.MsMQ, null))
            {
                // A deleted v2 flush-all record counts as false, clearing _FlushAll and reporting
                // ok.
                SetFlushAllV2(key, false);
            }
        }
    }
}
