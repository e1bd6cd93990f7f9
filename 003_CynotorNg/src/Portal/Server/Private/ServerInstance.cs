/*
 * Serves one portal name on the server side. It registers the lower-cased name with the
 * configured-connections service, stores a ServerConnection for each Connected call, and builds
 * client distribution sets from the status each connection reports. Enabling and disabling, from
 * configuration or through Enable and Disable, drive a three-state machine (up, going down, down)
 * and broadcast state-change messages to every stored connection. A non-emergency disable with
 * connections waits in going down until every connection reports down, and only then calls
 * DisableCompleted. All sends reuse one PortalMessage and all decodes reuse the one user-supplied
 * message, so both objects are shared by every path in the class.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

using Cynotor.Ng;
using Cynotor.Ng.ThreadPool;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.Portal.Private;

namespace Cynotor.Ng.Portal.Server.Private
{
    /// <summary>
    /// This class is created each time a portal is opened for the first time
    /// For each portalname there is exactly one conenction.
    /// This one is regsitered on the configdb.
    /// On the configdb is also stored how many portal instances per application instance ther are
    /// Subitems of the configdb connections are configured by changing the config in the database.
    /// This connection does not have a session, only option is to create a new one and attach the connections to that one when it's up,
    /// remove it's connections from it en close it when it is down.
    /// </summary>
    internal class ServerInstance : Cynotor.Ng.Connections.Configured.IConfigured,
                                   IServerConnection
    {
        /// <summary>
        /// psGoingDown is entered only by a non-emergency disable while connections exist; it is
        /// left through ConnectionDownAck or a later disable of an already going-down portal.
        /// </summary>
        private enum EPortalState
        {
            psUp = 1,
            psGoingDown = 2,
            psDown = 3
        }

        /// <summary>
        /// Lower-cased in the constructor; used as the registration key and as the name in the
        /// identification message.
        /// </summary>
        private string _sPortalName;

        private IPortalServerStatus _ServerItfStatus;

        private IPortalServerMessages _ServerItfMessages;

        /// <summary>
        /// Every incoming buffer is decoded into this same object, so each decode overwrites what
        /// the previous call handed on to the application.
        /// </summary>
        private CMessage _userMessage;

        /// <summary>
        /// This process's distribution index; it is given to each new ServerConnection and sent in
        /// the identification.
        /// </summary>
        private int _iDistribution;

        private int _iDistributionSize;

        /// <summary>
        /// Passed to helpHandleDisable when configuration disables the portal through
        /// UpdateConfiguredStatus.
        /// </summary>
        private bool _bEmergency;

        /// <summary>
        /// UpdateConfiguredStatus compares against this flag to ignore repeated calls with the same
        /// value; Enable and Disable check it to decide whether anything changes.
        /// </summary>
        private bool _bEnabled;

        /// <summary>
        /// Single send buffer shared by all send paths; each path calls Clear before filling it, so
        /// fields set for an earlier message are not sent again.
        /// </summary>
        private PortalMessage _TxMes;

        /// <summary>
        /// Live server connections: added in Connected, removed in Disconnected, and walked for
        /// every state broadcast.
        /// </summary>
        private dbsServerConnections _dbsConnections;

        private EPortalState _myState;

        /// <summary>
        /// Client distribution sets keyed by client name; they are filled and emptied from
        /// ConnectStatus and read when sending client notifications.
        /// </summary>
        private dbsClientDistriSet _dbsClientDistr;

        /// <summary>
        /// Seeded from the clock's tick count cut to 32 bits and pre-incremented for each
        /// notification sent, so the first id is the seed plus one.
        /// </summary>
        private uint _uiClientMessageId;

        /// <summary>
        /// Handle from configured Start; Stop cancels it.
        /// </summary>
        private object _SystemReferenceConfigured;

        public ServerInstance(string sPortalName,
                              int iDistribution,
                              int iDistributionSize,
                              dataServerRegistration regData)
        {
            _sPortalName = sPortalName.ToLower();
            _ServerItfStatus = regData.ItfStatus;
            _ServerItfMessages = regData.ItfMessages;
            _userMessage = regData.DecodeClass;
            _iDistributionSize = iDistributionSize;
            _iDistribution = iDistribution;
            _bEnabled = false;
            _bEmergency = false;

            _TxMes = new PortalMessage();
            _dbsConnections = new dbsServerConnections();
            _dbsClientDistr = new dbsClientDistriSet();

            // The portal starts down and disabled; it only comes up through UpdateConfiguredStatus
            // or Enable.
            _myState = EPortalState.psDown;
            _uiClientMessageId = (uint)DateTime.Now.Ticks;

            // Registration comes after every field is set, so any callback arriving through it
            // finds the instance initialised.
            cynotor.ng.connections.configured.Start(this, null, out _SystemReferenceConfigured, _sPortalName);
        }

        #region From IConfigured
        /// <summary>
        /// A configuration-driven switch: a repeated value is logged and ignored; otherwise the new
        /// flag is stored and the portal is brought up, or taken down using the stored _bEmergency.
        /// </summary>
        public void UpdateConfiguredStatus(bool bEnabled)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal))
            {
                if (_bEnabled == bEnabled)
                {
                    // Somehow it happens that the Configured ITF calls twice with the same state
                    cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal, 
                                       "{0} Trying to set configured state to state {1} which was already the case",
                                       this,
                                       bEnabled);
                    return;
                }
                cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal,
                                   "{0} Setting configured state to {1} Emergency{{{2}}}",
                                   this, 
                                   bEnabled, 
                                   _bEmergency);

                _bEnabled = bEnabled;
                if (bEnabled)
                {
                    helpHandleEnabled();
                }
                else
                {
                    helpHandleDisable(_bEmergency);
                }
            }
        }

        /// <summary>
        /// Returns true when the portal is already disabled or went down at once; it returns false
        /// when it is waiting for connections to acknowledge, in which case DisableCompleted
        /// follows later from ConnectionDownAck.
        /// </summary>
        public bool Disable(bool bEmergency)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal))
            {
                if (!_bEnabled)
                {
                    if (_bEmergency != bEmergency)
                    {
                        cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal,
                                           "Already disabled, but changing emergency level from {{{0}}} to {{{1}}}",
                                           _bEmergency,
                                           bEmergency);
                    }
                    else
                    {
                        cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal,
                                        "Already disabled, so this one did not change anything");
                    }

                    return true;
                }
                else
                {
                    // The emergency value passed here goes straight into helpHandleDisable; the
                    // stored _bEmergency is not changed by this call.
                    return helpHandleDisable(bEmergency);
                }
            }
        }

        /// <summary>
        /// Does nothing beyond a trace when already enabled; otherwise it runs the same bring-up as
        /// a configuration enable.
        /// </summary>
        public void Enable()
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal))
            {
                if (_bEnabled)
                {
                    cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal, "Already enabled, so this one did not change anything");
                }
                else
                {
                    helpHandleEnabled();
                }
            }
        }

        /// <summary>
        /// Stop receiving new configurations
        /// </summary>
        public void Stop()
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal))
            {
                // Only cancels when a registration handle is held.
                if (_SystemReferenceConfigured != null)
                {
					cynotor.ng.connections.configured.Cancel(ref _SystemReferenceConfigured);
                }
            }
        }

        #endregion From IConfigured

        /// <summary>
        /// Sends to the whole distribution set registered under the client name; the message id
        /// advances only when such a set exists.
        /// </summary>
        public bool SendClientNotification(string sClientName, CMessage message)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal))
            {
                ClientDistributionSet Set = _dbsClientDistr.Fetch(sClientName);
                if (Set == null)
                {
                    cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal,
                                        "{0} Could not send client notification because no clients are there with this name",
                                        this);

                    return false;
                }
                else
                {
                    return Set.SendClientNotification(message, ++_uiClientMessageId);
                }
            }
        }

        public bool SendClientNotification(string sClientName, CMessage message, Int64 iHashValue)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal))
            {
                ClientDistributionSet Set = _dbsClientDistr.Fetch(sClientName);
                if (Set == null)
                {
                    cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal,
                                        "{0} Could not send client notification because no clients are there with this name",
                                        this);

                    return false;
                }

                // Int64 remainder keeps the sign of the hash, so Math.Abs maps it into 0 to
                // size-1. For example, hash -7 with size 3 gives -7 % 3 = -1, then 1, so
                // distribution 1 is chosen; hash 8 gives 2.
                int iDistributionInternal = (int)Math.Abs((iHashValue % Set.DistributionSize));

                // A null result means no distribution with the computed index exists in the set,
                // and the notification is dropped with false.
                ClientDistribution Dis = Set.Fetch(iDistributionInternal);
                if (Dis == null)
                {
                    cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal,
                                       "{0} Could not fetch calculated client distribution {{{1}}}",
                                       this,
                                       iDistributionInternal);

                    return false;
                }
                else
                {
                    return Dis.SendClientNotification(message, ++_uiClientMessageId);
                }
            }
        }

        public override string ToString()
        {
            // Used as the "{0}" prefix in this class's traces, showing the portal name,
            // distribution and application instance.
            return string.Format("{0} Name:{{{1}}} Distri:{{{2}}} Inst:{{{3}}} ", base.ToString(), _sPortalName, _iDistribution, cynotor.ng.ApplicationInstance);
        }

        /// <summary>
        /// Handles the change of the state.
        /// </summary>
        void SetNewState(EPortalState eNewState)
        {
            // DisableCompleted fires only on the going-down to down transition. An emergency
            // disable from up goes straight to down, so it does not fire, and the caller learns
            // completion from Disable returning true.
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal))
            {
                cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal, "{0} State change from {1} -> {2}", this, _myState, eNewState);

                // From the state going down we where gointo the definite down, then also a disable complete should be caused
                if (eNewState == EPortalState.psDown &&
                    _myState == EPortalState.psGoingDown)
                {
                    _ServerItfStatus.DisableCompleted();
                }

                _myState = eNewState;
            }
        }

        void helpHandleEnabled()
        {
            // Sets the portal up before any broadcast, then moves each connection to csUp and
            // sends it mtUp; with no connections only the state changes.
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal))
            {
                if (_myState == EPortalState.psUp)
                {
                    cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal, "{0} State already {1}", this, _myState);
                    return;
                }

                _bEnabled = true;
                SetNewState(EPortalState.psUp);

                List<ServerConnection> ServerConnectionSet = _dbsConnections.GetList;
                if (ServerConnectionSet.Count == 0)
                {
                    cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal, "{0} No server connections present, so we are done", this);
                    return;
                }

                // The shared buffer is cleared first so that fields from an earlier identification
                // or disable message are not sent along.
                _TxMes.Clear();
                _TxMes.CMessageType.Present = true;
                _TxMes.CMessageType.eMesType.Value = PortalMessage.EMessageType.mtStateChange;
                _TxMes.CState.Present = true;
                _TxMes.CState.eState.Value = PortalMessage.EState.mtUp;

                // The same filled message object is sent to each connection in turn.
                foreach (ServerConnection con in ServerConnectionSet)
                {
                    con.SetNewState(ServerConnection.EConnectionState.csUp);
                    con.Send(_TxMes);
                }
            }
        }

        /// <summary>
        /// Handle a disable of the portal
        /// </summary>
        /// <returns>true when normal</returns>
        bool helpHandleDisable(bool bEmergency)
        {
            // Three outcomes: emergency goes down at once and tells any connections mtDown; no
            // connections goes down at once without sending; otherwise the portal goes to
            // psGoingDown, tells each connection mtRequestDown, and returns false.
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal))
            {
                if (_myState == EPortalState.psDown)
                {
                    cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal, "{0} I'm already down", this);
                    return true;
                }

                _bEnabled = false;

                List<ServerConnection> ServerConnectionSet = _dbsConnections.GetList;
                // An emergency disable with connections falls through after the state change, so
                // they still receive mtDown.
                if (bEmergency)
                {
                    cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal, "{0} Emergency was set so we go down instantly", this);
                    SetNewState(EPortalState.psDown);
                    if (ServerConnectionSet.Count == 0)
                    {
                        return true;
                    }
                }
                else
                {
                    if (ServerConnectionSet.Count == 0)
                    {
                        cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal, "{0} Has no server connections so we can go down instantly", this);
                        // If there are no connections, we can go down instantly
                        SetNewState(EPortalState.psDown);
                        return true;
                    }
                    else
                    {
                        cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal, "{0} Has server connections so we are going down with signalling", this);
                        // There is some portal connection, we have to signal the portal user to go down
                        SetNewState(EPortalState.psGoingDown);
                    }
                }

                _TxMes.Clear();
                _TxMes.CMessageType.Present = true;
                _TxMes.CMessageType.eMesType.Value = PortalMessage.EMessageType.mtStateChange;
                _TxMes.CState.Present = true;
                // The state just set picks the message: psDown sends mtDown, and psGoingDown sends
                // mtRequestDown.
                _TxMes.CState.eState.Value = (_myState == EPortalState.psDown) ? PortalMessage.EState.mtDown : PortalMessage.EState.mtRequestDown;
                foreach (ServerConnection con in ServerConnectionSet)
                {
                    // Connections set to csGoingDown are the ones ConnectionDownAck waits on; each
                    // must reach csDown before the portal goes down.
                    if (_myState == EPortalState.psGoingDown)
                    {
                        //The server connection keeps this in mind and will answer with a mtAckDown, the disableComplete will then be absorbed
                        con.SetNewState(ServerConnection.EConnectionState.csGoingDown);
                    }
                    else
                    {
                        con.SetNewState(ServerConnection.EConnectionState.csDown);
                    }
                    con.Send(_TxMes);
                }

                // True only when the portal is fully down now; false means DisableCompleted will
                // come later.
                return (_myState == EPortalState.psDown);
            }
        }

        #region From IConfigured
        void Cynotor.Ng.Connections.Configured.IConfigured.Connected(object systemReferenceConfigured, object clientReferenceServer, object systemReferenceConnection, out Cynotor.Ng.Connections.IConnection interfaceConnection, ref object clientReferenceConnection)
        {
            // Builds the ServerConnection with this instance as its callback, stores it, tells the
            // application, then sends an identification carrying process info and the current
            // portal state.
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal))
            {
                ServerConnection Con = new ServerConnection(systemReferenceConnection,
                                                            this,
                                                            this._iDistribution,
                                                            this._iDistributionSize);
                // Hands the new connection back through the out parameter as its connection
                // interface.
                interfaceConnection = Con;

                _dbsConnections.AddConnection(Con);
                cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal, "{0} Created and stored new serverconnection", this);

                _ServerItfStatus.Connected(Con.PortalCon);
                cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal, "{0} Notified application of new connection", this);

                // Send a message to the portal client containing the own portal state with other process information
                _TxMes.Clear();
                _TxMes.CMessageType.Present = true;
                _TxMes.CMessageType.eMesType.Value = PortalMessage.EMessageType.mtIdentification;
                _TxMes.CProcessInfo.Present = true;
                _TxMes.CProcessInfo.iInstanceNumber = cynotor.ng.ApplicationInstanceNumber;
                _TxMes.CProcessInfo.sInstanceString = cynotor.ng.ApplicationInstance;
                _TxMes.CProcessInfo.iDistribution = _iDistribution;
                _TxMes.CProcessInfo.iDistributionSize = _iDistributionSize;
                _TxMes.CProcessInfo.sName = _sPortalName;
                _TxMes.CProcessInfo.sVersion = cynotor.ng.ApplicationVersion;
                _TxMes.CProcessInfo.sComputerName = System.Environment.MachineName;
                _TxMes.CState.Present = true;
                // Only an up portal moves the new connection to csUp. Both psGoingDown and psDown
                // are reported as mtDown, so a connection arriving during a disable is never asked
                // for a down acknowledgement.
                switch (_myState)
                {
                case EPortalState.psUp:
                        Con.SetNewState(ServerConnection.EConnectionState.csUp);
                        _TxMes.CState.eState.Value = PortalMessage.EState.mtUp;
                        break;
                    case EPortalState.psGoingDown:
                    case EPortalState.psDown:
                        _TxMes.CState.eState.Value = PortalMessage.EState.mtDown;
                        break;
                }
                Con.Send(_TxMes);
                cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal, "{0} Written status to client", this);
            }
        }

        #endregion From IConfigured

        #region From IServerConnection

        /// <summary>
        /// Somebody wants to start a session
        /// For this the use a portalV2 client
        /// </summary>
        [Obsolete("Please use PortalV2")]
        void IServerConnection.ServerSessionStarted(byte[] buf, int iBufLen, ServerSession session)
        {            
            // Obsolete path: a decode failure fails the session; otherwise the decoded shared
            // message and the session go to the application.
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal))
            {
                cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal, "{0} received message {1} with len {2}", this, session, iBufLen);

                if (!_userMessage.Decode(buf, iBufLen))
                {
                    cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal, "Could not decode to usermessage");
                    session.Fail("Could not decode user supplied message");
                    return;
                }

                _ServerItfMessages.SessionStart(_userMessage, session);
            }
        }

        [Obsolete("Please use PortalV2")]
        void IServerConnection.ServerSessionMessage(byte[] buf, int iBufLen, ServerSession session)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal))
            {
                // A failed decode fails the session instead of delivering a message to it.
                if (!_userMessage.Decode(buf, iBufLen))
                {
                    cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal, "Could not decode to usermessage");
                    session.Fail("Could not decode the user supplied message");
                    return;
                }

                session.SessionMessageReceived(_userMessage);
            }
        }

        /// <summary>
        /// Notifications that fail to decode are dropped with only a trace; nothing is sent back to
        /// the connection.
        /// </summary>
        void IServerConnection.NotificationReceived(byte[] buf, int iBufLen, ServerConnection ServerCon)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal))
            {
                cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal, "{0} received notification from {1} with len {2}", this, ServerCon, iBufLen);

                if (!_userMessage.Decode(buf, iBufLen))
                {
                    cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal, "Could not decode to usermessage");
                    return;
                }

                _ServerItfMessages.Notification(_userMessage, ServerCon.PortalCon);
            }
        }

        void IServerConnection.RemoteSessionEndRcvd(byte[] buf, int iBufLen, ServerSession session)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal))
            {
                // A null or empty buffer means the end carries no message; a failed decode also
                // ends the session with null rather than failing it.
                if (buf != null && iBufLen > 0)
                {
                    if (!_userMessage.Decode(buf, iBufLen))
                    {
                        cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal, "Could not decode usermessage");
                        session.RemoteSessionEnd(null);
                    }
                    else
                    {
                        session.RemoteSessionEnd(_userMessage);
                    }
                }
                else
                {
                    session.RemoteSessionEnd(null);
                }
            }
        }


        void IServerConnection.ConnectionDownAck(ServerConnection ServerCon)
        {
            // Only acts while going down. It returns as soon as any connection is not csDown, so
            // with three connections the first two acks change nothing and the third moves the
            // portal to psDown, which triggers DisableCompleted.
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal))
            {
                cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal, "{0} Received ConnectionDownAck", this);
                if (_myState == EPortalState.psGoingDown)
                {
                    List<ServerConnection> Cols = _dbsConnections.GetList;
                    foreach (ServerConnection Con in Cols)
                    {
                        if (Con.MyState != ServerConnection.EConnectionState.csDown)
                        {
                            cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal, "{0} is not down, so not completely down yet", Con);
                            return;
                        }
                    }
                    cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal,
                                        "All server connections are down, so we change state to down");

                    SetNewState(EPortalState.psDown);
                }
            }
        }

        void IServerConnection.Disconnected(ServerConnection ServerCon, PortalInfo portalInfo)
        {
            // The connection is removed from the portal list and reported to the application
            // first; it is then taken out of its client distribution, found by the client name and
            // index in portalInfo.
            _dbsConnections.RemoveConnection(ServerCon);
            _ServerItfStatus.Disconnected(ServerCon.PortalCon);

            // Remove connection from list of client connections
            ClientDistributionSet Set = _dbsClientDistr.Fetch(portalInfo.ClientName);
            if (Set == null)
            {
                cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal, "{0} This connection was not registered", this);
                return;
            }

            ClientDistribution Dis = Set.Fetch(portalInfo.ClientDistribution);
            if (Dis == null)
            {
                cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal,
                                    "Very strange we should always be capable to retrieve the distribution {0} of {1}",
                                    portalInfo.ClientDistribution, portalInfo.ClientDistributionSize);
                return;
            }

            Dis.RemoveConnection(ServerCon);
        }

        void IServerConnection.ConnectStatus(ServerConnection ServerCon, PortalInfo portalInfo)
        {
            _ServerItfStatus.ConnectStatus(ServerCon.PortalCon, portalInfo);
            // The application hears the status first. Then csUp adds the connection to its client
            // distribution, csWaitOnId changes nothing, and every other state removes it.
            switch (portalInfo.State)
            {
                case PortalInfo.ClientState.csWaitOnId:
                    // Do nothing for now
                    break;
                case PortalInfo.ClientState.csUp:
                {
                    // New client just came up, add to the list
                    ClientDistributionSet Set = _dbsClientDistr.Fetch(portalInfo.ClientName);
                    if (Set == null)
                    {
                        // A set is created on first report with that client's distribution size;
                        // later clients with the same name reuse that size.
                        Set = new ClientDistributionSet(portalInfo.ClientName, portalInfo.ClientDistributionSize);
                        _dbsClientDistr.AddSet(portalInfo.ClientName, Set);
                    }

                    ClientDistribution Dis = Set.Fetch(portalInfo.ClientDistribution);
                    if (Dis == null)
                    {
                        cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal,
                                            "Very strange we should always be capable to retrieve the distribution {0} of {1}",
                                            portalInfo.ClientDistribution, portalInfo.ClientDistributionSize);
                        return;
                    }

                    Dis.AddConnection(ServerCon);
                    break;
                }
                default:
                {
                    // Client has gone down, so remove from the list
                    ClientDistributionSet Set = _dbsClientDistr.Fetch(portalInfo.ClientName);
                    if (Set == null)
                    {
                        // The removal path also creates a missing set, so a name reported down
                        // before ever being up still ends up with an empty set.
                        Set = new ClientDistributionSet(portalInfo.ClientName, portalInfo.ClientDistributionSize);
                        _dbsClientDistr.AddSet(portalInfo.ClientName, Set);
                    }

                    ClientDistribution Dis = Set.Fetch(portalInfo.ClientDistribution);
                    if (Dis == null)
                    {
                        cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.Portal,
                                            "Very strange we should always be capable to retrieve the distribution {0} of {1}",
                                            portalInfo.ClientDistribution, portalInfo.ClientDistributionSize);
                        return;
                    }
                    Dis.RemoveConnection(ServerCon);
                    break;
                }
            }
        }
        #endregion From IServerConnection
    }
}
