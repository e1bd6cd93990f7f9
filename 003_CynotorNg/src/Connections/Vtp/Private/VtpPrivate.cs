/*
 * Drives one client's connection to a VTP proxy. SSL events, protocol callbacks, timer expiries
 * and proxy-retriever results all enter through public methods, which set the current state
 * object's Context to this instance and forward the event to it. The state reaches back through
 * the notify, report, timer and session methods. Per-channel sessions live in a dictionary keyed
 * by ChannelInfo, which is emptied whenever the SSL link drops or fails. An echo probe sends
 * numbered, time-stamped packets and judges the proxy on jitter, average delay and worst round
 * trip against limits the client can configure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Cynotor.Ng.TimersV2;
using Cynotor.Ng.Connections.Vtp;
using Cynotor.Ng.Connections.Vtp.Sessions;
using Cynotor.Ng.Connections.Vtp.proxy;
using Cynotor.Ng.Connections.Vtp.proxy.normal;
using Cynotor.Ng.Connections.Vtp.proxy.emergency;
using Cynotor.Ng.Connections.Vtp.proxy.enforced;
using Cynotor.Ng.Connections.Vtp.messages;

using Cynotor.Ng.Connections.Vtp.Private.Statistics;

namespace Cynotor.Ng.Connections.Vtp.Private
{
    /// <summary>
    /// Implements three callback interfaces, so the timer service, VTP sessions and the proxy
    /// retriever all call back into this one object.
    /// </summary>
    public class VtpPrivate : ITimers, IVtpSession, IProxyRetrieverInterface
    {
        /// <summary>
        /// Probe limits in milliseconds, given as MIN, default and MAX triples. A configured value
        /// is clamped into MIN..MAX, so a configured delay of 5 becomes 10 and one of 30000 becomes
        /// 20000.
        /// </summary>
        private const int MIN_PROXY_PROBE_MAX_ALLOWED_DELAY_MS = 10;
        private const int DEF_PROXY_PROBE_MAX_ALLOWED_DELAY_MS = 750;
        private const int MAX_PROXY_PROBE_MAX_ALLOWED_DELAY_MS = 20000;
        private const int MIN_PROXY_PROBE_MAX_ALLOWED_ROUNDTRIP_MS = 20;
        private const int DEF_PROXY_PROBE_MAX_ALLOWED_ROUNDTRIP_MS = 1000;
        private const int MAX_PROXY_PROBE_MAX_ALLOWED_ROUNDTRIP_MS = 20000;

        /// <summary>
        /// Number of echo requests per probe. The default of 50 means 50 requests and at most 49
        /// samples in the jitter statistics.
        /// </summary>
        private const int MIN_PROXY_NUMBER_OF_PROBE_PACKETS = 1;
        private const int DEF_PROXY_NUMBER_OF_PROBE_PACKETS = 50;
        private const int MAX_PROXY_NUMBER_OF_PROBE_PACKETS = 3000;

        /// <summary>
        /// Bytes of each echo request handed to the protocol. The maximum of 1024 matches the size
        /// of the buffer that sendEchoRequest allocates.
        /// </summary>
        private const int MIN_PROXY_PROBE_PAYLOAD_BYTES = 1;
        private const int DEF_PROXY_PROBE_PAYLOAD_BYTES = 36;
        private const int MAX_PROXY_PROBE_PAYLOAD_BYTES = 1024;

        /// <summary>
        /// All three factors are in thousandths and are divided by 1000 in
        /// isEchoResponseWithinLimit. The average round trip of the probe chooses which band
        /// applies.
        /// </summary>
        private const int PROXY_DEVIATION_FACTOR_DEFAULT = 250;     // Existing default deviation factor of 0.25 (25%)
        private const int PROXY_DEVIATION_FACTOR_SUB300 = 375;      // New deviation factor of 0.375 for round-trip below 300 ms
        private const int PROXY_DEVIATION_FACTOR_SUB150 = 500;      // New deviation factor of 0.500 for round-trip below 150 ms

        /// <summary>
        /// checkRetryPasSession allows a retry only while the incremented count stays below this
        /// value, so at most two calls answer true.
        /// </summary>
        private const int MAX_PAS_SESSION_RETRIES = 3;

        /// <summary>
        /// Durations handed to the timer service when the matching start method runs.
        /// ITimers.Expired routes each expiry to the state.
        /// </summary>
        private const int CONNECT_RESULT_TIMEOUT = 10000;
        private const int SESSION_RETRY_TIMEOUT = 5000;
        private const int PAS_RESPONSE_TIMEOUT = 5000;
        /// <summary>
        /// Used by startIdleReportTimer. On expiry the state gets idleReportTimerFired with the
        /// reason No internet.
        /// </summary>
        private const int IDLE_REPORT_TIMEOUT  = 10;

        /// <summary>
        /// Gap timer between echo requests. sendEchoRequest starts it only while more packets
        /// remain to be sent.
        /// </summary>
        private const int ECHO_TIMEOUT = 20;

        /// <summary>
        /// Encodes outgoing frames and decodes incoming SSL data. It is built with this instance as
        /// its owner.
        /// </summary>
        public VtpClientProtocol VtpClientProtocol { get; private set; }

        /// <summary>
        /// tryConnectToProxy sets this before connecting. Every report method and the probe verdict
        /// read its Address and ServiceName, so they need it to be non-null.
        /// </summary>
        public proxy.VtpSettings.Proxy CurrentProxy { get; private set; }

        /// <summary>
        /// Holds the proxy search, DNS records and saved PAS responses, and supplies the client
        /// settings that tune the echo probe.
        /// </summary>
        public ProxySelection ProxySelection { get; private set; }
        public ProxyRetriever ProxyRetriever { get; private set; }

        /// <summary>
        /// Exposes the SSL connection's own reference, the same value passed to each transmit and
        /// decode call of the protocol.
        /// </summary>
        public object ConnectionReference
        {
            get
            {
                return _SslConnection.SystemReferenceConnection;
            }
        }

        /// <summary>
        /// True only while the current state is the proxy-operational singleton. Idle, connecting
        /// and probing states all count as not connected.
        /// </summary>
        internal bool IsConnected
        {
            get
            {
                using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
                {
                    if (_State == StateProxyOperational.Instance)
                    {
                        cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "yes");
                        return true;
                    }

                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "no");
                    return false;
                }
            }
        }

        /// <summary>
        /// The current state singleton. Every event handler sets its Context to this before
        /// forwarding an event, and setState replaces it.
        /// </summary>
        private State _State;

        private SslConnection _SslConnection;

        /// <summary>
        /// Handles returned by the timer service, one per timer. Null means the timer is not
        /// running. ITimers.Expired tells the timers apart by comparing against these references.
        /// </summary>
        private object _SystemReferenceConnectTimer;
        private object _SystemReferencePasResponseTimer;
        private object _SystemReferenceIdleReportTimer;
        private object _SystemReferenceSessionRetryTimer;
        private object _SystemReferenceEchoTimer;

        /// <summary>
        /// The client callback. cancel sets it and the client reference to null, so later
        /// notifications reach nobody.
        /// </summary>
        private IClient _VtpItf;
        private ISettings _Setting;

        /// <summary>
        /// The proxy given at construction, which is passed to the state on every start call.
        /// </summary>
        private string _ManualSetVtpProxy;

        /// <summary>
        /// Sessions by channel. vtpSessionCreated adds them. They are removed when a session is
        /// refused, fails or ends, and the whole map is emptied on SSL disconnect or error.
        /// </summary>
        private Dictionary<ChannelInfo, VtpSession> _VtpSessions = new Dictionary<ChannelInfo, VtpSession>();

        private object _ClientReference;
        /// <summary>
        /// True between notifyProxyConnect and the next connect-error or disconnect notification.
        /// </summary>
        private bool _ConnectNotified = false;

        /// <summary>
        /// Starts true, becomes false in start and true again in cancel. sslError checks it to skip
        /// the disconnected event once this instance is stopped.
        /// </summary>
        private bool _Stopped = true;
        private int _PreferredWan = -1;

        /// <summary>
        /// The session created by createPasSession. reset clears it, and so does the end of its
        /// channel. pasSessionRetryCount counts calls to checkRetryPasSession.
        /// </summary>
        private PasSession pasSession;
        private int pasSessionRetryCount;

        /// <summary>
        /// One timed echo reply: the packet number byte, plus send and receive times in
        /// milliseconds. The send time is read from the reply and the receive time from the local
        /// clock.
        /// </summary>
        struct TPacketTimes
        {
            public int iPacketNr;
            public UInt64 ulSendTime;
            public UInt64 ulRecvTime;
        }

        /// <summary>
        /// Timed replies in arrival order. beginEchoTest clears the list and
        /// isEchoResponseWithinLimit reads it.
        /// </summary>
        List<TPacketTimes> PacketTimes = new List<TPacketTimes>();
        /// <summary>
        /// Null until StartGettingEmergencyProxy first starts the retriever. After that, it decides
        /// between a fresh start and a next attempt.
        /// </summary>
        public object ProxyRetrieverSystemReference = null;

        /// <summary>
        /// Stores the client interface, references and settings, then builds the SSL connection,
        /// protocol and proxy selection. The state starts idle with no current proxy.
        /// </summary>
        internal VtpPrivate(IClient vtpItf, ISettings iSetting, string vtpProxy, object clientReference)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                _ManualSetVtpProxy = vtpProxy;
                _ClientReference = clientReference;

                _Setting = iSetting;
                _VtpItf = vtpItf;
                _SslConnection = new SslConnection(this);

                VtpClientProtocol = new VtpClientProtocol(this);
                ProxySelection = new ProxySelection(iSetting);

                _State = StateIdle.Instance;
                CurrentProxy = null;
            }
        }

        /// <summary>
        /// Clears the stopped flag before the state acts, so an SSL error raised while starting is
        /// handled as a live disconnect.
        /// </summary>
        public void start()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                _Stopped = false;

                _State.Context = this;
               _State.start(_ManualSetVtpProxy);
            }
        }

        /// <summary>
        /// Detaches the client first, so notifications produced while the state cancels are not
        /// delivered. The stopped flag is set last.
        /// </summary>
        public void cancel()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                _ClientReference = null;
                _VtpItf = null;

                _State.Context = this;
                _State.cancel();

                _Stopped = true;
            }
        }

        /// <summary>
        /// Looks the host up in ProxySelection's DNS records.
        /// </summary>
        public VtpSettings.Dns getDnsRecord(string host)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                return ProxySelection.getDnsRecord(host);
            }
        }

        public void stopCompleted()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                ProxySelection.proxySearchReset();
            }
        }

        /// <summary>
        /// Records the proxy as current before connecting, so any SSL callback or report during the
        /// connect sees it. The result is always true, so a failure only arrives later through
        /// sslError.
        /// </summary>
        public bool tryConnectToProxy(VtpSettings.Proxy proxy)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Proxy = {0}", proxy);
                CurrentProxy = proxy;
                _SslConnection.connect(proxy);
                return true;
            }
        }

        /// <summary>
        /// Asks the SSL connection to disconnect, passing false. The reason only appears in the
        /// trace.
        /// </summary>
        public void disconnectFromProxy(string reason)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Reason = {0}", reason);
                _SslConnection.disconnect(false);
            }
        }

        /// <summary>
        /// Identifies the client to the proxy with its version numbers and application name before
        /// the state learns of the connection. Whatever the state sends next therefore follows the
        /// identify frame.
        /// </summary>
        public void sslConnected()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                VtpClientProtocol.txIdentify(_SslConnection.SystemReferenceConnection, cynotor.ng.ApplicationMajorVersion, cynotor.ng.ApplicationMinorVersion, cynotor.ng.ApplicationBuildNumber, cynotor.ng.ApplicationName + " WP/WinRt");
                
                _State.Context = this;
                _State.connected();
            }
        }

        /// <summary>
        /// Drops all channel sessions and tells the protocol the link is lost. The state hears of
        /// it only when SignalState is true and the state is not idle, so a disconnect while idle,
        /// or an unsignalled one, stays silent.
        /// </summary>
        public void sslDisconnected(bool SignalState)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                _VtpSessions.Clear();
                VtpClientProtocol.proxyConnectionLost();

                if ((_State != StateIdle.Instance) && SignalState)
                {
                    _State.Context = this;
                    _State.disconnected(0, "Disconnected");
                }
            }
        }

        /// <summary>
        /// Hands the raw SSL bytes and their length to the protocol decoder, together with the
        /// connection reference.
        /// </summary>
        public void sslData(byte[] buffer, int length)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                VtpClientProtocol.rxDecodeFromProxy(_SslConnection.SystemReferenceConnection, buffer, length);
            }
        }

        /// <summary>
        /// An error in any of the three connecting states becomes connectError with code -1. In
        /// other states it becomes disconnected with -1, unless cancel has stopped this instance,
        /// in which case the state is not told.
        /// </summary>
        public void sslError(string error)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Error = {0}", error);

                _VtpSessions.Clear();
                VtpClientProtocol.proxyConnectionLost();
                if ((_State == StateProxyConnecting.Instance) || (_State == StateEmergencyConnecting.Instance) || (_State == StateEnforcedConnecting.Instance))
                {
                    _State.Context = this;
                    _State.connectError(-1, error);
                }
                else if (!_Stopped)
                {
                    _State.Context = this;
                    _State.disconnected(-1, error);
                }
            }
        }

        /// <summary>
        /// Any exception the state throws here is caught and logged with the state name, so the
        /// caller of this callback never sees it.
        /// </summary>
        public void noMoreActiveSessions()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                try
                {
                    _State.Context = this;
                    _State.noMoreActiveSessions();
                }
                catch (Exception e)
                {
                    cynotor.ng.logtrace.Log("[{0}] Illegal State ({1})", e.Message, _State.Name);
                }
            }
        }

        /// <summary>
        /// Clears per-connection data: the SSL connection, the echo counter and the PAS session.
        /// Both failure notifications call this before the client hears of the failure.
        /// </summary>
        private void reset()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                _SslConnection.reset();
                echoCounter = 0;
                pasSession = null;
            }
        }

        public bool areThereSessionsActive()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                return VtpClientProtocol.sessionsActive();
            }
        }

        /// <summary>
        /// Connected is sent only if a client is still attached. The flag is set either way.
        /// </summary>
        public void notifyProxyConnect()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                if (_VtpItf != null)
                    _VtpItf.Connected(this, _ClientReference);

                _ConnectNotified = true;
            }
        }

        /// <summary>
        /// Resets connection data before the client is told Failed. _ConnectNotified ends false.
        /// </summary>
        public void notifyProxyConnectError(string reason)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Reason = {0}", reason);
                reset();
                if (_VtpItf != null)
                    _VtpItf.Failed(this, _ClientReference, reason);

                _ConnectNotified = false;
            }
        }

        /// <summary>
        /// Marks the current proxy as usable in ProxySelection.
        /// </summary>
        public void notifyProxyUsable()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                ProxySelection.proxyAppearsUsable(CurrentProxy);
            }
        }

        /// <summary>
        /// The client is told Failed in both branches. The branch only decides whether
        /// _ConnectNotified needs clearing, and the flag ends false either way.
        /// </summary>
        public void notifyProxyDisconnected(string reason)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Reason = {0}", reason);
                reset();
                if (_ConnectNotified)
                {
                    if (_VtpItf != null) _VtpItf.Failed(this, _ClientReference, reason);
                    _ConnectNotified = false;
                }
                else
                {
                    if (_VtpItf != null) _VtpItf.Failed(this, _ClientReference, reason);
                }
            }
        }

        public void notifyShutdownRequested()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
            }
        }

        public void notifyPreferredWan()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
            }
        }

        /// <summary>
        /// Each report method dereferences CurrentProxy and formats its integer address, so a proxy
        /// must already be set by tryConnectToProxy. The last statistic argument is -1.
        /// </summary>
        public void reportConnectError(string additionalInfo)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "AdditionalInfo = {0}", additionalInfo);
                ProxyStatistics.Instance.ReportConnectionFailed(IpAddress.IntToString(CurrentProxy.Address), CurrentProxy.ServiceName, additionalInfo, -1);
            }
        }

        public void reportDisconnectDuringPas(string additionalInfo)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "AdditionalInfo = {0}", additionalInfo);
                // The reported text joins the current state name and the extra info in the form
                // Name (info).
                ProxyStatistics.Instance.ReportDisconnectedInPasSession(IpAddress.IntToString(CurrentProxy.Address), CurrentProxy.ServiceName, String.Format("{0} ({1})", _State.Name, additionalInfo), -1);
            }
        }

        public void reportDisconnectDuringProbe(string additionalInfo)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "AdditionalInfo = {0}", additionalInfo);
                // Includes the packet count and payload size set by the latest beginEchoTest.
                ProxyStatistics.Instance.ReportDisconnectedWhileProbing(IpAddress.IntToString(CurrentProxy.Address), CurrentProxy.ServiceName, additionalInfo, numberOfProbePackets, probePayload, -1);
            }
        }

        public void reportDisconnectOnBehalfOfClient()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
            }
        }

        /// <summary>
        /// Records in ProxyStatistics that the current proxy is operating as an emergency
        /// connection.
        /// </summary>
        public void reportEmergencyOperational()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                ProxyStatistics.Instance.ReportConnectedEmergency(IpAddress.IntToString(CurrentProxy.Address), CurrentProxy.ServiceName);
            }
        }

        public void reportPreferredWanUpdate(int preferredWan)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "PreferredWan = {0}", preferredWan);
                _PreferredWan = preferredWan;
            }
        }

        /// <summary>
        /// Forwards a shutdown request from the proxy to the current state.
        /// </summary>
        public void reportShutdownRequested()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                _State.Context = this;
                _State.shutdownRequestFromProxy();
            }
        }

        /// <summary>
        /// Replaces any previous PAS session and returns whatever the new session's
        /// createVtpSession returns. sendPasRequest relies on this having run, because it uses
        /// pasSession without a null check.
        /// </summary>
        public bool createPasSession()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                pasSession = new PasSession(this, this, ProxySelection);
                return pasSession.createVtpSession(null);
            }
        }

        /// <summary>
        /// PAS connection outcomes go straight to the state. A failure passes its reason on as
        /// pasConnectError.
        /// </summary>
        public void pasConnected()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                _State.Context = this;
                _State.pasConnected();
            }
        }

        public void pasConnectRefused()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                _State.Context = this;
                _State.pasConnectRefused();
            }
        }

        public void pasConnectFailed(string reason)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                _State.Context = this;
                _State.pasConnectError(reason);
            }
        }

        /// <summary>
        /// Sends the device id, version numbers, application name and current proxy through the PAS
        /// session created earlier.
        /// </summary>
        public void sendPasRequest()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                pasSession.sendPasInfoRequest(_Setting.GetDeviceId(), cynotor.ng.ApplicationMajorVersion, cynotor.ng.ApplicationMinorVersion, cynotor.ng.ApplicationBuildNumber, cynotor.ng.ApplicationName + " WP/WinRT", CurrentProxy);
            }
        }

        public void pasReject(string reason)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Reason = {0}", reason);
                _State.Context = this;
                _State.pasReject(reason);
            }
        }

        /// <summary>
        /// The state decides what to do with the response. Storing it is a separate step, done
        /// through savePasResponse.
        /// </summary>
        public void pasResponse(PasClientMessage message)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                _State.Context = this;
                _State.pasResponse(message);
            }
        }

        /// <summary>
        /// Stores the PAS response in ProxySelection without involving the state.
        /// </summary>
        public void savePasResponse(PasClientMessage message)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                ProxySelection.savePasResponse(message);
            }
        }

        /// <summary>
        /// Without a PAS session, this only writes a log line.
        /// </summary>
        public void disconnectPasSession()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                if (pasSession != null)
                {
                    pasSession.disconnectVtpSession();
                }
                else
                {
                    cynotor.ng.logtrace.Log("There is no active PAS session");
                }
            }
        }

        /// <summary>
        /// Counts up before comparing. With a limit of 3, the first and second calls return true
        /// and the third returns false.
        /// </summary>
        public bool checkRetryPasSession()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                pasSessionRetryCount++;
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Retry count = {0} (Max {1})", pasSessionRetryCount, MAX_PAS_SESSION_RETRIES);

                return pasSessionRetryCount < MAX_PAS_SESSION_RETRIES;
            }
        }

        /// <summary>
        /// Dictionary.Add throws if the channel already has a session, so a channel must be ended
        /// or removed before it is used again.
        /// </summary>
        public void vtpSessionCreated(ChannelInfo channel, VtpSession session)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Channel = {0}", channel.Channel);
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Type    = {0}", channel.Type);
                
                _VtpSessions.Add(channel, session);
            }
        }

        /// <summary>
        /// A connected session stays in the map. An unknown channel is only logged.
        /// </summary>
        public void vtpSessionConnected(ChannelInfo channel)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Channel = {0}", channel.Channel);
                if (_VtpSessions.ContainsKey(channel))
                {
                    _VtpSessions[channel].vtpSessionConnected();
                }
                else
                {
                    cynotor.ng.logtrace.Log("Connected session on channel {0} without a session", channel.Channel);
                }
            }
        }

        /// <summary>
        /// The session hears of the refusal before it is removed from the map.
        /// </summary>
        public void vtpSessionRefused(ChannelInfo channel)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Channel   = {0}", channel.Channel);
                if (_VtpSessions.ContainsKey(channel))
                {
                    _VtpSessions[channel].vtpSessionConnectRefused();

                    _VtpSessions.Remove(channel);
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "{0} active sessions remaining", _VtpSessions.Count);
                }
                else
                {
                    cynotor.ng.logtrace.Log("Action on channel {0} without a session", channel.Channel);
                }
            }
        }

        /// <summary>
        /// Only the reason reaches the session. The error code appears only in the trace.
        /// </summary>
        public void vtpSessionConnectFailed(ChannelInfo channel, int errorCode, string reason)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Channel   = {0}", channel.Channel);
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "ErrorCode = {0}", errorCode);
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Reason    = {0}", reason);
                if (_VtpSessions.ContainsKey(channel))
                {
                    _VtpSessions[channel].vtpSessionConnectError(reason);

                    _VtpSessions.Remove(channel);
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "{0} active sessions remaining", _VtpSessions.Count);
                }
                else
                {
                    cynotor.ng.logtrace.Log("Action on channel {0} without a session", channel.Channel);
                }
            }
        }

        /// <summary>
        /// Data for an unknown channel is logged and dropped.
        /// </summary>
        public void sessionData(ChannelInfo channel, byte[] buffer, int length)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Channel = {0}", channel.Channel);

                if (_VtpSessions.ContainsKey(channel))
                {
                    _VtpSessions[channel].handleData(buffer, length);
                }
                else
                {
                    cynotor.ng.logtrace.Log("Data on channel {0} without a session", channel.Channel);
                }
            }
        }

        /// <summary>
        /// Only RTP and variable-payload RTP channels pass data on. Other channel types are dropped
        /// here without a log line.
        /// </summary>
        public void vtpSessionRtpData(ChannelInfo channel, byte[] buffer, int offset, int length, short sequenceNumber, int timestamp)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                if ((channel.Type == ChannelInfo.ChannelTypeEnum.TYPE_RTP) || (channel.Type == ChannelInfo.ChannelTypeEnum.TYPE_RTP_VAR_PAYLOAD))
                {
                    if (_VtpSessions.ContainsKey(channel))
                    {
                        _VtpSessions[channel].handleRtpData(buffer, offset, length, sequenceNumber, timestamp);
                    }
                    else
                    {
                        cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Channel = {0}", channel.Channel);
                        cynotor.ng.logtrace.Log("Data on channel without a session", channel.Channel);
                    }
                }
                else
                {
                    // Discard data
                }
            }
        }

        /// <summary>
        /// A stop request is only traced, and the session stays in the map.
        /// </summary>
        public void vtpSessionStopRequest(ChannelInfo channel)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Channel = {0}", channel.Channel);
            }
        }

        /// <summary>
        /// A reason code of 0 is passed on as an empty reason, and any other code passes the
        /// proxy's text. The session is removed after it is told.
        /// </summary>
        public void vtpSessionEndedFromProxy(ChannelInfo channel, int reasoncode, string reason)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Channel = {0}", channel.Channel);

                if (_VtpSessions.ContainsKey(channel))
                {
                    VtpSession session = _VtpSessions[channel];
                    if (reasoncode == 0)
                    {
                        session.vtpSessionEnded("");
                    }
                    else
                    {
                        session.vtpSessionEnded(reason);
                    }

                    _VtpSessions.Remove(channel);
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "{0} active sessions remaining", _VtpSessions.Count);
                }
                else
                {
                    cynotor.ng.logtrace.Log("Ended session on channel {0} without a session", channel.Channel);
                }
            }
        }

        /// <summary>
        /// Unlike the proxy-ended path, the session itself is not called here. If the ending
        /// channel carries the PAS session, the state hears pasSessionEnded first and the field is
        /// cleared, so later disconnectPasSession calls only log.
        /// </summary>
        public void vtpSessionEnded(ChannelInfo channel, string reason)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Channel = {0}", channel.Channel);

                if (_VtpSessions.ContainsKey(channel))
                {
                    if (_VtpSessions[channel] == pasSession)
                    {
                        _State.Context = this;
                        _State.pasSessionEnded();
                        pasSession = null;
                    }

                    _VtpSessions.Remove(channel);
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "{0} active sessions remaining", _VtpSessions.Count);
                }
                else
                {
                    cynotor.ng.logtrace.Log("Ended session on channel {0} without a session", channel.Channel);
                }
            }
        }

        /// <summary>
        /// Only swaps the reference and traces the old and new names. No enter or exit hook runs
        /// here.
        /// </summary>
        public void setState(State state)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "(VTP) Switch state: {0} -> {1}", _State.Name, state.Name);
                _State = state;
            }
        }

        /// <summary>
        /// echoCounter counts the echo requests sent. The other fields hold the probe settings and
        /// the running round-trip totals, set by beginEchoTest and updated by echoDataResponse.
        /// </summary>
        int echoCounter;

        int numberOfProbePackets;
        int probePayload;
        int totalRoundTrip;
        int maxRoundTrip;

        /// <summary>
        /// Must run before sendEchoRequest. It clears old samples and totals, then loads the
        /// payload size and packet count from client settings when present, else uses the defaults.
        /// int.Parse throws on text that is not a whole number.
        /// </summary>
        public void beginEchoTest()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                PacketTimes.Clear();
                
                echoCounter = 0;
                numberOfProbePackets = DEF_PROXY_NUMBER_OF_PROBE_PACKETS;
                probePayload = DEF_PROXY_PROBE_PAYLOAD_BYTES;
                totalRoundTrip = 0;
                maxRoundTrip = 0;

                // Load defined probe payload size if defined
                {
                    string strProxyProbePayloadBytes = ProxySelection.getClientSetting("Proxy_ProbePayloadBytes");

                    if (strProxyProbePayloadBytes != null)
                    {
                        probePayload = int.Parse(strProxyProbePayloadBytes);
                    }
                }

                //Check probe payload is bigger than defined minimum
                probePayload = System.Math.Min(MAX_PROXY_PROBE_PAYLOAD_BYTES, System.Math.Max(MIN_PROXY_PROBE_PAYLOAD_BYTES, probePayload));

                // Trace probe payload size
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Probe PayloadBytes = {0}", probePayload);

                // Load defined probe number of packets if defined
                {
                    string strProxyProbeNumberOfPackets = ProxySelection.getClientSetting("Proxy_NrOfProbePackets");

                    if (strProxyProbeNumberOfPackets != null)
                    {
                        numberOfProbePackets = int.Parse(strProxyProbeNumberOfPackets);
                    }
                }

                //Check probe packets is bigger than defined minimum
                numberOfProbePackets = System.Math.Min(MAX_PROXY_NUMBER_OF_PROBE_PACKETS, System.Math.Max(MIN_PROXY_NUMBER_OF_PROBE_PACKETS, numberOfProbePackets));

                // Trace number of probing packets to send
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Probe number of packets = {0}", numberOfProbePackets);
            }
        }

        /// <summary>
        /// Sends one request. Byte 0 holds the counter modulo 256 and bytes 1 to 8 hold the send
        /// time, most significant byte first. probePayload is passed with the 1024-byte buffer as
        /// the size to send.
        /// </summary>
        public void sendEchoRequest()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                byte[] payload = new byte[MAX_PROXY_PROBE_PAYLOAD_BYTES];

                echoCounter++;

                // A counter of 300 gives byte 44, because the cast keeps only the low 8 bits.
                payload[0] = (byte)echoCounter;

                // Milliseconds since the epoch used here, read from the local clock.
                // echoDataResponse computes the receive time the same way, so the difference
                // between the two is the round trip.
                Int64 timeNow = (Int64)((DateTime.Now -
                                       new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Local)).
                                       TotalMilliseconds);

                // Big-endian layout: a time of 258 gives bytes 1 to 8 as 0, 0, 0, 0, 0, 0, 1, 2.
                payload[1] = (byte)(timeNow >> 56);
                payload[2] = (byte)(timeNow >> 48);
                payload[3] = (byte)(timeNow >> 40);
                payload[4] = (byte)(timeNow >> 32);

                payload[5] = (byte)(timeNow >> 24);
                payload[6] = (byte)(timeNow >> 16);
                payload[7] = (byte)(timeNow >> 8);
                payload[8] = (byte)(timeNow >> 0);

                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "EchoCounter: {0}", echoCounter);

                VtpClientProtocol.txEchoRequest(_SslConnection.SystemReferenceConnection, payload, probePayload);

                // With 50 packets, requests 1 to 49 each start the echo timer and the 50th starts
                // none. No echo timer is left running once all requests are sent.
                if (echoCounter < numberOfProbePackets)
                {
                    startEchoTimer();
                }
            }
        }

        /// <summary>
        /// A reply of length 0 is ignored entirely. A reply of 1 to 8 bytes still reaches the state
        /// with its packet number but adds no timing sample, so small probe payloads leave the
        /// statistics empty.
        /// </summary>
        public void echoDataResponse(byte[] payload, int length)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                if (length >= 1)
                {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Frame:     {0}", payload[0]);

                    if (length >= 9)
                    {

                        // Only the low 8 bits of the number survive, so after 255 packets the
                        // stored numbers wrap.
                        int iPacketNr = payload[0];

                        // Reverses sendEchoRequest's big-endian packing of bytes 1 to 8.
                        Int64 ulSendTime =  
                            ((((Int64)payload[1] & 0xff) << 56) | 
                             (((Int64)payload[2] & 0xff) << 48) | 
                             (((Int64)payload[3] & 0xff) << 40) | 
                             (((Int64)payload[4] & 0xff) << 32) |
                             (((Int64)payload[5] & 0xff) << 24) | 
                             (((Int64)payload[6] & 0xff) << 16) | 
                             (((Int64)payload[7] & 0xff) <<  8) | 
                              ((Int64)payload[8] & 0xff));

                        Int64 ulRecvTime;

                        ulRecvTime =
                            (Int64)((DateTime.Now -
                               new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Local)).
                               TotalMilliseconds);

                        PacketTimes.Add(new TPacketTimes {iPacketNr = iPacketNr, ulSendTime = (UInt64)ulSendTime, ulRecvTime = (UInt64)ulRecvTime});

                        cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "RoundTrip: {0}", (ulRecvTime - ulSendTime));

                        // totalRoundTrip is the sum over all samples, not an average. With 50
                        // replies of 10 ms each, it reaches 500, and its average of 10 is later
                        // compared with the delay limit of 750 by default.
                        totalRoundTrip = totalRoundTrip + (int)(ulRecvTime - ulSendTime);
                        // Keeps the largest single round trip. With replies of 10, 40 and 25 ms it
                        // ends at 40.
                        maxRoundTrip = (int)System.Math.Max(maxRoundTrip, (ulRecvTime - ulSendTime));

                    }

                // The state receives the raw packet number byte, the same value that
                // isLastEchoResponse compares.
                _State.Context = this;
                _State.echoResponse(payload[0]);
                }
            }
        }

        /// <summary>
        /// With 300 packets the last one carries 44 (300 &amp; 0xff), so once all 300 are sent, a
        /// reply numbered 44 ends the test.
        /// </summary>
        public bool isLastEchoResponse(int packetNumber)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "PacketNumber = {0}", packetNumber);

                // The test counts as finished once every packet is sent and the echoed number
                // matches the low 8 bits of the last packet sent.
                if ((echoCounter >= numberOfProbePackets) && (packetNumber == (echoCounter & 0xff)))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Computes the verdict from the samples gathered since beginEchoTest. Limits come from
        /// client settings or their defaults. Jitter, average delay and worst round trip are then
        /// checked, and the result is reported to ProxyStatistics before it is returned.
        /// </summary>
        public bool isEchoResponseWithinLimit()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                // The round-trip limit is clamped after loading, so a configured 5 becomes 20 and
                // 50000 becomes 20000.
                int maxAllowedRoundtripMs = DEF_PROXY_PROBE_MAX_ALLOWED_ROUNDTRIP_MS;

                // Load defined maximum round trip time
                {
                    string strProxyProbeMaxAllowedRoundtripMs = ProxySelection.getClientSetting("Proxy_ProbeMaxAllowedRoundtripMs");

                    if (strProxyProbeMaxAllowedRoundtripMs != null)
                    {
                        maxAllowedRoundtripMs = int.Parse(strProxyProbeMaxAllowedRoundtripMs);
                    }
                }

                //Check maximum round trip time is within the defined limits
                maxAllowedRoundtripMs = System.Math.Min(MAX_PROXY_PROBE_MAX_ALLOWED_ROUNDTRIP_MS, System.Math.Max(MIN_PROXY_PROBE_MAX_ALLOWED_ROUNDTRIP_MS, maxAllowedRoundtripMs));

                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Limit max allowed roundtrip = {0}ms", maxAllowedRoundtripMs);


                // Same pattern for the average-delay limit, which is clamped into 10..20000.
                int maxAllowedDelayMs = DEF_PROXY_PROBE_MAX_ALLOWED_DELAY_MS;

                // Load defined maximum delay
                {
                    string strProxyProbeMaxAllowedDelayMs = ProxySelection.getClientSetting("Proxy_ProbeMaxAllowedDelayMs");

                    if (strProxyProbeMaxAllowedDelayMs != null)
                    {
                        maxAllowedDelayMs = int.Parse(strProxyProbeMaxAllowedDelayMs);
                    }
                }

                //Check maximum delay is within the defined limits
                maxAllowedDelayMs = System.Math.Min(MAX_PROXY_PROBE_MAX_ALLOWED_DELAY_MS, System.Math.Max(MIN_PROXY_PROBE_MAX_ALLOWED_DELAY_MS, maxAllowedDelayMs));

                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Limit max allowed delay = {0}ms", maxAllowedDelayMs);

                double stdev;
                double stdevAv;
                double stdevAllowedDeviation;

                stdev = 0;
                stdevAv = 0;
                stdevAllowedDeviation = 0;

                // Jitter factor for averages below 150 ms. The plain setting is read first, and
                // the _User setting overrides it when present. Unlike the limits, these factors
                // are not clamped, and double.Parse throws on text that is not a number.
                double maxDelayAllowedDeviation = (float)PROXY_DEVIATION_FACTOR_SUB150 / 1000.0f;

                // Load defined deviation factor
                {
                    string strProxyProbeDeviationFactor = ProxySelection.getClientSetting("Proxy_ProbeDeviationFactorSub150");

                    if (strProxyProbeDeviationFactor != null)
                    {
                        maxDelayAllowedDeviation = double.Parse(strProxyProbeDeviationFactor) / 1000.0f;
                    }
                }

                // Load defined deviation factor
                {
                    string strProxyProbeDeviationFactor = ProxySelection.getClientSetting("Proxy_ProbeDeviationFactorSub150_User");

                    if (strProxyProbeDeviationFactor != null)
                    {
                        maxDelayAllowedDeviation = double.Parse(strProxyProbeDeviationFactor) / 1000.0f;
                    }
                }


                // Factor for averages from 150 up to, but not including, 300 ms, loaded with the
                // same override order.
                double maxDelayAllowedDeviationNarrow = (float)PROXY_DEVIATION_FACTOR_SUB300 / 1000.0f;

                // Load defined deviation factor
                {
                    string strProxyProbeDeviationFactor = ProxySelection.getClientSetting("Proxy_ProbeDeviationFactorSub300");

                    if (strProxyProbeDeviationFactor != null)
                    {
                        maxDelayAllowedDeviationNarrow = double.Parse(strProxyProbeDeviationFactor) / 1000.0f;
                    }

                }

                // Load defined deviation factor
                {
                    string strProxyProbeDeviationFactor = ProxySelection.getClientSetting("Proxy_ProbeDeviationFactorSub300_User");

                    if (strProxyProbeDeviationFactor != null)
                    {
                        maxDelayAllowedDeviationNarrow = double.Parse(strProxyProbeDeviationFactor) / 1000.0f;
                    }

                }

                // Factor for averages of 300 ms and above, again with the _User setting taking
                // precedence.
                double maxDelayAllowedDeviationWide = (float)PROXY_DEVIATION_FACTOR_DEFAULT / 1000.0f;

                // Load defined deviation factor
                {
                    string strProxyProbeDeviationFactor = ProxySelection.getClientSetting("Proxy_ProbeDeviationFactorDefault");

                    if (strProxyProbeDeviationFactor != null)
                    {
                        maxDelayAllowedDeviationWide = double.Parse(strProxyProbeDeviationFactor) / 1000.0f;
                    }
                }


                // Load defined deviation factor
                {
                    string strProxyProbeDeviationFactor = ProxySelection.getClientSetting("Proxy_ProbeDeviationFactorDefault_User");

                    if (strProxyProbeDeviationFactor != null)
                    {
                        maxDelayAllowedDeviationWide = double.Parse(strProxyProbeDeviationFactor) / 1000.0f;
                    }
                }


                // At most the first numberOfProbePackets - 1 stored samples enter the statistics.
                // With the default 50 packets, 49 samples are averaged.
                int iterations = System.Math.Min(numberOfProbePackets - 1, PacketTimes.Count);

                // With fewer than two samples, stdev and stdevAllowedDeviation both stay 0, so the
                // jitter check further down always passes. Only the delay and round-trip limits
                // then decide.
                if (iterations > 1)
                {
                    // Sum of the round trips over the first iterations samples, used for the mean.
                    UInt64 sumTime;
                    sumTime = 0;

                    for (int i = 0; i < iterations; i++)
                    {
                        sumTime = sumTime + (PacketTimes[i].ulRecvTime - PacketTimes[i].ulSendTime);
                    }

                    stdevAv = sumTime / (double)iterations;

                    double sumVariance;
                    sumVariance = 0;

                    // Squared differences from the mean, later divided by iterations - 1 to give
                    // the sample variance. Round trips of 10, 20 and 30 give a mean of 20, squares
                    // of 100, 0 and 100, a variance of 100 and a stdev of 10.
                    for (int i = 0; i < iterations; i++)
                    {
                        double term = (UInt32)(PacketTimes[i].ulRecvTime - PacketTimes[i].ulSendTime) - stdevAv;
                        sumVariance += System.Math.Pow(term, 2);
                    }

                    double deviationFactor;

                    // The mean picks the band: 100 ms uses the sub-150 factor, 200 ms the sub-300
                    // factor, and 300 ms the default factor.
                    if (stdevAv < 150)
                    {
                        deviationFactor = maxDelayAllowedDeviation;
                    }
                    else if (stdevAv < 300)
                    {
                        deviationFactor = maxDelayAllowedDeviationNarrow;
                    }
                    else
                    {
                        deviationFactor = maxDelayAllowedDeviationWide;
                    }

                    stdev = System.Math.Sqrt(sumVariance / (iterations - 1));
                    // The allowed jitter is the mean times the factor, with a floor of 35 ms. A
                    // mean of 100 with a factor of 0.5 allows 50. A mean of 40 with 0.5 gives 20,
                    // which is raised to 35.
                    stdevAllowedDeviation = (stdevAv * deviationFactor);
                    stdevAllowedDeviation = System.Math.Max(stdevAllowedDeviation, 35);

                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "* Delay Std dev: {0}, Average: {1}, AllowedDev: {2}", stdev, stdevAv, stdevAllowedDeviation);

                }


                // The trace loop below logs send and receive intervals and the delay for up to 99
                // samples after the first. It changes no result.
                TPacketTimes TimePrev;

                // Falls back to an all-zero entry only when there are no samples, and in that case
                // the loop does not run.
                TimePrev = (PacketTimes.Count > 0) ? PacketTimes[0] : new TPacketTimes();

                for (int pos = 1; (pos < iterations) && (pos < 100); pos++)
                {
                    UInt64 intervalRecv;

                    intervalRecv = PacketTimes[pos].ulRecvTime - PacketTimes[pos].ulSendTime;

                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "[{0:2}] = Send Interval: {1:3}ms, Recv Interval: {2:3}ms, Delay: {3:3}ms", pos,
                        PacketTimes[pos].ulSendTime - TimePrev.ulSendTime,
                        PacketTimes[pos].ulRecvTime - TimePrev.ulRecvTime,
                        intervalRecv);

                    TimePrev = PacketTimes[pos];
                }


                // All three checks run, so each one is traced even after an earlier one fails. The
                // proxy passes only if jitter, average delay and worst round trip are all within
                // their limits.
                bool ok = true;

                if (stdev > stdevAllowedDeviation)
                {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Delay standard deviation: {0} ms is higher than {1} ms limit", stdev, stdevAllowedDeviation);
                    ok = false;
                }
                else
                {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Delay standard deviation: {0} ms is lower than {1} ms limit", stdev, stdevAllowedDeviation);
                }

                // This compares the average of all timed round trips with the delay limit, not
                // any single round trip.
                int averageRoundTrip = (PacketTimes.Count > 0) ? totalRoundTrip / PacketTimes.Count : 0;
                // Integer division truncates, so a total of 505 over 50 replies gives 10. The
                // average uses every stored reply, while the jitter uses at most
                // numberOfProbePackets - 1 of them.
                if (averageRoundTrip > maxAllowedDelayMs)
                {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Measured delay: {0}ms is higher than allowed", averageRoundTrip);
                    ok = false;
                }
                else
                {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Measured delay: {0}ms is lower than limit", averageRoundTrip);
                }

                // The worst single round trip is checked against the round-trip limit, which is
                // 1000 ms by default.
                if (maxRoundTrip > maxAllowedRoundtripMs)
                {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Measured roundtrip: {0}ms is higher than allowed", maxRoundTrip);
                    ok = false;
                }
                else
                {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Measured roundtrip: {0}ms is lower than limit", maxRoundTrip);
                }

                // A pass and a fail are reported with the same figures, including the summed
                // totalRoundTrip rather than the average.
                if (ok)
                {
                    ProxyStatistics.Instance.ReportPassedProbe( IpAddress.IntToString(CurrentProxy.Address),
                                                                CurrentProxy.ServiceName,
                                                                numberOfProbePackets, probePayload,
                                                                maxAllowedRoundtripMs, maxAllowedDelayMs,
                                                                maxRoundTrip, totalRoundTrip, stdevAv, stdev);
                }
                else
                {
                    ProxyStatistics.Instance.ReportFailedProbe(IpAddress.IntToString(CurrentProxy.Address),
                                                               CurrentProxy.ServiceName,
                                                               numberOfProbePackets, probePayload,
                                                               maxAllowedRoundtripMs, maxAllowedDelayMs,
                                                               maxRoundTrip, totalRoundTrip, stdevAv, stdev);

                }

                return ok;

            }
        }


        /// <summary>
        /// Each start stores the handle from the timer service in its field. The matching stop
        /// cancels only when the field is set and then clears it, so a second stop does nothing.
        /// </summary>
        public void startConnectTimer()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                cynotor.ng.timersv2.Start(CONNECT_RESULT_TIMEOUT, this, null, out _SystemReferenceConnectTimer);
            }
        }

        public void stopConnectTimer()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                if (_SystemReferenceConnectTimer != null)
                {
                    cynotor.ng.timersv2.Cancel(_SystemReferenceConnectTimer);
                    _SystemReferenceConnectTimer = null;
                }
            }
        }

        public void startIdleReportTimer(string reason)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                cynotor.ng.timersv2.Start(IDLE_REPORT_TIMEOUT, this, null, out _SystemReferenceIdleReportTimer);
            }
        }

        public void stopIdleReportTimer()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                if (_SystemReferenceIdleReportTimer != null)
                {
                    cynotor.ng.timersv2.Cancel(_SystemReferenceIdleReportTimer);
                    _SystemReferenceIdleReportTimer = null;
                }
            }
        }

        public void startPasResponseTimer()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                cynotor.ng.timersv2.Start(PAS_RESPONSE_TIMEOUT, this, null, out _SystemReferencePasResponseTimer);
            }
        }

        public void stopPasResponseTimer()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                if (_SystemReferencePasResponseTimer != null)
                {
                    cynotor.ng.timersv2.Cancel(_SystemReferencePasResponseTimer);
                    _SystemReferencePasResponseTimer = null;
                }
            }
        }

        public void startSessionRetryTimer()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                cynotor.ng.timersv2.Start(SESSION_RETRY_TIMEOUT, this, null, out _SystemReferenceSessionRetryTimer);
            }
        }

        public void stopSessionRetryTimer()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                if (_SystemReferenceSessionRetryTimer != null)
                {
                    cynotor.ng.timersv2.Cancel(_SystemReferenceSessionRetryTimer);
                    _SystemReferenceSessionRetryTimer = null;
                }
            }
        }

        public void startEchoTimer()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                cynotor.ng.timersv2.Start(ECHO_TIMEOUT, this, null, out _SystemReferenceEchoTimer);
            }
        }

        public void stopEchoTimer()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                if (_SystemReferenceEchoTimer != null)
                {
                    cynotor.ng.timersv2.Cancel(_SystemReferenceEchoTimer);
                    _SystemReferenceEchoTimer = null;
                }
            }
        }

        /// <summary>
        /// Each branch clears the handle before calling the state, so the state can restart the
        /// same timer from its handler and a later stop finds nothing to cancel. The client
        /// reference is not used, because every timer here starts with null. A reference that
        /// matches none of the five fields is only logged.
        /// </summary>
        void ITimers.Expired(object systemReference, object clientReference)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                if (systemReference == _SystemReferenceConnectTimer)
                {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "ConnectTimer fired");
                    _SystemReferenceConnectTimer = null;

                    _State.Context = this;
                    _State.connectTimerFired();
                    return;
                }

                if (systemReference == _SystemReferenceIdleReportTimer)
                {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "IdleReportTimer fired");
                    _SystemReferenceIdleReportTimer = null;

                    _State.Context = this;
                    _State.idleReportTimerFired("No internet");
                   return;
                }

                if (systemReference == _SystemReferencePasResponseTimer)
                {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "PasResponseTimer fired");
                    _SystemReferencePasResponseTimer = null;

                    _State.Context = this;
                    _State.pasResponseTimerFired();
                    return;
                }

                if (systemReference == _SystemReferenceSessionRetryTimer)
                {
                    _SystemReferenceSessionRetryTimer = null;

                    _State.Context = this;
                    _State.sessionRetryTimerFired();
                    return;
                }

                if (systemReference == _SystemReferenceEchoTimer)
                {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "EchoTimer fired");
                    _SystemReferenceEchoTimer = null;

                    _State.Context = this;
                    _State.echoTimerFired();
                    return;
                }

                // We should not get here because we have received an unknown timer, so log it!
                cynotor.ng.logtrace.Log("Unknown timer fired");
            }
        }

        /// <summary>
        /// The first call starts the retriever with this instance as the callback and keeps the
        /// returned reference. Later calls reuse that reference to start the next attempt.
        /// </summary>
        internal void StartGettingEmergencyProxy()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                if (ProxyRetrieverSystemReference == null)
                    ProxyRetriever.Start(this, null, out ProxyRetrieverSystemReference, _Setting);
                else
                    ProxyRetriever.StartNextAttempt(ProxyRetrieverSystemReference);

            }
        }

        /// <summary>
        /// Passes the stored reference by ref, so the retriever can change the field itself.
        /// </summary>
        internal void CancelGettingEmergencyProxy()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                ProxyRetriever.Cancel(ref ProxyRetrieverSystemReference);
            }
        }

        /// <summary>
        /// Retriever results go straight to the state. A found emergency proxy arrives as
        /// EmergencyProxyRetrieved, and the end of retrieval as EmergencyProxyRetrieveFinished.
        /// </summary>
        void IProxyRetrieverInterface.Success(object systemReference, object clientReference, VtpSettings.Proxy proxy)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                _State.Context = this;
                _State.EmergencyProxyRetrieved(proxy);
            }
        }

        void IProxyRetrieverInterface.Finished(object systemReference, object clientReference)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                _State.Context = this;
                _State.EmergencyProxyRetrieveFinished();
            }
        }
    }
}
