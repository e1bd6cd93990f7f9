/*
 * Keeps a connected UDP socket to one host and port and hands received datagrams to an IUdp. Start
 * and every retry go through StartConnection, whose completion stores the socket, marks it Up,
 * calls IUdp.Up and starts a receive loop that re-arms after each IUdp.Data. A failed connect
 * starts a 10000 ms timer whose Expired calls StartConnection again; a failed send or receive also
 * closes the socket and reports Down if it was Up. Canceled means _ItfUdp is null; because an IUdp
 * callback may call Cancel, the handlers test it again after each one.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Cynotor.Ng.TimersV2;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Udp
{
    internal class UdpInstance : ITimers
    {
        private enum UdpState
        {
            Down,
            Up
        }

        private string _Host;
        private int _Port;
        private IUdp _ItfUdp;
        private object _ClientReference;
        private Socket _UdpSocket;
        private UdpState _UdpState;

        /// <summary>
        /// Reference of the pending reconnect timer; null when none is scheduled.
        /// </summary>
        private object _SystemReferenceTimer;

        public bool DisableTraceOnData { get; set; }

        private bool Canceled { get { return _ItfUdp == null; } }

        public UdpInstance()
        {
            DisableTraceOnData = false;
        }

        /// <summary>
        /// The state starts Down, so Send drops data until the first connect completes.
        /// </summary>
        public void Start(string host, int port, IUdp iUdp, object ClientReference)
        {
            using(CLogTrace.FwFunctionEntry(Activity.Udp, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Udp, "host", host);
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Udp, "port", port);
                
                _ItfUdp = iUdp;
                _ClientReference = ClientReference;
                _Host = host;
                _Port = port;
                _UdpState = UdpState.Down;
                StartConnection();
            }
        }

        /// <summary>
        /// After this, Canceled is true, so completions still in flight, including the receive
        /// failing on the closed socket, only return their args to the pool.
        /// </summary>
        public void Cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Udp, this))
            {
                _ItfUdp = null;
                _ClientReference = null;

                if (_UdpSocket != null)
                {
                    _UdpSocket.Close();
                    _UdpSocket = null;
                }

                if (_SystemReferenceTimer != null)
                {
                    cynotor.ng.timersv2.Cancel(_SystemReferenceTimer);
                    _SystemReferenceTimer = null;
                }
            }
        }

        /// <summary>
        /// Data is sent only while Up and is dropped otherwise, with no error; Data and Count are
        /// handed to a pooled args.
        /// </summary>
        public void Send(byte[] Data, int Count)
        {
            if (_UdpState == UdpState.Up)
            {
                SocketAsyncEventArgs udpSendArg = SocketAsyncEventArgsPool.Instance.Pop(this, Activity.Udp, new EventHandler<SocketAsyncEventArgs>(udpSendArg_Completed), Data, Count);
                // When the send completes synchronously the completion runs on a new thread under
                // cynotor.ng.synchronization, the same as the asynchronous path.
                if (!_UdpSocket.SendAsync(udpSendArg))
                    new Thread(new ThreadStart(() => { lock (cynotor.ng.synchronization) { udpSendArg_Completed(this, udpSendArg); } })).Start();   // Completed synchronously
            }
        }

        private void StartConnection()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Udp, this))
            {
                SocketAsyncEventArgs udpConnectArg = SocketAsyncEventArgsPool.Instance.Pop(this, Activity.Udp, new EventHandler<SocketAsyncEventArgs>(udpConnectArg_Completed));

                IPAddress targetIpAddress;
                // An IP literal gives an IPEndPoint. Any other host is passed as a DnsEndPoint,
                // which the static ConnectAsync resolves while creating the socket.
                if (IPAddress.TryParse(_Host, out targetIpAddress))
                {
                    udpConnectArg.RemoteEndPoint = new IPEndPoint(targetIpAddress, _Port);
                }
                else
                {
                    udpConnectArg.RemoteEndPoint = new DnsEndPoint(_Host, _Port);
                }
                // For UDP the connect only fixes the default remote address, so success does not
                // prove the peer is reachable; later send and receive errors are what take the
                // instance Down.
                if (!Socket.ConnectAsync(SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp, udpConnectArg))
                    new Thread(new ThreadStart(() => { lock (cynotor.ng.synchronization) { udpConnectArg_Completed(this, udpConnectArg); } })).Start();   // arg completed synchronously
            }
        }

        private void udpConnectArg_Completed(object sender, SocketAsyncEventArgs e)
        {

            if (e.SocketError == SocketError.Success)
            {
                if (!Canceled)
                {
                    _UdpSocket = e.ConnectSocket;
                    // This size also sets the buffer of each pooled receive args in
                    // StartReceivingData.
                    _UdpSocket.ReceiveBufferSize = 8192;
                    _UdpState = UdpState.Up;
                    // Up is reported before the first receive is armed, with socket and state
                    // already set, so the handler can already Send.
                    _ItfUdp.Up(this, _ClientReference);
                    if (!Canceled)
                    {
                        if (DisableTraceOnData) cynotor.ng.logtrace.FwTrace(Activity.Udp, "Data reception will NOT be traced");
                        // A using on a null expression is legal and disposes nothing. The
                        // TraceDisabler is therefore created, and tracing suppressed around arming
                        // the receive, only when DisableTraceOnData is set.
                        using (DisableTraceOnData ? new Cynotor.Ng.LogTrace.TraceDisabler() : null)
                        {
                            StartReceivingData();
                        }
                    }
                }
            }
            else
            {
                if (!Canceled)
                {
                    cynotor.ng.timersv2.Start(10000, this, null, out _SystemReferenceTimer);
                }
            }

            // The args go back to the pool on every path, including after cancellation. A connect
            // that completed at once (handed over with sender == this) leaves the args marked as
            // busy for good on Mono, so there it is not pooled again.
            if (sender != this || Type.GetType("Mono.Runtime") == null)
                SocketAsyncEventArgsPool.Instance.Push(e);
        }

        /// <summary>
        /// Success needs no action beyond returning the args. On failure the state goes Down before
        /// IUdp.Down is called, so a Send from inside that callback is dropped.
        /// </summary>
        private void udpSendArg_Completed(object sender, SocketAsyncEventArgs e)
        {
            if ((e.SocketError != SocketError.Success) && (!Canceled))
            {
                if (_UdpState == UdpState.Up)
                {
                    _UdpState = UdpState.Down;
                    _ItfUdp.Down(this, _ClientReference, e.SocketError.ToString());
                }

                if (!Canceled)
                {
                    if (_UdpSocket != null)
                    {
                        _UdpSocket.Close();
                        _UdpSocket = null;
                    }

                    // Reconnect comes through ITimers.Expired after 10000 ms. The socket is closed
                    // first, so the new connect creates a fresh one.
                    cynotor.ng.timersv2.Start(10000, this, null, out _SystemReferenceTimer);
                }
            }
            SocketAsyncEventArgsPool.Instance.Push(e);
        }

        /// <summary>
        /// Each successful receive passes e.Buffer and e.BytesTransferred to IUdp.Data and then
        /// posts the next receive with fresh args, so one receive is outstanding while the socket
        /// is Up.
        /// </summary>
        private void udpReceiveArg_Completed(object sender, SocketAsyncEventArgs e)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Udp, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Udp, "SocketError", e.SocketError);

                if (e.SocketError == SocketError.Success)
                {
                    if (!Canceled)
                    {
                        _ItfUdp.Data(this, _ClientReference, e.Buffer, e.BytesTransferred);

                        if (!Canceled)
                        {
                            StartReceivingData();
                        }
                        else
                        {
                            cynotor.ng.logtrace.FwTrace(Activity.Udp, "Socket is closed/canceled in data handler...we are done");
                        }
                    }
                    else
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.Udp, "Socket is closed/canceled...we are done");
                    }
                }
                else
                {
                    // Here _UdpState is set Down only after IUdp.Down and the reconnect setup, and
                    // it is set even if the handler cancelled.
                    if (!Canceled)
                    {
                        if (_UdpState == UdpState.Up)
                        {
                            _ItfUdp.Down(this, _ClientReference, e.SocketError.ToString());
                        }

                        if (!Canceled)
                        {
                            if (_UdpSocket != null)
                            {
                                _UdpSocket.Close();
                                _UdpSocket = null;
                            }

                            cynotor.ng.timersv2.Start(10000, this, null, out _SystemReferenceTimer);
                        }

                        _UdpState = UdpState.Down;
                    }
                }

                SocketAsyncEventArgsPool.Instance.Push(e);
            }
        }

        private void StartReceivingData()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Udp, this))
            {
                SocketAsyncEventArgs udpReceiveArg = SocketAsyncEventArgsPool.Instance.Pop(this, Activity.Udp, new EventHandler<SocketAsyncEventArgs>(udpReceiveArg_Completed), _UdpSocket.ReceiveBufferSize);
                // A synchronous completion is handed to a new thread under the shared lock, as for
                // connect and send, so a long run of synchronous receives does not nest on the stack.
                if (!_UdpSocket.ReceiveAsync(udpReceiveArg))
                    new Thread(new ThreadStart(() => { lock (cynotor.ng.synchronization) { udpReceiveArg_Completed(this, udpReceiveArg); } })).Start();   // Completed synchronously
            }
        }



        #region ITimers Members

        /// <summary>
        /// The reference is cleared because the timer has fired, so Cancel does not cancel it
        /// again, and a failure in the new connect attempt can store a new one.
        /// </summary>
        void ITimers.Expired(object SystemReference, object ClientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Udp, this))
            {
                _SystemReferenceTimer = null;
                StartConnection();
            }
        }

        #endregion
    }
}
