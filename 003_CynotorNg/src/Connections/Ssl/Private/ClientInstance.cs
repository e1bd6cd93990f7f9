using System;
using System.Linq;
using System.IO;

using Cynotor.Ng.Fcr;
using Cynotor.Ng.LogTrace;

using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace Cynotor.Ng.Connections.Ssl.Private
{
    /// <summary>
    /// One outbound TLS connection attempt. Start begins an asynchronous connect, the completion
    /// handler starts the handshake, and the handshake callback hands the stream to a new
    /// ConnectionInstance. A null _ItfClient is the cancelled state.
    /// </summary>
    class ClientInstance
    {
        IClient _ItfClient = null;
        object _ClientReference;

        EndPoint _EndPoint;
        DataProtocol _DataProtocol;

        SocketAsyncEventArgs _ConnectEventArg = null;

        bool _AllowUntrustedServerCertificate;
        SslStream _SslStream = null;
        Socket _ConnectedSocket = null;
        string _ClientCertificateName;
        string _DisplayName;

        #region Startup and shutdown functions
        /// <summary>
        /// The endpoint string is kept as RemoteAddress and passed as the target host to the TLS
        /// handshake, so the server certificate is checked against exactly what the caller passed
        /// (host name or literal IP).
        /// </summary>
        public void Start(IClient interfaceClient, object clientReference, string endpoint, int port, DataProtocol dataProtocol, bool allowUntrustedServerCertificate, string displayName, string useClientCertificateWithName)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslClient, this))
            {
                // setup the endpoint, first try if IP, otherwise if DNS name
                {
                    IPAddress ipAddress;
                    // A literal IP becomes an IPEndPoint. Anything else becomes a DnsEndPoint,
                    // which the static Socket.ConnectAsync resolves while connecting.
                    if (IPAddress.TryParse(endpoint, out ipAddress))
                    {
                        _EndPoint = new IPEndPoint(ipAddress, port);
                    }
                    else
                    {
                        _EndPoint = new DnsEndPoint(endpoint, port);
                    }
                }
                cynotor.ng.logtrace.FwTrace(Activity.SslClient, "IpEndpoint selected = {0}", _EndPoint.ToString());

                // save away info
                RemoteAddress = endpoint;
                _ItfClient = interfaceClient;
                _ClientReference = clientReference;
                _DataProtocol = dataProtocol;
                _AllowUntrustedServerCertificate = allowUntrustedServerCertificate;
                _ClientCertificateName = useClientCertificateWithName;
                _DisplayName = displayName;

                // create event arg
                _ConnectEventArg = SocketAsyncEventArgsPool.Instance.Pop(this,
                                                                         Activity.TcpClient,
                                                                         new EventHandler<SocketAsyncEventArgs>(connectEventArg_Completed));
                // The pooled event arg must carry the remote end point before ConnectAsync is
                // called. It stays owned by this instance until the completion handler pushes it
                // back.
                _ConnectEventArg.RemoteEndPoint = _EndPoint;
                cynotor.ng.logtrace.FwTrace(Activity.SslClient, "ConnectEventArg Endpoint = {0}", _ConnectEventArg.RemoteEndPoint);

                // start connection
                if (!Socket.ConnectAsync(SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp, _ConnectEventArg))
                {
                    // If we get here then the connection operation
                    // completed synchronously. This means that
                    // we must process the completion here.
                    // Since we would otherwise have requested I/O thread
                    // we need to force the callback on register thread

                    cynotor.ng.threadpool.StartThread(string.Empty, () => { lock (cynotor.ng.synchronization) { connectEventArg_Completed(this, _ConnectEventArg); } });
                }
            }
        }
        /// <summary>
        /// Clearing _ItfClient is what Canceled reads, so a connect that completes later only shuts
        /// its socket down and reports nothing. Once the completion handler has run, Clear has
        /// nulled the event arg. CancelConnectAsync then throws, and the empty catch lets Cancel be
        /// called at any stage.
        /// </summary>
        public void Cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslClient, this))
            {
                _ItfClient = null;
                try
                {
                    Socket.CancelConnectAsync(_ConnectEventArg);

                }
                catch { }
            }
        }
        /// <summary>
        /// Runs either on an I/O thread or, after a synchronous completion, on a started thread
        /// under the global lock. On every path the event arg goes back to the pool and is cleared,
        /// so nothing may use it after this method.
        /// </summary>
        void connectEventArg_Completed(object sender, SocketAsyncEventArgs e)
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslClient, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.TcpClient, "SocketError", e.SocketError);

                // server started?
                if (!Canceled)
                {
                    if (e.SocketError == SocketError.Success)
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.SslClient, "Socket ok ConnectEventArg Operation={0}",
                                                                     _ConnectEventArg.LastOperation);

                        // Server side might close communications right after accepting the connection
                        if (e.ConnectSocket.Connected)
                        {
                            // ConnectSocket is the socket the static ConnectAsync created. It
                            // becomes owned by the NetworkStream built in AuthenticateClient.
                            _ConnectedSocket = e.ConnectSocket;

                            // start the authentication
                            AuthenticateClient();
                        }
                        else
                        {
                            // This is a rare situation where the server sent us disconnect right after it ended any client connect backlog
                             _ItfClient.Failed(this, _ClientReference, "The socket is not connected");
                        }

                    }
                    else
                    {
                        // we had problems
                        cynotor.ng.logtrace.FwTrace(Activity.SslClient, "Socket error ConnectEventArg Operation={0}",
                                                                     _ConnectEventArg.LastOperation);
                        // The reason passed upward is the SocketError name, for example
                        // "ConnectionRefused".
                        _ItfClient.Failed(this, _ClientReference, e.SocketError.ToString());
                    }
                }
                else
                {
                    // If we reach here we cancelled the connection
                    if (e.ConnectSocket != null && e.ConnectSocket.Connected)
                    {
                        // we need to disconnect any connected socket
                        e.ConnectSocket.Shutdown(SocketShutdown.Both);
                    }

                }

                // ok so push the e back onto our store for next use
                SocketAsyncEventArgsPool.Instance.Push(_ConnectEventArg);

                // done
                Clear();
            }
        }
        #endregion

        // Authenticates on the client side using the SslStream class.
        private void AuthenticateClient()
        {
            // The NetworkStream owns the socket, so closing _SslStream also closes the socket.
            // Only errors raised while starting the handshake are caught here. Handshake failures
            // surface in AuthenticateClientCallback.
            using (CLogTrace.FwFunctionEntry(Activity.SslClient, this))
            {
                // setup stream object used to communicate
                _SslStream = new SslStream(new NetworkStream(_ConnectedSocket, true),
                                           false,
                                           new RemoteCertificateValidationCallback(ValidateServerCertificate),
                                           null);

                // trace
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.SslConnection, "Endpoint", _ConnectedSocket.RemoteEndPoint);

                // start authentication
                try
                {
                    // Authenticate Client without client certificate
                    if (string.IsNullOrEmpty(_ClientCertificateName))
                    {
                        // This overload uses the default protocols and does not check certificate
                        // revocation.
                        _SslStream.BeginAuthenticateAsClient(RemoteAddress,
                                                    new AsyncCallback(AuthenticateClientCallback),
                                                    this);
                    }
                    else
                    {
                        // Authenticate Client with client certificate first fetch it from MY store
                        X509Certificate2 cert = CertificateStore.FindByName(_ClientCertificateName);
                        // If we cannot authentcate client then fail evertything as misconfigured
                        if (cert == null)
                        {
                            // A configured but missing client certificate fails before any
                            // handshake is attempted. CloseStream also closes the socket.
                            string reason = string.Format("Could not find certificate:{0} in my certificate store", _ClientCertificateName);
                            cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Failed to authenticate server:{0} AuthenticationException:{1}", _ConnectedSocket.RemoteEndPoint, reason);
                            NotifyFailed(reason);
                            CloseStream();
                            return;
                        }
                        // Replace with SSL v3 as this avoids having to turn off TLS 1.1/1.2 protocols if the other is a legacy device
                        X509Certificate2Collection clientCertificates = new X509Certificate2Collection();
                        clientCertificates.Add(cert);
                        // Unlike the branch without a client certificate, this call asks for
                        // revocation checking (the fourth argument).
                        _SslStream.BeginAuthenticateAsClient(RemoteAddress,
                                                             clientCertificates,
                                                             SslProtocols.Default,
                                                             true,
                                                             new AsyncCallback(AuthenticateClientCallback),
                                                             this);
                    }

                }
                catch (AuthenticationException ae)
                {
                    // Each catch reports once through NotifyFailed, which stays silent after
                    // Cancel, and then closes stream and socket.
                    cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Failed to authenticate server:{0} AuthenticationException:{1}", _ConnectedSocket.RemoteEndPoint, ae.Message);
                    NotifyFailed(ae.Message);
                    CloseStream();
                }
                catch (IOException ioe)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Failed to authenticate server:{0} IOException:{1}", _ConnectedSocket.RemoteEndPoint, ioe.Message);
                    NotifyFailed(ioe.Message);
                    CloseStream();
                }
                catch (System.Exception e)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Failed to authenticate server:{0} Exception:{1}", _ConnectedSocket.RemoteEndPoint, e.Message);
                    NotifyFailed(e.Message);
                    CloseStream();
                }
            }
        }

        /// <summary>
        /// Holds the global lock so the handshake result is processed serially with the other
        /// connection events. EndAuthenticateAsClient rethrows any handshake failure into the
        /// catches below.
        /// </summary>
        private void AuthenticateClientCallback(IAsyncResult result)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.SslClient, this))
                {
                    try
                    {
                        _SslStream.EndAuthenticateAsClient(result);

                        // notify upwards, check that interface has not been set to null in the mean time (disconnect in progress)
                        if (_ItfClient != null)
                        {
                            // Pass forward and create a connection object for this instance
                            ConnectionInstance connectionInstance = new ConnectionInstance(_DataProtocol,
                                                                                           _ConnectedSocket,
                                                                                           _SslStream,
                                                                                           false,
                                                                                           _DisplayName,
                                                                                           _ClientCertificateName);

                            // Ask application for a connection interface, and provide it with the connecting interface
                            IConnection itfConnection;
                            object clientReference = null;
                            // The application returns its connection interface and a reference for
                            // it. clientReference starts as null, so a caller that leaves it unset
                            // gets null back in later events.
                            _ItfClient.Success(this, _ClientReference, connectionInstance, out itfConnection, ref clientReference);
                            // The ConnectionInstance shares _SslStream, so CloseStream below also
                            // closes the stream and socket it was built on.
                            if (itfConnection == null)
                            {
                                // Remove the connection instance as itfConnection is not set, seems like we misconfigured the client using Activities
                                connectionInstance = null;

                                // Notify operator as they must have done something wrong as we allow connections but do not provide the connection interface in Connect-event
                                cynotor.ng.guard.SendMailToProgrammer("Connection interface offered to application but connection interface not set client:{0}", new object[] { _ConnectedSocket.RemoteEndPoint });

                                // Close stream to avoid memory leak
                                CloseStream();

                            }
                            else
                            {
                                // start the connection
                                connectionInstance.Start(itfConnection, clientReference);
                            }
                        }
                    }
                    // The socket may already be closed here (Mono closes it when the handshake
                    // fails), so the address dialled is traced instead of the socket's end point.
                    catch (IOException ioe)
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Failed to authenticate client:{0}, IOException:{1}", RemoteAddress, ioe.Message);
                        NotifyFailed(ioe.Message);
                        CloseStream();
                    }
                    catch (AuthenticationException ae)
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Failed to authenticate client:{0}, AuthenticationException:{1}", RemoteAddress, ae.Message);
                        NotifyFailed(ae.Message);
                        CloseStream();
                    }
                    catch (System.Exception e)
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Failed to authenticate client:{0}, Exception:{1}", RemoteAddress, e.Message);
                        NotifyFailed(e.Message);
                        CloseStream();
                    }
                }
            }
        }

        // The following method is invoked by the RemoteCertificateValidationDelegate.
        public bool ValidateServerCertificate(object sender,
                                              X509Certificate certificate,
                                              X509Chain chain,
                                              SslPolicyErrors sslPolicyErrors)
        {
            // Accepts when the platform reports no policy errors.
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            // if we have enabled allowance for untrusted server certificate then disregard checks on client-side for this
            if (_AllowUntrustedServerCertificate)
            {
                // With allowUntrustedServerCertificate set at Start, any policy error is ignored.
                // This covers chain errors, a name mismatch and a missing server certificate.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Idempotent: the field is nulled, so repeated failure paths close only once.
        /// </summary>
        void CloseStream()
        {
            if (_SslStream != null)
            {
                _SslStream.Close();
                _SslStream = null;
            }
        }

        /// <summary>
        /// Suppressed after Cancel, so a client that cancelled gets no Failed event.
        /// </summary>
        void NotifyFailed(string reason)
        {
            if (_ItfClient != null)
            {
                _ItfClient.Failed(this, _ClientReference, reason);
            }
        }

        private bool Canceled { get { return _ItfClient == null; } }

        private string RemoteAddress { get; set; }

        /// <summary>
        /// Only connect-stage state is dropped. The socket, stream and interface stay for the
        /// authentication callback.
        /// </summary>
        private void Clear()
        {
            using (CLogTrace.FwFunctionEntry(Activity.SslClient, this))
            {
                _EndPoint = null;
                _ConnectEventArg = null;
            }
        }
    }
}
