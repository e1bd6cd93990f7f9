/*
 * Holds the running client and server objects that one registered consumer owns for one connection
 * name. Each added binding gets a new ClientInstance or ServerInstance, stored under its
 * name-plus-registration-key and started with the consumer's IConfigured interface and client
 * reference. Removal cancels and forgets the object for that key, and Cancel stops every object of
 * both kinds and empties both tables.
 */
using System;
using System.Collections.Generic;

using Cynotor.Ng.LogTrace;
using Cynotor.Ng.ConfigurationV2;

namespace Cynotor.Ng.Connections.Configured.Private
{
    class ConfiguredInstance
    {
        IConfigured _Itf;
        object _ClientReference;

        /// <summary>
        /// Storage key to running object; keys compare case-insensitively and are built exactly as
        /// ConfiguredImplementation builds them, which is how its notifications find the object to
        /// stop.
        /// </summary>
        Dictionary<string, ClientInstance> _ClientInstances;
        Dictionary<string, ServerInstance> _ServerInstances;

        //--------------------------------------------------------------------
        public ConfiguredInstance(IConfigured interfaceConfigured, object clientReferenceConfigured, string name)
        {
            _Itf = interfaceConfigured;
            _ClientReference = clientReferenceConfigured;
            this.Name = name;

            _ClientInstances = new Dictionary<string, ClientInstance>(StringComparer.InvariantCultureIgnoreCase);
            _ServerInstances = new Dictionary<string, ServerInstance>(StringComparer.InvariantCultureIgnoreCase);
        }

        //--------------------------------------------------------------------
        public string Name { get; private set; }

        //--------------------------------------------------------------------
        public void Cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                foreach (ClientInstance clientInstance in _ClientInstances.Values)
                {
                    // Every object is cancelled before the tables are cleared; after this, Remove
                    // calls for earlier bindings find nothing and end in the missing-entry report.
                    clientInstance.Cancel();
                }
                _ClientInstances.Clear();

                foreach (ServerInstance serverInstance in _ServerInstances.Values)
                {
                    serverInstance.Cancel();
                }
                _ServerInstances.Clear();
            }
        }

        //--------------------------------------------------------------------
        public void AddClientBinding(ClientBinding clientBinding)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                ClientInstance clientBinder = new ClientInstance();
                // The indexer overwrites any object already stored under the same key without
                // cancelling it, which is why the Changed handlers in ConfiguredImplementation
                // remove the old binding first.
                _ClientInstances[GetStorageKey(clientBinding)] = clientBinder;

                clientBinder.Start(_Itf, _ClientReference, clientBinding);
            }
        }

        //--------------------------------------------------------------------
        public void RemoveClientBinding(ClientBinding clientBinding)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                ClientInstance clientBinder;

                // The key is rebuilt from the binding, so only a binding with the same name and
                // registration key as the added one matches; on a miss nothing is cancelled and a
                // report goes to the programmer instead of an exception.
                if (_ClientInstances.TryGetValue(GetStorageKey(clientBinding), out clientBinder))
                {
                    clientBinder.Cancel();
                    _ClientInstances.Remove(GetStorageKey(clientBinding));

                    return;
                }

                cynotor.ng.guard.SendMailToProgrammer("Framework problem, could not find entry to delete of clientBinding:{0}", GetStorageKey(clientBinding));
            }
        }

        //--------------------------------------------------------------------
        public void AddServerBinding(ServerBinding serverBinding)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                ServerInstance serverBinder = new ServerInstance();
                _ServerInstances[GetStorageKey(serverBinding)] = serverBinder;
                serverBinder.Start(_Itf, _ClientReference, serverBinding);
            }
        }

        //--------------------------------------------------------------------
        public void RemoveServerBinding(ServerBinding serverBinding)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                ServerInstance serverBinder;

                if (_ServerInstances.TryGetValue(GetStorageKey(serverBinding), out serverBinder))
                {
                    serverBinder.Cancel();
                    _ServerInstances.Remove(GetStorageKey(serverBinding));
                    return;
                }

                cynotor.ng.guard.SendMailToProgrammer("Framework problem, could not find entry to delete of serverBinding:{0}", GetStorageKey(serverBinding));
            }
        }


        //--------------------------------------------------------------------
        string GetStorageKey(ClientBinding binding)
        {
            return binding.Name + binding.RegistrationKey;
        }
        //--------------------------------------------------------------------
        string GetStorageKey(ServerBinding binding)
        {
            return binding.Name + binding.RegistrationKey;
        }
    }
}
