/*
 * Tracks, per portal, groups of remote instances called distributions, and exposes a public facade
 * over opaque session and portal references, a blocking request helper and session statistics. A
 * Distribution keeps its instances sorted and counts the up instances that share the top priority.
 * It turns instance up and down events into distribution-level transitions, which it reports to
 * its Portal and to SignalingImplementation. FetchDistributionNumber passes distribution and
 * priority values from machine configuration to an IFetchDistribution, at start and on each later
 * change. SyncSession starts a session whose callbacks go to a RequestInfo and blocks on that
 * object's event until a stop or failure callback sets it; Stats and TPortalStats sum per-portal
 * counters and derive per-second rates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;
using System.Management.Instrumentation;
using System.Threading;
using Cynotor.Ng;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.PortalV2._Private;
using Cynotor.Ng.PortalV2.Stats;
using System.Collections;
using System.Net.Sockets;
using Cynotor.Ng.ConfigurationV2;
using Cynotor.Ng.ConfigurationV2.Private;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.ThreadPool;

namespace Cynotor.Ng.PortalV2
{
    #region TStatsDistribution

    /// <summary>
    /// Snapshot of distribution and instance counts; the setters are internal, so only this
    /// assembly fills the values in.
    /// </summary>
    public struct TStatsDistributionInfo
    {
        public uint uiTotalDistributions { get; internal set; }
        public uint uiDistributionsThatAreAcceptingSessions { get; internal set; }
        public uint uiTotalInstances { get; internal set; }
        public uint uiInstancesThatAreAcceptingSessions { get; internal set; }
    }

    #endregion
}

namespace Cynotor.Ng.PortalV2.Private
{
    #region Distribution

    /// <summary>
    /// One distribution number within a Portal, holding the instances identified as belonging to
    /// it. Its remote state flips only when the aggregate of the instance states changes, so Portal
    /// and SignalingImplementation hear of each transition once.
    /// </summary>
    internal class Distribution
    {
        public int m_iDistributionNumber { get; private set; }
        /// <summary>
        /// Number of up instances whose priority equals that of the first up instance in sorted
        /// order; SortInstanceList recomputes it and GetInstance uses it as the round-robin range.
        /// </summary>
        public int m_iUpInstanceCountWithHighestPriority { get; private set; }
        public List<Instance> m_lstSortedInstances { get; private set; }
        public Portal m_Portal { get; private set; }

        public EState m_eRemoteState { get; set; }

        /// <summary>
        /// Counter that only increases; its value modulo the up count picks the next instance, so
        /// successive GetInstance calls rotate through the top-priority instances.
        /// </summary>
        private UInt32 m_iRoundRobinInstanceSelector { get; set; }

        public DateTime m_dtCreationTime { get; private set; }

        public Distribution(Portal Portal, int iDistributionNumber)
        {
            // Starting at eDown means the first OnInstanceIsUp always produces an up transition.
            m_eRemoteState = EState.eDown;
            m_iRoundRobinInstanceSelector = 0;
            m_dtCreationTime = DateTime.Now;
            m_Portal = Portal;
            m_lstSortedInstances = new List<Instance>();
            m_iDistributionNumber = iDistributionNumber;
        }

        /// <summary>
        /// Detaches every instance and hands it back to the portal's unidentified list, with its
        /// identified flag cleared and its distribution reference removed, leaving this
        /// distribution empty. m_eRemoteState is not changed here.
        /// </summary>
        public void CleanUp()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "m_iDistributionNumber", m_iDistributionNumber);
                cynotor.ng.logtrace.FwTrace(Activity.Portal, "All instances will be moved to the unidentified list");

                // Taking the first element on each pass and removing it avoids changing the list
                // while enumerating it.
                while (m_lstSortedInstances.Count > 0)
                {
                    Instance pInstance = m_lstSortedInstances.First();
                    m_lstSortedInstances.Remove(pInstance);
                    pInstance.m_bIdentified = false;
                    pInstance.m_Distribution = null;
                    m_Portal.m_lstUnidentifiedInstances.Add(pInstance);
                }
            }
        }

        /// <summary>
        /// Forwards to each instance in the current sorted order; the distribution's own state does
        /// not change.
        /// </summary>
        public void StartAcceptingSessions()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "m_iDistributionNumber", m_iDistributionNumber);

                for (int i = 0; i < m_lstSortedInstances.Count; i++)
                {
                    m_lstSortedInstances[i].StartAcceptingSessions();
                }
            }
        }

        /// <summary>
        /// Forwards to each instance in the current sorted order; the distribution's own state does
        /// not change.
        /// </summary>
        public void StopAcceptingSessions()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "m_iDistributionNumber", m_iDistributionNumber);

                for (int i = 0; i < m_lstSortedInstances.Count; i++)
                {
                    m_lstSortedInstances[i].StopAcceptingSessions();
                }
            }
        }

        /// <summary>
        /// Adds the instance only once. A duplicate notification leaves the list as it is but still
        /// re-sorts, so the up count reflects any change in that instance's state or priority.
        /// </summary>
        public void OnInstanceIdentified(Instance pInstance)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "m_iDistributionNumber", m_iDistributionNumber);

                if (!m_lstSortedInstances.Contains(pInstance))
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "Instance is not in the distribution list. Add it.");
                    m_lstSortedInstances.Add(pInstance);
                }
                else
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "Instance is already in the distribution list. Do nothing.");
                }

                SortInstanceList();
            }
        }

        /// <summary>
        /// Re-sorting comes first, so the round-robin count is current before the distribution is
        /// announced as up. The transition fires only when the previous state was not eUp, so up
        /// notifications from several instances produce a single DistributionUp.
        /// </summary>
        public void OnInstanceIsUp()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "m_iDistributionNumber", m_iDistributionNumber);

                SortInstanceList();

                if (m_eRemoteState != EState.eUp)
                {
                    m_eRemoteState = EState.eUp;
                    m_Portal.OnDistributionIsUp();
                    SignalingImplementation.Instance.DistributionUp(m_Portal, m_iDistributionNumber);
                }
            }
        }

        /// <summary>
        /// Re-sorts in every case. The distribution goes down only when no listed instance remains
        /// up: while any is up the method returns early, and when the state is already eDown
        /// nothing more happens.
        /// </summary>
        public void OnInstanceIsDown()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "m_iDistributionNumber", m_iDistributionNumber);

                SortInstanceList();

                if (m_eRemoteState != EState.eDown)
                {
                    for (int i = 0; i < m_lstSortedInstances.Count; i++)
                    {
                        if (m_lstSortedInstances[i].RemoteState == EState.eUp)
                        {
                            return; //there are still instances that are up
                        }
                    }

                    m_eRemoteState = EState.eDown;

                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "All instances are down");
                    m_Portal.OnDistributionIsDown();
                    SignalingImplementation.Instance.DistributionDown(m_Portal, m_iDistributionNumber);
                }
            }
        }

        /// <summary>
        /// Removes the instance and re-sorts; if the instance was not in the list, the guard mails
        /// the programmer instead. The instance is cleaned up in both cases, and m_eRemoteState is
        /// left as it was.
        /// </summary>
        public void OnInstanceDisconnected(Instance pInstance)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "m_iDistributionNumber", m_iDistributionNumber);

                if (!m_lstSortedInstances.Remove(pInstance))
                {
                    cynotor.ng.guard.SendMailToProgrammer("An instance in the distribution could not be removed... warn AlexM");
                }
                else
                {
                    SortInstanceList();
                }

                pInstance.CleanUp();
            }
        }

        /// <summary>
        /// Round robin over the first m_iUpInstanceCountWithHighestPriority entries of the sorted
        /// list; at most that many entries are tried before null is returned. Example: with a count
        /// of 3 and a selector of 7, the first attempt uses index 7 % 3 = 1 and leaves the selector
        /// at 8, so the next call starts at index 2. When bMustBeUp is false, any entry that has a
        /// connection is returned, whatever its remote state.
        /// </summary>
        public Instance GetInstance(bool bMustBeUp)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "m_iDistributionNumber", m_iDistributionNumber);

                // When the count is 0 the body never runs, which also keeps the modulo below from
                // dividing by zero.
                for (int i = 0; i < m_iUpInstanceCountWithHighestPriority; i++)
                {
                    Instance pInstance = m_lstSortedInstances[(int)(m_iRoundRobinInstanceSelector++ % m_iUpInstanceCountWithHighestPriority)];

                    // Entries without a connection are skipped, but they have already used up a
                    // selector step, as do entries skipped for not being up.
                    if (pInstance._Connection == null)
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "The connection reference is NULL, probably calling StartSession from ISessionFailed");
                        continue;
                    }

                    if (bMustBeUp)
                    {
                        if (pInstance.RemoteState == EState.eUp)
                        {
                            return pInstance;
                        }
                        continue;
                    }

                    return pInstance;
                }

                return null;
            }
        }

        /// <summary>
        /// Linear search for the instance whose RemoteInstanceSpecifier equals specifier. A match
        /// is returned only if its remote state is eUp; otherwise the search goes on, and null
        /// comes back when nothing qualifies. Priority and the round-robin selector play no part
        /// here.
        /// </summary>
        public Instance GetInstanceThatIsAcceptingSessions(string specifier)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "m_iDistributionNumber", m_iDistributionNumber);

                foreach (Instance pInstance in m_lstSortedInstances)
                {
                    if (pInstance.RemoteInstanceSpecifier == specifier)
                    {
                        if (pInstance.RemoteState == EState.eUp)
                            return pInstance;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Sorts with Instance's own comparison, then recounts the top-priority up instances.
        /// Example: for a sorted list of two up instances with priority 5, then one up instance
        /// with priority 3, then one down instance, iMaxPriority becomes 5 and the count becomes 2.
        /// GetInstance reads the first count positions, so this count has meaning only together
        /// with the order that Instance's comparison produces.
        /// </summary>
        private void SortInstanceList()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                Int32 iMaxPriority = 0;
                m_iUpInstanceCountWithHighestPriority = 0;

                //sort the list, but don't remove down instances, that would definitely mess up the instance connect/disconnect logic as it is implemented
                m_lstSortedInstances.Sort();

                // Cleared once the first up instance has fixed iMaxPriority; after that, each up
                // instance with the same priority adds one to the count and all others are
                // ignored.
                Boolean bFoundFirst = true;
                int count = 0;
                foreach (Instance pInstance in m_lstSortedInstances)
                {
                    count++;
                    if (pInstance.RemoteState == EState.eUp)
                    {
                        if (bFoundFirst)
                        {
                            iMaxPriority = pInstance.m_iRemotePriority;
                            m_iUpInstanceCountWithHighestPriority = 1;
                            bFoundFirst = false;
                            continue;
                        }

                        if (iMaxPriority == pInstance.m_iRemotePriority)
                        {
                            m_iUpInstanceCountWithHighestPriority++;
                        }
                    }
                }

                if (m_iUpInstanceCountWithHighestPriority == 0)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "Found no instances that are up");
                }
                else
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "Found {0} instance(s) with priority {1} that is/are up", m_iUpInstanceCountWithHighestPriority, iMaxPriority);
                }
            }
        }
    }

    #endregion

    #region MachineDistributionBindSet

    /// <summary>
    /// Values read from the machine system configuration under the "distribution" key, each
    /// defaulting to 0 when absent. FetchDistributionNumber forwards only Distribution and
    /// Priority.
    /// </summary>
    internal class MachineDistributionBindSet
    {
        [ConfigNameValue("distribution", DefaultValue = "0")]
        public int Distribution { get; private set; }

        [ConfigNameValue("priority", DefaultValue = "0")]
        public int Priority { get; private set; }

        [ConfigNameValue("distributionsize", DefaultValue = "0")]
        public int DistributionSize { get; private set; }

        public override string ToString()
        {
            return String.Format("MachineDistributionBindSet AppName{{{0}}} Distribution{{{1}}} Priority{{{2}}}", cynotor.ng.ApplicationName, Distribution, Priority);
        }
    }

    #endregion

    #region FetchDistributionNumber

    /// <summary>
    /// Connects the configuration subscription to an IFetchDistribution. Entries that already exist
    /// are delivered once each during Init, and later additions, changes and deletions are
    /// forwarded as NewDistribution calls. Exit cancels the subscription.
    /// </summary>
    internal class FetchDistributionNumber : ISubScribe<MachineDistributionBindSet>
    {
        private IFetchDistribution _Itf;
        private Object _SystemRefSubscription;

        public void Init(IFetchDistribution itf)
        {
            // Stored before the subscription starts, so the callbacks below, which use this field,
            // find it set.
            this._Itf = itf;
            IEnumerable<MachineDistributionBindSet> lstSets;
            // Subscribes and also returns the entries already present, which the loop then
            // delivers.
            cynotor.ng.configurationV2.subscribe.Start<MachineDistributionBindSet>(this, null, out _SystemRefSubscription, out lstSets, EConfigLocation.MACHINE_SYSTEM, "distribution");

            foreach (MachineDistributionBindSet bindSet in lstSets)
            {
                // Each initial entry is delivered on its own pool thread while that thread holds
                // cynotor.ng.synchronization, so the calls run after Init hands them off and never
                // overlap other code holding that lock. Their order relative to each other is not
                // fixed.
                cynotor.ng.threadpool.StartThread("distribution found", () =>
                {
                    lock (cynotor.ng.synchronization)
                    {
                        using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
                        {
                            itf.NewDistribution(bindSet.Distribution, bindSet.Priority);
                        }
                    }
                });
            }
        }

        public void Exit()
        {
            cynotor.ng.configurationV2.subscribe.Cancel(ref _SystemRefSubscription);
        }

        /// <summary>
        /// Unlike the initial entries, this callback calls NewDistribution directly on the calling
        /// thread and takes no lock here.
        /// </summary>
        void ISubScribe<MachineDistributionBindSet>.ISubScribe_New(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, MachineDistributionBindSet newConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                _Itf.NewDistribution(newConfig.Distribution, newConfig.Priority);
            }
        }

        /// <summary>
        /// A changed entry is treated like a new one: only the new values are forwarded and the old
        /// ones are ignored.
        /// </summary>
        void ISubScribe<MachineDistributionBindSet>.ISubScribe_Changed(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, MachineDistributionBindSet oldConfig, MachineDistributionBindSet newConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                _Itf.NewDistribution(newConfig.Distribution, newConfig.Priority);
            }
        }

        /// <summary>
        /// A deleted entry resets to distribution 0 and priority 0, the same values the bind set's
        /// defaults give.
        /// </summary>
        void ISubScribe<MachineDistributionBindSet>.ISubScribe_Deleted(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, MachineDistributionBindSet deletedConfig)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                _Itf.NewDistribution(0, 0);
            }
        }  
    }

    #endregion

    #region Global distribution

    /// <summary>
    /// Global setting whose size defaults to 1, where the machine-level bind set defaults to 0.
    /// </summary>
    internal class GlobalDistributionBindSet
    {
        [ConfigNameValue("distributionsize", DefaultValue = "1")]
        public int DistributionSize { get; private set; }

        public override string ToString()
        {
            return String.Format("GlobalDistributionBindSet AppName{{{0}}} DistributionSize{{{1}}}", cynotor.ng.ApplicationName, DistributionSize);
        }
    }

    #endregion
}

namespace Cynotor.Ng.PortalV2
{
    /// <summary>
    /// Public singleton facade over the opaque session references that the portal hands out. Each
    /// member casts the reference to Private.Session and forwards to it; a reference of any other
    /// type is ignored, or gives false or Unknown for queries. The ref overloads forward first and
    /// then clear the caller's variable.
    /// </summary>
    public class Session
    {
        internal static Session Instance { get { return _instance; } }
        private static readonly Session _instance = new Session();
        private Session() { }

        public void Cancel(Object SystemReferenceSession)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                // GetHashCode is called on the reference before any check, so a null reference
                // throws here; only the Stop overload that takes a CMessage tests for null first.
                cynotor.ng.logtrace.FwTrace(Activity.Portal, "SystemReferenceSession = {0}", SystemReferenceSession.GetHashCode());
                Private.Session pSession = SystemReferenceSession as Private.Session;
                if (pSession != null)
                {
                    pSession.Cancel();
                }
            }
        }

        /// <summary>
        /// Forwarding before clearing means the cancel still receives the reference; the caller's
        /// variable is cleared even when the reference was not a session.
        /// </summary>
        public void Cancel(ref Object SystemReferenceSession)
        {
            Cancel(SystemReferenceSession);
            SystemReferenceSession = null;
        }

        /// <summary>
        /// The text goes through String.Format whenever args is non-null. Because args is a params
        /// array, a call with no extra arguments passes an empty array, so braces in sError must
        /// still be valid format syntax. Example: Fail(r, "code {0}", 42) reports "code 42".
        /// </summary>
        public void Fail(Object SystemReferenceSession, String sError, params Object[] args)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTrace(Activity.Portal, "SystemReferenceSession = {0}", SystemReferenceSession.GetHashCode());
                String sErrorString = args != null ? String.Format(sError, args) : sError;
                cynotor.ng.logtrace.FwTrace(Activity.Portal, "Error                  = {0}", sErrorString);
                Private.Session pSession = SystemReferenceSession as Private.Session;
                if (pSession != null)
                {
                    pSession.Fail(sErrorString);
                }
            }
        }

        public void Fail(ref Object SystemReferenceSession, String sError, params Object[] args)
        {
            Fail(SystemReferenceSession, sError, args);
            SystemReferenceSession = null;
        }

        public void Message(Object SystemReferenceSession, CBinaryField Message)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTrace(Activity.Portal, "SystemReferenceSession = {0}", SystemReferenceSession.GetHashCode());
                Private.Session pSession = SystemReferenceSession as Private.Session;
                if (pSession != null)
                {
                    pSession.Message(Message);
                }
            }
        }

        /// <summary>
        /// Traces the message text unless DontTraceMessage is set, then hands the message to the
        /// session as a CBinaryField.
        /// </summary>
        public void Message(Object SystemReferenceSession, CMessage Message, Boolean DontTraceMessage = false)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTrace(Activity.Portal, "SystemReferenceSession = {0}", SystemReferenceSession.GetHashCode());
                if (Message != null && !DontTraceMessage)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "Message                = {0}", Message.ToString());
                }
                Private.Session pSession = SystemReferenceSession as Private.Session;
                if (pSession != null)
                {
                    pSession.Message((CBinaryField)Message);
                }
            }
        }

        public void Stop(Object SystemReferenceSession, CBinaryField Message)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTrace(Activity.Portal, "SystemReferenceSession = {0}", SystemReferenceSession.GetHashCode());
                Private.Session pSession = SystemReferenceSession as Private.Session;
                if (pSession != null)
                {
                    pSession.Stop(Message);
                }
            }
        }

        public void Stop(ref Object SystemReferenceSession, CBinaryField Message)
        {
            Stop(SystemReferenceSession, Message);
            SystemReferenceSession = null;
        }

        /// <summary>
        /// Unlike the other overloads in this class, this one checks for null: a null reference is
        /// only traced, and nothing is forwarded.
        /// </summary>
        public void Stop(Object SystemReferenceSession, CMessage Message = null, Boolean DontTraceMessage = false)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                if (SystemReferenceSession != null)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "SystemReferenceSession = {0}", SystemReferenceSession.GetHashCode());
                    if (Message != null && !DontTraceMessage)
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "Message                = {0}", Message.ToString());
                    }

                    Private.Session pSession = SystemReferenceSession as Private.Session;
                    if (pSession != null)
                    {
                        pSession.Stop((CBinaryField)Message);
                    }
                }
                else
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "SystemReferenceSession = null");
                }
            }
        }

        public void Stop(ref Object SystemReferenceSession, CMessage Message = null, Boolean DontTraceMessage = false)
        {
            Stop(SystemReferenceSession, Message, DontTraceMessage);
            SystemReferenceSession = null;
        }

        /// <summary>
        /// Stores itf as the session's callback interface. The cast result is used directly, so a
        /// reference that is not a Private.Session raises a NullReferenceException.
        /// </summary>
        public void SetInterface(Object SystemReferenceSession, ISession itf)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
            {
                (SystemReferenceSession as Private.Session).m_pISession = itf;
            }
        }

        /// <summary>
        /// Succeeds only when the reference is a session already bound to an instance; otherwise
        /// every out value is null or 0 and false is returned.
        /// </summary>
        public Boolean GetRemoteInformation(Object SystemReferenceSession, out String sComputerName, out String sApplication, out String sInstance, out String version, out String ipAddress, out Int32 portnr)
        {
            Private.Session pSession = SystemReferenceSession as Private.Session;
            if ((pSession != null) && (pSession.m_pInstance != null))
            {
                sComputerName = pSession.m_pInstance.RemoteComputerName;
                sApplication = pSession.m_pInstance.RemoteApplicationName;
                sInstance = pSession.m_pInstance.RemoteInstance;
                version = pSession.m_pInstance.RemoteVersion;
                ipAddress = pSession.m_pInstance.RemoteIpAddress;
                portnr = pSession.m_pInstance.RemotePort;
                return true;
            }

            sComputerName = null;
            sApplication = null;
            sInstance = null;
            version = null;
            ipAddress = null;
            portnr = 0;
            return false;
        }

        /// <summary>
        /// Convenience overload that discards the version, IP address and port.
        /// </summary>
        public Boolean GetRemoteInformation(Object SystemReferenceSession, out String sComputerName, out String sApplication, out String sInstance)
        {
            string version, ipAddress;
            int port;
            return GetRemoteInformation(SystemReferenceSession, out sComputerName, out sApplication, out sInstance, out version, out ipAddress, out port);
        }

        public Boolean GetRemoteComputerName(Object SystemReferenceSession, out String sComputerName)
        {
            Private.Session pSession = SystemReferenceSession as Private.Session;
            if ((pSession != null) && (pSession.m_pInstance != null))
            {
                sComputerName = pSession.m_pInstance.RemoteComputerName;
                return true;
            }

            sComputerName = null;
            return false;
        }

        /// <summary>
        /// An invalid reference sends a mail to the programmer and returns MessageTypeEnum.Unknown
        /// instead of throwing; the trace scope is entered only on that path.
        /// </summary>
        public MessageTypeEnum GetMessageType(Object systemReference)
        {
            Private.Session session = systemReference as Private.Session;
            if (session == null)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
                {
                    cynotor.ng.guard.SendMailToProgrammer("The messagetype of an invalid session was queried, defaulting to {0}", MessageTypeEnum.Unknown);
                }
                return MessageTypeEnum.Unknown;
            }

            return session.m_eMessageType;
        }
    }

    /// <summary>
    /// Blocking versions of StartSession. Each returns true only if the session started and its
    /// stop callback decoded a reply into the same message object that was sent. The overloads
    /// differ only in how the target is given: a distribution specifier, no target argument, or an
    /// instance specifier.
    /// </summary>
    public static class SyncSession
    {
        public static Boolean Run(Object SystemReferencePortal, String sDistributionSpecifier, EDistributionSpecifier eDistributionSpecifier, CMessage message)
        {
            RequestInfo pRequestInfo = null;
            // The lock covers creating the RequestInfo and starting the session. If StartSession
            // returns false, there is no wait and the method returns false.
            using (Synchronization.Lock())
            {
                using (CLogTrace.FwFunctionEntry(Activity.Portal, null))
                {
                    pRequestInfo = new RequestInfo { _Message = message };
                    Object dummy;
                    if (cynotor.ng.portalV2.StartSession(SystemReferencePortal, sDistributionSpecifier, eDistributionSpecifier, message, pRequestInfo, null, out dummy))
                    {
                        // The event is waited on inside a Synchronization.Unlock scope, not
                        // directly under the lock taken above. WaitOne has no timeout, so the call
                        // blocks until a RequestInfo callback sets the event.
                        using (Synchronization.Unlock())
                        {
                            pRequestInfo._WaitForAnswerEvent.WaitOne();
                            return pRequestInfo._Success;
                        }
                    }
                    return false;
                }
            }
        }

        public static Boolean Run(Object SystemReferencePortal, CMessage message)
        {
            RequestInfo pRequestInfo = null;
            using (Synchronization.Lock())
            {
                using (CLogTrace.FwFunctionEntry(Activity.Portal, null))
                {
                    pRequestInfo = new RequestInfo { _Message = message };
                    Object dummy;
                    if (cynotor.ng.portalV2.StartSession(SystemReferencePortal, message, pRequestInfo, null, out dummy))
                    {
                        using (Synchronization.Unlock())
                        {
                            pRequestInfo._WaitForAnswerEvent.WaitOne();
                            return pRequestInfo._Success;
                        }
                    }
                    return false;
                }
            }
        }

        public static Boolean Run(Object SystemReferencePortal, string instanceSpecifier, CMessage message)
        {
            RequestInfo pRequestInfo = null;
            using (Synchronization.Lock())
            {
                using (CLogTrace.FwFunctionEntry(Activity.Portal, null))
                {
                    pRequestInfo = new RequestInfo { _Message = message };
                    Object dummy;
                    if (cynotor.ng.portalV2.StartSession(SystemReferencePortal, instanceSpecifier, message, pRequestInfo, null, out dummy))
                    {
                        using (Synchronization.Unlock())
                        {
                            pRequestInfo._WaitForAnswerEvent.WaitOne();
                            return pRequestInfo._Success;
                        }
                    }
                    return false;
                }
            }
        }
    }
}

namespace Cynotor.Ng.PortalV2._Private
{
    #region RequestInfo

    /// <summary>
    /// ISession implementation used as a completion signal for SyncSession. Each callback that ends
    /// the session records the outcome and then sets the event; _Success becomes true only when a
    /// reply was decoded.
    /// </summary>
    internal class RequestInfo : ISession
    {
        internal CMessage _Message;
        internal Boolean _Success;
        internal String _ErrorDescription;
        /// <summary>
        /// Auto-reset: one Set releases the waiting caller and the event resets itself.
        /// </summary>
        internal System.Threading.AutoResetEvent _WaitForAnswerEvent = new AutoResetEvent(false);

        internal RequestInfo() { }
        /// <summary>
        /// Finalizer that releases the event's handle once the object is collected.
        /// </summary>
        ~RequestInfo()
        {
            _WaitForAnswerEvent.Close();
        }

        /// <summary>
        /// Failure leaves _Success false, so the waiting Run returns false; the error text is kept
        /// only in _ErrorDescription.
        /// </summary>
        void ISession.ISessionFailed(object SystemReference, object ClientReference, string sError)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, null))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "sError", sError);
                _ErrorDescription = sError;
                _WaitForAnswerEvent.Set();
            }
        }

        /// <summary>
        /// A null reply and a reply that fails to decode both leave _Success false and record a
        /// description; the event is set in every case.
        /// </summary>
        void ISession.ISessionStopped(object SystemReference, object ClientReference, CBinaryField Message)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, null))
            {
                if (Message != null)
                {
                    if (_Message.Decode(Message))
                    {
                        _Success = true;
                    }
                    else
                    {
                        _ErrorDescription = "Unable to decode message";
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "Unable to decode message");
                    }
                }
                else
                {
                    _ErrorDescription = "No message returned";
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "No message returned");
                }

                cynotor.ng.logtrace.FwTrace(Activity.Portal, "Signal the synchronous caller");
                _WaitForAnswerEvent.Set();
            }
        }

        /// <summary>
        /// This adapter accepts no intermediate messages; any that arrive throw an exception.
        /// </summary>
        void ISession.ISessionMessage(object SystemReference, object ClientReference, CBinaryField Message)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal, null))
            {
                throw new Exception("Should never happen.");
            }
        }
    }
    #endregion
}

namespace Cynotor.Ng.PortalV2.Stats
{
    /// <summary>
    /// Public singleton giving read access to portal statistics.
    /// </summary>
    public class Stats
    {
        internal static Stats Instance { get { return _instance; } }
        private static readonly Stats _instance = new Stats();
        private Stats() { }

        /// <summary>
        /// Copies the portal list into a new List, so later changes to m_lstPortals do not affect
        /// what the caller enumerates.
        /// </summary>
        public IEnumerable<Object> GetPortals()
        {
            return new List<Object>(cynotor.ng.portalV2.m_lstPortals);
        }

        /// <summary>
        /// Sums the counters of all portals into a fresh object, and the rates through
        /// SetPerSecond. The first rate read on tStats finds LastCalculation at DateTime.MinValue,
        /// so it recalculates to 0, since the elapsed time is enormous, and stamps the time.
        /// SetPerSecond then stores the sum and stamps again, so later reads within the same second
        /// return the running sum. Example: portals at 4 and 6 inbound per second give 0+4, then
        /// 4+6 = 10. Reading a portal's rate may also trigger that portal's own recalculation.
        /// </summary>
        public TPortalStats GetPortalStats()
        {
            TPortalStats tStats = new TPortalStats();
            foreach (Private.Portal pPortal in cynotor.ng.portalV2.m_lstPortals)
            {
                tStats.uiCurrentInboundSessionCount += pPortal.m_tStats.uiCurrentInboundSessionCount;
                tStats.uiCurrentOutboundSessionCount += pPortal.m_tStats.uiCurrentOutboundSessionCount;
                tStats.uiMaxInboundSessionCount += pPortal.m_tStats.uiMaxInboundSessionCount;
                tStats.uiMaxOutboundSessionCount += pPortal.m_tStats.uiMaxOutboundSessionCount;
                tStats.uiTotalInboundSessionCount += pPortal.m_tStats.uiTotalInboundSessionCount;
                tStats.uiTotalOutboundSessionCount += pPortal.m_tStats.uiTotalOutboundSessionCount;
                tStats.SetPerSecond(tStats.InboundPerSecond + pPortal.m_tStats.InboundPerSecond, tStats.OutboundPerSecond + pPortal.m_tStats.OutboundPerSecond);
            }
            return tStats;
        }

        /// <summary>
        /// Returns the portal's own stats object, not a copy, so later reads see its current
        /// values; a reference of any other type gets the shared Empty instance.
        /// </summary>
        public TPortalStats GetPortalStats(Object SystemReferencePortal)
        {
            Private.Portal pPortal = SystemReferencePortal as Private.Portal;
            if (pPortal != null)
            {
                return pPortal.m_tStats;
            }

            return TPortalStats.Empty;
        }
    }
}

namespace Cynotor.Ng.PortalV2.Stats
{
    /// <summary>
    /// Session counters for one portal, or the sum over all portals, with rates derived from the
    /// total counters.
    /// </summary>
    public class TPortalStats
    {
        public static TPortalStats Empty = new TPortalStats();
        internal TPortalStats() { }

        public UInt32 uiCurrentInboundSessionCount { get; internal set; }
        public UInt32 uiCurrentOutboundSessionCount { get; internal set; }
        public UInt32 uiMaxInboundSessionCount { get; internal set; }
        public UInt32 uiMaxOutboundSessionCount { get; internal set; }
        public UInt32 uiTotalInboundSessionCount { get; internal set; }
        public UInt32 uiTotalOutboundSessionCount { get; internal set; }
        
        /// <summary>
        /// Shared by both rate getters: whichever is read first after a second has passed
        /// recalculates both rates and moves the baseline to the current totals.
        /// </summary>
        private DateTime LastCalculation;
        private UInt32 LastInbound;
        private Int32 LastInboundPerSecond;
        private UInt32 LastOutbound;
        private Int32 LastOutboundPerSecond;
        
        /// <summary>
        /// The rate is the new sessions since the last calculation divided by the elapsed seconds,
        /// truncated to an integer. It is recalculated only when at least 1000 ms have passed;
        /// otherwise the cached value is returned. Example: a total rising from 200 to 350 over
        /// 1500 ms gives 150 / 1.5 = 100.
        /// </summary>
        public Int32 InboundPerSecond
        {
            get
            {
                DateTime now = DateTime.Now;
                TimeSpan diff = now - LastCalculation;
                if (diff.TotalMilliseconds >= 1000)
                {
                    LastInboundPerSecond = (Int32)((uiTotalInboundSessionCount - LastInbound) / (diff.TotalMilliseconds / 1000.0));
                    LastInbound = uiTotalInboundSessionCount;

                    LastOutboundPerSecond = (Int32)((uiTotalOutboundSessionCount - LastOutbound) / (diff.TotalMilliseconds / 1000.0));
                    LastOutbound = uiTotalOutboundSessionCount;

                    LastCalculation = now;
                }
                return LastInboundPerSecond;
            }
        }
        /// <summary>
        /// Same recalculation as InboundPerSecond, returning the outbound value; reading either
        /// property refreshes both rates.
        /// </summary>
        public Int32 OutboundPerSecond
        {
            get
            {
                DateTime now = DateTime.Now;
                TimeSpan diff = now - LastCalculation;
                if (diff.TotalMilliseconds >= 1000)
                {
                    LastInboundPerSecond = (Int32)((uiTotalInboundSessionCount - LastInbound) / (diff.TotalMilliseconds / 1000.0));
                    LastInbound = uiTotalInboundSessionCount;

                    LastOutboundPerSecond = (Int32)((uiTotalOutboundSessionCount - LastOutbound) / (diff.TotalMilliseconds / 1000.0));
                    LastOutbound = uiTotalOutboundSessionCount;

                    LastCalculation = now;
                }
                return LastOutboundPerSecond;
            }
        }

        /// <summary>
        /// Overwrites both cached rates and restarts the one-second window, so the getters return
        /// these values until a second has passed.
        /// </summary>
        internal void SetPerSecond(Int32 Inbound, Int32 Outbound)
        {
            LastInboundPerSecond = Inbound;
            LastOutboundPerSecond = Outbound;
            LastCalculation = DateTime.Now;
        }
    }
}
