/*
 * Client side of a partitioned portal: it registers with the configured-connections layer on
 * construction and builds a Connection for each connection that layer reports. It keeps an array
 * of Distribution slots indexed by partition number. Requests and notifications go to a slot
 * chosen from the low 32 bits of a 64-bit hash modulo the distribution size, so nothing can be
 * sent until SetDistributionSize has set a size. ConnectionUp and ConnectionDown fill and drain
 * the slots and switch the whole-service state, and RequestFailed reposts failed sessions to the
 * same slot. Stop cancels the registration and clears the user interface.
 */
using System;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Fcr;
using static Cynotor.Ng.Fcr.StatusInterfaceData;
using Cynotor.Ng.Connections.Configured;
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Portal.Client.Private
{
    ////////////////////////////////////////////////////////////////////////////////
    //	CLientInstance
    ////////////////////////////////////////////////////////////////////////////////
    internal class ClientInstance : IConfigured, IConnection
    {
        /// <summary>
        /// Whole-service state: dsUp only while every partition can process requests, dsDown
        /// otherwise. It starts at dsDown and changes only in ConnectionUp, ConnectionDown and
        /// SetDistributionSize, which also tell the user.
        /// </summary>
        public enum EDistriState { dsUp, dsDown };

        /// <summary>
        /// Passed to the configured-connections Start call and written into every status report,
        /// and ToString puts it into trace lines.
        /// </summary>
        private string _sPortalName;
        /// <summary>
        /// A single message object shared by all connections: every new Connection receives it, and
        /// each incoming server notification is decoded into it.
        /// </summary>
        private CMessage _cClientMessage;
        /// <summary>
        /// Receives connection and portal up/down events; Stop sets it to null, and every call
        /// through it is null-checked, so events after Stop are not forwarded.
        /// </summary>
        private IPortalClient _cItf;
        /// <summary>
        /// Optional; while null, incoming server notifications are traced and dropped.
        /// </summary>
        private IClientNotification _cItfClientNotify;
        /// <summary>
        /// Stays 0 until the first SetDistributionSize call, and while it is 0 SessionStart and
        /// SendNotification send nothing and return false.
        /// </summary>
        private int _iDistributionSize;
        /// <summary>
        /// Holds one Distribution per partition index, length equal to _iDistributionSize; it is
        /// null before the first SetDistributionSize and is replaced whole on every size change.
        /// </summary>
        private Distribution[] _arrDistribution;
        private EDistriState _myState;
        /// <summary>
        /// This client's own partition and partition count from the configuration; they are only
        /// handed to each new Connection and play no part in routing here.
        /// </summary>
        private int _iMyDistribution, _iMyDistributionSize;

        /// <summary>
        /// Source for CreateNewRef; starts at 0 and only ever counts up.
        /// </summary>
        private long _iRefSource;
        /// <summary>
        /// Handle filled in by Start; Stop needs it to cancel the registration.
        /// </summary>
        private Object _SystemReferenceConfigured;

        ////////////////////////////////////////////////////////////////////////////
        //	ClientInstance
        ////////////////////////////////////////////////////////////////////////////
        public ClientInstance(dataClientRegistration regData, dataClientConfig config)
        {
            _cClientMessage = regData.CodingClass;
            _cItf = regData.Itf;
            _cItfClientNotify = regData.ItfClientNotification;
            _sPortalName = regData.PortalName;
            _iMyDistributionSize = config.MyDistributionSize;
            _iMyDistribution = config.MyDistribution;

            _iRefSource = 0;
            _myState = EDistriState.dsDown;
            _iDistributionSize = 0;
            _arrDistribution = null;

            // Registration is the last step, so every field is already set when the configured
            // layer calls Connected on this instance.
            cynotor.ng.connections.configured.Start(this, null, out _SystemReferenceConfigured, _sPortalName);
        }

        ////////////////////////////////////////////////////////////////////////////
        //	Stop
        ////////////////////////////////////////////////////////////////////////////
        public void Stop()
        {
            // Cancel runs only if Start returned a handle, and the handle is passed by ref so
            // Cancel can change the field.
            if (_SystemReferenceConfigured != null)
            {
                cynotor.ng.connections.configured.Cancel(ref _SystemReferenceConfigured);
            }
            // Only the event interface is cleared; _cItfClientNotify stays set, so server
            // notifications can still be delivered after Stop.
            _cItf = null;
        }

        ////////////////////////////////////////////////////////////////////////////
        //	SessionStart
        ////////////////////////////////////////////////////////////////////////////
        public bool SessionStart(CMessage message, IClientSession itf, Object UserReference, bool bAutoRepost, long i64HashValue, out ClientSession session)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                // CreateNewRef is read here, so the counter advances and a session is returned in
                // the out parameter even when the call then returns false.
                session = new ClientSession(message, itf, UserReference, bAutoRepost, i64HashValue, CreateNewRef);

                // The status message starts as eOk and is turned into eError only when no
                // distribution is known; it is sent in both cases with the same description.
                StatusMessage statusMsg = new StatusMessage(StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorPortalClient);
                statusMsg.AddKeyField(StatusInterfaceData.EField.eFieldDescription, "Distribution is not known yet");
                statusMsg.AddKeyField(StatusInterfaceData.EField.eFieldPortalname, _sPortalName);

                if (_iDistributionSize == 0)
                {
                    statusMsg.ErrorType = StatusInterfaceData.EErrorType.eError;
                    cynotor.ng.fcr.Send(statusMsg);
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "Distribution is not known yet");
                    return false;
                }
                cynotor.ng.fcr.Send(statusMsg);

                int iDistribution;
                // The mask keeps the low 32 bits, e.g. hash 0x100000007 gives 7, and with size 4
                // that is slot 3. A masked value with bit 31 set turns negative in the cast
                // (0xFFFFFFFF is -1, and -1 % 4 = -1). Abs then gives 1. Because the remainder is
                // taken before Abs, the index always lies in 0 to size-1.
                iDistribution = Math.Abs((int)(session.HashValue & 0xFFFFFFFF) % _iDistributionSize);
                cynotor.ng.logtrace.FwTrace(Activity.Portal, "Calculated distribution to send to is {0} (Hash:{{{1}}} DistriSize:{{{2}}})", iDistribution, session.HashValue, _iDistributionSize);

                // The same helper is used when RequestFailed reposts a session.
                return SendSessionStart(session, iDistribution);
            }
        }

        ////////////////////////////////////////////////////////////////////////////
        //	SendNotification
        ////////////////////////////////////////////////////////////////////////////
        public bool SendNotification(CMessage message, long i64HashValue)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                StatusMessage statusMsg = new StatusMessage(StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorPortalClient);
                statusMsg.AddKeyField(StatusInterfaceData.EField.eFieldDescription, "Distribution is not known yet");
                statusMsg.AddKeyField(StatusInterfaceData.EField.eFieldPortalname, _sPortalName);

                if (_iDistributionSize == 0)
                {
                    statusMsg.ErrorType = StatusInterfaceData.EErrorType.eError;
                    cynotor.ng.fcr.Send(statusMsg);
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "Distribution is not known yet");
                    return false;
                }
                cynotor.ng.fcr.Send(statusMsg);

                int iDistribution;
                // Same routing as SessionStart, so a notification and a session with equal hashes
                // go to the same slot.
                iDistribution = Math.Abs((int)(i64HashValue & 0xFFFFFFFF) % _iDistributionSize);
                cynotor.ng.logtrace.FwTrace(Activity.Portal, "Calculated distribution to send to is {0} (Hash:{{{1}}} DistriSize:{{{2}}})", iDistribution, i64HashValue, _iDistributionSize);

                // Encode must run before EncodedBuffer and EncodedBufferSize are read.
                message.Encode();

                return PrivSendNotification(message.EncodedBuffer, message.EncodedBufferSize, iDistribution);
            }
        }

        ////////////////////////////////////////////////////////////////////////////
        //	ToString
        ////////////////////////////////////////////////////////////////////////////
        public override string ToString()
        {
            // Used as the {0} prefix in this class's trace lines.
            return string.Format ("ClientInstance Name{{{0}}}", _sPortalName);
        }

        ////////////////////////////////////////////////////////////////////////////
        //	PrivSendNotification
        ////////////////////////////////////////////////////////////////////////////
        private bool PrivSendNotification(byte[] buf, int iLength, int iDistribution)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Trying to send notification with length {{{1}}}", this, iLength);

                // The index is not checked here; both callers keep it in range by the modulo on
                // the current distribution size. The slot's result is passed back unchanged.
                if (_arrDistribution[iDistribution].SendNotification(buf, iLength))
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Successfully sent notification", this);
                    return true;
                }
                else
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Failed sending notification", this);
                    return false;
                }
            }
        }

        ////////////////////////////////////////////////////////////////////////////
        //	SendSessionStart
        ////////////////////////////////////////////////////////////////////////////
        private bool SendSessionStart(ClientSession session, int iDistribution)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                // Hands the session to the chosen slot. A false result is only traced here; the
                // caller decides whether the user is told.
                if (_arrDistribution[iDistribution].SendRequest(session))
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Successfully sent initial message {{{1}}}", this, session);
                    return true;
                }
                else
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Failed sending initial message {{{1}}}", this, session);
                    return false;
                }
            }
        }

        ////////////////////////////////////////////////////////////////////////////
        //	cynotorConfigured.Connected
        ////////////////////////////////////////////////////////////////////////////
        void IConfigured.Connected(Object systemReferenceConfigured, Object clientReferenceServer, Object systemReferenceConnection, out Cynotor.Ng.Connections.IConnection interfaceConnection, ref Object clientReferenceConnection)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Instantiate a new connection", this);

                // Each reported connection gets its own Connection object that calls back into
                // this instance and shares the message object. It joins a slot only later, when it
                // reports ConnectionUp.
                Connection con = new Connection(systemReferenceConnection, this, _cClientMessage, _iMyDistribution, _iMyDistributionSize);
                interfaceConnection = con;

                cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Notify user a new connection exists", this);
                // The user gets the connection's PortalCon, not the internal Connection.
                if (_cItf != null)
                    _cItf.Connected(con.PortalCon);
            }
        }

        ////////////////////////////////////////////////////////////////////////////
        //	cynotor.Ng.Portal.Client.Connection.RequestFailed
        ////////////////////////////////////////////////////////////////////////////
        void IConnection.RequestFailed(bool bConnectionLost, ClientSession session, string sReason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                // Reposts any failure that is not a lost connection, and a lost-connection failure
                // only if the session asked for auto-repost; every other case falls through to
                // report the failure.
                if (!bConnectionLost || ((bConnectionLost) && (session.AutoRepostOnDisconnect)))
                {
                    int iDistribution;
                    // Unlike the send paths, there is no mask here, but the cast to int keeps the
                    // low 32 bits in the default unchecked context, so the session is routed to
                    // the same slot as its first send.
                    iDistribution = Math.Abs((int)session.HashValue % _iDistributionSize);
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Calculated distribution to send to is {1} (Hash:{2} DistriSize:{3}", this, iDistribution, session.HashValue, _iDistributionSize);

                    // The repost limit is the slot's Size; with Size 3, a session whose
                    // RepostCount has reached 3 is failed instead of sent again.
                    if (session.RepostCount >= _arrDistribution[iDistribution].Size)
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, string.Format("{0} Too many repost{{{1}}}, so return failed to the user", this, session.RepostCount));

                        // Each failure path runs the same three steps in this order: stamp the
                        // completion time, call the session's interface, then Clear.
                        session.SetCompletedTime();
                        session.Itf.SessionFailed(session, "Max repost count exceeded");
                        session.Clear();
                        return;
                    }

                    if (!SendSessionStart(session, iDistribution))
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Reposting failed, so return the failed to the user", this);

                        session.SetCompletedTime();
                        // A failed repost reports the reason of the original failure, not a text
                        // of its own.
                        session.Itf.SessionFailed(session, sReason);
                        session.Clear();
                        return;
                    }

                    cynotor.ng.logtrace.FwTrace(Activity.Portal, string.Format("{0} Successfully reposted message:{{{1}}}", this, session.RequestRef));
                    return;
                }

                // Reached only for a lost connection on a session without auto-repost.
                cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} No auto repost on lostconnection, so return failed to the user", this);
                session.SetCompletedTime();
                session.Itf.SessionFailed(session, sReason);
                session.Clear();
            }
        }

        ////////////////////////////////////////////////////////////////////////////
        //	cynotor.Ng.Portal.Client.ClientInstance.ConnectionUp
        ////////////////////////////////////////////////////////////////////////////
        void IConnection.ConnectionUp(Connection con)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Received new active connection {{{1}}}", this, con);

                // This check also protects the case where no size is known yet: with size 0 every
                // index fails, so the null slot array is never read.
                if (con.Distribution < 0 || con.Distribution >= _iDistributionSize)
                {
                    cynotor.ng.logtrace.Log("Serious configuration error, {0} reports has distribution {1} which is outside the configured distribution size {2}", con, con.Distribution, _iDistributionSize);
                    return;
                }
                // The connection is saved before the state check so that it counts towards
                // readiness.
                _arrDistribution[con.Distribution].SaveNewConnection(con);

                // Only a down service needs the full scan; while up, one more connection cannot
                // change the state. The scan stops at the first slot that cannot process requests,
                // e.g. with size 3, slots 0 and 2 ready but slot 1 not, the state stays dsDown.
                if (_myState == EDistriState.dsDown)
                {
                    int iIndex;
                    bool bCanProcessRequests = true;
                    for (iIndex = 0; iIndex < _iDistributionSize; iIndex++)
                    {
                        if (!_arrDistribution[iIndex].CanProcessRequests)
                        {
                            bCanProcessRequests = false;
                            break;
                        }
                    }
                    if (bCanProcessRequests)
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Notify user distribution is now Up and ready to process requests", this);
                        _myState = EDistriState.dsUp;
                        // The service is first reported as up and then the user is told.
                        PortalFcrReport.ReportClientPortalUp(_sPortalName);
                        if (_cItf != null)
                            _cItf.PortalUp();
                    }
                }
            }
        }

        ////////////////////////////////////////////////////////////////////////////
        //	cynotor.Ng.Portal.ClientInstance.ConnectionDown
        ////////////////////////////////////////////////////////////////////////////
        void IConnection.ConnectionDown(Connection con)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Received connection down {{{1}}}", this, con);

                if (con.Distribution < 0 || con.Distribution >= _iDistributionSize)
                {
                    cynotor.ng.logtrace.Log("Serious configuration error, {0} reports has distribution {1} which is outside the configured distribution size {2}", con, con.Distribution, _iDistributionSize);
                    return;
                }

                // The state is checked again only if the slot really held this connection. Only
                // the affected slot is tested, because every slot could process requests while the
                // state was dsUp.
                if (_arrDistribution[con.Distribution].RemoveConnection(con))
                {
                    if (_myState==EDistriState.dsUp)
                    {
                        if (!_arrDistribution[con.Distribution].CanProcessRequests)
                        {
                            cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Notify user distribution is incomplete now, because distribution{{{1}}} is empty", this, con.Distribution);
                            _myState = EDistriState.dsDown;
                            PortalFcrReport.ReportClientPortalDown(_sPortalName);
                            if (_cItf != null)
                                _cItf.PortalDown();
                        }
                    }
                }
            }
        }

        ////////////////////////////////////////////////////////////////////////////
        //	cynotor.Ng.Portal.ClientConnection.Disconnected
        ////////////////////////////////////////////////////////////////////////////
        void IConnection.Disconnected(Connection con)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                // Only tells the user; slots are not changed here, since connections leave their
                // slot through ConnectionDown.
                cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Notify to user {{{1}}} has disconnected", this, con);
                if (_cItf != null)
                    _cItf.Disconnected(con.PortalCon);
            }
        }

        ////////////////////////////////////////////////////////////////////////////
        //	cynotor.Ng.Portal.ClientConnection.StateChange
        ////////////////////////////////////////////////////////////////////////////
        void IConnection.StateChange(Connection con, PortalInfo portalInfo)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Notify user statechange {{{1}}}/{{{2}}}", this, con, portalInfo);
                // The user gets a new PortalInfo built from the received one, not the received
                // instance itself.
                if (_cItf != null)
                    _cItf.ConnectionStatus(con.PortalCon, new PortalInfo(portalInfo));
            }
        }

        ////////////////////////////////////////////////////////////////////////////
        //	cynotor.Ng.Portal.ClientConnection.SetDistributionSize
        ////////////////////////////////////////////////////////////////////////////
        void IConnection.SetDistributionSize(int iDistributionSize)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                // Setting the same size does nothing and keeps the existing slots and their
                // connections.
                if (_iDistributionSize != iDistributionSize)
                {
                    int iIndex;

                    _iDistributionSize = iDistributionSize;
                    // The new slots start empty, and connections saved in the old ones are not
                    // carried over; the service therefore goes down and can come up again only
                    // after ConnectionUp has filled every slot once more.
                    _arrDistribution = new Distribution[_iDistributionSize];
                    for (iIndex = 0; iIndex < _iDistributionSize; iIndex++)
                    {
                        _arrDistribution[iIndex] = new Distribution(iIndex);
                    }
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Instantiated and set new distributionsize to {{{1}}}", this, iDistributionSize);
                    if (_myState == EDistriState.dsUp)
                    {
                        _myState = EDistriState.dsDown;
                        PortalFcrReport.ReportClientPortalDown(_sPortalName);
                        if (_cItf != null)
                            _cItf.PortalDown();
                    }
                }
            }
        }

        ////////////////////////////////////////////////////////////////////////////
        //	cynotor.Ng.Portal.ClientConnection.ClientNotificationReceived
        ////////////////////////////////////////////////////////////////////////////
        void IConnection.ClientNotificationReceived(Connection con, byte[] buf, int iBufLen)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                // Tested first, so no decoding is done when nobody listens.
                if (_cItfClientNotify == null)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Ignored server notification because notify interface is null", this);
                    return;
                }

                // The buffer is decoded into the shared message object. The user receives that
                // same object, whose content the next decode replaces.
                if (!_cClientMessage.Decode(buf, iBufLen))
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Ignored server notification because a decode error occurred", this);
                    return;
                }

                cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Delivering server notification", this);
                _cItfClientNotify.ClientNotification(con.PortalCon, _cClientMessage);
            }
        }

        /////////////////////////////////////////////////////////////////////////////
        //	CreateNewRef
        /////////////////////////////////////////////////////////////////////////////
        private long CreateNewRef
        {
            get
            {
                // Post-increment: the first reference handed out is 0, then 1, and so on.
                return _iRefSource++;
            }
        }
    }
}
