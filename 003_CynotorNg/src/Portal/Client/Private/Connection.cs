/*
 * Client side of a portal link: tracks the server's up/down state and routes client sessions over
 * one transport connection. The constructor sends an identification message. Transport callbacks
 * (Data, Stopped) decode each frame into one shared receive message, and handleMessage passes it
 * to the handler for the current state. The public Send* methods fill one shared transmit message
 * and pass it to Send, which stamps the portal version, encodes it and writes it. Pending sessions
 * live in _dbsSession keyed by request reference; shutdown waits in stGoingDown until that store
 * drains, then acknowledges with an ack-down before moving to stDown.
 */
using System;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Portal.Private;

namespace Cynotor.Ng.Portal.Client.Private {
    internal class Connection : Ng.Connections.IConnection  {
        /// <summary>
        /// Holds the connection state used by every send guard and by the state dispatch, plus the
        /// server identity copied from its identification message.
        /// </summary>
        PortalInfo _cInfo;
        /// <summary>
        /// Single receive message that every incoming frame is decoded into; each handler reads
        /// only the frame being processed.
        /// </summary>
        PortalMessage _RxMes;
        /// <summary>
        /// Single transmit message that each send path clears and refills before calling Send, so
        /// no earlier fields leak into the next outgoing message.
        /// </summary>
        PortalMessage _TxMes;
        /// <summary>
        /// Caller-supplied message instance that the endpoint payload of each server response is
        /// decoded into before it goes to the session callbacks.
        /// </summary>
        Messaging.CMessage _UserMessage;
        /// <summary>
        /// Transport handle passed to the configured connection's Send; Clear nulls it when the
        /// transport stops.
        /// </summary>
        Object _SystemReferenceConnection;
        /// <summary>
        /// Owner callback interface notified of state changes, failures, notifications and
        /// disconnection; nulled by Clear once the transport has stopped.
        /// </summary>
        IConnection _itf;
        /// <summary>
        /// Store of pending client sessions keyed by request reference; its emptiness decides when
        /// a going-down connection may acknowledge and drop to stDown.
        /// </summary>
        dbsSession _dbsSession;
        PortalConnection _portalCon;

        public Connection(Object systemReferenceConnection, IConnection itf, Messaging.CMessage UserMessage, int iMyDistribution, int iMyDistributionSize) {
            _cInfo = new PortalInfo();
            _SystemReferenceConnection = systemReferenceConnection;
            // Resolved once from the transport handle; it appears in ToString and therefore in
            // every trace line of this class.
            RemoteEndpoint = cynotor.ng.connections.configured.connection.RemoteEndPoint(systemReferenceConnection);
            _RxMes = new PortalMessage();
            _TxMes = new PortalMessage();
            _itf = itf;
            _dbsSession = new dbsSession();
            _UserMessage = UserMessage;
            _cInfo.MyDistribution = iMyDistribution;
            _cInfo.MyDistributionSize = iMyDistributionSize;
            // Built from the same transport handle and exposed through PortalCon for the owner to
            // use.
            _portalCon = new PortalConnection(systemReferenceConnection);
            // Tell the portal server who we are
            _TxMes.CMessageType.Present = true;
            _TxMes.CMessageType.eMesType.Value = PortalMessage.EMessageType.mtIdentification;
            _TxMes.CProcessInfo.Present = true;
            _TxMes.CProcessInfo.sName = cynotor.ng.ApplicationName;
            _TxMes.CProcessInfo.iDistribution = iMyDistribution;
            _TxMes.CProcessInfo.iDistributionSize = iMyDistributionSize;
            _TxMes.CProcessInfo.iInstanceNumber = cynotor.ng.ApplicationInstanceNumber;
            _TxMes.CProcessInfo.sInstanceString = cynotor.ng.ApplicationInstance;
            _TxMes.CProcessInfo.sVersion = cynotor.ng.ApplicationVersion;
            _TxMes.CProcessInfo.sComputerName = System.Environment.MachineName;

            // Sent at once on construction; the server's reply is processed by
            // handlEConnectionStateWaitingOnDistribution while the state is
            // stWaitingOnDistribution.
            Send(_TxMes);
        }

