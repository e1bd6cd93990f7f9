/*
 * Wraps an SslStream whose handshake is already done as one live connection. It reads in a loop
 * into a fixed buffer, puts a protocol header in front of outgoing data when the DataProtocol uses
 * one, and reports received data and stop events to the owning IConnection and to an optional
 * IConnectionStopped listener. For framed protocols the StreamDecoder splits the received bytes
 * and calls back into IDataProcessor.Data or Error, where watchdog messages are handled and
 * application data is forwarded. For the Cynotor protocol a watchdog timer runs from construction,
 * and each ITimers.Expired checks the flags set by received traffic. The constructor registers the
 * connection with Statistics and CloseStream unregisters it. Start must follow construction before
 * anything is read.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using Cynotor.Ng.Fcr;
using Cynotor.Ng.TimersV2;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Connections.Private;
using Cynotor.Ng.ThreadPool;

namespace Cynotor.Ng.Connections.Ssl.Private
{
    /// <summary>
    /// Implements ITimers so the watchdog timer can call Expired, and IDataProcessor so the
    /// StreamDecoder can hand back decoded messages and decoding errors.
    /// </summary>
    class ConnectionInstance : ITimers, IDataProcessor
    {
        #region Constructor and public interface
        /// <summary>
        /// Opaque value from the consumer, set in Start and passed back unchanged on every Data and
        /// Stopped call to _ItfConnection.
        /// </summary>
        public object _ClientReference;
        /// <summary>
        /// Consumer interface. Null means no further Data or Stopped events, either because Cancel
        /// cleared it or because NotifyStopItfConnection already reported the stop.
        /// </summary>
        public IConnection _ItfConnection;
        SslStream _SslStream;
        byte[] _Buffer;
        StatisticsRecord _StatisticsRecord;
        DataProtocol _DataProtocol;
        /// <summary>
        /// Number of header bytes that Send writes before each payload; only used for the framed
        /// protocols.
        /// </summary>
        int _HeaderSize;
        /// <summary>
        /// Handle for the watchdog timer, kept so the timer can be cancelled; Expired sets it to
        /// null after cancelling.
        /// </summary>
        object _SystemReferenceWatchdogTimer;
        StreamDecoder _DataProcessor;
        /// <summary>
        /// Set when a watchdog response is decoded; Expired reads and clears it each round.
        /// </summary>
        bool _WatchdogResponseReceived = false;
        /// <summary>
        /// Set on every non-empty read, including reads that carry only watchdog traffic; Expired
        /// reads and clears it each round.
        /// </summary>
        bool _DataReceived = false;
        /// <summary>
        /// True while a watchdog-timeout status has been sent and not yet cleared, so
        /// SendWatchdogAlarm and ResetWatchdogAlarm each send at most once per change of state.
        /// </summary>
        bool _WatchdogAlarmActive = false;
        /// <summary>
        /// Second, process-side stop listener, set through SetStopInterface. It is notified at most
        /// once and then cleared.
        /// </summary>
        IConnectionStopped _ItfConnectionStopped;

        public string RemoteEndPoint { get; private set; }
        /// <summary>
        /// Null when the socket's remote end point is not an IPEndPoint; the watchdog alarm code
        /// skips its status message in that case.
        /// </summary>
        public IPEndPoint RemoteEndPointIP { get; private set; }
        public IPEndPoint LocalEndPointIP { get; private set; }

        internal StatisticsRecord StatRecord { get { return _StatisticsRecord; } }
        internal void SetStopInterface(IConnectionStopped interfaceStopped)
        {
            _ItfConnectionStopped = interfaceStopped;
        }

        /// <summary>
        /// IsServer only selects the statistics state, and CertficateName only labels the
        /// statistics record. For the Cynotor protocol the first watchdog request is written here,
        /// before Start begins reading.
        /// </summary>
        public ConnectionInstance(DataProtocol protocol, Socket socket, SslStream sslStream, bool IsServer, string displayName, string CertficateName = null)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                // save away the stream
                _SslStream = sslStream;

                // create enough buffer for a max sized packet
                _Buffer = new byte[16384];

                _DataProtocol = protocol;

                // create the processor and the header size
                _DataProcessor = new StreamDecoder(_DataProtocol, this);
                // Must match the length of what DataProtocolHeader.Message returns, since Send
                // writes exactly _HeaderSize bytes of it.
                _HeaderSize = DataProtocolHeader.Size(_DataProtocol);

                // save the remote endpoint string for printouts
                RemoteEndPoint = socket.RemoteEndPoint.ToString();
                RemoteEndPointIP = socket.RemoteEndPoint as IPEndPoint;
                LocalEndPointIP = socket.LocalEndPoint as IPEndPoint;

                // clear out connection stopped interface so by default we do send close-event
                _ItfConnectionStopped = null;

                // create statistics record and register in central
                _StatisticsRecord = new StatisticsRecord();
                // A null or empty name is shown as "<no certificate>".
                _StatisticsRecord.CertificateName = string.IsNullOrEmpty(CertficateName) ? "<no certificate>" : CertficateName;
                _StatisticsRecord.UtcCreateTime = DateTime.UtcNow;
                if (IsServer)
                    _StatisticsRecord.State = StatisticsRecord.EState.InboundConnected;
                else
                    _StatisticsRecord.State = StatisticsRecord.EState.OutboundConnected;
                _StatisticsRecord.SourceEP = socket.LocalEndPoint.ToString();
                _StatisticsRecord.TargetEP = socket.RemoteEndPoint.ToString();
                _StatisticsRecord.BytesTX = 0;
                _StatisticsRecord.BytesRX = 0;
                _StatisticsRecord.DisplayName = displayName; // may be null, but that is OK
                // This registration is undone only in CloseStream, which also sets the
                // Disconnected state.
                Statistics.Instance.RegisterConnection(this);

                // init and start watchdog if we use Cynotor
                if (_DataProtocol == DataProtocol.Cynotor)
                {
                    // The request goes out at once, so the peer has a full timer round to answer
                    // before the first Expired.
                    SendWatchdog();
                    // Each expiry runs ITimers.Expired with a null client reference; the out
                    // handle is what the cancel paths use.
                    cynotor.ng.timersv2.Start(10000, true, (ITimers)this, null, out _SystemReferenceWatchdogTimer);
                }
            }
        }

        /// <summary>
        /// Nothing is read until this is called. The first BeginRead is issued here and every later
        /// one from AsyncRead after a read completes, so only one read is outstanding at a time.
        /// </summary>
        public void Start(IConnection itfConnection, object connectClientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                // save away info
                _ItfConnection = itfConnection;
                _ClientReference = connectClientReference;

                // start async receive
                _SslStream.BeginRead(_Buffer,
                                     0,
                                     _Buffer.Length,
                                     new AsyncCallback(AsyncRead),
                                     this);
            }
        }

        public void Send(byte[] data)
        {
            Send(data, 0, data.Length);
        }
        /// <summary>
        /// For Tpkt, Cynotor, TwoByteLength and ThreeByteLength a header encoding count is written
        /// first, then the payload, as two separate synchronous writes. Any other protocol gets the
        /// payload alone. For a count of 100 the peer receives _HeaderSize + 100 bytes. Write
        /// errors are not passed back to the caller (see SendRaw).
        /// </summary>
        public void Send(byte[] data, int offset, int count)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                // do we need to add a header?
                if (_DataProtocol == DataProtocol.Tpkt ||
                    _DataProtocol == DataProtocol.Cynotor ||
                    _DataProtocol == DataProtocol.TwoByteLength ||
                    _DataProtocol == DataProtocol.ThreeByteLength)
                {
                    // send header
                    SendRaw(DataProtocolHeader.Message(_DataProtocol, count), 0, _HeaderSize);
                }

                // send actual data
                SendRaw(data, offset, count);
            }
        }
        /// <summary>
        /// Clears _ItfConnection before closing, so the pending read callback notifies only the
        /// IConnectionStopped listener, with reason "Cancelled".
        /// </summary>
        public void Cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.SslConnection, "Endpoint", RemoteEndPointIP);

                // clear out client reference
                _ItfConnection = null;

                // call stop
                Stop();
            }
        }
        /// <summary>
        /// Only closes the stream. When the pending read completes, AsyncRead finds _SslStream null
        /// and sends the stop notifications from there.
        /// </summary>
        public void Stop()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.SslConnection, "Endpoint", RemoteEndPointIP);
                CloseStream();
            }
        }

        /// <summary>
        /// Tells the peer to disable its watchdog and stops the local timer and alarm; throws for
        /// any protocol other than Cynotor.
        /// </summary>
        public void DisableWatchdog()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                if (_DataProtocol == DataProtocol.Cynotor)
                {
                    SendRaw(DataProtocolHeader.WatchdogDisable);
                    StopWatchdogTimerIfItIsRunning();
                }
                else
                    throw new Exception("Only the Cynotor protocol supports watchdogs");
            }
        }
        #endregion

        #region Event functions
        /// <summary>
        /// Completion of each BeginRead, run under the shared lock. There are three outcomes: the
        /// stream was already closed locally, the stream ended (length 0, reported as a normal
        /// stop), or data arrived, which is routed and followed by the next BeginRead. Any
        /// exception is reported as an abnormal stop and closes the stream.
        /// </summary>
        void AsyncRead(IAsyncResult result)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
                {
                    try
                    {
                        // Read 
                        // - if remote closed connection then result length = 0
                        // - if we cancelled the connection then _SslStream is null
                        if (_SslStream == null)
                        {
                            // stop any running watchdog
                            StopWatchdogTimerIfItIsRunning();

                            cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Read error:{0}, Stream closed", RemoteEndPointIP);
                            // Cancel cleared the interface before closing, so only the stop
                            // listener is told. A plain Stop leaves the interface set, and both
                            // are told.
                            if (_ItfConnection == null)
                            {
                                // disconnection initiated from application - only notify stop
                                NotifyStopItfConnectionStopped(true, "Cancelled");
                            }
                            else
                            {
                                // externally generated disconnect - notify both
                                NotifyStopItfConnection(true, "Stopped");
                                NotifyStopItfConnectionStopped(true, "Stopped");
                            }

                            // do not close - this is done by application
                            return;
                        }

                        // Only reached while the stream is open. Socket or TLS failures surface
                        // here as exceptions, which the catch blocks turn into abnormal stops.
                        int length = _SslStream.EndRead(result);
                        if (length == 0)
                        {
                            // done - for real disconnection set abnormal = false, as we have received an EOF packet
                            CloseStream();
                            // Abnormal is false and the reason is empty because the peer closed
                            // the stream cleanly.
                            NotifyStopItfConnection(false, "");
                            NotifyStopItfConnectionStopped(false, "");
                            return;
                        }

                        // if we get here then we received data - mark it for the watchdog
                        _DataReceived = true;

                        // count bytes received
                        _StatisticsRecord.BytesRX += length;

                        // After Cancel the bytes are still counted but dropped.
                        if (_ItfConnection != null)
                        {
                            // Framed protocols go through the decoder, which calls
                            // IDataProcessor.Data for each decoded message or
                            // IDataProcessor.Error. Other protocols pass the bytes to the consumer
                            // exactly as read.
                            if (_DataProtocol == DataProtocol.Cynotor || 
                                _DataProtocol == DataProtocol.Tpkt ||
                                _DataProtocol == DataProtocol.TwoByteLength ||
                                _DataProtocol == DataProtocol.ThreeByteLength)
                            {
                                // pass length to reader which checks for watchdog request and responses. Any data is then routed downwards to our client interface
                                _DataProcessor.Decode(_Buffer, 0, length);
                            }
                            else
                            {
                                // route payload data downwards
                                _ItfConnection.Data(this, _ClientReference, _Buffer, 0, length);
                            }
                        }

                        // Initiate next asynchronous receive
                        // - we may have done a close within the event above which have removed the _SslStream object. if so we dont want to start another async read operation (we do not have something to read on anyway)
                        if (_SslStream != null && length > 0)
                        {
                            // Re-armed only while the stream still exists, because a consumer
                            // callback or a decoder error above may have called Stop or Cancel.
                            _SslStream.BeginRead(_Buffer,
                                                 0,
                                                 _Buffer.Length,
                                                 new AsyncCallback(AsyncRead), this);
                        }
                    }
                    catch (IOException ioe)
                    {
                        // stop any running watchdog
                        StopWatchdogTimerIfItIsRunning();

                        // Both listeners get the exception text as the reason before the stream is
                        // closed. The Notify helpers clear their interfaces, so a later path
                        // cannot repeat these events.
                        cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Read error:{0}, IOException:{1}", RemoteEndPointIP, ioe.Message);
                        NotifyStopItfConnection(true, ioe.Message);
                        NotifyStopItfConnectionStopped(true, ioe.Message);
                        CloseStream();
                    }
                    catch (System.Exception e)
                    {
                        // stop any running watchdog
                        StopWatchdogTimerIfItIsRunning();

                        cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Read error:{0}, Exception:{1} at {2}", RemoteEndPointIP, e.Message, e.StackTrace);
                        NotifyStopItfConnection(true, e.Message);
                        NotifyStopItfConnectionStopped(true, e.Message);
                        CloseStream();
                    }

                }
            }
        }

        /// <summary>
        /// Sends the stopped notification from a pool thread, taking the shared lock there.
        /// </summary>
        void SendThreadedStopped(bool abnormal, string abnormalReason)
        {
            cynotor.ng.threadpool.StartThread("Ssl send threaded connectionstopped", () =>
            {
                lock (cynotor.ng.synchronization)
                {
                    NotifyStopItfConnectionStopped(abnormal, abnormalReason);
                }
            });
        }

        // Notify the process-specific closed event listener
        void NotifyStopItfConnectionStopped(bool abnormal, string abnormalReason)
        {
            // The field is cleared after the call, so when several stop paths run, for example
            // Expired followed by a read failure, the listener is told only once.
            if (_ItfConnectionStopped != null)
            {
                _ItfConnectionStopped.Stopped(this, abnormal, abnormalReason);
                _ItfConnectionStopped = null;
            }
        }

        /// <summary>
        /// Same at-most-once rule for the consumer. Clearing the interface also turns later Data
        /// dispatch into a no-op.
        /// </summary>
        void NotifyStopItfConnection(bool abnormal, string abnormalReason)
        {
            if (_ItfConnection != null)
            {
                // Notify upwards we are stopping connection
                _ItfConnection.Stopped(this, _ClientReference, abnormal, abnormalReason);

                // Remove the interface inside this connection instance to avoid duplicate events in other parts of the code
                _ItfConnection = null;
            }
        }

        /// <summary>
        /// The null check makes repeated calls harmless, so statistics are unregistered only once
        /// even when several stop paths call this.
        /// </summary>
        void CloseStream()
        {
            if (_SslStream != null)
            {
                // close the stream
                _SslStream.Close();
                _SslStream = null;

                // update statistics that we have disconnected
                _StatisticsRecord.State = StatisticsRecord.EState.Disconnected;
                Statistics.Instance.UnregisterConnection(this);
            }
        }
        #endregion

        #region Helper functions
        void SendRaw(byte[] data)
        {
            // send the complete array
            SendRaw(data, 0, data.Length);
        }
        /// <summary>
        /// Synchronous write. Returns silently when the stream is closed or not writable. On a
        /// write exception it logs the payload decoded as UTF-8, or a placeholder if decoding
        /// throws, and swallows the exception. BytesTX therefore counts only successful writes.
        /// </summary>
        void SendRaw(byte[] data, int offset, int count)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                if (_SslStream == null || !_SslStream.CanWrite)
                {
                    cynotor.ng.logtrace.Log("Could not write to socket:{0} because stream signals it's not writable (probably closed)", RemoteEndPointIP);
                    return; // session closed ?
                }

                try
                {
                    _SslStream.Write(data, offset, count);

                    // count bytes sent
                    _StatisticsRecord.BytesTX += count;
                }
                catch (Exception e)
                {
                    string dataString = "(Could not parse data into string)";
                    try
                    {
                        dataString = Encoding.UTF8.GetString(data, offset, count);
                    }
                    catch { }

                    cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Exception:{0} for client:{1} occured while trying to write on socket data->{2}", e, RemoteEndPointIP, dataString);
                }
            }
        }
        #endregion

        #region Watchdog related functions
        /// <summary>
        /// Runs on each watchdog expiry. If a watchdog response arrived, the alarm is cleared; if
        /// only data arrived, the alarm is raised. In both cases the flags are cleared and a new
        /// request is sent. With no traffic at all the timer is cancelled and the connection closed
        /// with reason "Watchdog time-out". Example: round 1 sees a response and resets, round 2
        /// sees only data and raises the alarm, round 3 sees nothing and closes.
        /// </summary>
        void ITimers.Expired(object systemReference, object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                // if remote has sent data or something has been sent
                if (_WatchdogResponseReceived || _DataReceived )
                {
                    // if any data was received
                    if (_DataReceived && !_WatchdogResponseReceived)
                    {
                        // Data, activity or what was received but no watchdog - send alarm
                        SendWatchdogAlarm();
                    }
                    else
                    {
                        // watchdog response was received, reset alarm
                        ResetWatchdogAlarm();
                    }

                    // clear data received flag
                    _DataReceived = false;

                    // clear watchdog response received flag
                    _WatchdogResponseReceived = false;

                    // Send some data to remote
                    SendWatchdog();
                }
                else
                {
                    // remote has not sent data lately - close this connection
                    ResetWatchdogAlarm();

                    // Cancelled before closing so no further expiry runs against the closed
                    // connection.
                    cynotor.ng.timersv2.Cancel(_SystemReferenceWatchdogTimer);
                    _SystemReferenceWatchdogTimer = null;

                    cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Watchdog timeout closes this connection Endpoint:{0}", RemoteEndPointIP);
                    NotifyStopItfConnection(true, "Watchdog time-out");
                    NotifyStopItfConnectionStopped(true, "Watchdog time-out");
                    CloseStream();
                }
            }
        }

        /// <summary>
        /// The peer asked to stop watchdog supervision; the local timer and any alarm are cleared.
        /// </summary>
        void HandleWatchdogDisable()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                // terminate/cancel any active watchdog timer
                StopWatchdogTimerIfItIsRunning();
            }
        }
        /// <summary>
        /// The peer asked for a sign of life; answer with a watchdog response without touching the
        /// local flags.
        /// </summary>
        void HandleWatchdogRequest()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                // answer with a signal
                SendRaw(DataProtocolHeader.WatchdogResponse);
            }
        }
        /// <summary>
        /// Only sets the flag; the next Expired acts on it.
        /// </summary>
        void HandleWatchdogResponse()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                // remote responed to our watchdog request
                _WatchdogResponseReceived = true;
            }
        }
        #endregion

        #region Interface related to the data processor streaming socket
        /// <summary>
        /// Called by the StreamDecoder when the received bytes cannot be decoded. The connection is
        /// dropped with the description as the abnormal reason.
        /// </summary>
        void IDataProcessor.Error(string description)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                // the stream seems invalid drop the connection
                cynotor.ng.logtrace.Log("Disconnecting remote:{0} because data processor encountered error:{1}", RemoteEndPointIP, description);
                StopWatchdogTimerIfItIsRunning();
                NotifyStopItfConnection(true, description);
                NotifyStopItfConnectionStopped(true, description);
                Stop();
            }
        }

        /// <summary>
        /// Receives each decoded message. Nothing is dispatched once the consumer interface is
        /// cleared. Watchdog messages go to their handlers, identification messages and unknown
        /// types are dropped, and only Data messages reach the consumer.
        /// </summary>
        void IDataProcessor.Data(DataProtocolHeader.EMessageType messageType, byte[] data, int offset, int count)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                // dispatch to proper handler
                if (_ItfConnection != null)
                {
                    switch (messageType)
                    {
                        default: return;
                        case DataProtocolHeader.EMessageType.WatchdogDisable:
                            HandleWatchdogDisable();
                            return;
                        case DataProtocolHeader.EMessageType.WatchdogRequest:
                            HandleWatchdogRequest();
                            return;
                        case DataProtocolHeader.EMessageType.WatchdogResponse:
                            HandleWatchdogResponse();
                            return;

                        case DataProtocolHeader.EMessageType.IdentificationTest:
                        case DataProtocolHeader.EMessageType.IdentificationTestResponse:
                        case DataProtocolHeader.EMessageType.Identification:
                            // Identification messages are not forwarded to the consumer
                            break;
                        
                        case DataProtocolHeader.EMessageType.Data:
                            // Forwarding application data to consumer
                            _ItfConnection.Data(this, _ClientReference, data, offset, count);
                            break;
                       
                    }
                }
                else
                {
                    cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Connection was already cancelled.");
                }
            }
        }
        #endregion

        #region Fault handling functions
        /// <summary>
        /// Raises the watchdog-timeout status once until it is reset. The status message is sent
        /// only when IsPrivate accepts the remote address, and it carries the address, the port and
        /// the UTC creation time.
        /// </summary>
        void SendWatchdogAlarm()
        {
            if (_WatchdogAlarmActive == false)
            {
                _WatchdogAlarmActive = true;
                IPEndPoint endPoint = this.RemoteEndPointIP;
                if (endPoint != null && endPoint.Address.IsPrivate())
                {
                    StatusMessage status = new StatusMessage(StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorWatchdogTimeout);
                    status.AddKeyField(StatusInterfaceData.EField.eFieldIpAddress, endPoint.Address.ToString());
                    status.AddKeyField(StatusInterfaceData.EField.eFieldPortNumber, endPoint.Port);
                    status.AddField(StatusInterfaceData.EField.eFieldDescription, string.Format("Connection has been up since UTC:{0}", _StatisticsRecord.UtcCreateTime.ToString("yyyy-MM-dd HH:mm:ss")));
                    cynotor.ng.fcr.Send(status);
                }
            }
        }
        /// <summary>
        /// Counterpart that sends eOk for the same error, only if the alarm was active and the
        /// address passes IsPrivate.
        /// </summary>
        void ResetWatchdogAlarm()
        {
            if (_WatchdogAlarmActive == true)
            {
                _WatchdogAlarmActive = false;
                IPEndPoint endPoint = this.RemoteEndPointIP;
                if (endPoint != null && endPoint.Address.IsPrivate())
                {
                    StatusMessage status = new StatusMessage(StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorWatchdogTimeout);
                    status.AddKeyField(StatusInterfaceData.EField.eFieldIpAddress, endPoint.Address.ToString());
                    status.AddKeyField(StatusInterfaceData.EField.eFieldPortNumber, endPoint.Port);
                    status.AddField(StatusInterfaceData.EField.eFieldDescription, string.Format("Connection has been up since UTC:{0}", _StatisticsRecord.UtcCreateTime.ToString("yyyy-MM-dd HH:mm:ss")));
                    cynotor.ng.fcr.Send(status);
                }
            }
        }
        #endregion

        #region watchdog helper functions
        void SendWatchdog()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                // Written straight to the stream; the reply is noticed through
                // HandleWatchdogResponse.
                SendRaw(DataProtocolHeader.WatchdogRequest);
            }
        }
        /// <summary>
        /// Used on the stop paths and on a watchdog disable from the peer. It also clears any
        /// active alarm, so no timeout status is left standing after the connection stops.
        /// </summary>
        private void StopWatchdogTimerIfItIsRunning()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslConnection, RemoteEndPointIP))
            {
                if (_SystemReferenceWatchdogTimer != null)
                {
                    cynotor.ng.timersv2.Cancel(ref _SystemReferenceWatchdogTimer);
                }

                // remove watchdog fault
                ResetWatchdogAlarm();
            }
        }
        #endregion
    }
}
