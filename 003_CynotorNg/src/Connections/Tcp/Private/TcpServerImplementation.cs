/*
 * Runs TCP listeners. ServerImplementation is a singleton facade whose Start overloads turn a
 * port, a string or an EndPoint into an EndPoint, create a ServerInstance and return it as an
 * opaque systemReference for the Cancel overloads. ServerInstance binds an IPv4 socket, retrying
 * every 10 seconds through a TimersV2 timer while Bind fails. It then listens and keeps one accept
 * pending at a time; each accepted socket becomes a ConnectionInstance offered to
 * IServer.Connected and, if kept, stays in _ConnectionList until it reports Stopped. _iServer
 * doubles as the cancelled flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Cynotor.Ng.Connections;
using Cynotor.Ng.Connections.Private;
using Cynotor.Ng.Fcr;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.TimersV2;

namespace Cynotor.Ng.Connections.Tcp.Private
{
    internal class ServerImplementation : Server
    {
        internal static readonly ServerImplementation Instance = new ServerImplementation();
        private ServerImplementation() { }

        public void Start(IServer interFace, object clientReference, out object systemReference, int port, DataProtocol dataProtocol, string displayName)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpServer, this))
            {
                ServerInstance serverInstance = new ServerInstance();
                serverInstance.Start(port, dataProtocol, interFace, clientReference, displayName);
                systemReference = serverInstance;
            }
        }

        public void Start(IServer interFace, object clientReference, out object systemReference, string endPoint, int port, DataProtocol dataprotocol, string displayName)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpServer, this))
            {
                EndPoint ep = null;

                IPAddress ip = null;

                if (IPAddress.TryParse(endPoint, out ip))
                {
                    ep = new IPEndPoint(ip, port);
                }
                else if (String.IsNullOrEmpty(endPoint))
                {
                    ep = new IPEndPoint(IPAddress.Any, port);
                }
                else
                {
                    ep = new DnsEndPoint(endPoint, port);
                }

                ServerInstance serverInstance = new ServerInstance();

                serverInstance.Start(ep, dataprotocol, interFace, clientReference, displayName);
                systemReference = serverInstance;
            }
        }

        public void Start(IServer interFace, object clientReference, out object systemReference, EndPoint endPoint, DataProtocol dataProtocol, string displayName)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpServer, this))
            {
                ServerInstance serverInstance = new ServerInstance();
                serverInstance.Start(endPoint, dataProtocol, interFace, clientReference, displayName);
                systemReference = serverInstance;
            }
        }

        public void Cancel(object systemReference, bool stopConnections)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpServer, this))
            {
                (systemReference as ServerInstance).Cancel(stopConnections);
            }
        }

        /// <summary>
        /// Clears the caller's reference after cancelling so the stopped instance is not reachable
        /// through it; systemReference must be the object a Start overload returned.
        /// </summary>
        public void Cancel(ref object systemReference, bool stopConnections)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpServer, this))
            {
                Cancel(systemReference, stopConnections);
                systemReference = null;
            }
        }
    }

    internal class ServerInstance : ITimers, IConnectionStopped
    {
        private Socket _socket;
        private IServer _iServer;
        private object _ClientReference;
        private DataProtocol _DataProtocol;
        /// <summary>
        /// Holds the pending bind-retry timer; it is null when no retry is scheduled, which Cancel
        /// and Expired rely on.
        /// </summary>
        private object _SystemReferenceTimerBind;
        private EndPoint _EndPoint;
        /// <summary>
        /// Connections accepted and started by this server; entries leave through
        /// IConnectionStopped.Stopped or when Cancel is told to stop connections.
        /// </summary>
        private List<ConnectionInstance> _ConnectionList;
        private string _DisplayName;

        public void Start(int Port, DataProtocol dataprotocol, IServer itfServer, object ClientReference, string displayName)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpServer, this))
            {
                Start(new IPEndPoint(IPAddress.Any, Port), dataprotocol, itfServer, ClientReference, displayName);
            }
        }

        /// <summary>
        /// Every Start path ends here. All state is set before BindSocket: a failed bind schedules
        /// a retry that reuses _EndPoint, and a successful one starts accepting at once with
        /// _DataProtocol, _iServer and _DisplayName.
        /// </summary>
        public void Start(EndPoint endPoint, DataProtocol dataprotocol, IServer itfServer, object ClientReference, string displayName)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpServer, this))
            {
                _DataProtocol = dataprotocol;
                _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                // A host name is bound at its first IPv4 address, since Bind takes no DnsEndPoint.
                _EndPoint = endPoint is DnsEndPoint dnsEndPoint ? new IPEndPoint(System.Net.Dns.GetHostAddresses(dnsEndPoint.Host).First(a => a.AddressFamily == AddressFamily.InterNetwork), dnsEndPoint.Port) : endPoint;
                _iServer = itfServer;
                _ClientReference = ClientReference;
                _ConnectionList = new List<ConnectionInstance>();
                _DisplayName = displayName;
                BindSocket();
            }
        }

        /// <summary>
        /// Setting _iServer to null is the cancelled mark seen by the accept handler; closing the
        /// socket then completes the pending accept with an error, which is not re-armed. Without
        /// stopConnections the live connections keep running and are still removed from
        /// _ConnectionList as they report Stopped.
        /// </summary>
        public void Cancel(bool stopConnections)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpServer, this))
            {
                // A pending bind retry is dropped, so Expired does not bind again after the socket
                // is closed.
                if (_SystemReferenceTimerBind != null) cynotor.ng.timersv2.Cancel(ref _SystemReferenceTimerBind);

                _iServer = null;
                _ClientReference = null;
                _socket.Close();

                if (stopConnections)
                {
                    foreach (var connection in _ConnectionList)
                    {
                        connection.Stop();
                    }
                    _ConnectionList.Clear();
                }
            }
        }

        /// <summary>
        /// A failure is not thrown to the caller. The error is logged, reported as an eError status
        /// and retried after 10000 ms via ITimers.Expired, and the method returns before listening.
        /// </summary>
        private void BindSocket()
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpServer, this))
            {
                StatusMessage status;

                try
                {
                    _socket.Bind(_EndPoint);
                }
                catch (SocketException se)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.TcpServer, se.Message);

                    status = new StatusMessage(StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorTcpIpServerListenFailed);
                    // Start has turned a DnsEndPoint into an IPEndPoint, so the casts hold.
                    status.AddKeyField(StatusInterfaceData.EField.eFieldIpAddress, ((IPEndPoint)_EndPoint).Address.ToString());
                    status.AddKeyField(StatusInterfaceData.EField.eFieldPortNumber, ((IPEndPoint)_EndPoint).Port);
                    status.AddField(StatusInterfaceData.EField.eFieldDescription, String.Format("NG_Framework:The server failed listening on the specified adapter/port, socketError:{0}", se.Message));
                    cynotor.ng.fcr.Send(status);

                    cynotor.ng.timersv2.Start(10000, this, null, out _SystemReferenceTimerBind);
                    return;
                }

                // The success report carries the same error code and key fields as the failure
                // report, but with eOk as its type.
                status = new StatusMessage(StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorTcpIpServerListenFailed);
                status.AddKeyField(StatusInterfaceData.EField.eFieldIpAddress, ((IPEndPoint)_EndPoint).Address.ToString());
                status.AddKeyField(StatusInterfaceData.EField.eFieldPortNumber, ((IPEndPoint)_EndPoint).Port);
                cynotor.ng.fcr.Send(status);

                // LingerOption(true, 0) makes Close drop unsent data and reset at once instead of
                // lingering; these options are set on the listening socket only after Bind has
                // succeeded.
                _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption(true, 0));
                _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, 0);
                _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                _socket.NoDelay = true;
                // Up to 100 pending connections may queue before they are accepted; the first
                // accept is armed straight after.
                _socket.Listen(100);
                StartAcceptingConnections();
            }
        }

        /// <summary>
        /// Runs once per accept. A ConnectionInstance is offered to _iServer.Connected, which fills
        /// in its _iConnection and may change its _ClientReference. If the handler cancelled it, it
        /// is dropped. If Start left its socket in place but no interface was given, it is
        /// cancelled. Otherwise it is kept in _ConnectionList.
        /// </summary>
        private void _acceptEventArg_Completed(object sender, SocketAsyncEventArgs e)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpServer, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.TcpServer, "SocketError", e.SocketError);

                if (e.SocketError == SocketError.Success)
                {
                    if (_iServer != null)
                    {
                        if (e.AcceptSocket == null) cynotor.ng.guard.SendMailToProgrammer("AcceptSocket is null, notify PeterK");
                        ConnectionInstance connectionInstance = new ConnectionInstance(e.AcceptSocket, _DataProtocol, true, this, _DisplayName);

                        _iServer.Connected(this, _ClientReference, connectionInstance, out connectionInstance._iConnection, ref connectionInstance._ClientReference);

                        if (!connectionInstance.Cancelled)
                        {
                            connectionInstance.Start();
                            if (connectionInstance._socket != null && connectionInstance._iConnection == null)
                            {
                                cynotor.ng.logtrace.FwTrace(Activity.TcpServer, "Interface not set on new connection, nobody is going to use it... cancel it");
                                connectionInstance.Cancel();
                            }
                            else
                            {
                                _ConnectionList.Add(connectionInstance);
                            }
                        }


                        // Re-arming comes after the Connected callback, so the next accept is
                        // posted only once this one is fully handled.
                        StartAcceptingConnections();
                    }
                    else
                    {
                        // A server cancelled while the accept was in flight closes the new socket
                        // and does not re-arm, which ends the accept loop.
                        e.AcceptSocket.Close();
                        cynotor.ng.logtrace.FwTrace(Activity.TcpServer, "Server was already canceled, connection:{0} closed", e.RemoteEndPoint);
                    }
                }
                else
                {
                    // Failed accepts are re-armed only while the server is live; after Cancel, the
                    // error from the closed socket ends the loop.
                    if (_iServer != null)
                    {
                        StartAcceptingConnections();
                    }
                }

                // The args go back to the pool on every path; any next accept has already popped
                // its own set.
                SocketAsyncEventArgsPool.Instance.Push(e);
            }
        }

        #region ITimers Members

        /// <summary>
        /// The reference is cleared first because this timer has fired. Binding is then tried
        /// again, which may schedule a further retry.
        /// </summary>
        void ITimers.Expired(object SystemReference, object ClientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpServer, this))
            {
                _SystemReferenceTimerBind = null;
                BindSocket();
            }
        }

        #endregion

        private void StartAcceptingConnections()
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpServer, this))
            {
                SocketAsyncEventArgs acceptEventArg = SocketAsyncEventArgsPool.Instance.Pop(this, Activity.TcpServer, new EventHandler<SocketAsyncEventArgs>(_acceptEventArg_Completed));

                // AcceptAsync returns false when it finished synchronously and then raises no
                // Completed event. The handler is therefore run on a pool thread holding
                // cynotor.ng.synchronization instead of being called on this stack.
                if (!_socket.AcceptAsync(acceptEventArg)) cynotor.ng.threadpool.StartThread("StartAcceptingConnections", new ThreadPool.ThreadPool.ThreadFunction(() => { lock (cynotor.ng.synchronization) { _acceptEventArg_Completed(this, acceptEventArg); } })); // Completed synchronously
            }
        }

        #region IConnectionStopped Members

        /// <summary>
        /// References that are not a ConnectionInstance are ignored, and removing a connection no
        /// longer in the list leaves it unchanged.
        /// </summary>
        void IConnectionStopped.Stopped(object systemReferenceConnection, bool bAbnormal, string abnormalReason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.TcpServer, this))
            {
                ConnectionInstance connection = systemReferenceConnection as ConnectionInstance;
                if (connection != null)
                {
                    _ConnectionList.Remove(connection);
                }
            }
        }

        #endregion
    }
}
