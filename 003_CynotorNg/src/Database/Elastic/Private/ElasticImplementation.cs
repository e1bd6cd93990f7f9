/*
 * Keeps one process-wide registry that pairs named Elastic instances with their configuration.
 * Both are keyed by the lowercased name, so matching ignores case. Init loads the entries under
 * database\elastic from machine system configuration, and the subscription callbacks later push
 * new, changed or deleted entries to the live instance of the same name. Configuration and
 * instances may arrive in either order, since each side looks the other up when it appears. The
 * index, search and bulk properties expose shared query singletons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Nest;
using Cynotor.Ng.ConfigurationV2;
using Cynotor.Ng.Database.Elastic.Query;
using Cynotor.Ng.Database.Elastic.Query.Private;
using LogActivity = Cynotor.Ng.LogTrace.Activity;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Database.Elastic.Private
{
    internal class ElasticImplementation : Elastic, ISubScribe<ElasticConfiguration>
    {
        public static ElasticImplementation Instance { get; } = new ElasticImplementation();
        private object SystemReferenceConfig;

        public Query.Index index => IndexImplementation.Instance;
        public Query.Search search => SearchImplementation.Instance;
        public Query.Bulk bulk => BulkImplementation.Instance;

        /// <summary>
        /// Live instances keyed by lowercased name; there is at most one per name, because Start
        /// uses Add.
        /// </summary>
        Dictionary<string, ElasticInstance> _Instances = new Dictionary<string, ElasticInstance>();
        Dictionary<string, ElasticConfiguration> _Configuration = new Dictionary<string, ElasticConfiguration>();

        private ElasticImplementation()
        { }

        internal void Init()
        {
            using (CLogTrace.FwFunctionEntry(LogActivity.Elastic))
            {
                // Without the management service no configuration is loaded, so every instance
                // stays without a client and its queries report missing configuration.
                if (cynotor.InitParameters.ConnectToManagementService)
                {
                    cynotor.ng.configurationV2.subscribe.Start<ElasticConfiguration>(this, null, out SystemReferenceConfig, out IEnumerable<ElasticConfiguration> configList, EConfigLocation.MACHINE_SYSTEM, @"database\elastic");

                    cynotor.ng.logtrace.FwTrace(LogActivity.Elastic, "Found {0} config entries", configList.Count());
                    foreach (var configListEntry in configList)
                    {
                        var key = configListEntry.Name.ToLower();
                        _Configuration[key] = configListEntry;
                    }
                }
            }
        }
        /// <summary>
        /// Only forgets configuration; instances that already hold one keep it until they are
        /// cancelled.
        /// </summary>
        internal void Exit()
        {
            using (CLogTrace.FwFunctionEntry(LogActivity.Elastic))
            {
                _Configuration.Clear();
            }
        }

        public void Start(IElastic itf, object clientReference, out Object systemReference, string name, Action<FluentDictionary<Type, string>> mapDefaultTypes = null)
        {
            using (CLogTrace.FwFunctionEntry(LogActivity.Elastic))
            {
                // Lowercasing matches the key form used for configuration, so a name started as
                // "Main" finds the entry named "main".
                name = name.ToLower();
                var instance = new ElasticInstance(itf, clientReference, name, mapDefaultTypes);
                // A second Start with the same name, in any letter case, throws here before the
                // reference is set.
                _Instances.Add(name, instance);
                systemReference = instance;

                ElasticConfiguration currentConfiguration;
                // Configuration is applied before Start so that a known entry raises the up
                // callback right away; otherwise the instance waits for ISubScribe_New.
                if (_Configuration.TryGetValue(name, out currentConfiguration))
                {
                    instance.SetConfiguration(currentConfiguration);
                }
                instance.Start();
            }
        }

        public void Cancel(ref Object systemReference)
        {
            using (CLogTrace.FwFunctionEntry(LogActivity.Elastic))
            {
                var instance = (ElasticInstance)systemReference;
                // Removing the instance first means later configuration events no longer reach it.
                _Instances.Remove(instance.Name);
                instance.Cancel();
                systemReference = null;
            }
        }

        #region ISubScribe 

        void ISubScribe<ElasticConfiguration>.ISubScribe_New(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, ElasticConfiguration newConfig)
        {
            using (CLogTrace.FwFunctionEntry(LogActivity.Elastic))
            {
                var newKey = newConfig.Name.ToLower();
                _Configuration[newKey] = newConfig;

                ElasticInstance instance;
                if (_Instances.TryGetValue(newKey, out instance))
                {
                    instance.SetConfiguration(newConfig);
                }
            }
        }

        void ISubScribe<ElasticConfiguration>.ISubScribe_Changed(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, ElasticConfiguration oldConfig, ElasticConfiguration newConfig)
        {
            using (CLogTrace.FwFunctionEntry(LogActivity.Elastic))
            {
                // The old entry is withdrawn before the new one is stored. A renamed entry
                // therefore takes its instance down and brings up whichever instance owns the new
                // name. When the name is unchanged, the same instance gets null and then the new
                // configuration, which queues a down callback followed by an up callback.
                var oldKey = oldConfig.Name.ToLower();
                if (_Configuration.ContainsKey(oldKey))
                    _Configuration.Remove(oldKey);

                ElasticInstance instance;
                if (_Instances.TryGetValue(oldKey, out instance))
                {
                    instance.SetConfiguration(null);
                }

                var newKey = newConfig .Name.ToLower();
                _Configuration[newKey] = newConfig;

                if (_Instances.TryGetValue(newKey, out instance))
                {
                    instance.SetConfiguration(newConfig);
                }
            }
        }

        void ISubScribe<ElasticConfiguration>.ISubScribe_Deleted(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, ElasticConfiguration deletedConfig)
        {
            using (CLogTrace.FwFunctionEntry(LogActivity.Elastic))
            {
                // The instance itself stays registered and gets a configuration again if an entry
                // with its name appears later.
                var oldKey = deletedConfig.Name.ToLower();
                if (_Configuration.ContainsKey(oldKey))
                    _Configuration.Remove(oldKey);

                ElasticInstance instance;
                if (_Instances.TryGetValue(oldKey, out instance))
                {
                    instance.SetConfiguration(null);
                }
            }
        }
        #endregion
    }
}
