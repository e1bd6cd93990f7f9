/*
 * Two subscribers keep the portal informed of its distribution settings. One reads this machine's
 * distribution index from the machine-system configuration, and the other reads the
 * application-wide distribution size from the applications-system configuration, both under the
 * key "distribution". Each passes the values on to a callback interface. Init stores the callback
 * and, only when the process connects to the management service, starts the subscription and
 * replays every existing bind set on a thread-pool thread under the shared synchronization lock.
 * Later new or changed entries are forwarded directly, and a deleted entry forwards the attribute
 * default. Exit cancels the subscription only if one was started.
 */
using System;
using System.Collections.Generic;
using Cynotor.Ng.ConfigurationV2;

namespace Cynotor.Ng.Portal.Private
{
    internal class FetchDistribution : ISubScribe<MachineDistributionBindSet>
    {
        /// <summary>
        /// Callback set by Init; every subscription handler checks it for null before forwarding.
        /// </summary>
        IFetchDistribution _Itf;
        /// <summary>
        /// Subscription handle filled by Start; it stays null when the management service is not
        /// used, so Exit then skips Cancel.
        /// </summary>
        Object _SystemReferenceSubscription;

        public void Init(IFetchDistribution itf)
        {
            _Itf = itf;
            if (cynotor.InitParameters.ConnectToManagementService)
            {
                // The out enumerable holds the bind sets already present at subscription time;
                // they are delivered by the loop below rather than by ISubScribe_New.
                cynotor.ng.configurationV2.subscribe.Start<MachineDistributionBindSet>(this, null, out _SystemReferenceSubscription, out IEnumerable<MachineDistributionBindSet> machineBindSets, EConfigLocation.MACHINE_SYSTEM, "distribution");
                foreach (MachineDistributionBindSet machineBindSet in machineBindSets)
                {
					// Each initial value is handed over on its own pool thread, which takes
					// cynotor.ng.synchronization before calling back, so Init returns before
					// NewDistribution runs. Each foreach iteration captures its own
					// machineBindSet, so every delegate sees a different entry.
					cynotor.ng.threadpool.StartThread("new config", delegate {
                        lock (cynotor.ng.synchronization)
                        {
                            _Itf.NewDistribution(machineBindSet.Distribution);
                        }
                    });
                }
            }
        }

        public void Exit()
        {
            if (_SystemReferenceSubscription != null)
            {
				cynotor.ng.configurationV2.subscribe.Cancel(ref _SystemReferenceSubscription);
            }
        }

        void ISubScribe<MachineDistributionBindSet>.ISubScribe_New(Object systemReferenceSubScribe, Object clientReference, EConfigLocation location, String key, MachineDistributionBindSet newConfig)
        {
            if (_Itf != null)
            {
                _Itf.NewDistribution(newConfig.Distribution);
            }
        }

        void ISubScribe<MachineDistributionBindSet>.ISubScribe_Changed(Object systemReferenceSubScribe, Object clientReference, EConfigLocation location, String key, MachineDistributionBindSet oldConfig, MachineDistributionBindSet newConfig)
        {
            if (_Itf != null)
            {
                _Itf.NewDistribution(newConfig.Distribution);
            }
        }

        /// <summary>
        /// A deleted entry reports distribution 0, which is the same value as the attribute default
        /// on MachineDistributionBindSet.Distribution.
        /// </summary>
        void ISubScribe<MachineDistributionBindSet>.ISubScribe_Deleted(Object systemReferenceSubScribe, Object clientReference, EConfigLocation location, String key, MachineDistributionBindSet deletedConfig)
        {
            if (_Itf != null)
            {
                _Itf.NewDistribution(0);
            }
        }
    }

    internal class MachineDistributionBindSet
    {
        /// <summary>
        /// Taken from the running process, not from configuration; it is only used in ToString
        /// here.
        /// </summary>
        public String ApplicationName
        {
            get { return cynotor.ng.ApplicationName; }
        }

        /// <summary>
        /// The attribute ties this property to the "distribution" config value, with "0" when
        /// absent; the setter is private, so only the configuration layer fills it.
        /// </summary>
        [ConfigNameValueAttribute("distribution", DefaultValue = "0")]
        public Int32 Distribution { get; private set; }

        public override string ToString()
        {
            // Doubled braces print literal braces, so an application named App with distribution 2
            // gives "MachineDistributionBindSet AppName{App} Distribution{2}".
            return String.Format("MachineDistributionBindSet AppName{{{0}}} Distribution{{{1}}}", ApplicationName, Distribution);
        }
    }

    /// <summary>
    /// Same pattern as FetchDistribution, but for the distribution size read from the
    /// applications-system location.
    /// </summary>
    internal class FetchDistributionSize : ISubScribe<GlobalDistributionBindSet>
    {
        IFetchDistributionSize _Itf;
        Object _SystemReferenceSubscription;

        public void Init(IFetchDistributionSize itf)
        {
            _Itf = itf;
            if (cynotor.InitParameters.ConnectToManagementService)
            {
                cynotor.ng.configurationV2.subscribe.Start<GlobalDistributionBindSet>(this, null, out _SystemReferenceSubscription, out IEnumerable<GlobalDistributionBindSet> bindsets, EConfigLocation.APPLICATIONS_SYSTEM, "distribution");
                foreach (GlobalDistributionBindSet bindset in bindsets)
                {
					// Initial size values are replayed on pool threads under the shared lock, just
					// like the machine distribution in FetchDistribution.Init.
					cynotor.ng.threadpool.StartThread("global config", delegate {
                        lock (cynotor.ng.synchronization)
                        {
                            _Itf.NewDistributionSize(bindset.DistributionSize);
                        }
                    });
                }
            }
        }


        public void Exit()
        {
            if (_SystemReferenceSubscription != null)
            {
				cynotor.ng.configurationV2.subscribe.Cancel(ref _SystemReferenceSubscription);
            }
        }

        void ISubScribe<GlobalDistributionBindSet>.ISubScribe_New(Object systemReferenceSubScribe, Object clientReference, EConfigLocation location, String key, GlobalDistributionBindSet newConfig)
        {
            if (_Itf != null)
            {
                _Itf.NewDistributionSize(newConfig.DistributionSize);
            }
        }

        void ISubScribe<GlobalDistributionBindSet>.ISubScribe_Changed(Object systemReferenceSubScribe, Object clientReference, EConfigLocation location, String key, GlobalDistributionBindSet oldConfig, GlobalDistributionBindSet newConfig)
        {
            if (_Itf != null)
            {
                _Itf.NewDistributionSize(newConfig.DistributionSize);
            }
        }

        void ISubScribe<GlobalDistributionBindSet>.ISubScribe_Deleted(Object systemReferenceSubScribe, Object clientReference, EConfigLocation location, String key, GlobalDistributionBindSet deletedConfig)
        {
            if (_Itf != null)
            {
                // Deletion falls back to a size of 1, the attribute default, so this path never
                // passes 0 as a size.
                _Itf.NewDistributionSize(1);
            }
        }
    }

    internal class GlobalDistributionBindSet
    {
        public String ApplicationName
        {
            get { return cynotor.ng.ApplicationName; }
        }

        /// <summary>
        /// Note that the config value name here is "distributionsize", while the subscription key
        /// is "distribution".
        /// </summary>
        [ConfigNameValueAttribute("distributionsize", DefaultValue = "1")]
        public Int32 DistributionSize { get; private set; }

        public override string ToString()
        {
            return String.Format("GlobalDistributionBindSet AppName{{{0}}} DistributionSize{{{1}}}", ApplicationName, DistributionSize);
        }
    }
}