        /// <summary>
        /// Starts a session: the request's encoded start message goes out as a client message
        /// tagged with its RequestRef. Only after Send returns true is the session stored and bound
        /// to this connection, so responses carrying that id can be matched in
        /// handleRequestResponse.
        /// </summary>
        public bool SendClientMessage(ClientSession request) {
            using (CLogTrace.FwFunctionEntry(Activity.Portal)) {

                // Requests are accepted only in stUp; in stGoingDown or stDown the caller gets
                // false and must use another connection.
                if (_cInfo.State != PortalInfo.EConnectionState.stUp) {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Request not send because state is not Up", this);
                    return false;
                }

                _TxMes.Clear();
                _TxMes.CMessageType.Present = true;
                _TxMes.CMessageType.eMesType.Value = PortalMessage.EMessageType.mtClientMessage;
                _TxMes.CQuery.Present = true;
                _TxMes.CQuery.i64QueryId = request.RequestRef;
                _TxMes.CQuery.eReserved.Value = PortalMessage.EReserved.reservedValue;
                _TxMes.CEndPointMsg.Present = true;
                _TxMes.CEndPointMsg.binMessage = request.SessionStartMessageEncodedBuffer;

                if (Send(_TxMes)) {
                    _dbsSession.Store(request);
                    request.SetUsedConnection(this);
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Sends a further payload inside an existing session. It needs both stUp and a stored
        /// session for i64Ref; otherwise it returns false and sends nothing.
        /// </summary>
        public bool SendMessage(byte[] buf, int iBufLen, long i64Ref) {
            using (CLogTrace.FwFunctionEntry(Activity.Portal)) {

                if (_cInfo.State != PortalInfo.EConnectionState.stUp) {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Request not send because state is not Up", this);
                    return false;
                }

                if (_dbsSession.Fetch(i64Ref) == null) {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Request not send because no session is present with id{{{1}}}", this, i64Ref);
                    return false;
                }

                _TxMes.Clear();
                _TxMes.CMessageType.Present = true;
                _TxMes.CMessageType.eMesType.Value = PortalMessage.EMessageType.mtClientMessage;
                _TxMes.CQuery.Present = true;
                _TxMes.CQuery.i64QueryId = i64Ref;
                _TxMes.CQuery.eReserved.Value = PortalMessage.EReserved.reservedValue;
                _TxMes.CEndPointMsg.Present = true;
                _TxMes.CEndPointMsg.binMessage = buf;

                // Unlike SendClientMessage, nothing is stored here because the session is already
                // pending.
                return Send(_TxMes);
            }
        }
        /// <summary>
        /// Cancels a pending request locally by dropping it from the session store, so later server
        /// messages carrying its id are ignored by handleRequestResponse. Returns false when the
        /// request is not pending.
        /// </summary>
        public bool SendCancel(ClientSession request) {
            using (CLogTrace.FwFunctionEntry(Activity.Portal)) {

                if (!_dbsSession.Exists(request)) {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} mtCancelRequest not send because no request with id {{{1}}} is pending", this, request.RequestRef);
                    return false;
                }

                // Dropping the session here means a later SendSessionStop for the same reference
                // finds nothing to remove and only traces.
                _dbsSession.Remove(request.RequestRef);

                cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Successfully sent mtCancelRequest", this);

                return true;
            }
        }
        /// <summary>
        /// Notifications carry no query id, so they are not tied to any session and nothing is
        /// stored; like requests, they are accepted only in stUp.
        /// </summary>
        public bool SendNotification(byte[] buf, int iLength) {
            using (CLogTrace.FwFunctionEntry(Activity.Portal)) {

                if (_cInfo.State != PortalInfo.EConnectionState.stUp) {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Notification not send because state is not Up", this);
                    return false;
                }

                _TxMes.Clear();
                _TxMes.CMessageType.Present = true;
                _TxMes.CMessageType.eMesType.Value = PortalMessage.EMessageType.mtNotificationForServer;
                _TxMes.CEndPointMsg.Present = true;
                // Copies only the first iLength bytes of buf into the endpoint message.
                _TxMes.CEndPointMsg.binMessage.Set(buf, iLength);

                return Send(_TxMes);
            }
        }
        /// <summary>
        /// Server distribution, instance and related values stay at PortalInfo defaults until an
        /// identification message has been received.
        /// </summary>
        public int Distribution { get { return _cInfo.ServerDistribution; } }
        public string Instance { get { return _cInfo.ServerInstance; } }
        public string RemoteEndpoint { get; private set; }
        public PortalConnection PortalCon { get { return _portalCon; } }
        /// <summary>
        /// Ends a session from the client side. The session is removed first, and only an existing
        /// session leads to a stop message, optionally with an encoded closing message. In
        /// stGoingDown, removing the last session completes the shutdown handshake.
        /// </summary>
        public void SendSessionStop(long _i64RequestRef, Messaging.CMessage message) {
            using (CLogTrace.FwFunctionEntry(Activity.Portal)) {

                if (_dbsSession.Remove(_i64RequestRef)) {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Removed session:{{{1}}}", this, _i64RequestRef);
                    // Only stDown suppresses the stop message; in stUp, stGoingDown or
                    // stWaitingOnDistribution it is still sent.
                    if (_cInfo.State == PortalInfo.EConnectionState.stDown) {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} mtCancelRequest not send because state is Down", this);
                        return;
                    }
                    _TxMes.Clear();
                    _TxMes.CMessageType.Present = true;
                    _TxMes.CMessageType.eMesType.Value = PortalMessage.EMessageType.mtStopSession;
                    _TxMes.CQuery.Present = true;
                    _TxMes.CQuery.i64QueryId = _i64RequestRef;
                    _TxMes.CQuery.eReserved.Value = PortalMessage.EReserved.reservedValue;
                    if (message != null) {
                        // The closing message is encoded here so its EncodedBuffer and
                        // EncodedBufferSize are current before being copied into the portal
                        // message.
                        message.Encode();
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} prepare to send with message", this);
                        _TxMes.CEndPointMsg.Present = true;
                        _TxMes.CEndPointMsg.binMessage.Set(message.EncodedBuffer, message.EncodedBufferSize);
                    }
                    else {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} prepare to send without message", this);
                    }

                    Send(_TxMes);

                    // Same drain check as in handleRequestResponse: when this was the last pending
                    // session during shutdown, send the ack-down and settle in stDown.
                    if (_cInfo.State == PortalInfo.EConnectionState.stGoingDown) {
                        if (_dbsSession.IsEmpty) {
                            SendAckDown();
                            SetNewState(PortalInfo.EConnectionState.stDown);
                        }
                    }
                }
                else {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Not removed request:{{{1}}} because it did not exist", this, _i64RequestRef);
                }
            }
        }
        public override string ToString() {
            // Braces are escaped as doubled braces in the format string, so the output reads like
            // "Connection Dist{2} Inst{a} Ip{...}".
            return string.Format("Connection Dist{{{0}}} Inst{{{1}}} Ip{{{2}}}", _cInfo.ServerDistribution, _cInfo.ServerInstance, RemoteEndpoint);
        }
        #region Ng.Connections.IConnection interface
        /// <summary>
        /// Transport callback for received bytes; a frame that fails to decode is traced and
        /// dropped without changing state.
        /// </summary>
        void Ng.Connections.IConnection.Data(Object systemReference, Object clientReference, byte[] data, int offset, int count) {
            using (CLogTrace.FwFunctionEntry(Activity.Portal)) {

                // Traces count - offset as the length; for offset 0 this equals count.
                cynotor.ng.logtrace.TraceFunctionParameter(0, "iLength", count - offset);

                if (!_RxMes.Decode(data, offset, count) ) {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Error decoding data received", this);
                    return;
                }
                cynotor.ng.logtrace.TraceMultiLineFunctionParameter(0, "message", _RxMes);
                handleMessage();
            }
        }
        /// <summary>
        /// Transport loss: every pending session fails with bConnectionLost true, then the owner
        /// hears ConnectionDown and Disconnected. Clear runs last because the calls before it still
        /// need _itf.
        /// </summary>
        void Ng.Connections.IConnection.Stopped(Object systemReference, Object clientReference, Boolean bAbnormal, String abnormalReason) {
            using (CLogTrace.FwFunctionEntry(Activity.Portal)) {

                ReportInflightMessagesFailed(true, string.Format("{0} Lost connection", this));
                cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Notify connection down (Disconnected)", this);
                _itf.ConnectionDown(this);
                _itf.Disconnected(this);
                Clear();
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Routes a decoded frame by the connection state. Client notifications are handled before
        /// the state switch and so are delivered in every state.
        /// </summary>
        private void handleMessage() {
            using (CLogTrace.FwFunctionEntry(Activity.Portal)) {

                if (_RxMes.CMessageType.Present == false) {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Message type not present in message", this);
                    return;
                }
                if (_RxMes.CMessageType.eMesType.Value == PortalMessage.EMessageType.mtNotificationForClient) {
                    if (!_RxMes.CEndPointMsg.Present) {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Notification does not contain an endpoint message??, so ignored", this);
                        return;
                    }
                    _itf.ClientNotificationReceived(this, _RxMes.CEndPointMsg.binMessage.Value, _RxMes.CEndPointMsg.binMessage.BufferLength);
                    return;
                }

                // stWaitingOnDistribution, stDown, stGoingDown and stUp each have a handler; any
                // other state value falls through the switch and the message is dropped.
                switch(_cInfo.State) {
                case PortalInfo.EConnectionState.stWaitingOnDistribution:
                    handlEConnectionStateWaitingOnDistribution();
                    break;
                case PortalInfo.EConnectionState.stDown:
                    handlEConnectionStateDown();
                    break;
                case PortalInfo.EConnectionState.stGoingDown:
                    handlEConnectionStateGoingDown();
                    break;
                case PortalInfo.EConnectionState.stUp:
                    handlEConnectionStateUp();
                    break;

                }
            }
        }
        /// <summary>
        /// Handles the handshake reply. An identification records the server's distribution,
        /// instance, name and version and announces the distribution size. Its optional state field
        /// then picks stUp or stDown, and a missing state field means stDown.
        /// </summary>
        private void handlEConnectionStateWaitingOnDistribution() {
            using (CLogTrace.FwFunctionEntry(Activity.Portal)) {

                if (_RxMes.CMessageType.Present == false) {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} No message type present??", this);
                    return;
                }

                switch (_RxMes.CMessageType.eMesType.Value) {
                case PortalMessage.EMessageType.mtIdentification:
                    if (_RxMes.CProcessInfo.Present == false) {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Identification received but no process info present", this);
                        return;
                    }
                    // Server distribution is taken as sent; no range check is made on it.
                    _cInfo.ServerDistribution = _RxMes.CProcessInfo.iDistribution.Value;

                    // iInstanceNumber is not filled by the .net side so if we get 0 in the iInstanceNumber... If the c++ side
                    // receives a string then it will override the instance number!

                    if (_RxMes.CProcessInfo.sInstanceString.Value.Length == 0)
                        _cInfo.ServerInstance = _RxMes.CProcessInfo.iInstanceNumber.Value.ToString();
                    else
                        _cInfo.ServerInstance = _RxMes.CProcessInfo.sInstanceString.Value;

                    // A size of 0 is treated as 1, so an unset value still gives the owner a
                    // usable size; a negative size is kept and is never announced.
                    _cInfo.ServerDistributionSize = _RxMes.CProcessInfo.iDistributionSize.Value;
                    _cInfo.ServerName = _RxMes.CProcessInfo.sName;
                    _cInfo.ServerVersion = _RxMes.CProcessInfo.sVersion;

                    if (_cInfo.ServerDistributionSize == 0) {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Default value of serverdistribution changed to 1", this);
                        _cInfo.ServerDistributionSize = 1;
                    }
                    if (_cInfo.ServerDistributionSize > 0) {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Notify distribution size of {{{1}}} received", this, _cInfo.ServerDistributionSize);
                        _itf.SetDistributionSize(_cInfo.ServerDistributionSize);
                    }

                    // The size has already been announced at this point, even when the state field
                    // is missing and the connection goes to stDown.
                    if (_RxMes.CState.Present == false) {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} No state information present in the Identification message", this);
                        SetNewState(PortalInfo.EConnectionState.stDown);
                        return;
                    }
                    // Only mtDown and mtUp change state here; other values, such as mtRequestDown,
                    // leave the connection waiting.
                    switch(_RxMes.CState.eState.Value) {
                    case PortalMessage.EState.mtDown:
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} received down state", this);
                        SetNewState(PortalInfo.EConnectionState.stDown);
                        break;
                    case PortalMessage.EState.mtUp:
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} received up state", this);
                        SetNewState(PortalInfo.EConnectionState.stUp);
                        break;
                    }
                    break;
                // A state change can also arrive before identification. It moves the state the
                // same way but leaves the server identity unset.
                case PortalMessage.EMessageType.mtStateChange:
                    if (_RxMes.CState.Present == false) {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} No state information present in stateChange message??", this);
                        return;
                    }
                    switch (_RxMes.CState.eState.Value) {
                    case PortalMessage.EState.mtDown:
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} received down state", this);
                        SetNewState(PortalInfo.EConnectionState.stDown);
                        break;
                    case PortalMessage.EState.mtUp:
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} received up state", this);
                        SetNewState(PortalInfo.EConnectionState.stUp);
                        break;
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// In stDown only an mtUp state value brings the connection back up.
        /// </summary>
        private void handlEConnectionStateDown() {
            using (CLogTrace.FwFunctionEntry(Activity.Portal)) {

                // Both checks only trace; the switch below runs in every case, so any message
                // whose state field reads mtUp moves the connection to stUp.
                if (_RxMes.CMessageType.eMesType.Value != PortalMessage.EMessageType.mtStateChange) {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Message type {{{1}}} ignored receiving message", this, _RxMes.CMessageType.eMesType.Value);
                }
                if (_RxMes.CState.Present == false) {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Missing CState IE when receiving message", this, _RxMes.CMessageType.eMesType.Value);
                }

                switch(_RxMes.CState.eState.Value) {
                case PortalMessage.EState.mtUp:
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Received state is UP notification", this);
                    SetNewState(PortalInfo.EConnectionState.stUp);
                    break;
                default:
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Ignored state {{{1}}} notification", this, _RxMes.CState.eState.Value);
                    break;
                }
            }
        }
        /// <summary>
        /// While going down, responses and failures for pending sessions are still processed so
        /// those sessions can finish. Once the store is empty the ack-down is sent and the state
        /// becomes stDown. New requests are already refused by the stUp guards.
        /// </summary>
        private void handlEConnectionStateGoingDown() {
            using (CLogTrace.FwFunctionEntry(Activity.Portal)) {
                switch(_RxMes.CMessageType.eMesType.Value) {
                case PortalMessage.EMessageType.mtServerMessage:
                    handleRequestResponse();
                    break;
                case PortalMessage.EMessageType.mtServerFailed:
                    {
                        if (!_RxMes.CQuery.Present) {
                            cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} IE Element CQuery is missing so ignored QueryFailed message from", this);
                            return;
                        }
                        if (!_RxMes.CReason.Present) {
                            cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} IE Element CReason is missing so ignored QueryFailed message", this);
                            return;
                        }
                        ClientSession cs;
                        cs = _dbsSession.Fetch(_RxMes.CQuery.i64QueryId);
                        if (cs == null) {
                            cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Ignored, no pending query for this QueryFailed message id:{{{1}}}", this, _RxMes.CQuery.i64QueryId);
                            return;
                        }
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Delivered failed response:{{{1}}} to distribution", this, _RxMes.CQuery.i64QueryId.Value);
                        // The session is removed before RequestFailed is called, so the owner's
                        // callback sees it as no longer pending.
                        _dbsSession.Remove(_RxMes.CQuery.i64QueryId.Value);
                        _itf.RequestFailed(false, cs, _RxMes.CReason.sReason);
                        if (_dbsSession.IsEmpty) {
                            cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} We have no pending requests anymore, send ackDown request", this);
                            // With no requests left, the server is told the client has finished,
                            // completing the shutdown that began with mtDown or mtRequestDown.
                            SendAckDown();
                            SetNewState(PortalInfo.EConnectionState.stDown);
                        }
                    } break;
                case PortalMessage.EMessageType.mtStateChange:
                    if (!_RxMes.CState.Present) {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} IE Element CState is missing so ignored statechange message", this);
                        return;
                    }
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Received state is {{{1}}}", this, _RxMes.CState.eState.Value);
                    switch (_RxMes.CState.eState.Value) {
                    case PortalMessage.EState.mtUp:
                        // The server came back before draining finished; pending sessions remain
                        // stored and continue under stUp.
                        SetNewState(PortalInfo.EConnectionState.stUp);
                        break;
                    case PortalMessage.EState.mtDown:
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Remote server reports it is down", this);
                        // A hard down while draining fails all remaining sessions with
                        // bConnectionLost false, and no ack-down is sent.
                        ReportInflightMessagesFailed(false, string.Format("Remote server {0} suddenly down", this));

                        SetNewState(PortalInfo.EConnectionState.stDown);
                        break;
                    default:
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Unexpected state ignored", this);
                        break;
                    }
                    break;
                default:
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Ignored unexpected message type {{{1}}}", this, _RxMes.CMessageType.eMesType.Value);
                    break;
                }
            }
        }
        /// <summary>
        /// Normal operation: server messages and failures are matched to pending sessions. mtDown
        /// and mtRequestDown start an orderly shutdown that goes straight to stDown when nothing is
        /// pending, and otherwise to stGoingDown.
        /// </summary>
        private void handlEConnectionStateUp() {
            using (CLogTrace.FwFunctionEntry(Activity.Portal)) {

                switch(_RxMes.CMessageType.eMesType.Value) {
                case PortalMessage.EMessageType.mtServerMessage:
                    handleRequestResponse();
                    break;
                case PortalMessage.EMessageType.mtServerFailed:
                    {
                        if (!_RxMes.CQuery.Present) {
                            cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} IE Element CQuery is missing so ignored QueryFailed message", this);
                            return;
                        }
                        if (!_RxMes.CReason.Present) {
                            cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} IE Element CReason is missing so ignored QueryFailed message", this);
                            return;
                        }
                        ClientSession cs;
                        cs = _dbsSession.Fetch(_RxMes.CQuery.i64QueryId);
                        if (cs == null) {
                            cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Ignored, no pending query for this QueryFailed message id:{{{1}}}", this, _RxMes.CQuery.i64QueryId);
                            return;
                        }
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Delivered failed response:{{{1}}} to distribution", this, _RxMes.CQuery.i64QueryId.Value);
                        _dbsSession.Remove(_RxMes.CQuery.i64QueryId.Value);
                        _itf.RequestFailed(false, cs, _RxMes.CReason.sReason);
                    }
                    break;
                case PortalMessage.EMessageType.mtStateChange:
                    if (!_RxMes.CState.Present) {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} IE Element CState is missing so ignored statechange message from", this);
                        return;
                    }
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Received state is {{{1}}}", this, _RxMes.CState.eState.Value);
                    switch(_RxMes.CState.eState.Value) {
                    case PortalMessage.EState.mtDown:
                        // Older servers (version field present and below 2) get the same
                        // drain-or-ack handling as newer ones; this path only leaves out the trace
                        // line.
                        if (_RxMes.iePortalVersion.Present && _RxMes.iePortalVersion.iVersion < 2) {
                            if (_dbsSession.IsEmpty) {
                                SendAckDown();
                                SetNewState(PortalInfo.EConnectionState.stDown);
                            }
                            else {
                                SetNewState(PortalInfo.EConnectionState.stGoingDown);
                            }
                        }
                        else {
                            cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Remote server reports it is down", this);
                            if (_dbsSession.IsEmpty) {
                                SendAckDown();
                                SetNewState(PortalInfo.EConnectionState.stDown);
                            }
                            else {
                                SetNewState(PortalInfo.EConnectionState.stGoingDown);
                                // Connection is not yet down, wait for the last requests to complete
                            }
                            break;
                        }
                        break;
                    // A requested shutdown follows the same rule: ack at once when idle, otherwise
                    // drain in stGoingDown.
                    case PortalMessage.EState.mtRequestDown:
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Report to distribution we are down", this);
                        // Connection is not yet down, wait for the last requests to complete
                        if (_dbsSession.IsEmpty) {
                            SendAckDown();
                            SetNewState(PortalInfo.EConnectionState.stDown);
                        }
                        else {
                            SetNewState(PortalInfo.EConnectionState.stGoingDown);
                        }

                        break;
                    default:
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Unexpected state ignored", this);
                        break;
                    }
                    break;
                default:
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Ignored unexpected message type {{{1}}}", this, _RxMes.CMessageType.eMesType.Value);
                    break;
                }
            }
        }
        /// <summary>
        /// Matches a server message to its pending session by query id. With no endpoint payload,
        /// the session has ended without a message. If the payload will not decode, the session
        /// fails. A payload with CNotTheLastResponse is an intermediate message and the session
        /// stays open; any other payload is the final message.
        /// </summary>
        private void handleRequestResponse() {
            using (CLogTrace.FwFunctionEntry(Activity.Portal)) {

                if (!_RxMes.CQuery.Present) {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} IE Element CQuery is missing so ignored QueryResponse message", this);
                    return;
                }
                ClientSession cs;
                cs = _dbsSession.Fetch(_RxMes.CQuery.i64QueryId);
                if (cs == null) {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Ignored, no pending session for this session id:{{{1}}}", this, _RxMes.CQuery.i64QueryId);
                    return;
                }
                if (!_RxMes.CEndPointMsg.Present) {
                    // The stopped callback receives null instead of a message in this case.
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Session end received for session:{{{1}}} without message", this, _RxMes.CQuery.i64QueryId);

                    // First remove session then handle result, result triggers usage of PortalCon and that may do any kind of stuff
                    // also sending requests ..
                    cs.SetCompletedTime();
                    // The callback runs while the session is still in the store; it is removed
                    // only after the callback returns and cs.Clear has run.
                    cs.Itf.SessionStopped(cs, null);
                    cs.Clear();
                    _dbsSession.Remove(_RxMes.CQuery.i64QueryId.Value);
                }
                else if (!_UserMessage.Decode(_RxMes.CEndPointMsg.binMessage.Value, _RxMes.CEndPointMsg.binMessage.BufferLength)) {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Failed to decode endpoint message for session:{{{1}}}", this, _RxMes.CQuery.i64QueryId);

                    // First remove session then handle result, result triggers usage of PortalCon and that may do any kind of stuff
                    // also sending requests ..
                    cs.SetCompletedTime();
                    cs.Itf.SessionFailed(cs, string.Format("{0} Could not decode response from server for session:{{{1}}}", this, _RxMes.CQuery.i64QueryId));
                    cs.Clear();
                    _dbsSession.Remove(_RxMes.CQuery.i64QueryId.Value);
                }
                else {
                    cynotor.ng.logtrace.TraceMultiLineFunctionParameter(0, "message", _UserMessage);

                    // Example: a stream of three responses arrives as two marked
                    // CNotTheLastResponse, each delivered through Message, then an unmarked one
                    // delivered through SessionStopped, which also removes the session.
                    if (_RxMes.CNotTheLastResponse.Present) {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Delivered received message for session:{{{1}}}", this, _RxMes.CQuery.i64QueryId);
                        cs.Itf.Message(cs, _UserMessage);
                    }
                    else {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Stop session received with message for session:{{{1}}}", this, _RxMes.CQuery.i64QueryId);
                        // First remove session then handle result, result triggers usage of PortalCon and that may do any kind of stuff
                        // also sending requests ..
                        cs.SetCompletedTime();
                        cs.Itf.SessionStopped(cs, _UserMessage);
                        cs.Clear();
                        _dbsSession.Remove(_RxMes.CQuery.i64QueryId.Value);
                    }
                }
                // Every completed response can be the last one a going-down connection was waiting
                // for, so the drain check runs after each.
                if (_cInfo.State == PortalInfo.EConnectionState.stGoingDown) {
                    if (_dbsSession.IsEmpty) {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} We have no pending requests anymore, send ackDown request", this);
                        SendAckDown();
                        SetNewState(PortalInfo.EConnectionState.stDown);
                    }
                }
            }
        }

        /// <summary>Report all inflight messages as failed with specified reason
        /// </summary>
        private void ReportInflightMessagesFailed(bool bConnectionLost, string sReason) {
            using (CLogTrace.FwFunctionEntry(Activity.Portal)) {
                // A null result is read as an empty store; otherwise each session is removed and
                // reported in turn.
                ClientSession[] css = _dbsSession.FetchAll;

                if (css == null) {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} No messages are pending", this);
                    return;
                }
                foreach (ClientSession cs in css) {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Notify request:{{{1}}} has failed", this, cs);
                    // Removal comes before the RequestFailed callback, as in the other failure
                    // paths.
                    _dbsSession.Remove(cs.RequestRef);
                    _itf.RequestFailed(bConnectionLost, cs, sReason);
                }
            }
        }

        /// <summary>
        /// All outgoing messages pass through here and are stamped with portal version 2, the value
        /// the receive side compares against 2 in handlEConnectionStateUp. The result is true
        /// whenever the transport call returns.
        /// </summary>
        private bool Send(PortalMessage Message) {
            using (CLogTrace.FwFunctionEntry(Activity.Portal)) {

                Message.iePortalVersion.Present = true;
                Message.iePortalVersion.iVersion = 2;
                cynotor.ng.logtrace.TraceMultiLineFunctionParameter(0, "message", Message);
                // Encoding must follow the version stamp so the stamp is part of the bytes sent.
                Message.Encode();
                cynotor.ng.connections.configured.connection.Send(_SystemReferenceConnection, Message.EncodedBuffer, 0, Message.EncodedBufferSize);
                cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Successfully sent message", this);
                return true;
            }
        }
        /// <summary>
        /// Tells the server this client has no pending requests left and agrees to go down; callers
        /// follow it with SetNewState(stDown).
        /// </summary>
        private void SendAckDown() {
            using (CLogTrace.FwFunctionEntry(Activity.Portal)) {
                _TxMes.Clear();
                _TxMes.CMessageType.Present = true;
                _TxMes.CMessageType.eMesType.Value = PortalMessage.EMessageType.mtStateChange;
                _TxMes.CState.Present = true;
                _TxMes.CState.eState.Value = PortalMessage.EState.mtAckDown;

                Send(_TxMes);
            }
        }

        /// <summary>Check new state versus current state and notify the distribution
        /// </summary>
        /// <param name="newState"></param>
        private void SetNewState(PortalInfo.EConnectionState newState) {
            // Reports a state change to the owner and stores it; setting the current state again
            // does nothing at all.
            using (CLogTrace.FwFunctionEntry(Activity.Portal)) {

                cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} State change {1} -> {2}", this, _cInfo.State, newState);

                if (_cInfo.State != newState) {
                    switch (newState) {

                    case PortalInfo.EConnectionState.stDown:
                        // ConnectionDown is sent once per shutdown. Example: stUp to stGoingDown
                        // calls ConnectionDown, then stGoingDown to stDown skips it, but
                        // StateChange fires on both steps.
                        if (_cInfo.State != PortalInfo.EConnectionState.stGoingDown) {
                            _itf.ConnectionDown(this);
                        }
                        break;
                    case PortalInfo.EConnectionState.stGoingDown:
                        _itf.ConnectionDown(this);
                        break;
                    case PortalInfo.EConnectionState.stUp:
                        _itf.ConnectionUp(this);
                        break;
                    case PortalInfo.EConnectionState.stWaitingOnDistribution:
                        break;
                    }
                    // The state is stored before StateChange, so the owner sees the new value in
                    // _cInfo.
                    _cInfo.State = newState;
                    _itf.StateChange(this, _cInfo);
                }
            }
        }

        /// <summary>
        /// Detaches the transport handle and owner interface after the transport has stopped; later
        /// paths that use _itf or send would then have no owner or transport to reach.
        /// </summary>
        internal void Clear() {
            _SystemReferenceConnection = null;
            _itf = null;
        }

        #endregion
    }
}
