/*
 * Keeps the TCP client and server bindings read from the machine system configuration and hands
 * them by connection name to registered consumers. Init loads four configuration sections into
 * two-level tables keyed first by binding name and then by storage key, converting each version 2
 * entry to its version 1 form on the way in. Start creates a ConfiguredInstance for a name and
 * gives it every stored binding of that name. Later New, Changed and Deleted notifications update
 * the tables and forward the change to any instance registered under the binding's name, and
 * Cancel stops an instance and drops its registration.
 */
using System;
using System.Collections.Generic;

using Cynotor.Ng.LogTrace;
using Cynotor.Ng.ConfigurationV2;

namespace Cynotor.Ng.Connections.Configured.Private
{
    /// <summary>
    /// Single shared object, reached through Instance, that subscribes to all four binding types;
    /// each version 2 notification is converted and routed to the matching version 1 handler, so
    /// both formats share one table per direction.
    /// </summary>
    class ConfiguredImplementation: Configured
        , ISubScribe<ClientBinding>
        , ISubScribe<ServerBinding>
        , ISubScribe<ClientBindingV2>
        , ISubScribe<ServerBindingV2>
    {
        public static readonly ConfiguredImplementation Instance = new ConfiguredImplementation();
        object _SystemReferenceSubscribeClient;

        /// <summary>
        /// Binding name to (storage key to binding); both levels compare keys case-insensitively,
        /// so "Plc1" and "PLC1" share one inner table, and converted version 2 client entries are
        /// stored here too.
        /// </summary>
        Dictionary<string, Dictionary<string, ClientBinding>> _dbsClientBindings;
        /// <summary>
        /// Same two-level layout for server bindings, holding both version 1 and converted version
        /// 2 entries.
        /// </summary>
        Dictionary<string, Dictionary<string, ServerBinding>> _dbsServerBindings;

        /// <summary>
        /// Connection name to the consumer instance created by Start; the notification handlers
        /// look a binding's Name up here to decide whether a running instance must be told.
        /// </summary>
        Dictionary<string, ConfiguredInstance> _dbsRegistrations;


        //-------------------------------------------------------------------------
        private ConfiguredImplementation()
        {
            _dbsClientBindings = new Dictionary<string, Dictionary<string, ClientBinding>>(StringComparer.InvariantCultureIgnoreCase);
            _dbsServerBindings = new Dictionary<string, Dictionary<string, ServerBinding>>(StringComparer.InvariantCultureIgnoreCase);
            _dbsRegistrations = new Dictionary<string, ConfiguredInstance>(StringComparer.InvariantCultureIgnoreCase);
        }

        //-------------------------------------------------------------------------
        public Connection.Connection connection { 
            get
            {
                // Returns the shared ConnectionImplementation singleton; nothing kept per name in
                // this class is involved.
                return Connection.Private.ConnectionImplementation.Instance;
            }
        }


        //--------------------------------------------------------------------
        public void Init()
        {
            // Loading runs under the framework-wide synchronization lock, so code that holds the
            // same lock cannot run while the tables are being filled.
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
                {
                    IEnumerable<ClientBinding> clientBindings;
                    // Start returns the entries already present under connections\tcp\links and
                    // subscribes this object to later changes of that section; these initial
                    // entries are stored directly, without passing through ISubScribe_New.
                    cynotor.ng.configurationV2.subscribe.Start<ClientBinding>(this, null, out _SystemReferenceSubscribeClient, out clientBindings, EConfigLocation.MACHINE_SYSTEM, "connections\\tcp\\links");
                    foreach (ClientBinding clientBinding in clientBindings)
                    {

                        Dictionary<string, ClientBinding> _dbsClientBindingForName;
                        // An inner table is created the first time a name is seen; two bindings
                        // with the same name but different registration keys then sit side by side
                        // in it.
                        if (!_dbsClientBindings.TryGetValue(clientBinding.Name, out _dbsClientBindingForName))
                        {
                            _dbsClientBindingForName = new Dictionary<string, ClientBinding>(StringComparer.InvariantCultureIgnoreCase);
                            _dbsClientBindings.Add(clientBinding.Name, _dbsClientBindingForName);
                        }

                        // Dictionary.Add throws if the storage key is already present, so a
                        // repeated name plus registration key stops Init with an exception.
                        _dbsClientBindingForName.Add(GetStorageKey(clientBinding), clientBinding);
                    }

                    IEnumerable<ClientBindingV2> clientBindingsV2;
                    // Version 2 link entries are converted to ClientBinding and merged into the
                    // same table as version 1 links, so a version 1 and a version 2 entry that
                    // produce the same storage key collide at the Add below.
                    cynotor.ng.configurationV2.subscribe.Start<ClientBindingV2>(this, null, out _SystemReferenceSubscribeClient, out clientBindingsV2, EConfigLocation.MACHINE_SYSTEM, "connections\\tcp\\linksv2");
                    foreach (ClientBindingV2 clientBindingV2 in clientBindingsV2)
                    {
                        var clientBinding = new ClientBinding(clientBindingV2);

                        Dictionary<string, ClientBinding> _dbsClientBindingForName;
                        if (!_dbsClientBindings.TryGetValue(clientBinding.Name, out _dbsClientBindingForName))
                        {
                            _dbsClientBindingForName = new Dictionary<string, ClientBinding>(StringComparer.InvariantCultureIgnoreCase);
                            _dbsClientBindings.Add(clientBinding.Name, _dbsClientBindingForName);
                        }

                        _dbsClientBindingForName.Add(GetStorageKey(clientBinding), clientBinding);
                    }


                    IEnumerable<ServerBinding> serverBindings;
                    // Server entries follow the same pattern with their own section and their own
                    // table.
                    cynotor.ng.configurationV2.subscribe.Start<ServerBinding>(this, null, out _SystemReferenceSubscribeClient, out serverBindings, EConfigLocation.MACHINE_SYSTEM, "connections\\tcp\\server");
                    foreach (ServerBinding serverBinding in serverBindings)
                    {
                        Dictionary<string, ServerBinding> _dbsServerBindingForName;
                        if (!_dbsServerBindings.TryGetValue(serverBinding.Name, out _dbsServerBindingForName))
                        {
                            _dbsServerBindingForName = new Dictionary<string, ServerBinding>(StringComparer.InvariantCultureIgnoreCase);
                            _dbsServerBindings.Add(serverBinding.Name, _dbsServerBindingForName);
                        }

                        _dbsServerBindingForName.Add(GetStorageKey(serverBinding), serverBinding);
                    }

                    IEnumerable<ServerBindingV2> serverBindingsV2;
                    // Version 2 server entries are converted and merged into the server table in
                    // the same way.
                    cynotor.ng.configurationV2.subscribe.Start<ServerBindingV2>(this, null, out _SystemReferenceSubscribeClient, out serverBindingsV2, EConfigLocation.MACHINE_SYSTEM, "connections\\tcp\\serverv2");
                    foreach (ServerBindingV2 serverBindingV2 in serverBindingsV2)
                    {
                        // The conversion maps protocol type, address and certificate name onto the
                        // version 1 fields; see the ServerBinding constructor.
                        var serverBinding = new ServerBinding(serverBindingV2);

                        Dictionary<string, ServerBinding> _dbsServerBindingForName;
                        if (!_dbsServerBindings.TryGetValue(serverBinding.Name, out _dbsServerBindingForName))
                        {
                            _dbsServerBindingForName = new Dictionary<string, ServerBinding>(StringComparer.InvariantCultureIgnoreCase);
                            _dbsServerBindings.Add(serverBinding.Name, _dbsServerBindingForName);
                        }

                        _dbsServerBindingForName.Add(GetStorageKey(serverBinding), serverBinding);
                    }
                }
            }
        }
        //--------------------------------------------------------------------
        public void Exit()
        {
        }

