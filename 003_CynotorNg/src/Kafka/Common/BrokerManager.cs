/*
 * Keeps the set of Kafka broker URIs for the process as a single shared instance. When a
 * management service connection is configured, Start subscribes to the machine configuration key
 * kafka\brokers and seeds the set from the returned bindings. The ISubScribe callbacks then keep
 * the set current as entries are added, changed or deleted. AddBroker and RemoveBroker also change
 * it directly. Every access locks the set, and readers get an array copy from GetBrokerUris.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.ConfigurationV2;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Kafka.Common
{
    class BrokerManager : ISubScribe<BrokerBinding>
    {
        /// <summary>
        /// The constructor is private, so this is the only instance.
        /// </summary>
        internal static  BrokerManager Instance { get; } = new BrokerManager();    
        
        /// <summary>
        /// Subscription handle from Start; it stays null when Start does not subscribe, and Cancel
        /// then does nothing.
        /// </summary>
        private object systemReferenceConfiguration;

        /// <summary>
        /// Used as its own lock. Because a HashSet holds each URI once, deleting one of two
        /// bindings that share a URI removes that URI from the set.
        /// </summary>
        private HashSet<Uri> BrokerUris = new HashSet<Uri>();

        private BrokerManager()
        {
        }

        public void Start()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Kafka, this))
            {
                // Without a management service connection, nothing is subscribed and the set
                // starts empty.
                if (cynotor.InitParameters.ConnectToManagementService)
                {
                    cynotor.ng.configurationV2.subscribe.Start(
                        this,
                        null,
                        out systemReferenceConfiguration,
                        out IEnumerable<BrokerBinding> partitionGroup,
                        EConfigLocation.MACHINE_SYSTEM,
                        "kafka\\brokers");

                    foreach (BrokerBinding binding in partitionGroup)
                    {
                        lock (BrokerUris)
                        {
                            BrokerUris.Add(binding.Uri);
                        }
                    }
                }
            }
        }

        public void Cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Kafka, this))
            {
                if (systemReferenceConfiguration != null)
                {
                    cynotor.ng.configurationV2.subscribe.Cancel(ref systemReferenceConfiguration);
                }
            }
        }

        public void AddBroker(Uri brokerUri)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Kafka, this))
            {
                lock (BrokerUris)
                {
                    BrokerUris.Add(brokerUri);
                }
            }
        }

        public void RemoveBroker(Uri brokerUri)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Kafka, this))
            {
                lock (BrokerUris)
                {
                    BrokerUris.Remove(brokerUri);
                }
            }
        }

        public Uri[] GetBrokerUris()
        {
            lock (BrokerUris)
            {
                // Returns a copy taken under the lock, so callers can enumerate it while callbacks
                // keep changing the set.
                return BrokerUris.ToArray();
            }
        }

        void ISubScribe<BrokerBinding>.ISubScribe_New(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, BrokerBinding newConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Kafka, this))
            {
                AddBroker(newConfig.Uri);
            }
        }

        void ISubScribe<BrokerBinding>.ISubScribe_Changed(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, BrokerBinding oldConfig, BrokerBinding newConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Kafka, this))
            {
                // The old URI is removed before the new one is added, so a change that keeps the
                // same URI still leaves it in the set.
                RemoveBroker(oldConfig.Uri);
                AddBroker(newConfig.Uri);
            }
        }

        void ISubScribe<BrokerBinding>.ISubScribe_Deleted(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, BrokerBinding deletedConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Kafka, this))
            {
                RemoveBroker(deletedConfig.Uri);
            }
        }
    }
}
