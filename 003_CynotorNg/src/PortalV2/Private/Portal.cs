/*
 * Tracks the remote instances connected to one portal, groups them into numbered distributions,
 * and routes their decoded messages to the right instance or session. Connections arrive through
 * the configured-connection callbacks or through TCP clients and servers added by hand. Each
 * connection gets an Instance that waits in the unidentified list until an identification message
 * places it in a Distribution, keyed by the sender's distribution number. Every incoming buffer is
 * decoded into the shared PortalMessage.RxMsg, and the handlers called from DataReceived read that
 * same object, so they only see valid data during that call. Local up/down state is pushed out to
 * distributions and pending instances, and remote up state holds only while every expected
 * distribution reports up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cynotor.Ng.Connections;
using Cynotor.Ng.PortalV2.Stats;
using LogTrace = Cynotor.Ng.LogTrace;
using connectionsconfigured = Cynotor.Ng.Connections.Configured.IConfigured;

namespace Cynotor.Ng.PortalV2.Private
{
    internal class Portal : Stoppable.Private.StoppableInstance, IConnection, connectionsconfigured
    {
        /// <summary>
        /// Holds the inbound and outbound session counters that IsStopped and StopStatus read to
        /// decide whether stopping has finished.
        /// </summary>
        public readonly Stats.TPortalStats m_tStats = new TPortalStats();

        /// <summary>
        /// When null at Start, this is replaced by a generated "UnnamedN" name. When empty, Start
        /// skips the configured connection and connections must come from AddTcpClient or
        /// AddTcpServer. It also forms InstanceName.
        /// </summary>
        public string m_sConfiguredConnectionName { get; set; }

        public object m_ClientReference { get; set; }

        /// <summary>
        /// Passed to every Instance created in Connected and sent with each identification by
        /// SendIdentifications.
        /// </summary>
        public string m_sLocalInstanceSpecifier { get; set; }

        /// <summary>
        /// Starts at eDown; in this class it is switched by StartAcceptingSessions and
        /// StopAcceptingSessions, and each new Instance copies its value when created.
        /// </summary>
        public EState m_eLocalState { get; set; }
        /// <summary>
        /// Becomes eUp in OnDistributionIsUp once every expected distribution is up, and eDown in
        /// OnDistributionIsDown; each of these transitions raises a matching signal.
        /// </summary>
        public EState m_eRemoteState { get; set; }

        /// <summary>
        /// Keeps rising across calls to GetDistribution without a number, so successive calls start
        /// their search at different distributions; as a uint it wraps to 0 instead of going
        /// negative.
        /// </summary>
        private uint m_iRoundRobinDistributionSelector;
        /// <summary>
        /// Zero until the first identification message, then the distribution size the remote side
        /// last reported; OnDistributionIsUp expects distributions 0 through this value minus one.
        /// </summary>
        internal int m_iActualConfiguredRemoteDistributionSize;
        /// <summary>
        /// Keyed by the remote distribution number; entries are created on identification and
        /// removed only when DeleteDistributionList clears them all.
        /// </summary>
        public Dictionary<int, Distribution> m_dicDistributions { get; private set; }
        /// <summary>
        /// Instances whose connection is open but not yet placed in a distribution; Connected adds
        /// them, and identification, Stopped or CleanUp takes them out.
        /// </summary>
        public List<Instance> m_lstUnidentifiedInstances { get; private set; }
        public List<Instance> m_lstAllInstancesThatAreUp { get; private set; }

        public ISessionAccepter m_ISessionAccepter { get; set; }

        /// <summary>
        /// Recomputed after every identification message, once the instance has been placed.
        /// </summary>
        internal int m_iDistinctRemoteApplicationCount;

        /// <summary>
        /// Static, so it is shared by all portals in the process: the first null-named portal gets
        /// "Unnamed0", the next "Unnamed1".
        /// </summary>
        private static uint m_uiUnnamedCounter;

        /// <summary>
        /// Outgoing connections from AddTcpClient and listeners from AddTcpServer are kept so
        /// CleanUp can cancel them.
        /// </summary>
        readonly List<NonConfiguredTcpClient> _NonConfiguredTcpClientList = new List<NonConfiguredTcpClient>();
        readonly List<NonConfiguredTcpServer> _NonConfiguredTcpServerList = new List<NonConfiguredTcpServer>();

        public DateTime m_dtCreationTime { get; private set; }

        public Portal()
            : base(Stoppable.Private.StoppableInstanceLevel.Level200, Stoppable.UserStopLevel.First)
        {
            m_eLocalState = EState.eDown;
            m_dicDistributions = new Dictionary<int, Distribution>();
            m_lstUnidentifiedInstances = new List<Instance>();
            m_lstAllInstancesThatAreUp = new List<Instance>();
            m_dtCreationTime = DateTime.Now;
        }

        #region Implement IConfigured

        /// <summary>
        /// Runs for each new connection on the configured connection. It returns a fresh
        /// unidentified Instance as the client reference, so later Data and Stopped calls for this
        /// connection hand the same Instance back, and it returns this portal as the connection
        /// interface.
        /// </summary>
        void connectionsconfigured.Connected(object systemReferenceConfigured, object clientReferenceServer, object systemReferenceConnection, out IConnection interfaceConnection, ref object clientReferenceConnection)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Portal, this))
            {
                // Holds the connection's remote end point, used here only for tracing.
                var localEndPointIP = cynotor.ng.connections.configured.connection.RemoteEndPointIP(systemReferenceConnection);

                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "EndPoint = {0}", localEndPointIP);

                //Register the instance
                //The instance will be moved to the correct distribution when it is identified 
                Instance instance = new Instance(systemReferenceConnection, null, m_eLocalState, m_sLocalInstanceSpecifier, true);

                //Set up a mapping from systemReference to client reference (the instance)
                clientReferenceConnection = instance;

                //Set up a mapping from systemReference to interface connection (that is, this)
                interfaceConnection = this;

                m_lstUnidentifiedInstances.Add(instance);
            }
        }

        /// <summary>
        /// The client reference is the Instance that Connected set for this connection, and its
        /// bytes go on to DataReceived; without an Instance the data is dropped and a mail is sent
        /// instead.
        /// </summary>
        void IConnection.Data(object systemReference, object clientReference, byte[] data, int offset, int count)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Portal, this))
            {
                var localEndPointIP = cynotor.ng.connections.configured.connection.RemoteEndPointIP(systemReference);

                Instance instance = clientReference as Instance;

                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "EndPoint     = {0}", localEndPointIP);

                if (instance != null)
                {
                    DataReceived(instance, data, offset, count);
                }
                else
                {
                    cynotor.ng.guard.SendMailToProgrammer("No instance set, please warn AlexM");
                }
            }
        }

        /// <summary>
        /// Identified instances are told their connection closed, while unidentified ones are only
        /// dropped from the pending list; either way the instance is cleaned up afterwards.
        /// </summary>
        void IConnection.Stopped(object systemReference, object clientReference, bool bAbnormal, string abnormalReason)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Portal, this))
            {
                var localEndPointIP = cynotor.ng.connections.configured.connection.RemoteEndPointIP(systemReference);

                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "EndPoint     = {0}", localEndPointIP);

                Instance instance = clientReference as Instance;

                if (instance != null)
                {
                    if (instance.m_bIdentified)
                    {
                        cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "ComputerName = {0}", instance.RemoteComputerName);
                        cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "Application  = {0}[{1}]", instance.RemoteApplicationName, instance.RemoteInstance);
                        instance.OnConnectionClosed();
                    }
                    else
                    {
                        // An unidentified instance is held only by the pending list, so removing
                        // it here is enough to forget it.
                        m_lstUnidentifiedInstances.Remove(instance);
                        cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "Instance was not yet identified");
                    }

                    instance.CleanUp();
                }
                else
                {
                    cynotor.ng.guard.SendMailToProgrammer("No instance set when stopped, please warn AlexM");
                }
            }
        }

        #endregion

        #region CleanUp

        /// <summary>
        /// Cancels outgoing clients, listeners and the configured connection before clearing distributions and
        /// pending instances, so no new data arrives for objects being torn down.
        /// </summary>
        public void CleanUp()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Portal, this))
            {
                foreach (var connection in _NonConfiguredTcpClientList)
                {
                    connection.Cancel();
                }

                _NonConfiguredTcpClientList.Clear();

                foreach (var connection in _NonConfiguredTcpServerList)
                {
                    connection.Cancel();
                }

                _NonConfiguredTcpServerList.Clear();

                // Stays null when Start skipped the configured connection because the name was
                // empty, so nothing is cancelled in that case.
                if (_SystemReferenceConfigured != null)
                {
                    cynotor.ng.connections.configured.Cancel(ref _SystemReferenceConfigured);
                }

                DeleteDistributionList();

                // Each pass removes the first entry before cleaning it, so the list drains one at
                // a time instead of being changed while a foreach enumerates it.
                while (m_lstUnidentifiedInstances.Count > 0)
                {
                    Instance instance = m_lstUnidentifiedInstances.First();
                    m_lstUnidentifiedInstances.Remove(instance);
                    instance.CleanUp();
                }
            }
        }

        /// <summary>
        /// Filled by the out parameter of configured.Start and passed by ref to Cancel in CleanUp.
        /// </summary>
        object _SystemReferenceConfigured = null;

        #endregion

        #region Send and receive methods

        /// <summary>
        /// Announces the portal through SignalingImplementation under its final name, then opens
        /// the configured connection when a name is available.
        /// </summary>
        public void Start()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Portal, this))
            {
                // The counter is read and then incremented, so the first null-named portal becomes
                // "Unnamed0" and leaves the counter at 1.
                if (m_sConfiguredConnectionName == null)
                    m_sConfiguredConnectionName = "Unnamed" + m_uiUnnamedCounter++;

                SignalingImplementation.Instance.PortalStarted(this, m_sConfiguredConnectionName);

                // After the null case above the name cannot be null, so this branch only skips
                // when the caller set an empty string.
                if (!String.IsNullOrEmpty(m_sConfiguredConnectionName))
                {
                    cynotor.ng.connections.configured.Start(this, null, out _SystemReferenceConfigured, m_sConfiguredConnectionName);
                }
                else
                {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "No configured connectionname... connections should be added manually");
                }
            }
        }

        /// <summary>
        /// Does nothing when already up, so repeated calls do not resend PortalUp; placed instances
        /// are reached through their distributions and pending ones are told directly.
        /// </summary>
        public void StartAcceptingSessions()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Portal, this))
            {
                if (m_eLocalState != EState.eUp)
                {
                    m_eLocalState = EState.eUp;
                    cynotor.ng.logtrace.Trace("Sending PortalUp to {0} distributions", m_dicDistributions.Count);
                    foreach (KeyValuePair<int, Distribution> distribution in m_dicDistributions)
                    {
                        distribution.Value.StartAcceptingSessions();
                    }

                    cynotor.ng.logtrace.Trace("Sending PortalUp to {0} unidentified instances", m_lstUnidentifiedInstances.Count);
                    foreach (var instance in m_lstUnidentifiedInstances)
                    {
                        instance.StartAcceptingSessions();
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors StartAcceptingSessions: it acts only on a change from another state to eDown and
        /// tells both distributions and pending instances.
        /// </summary>
        public void StopAcceptingSessions()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Portal, this))
            {
                if (m_eLocalState != EState.eDown)
                {
                    m_eLocalState = EState.eDown;
                    cynotor.ng.logtrace.Trace("Sending PortalDown to {0} distributions", m_dicDistributions.Count);
                    foreach (KeyValuePair<int, Distribution> distribution in m_dicDistributions)
                    {
                        distribution.Value.StopAcceptingSessions();
                    }

                    cynotor.ng.logtrace.Trace("Sending PortalDown to {0} unidentified instances", m_lstUnidentifiedInstances.Count);
                    foreach (var instance in m_lstUnidentifiedInstances)
                    {
                        instance.StopAcceptingSessions();
                    }
                }
            }
        }

        /// <summary>
        /// Unlike AddTcpServer, no Start call is made on the client here; it is only created and
        /// listed.
        /// </summary>
        public void AddTcpClient(string endpoint, int endpointPort, string connectionName)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Portal, this))
            {
                _NonConfiguredTcpClientList.Add(new NonConfiguredTcpClient(this, endpoint, endpointPort, connectionName));
            }
        }

        public void AddTcpServer(int listenPort, string listenAddress, string connetionName)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Portal, this))
            {
                NonConfiguredTcpServer connection = new NonConfiguredTcpServer(this, listenPort, listenAddress, connetionName);
                // Listed before starting so CleanUp can cancel it even if it is still starting.
                _NonConfiguredTcpServerList.Add(connection);
                connection.Start();
            }
        }

        /// <summary>
        /// Decodes the buffer into the shared RxMsg and dispatches by message type. The V2 type is
        /// tried first and returns when one of its cases matches; otherwise the older MessageType
        /// decides. The handlers read RxMsg themselves, so this decode must come before any of
        /// them.
        /// </summary>
        internal void DataReceived(Instance instance, byte[] buffer, int offset, int iLength)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "DataLength   = {0}", iLength);

                if (instance == null)
                    return;

                if (instance.m_bIdentified)
                {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "ComputerName = {0}", instance.RemoteComputerName);
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "Application  = {0}[{1}]", instance.RemoteApplicationName, instance.RemoteInstance);
                }

                Session session = null;

                // A failed decode drops the message with a log entry and no reply.
                if (!PortalMessage.RxMsg.Decode(buffer, offset, iLength))
                {
                    cynotor.ng.logtrace.Log("Portal could not decode the message");
                    return;
                }

                cynotor.ng.logtrace.FwTraceMultiLineFunctionParameter(LogTrace.Activity.Portal, "PortalMessage", PortalMessage.RxMsg);

                bool bHandled = false;

                // If the V2 element is present but its value matches no case, bHandled stays false
                // and the older MessageType is checked next.
                if (PortalMessage.RxMsg.m_cMessageTypeV2.Present)
                {
                    switch (PortalMessage.RxMsg.m_cMessageTypeV2.m_eMessageType.Value)
                    {
                        case PortalMessage.EMessageTypeV2.mtIdentification:
                            // Placement runs before instance.OnIdentificationReceived, so it sees
                            // the instance as it was before this message; the distinct count is
                            // taken afterwards so the newly placed instance is included.
                            OnIdentificationMessageReceived(instance);
                            instance.OnIdentificationReceived();
                            m_iDistinctRemoteApplicationCount = GetDistinctRemoteApplicationCount();
                            bHandled = true;
                            break;
                        case PortalMessage.EMessageTypeV2.mtStateChange:
                            instance.OnStateChangeReceived();
                            bHandled = true;
                            break;
                        case PortalMessage.EMessageTypeV2.mtStartSession:
                            instance.OnStartSessionReceived();
                            bHandled = true;
                            break;
                        case PortalMessage.EMessageTypeV2.mtStopSession:
                            instance.OnStopSessionReceived();
                            bHandled = true;
                            break;
                        case PortalMessage.EMessageTypeV2.mtFailSession:
                            instance.OnFailSessionReceived();
                            bHandled = true;
                            break;
                        case PortalMessage.EMessageTypeV2.mtSessionMessage:
                            instance.OnSessionMessageReceived();
                            bHandled = true;
                            break;
                    }
                }

                if (bHandled)
                    return;

                if (!PortalMessage.RxMsg.m_cMessageType.Present)
                {
                    cynotor.ng.logtrace.Log("Portal Missing IE: MessageType");
                    return;
                }

                switch (PortalMessage.RxMsg.m_cMessageType.m_eMessageType.Value)
                {
                    case PortalMessage.EMessageType.mtIdentification:
                        OnIdentificationMessageReceived(instance);
                        instance.OnIdentificationReceived();
                        m_iDistinctRemoteApplicationCount = GetDistinctRemoteApplicationCount();
                        break;
                    case PortalMessage.EMessageType.mtStateChange:
                        instance.OnStateChangeReceived();
                        break;
                    case PortalMessage.EMessageType.mtSessionFailedAtServer:
                        // The request id in the message selects the session; the server and client
                        // failure cases differ only in the first argument to GetSession. An
                        // unknown id is ignored.
                        session = instance.GetSession(false, (ulong)PortalMessage.RxMsg.m_cRequest.m_uiId);
                        if (session != null)
                        {
                            instance.OnSessionFailed(session);
                            // The instance is told first; the portal-level handler may then retry
                            // the session on another instance or report the failure to its owner.
                            OnSessionFailed(session);
                        }
                        break;
                    case PortalMessage.EMessageType.mtSessionFailedAtClient:
                        session = instance.GetSession(true, (ulong)PortalMessage.RxMsg.m_cRequest.m_uiId);
                        if (session != null)
                        {
                            instance.OnSessionFailed(session);
                            OnSessionFailed(session);
                        }
                        break;
                    case PortalMessage.EMessageType.mtMessageFromServer:
                        instance.OnMessageFromServer();
                        break;
                    case PortalMessage.EMessageType.mtMessageFromClient:
                        // When no session exists yet for this id, the message is handled as the
                        // start of a new session.
                        session = instance.GetSession(true, (ulong)PortalMessage.RxMsg.m_cRequest.m_uiId);
                        if (session != null)
                        {
                            instance.OnMessageFromClient(session);
                        }
                        else
                        {
                            instance.OnStartSessionReceived();
                        }
                        break;
                    case PortalMessage.EMessageType.mtNotificationForClient:
                        instance.OnStartSessionReceived();
                        break;
                    // Also reached for enum values with no case here, such as
                    // mtNotificationForServer, which are logged and otherwise ignored.
                    default:
                        cynotor.ng.logtrace.Log("Received unknown PortalMessage (Type {0})", PortalMessage.RxMsg.m_cMessageType.m_eMessageType.Value);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads ProcessInfo from RxMsg, so it is only meaningful right after an identification
        /// message was decoded. It records the reported distribution size, finds or creates the
        /// distribution for the reported number, and places the instance there.
        /// </summary>
        public void OnIdentificationMessageReceived(Instance Instance)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Portal, this))
            {
                // Example: stored 0 and message says 3 gives the first-time trace and stores 3; a
                // later message saying 2 gives the changed trace and stores 2.
                if (m_iActualConfiguredRemoteDistributionSize != PortalMessage.RxMsg.m_cProcessInfo.m_iDistributionSize.Value)
                {
                    if (m_iActualConfiguredRemoteDistributionSize == 0)
                    {
                        cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "The configured distributionsize of {0} is {1}", PortalMessage.RxMsg.m_cProcessInfo.m_sName, PortalMessage.RxMsg.m_cProcessInfo.m_iDistributionSize.Value);
                    }
                    else
                    {
                        cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "The configured distributionsize of {0} changed from {1} to {2}", PortalMessage.RxMsg.m_cProcessInfo.m_sName, m_iActualConfiguredRemoteDistributionSize, PortalMessage.RxMsg.m_cProcessInfo.m_iDistributionSize.Value);
                    }

                    m_iActualConfiguredRemoteDistributionSize = PortalMessage.RxMsg.m_cProcessInfo.m_iDistributionSize.Value;
                }

                // When no key matches, SingleOrDefault returns a default pair whose Value is null,
                // which triggers creation below; keys are unique, so Single never finds two
                // matches.
                Distribution distribution = m_dicDistributions.SingleOrDefault(x => x.Key == PortalMessage.RxMsg.m_cProcessInfo.m_iDistributionNumber.Value).Value;

                if (distribution == null)
                {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "Distribution {0} not yet created... create it", PortalMessage.RxMsg.m_cProcessInfo.m_iDistributionNumber.Value);
                    distribution = new Distribution(this, PortalMessage.RxMsg.m_cProcessInfo.m_iDistributionNumber.Value);
                    m_dicDistributions.Add(PortalMessage.RxMsg.m_cProcessInfo.m_iDistributionNumber.Value, distribution);
                }

                // Three cases: a new instance moves from the pending list into the distribution,
                // an identified instance reporting another number moves between distributions, and
                // otherwise it stays put.
                if (!Instance.m_bIdentified)
                {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "Instance not yet identified");
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "Remove instance from unidentified list");
                    m_lstUnidentifiedInstances.Remove(Instance);
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "Add instance to distribution");
                    Instance.m_Distribution = distribution;
                    Instance.m_Distribution.m_lstSortedInstances.Add(Instance);
                }
                else if (Instance.m_Distribution.m_iDistributionNumber != PortalMessage.RxMsg.m_cProcessInfo.m_iDistributionNumber.Value)
                {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "Instance should be moved from distribution {0} to {1}", Instance.m_Distribution.m_iDistributionNumber, PortalMessage.RxMsg.m_cProcessInfo.m_iDistributionNumber.Value);
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "Remove instance from previous distribution");
                    Instance.m_Distribution.m_lstSortedInstances.Remove(Instance);
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "Add instance to new distribution");
                    Instance.m_Distribution = distribution;
                    Instance.m_Distribution.m_lstSortedInstances.Add(Instance);
                }
                else
                {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "Instance is already in the correct distribution");
                }
            }
        }

        /// <summary>
        /// Counts application names case-insensitively by comparing lowercase forms; instances
        /// named "Foo", "FOO" and "Bar" count as 2. Only instances placed in distributions are
        /// counted.
        /// </summary>
        private int GetDistinctRemoteApplicationCount()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Portal, this))
            {
                List<string> applicationNames = new List<string>();

                foreach (KeyValuePair<int, Distribution> distribution in m_dicDistributions)
                {
                    foreach (Instance instance in distribution.Value.m_lstSortedInstances)
                    {
                        if (applicationNames.Count(x => x == instance.RemoteApplicationName.ToLower()) == 0)
                        {
                            cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "ApplicationName", instance.RemoteApplicationName);
                            applicationNames.Add(instance.RemoteApplicationName.ToLower());
                        }
                    }
                }

                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "* {0} distinct applications are connected to this portal", applicationNames.Count);
                return applicationNames.Count;
            }
        }

        /// <summary>
        /// A locally started session whose failure message carries State stDown is retried on
        /// another instance of the same distribution, with no message, and the failure is not
        /// reported. In every other case the owner is told through ISessionFailed and the session
        /// is cleaned up.
        /// </summary>
        public void OnSessionFailed(Session Session)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "Session", Session.GetHashCode());

                if (Session.m_bSessionStartedLocal && PortalMessage.RxMsg.m_cState.Present && (PortalMessage.EState)PortalMessage.RxMsg.m_cState.m_eState == PortalMessage.EState.stDown)
                {
                    Distribution distribution = GetDistribution(Session.m_pDistributionNumber);
                    if (distribution != null)
                    {
                        Instance instance = distribution.GetInstance(true);
                        if (instance != null)
                        {
                            cynotor.ng.logtrace.Log("Portal instance is down. Retrying on {0}[{1}] at {2}", instance.RemoteApplicationName, instance.RemoteInstance, instance.RemoteComputerName);
                            Session.m_pInstance = instance;
                            instance.StartClientSession(Session, (Cynotor.Ng.Messaging.CMessage)null);
                            return;
                        }

                        cynotor.ng.logtrace.Log("Portal instance is down but no other intstance found");
                    }
                    else
                    {
                        cynotor.ng.logtrace.Log("Portal instance is down but no distribution found");
                    }
                }

                if (Session.m_pISession != null)
                {
                    // The reason text comes from RxMsg, which holds the failure message because
                    // this is called from DataReceived. Without an ISession owner nothing is
                    // reported or cleaned here.
                    Session.m_pISession.ISessionFailed(Session, Session.m_pClientReference, PortalMessage.RxMsg.m_cReason.m_sReason.Value);
                    Session.CleanUp();
                }
            }
        }

        /// <summary>
        /// Example: with a size of 3 and distributions 0 and 1 up, the loop stops at i = 2 because
        /// that key is missing. With a size of 0 the loop is skipped and the portal goes up at
        /// once. The early return means the signal is raised only on the transition.
        /// </summary>
        public void OnDistributionIsUp()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Portal, this))
            {
                Distribution distribution = null;

                if (m_eRemoteState == EState.eUp)
                {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "Portal is already up");
                    return;
                }

                for (int i = 0; i < m_iActualConfiguredRemoteDistributionSize; i++)
                {
                    if (!m_dicDistributions.TryGetValue(i, out distribution))
                    {
                        cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "Distribution {0} not found, portal can therefore not be up", i);
                        return;
                    }

                    if (distribution.m_eRemoteState != EState.eUp)
                    {
                        cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "Distribution {0} is down, portal can therefore not be up", i);
                        return;
                    }
                }

                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "Portal is now up");
                m_eRemoteState = EState.eUp;
                SignalingImplementation.Instance.RemoteStatusUp(this);
            }
        }

        /// <summary>
        /// Goes down on any call without checking the other distributions, and signals only when
        /// the state actually changes.
        /// </summary>
        public void OnDistributionIsDown()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Portal, this))
            {
                if (m_eRemoteState != EState.eDown)
                {
                    m_eRemoteState = EState.eDown;
                    SignalingImplementation.Instance.RemoteStatusDown(this);
                }
            }
        }

        /// <summary>
        /// Each distribution is cleaned before the dictionary is emptied, so none is dropped
        /// without its CleanUp.
        /// </summary>
        private void DeleteDistributionList()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Portal, this))
            {
                foreach (var distribution in m_dicDistributions)
                {
                    distribution.Value.CleanUp();
                }

                m_dicDistributions.Clear();
            }
        }

        /// <summary>
        /// With no number, returns the next distribution that is up in round-robin order, or null
        /// if none is up. With a number, returns that exact distribution or null. With no
        /// distributions at all, it returns null.
        /// </summary>
        public Distribution GetDistribution(int? iDistribution)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Portal, this))
            {
                if (m_dicDistributions.Count > 0)
                {
                    if (!iDistribution.HasValue)
                    {
                        for (int i = 0; i < m_dicDistributions.Count; i++)
                        {
                            // Example: 3 distributions and a selector of 7 try positions 1, 2 and
                            // 0 (7%3, 8%3, 9%3); if none is up the selector ends at 10. Positions
                            // follow the dictionary's enumeration order.
                            Distribution distribution = m_dicDistributions.ElementAt((int)(m_iRoundRobinDistributionSelector++ % m_dicDistributions.Count)).Value;
                            if (distribution.m_eRemoteState == EState.eUp)
                            {
                                return distribution;
                            }
                        }

                        cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "No distribution is accepting sessions");
                    }
                    else
                    {
                        Distribution distribution = null;
                        m_dicDistributions.TryGetValue(iDistribution.Value, out distribution);
                        return distribution;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Resends identification with the current specifier to every connected instance, both
        /// pending and already placed.
        /// </summary>
        public void SendIdentifications()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Portal, this))
            {
                foreach (Instance instance in m_lstUnidentifiedInstances)
                {
                    instance.SendIdentification(m_sLocalInstanceSpecifier);
                }

                foreach (Distribution distribution in m_dicDistributions.Values)
                {
                    foreach (Instance instance in distribution.m_lstSortedInstances)
                    {
                        instance.SendIdentification(m_sLocalInstanceSpecifier);
                    }
                }
            }
        }

        #endregion

        #region Implement IStoppable

        public override string InstanceName
        {
            // Example: a portal named "Unnamed0" reports "Portal[Unnamed0]".
            get { return "Portal[" + m_sConfiguredConnectionName + "]"; }
        }

        /// <summary>
        /// Only stops accepting new sessions; stopping counts as finished when IsStopped sees no
        /// active sessions.
        /// </summary>
        public override void Stop()
        {
            StopAcceptingSessions();
        }
        public override void Cancel()
        {
        }

        public override bool IsStopped
        {
            get
            {
                // True only when the inbound and outbound counts add up to zero.
                return m_tStats.uiCurrentInboundSessionCount + m_tStats.uiCurrentOutboundSessionCount == 0;
            }
        }

        public override string StopStatus
        {
            get
            {
                // Stays empty when both counts are zero; a count of exactly one uses the singular
                // text.
                StringBuilder status = new StringBuilder();

                if (m_tStats.uiCurrentInboundSessionCount == 1)
                {
                    status.Append("1 inbound session active ");
                }
                else if (m_tStats.uiCurrentInboundSessionCount > 1)
                {
                    status.AppendFormat("{0} inbound sessions active", m_tStats.uiCurrentInboundSessionCount);
                }

                if (m_tStats.uiCurrentOutboundSessionCount == 1)
                {
                    status.Append("1 outbound session active");
                }
                else if (m_tStats.uiCurrentOutboundSessionCount > 1)
                {
                    status.AppendFormat("{0} outbound sessions active", m_tStats.uiCurrentOutboundSessionCount);
                }

                return status.ToString();
            }
        }

        #endregion
    }
}
