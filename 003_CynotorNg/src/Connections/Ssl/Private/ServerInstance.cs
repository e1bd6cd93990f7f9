/*
 * Runs a TLS listening server: a Start overload turns a host string, port or endpoint into a bound
 * IPv4 socket, and BindSocket finds the server certificate, binds, reports status and begins
 * accepting. A failed certificate lookup or bind reports an error and arms a timer whose expiry
 * calls BindSocket again. Each accepted socket is wrapped in an SslStream and authenticated
 * asynchronously, with client certificates checked against an optional allow-list. After a
 * successful handshake the application is offered the connection through IServer.Connected, and
 * the connection is tracked in _ConnectionList until it reports Stopped. Cancel nulls _iServer,
 * which every later accept or handshake completion checks before handing a connection on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Cynotor.Ng.Connections;
using Cynotor.Ng.Connections.Private;
using Cynotor.Ng.Fcr;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.ThreadPool;
using Cynotor.Ng.TimersV2;

namespace Cynotor.Ng.Connections.Ssl.Private
{
  internal class ServerInstance : ITimers, IConnectionStopped
  {
    private System.Net.Sockets.Socket _socket;
    private IServer _iServer;
    /// <summary>
    /// Opaque value handed back to the application on each Connected call; cleared by Cancel.
    /// </summary>
    private object _ClientReference;
    private DataProtocol _DataProtocol;
    private string _CertificateName;
    /// <summary>
    /// Handle of a pending bind-retry timer, null when no retry is armed; Cancel uses it to stop
    /// the retry.
    /// </summary>
    private object _SystemReferenceTimerBind;
    private X509Certificate2 _Certificate;
    private EndPoint _EndPoint;
    /// <summary>
    /// Connections that finished the handshake and were accepted by the application; entries leave
    /// through IConnectionStopped.Stopped or Cancel.
    /// </summary>
    private List<ConnectionInstance> _ConnectionList;
    /// <summary>
    /// Null means no client certificate is requested and ValidateClientCertificate takes its
    /// no-list path; a non-null but empty list rejects every client.
    /// </summary>
    private IEnumerable<string> _AllowedClientCertificates;
    private string _DisplayName;

    public void Start(string endpoint, int port, DataProtocol dataprotocol, IServer itfServer, object clientReference
      , string serverCertificateNameToUse, string displayName, IEnumerable<string> allowThisClientCertificatesOnly)
    {
      using (CLogTrace.FwFunctionEntry(Activity.SslServer, this))
      {
        EndPoint endPoint = null;

        IPAddress ipAddress = null;
        // A literal IP address gives an IPEndPoint and anything else is taken as a host name, e.g.
        // a machine name becomes a DnsEndPoint that the EndPoint overload resolves.
        if (IPAddress.TryParse(endpoint, out ipAddress))
        {
          endPoint = new IPEndPoint(ipAddress, port);
        }
        else
        {
          endPoint = new DnsEndPoint(endpoint, port);
        }
        Start(endPoint, dataprotocol, itfServer, clientReference
          , serverCertificateNameToUse, displayName, allowThisClientCertificatesOnly);
      }
    }

    public void Start(int Port, DataProtocol dataprotocol, IServer itfServer, object ClientReference
      , string serverCertificateNameToUse, string displayName, IEnumerable<string> allowThisClientCertificatesOnly)
    {
      using (CLogTrace.FwFunctionEntry(Activity.SslServer, this))
      {
        IPEndPoint localEndPoint;
        try
        {
          localEndPoint = new IPEndPoint(IPAddress.Any, Port);
        }
        catch (Exception ex)
        {
          cynotor.ng.logtrace.Log("Specified port:{0} returned error:{1}", Port, ex.Message);
          Cynotor.Ng.Fcr.StatusMessage statusMessage = new Cynotor.Ng.Fcr.StatusMessage(Cynotor.Ng.Fcr.StatusInterfaceData.EErrorType.eError, Cynotor.Ng.Fcr.StatusInterfaceData.EError.eErrorTcpIpServerListenFailed);
          statusMessage.AddKeyField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldIpAddress, "0.0.0.0");
          statusMessage.AddKeyField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldPortNumber, Port);
          statusMessage.AddField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldDescription, string.Format("NG_Framework:The server failed listening on the specified adapter/port, socketError:{0}", ex.Message));
          cynotor.ng.fcr.Send(statusMessage);
          return;
        }
        Start(localEndPoint, dataprotocol, itfServer, ClientReference, serverCertificateNameToUse, displayName, allowThisClientCertificatesOnly);
      }
    }

    public void Start(EndPoint endPoint, DataProtocol dataprotocol, IServer itfServer, object ClientReference
      , string serverCertificateNameToUse, string displayName, IEnumerable<string> allowThisClientCertificatesOnly)
    {
      using (CLogTrace.FwFunctionEntry(Activity.SslServer, this))
      {
        // Each Start begins with an empty connection list, so connections tracked from an earlier
        // Start are no longer seen by Cancel.
        _ConnectionList = new List<ConnectionInstance>();
        _DataProtocol = dataprotocol;

        // The socket is IPv4 only, matching the IPv4 address picked for a host name below.
        this._socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
        _CertificateName = serverCertificateNameToUse;

        _iServer = itfServer;
        _ClientReference = ClientReference;
        // A host name is bound at its first IPv4 address, since Bind takes no DnsEndPoint.
        _EndPoint = endPoint is DnsEndPoint dnsEndPoint ? new IPEndPoint(System.Net.Dns.GetHostAddresses(dnsEndPoint.Host).First(a => a.AddressFamily == AddressFamily.InterNetwork), dnsEndPoint.Port) : endPoint;
        _AllowedClientCertificates = allowThisClientCertificatesOnly;
        this._DisplayName = displayName;
        // Certificate and bind failures do not throw from here; BindSocket reports them and
        // schedules its own retry.
        BindSocket();
      }
    }

    /// <summary>
    /// Nulling _iServer makes later accept and handshake completions drop new clients, and closing
    /// the listening socket makes any pending accept complete with an error that is not re-armed.
    /// </summary>
    public void Cancel(bool stopConnections)
    {
      using (CLogTrace.FwFunctionEntry(Activity.SslServer, this))
      {
        // Stops a pending bind retry so Expired cannot bind a socket that is being closed.
        if (_SystemReferenceTimerBind != null)
        {
          cynotor.ng.timersv2.Cancel(ref _SystemReferenceTimerBind);
        }
        _iServer = null;
        _ClientReference = null;

        this._socket.Close();

        // Without stopConnections, established connections keep running after the listener closes.
        if (stopConnections)
        {
          foreach (ConnectionInstance ci in _ConnectionList)
          {
            ci.Stop();
          }
          _ConnectionList.Clear();
        }
      }
    }

    /// <summary>
    /// Called from Start and again from the retry timer; the same _socket is reused on each attempt
    /// until certificate lookup and Bind both succeed.
    /// </summary>
    private void BindSocket()
    {
      using (CLogTrace.FwFunctionEntry(Activity.SslServer, this))
      {
        // Obtain the certificate.
        _Certificate = CertificateStore.FindByName(_CertificateName);
        // Without a certificate nothing is bound; the failure is reported and the whole attempt
        // repeats when the 10000 timer expires.
        if (_Certificate == null)
        {
          cynotor.ng.logtrace.FwTrace(Activity.SslServer, "Could not find required certficate:{0}", _CertificateName);
          Cynotor.Ng.Fcr.StatusMessage statusMessage = new Cynotor.Ng.Fcr.StatusMessage(Cynotor.Ng.Fcr.StatusInterfaceData.EErrorType.eError, Cynotor.Ng.Fcr.StatusInterfaceData.EError.eErrorTcpIpServerListenFailed);
          statusMessage.AddKeyField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldIpAddress, EndPointAddress());
          statusMessage.AddKeyField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldPortNumber, EndPointPort());
          statusMessage.AddField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldDescription, string.Format("NG_Framework:The server failed listening on the specified adapter/port, reason could not find specified certificate:{0}", _CertificateName));
          cynotor.ng.fcr.Send(statusMessage);

          cynotor.ng.timersv2.Start(10000, this, null, out _SystemReferenceTimerBind);
          return;
        }
        try
        {
          this._socket.Bind(_EndPoint);
        }
        catch (SocketException ex)
        {
          cynotor.ng.logtrace.FwTrace(Activity.SslServer, ex.Message);
          Cynotor.Ng.Fcr.StatusMessage statusMessage = new Cynotor.Ng.Fcr.StatusMessage(Cynotor.Ng.Fcr.StatusInterfaceData.EErrorType.eError, Cynotor.Ng.Fcr.StatusInterfaceData.EError.eErrorTcpIpServerListenFailed);
          statusMessage.AddKeyField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldIpAddress, EndPointAddress());
          statusMessage.AddKeyField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldPortNumber, EndPointPort());
          statusMessage.AddField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldDescription, string.Format("NG_Framework:The server failed listening on the specified adapter/port, reason:{0}",ex.Message));
          cynotor.ng.fcr.Send(statusMessage);

          // Same retry as for a missing certificate, so an address still in use is tried again
          // each timer period.
          cynotor.ng.timersv2.Start(10000, this, null, out _SystemReferenceTimerBind);
          return;
        }
        {
          // After a successful bind an eOk status is sent with the same address and port key
          // fields as the failure messages.
          Cynotor.Ng.Fcr.StatusMessage statusMessage = new Cynotor.Ng.Fcr.StatusMessage(Cynotor.Ng.Fcr.StatusInterfaceData.EErrorType.eOk, Cynotor.Ng.Fcr.StatusInterfaceData.EError.eErrorTcpIpServerListenFailed);
          statusMessage.AddKeyField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldIpAddress, EndPointAddress());
          statusMessage.AddKeyField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldPortNumber, EndPointPort());
          cynotor.ng.fcr.Send(statusMessage);
        }

        // Linger enabled with a zero timeout makes Close reset connections instead of waiting for
        // unsent data.
        this._socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption(true, 0));
        this._socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, 0);
        this._socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        this._socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
        this._socket.NoDelay = true;

        // Up to 100 pending connections may queue before they are accepted.
        this._socket.Listen(100);

        StartAcceptingConnections();
      }
    }

    /// <summary>
    /// Gives the address for status messages; an IPEndPoint gives its numeric address and a
    /// DnsEndPoint gives its host name.
    /// </summary>
    private string EndPointAddress()
    {
      IPEndPoint ipEndPoint = _EndPoint as IPEndPoint;
      return ipEndPoint != null ? ipEndPoint.Address.ToString() : ((DnsEndPoint)_EndPoint).Host;
    }

    private int EndPointPort()
    {
      IPEndPoint ipEndPoint = _EndPoint as IPEndPoint;
      return ipEndPoint != null ? ipEndPoint.Port : ((DnsEndPoint)_EndPoint).Port;
    }

    /// <summary>
    /// Runs once per accept, either as the pool's completion callback or from the thread
    /// StartAcceptingConnections starts when AcceptAsync completes synchronously.
    /// </summary>
    private void _acceptEventArg_Completed(object sender, SocketAsyncEventArgs e)
    {
      using (CLogTrace.FwFunctionEntry(Activity.SslServer, this))
      {
        cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.SslServer, "SocketError", e.SocketError);

        if (e.SocketError == SocketError.Success)
        {
          // Each successful accept starts its handshake and arms the next accept, so only one
          // accept is outstanding at a time.
          if (_iServer != null)
          {
            Authenticate(e.AcceptSocket);
            StartAcceptingConnections();
          }
          else
          {
            // The server was cancelled, so the client is closed and no further accept is armed.
            e.AcceptSocket.Close();
            cynotor.ng.logtrace.FwTrace(Activity.SslServer,"Server was already canceled, connection:{0} closed", e.RemoteEndPoint);
          }
        }
        else
        {
          // After a failed accept another accept is armed only while the server is not cancelled;
          // after Cancel the error comes from the closed listener and accepting stops.
          if (_iServer != null)
          {
            StartAcceptingConnections();
          }
        }
        // The event args go back to the pool in every branch, after the next accept has already
        // taken its own from Pop.
        SocketAsyncEventArgsPool.Instance.Push(e);
      }
    }

    private void Authenticate(Socket acceptSocket)
    {
      using (CLogTrace.FwFunctionEntry(Activity.SslServer, this))
      {
        AuthenticateData ad = new AuthenticateData();
        ad.socket = acceptSocket;
        // NetworkStream owns the socket, so closing sslStream also closes the accepted socket; the
        // last argument is only the certificate validation callback.
        ad.sslStream = new SslStream(new NetworkStream(acceptSocket, true), false
          , new RemoteCertificateValidationCallback(ValidateClientCertificate), null);

        CLogTrace.Instance.FwTraceFunctionParameter(Activity.SslConnection, "Endpoint", acceptSocket.RemoteEndPoint);
        try
        {
          // The same null test also selects the path taken in ValidateClientCertificate.
          bool askForCertificateFromClient = (_AllowedClientCertificates != null);

          // Revocation checking is on, and the handshake result arrives in
          // AuthenticateServerCallback with ad as its state.
          ad.sslStream.BeginAuthenticateAsServer(_Certificate, askForCertificateFromClient, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, true
             , new AsyncCallback(AuthenticateServerCallback), ad);
          // No code here after BeginAuthenticateAsServer - only in AuthenticateServerCallback until all done
        }
        catch (AuthenticationException ex)
        {
          cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Failed to authenticate client:{0} AuthenticationException:{1}", acceptSocket.RemoteEndPoint, ex.Message);
          ad.sslStream.Close();
          ad = null;
        }
        catch (IOException ex)
        {
          cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Failed to authenticate client:{0} IOException:{1}", acceptSocket.RemoteEndPoint, ex.Message);
          ad.sslStream.Close();
          ad = null;
        }
        catch (Exception ex)
        {
          cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Failed to authenticate client:{0} Exception:{1}", acceptSocket.RemoteEndPoint, ex.Message);
          ad.sslStream.Close();
          ad = null;
        }
      }
    }

    /// <summary>
    /// Carries the accepted socket and its stream through the asynchronous handshake as the
    /// AsyncState.
    /// </summary>
    private class AuthenticateData
    {
      public Socket socket;
      public SslStream sslStream;
    }

    /// <summary>
    /// Completes the handshake started by Authenticate and, if the server is still running, offers
    /// the connection to the application.
    /// </summary>
    private void AuthenticateServerCallback(IAsyncResult result)
    {
      // The callback runs on an asynchronous I/O thread, so it takes the shared synchronization
      // lock before touching _ConnectionList or calling the application.
      lock (cynotor.ng.synchronization)
      {
        using (CLogTrace.FwFunctionEntry(Activity.SslServer, this))
        {
          AuthenticateData ad = (result.AsyncState as AuthenticateData);
          try
          {
            // Must be done in order to handshake and receive messages. result is completed if exception is raised.
            ad.sslStream.EndAuthenticateAsServer(result);

            // If Cancel ran during the handshake no ConnectionInstance is created and the
            // application is not called.
            if (_iServer != null)
            {
              ConnectionInstance ci = new ConnectionInstance(_DataProtocol, ad.socket, ad.sslStream
                , true, _DisplayName, _CertificateName);
              IConnection itfConnection;
              object dataobject = null;
              // The application must return a non-null itfConnection; dataobject is passed on
              // unchanged to ci.Start.
              _iServer.Connected(this, _ClientReference, ci, out itfConnection, ref dataobject);
              if (itfConnection == null)
              {
                // User did not set the connection interface.
                cynotor.ng.guard.SendMailToProgrammer("Connection interface offered to application but connection interface not set client:{0}", ad.socket.RemoteEndPoint);
                ad.sslStream.Close();
                ad = null;
                ci = null;
                return;
              }
              // The instance is listed and given this object as stop interface before Start, so a
              // Stopped report removes it from the list.
              _ConnectionList.Add(ci);
              ci.SetStopInterface(this);
              ci.Start(itfConnection, dataobject);
            }
          }
          catch (IOException ex)
          {
            cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Failed to authenticate client:{0}, IOException:{1}", ad.socket.RemoteEndPoint, ex.Message);
            ad.sslStream.Close();
            ad = null;
          }
          catch (AuthenticationException ex)
          {
            cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Failed to authenticate client:{0}, AuthenticationException:{1}", ad.socket.RemoteEndPoint, ex.Message);
            ad.sslStream.Close();
            ad = null;
            return;
          }
          catch (Exception ex)
          {
            cynotor.ng.logtrace.FwTrace(Activity.SslConnection, "Failed to authenticate client:{0}, Exception:{1}", ad.socket.RemoteEndPoint, ex.Message);
            ad.sslStream.Close();
            ad = null;
            return;
          }
        }
      }
    }

    /// <summary>
    /// Decides during the handshake whether the client is accepted; returning false makes the
    /// handshake fail, which surfaces as an AuthenticationException in AuthenticateServerCallback.
    /// </summary>
    public bool ValidateClientCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
      // if no client certificates were specified then any client will do.
      if (_AllowedClientCertificates == null)
      {
        // No certificate was requested, so the only value accepted here is
        // RemoteCertificateNotAvailable; every other value of sslPolicyErrors is rejected.
        if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateNotAvailable)
        {
          // don't care, as we expect this (we did not specify one).
          return true;
        }
        // We don't want to see any other errors, we specified no client certificates so we have to trust the client.
        lock (cynotor.ng.synchronization)
          cynotor.ng.guard.SendMailToProgrammer("A logic violation happened we specified no client certificates and we did get some sort of validation error:{0}", sslPolicyErrors);
        return false;
      }
      lock (cynotor.ng.synchronization)
      {
        // We have specified some allowed certificates, now apply the list of allowed certificates
        // Let's run the default stuff first.
        if (sslPolicyErrors != SslPolicyErrors.None)
        {
          // For chain errors each failing chain element is logged; any other policy error is
          // logged once, and both cases reject the client.
          if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.RemoteCertificateChainErrors)
          {
            foreach (X509ChainStatus status in chain.ChainStatus)
            {
              if (status.Status != X509ChainStatusFlags.NoError)
              {
                cynotor.ng.logtrace.Log("The supplied certificate:{0} has a chain entry:{1} with error:{2}", certificate.IssuedTo(), status.StatusInformation, status.Status);
              }
            }
          }
          else
          {
            cynotor.ng.logtrace.Log("The supplied certificate:{0} has a policy error:{1}", certificate.IssuedTo(), sslPolicyErrors);
          }
          return false;
        }
        // the default checks passed, now do a check for a specific user certificate:
        foreach (string allowedClientCertificate in _AllowedClientCertificates)
        {
          // Names are compared case-insensitively against IssuedTo, e.g. an allowed entry
          // "clientA" matches a certificate issued to "CLIENTA"; the first match accepts.
          if (string.Compare(allowedClientCertificate, certificate.IssuedTo(), ignoreCase: true) == 0)
          {
            // we have found a match.
            return true;
          }
        }
        // No match, we are not trusting the client.
        cynotor.ng.logtrace.Log("The supplied certificate:{0} is not in the allowed certificates list", certificate.IssuedTo());
        return false;
      } // lock
    } // end of method

    /// <summary>
    /// Fires after a failed certificate lookup or bind; the handle is cleared first because
    /// BindSocket stores a new one if it fails again.
    /// </summary>
    void ITimers.Expired(object SystemReference, object ClientReference)
    {
      using (CLogTrace.FwFunctionEntry(Activity.SslServer, this))
      {
        _SystemReferenceTimerBind = null;
        BindSocket();
      }
    }
    /// <summary>
    /// Arms a single asynchronous accept using event args taken from the shared pool.
    /// </summary>
    private void StartAcceptingConnections()
    {
      using (CLogTrace.FwFunctionEntry(Activity.SslServer, this))
      {
        SocketAsyncEventArgs acceptEventArg = SocketAsyncEventArgsPool.Instance.Pop(this, Activity.SslServer, _acceptEventArg_Completed);
        // When AcceptAsync returns false the Completed event is not raised, so the handler is run
        // on a new pool thread rather than inline, which keeps a run of synchronous accepts from
        // nesting calls on one stack.
        if (!_socket.AcceptAsync(acceptEventArg))
        {
          // Complete the operation synchronously
          // No async operation needed, so process the data

          // Hack to get back the lock and make this a critical thread also
          Cynotor.Ng.ThreadPool.ThreadPool.ThreadFunction threadFunction = delegate()
          {
            // The handler runs under the same synchronization lock here as the other callbacks of
            // this class.
            lock (cynotor.ng.synchronization)
            {
              _acceptEventArg_Completed(this, acceptEventArg);
            }
          };    // end of threadfunction lambda.

          cynotor.ng.threadpool.StartThread(string.Empty, threadFunction);
        } // endif
      }
    }
    /// <summary>
    /// Reported by a ConnectionInstance given this object through SetStopInterface; any other
    /// reference is ignored.
    /// </summary>
    void IConnectionStopped.Stopped(object systemReferenceConnection, bool bAbnormal, string abnormalReason)
    {
      using (CLogTrace.FwFunctionEntry(Activity.SslServer, this))
      {
        ConnectionInstance connectionInstance = systemReferenceConnection as ConnectionInstance;
        if (connectionInstance != null)
        {
          _ConnectionList.Remove(connectionInstance);
        }
      }
    }
  }
}
