/*
 * Carries one TCP connection for the program, turning outgoing payloads into framed messages and
 * incoming bytes into calls on the owning IConnection. Outgoing data goes from Send through SendV2
 * to SendBuffer, which issues pooled asynchronous sends and counts them in _PendingSends so Stop
 * can wait for them. Incoming data starts with Start, which arms StartReceivingData; each
 * completed receive either goes to the StreamDecoder, which calls back through
 * IDataProcessor.Data, or goes straight to the owner for unframed protocols. With the Cynotor
 * protocol, a periodic timer drives a watchdog exchange, and an identification exchange fills the
 * statistics record and the status-message fields. Every shutdown path checks Cancelled first, so
 * _iConnection.Stopped is called at most once per instance.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Linq;

using Cynotor.Ng.Connections.Private;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.ThreadPool;
using Cynotor.Ng.TimersV2;
using Cynotor.Ng.Fcr;

namespace Cynotor.Ng.Connections.Tcp.Private
{
    /// <summary>
    /// Wraps one connected socket, frames outbound messages with a protocol header, decodes inbound
    /// ones through a StreamDecoder and, for the Cynotor protocol, runs a watchdog and
    /// identification exchange with the peer.
    /// </summary>
    public class ConnectionInstance : ITimers, IDataProcessor
    {
        /// <summary>
        /// Holds the instance whose receive callback is running: it is set at the start of
        /// _receiveEventArg_Completed and reset to null at its end.
        /// </summary>
        internal static ConnectionInstance CurrentConnectionInstance = null;

        /// <summary>
        /// Set to null whenever the socket is closed; the send paths test for null before using it.
        /// </summary>
        internal Socket _socket = null;
        /// <summary>
        /// Its being null is what Cancelled reports; every path that calls Stopped on it sets it to
        /// null right after.
        /// </summary>
        internal IConnection _iConnection;
        /// <summary>
        /// Passed back unchanged as the client reference in every Data and Stopped call on
        /// _iConnection.
        /// </summary>
        internal object _ClientReference = null;
        DataProtocol _DataProtocol;
        /// <summary>
        /// Length of the protocol header, taken from DataProtocolHeader.Size for the protocol given
        /// to the constructor.
        /// </summary>
        int _HeaderSize;
        /// <summary>
        /// Set by HandleWatchdogResponse and cleared at each watchdog timer expiry.
        /// </summary>
        bool _WatchdogResponseReceived;
        /// <summary>
        /// Set by any successful receive with bytes and cleared at each watchdog timer expiry, so a
        /// busy peer still counts as alive.
        /// </summary>
        bool _DataReceived;
        /// <summary>
        /// Stays null for DataProtocol.Raw, where received bytes bypass decoding.
        /// </summary>
        StreamDecoder _DataProcessor = null;
        /// <summary>
        /// Handle of the watchdog timer; null when no timer is running.
        /// </summary>
        object _SystemReferenceWatchdogTimer = null;

        StatisticsRecord _StatisticsRecord = null;
        /// <summary>
        /// Static, so every connection shares this one message object; SendIdentification clears
        /// and refills it, and HandleIdentification decodes into it, so its content is valid only
        /// until the next encode or decode.
        /// </summary>
        static IdentificationMessage _IdentificationMessage = new IdentificationMessage();

        // Callback interface (only used for configured connections because that is when
        // we might have to signal the stop back to the manager
        IConnectionStopped _itfStopped;

        /// <summary>
        /// Filled by SetIdentification and copied into outgoing watchdog status messages; stays at
        /// the unknown or empty defaults until an identification arrives.
        /// </summary>
        StatusInterfaceData.EProcess _concerningProcess = StatusInterfaceData.EProcess.eProcessUnknown;
        int _concerningInstance = -1;
        string _concerningHostname = String.Empty;
        /// <summary>
        /// Makes alarm reporting edge-triggered: SendWatchdogAlarm reports only on a change from
        /// false, and ResetWatchdogAlarm only on a change from true.
        /// </summary>
        bool _WatchdogAlarmActive = false;
        /// <summary>
        /// Sends handed to the socket and not yet completed. Mono starts an async send only later
        /// on its own I/O thread, so a shutdown right after it would drop the data: Stop waits
        /// for these.
        /// </summary>
        int _PendingSends = 0;
        /// <summary>
        /// Set by Stop when sends are still outstanding; the last send completion then calls Stop
        /// again.
        /// </summary>
        bool _StopWhenSent = false;

        /// <summary>
        /// Captured at construction, so both endpoints stay readable after the socket has been
        /// closed and set to null.
        /// </summary>
        EndPoint _LocalEndpoint = null;
        EndPoint _RemoteEndpoint = null;

        /// <summary>
        /// Sends an array of bytes to the remote.
        /// </summary>
        /// <param name="data">Data array to send</param>
        public void Send(byte[] data)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                // Sends the whole array, from offset 0 to data.Length.
                Send(data, 0, data.Length);
            }
        }
        /// <summary>
        /// Sends an array of bytes from an offset to a remote.
        /// </summary>
        /// <param name="data">Data array to send</param>
        /// <param name="offset">Offset from start in the array to send</param>
        /// <param name="count">Number of bytes to sent</param>
        public void Send(byte[] data, int offset, int count)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                // SendV2 is the only send path reached from the public Send methods.
                SendV2(data, offset, count);
            }
        }
        /// <summary>
        /// Cancels the callback interface for the connection, used for disabling client to the filter
        /// that is used.
        /// </summary>
        public void Cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                // Cleared first, so Cancelled is already true before the socket closes; a receive
                // that then completes with an error does not call Stopped on the owner.
                _iConnection = null;
                if (_itfStopped != null)
                {
                    // A cancelled connection is reported to the stop listener as not lost, with an
                    // empty reason, and the listener is dropped.
                    _itfStopped.Stopped(this, /*lostConnection=*/false, "");
                    _itfStopped = null;
                }
                StopWatchdogTimerIfItIsRunning();
                // Close the socket
                if (_socket != null)
                {
                    _socket.Close();
                    _socket = null;
                    // Marks the record as Disconnected before unregistering it, so the record
                    // Statistics keeps for a while shows the final state.
                    _StatisticsRecord.State = StatisticsRecord.EState.Disconnected;
                    Statistics.Instance.UnregisterConnection(this);
                }
            }
        }
        /// <summary>
        /// Stop connection.
        /// </summary>
        public void Stop()
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                // While sends are still being completed, shutting down could discard their data,
                // so Stop only records the request; _sendEventArg_Completed calls Stop again when
                // the count reaches zero.
                if (_PendingSends > 0)
                {
                    _StopWhenSent = true;
                    return;
                }
                if (_socket != null)
                {
                    try
                    {
                        // Shuts down both directions but does not close the socket; the receive
                        // that then completes with zero bytes or an error does the cleanup and the
                        // Stopped notifications.
                        _socket.Shutdown(SocketShutdown.Both);
                    }
                    // happens when connection is already broken, ignore as the connection instance will be destroyed along the next read that fails.
                    catch (SocketException SE)
                    {
                        cynotor.ng.guard.SendMailToProgrammer("Socket Shutdown Exception({0}): {1} / {2}", GetHashCode(), SE.ErrorCode, SE.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Disables the watchdog mechanism when using the Cynotor protocol
        /// </summary>
        public void DisableWatchdog()
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                // Tells the peer to stop its own watchdog timer through HandleWatchdogDisable on
                // its side, then stops the local timer, so neither side drops the link for
                // silence.
                if (_DataProtocol == DataProtocol.Cynotor)
                {
                    SendBuffer(DataProtocolHeader.WatchdogDisable);
                    StopWatchdogTimerIfItIsRunning();
                }
                else
                {
                    throw new Exception("Only the Cynotor protocol supports watchdogs");
                }
            }
        }
        /// <summary>
        /// Ones a connection is created it is not known whether it is a inbound or an outbound connection.
        /// This means that whether or not this string is set depends on the situation. For inbound connections
        /// the end-point is set when the first identification message is received and for outbound connections
        /// the data is given when the connection is requested.
        /// </summary>
        /// <param name="remoteInfo">What is described about the remote end-point end-application version IDentification message</param>
        internal void SetRemoteInfo(string remoteInfo)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                // The first value wins and later calls are ignored; SetIdentification writes
                // RemoteInfo directly, so that path always replaces it.
                if (_StatisticsRecord.RemoteInfo != null)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.TcpConnection, "Already set");
                    // this could happen if we're a client and we're
                    // reestablishing a connection to the same remote system.
                    // in that case using the existing name would be fine;
                    return;
                }
                _StatisticsRecord.RemoteInfo = remoteInfo;
            }
        }
        /// <summary>
        /// Builds header and payload in one buffer so they go out in a single send; for example,
        /// with _HeaderSize 4 and count 100, WholeMessage is 104 bytes, with the header in bytes 0
        /// to 3 and the payload from byte 4.
        /// </summary>
        private void SendV1(byte[] data, int offset, int count)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                // First assemble the whole message, maybe it would be an idea to save it for future optimization
                // so that we now not build it each time for each send operations is that we need minimal delay 
                // in the protocol.
                byte[] WholeMessage = new byte[count + _HeaderSize];
                Buffer.BlockCopy(DataProtocolHeader.Message(_DataProtocol, count), 0, WholeMessage, 0, _HeaderSize);
                Buffer.BlockCopy(data, offset, WholeMessage, _HeaderSize, count);
                SendBuffer(WholeMessage, _HeaderSize + count);
            }
        }
        /// <summary>
        /// Sends the header and the payload as two separate SendBuffer calls instead of copying
        /// them into one buffer.
        /// </summary>
        private void SendV2(byte[] data, int offset, int count)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                // After the socket has closed, data is dropped without any error.
                if (_socket == null)
                    return;
                // Assemble the header, else send the header independently and the data in an additional packet.
                if ((_DataProtocol == DataProtocol.Tpkt) || (_DataProtocol == DataProtocol.Cynotor) || (_DataProtocol == DataProtocol.TwoByteLength) || (_DataProtocol == DataProtocol.ThreeByteLength))
                {
                    // Only the four framed protocols get a header; other protocols, such as Raw,
                    // send the payload bytes alone.
                    SendBuffer(DataProtocolHeader.Message(_DataProtocol, count), _HeaderSize);
                }
                // SendBuffer takes no offset, so a slice that does not start at 0 is copied into a
                // new array of count bytes; with offset 0, the first count bytes of the caller's
                // array are sent directly.
                if (offset > 0)
                {
                    byte[] w = new byte[count];
                    Buffer.BlockCopy(data, offset, w, 0, count);
                    SendBuffer(w, count);
                }
                else
                {
                    SendBuffer(data, count);
                }
            }
        }
        ///<summary>Send a byte buffer (copy of reference) to the connected other side.</summary>
        internal void SendBuffer(byte[] data)
        {
            // Sends all of data with no framing added; used for the fixed control messages of
            // DataProtocolHeader.
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                SendBuffer(data, data.Length);
            }
        }
        ///<summary>Send it</summary>
        internal void SendBuffer(byte[] data, int count)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                // Every send ends here, and each becomes one pooled SocketAsyncEventArgs
                // operation.
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.TcpConnection, "count", count);
                if (_socket != null)
                {
                    SocketAsyncEventArgs sendEventArg = SocketAsyncEventArgsPool.Instance.Pop(this, Activity.TcpConnection, _sendEventArg_Completed, data, count);
                    // Counted before SendAsync starts, so a completion on another thread can never
                    // decrement below the number issued, and Stop sees the send as outstanding
                    // right away.
                    _PendingSends++;
                    // When SendAsync returns false the operation has already finished and the
                    // Completed event will not be raised, so the handler is run on a new pool
                    // thread while holding cynotor.ng.synchronization.
                    if (!_socket.SendAsync(sendEventArg))
                    {
                        cynotor.ng.threadpool.StartThread(String.Empty, () => { lock (cynotor.ng.synchronization) {_sendEventArg_Completed(this, sendEventArg); } });
                    }
                    // Counted when the data is handed to the socket, not when the send completes.
                    _StatisticsRecord.BytesTX += count;
                }
                else
                {
                    // debug
                    cynotor.ng.logtrace.Log("Huh, someone tries to send data over a non-existing socket");
                }
            }
        }
        /// <summary>
        /// Returns the endpoint captured in the constructor, even after the socket is gone.
        /// </summary>
        public EndPoint LocalEndPoint
        {
            get
            {
                return _LocalEndpoint;
            }
        }
        public EndPoint RemoteEndPoint
        {
            get
            {
                return _RemoteEndpoint;
            }
        }
        /// <summary>
        /// The record that Statistics lists; its State and byte counters are updated in place by
        /// this class.
        /// </summary>
        internal StatisticsRecord StatRecord
        {
            get
            {
                return _StatisticsRecord;
            }
        }

        /// <summary>
        /// Registers with Statistics right away and, for the Cynotor protocol, starts the watchdog
        /// and identification exchanges at once; receiving does not begin until Start.
        /// </summary>
        internal ConnectionInstance(Socket socket, DataProtocol dataprotocol, bool IsInbound, IConnectionStopped interfaceStopped, string displayName)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.TcpConnection, "SocketHashCode", socket.GetHashCode());
                _itfStopped = interfaceStopped;
                // Every protocol except Raw gets a StreamDecoder that reports back through
                // IDataProcessor on this instance.
                if (dataprotocol != DataProtocol.Raw)
                {
                    _DataProcessor = new StreamDecoder(dataprotocol, this);
                }
                _socket = socket;
                _DataProtocol = dataprotocol;
                _HeaderSize = DataProtocolHeader.Size(_DataProtocol);

                // Turns off Nagle's algorithm, so the separate small header and payload sends from
                // SendV2 are not held back waiting to be combined.
                _socket.NoDelay = true;
                _LocalEndpoint = socket.LocalEndPoint;
                _RemoteEndpoint = socket.RemoteEndPoint;
                _StatisticsRecord = new StatisticsRecord();
                _StatisticsRecord.Hashcode = GetHashCode();
                _StatisticsRecord.UtcCreateTime = DateTime.UtcNow;
                if (IsInbound)
                    _StatisticsRecord.State = StatisticsRecord.EState.InboundConnected;
                else
                    _StatisticsRecord.State = StatisticsRecord.EState.OutboundConnected;
                _StatisticsRecord.SourceEP = LocalEndPoint.ToString ();
                _StatisticsRecord.TargetEP = RemoteEndPoint.ToString();
                _StatisticsRecord.BytesTX = 0;
                _StatisticsRecord.BytesRX = 0;
                _StatisticsRecord.DisplayName = displayName;
                Statistics.Instance.RegisterConnection(this);
                if (_DataProtocol == DataProtocol.Cynotor)
                {
                    // The first watchdog request goes out at once; the timer started next checks
                    // at each expiry whether a response or any data came back.
                    SendWatchdog();
                    cynotor.ng.timersv2.Start(10000, true, this, null, out _SystemReferenceWatchdogTimer);
                    // Outbound connections will identify themselves if they are allowed to...
                    if (!IsInbound)
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.TcpConnection, "This is a client connection, let's initiate identification");

                        // Only outbound connections start identification; inbound ones wait for
                        // the peer's IdentificationTest or Identification.
                        switch (IdentifcationSupportedEndpointList.Instance.Get(_RemoteEndpoint))
                        {
                            case IdentifcationSupportedEndpointList.SupportedEnum.Unknown:
                                cynotor.ng.logtrace.FwTrace(Activity.TcpConnection, "Identification capability: Unknown... start the test");
                                // Marked NotSupported before the test is sent; only a received
                                // IdentificationTestResponse changes it to Supported, so a peer
                                // that never answers is not tested again on later connections.
                                IdentifcationSupportedEndpointList.Instance.Set(_RemoteEndpoint, IdentifcationSupportedEndpointList.SupportedEnum.NotSupported);
                                SendIdentificationTest();
                                break;
                            case IdentifcationSupportedEndpointList.SupportedEnum.NotSupported:
                                cynotor.ng.logtrace.FwTrace(Activity.TcpConnection, "Identification capability: Not supported... do not initiate identification");
                                break;
                            case IdentifcationSupportedEndpointList.SupportedEnum.Supported:
                                cynotor.ng.logtrace.FwTrace(Activity.TcpConnection, "Identification capability: Supported... identify ourselves");
                                SendIdentification();
                                break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Must be called after _iConnection has been assigned, since receiving starts only when
        /// Cancelled is false.
        /// </summary>
        internal void Start()
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                cynotor.ng.logtrace.FwTrace(Activity.TcpConnection, "Start receiving data");
                // Only then start receiving data.
                if (!Cancelled)
                {
                    StartReceivingData();
                }
            }
        }
        /// <summary>
        /// Replaces the listener that receives Stopped(this, lostConnection, reason) calls.
        /// </summary>
        internal void SetStopInterface(IConnectionStopped interfaceStopped)
        {
            _itfStopped = interfaceStopped;
        }
        /// <summary>
        /// True both before an owner is attached and after any stop or cancel path has run.
        /// </summary>
        internal bool Cancelled
        {
            get
            {
                return _iConnection == null;
            }
        }

        #region ITimers Members

        /// <summary>
        /// At each expiry: a watchdog response clears the alarm; data without a response raises the
        /// alarm; in both cases the flags are cleared and a new request is sent. With neither, the
        /// connection is torn down as lost with reason "Watchdog time-out".
        /// </summary>
        void ITimers.Expired(object SystemReference, object ClientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                if (_WatchdogResponseReceived || _DataReceived)
                {
                    if (_DataReceived && !_WatchdogResponseReceived)
                    {
                        SendWatchdogAlarm();
                    }
                    else
                    {
                        ResetWatchdogAlarm();
                    }
                    _DataReceived = false;
                    _WatchdogResponseReceived = false;
                    SendWatchdog();
                }
                else
                {
                    ResetWatchdogAlarm();
                    // The timer is cancelled here because this path does not go through
                    // StopWatchdogTimerIfItIsRunning.
                    cynotor.ng.timersv2.Cancel(_SystemReferenceWatchdogTimer);
                    _SystemReferenceWatchdogTimer = null;
                    if (_socket != null)
                    {
                        _socket.Close();
                        _socket = null;
                    }
                    // The owner is notified only once: later failing receives or sends see
                    // Cancelled as true.
                    if (!Cancelled)
                    {
                        _StatisticsRecord.State = StatisticsRecord.EState.Disconnected;
                        Statistics.Instance.UnregisterConnection(this);
                        _iConnection.Stopped(this, _ClientReference, true, "Watchdog time-out");
                        if (_itfStopped != null)
                        {
                            _itfStopped.Stopped(this, true, "Watchdog time-out");
                        }
                        _iConnection = null;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Reported only for remote addresses for which IsPrivate returns true; the message carries
        /// address and port as key fields plus the connection's UTC creation time.
        /// </summary>
        private void SendWatchdogAlarm()
        {
            if (!_WatchdogAlarmActive)
            {
                _WatchdogAlarmActive = true;
                IPEndPoint RE = RemoteEndPoint as IPEndPoint;
                if ((RE != null) && (RE.Address.IsPrivate()))
                {
                    StatusMessage SM = new StatusMessage(StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorWatchdogTimeout);
                    SM.AddKeyField(StatusInterfaceData.EField.eFieldIpAddress, RE.Address.ToString());
                    SM.AddKeyField(StatusInterfaceData.EField.eFieldPortNumber, RE.Port);
                    SM.AddField(StatusInterfaceData.EField.eFieldDescription, String.Format("Connection has been up since UTC:{0}", _StatisticsRecord.UtcCreateTime.ToString("yyyy-MM-dd HH:mm:ss")));
                    SM.ConcerningProcess = _concerningProcess;
                    SM.ConcerningInstance = _concerningInstance;
                    SM.ConcerningHostname = _concerningHostname;
                    cynotor.ng.fcr.Send(SM);
                }
            }
        }
        /// <summary>
        /// Sends an eOk status for the same error type and key fields, which clears what
        /// SendWatchdogAlarm reported.
        /// </summary>
        private void ResetWatchdogAlarm()
        {
            if (_WatchdogAlarmActive)
            {
                _WatchdogAlarmActive = false;
                IPEndPoint RE = RemoteEndPoint as IPEndPoint;
                if ((RE != null) && (RE.Address.IsPrivate()))
                {
                    StatusMessage SM = new StatusMessage(StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorWatchdogTimeout);
                    SM.AddKeyField(StatusInterfaceData.EField.eFieldIpAddress, RE.Address.ToString());
                    SM.AddKeyField(StatusInterfaceData.EField.eFieldPortNumber, RE.Port);
                    cynotor.ng.fcr.Send(SM);
                    SM.ConcerningProcess = _concerningProcess;
                    SM.ConcerningInstance = _concerningInstance;
                    SM.ConcerningHostname = _concerningHostname;
                    cynotor.ng.fcr.Send(SM);
                }
            }
        }

        private void SendIdentificationTest()
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                SendBuffer(DataProtocolHeader.IdentificationTest);
            }
        }
        private void SendIdentificationTestResponse()
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                SendBuffer(DataProtocolHeader.IdentificationTestResponse);
            }
        }
        /// <summary>
        /// Fills the shared message with this application's identity, encodes it, then sends an
        /// Identification header sized to EncodedBufferSize and the encoded bytes as two buffers.
        /// </summary>
        private void SendIdentification()
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                _IdentificationMessage.Clear();
                _IdentificationMessage.ieIdentification.Present = true;
                _IdentificationMessage.ieIdentification.sHostName = cynotor.ng.HostName;
                _IdentificationMessage.ieIdentification.sApplication = cynotor.ng.ApplicationName;
                _IdentificationMessage.ieIdentification.sInstance = cynotor.ng.ApplicationInstance;
                _IdentificationMessage.ieIdentification.iInstance = cynotor.ng.ApplicationInstanceNumber;
                _IdentificationMessage.ieIdentification.sVersion = cynotor.ng.ApplicationVersion;
                cynotor.ng.logtrace.FwTraceMultiLineFunctionParameter(Activity.TcpConnection, "IdentificationMessage", _IdentificationMessage.ToString());
                _IdentificationMessage.Encode();
                SendBuffer(DataProtocolHeader.Identification(_DataProtocol, _IdentificationMessage.EncodedBufferSize), _HeaderSize);
                SendBuffer(_IdentificationMessage.EncodedBuffer, _IdentificationMessage.EncodedBufferSize);
            }
        }
        private void SendWatchdog()
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                SendBuffer(DataProtocolHeader.WatchdogRequest);
            }
        }
        /// <summary>
        /// On a send error the connection is torn down as lost, with the SocketError name as the
        /// reason; in every case the argument object goes back to the pool and the pending count is
        /// decremented.
        /// </summary>
        private void _sendEventArg_Completed(object sender, SocketAsyncEventArgs e)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.TcpConnection, "SocketError", e.SocketError);
                if (e.SocketError != SocketError.Success)
                {
                    StopWatchdogTimerIfItIsRunning();
                    if (!Cancelled)
                    {
                        _StatisticsRecord.State = StatisticsRecord.EState.Disconnected;
                        Statistics.Instance.UnregisterConnection(this);
                        _iConnection.Stopped(this, _ClientReference, true, e.SocketError.ToString());
                        if (_itfStopped != null)
                        {
                            _itfStopped.Stopped(this, true, e.SocketError.ToString());
                        }
                        _iConnection = null;
                    }
                    if (_socket != null)
                    {
                        _socket.Close();
                        _socket = null;
                    }
                }
                SocketAsyncEventArgsPool.Instance.Push(e);
                // The deferred Stop runs only on the completion that brings the count to zero and
                // only once, because the flag is cleared first.
                if (--_PendingSends == 0 && _StopWhenSent)
                {
                    _StopWhenSent = false;
                    Stop();
                }
            }
        }
        /// <summary>
        /// Zero bytes with success means the peer closed the connection, which is reported as not
        /// lost; a socket error is reported as lost with its name; received bytes are dispatched
        /// and the next receive is armed.
        /// </summary>
        private void _receiveEventArg_Completed(object sender, SocketAsyncEventArgs e)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                CurrentConnectionInstance = this;
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.TcpConnection, "e.SocketError     ", e.SocketError);
                if (e.SocketError == SocketError.Success)
                {
                    cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.TcpConnection, "e.BytesTransferred", e.BytesTransferred);
                    // e.BytesTransferred seems to be zero when an connection reset by peer exception occurs
                    if (e.BytesTransferred > 0)
                    {
                        // Any received bytes count as a sign of life for the watchdog, including
                        // bytes that arrive after cancellation.
                        _DataReceived = true;
                        _StatisticsRecord.BytesRX += e.BytesTransferred;
                        if (!Cancelled)
                        {
                            // The framed protocols go through the decoder, which calls
                            // IDataProcessor.Data once per complete message; any other protocol
                            // passes each chunk to the owner exactly as received.
                            if (_DataProtocol == DataProtocol.Cynotor || _DataProtocol == DataProtocol.Tpkt || _DataProtocol == DataProtocol.TwoByteLength || _DataProtocol == DataProtocol.ThreeByteLength)
                            {
                                _DataProcessor.Decode(e.Buffer, 0, e.BytesTransferred);
                            }
                            else
                            {
                                _iConnection.Data(this, _ClientReference, e.Buffer, 0, e.BytesTransferred);
                            }
                            // Checked again because the dispatch above may have cancelled the
                            // connection; in that case no further receive is armed.
                            if (!Cancelled)
                            {
                                StartReceivingData();
                            }
                            else
                            {
                                cynotor.ng.logtrace.FwTrace(Activity.TcpConnection, "Connection canceled as a result of received data");
                            }
                        }
                        else
                        {
                            cynotor.ng.logtrace.FwTrace(Activity.TcpConnection, "Connection already canceled");
                        }
                    }
                    else
                    {
                        StopWatchdogTimerIfItIsRunning();
                        if (!Cancelled)
                        {
                            _StatisticsRecord.State = StatisticsRecord.EState.Disconnected;
                            Statistics.Instance.UnregisterConnection(this);
                            _iConnection.Stopped(this, _ClientReference, false, "");
                            if (_itfStopped != null)
                            {
                                _itfStopped.Stopped(this, false, "");
                            }
                            _iConnection = null;
                        }
                        if (_socket != null)
                        {
                            _socket.Close();
                            _socket = null;
                        }
                    }
                }
                else
                {
                    StopWatchdogTimerIfItIsRunning();
                    if (!Cancelled)
                    {
                        _StatisticsRecord.State = StatisticsRecord.EState.Disconnected;
                        Statistics.Instance.UnregisterConnection(this);
                        _iConnection.Stopped(this, _ClientReference, true, e.SocketError.ToString());
                        if (_itfStopped != null)
                        {
                            _itfStopped.Stopped(this, true, e.SocketError.ToString());
                        }
                        _iConnection = null;
                    }
                    if (_socket != null)
                    {
                        _socket.Close();
                        _socket = null;
                    }
                }
                // The argument object goes back to the pool only after dispatch and after any new
                // receive has taken its own one from the pool.
                SocketAsyncEventArgsPool.Instance.Push(e);
                CurrentConnectionInstance = null;
            }
        }
        private void StartReceivingData()
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                // Each receive takes a pooled argument object with an 8192-byte buffer, so one
                // completion delivers at most 8192 bytes.
                SocketAsyncEventArgs receiveEventArg = SocketAsyncEventArgsPool.Instance.Pop(this, Activity.TcpConnection, _receiveEventArg_Completed, 8192);
                if (!_socket.ReceiveAsync(receiveEventArg))
                {
                    // A synchronous completion raises no Completed event, so the handler is called
                    // directly on this thread.
                    _receiveEventArg_Completed(this, receiveEventArg);
                }
            }
        }
        /// <summary>
        /// Answers a peer's test: records that the peer supports identification, confirms with a
        /// test response, then identifies this side.
        /// </summary>
        private void HandleIdentificationTest()
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                IdentifcationSupportedEndpointList.Instance.Set(_RemoteEndpoint, IdentifcationSupportedEndpointList.SupportedEnum.Supported);
                SendIdentificationTestResponse();
                SendIdentification();
            }
        }
        /// <summary>
        /// The initiator's side of the test: records that the peer supports identification, decodes
        /// any identification that came with the response, and identifies this side.
        /// </summary>
        private void HandleIdentificationTestResponse(byte[] data, int offset, int count)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                if (count > 0)
                {
                    HandleIdentification(data, offset, count);
                }
                IdentifcationSupportedEndpointList.Instance.Set(_RemoteEndpoint, IdentifcationSupportedEndpointList.SupportedEnum.Supported);
                SendIdentification();
            }
        }
        /// <summary>
        /// Invalid or incomplete messages are reported and dropped without changing any state; a
        /// valid one is applied to this connection and to every other registered connection to the
        /// same remote endpoint.
        /// </summary>
        private void HandleIdentification(byte[] Data, int Offset, int Count)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                if (!_IdentificationMessage.Decode(Data, Offset, Count))
                {
                    cynotor.ng.guard.SendMailToProgrammer("Undecodable IdentificationMessage received from endpoint {0}", _RemoteEndpoint);
                    return;
                }
                cynotor.ng.logtrace.FwTraceMultiLineFunctionParameter(Activity.TcpConnection, "IdentificationMessage", _IdentificationMessage.ToString());
                if (!_IdentificationMessage.ieIdentification.Present)
                {
                    cynotor.ng.guard.SendMailToProgrammer("Missing mandatory IE Identification in IdentificationMessage received from endpoint {0}", _RemoteEndpoint);
                    return;
                }
                SetIdentification(_IdentificationMessage);
                // We should identify all the connect instance that matches our enpoint
                var CIs = from x in Statistics.Instance.Connections where (String.Compare(x.RemoteEndPoint.ToString(), _RemoteEndpoint.ToString(), true) == 0) select x;
                foreach (ConnectionInstance CI in CIs)
                {
                    if (CI != this)
                    {
                        CI.SetIdentification(_IdentificationMessage);
                    }
                }
            }
        }
        /// <summary>
        /// Builds RemoteInfo as "application[instance] @ host (version)", for example "A[2] @ h1
        /// (1.0)"; an instance that is not an integer leaves _concerningInstance at its earlier
        /// value, -1 at first.
        /// </summary>
        private void SetIdentification(IdentificationMessage identification)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                _StatisticsRecord.RemoteInfo = string.Format("{0}[{1}] @ {2} ({3})",
                    identification.ieIdentification.sApplication,
                    identification.ieIdentification.sInstance,
                    identification.ieIdentification.sHostName,
                    identification.ieIdentification.sVersion);
                _concerningProcess = StatusInterfaceData.GetProcessEnumerator(identification.ieIdentification.sApplication);
                int nInstance;
                if (int.TryParse(identification.ieIdentification.sInstance, out nInstance))
                {
                    _concerningInstance = nInstance;
                }
                _concerningHostname = identification.ieIdentification.sHostName;
            }
        }
        private void HandleWatchdogDisable()
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                StopWatchdogTimerIfItIsRunning();
            }
        }
        private void HandleWatchdogRequest()
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                // Answers each request at once, whatever state the local watchdog is in.
                SendBuffer(DataProtocolHeader.WatchdogResponse);
            }
        }
        private void HandleWatchdogResponse()
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                _WatchdogResponseReceived = true;
            }
        }
        /// <summary>
        /// Also clears any active alarm, so a connection that stops while alarmed reports the eOk
        /// status.
        /// </summary>
        private void StopWatchdogTimerIfItIsRunning()
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                if (_SystemReferenceWatchdogTimer != null)
                {
                    // Cancel receives the handle by reference.
                    cynotor.ng.timersv2.Cancel(ref _SystemReferenceWatchdogTimer);
                }
                ResetWatchdogAlarm();
            }
        }

        // From IDataProcesser
        void IDataProcessor.Error(string description)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                // A decoding error does not disconnect at once; Stop shuts the socket down, and
                // the cleanup then happens in the receive completion.
                cynotor.ng.logtrace.Log("Disconnecting remote:{0} because data processor encountered error:{1}", RemoteEndPoint, description);
                Stop();
            }
        }
        /// <summary>
        /// Called by the StreamDecoder for each complete framed message; control messages are
        /// handled here, only Data messages reach the owner, and message types not listed are
        /// ignored.
        /// </summary>
        void IDataProcessor.Data(DataProtocolHeader.EMessageType messageType, byte[] data, int offset, int count)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.TcpConnection, "messagetype", messageType);
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.TcpConnection, "offset     ", offset);
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.TcpConnection, "count      ", count);

                // Messages that are decoded after cancellation, for example from the rest of the
                // same received chunk, are dropped.
                if (Cancelled)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.TcpConnection, "Connection was already cancelled.");
                }
                else
                {
                    switch (messageType)
                    {
                        case DataProtocolHeader.EMessageType.WatchdogDisable:
                            HandleWatchdogDisable();
                            break;
                        case DataProtocolHeader.EMessageType.WatchdogRequest:
                            HandleWatchdogRequest();
                            break;
                        case DataProtocolHeader.EMessageType.WatchdogResponse:
                            HandleWatchdogResponse();
                            break;
                        case DataProtocolHeader.EMessageType.IdentificationTest:
                            HandleIdentificationTest();
                            break;
                        case DataProtocolHeader.EMessageType.IdentificationTestResponse:
                            HandleIdentificationTestResponse(data, offset, count);
                            break;
                        case DataProtocolHeader.EMessageType.Identification:
                            HandleIdentification(data, offset, count);
                            break;
                        case DataProtocolHeader.EMessageType.Data:
                            _iConnection.Data(this, _ClientReference, data, offset, count);
                            break;
                    }
                }
            }
        }
    }
}
