/*
 * Keeps a machine-level and an application-level distribution size and reports the size in effect
 * to an IFetchDistributionSize receiver. Init stores the receiver, starts one subscription per
 * level on the "distribution" key and reads the current entries of each. A machine entry above 0
 * wins over the global one, and that first report is posted to a pool thread under the shared
 * synchronization lock. Later New, Changed and Deleted callbacks update the two fields and call
 * NewDistributionSize directly. While the machine size is 1 or more, global New and Changed events
 * only store the value. Exit cancels both subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.ConfigurationV2;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.ThreadPool;

namespace Cynotor.Ng.PortalV2.Private
{
    class FetchDistributionSize : ISubScribe<GlobalDistributionBindSet>,
                                 ISubScribe<MachineDistributionBindSet>
    {
        /// <summary>
        /// Receiver of every size report. It is assigned in Init before either subscription is
        /// started, so the callbacks below can use it.
        /// </summary>
        private IFetchDistributionSize                              _Itf;
        /// <summary>
        /// Handle for the machine subscription, filled through the out parameter of Start and
        /// released by Exit through Cancel with ref.
        /// </summary>
        private object                                              _SystemRefSubscription;
        /// <summary>
        /// Handle for the application subscription, released by Exit in the same way.
        /// </summary>
        private object                                              _SystemRefGlobalSubscription;

        /// <summary>
        /// Starts at 1, and the setter never stores less than 1, so a configured 0 or -3 is held as
        /// 1.
        /// </summary>
        private int                                                 _globalDistributionSize = 1;
        /// <summary>
        /// Starts at 0, and the setter turns negatives into 0. A value of 0 means no machine size
        /// is in effect, and the global handlers check for 1 or more.
        /// </summary>
        private int                                                 _localDistributionSize;

        private int                                                 globalDistributionSize
        {
            get {return _globalDistributionSize;}
            set {_globalDistributionSize = (value < 1 ? 1 : value);}
        }
        private int                                                 localDistributionSize
        {
            get {return _localDistributionSize;}
            set {_localDistributionSize = (value < 0 ? 0 : value);}
        }

        public FetchDistributionSize()
        {
        }

        /// <summary>
        /// Passed as the first argument of each Start call in Init.
        /// </summary>
        private enum DistributionType
        {
            Unknown,
            Local,
            Global
        };

        public void Init(IFetchDistributionSize itf)
        {
            _Itf = itf;
            IEnumerable<MachineDistributionBindSet> localList;
            // Machine-level subscription: localList receives the entries present when it starts,
            // and later edits arrive through the MachineDistributionBindSet handlers.
            this.Start<MachineDistributionBindSet>(DistributionType.Local,out _SystemRefSubscription,out localList,EConfigLocation.MACHINE_SYSTEM,"distribution");
            IEnumerable<GlobalDistributionBindSet> globalList;
            this.Start<GlobalDistributionBindSet>(DistributionType.Global,out _SystemRefGlobalSubscription,out globalList,EConfigLocation.APPLICATIONS_SYSTEM,"distribution");

            bool haveLocalDistribution;

            // The machine level counts only if some entry has a size above 0. A single entry with
            // size 0 sends Init down the global path.
            haveLocalDistribution = localList.Count(lc => lc.DistributionSize > 0) > 0;
            cynotor.ng.logtrace.FwTrace(Activity.Portal, "Using {0} distribution", haveLocalDistribution ? "local" : "global");
            if (haveLocalDistribution)
            {
                // Only the first entry is used, because the loop breaks after it.
                foreach (MachineDistributionBindSet MachineSet in localList)
                {
                    localDistributionSize = MachineSet.DistributionSize;
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "Received local  distribution size: {0}", MachineSet.DistributionSize);
                    // The report runs on a pool thread under the shared lock, so Init does not
                    // wait for it. The lambda reads the field when it runs, not when it is queued.
                    cynotor.ng.threadpool.StartThread("distributionsize found", () =>
                                                                     {
                                                                         lock (cynotor.ng.synchronization)
                                                                         {
                                                                             using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
                                                                             {
                                                                                 itf.NewDistributionSize(localDistributionSize);
                                                                             }
                                                                         }
                                                                     }
                                          );
                    break;
                }
            }
            // This loop runs even when the machine size was chosen, so the first global value is
            // still stored (clamped to at least 1) for the later handlers. It then returns without
            // reporting.
            foreach (GlobalDistributionBindSet GlobalSet in globalList)
            {
                globalDistributionSize = GlobalSet.DistributionSize;
                cynotor.ng.logtrace.FwTrace(Activity.Portal, "Received global distribution size: {0}", GlobalSet.DistributionSize);
                if (haveLocalDistribution)
                {
                    return;
                }
                // No machine size is in effect, so the first global entry is reported. If
                // globalList is empty, Init reports nothing and the field stays at 1.
                cynotor.ng.threadpool.StartThread("distributionsize found", () =>
                {
                    lock (cynotor.ng.synchronization)
                    {
                        using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
                        {
                            itf.NewDistributionSize(globalDistributionSize);
                        }
                    }
                });
                return;
            }
        }

        /// <summary>
        /// Ends both subscriptions set up by Init.
        /// </summary>
        public void Exit()
        {
            cynotor.ng.configurationV2.subscribe.Cancel(ref _SystemRefSubscription);
            cynotor.ng.configurationV2.subscribe.Cancel(ref _SystemRefGlobalSubscription);
        }

#region Subscription

        #region GlobalDistributionChanged

        /// <summary>
        /// With a machine size of 1 or more, the new global value is only stored. Otherwise it is
        /// reported only when it differs from the stored one. Example: local 0, stored 1, new 4
        /// gives a report of 4. A new value of 0 also differs from 1, so 1 is stored and reported.
        /// </summary>
        void ISubScribe<GlobalDistributionBindSet>.ISubScribe_New(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, GlobalDistributionBindSet newConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "Local  distribution size  ", localDistributionSize);
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "Global distribution size  ", newConfig.DistributionSize);
                if (localDistributionSize >= 1)
                {
                    globalDistributionSize = newConfig.DistributionSize;
                }
                else
                {
                    if (newConfig.DistributionSize != globalDistributionSize)
                    {
                        globalDistributionSize = newConfig.DistributionSize;
                        _Itf.NewDistributionSize(globalDistributionSize);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike New, a change is stored unconditionally and reported even when the value is the
        /// same as before, unless the machine size is 1 or more.
        /// </summary>
        void ISubScribe<GlobalDistributionBindSet>.ISubScribe_Changed(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, GlobalDistributionBindSet oldConfig, GlobalDistributionBindSet newConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "Local  distribution size  ", localDistributionSize);
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "Global distribution size  ", newConfig.DistributionSize);
                globalDistributionSize = newConfig.DistributionSize;
                if (localDistributionSize >= 1)
                {
                    return;
                }
                // A global size of 0 is reported as 1, the same floor the setter applies.
                if (newConfig.DistributionSize == 0)
                {
                    _Itf.NewDistributionSize(1);
                }
                else
                {
                    _Itf.NewDistributionSize(globalDistributionSize);
                }
            }
        }

        /// <summary>
        /// Removing the global entry resets the stored value to 1.
        /// </summary>
        void ISubScribe<GlobalDistributionBindSet>.ISubScribe_Deleted(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, GlobalDistributionBindSet deletedConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "Local  distribution size  ", localDistributionSize);
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "Global distribution size  ", deletedConfig.DistributionSize);
                globalDistributionSize = 1;
                // The machine size is reported only when it is above 1. With a local value of 0 or
                // 1 the result is 1 either way.
                if (localDistributionSize > 1)
                {
                    _Itf.NewDistributionSize(localDistributionSize);
                }
                else
                {
                    _Itf.NewDistributionSize(1);
                }
            }
        }
        #endregion

        #region MachineDistributionChanged

        /// <summary>
        /// A new machine entry is reported only when its value differs from the stored one.
        /// Example: stored 0, new 3 gives a report of 3. A new entry of 0 against a stored 0
        /// reports nothing.
        /// </summary>
        void ISubScribe<MachineDistributionBindSet>.ISubScribe_New(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, MachineDistributionBindSet newConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "Local  distribution size  ", newConfig.DistributionSize);
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "Global distribution size  ", globalDistributionSize);
                if (newConfig.DistributionSize != localDistributionSize)
                {
                    localDistributionSize = newConfig.DistributionSize;
                    _Itf.NewDistributionSize(localDistributionSize);
                }
            }
        }

        /// <summary>
        /// The new machine value is always stored, and every change produces a report.
        /// </summary>
        void ISubScribe<MachineDistributionBindSet>.ISubScribe_Changed(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, MachineDistributionBindSet oldConfig, MachineDistributionBindSet newConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "Local  distribution size  ", newConfig.DistributionSize);
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "Global distribution size  ", globalDistributionSize);
                localDistributionSize = newConfig.DistributionSize;
                // A size of 0 hands control back to the global value. Example: old 4, new 0,
                // global 2 gives a report of 2.
                if (newConfig.DistributionSize == 0 && globalDistributionSize > 0)
                {
                    _Itf.NewDistributionSize(globalDistributionSize);
                }
                else if (newConfig.DistributionSize == 0 && oldConfig.DistributionSize != 0)
                {
                    _Itf.NewDistributionSize(1);
                }
                else
                {
                    // Any nonzero size is reported as stored, for example new 6 gives a report of
                    // 6.
                    _Itf.NewDistributionSize(localDistributionSize);
                }
            }
        }

        void ISubScribe<MachineDistributionBindSet>.ISubScribe_Deleted(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, MachineDistributionBindSet deletedConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "Local  distribution size  ", deletedConfig.DistributionSize);
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "Global distribution size  ", globalDistributionSize);
                // After removal, no machine size is in effect (0), so later global changes apply.
                localDistributionSize = 0;
                // With no machine size left, the global value is reported, and 1 is used when it
                // is not above 0.
                if (globalDistributionSize > 0)
                {
                    _Itf.NewDistributionSize(globalDistributionSize);
                }
                else
                {
                    _Itf.NewDistributionSize(1);
                }
            }
        }
        #endregion
#endregion
    }
}