        //--------------------------------------------------------------------
        public void Start(IConfigured interfaceConfigured
            , object clientReference
            , out object systemReferenceConfigured
            , string name
            )
        {
            // Registers a consumer for one connection name and starts every binding already known
            // for it; the returned systemReferenceConfigured is the instance itself and is what
            // Cancel expects back.
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                ConfiguredInstance instance = new ConfiguredInstance(interfaceConfigured, clientReference, name);
                // Indexer assignment replaces any earlier registration under the same name,
                // compared case-insensitively, so later notifications reach only this newest
                // instance.
                _dbsRegistrations[name] = instance;

                Dictionary<string, ClientBinding> _dbsClientBindingForName;
                // A name with no bindings yet is not an error: the instance starts empty and
                // receives bindings later through the New handlers.
                if (_dbsClientBindings.TryGetValue(name, out _dbsClientBindingForName))
                {
                    foreach (ClientBinding clientBinding in _dbsClientBindingForName.Values)
                    {
                        instance.AddClientBinding(clientBinding);
                    }
                }

                Dictionary<string, ServerBinding> _dbsServerBindingForName;
                if (_dbsServerBindings.TryGetValue(name, out _dbsServerBindingForName))
                {
                    foreach (ServerBinding serverBinding in _dbsServerBindingForName.Values)
                    {
                        instance.AddServerBinding(serverBinding);
                    }
                }

                systemReferenceConfigured = instance;
            }
        }

        //--------------------------------------------------------------------
        public void Cancel(
            object systemReferenceConfigured
            )
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                // Anything other than an object returned by Start, including null, fails the cast
                // and is rejected with an exception before any state changes.
                ConfiguredInstance instance = systemReferenceConfigured as ConfiguredInstance;
                if (instance == null)
                {
                    throw new System.Exception("Supplied systemReferenceConfigured appears not be a valid reference");
                }

                // The instance stops all its bindings before its registration is removed;
                // notifications after that find no instance for the name and only update the
                // tables.
                instance.Cancel();
                _dbsRegistrations.Remove(instance.Name);
            }
        }

        //--------------------------------------------------------------------
        public void Cancel(
            ref object systemReferenceConfigured
            )
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                this.Cancel(systemReferenceConfigured);
                // The caller's variable is left null rather than still pointing at the cancelled
                // instance.
                systemReferenceConfigured = null;
            }
        }

        //--------------------------------------------------------------------
        string GetStorageKey(ClientBinding binding)
        {
            // The storage key is the name followed directly by the registration key, so name
            // "plc1" and registration key "k7" give "plc1k7"; ConfiguredInstance builds the same
            // key, which lets a removal routed from here find the running object there.
            return binding.Name + binding.RegistrationKey;
        }
        string GetStorageKey(ServerBinding binding)
        {
            return binding.Name + binding.RegistrationKey;
        }



        #region ISubScribe<ServerBinding> Members
        //--------------------------------------------------------------------
        void ISubScribe<ServerBinding>.ISubScribe_New(
            object systemReferenceSubScribe, 
            object clientReference, 
            EConfigLocation location, 
            string key, 
            ServerBinding newConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                Dictionary<string, ServerBinding> _dbsServerBindingForName;
                // Mirrors Init's table update, then starts the binding at once if a consumer is
                // already registered for its name; otherwise it waits in the table for a later
                // Start.
                if (!_dbsServerBindings.TryGetValue(newConfig.Name, out _dbsServerBindingForName))
                {
                    _dbsServerBindingForName = new Dictionary<string, ServerBinding>(StringComparer.InvariantCultureIgnoreCase);
                    _dbsServerBindings.Add(newConfig.Name, _dbsServerBindingForName);
                }
                // As in Init, a binding whose storage key is already stored makes Add throw.
                _dbsServerBindingForName.Add(GetStorageKey(newConfig), newConfig);

                ConfiguredInstance instance;
                if (_dbsRegistrations.TryGetValue(newConfig.Name, out instance))
                {
                    instance.AddServerBinding(newConfig);
                }
            }
        }

        //--------------------------------------------------------------------
        void ISubScribe<ServerBinding>.ISubScribe_Changed(
            object systemReferenceSubScribe, 
            object clientReference, 
            EConfigLocation location, 
            string key, 
            ServerBinding oldConfig, 
            ServerBinding newConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                Dictionary<string, ServerBinding> _dbsServerBindingForName;
                // The old entry is removed before the new one is added, so an update that keeps
                // the same name and registration key replaces the entry instead of making Add
                // throw on a duplicate key.
                if (_dbsServerBindings.TryGetValue(oldConfig.Name, out _dbsServerBindingForName))
                {
                    _dbsServerBindingForName.Remove(GetStorageKey(oldConfig));
                }
                // The name may have changed, so the new binding is filed under its own name's
                // table, created if needed.
                if (!_dbsServerBindings.TryGetValue(newConfig.Name, out _dbsServerBindingForName))
                {
                    _dbsServerBindingForName = new Dictionary<string, ServerBinding>(StringComparer.InvariantCultureIgnoreCase);
                    _dbsServerBindings.Add(newConfig.Name, _dbsServerBindingForName);
                }
                _dbsServerBindingForName.Add(GetStorageKey(newConfig), newConfig);

                ConfiguredInstance instance;
                // The old binding is stopped on the instance of the old name and the new one is
                // started on the instance of the new name.
                if (_dbsRegistrations.TryGetValue(oldConfig.Name, out instance))
                {
                    // Removing before adding matters when both names match: AddServerBinding
                    // overwrites the slot of the same storage key, and without this removal the
                    // old running server would not be cancelled.
                    instance.RemoveServerBinding(oldConfig);
                }
                if (_dbsRegistrations.TryGetValue(newConfig.Name, out instance))
                {
                    instance.AddServerBinding(newConfig);
                }
            }
        }

        //--------------------------------------------------------------------
        void ISubScribe<ServerBinding>.ISubScribe_Deleted(
            object systemReferenceSubScribe, 
            object clientReference, 
            EConfigLocation location, 
            string key, 
            ServerBinding deletedConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                Dictionary<string, ServerBinding> _dbsServerBindingForName;
                // The name's inner table is kept even when it becomes empty; a later Start then
                // just finds no bindings in it.
                if (_dbsServerBindings.TryGetValue(deletedConfig.Name, out _dbsServerBindingForName))
                {
                    _dbsServerBindingForName.Remove(GetStorageKey(deletedConfig));
                }

                ConfiguredInstance instance;
                if (_dbsRegistrations.TryGetValue(deletedConfig.Name, out instance))
                {
                    // If the instance has no object for this key, RemoveServerBinding sends a
                    // report instead of throwing.
                    instance.RemoveServerBinding(deletedConfig);
                }
            }
        }
        #endregion



        #region ISubScribe<ClientBinding> Members
        //--------------------------------------------------------------------
        void ISubScribe<ClientBinding>.ISubScribe_New(
            object systemReferenceSubScribe, 
            object clientReference, 
            EConfigLocation location, 
            string key, 
            ClientBinding newConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                Dictionary<string, ClientBinding> _dbsClientBindingForName;
                // Same steps as the server New handler, on the client tables: store first, then
                // start on a registered instance if there is one.
                if (!_dbsClientBindings.TryGetValue(newConfig.Name, out _dbsClientBindingForName))
                {
                    _dbsClientBindingForName = new Dictionary<string, ClientBinding>(StringComparer.InvariantCultureIgnoreCase);
                    _dbsClientBindings.Add(newConfig.Name, _dbsClientBindingForName);
                }
                _dbsClientBindingForName.Add(GetStorageKey(newConfig), newConfig);

                ConfiguredInstance instance;
                if (_dbsRegistrations.TryGetValue(newConfig.Name, out instance))
                {
                    instance.AddClientBinding(newConfig);
                }
            }
        }

        //--------------------------------------------------------------------
        void ISubScribe<ClientBinding>.ISubScribe_Changed(
            object systemReferenceSubScribe, 
            object clientReference, 
            EConfigLocation location, 
            string key, 
            ClientBinding oldConfig, 
            ClientBinding newConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                Dictionary<string, ClientBinding> _dbsClientBindingForName;
                // Old entry out before new entry in, for the same duplicate-key reason as in the
                // server Changed handler.
                if (_dbsClientBindings.TryGetValue(oldConfig.Name, out _dbsClientBindingForName))
                {
                    _dbsClientBindingForName.Remove(GetStorageKey(oldConfig));
                }

                if (!_dbsClientBindings.TryGetValue(newConfig.Name, out _dbsClientBindingForName))
                {
                    _dbsClientBindingForName = new Dictionary<string, ClientBinding>(StringComparer.InvariantCultureIgnoreCase);
                    _dbsClientBindings.Add(newConfig.Name, _dbsClientBindingForName);
                }
                _dbsClientBindingForName.Add(GetStorageKey(newConfig), newConfig);

                ConfiguredInstance instance;
                if (_dbsRegistrations.TryGetValue(oldConfig.Name, out instance))
                {
                    // The client started for the old binding is cancelled before the new one
                    // starts, so a same-key update does not leave the old client running behind an
                    // overwritten slot.
                    instance.RemoveClientBinding(oldConfig);
                }
                if (_dbsRegistrations.TryGetValue(newConfig.Name, out instance))
                {
                    instance.AddClientBinding(newConfig);
                }
            }
        }

        //--------------------------------------------------------------------
        void ISubScribe<ClientBinding>.ISubScribe_Deleted(
            object systemReferenceSubScribe, 
            object clientReference, 
            EConfigLocation location, 
            string key, 
            ClientBinding deletedConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                Dictionary<string, ClientBinding> _dbsClientBindingForName;
                // Removes the stored entry and, if a consumer is registered under the name, stops
                // its running client.
                if (_dbsClientBindings.TryGetValue(deletedConfig.Name, out _dbsClientBindingForName))
                {
                    _dbsClientBindingForName.Remove(GetStorageKey(deletedConfig));
                }

                ConfiguredInstance instance;
                if (_dbsRegistrations.TryGetValue(deletedConfig.Name, out instance))
                {
                    instance.RemoveClientBinding(deletedConfig);
                }
            }
        }
        #endregion


        #region ISubScribe<ClientBindingV2> Members

        /// <summary>
        /// Each version 2 notification builds fresh version 1 objects and reuses the version 1
        /// handler, so table updates and instance calls follow one path for both formats.
        /// </summary>
        void ISubScribe<ClientBindingV2>.ISubScribe_New(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, ClientBindingV2 newConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                //As long as our existing clients do not require all information of v2, transposing to v1 is an easy way to implement this
                ((ISubScribe<ClientBinding>)this).ISubScribe_New(systemReferenceSubScribe, clientReference, location, key, new ClientBinding(newConfig));
            }
        }

        /// <summary>
        /// Old and new values are converted separately; the old conversion must give the same Name
        /// and RegistrationKey that were stored, or the removal in the version 1 handler finds
        /// nothing.
        /// </summary>
        void ISubScribe<ClientBindingV2>.ISubScribe_Changed(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, ClientBindingV2 oldConfig, ClientBindingV2 newConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                ((ISubScribe<ClientBinding>)this).ISubScribe_Changed(systemReferenceSubScribe, clientReference, location, key, new ClientBinding(oldConfig), new ClientBinding(newConfig));
            }
        }

        void ISubScribe<ClientBindingV2>.ISubScribe_Deleted(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, ClientBindingV2 deletedConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                ((ISubScribe<ClientBinding>)this).ISubScribe_Deleted(systemReferenceSubScribe, clientReference, location, key, new ClientBinding(deletedConfig));
            }
        }

        #endregion

        #region ISubScribe<ServerBindingV2> Members

        /// <summary>
        /// Server version 2 notifications take the same route through the ServerBinding conversion
        /// and the version 1 server handlers.
        /// </summary>
        void ISubScribe<ServerBindingV2>.ISubScribe_New(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, ServerBindingV2 newConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                ((ISubScribe<ServerBinding>)this).ISubScribe_New(systemReferenceSubScribe, clientReference, location, key, new ServerBinding(newConfig));
            }
        }

        void ISubScribe<ServerBindingV2>.ISubScribe_Changed(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, ServerBindingV2 oldConfig, ServerBindingV2 newConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                ((ISubScribe<ServerBinding>)this).ISubScribe_Changed(systemReferenceSubScribe, clientReference, location, key, new ServerBinding(oldConfig), new ServerBinding(newConfig));
            }
        }

        void ISubScribe<ServerBindingV2>.ISubScribe_Deleted(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, ServerBindingV2 deletedConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                ((ISubScribe<ServerBinding>)this).ISubScribe_Deleted(systemReferenceSubScribe, clientReference, location, key, new ServerBinding(deletedConfig));
            }
        }

        #endregion
    }
}
