/*
 * Keeps, for each client name, the "address:port" strings that mark a server connection as a
 * shadow, and answers whether a given endpoint is one. The single instance subscribes to the
 * surestoreclient_shadow configuration at machine-system level and loads the initial bindings. It
 * then follows New, Changed and Deleted notifications through AddShadow and RemoveShadow.
 * ClientInstance asks IsShadowConnection each time a server connects.
 */
using System;
using System.Collections.Generic;
using Cynotor.Ng.ConfigurationV2;


namespace Cynotor.Ng.Connections.SureStore.Client.Private
{
    /// <summary>
    /// this config list tells surestoreclients to use an extra validation server next to the local server.
    /// The messages will also be sent to the shadow server and its responses are ignored
    /// </summary>
    class SurestoreClientShadowBinding
    {
        [ConfigNameValue("name")]
        public string Name { get; private set; }

        [ConfigNameValue("address")]
        public string Address { get; private set; }

        [ConfigNameValue("portnr")]
        public Int32 Port { get; private set; }

        /// <summary>
        /// disables the binding
        /// </summary>
        [ConfigNameValue("Disable", DefaultValue="false")]
        public bool Disabled { get; private set; }
    }

    class SurestoreClientShadowConfig : ISubScribe<SurestoreClientShadowBinding>
    {
        /// <summary>
        /// Created by the static initializer, so the configuration subscription starts the first
        /// time the class is used.
        /// </summary>
        public static readonly SurestoreClientShadowConfig Instance = new SurestoreClientShadowConfig();

        object _SystemReferenceSubscription;

        Dictionary<string, List<string>> _DbsShadow;

        private SurestoreClientShadowConfig()
        {
            // Names are compared ignoring case, so bindings named "Store1" and "store1" share one
            // list.
            _DbsShadow = new Dictionary<string, List<string>>(StringComparer.InvariantCultureIgnoreCase);

            IEnumerable<SurestoreClientShadowBinding> initial;
            cynotor.ng.configurationV2.subscribe.Start<SurestoreClientShadowBinding>(this, null, out _SystemReferenceSubscription, out initial, EConfigLocation.MACHINE_SYSTEM, @"connections\surestoreclient_shadow");
            foreach (var shadow in initial)
                AddShadow(shadow);
        }

        /// <summary>
        /// The comparison is textual and ignores case against the endpoint's ToString(), so a
        /// binding matches only if Address is written the way the endpoint prints it. For example,
        /// Address "hostA" with Port 7000 becomes "hostA:7000". A name with no bindings returns
        /// false.
        /// </summary>
        public bool IsShadowConnection(string name, System.Net.EndPoint ep)
        {
            List<string> list;
            if (_DbsShadow.TryGetValue(name, out list))
            {
                foreach (var instance in list)
                {
                    if (0 == string.Compare(instance, ep.ToString(), true))
                        return true;
                }
            }
            return false;
        }

        void ISubScribe<SurestoreClientShadowBinding>.ISubScribe_New(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, SurestoreClientShadowBinding newConfig)
        {
            AddShadow(newConfig);
        }

        void ISubScribe<SurestoreClientShadowBinding>.ISubScribe_Changed(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, SurestoreClientShadowBinding oldConfig, SurestoreClientShadowBinding newConfig)
        {
            // A change is applied as removal of the old binding followed by addition of the new
            // one, so a renamed binding or a new port moves the entry instead of leaving the old
            // one in place.
            RemoveShadow(oldConfig);
            AddShadow(newConfig);
        }

        void ISubScribe<SurestoreClientShadowBinding>.ISubScribe_Deleted(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, SurestoreClientShadowBinding deletedConfig)
        {
            RemoveShadow(deletedConfig);
        }

        private void AddShadow(SurestoreClientShadowBinding binding)
        {
            // A disabled binding removes any matching entry instead of adding one, so a change
            // that only sets Disable to true takes the shadow out.
            if (binding.Disabled)
            {
                RemoveShadow(binding);
                return;
            }

            // Builds the same "address:port" key that RemoveShadow and IsShadowConnection compare
            // against.
            var instance = string.Format("{0}:{1}", binding.Address, binding.Port);

            List<string> list;
            if (_DbsShadow.TryGetValue(binding.Name, out list))
            {
                foreach (var i in list)
                {
                    if (0 == string.Compare(i, instance, true))
                        break;
                }
                list.Add(instance);
            }
            else
            {
                list = new List<string>();
                list.Add(instance);
                _DbsShadow.Add(binding.Name, list);
            }
        }

        /// <summary>
        /// Removes only the first case-insensitive match. Once a name's list is empty, its key is
        /// dropped, so lookups for that name find nothing.
        /// </summary>
        private void RemoveShadow(SurestoreClientShadowBinding binding)
        {
            var instance = string.Format("{0}:{1}", binding.Address, binding.Port);

            List<string> list;
            if (_DbsShadow.TryGetValue(binding.Name, out list))
            {
                string match = null;
                foreach (var i in list)
                {
                    if (0 == string.Compare(i, instance, true))
                    {
                        match = i;
                        break;
                    }
                }
                if (match != null)
                {
                    list.Remove(match);
                    if (list.Count == 0)
                        _DbsShadow.Remove(binding.Name);
                }
            }
        }

    }
}
