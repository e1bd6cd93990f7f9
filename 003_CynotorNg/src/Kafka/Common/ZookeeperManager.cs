/*
 * Holds the configured Zookeeper endpoints as one shared instance. Start subscribes to
 * kafka\zookeepers in the machine configuration and loads the initial bindings. The ISubScribe
 * callbacks then add, replace or remove entries and raise BrokersChanged after each change; the
 * initial load in Start does not raise it. GetZookeepers hands out a copy of the list.
 */
using System;
using System.Collections.Generic;
using Cynotor.Ng.ConfigurationV2;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Kafka.Common
{
    class ZookeeperManager : ISubScribe<ZookeeperBinding>
    {
        internal static ZookeeperManager Instance { get; } = new ZookeeperManager();

        private object _systemReferenceConfiguration;

        /// <summary>
        /// A list, so duplicates are kept; Remove uses ZookeeperBinding.Equals and drops only the
        /// first match.
        /// </summary>
        private readonly List<ZookeeperBinding> Zookeepers = new List<ZookeeperBinding>();

        /// <summary>
        /// Raised after each New, Changed or Deleted callback.
        /// </summary>
        public event EventHandler<EventArgs> BrokersChanged;

        private ZookeeperManager()
        {
        }

        public void Start()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Kafka, this))
            {
                if (cynotor.InitParameters.ConnectToManagementService)
                {
                    cynotor.ng.configurationV2.subscribe.Start(
                        this,
                        null,
                        out _systemReferenceConfiguration,
                        out IEnumerable<ZookeeperBinding> partitionGroup,
                        EConfigLocation.MACHINE_SYSTEM,
                        "kafka\\zookeepers");

                    foreach (ZookeeperBinding binding in partitionGroup)
                    {
                        Zookeepers.Add(binding);
                    }
                }
            }
        }

        public void Cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Kafka, this))
            {
                if (_systemReferenceConfiguration != null)
                {
                    cynotor.ng.configurationV2.subscribe.Cancel(ref _systemReferenceConfiguration);
                }
            }
        }

        public IEnumerable<ZookeeperBinding> GetZookeepers()
        {
            // Returns a new list, so callers are not affected by later subscription updates.
            return new List<ZookeeperBinding>(Zookeepers);
        }


        void ISubScribe<ZookeeperBinding>.ISubScribe_New(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, ZookeeperBinding newConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Kafka))
            {
                Zookeepers.Add(newConfig);
                BrokersChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        void ISubScribe<ZookeeperBinding>.ISubScribe_Changed(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, ZookeeperBinding oldConfig, ZookeeperBinding newConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Kafka))
            {
                // The old binding is found by address (ignoring case) and port; the new one is
                // appended at the end, so list order can change.
                Zookeepers.Remove(oldConfig);
                Zookeepers.Add(newConfig);

                BrokersChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        void ISubScribe<ZookeeperBinding>.ISubScribe_Deleted(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, ZookeeperBinding deletedConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Kafka))
            {
                Zookeepers.Remove(deletedConfig);
                BrokersChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
