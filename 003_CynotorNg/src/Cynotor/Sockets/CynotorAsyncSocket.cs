/*
 * Runs a TCP endpoint that accepts inbound sockets through a pool of twenty reusable accept
 * operations and also opens outbound connections. Each socket is wrapped in a
 * CynotorAsyncConnection whose DataRead, SendCompleted and Disconnected events are relayed to this
 * object's subscribers. One lock object guards the listen socket, the shutdown flag, the
 * connection list and the table of pending outbound connects, and the caller may supply it so that
 * several instances share it. A stop closes the listener and asks the connection list to end or
 * close its connections. Disconnect handling raises StopAsyncComplete when the last connection
 * leaves the list, and the async-result class turns that event into a wait handle and a callback
 * for BeginStop and EndStop. EndStop then disposes the socket, after which StartListening returns
 * SocketError.Shutdown and Connect returns without doing anything.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;

namespace Cynotor.Sockets
{
	/// <summary>
	/// Inner AsyncResult class
	/// </summary>
	internal class CynotorAsyncSocketAsyncResult : IAsyncResult
	{
		#region fields
        
		// IAsyncResult fields
		private readonly Object _AsyncState;

		/// <summary>
		/// Signalled either in the constructor, when the stop finishes at once, or by the
		/// StopAsyncComplete handler; End closes it.
		/// </summary>
		private ManualResetEvent _AsyncWaitHandle;
		private readonly AsyncCallback _AsyncCallback;
		/// <summary>
		/// Volatile because the StopAsyncComplete handler sets it on whatever thread removed the
		/// last connection, while End reads it on the caller's thread.
		/// </summary>
		private volatile bool _AsyncCompleted = false;
		private volatile bool _AsyncCompletedSync = false;

        private CynotorAsyncSocket _socket;
		#endregion
        

        // Constructor 
		#region Constructor

		public CynotorAsyncSocketAsyncResult(AsyncCallback callback, Object State, Boolean bForceEndConnections, CynotorAsyncSocket socket)
		{
			#region attributes

			_socket = socket;
			_AsyncState = State;
			_AsyncCallback = callback;
			_AsyncCompleted = false;
            // Subscribing before StopAsync is called means a last disconnect raised while
            // StopAsync is still closing connections is not missed.
            _socket.StopAsyncComplete += new EventHandler<EventArgs>(_socket_StopAsyncComplete);

			#endregion

			#region returns when async stop completes
			// The handle exists before StopAsync runs because the event handler may call Set on it
			// during that call.
			_AsyncWaitHandle = new ManualResetEvent(false);
            // StopAsync returns true only when the connection list was already empty; no
            // StopAsyncComplete will follow then, so completion is recorded here.
            _AsyncCompletedSync = _socket.StopAsync(bForceEndConnections);

            //stop completed synchronously, trigger the waithandle and just set the property
			if (_AsyncCompletedSync == true)
			{
				_AsyncWaitHandle.Set();
				_AsyncCompleted = true;

				if (_AsyncCallback != null)
				{
					// In the synchronous case the callback runs on the thread that called
					// BeginStop, before BeginStop has returned this object to it.
					_AsyncCallback(this);
				}
			}
			#endregion
		}
		#endregion

		#region public methods

		/// <summary>
		/// Blocks the calling thread until the async stop operation completes
		/// </summary>
		public void End()
		{  
			// If the event already fired, the handle is set and WaitOne would return at once
			// anyway; the flags only skip that call.
			if (!_AsyncCompleted && !_AsyncCompletedSync)
			{
                _AsyncWaitHandle.WaitOne();
			}

			// After End the handle is closed, so AsyncWaitHandle can no longer be waited on and
			// End is meant to be called once.
			_AsyncWaitHandle.Close();
		}

		#endregion

		#region EventHandlers

        /// <summary>
        /// Raised by CynotorAsyncSocket while it holds its global lock, so the user callback below
        /// also runs under that lock.
        /// </summary>
        void _socket_StopAsyncComplete(object sender, EventArgs e)
        {
            _AsyncWaitHandle.Set();
            _AsyncCompleted = true;

            if (_AsyncCallback != null)
            {
                _AsyncCallback(this);
            }
        }

		#endregion

		#region IAsyncResult Members
		
		public Object AsyncState
		{
			get { return _AsyncState; }
		}

		public System.Threading.WaitHandle AsyncWaitHandle
		{
			get { return _AsyncWaitHandle; }
		}

		public Boolean CompletedSynchronously
		{
			get { return _AsyncCompletedSync; }
		}

		public Boolean IsCompleted
		{
			get { return _AsyncCompleted; }
		}
		#endregion
	}

	/// <summary>
	/// Owns the listen socket, the outbound connect attempts and the CynotorConnectionList; callers
	/// talk to connections only through the events relayed here.
	/// </summary>
	public class CynotorAsyncSocket : IDisposable
	{
		#region attributes

        // Listen Socket
        private Socket listenSocket;

        // Listen Retry state
        private Boolean bListenRetry = false;

        // Local EndPoint
        private IPEndPoint localEndPoint;

        // ShutDown Flag
        private Boolean bIsShutdown;

		// List of Connections
		private CynotorConnectionList connections;
        
        // Watchdog timeout
        private Int32 watchdogTimeout;

		// Protocol
        private AsyncProtocol protocol;

        // Flag for dispose
        private Boolean bDisposed;

        // Flag to disable Watchdog Timeout in debug mode
        private Boolean bDisableWatchdogInDebug;

        /// <summary>
        /// Passed to every connection and to the connection list, so all of them serialize on this
        /// one monitor.
        /// </summary>
        private Object _globalLock;

        //keeps track of outstanding connection attempts
        private Dictionary<CynotorAsyncConnection, CynotorAsyncConnection> _outstandingConnectAttempts;

        // tells the socket to stop listening for incoming connections
        private Boolean _bIsStopping;
        #endregion

        #region Events

        /// <summary>
        /// A connections has disconnected
        /// </summary>
        public event EventHandler<CynotorAsyncEventArgs> Disconnected;

		/// <summary>
		/// Relays data read from both inbound and outbound connections; the sender differs between
		/// the two, see the forwarding handlers.
		/// </summary>
		public event EventHandler<CynotorAsyncEventArgs> DataRead;

		public event EventHandler<CynotorAsyncEventArgs> SendCompleted; 

		/// <summary>
		/// Connection attempt completed, if successfull let client know
		/// and add the connection. If not successful, let the client know
		/// so it can decide what do afterwards
		/// </summary>
        public event EventHandler<CynotorAsyncEventArgs> ConnectResult;

        /// <summary>
        /// Complete for Async Stop
        /// </summary>
        public event EventHandler<EventArgs> StopAsyncComplete;

		/// <summary>
		/// We have accepted a connection, and are informing whoever is connected
		/// that we have accepted a connection. but now we neeed to start reading
		/// from the client before we can communicate with it
		/// </summary>
		public event EventHandler<CynotorAsyncEventArgs> Accepted;

		/// <summary>
		/// The Listening is stopped, the Exception is the reason
		/// </summary>
		public event EventHandler<CynotorAsyncListenArgs> ListenStopped;


		#endregion
		#region constructors
		
		/// <summary>
		/// Defaults: CynotorAsync protocol, a 10000 watchdog timeout, a private lock and the
		/// watchdog not disabled in debug mode.
		/// </summary>
		public CynotorAsyncSocket() : this(AsyncProtocol.CynotorAsync, 10000, null, false)
		{
			
		}

		public CynotorAsyncSocket(AsyncProtocol protocol) : this(protocol, 10000, null, false)
		{

		}

        /// <summary>
        /// Specify the GlobalLock used to synchronize the entire framework, only use this if
        /// you need multiple instances of the CYNOTOR.Framework to use the same lock
        /// </summary>
        public CynotorAsyncSocket(AsyncProtocol protocol, Object GlobalLock) : this(protocol, 10000, GlobalLock, false)
        {

        }


        /// <summary>
        /// Specify the GlobalLock used to synchronize the entire framework, only use this if
        /// you need multiple instances of the CYNOTOR.Framework to use the same lock
        /// </summary>
        public CynotorAsyncSocket(AsyncProtocol protocolType, Int32 iWatchdogTimeout, 
            Object GlobalLock, Boolean bDisableWatchdogInDebugMode)
        {
            // The watchdog timeout stored here is applied only to accepted connections; outbound
            // ones take theirs as a Connect argument.
            bDisposed = false;
            _bIsStopping = false;
            
            protocol = protocolType;
            watchdogTimeout = iWatchdogTimeout;
            bDisableWatchdogInDebug = bDisableWatchdogInDebugMode;
            bIsShutdown = false;

            // A null lock gives the instance its own lock, so it shares no synchronization with
            // other instances.
            if (GlobalLock == null)
            {
                _globalLock = new Object();
            }
            else
            {
                _globalLock = GlobalLock;
            }
            
            //setup list
            connections = new CynotorConnectionList(_globalLock);
            // Used as a set: each pending connection is both key and value, so Dispose can dispose
            // attempts whose result has not yet arrived.
            _outstandingConnectAttempts = new Dictionary<CynotorAsyncConnection, CynotorAsyncConnection>();
        }
	
		#endregion

		#region destructor

		/// <summary>
		/// Destructor
		/// </summary>
		~CynotorAsyncSocket()
		{
			// Runs the same teardown as Dispose().
			Dispose(false);
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Public dispose method.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// Teardown has already run, so the finalizer is not needed.
			GC.SuppressFinalize(this);
		}

        /// <summary>
        /// Dispose out the sockets and anything else relevant
        /// </summary>
        protected virtual void Dispose(Boolean bDisposing)
        {
            // The flag is set before any teardown, so a second or reentrant call returns at once.
            if (bDisposed == true)
                return;

            bDisposed = true;

            #region set bIsShutDown
            lock (_globalLock)
            {	
                // Set under the lock so that accept completions in OnSocketAccepted, which test it
                // under the same lock, retire their args instead of re-arming them.
                bIsShutdown = true;
            }
            #endregion

            #region shutdown and close general sockets
            ListenStopped = null;
            // Closing the listen socket makes the pending AcceptAsync operations complete with an
            // error such as OperationAborted, and each completion then disposes its args.
            StopListening();
            // Clearing the subscribers before connections are disposed below means disconnects
            // raised during teardown reach no outside handler.
            ConnectResult = null;
            DataRead = null; 
            Disconnected = null;
            Accepted = null;
            ListenStopped = null;
            StopAsyncComplete = null;

            #region end outbound attmepts/clear outstanding connection attempts list
            lock (_globalLock)
            {
                // A ConnectResult that arrives after this point finds bDisposed set and disposes
                // the connection itself.
                foreach (KeyValuePair<CynotorAsyncConnection, CynotorAsyncConnection> pair in _outstandingConnectAttempts)
                {
                    pair.Value.Dispose();
                }
                _outstandingConnectAttempts.Clear();
            }
            #endregion

            #region Close all connections/clear connection list
            connections.Dispose();
            #endregion

            #endregion
        }
		#endregion

		#region public methods

        /// <summary>
        /// SocketException thrown by bind, option setting or listen becomes the returned code (a
        /// port already in use gives AddressAlreadyInUse, for example); other exceptions propagate.
        /// </summary>
        public SocketError StartListening(UInt16 Port)
        {
            #region contract

            if (bDisposed)
                return SocketError.Shutdown;

            #endregion

            SocketError tmpSockErr = SocketError.Success;

            try
            {
                // IPAddress.Any is the IPv4 wildcard, so this overload listens on IPv4 only.
                localEndPoint = new IPEndPoint(IPAddress.Any, Port);
                privateStartListening();
            }
            catch (SocketException e)
            {
                tmpSockErr = e.SocketErrorCode;
            }

            return tmpSockErr;

        }

        /// <summary>
        /// The listen socket takes its address family from this endpoint, so an IPv6 endpoint gives
        /// an IPv6 listener.
        /// </summary>
        public SocketError StartListening(IPEndPoint localEndPoint)
        {
            #region contract

            if (bDisposed)
                return SocketError.Shutdown;

            #endregion

            SocketError tmpSockErr = SocketError.Success;
            try
            {
                this.localEndPoint = localEndPoint;
                privateStartListening();
            }
            catch (SocketException e)
            {
                tmpSockErr = e.SocketErrorCode;
            }

            return tmpSockErr;
        }

        /// <summary>
        /// Runs under the lock that StartAccepting also holds, so a re-arming accept sees either a
        /// live socket or null, and on null retires its args.
        /// </summary>
        public void StopListening()
        {
            lock (_globalLock)
            {
                if (null != listenSocket)
                {
                    listenSocket.Close();
                    listenSocket = null;
                }
            }
        }


        /// <summary>
        /// Forces the connections to end rather than close.
        /// </summary>
        public Boolean StopAsync()
        {
            return StopAsync(true);
        }

        /// <summary>
        /// Returns true when nothing remains to wait for, and false when connections are still
        /// being shut down and StopAsyncComplete will mark the end.
        /// </summary>
        public Boolean StopAsync(Boolean bForceEndConnections)
        {
            #region contract

            #endregion

            StopListening();

            #region Close all connections
            // Unlocked fast path; the count is tested again under the lock because a connection
            // can leave the list in between.
            if (connections.Count == 0)
            {
                return true;
            }
            else
            {
                lock (_globalLock)
                {
                    if (connections.Count == 0)
                    {
                        return true;
                    }
                    // Set under the lock after the recheck, so the disconnect handlers, which test
                    // this flag again under the same lock, raise StopAsyncComplete only once
                    // stopping has been declared.
                    _bIsStopping = true;
                }

                if (bForceEndConnections == true)
                {
                    connections.EndAllConnections();
                }
                else
                {
                    connections.CloseAllConnections();
                }

                return false;
            }
            #endregion
        }

        /// <summary>
        /// All the work happens in the result's constructor, so the stop has started, and may have
        /// finished with its callback already run, by the time this returns.
        /// </summary>
        public IAsyncResult BeginStop(AsyncCallback pAsyncCallback, Object yourReference, Boolean bForceEndConnections)
        {
            #region contract

            #endregion

            return new CynotorAsyncSocketAsyncResult(pAsyncCallback, yourReference, bForceEndConnections, this);
        }

        /// <summary>
        /// The cast needs the object returned by BeginStop; any other IAsyncResult throws
        /// InvalidCastException.
        /// </summary>
        public void EndStop(IAsyncResult asyncResult)
        {
            #region contract

            #endregion

            ((CynotorAsyncSocketAsyncResult)asyncResult).End();

            // must be disposed because contract requires dispose be called after stop
            Dispose();
        }

        /// <summary>
        /// Blocking form: a forced stop, a wait for the last connection, then disposal.
        /// </summary>
        public void Stop()
        {
            #region contract

            #endregion

            EndStop(BeginStop(null, null, true));
        }

        /// <summary>
        /// Returns the lock object used to synchronize the framework
        /// </summary>
        public Object GetLockObject
        {
            // Hand this to another instance's constructor to make both share one lock.
            get { return _globalLock; }
        }


        #region static methods
                
        public static IPEndPoint Resolve(string sServerIpOrName, Int32 iPort)
        {
            #region contract

            #endregion

            IPAddress ipAddr = null;
            // if the IP address is valid then return it

            if (IPAddress.TryParse(sServerIpOrName, out ipAddr))
            {
                return new IPEndPoint(ipAddr, iPort);
            }
            // okay, it's not an IP address so look for
            // a name match
            else
            {
                IPHostEntry ent = null;
                try
                {
                    // Any lookup failure is swallowed, so an unknown host and a failed lookup both
                    // give the null return below.
                    ent = Dns.GetHostEntry(sServerIpOrName);
                    foreach (IPAddress ea in ent.AddressList)
                    {
                        // MONO compatibility
                        //if address is found return, else break
                        //      & cause return (null) statement
                        if (ea.AddressFamily == AddressFamily.InterNetwork)
                        {
                            return new IPEndPoint(ea, iPort);
                        }
                    }
                }
                catch (Exception)
                {
                    //ignoring
                }
            }
            return null;
        }
        #endregion 

        /// <summary>
        /// Connect asynchronously
        /// </summary>
        public void Connect(IPEndPoint remoteEndPoint)
        {
            #region contract

            #endregion

            // Uses a 10000 watchdog timeout and no user object.
            Connect(remoteEndPoint, 10000);
        }

        public void Connect(IPEndPoint remoteEndPoint, Int32 iWatchdogTimeout)
        {
            #region contract

            #endregion

            Connect(remoteEndPoint, iWatchdogTimeout, null);
        }
        
        public void Connect(IPEndPoint remoteEndPoint, Object UserObject)
        {
            #region contract

            #endregion

            Connect(remoteEndPoint, 10000, UserObject);
        }

        public void Connect(IPEndPoint remoteEndPoint, Int32 iWatchdogTimeout, Object UserObject)
        {
            #region contract

            #endregion

            // A disposed socket starts no attempt and raises no ConnectResult.
            if (bDisposed)
                return;

            CynotorAsyncConnection newConnection = new CynotorAsyncConnection(protocol, _globalLock, bDisableWatchdogInDebug);
            // Handlers are attached before Connect is called, so a result that arrives quickly
            // still reaches this object.
            newConnection.Disconnected += new EventHandler<CynotorAsyncEventArgs>(outbConnection_Disconnected);
            newConnection.ConnectResult += new EventHandler<CynotorAsyncEventArgs>(outbConnection_ConnectResult);
            newConnection.SendCompleted += new EventHandler<CynotorAsyncEventArgs>(outbConnection_SendCompleted);
            newConnection.DataRead += new EventHandler<CynotorAsyncEventArgs>(outbConnection_DataRead);

            newConnection.yourReference = UserObject;

            lock (_globalLock)
            {
                // Recorded under the lock so Dispose can dispose it; the ConnectResult handler
                // removes it again.
                _outstandingConnectAttempts[newConnection] = newConnection;
            }

            newConnection.Connect(remoteEndPoint, iWatchdogTimeout);
        }
		#endregion

		#region event handlers


        /// <summary>
        /// Outbound events pass on the connection's own sender, while the inbound handlers further
        /// down pass this socket as sender.
        /// </summary>
        private void outbConnection_DataRead(object sender, CynotorAsyncEventArgs e)
        {
            #region contract
            #endregion

            if (DataRead != null)
            {
                DataRead(sender, e);
            }
        }

        private void outbConnection_SendCompleted(object sender, CynotorAsyncEventArgs e)
        {
            #region contract
            #endregion

            if (SendCompleted != null)
            {
                SendCompleted(sender, e);
            }
        }

        private void outbConnection_ConnectResult(object sender, CynotorAsyncEventArgs e)
        {
            #region contract
            #endregion

            // The attempt leaves the pending table first, whatever its outcome, so Dispose will
            // not also dispose it.
            lock (_globalLock)
            {
                if (e.UsedConnection != null)
                {
                    if (_outstandingConnectAttempts.ContainsKey(e.UsedConnection))
                    {
                        _outstandingConnectAttempts.Remove(e.UsedConnection);
                    }
                }
            }

            // If the socket was disposed while the connect was pending, the connection never joins
            // the list and subscribers are not told.
            if (bDisposed)
            {
                if (e.UsedConnection != null)
                {
                    e.UsedConnection.Dispose();
                }
                return;
            }

            if (e.Connected)
            {
                // The connection is in the list before subscribers hear of it, so a stop started
                // from their handler already includes it.
                connections.AddConnection(e.UsedConnection);

                if (ConnectResult != null)
                {
                    ConnectResult(sender, e);
                }
            }
            else
            {
                // Removing a freshly built delegate works because delegates compare equal by
                // target and method.
                e.UsedConnection.Disconnected -= new EventHandler<CynotorAsyncEventArgs>(outbConnection_Disconnected);
                e.UsedConnection.ConnectResult -= new EventHandler<CynotorAsyncEventArgs>(outbConnection_ConnectResult);
                e.UsedConnection.SendCompleted -= new EventHandler<CynotorAsyncEventArgs>(outbConnection_SendCompleted);
                e.UsedConnection.DataRead -= new EventHandler<CynotorAsyncEventArgs>(outbConnection_DataRead);

                if (ConnectResult != null)
                {
                    ConnectResult(sender, e);
                }
                // Disposed only after ConnectResult has run, so subscribers can still read the
                // failed connection.
                e.UsedConnection.Dispose();
            }
        }

        private void outbConnection_Disconnected(object sender, CynotorAsyncEventArgs e)
        {
            #region contract
            #endregion

            // The Boolean result is taken as "the list is now empty", which decides whether a
            // pending stop is complete.
            Boolean bWasLast = connections.RemoveConnection(e.UsedConnection);

            if (this.Disconnected != null)
            {
                Disconnected(sender, e);
            }

            // Unlocked fast path; the flag is tested again under the lock before the event is
            // raised.
            if (_bIsStopping == true)
            {
                lock (_globalLock)
                {
                    if (_bIsStopping == true && bWasLast == true)
                    {
                        if (StopAsyncComplete != null)
                        {
                            // Raised under the global lock with null args; the async result's
                            // handler sets its wait handle and runs the user callback from here.
                            StopAsyncComplete(this, null);
                        }
                    }
                }
            }

            #region clean up
            // Outbound connections leave the list before Disconnected is raised and are disposed
            // last; inbound ones are disposed first and removed afterwards.
            e.UsedConnection.Disconnected -= new EventHandler<CynotorAsyncEventArgs>(outbConnection_Disconnected);
            e.UsedConnection.ConnectResult -= new EventHandler<CynotorAsyncEventArgs>(outbConnection_ConnectResult);
            e.UsedConnection.SendCompleted -= new EventHandler<CynotorAsyncEventArgs>(outbConnection_SendCompleted);
            e.UsedConnection.DataRead -= new EventHandler<CynotorAsyncEventArgs>(outbConnection_DataRead);

            e.UsedConnection.Dispose();
            #endregion
        }


        
		#endregion

		#region helper methods
        
		/// <summary>
		/// start listening, if starting failed, exception is thrown to the caller
		/// the OnSocketAccepted will be called when a client has connected
		/// </summary>
		private void privateStartListening()
		{
            #region contract
            #endregion

            // Clearing the shutdown flag lets completed accepts become connections instead of
            // being retired.
            bIsShutdown = false;
            // Grants one automatic re-arm for an accept error when nobody listens to
            // ListenStopped.
            bListenRetry = true;
            // setup serverSocket
			listenSocket = new Socket(localEndPoint.Address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            listenSocket.Bind(localEndPoint);
            listenSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, true);
            listenSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, 0);
            listenSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listenSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
            listenSocket.NoDelay = true;
            // The operating system queues up to 100 pending connections before accepts pick them
            // up.
            listenSocket.Listen(100);

            #region spin up workers

            // Twenty accept operations run at once, each with its own SocketAsyncEventArgs that is
            // reused for the next accept, so the pool shrinks only when an args object is
            // disposed.
            for (Int32 i = 0; i < 20; i++)
            {
                // start up async accept tasks - increasing this number, causes clients to connect
                // actually stuck in the Socket Kernel Mode (KMode)
                SocketAsyncEventArgs acceptEventArg = new SocketAsyncEventArgs();                
                acceptEventArg.Completed += new EventHandler<SocketAsyncEventArgs>(OnSocketAccepted);
                StartAccepting(acceptEventArg); 
            }
            #endregion

        }

		/// <summary>
		/// Re-arms one accept worker, or retires it when the listen socket has been closed.
		/// </summary>
		private void StartAccepting(SocketAsyncEventArgs connectionArgs)
		{
            #region contract
            #endregion

            lock (_globalLock)
            {
                if (listenSocket == null)
                {
                    connectionArgs.AcceptSocket?.Close();
                    connectionArgs.Completed -= new EventHandler<SocketAsyncEventArgs>(OnSocketAccepted);
                    connectionArgs.Dispose();
                    return;
                }

                // AcceptAsync needs AcceptSocket to be null or unbound; the previous socket now
                // belongs to its connection.
                connectionArgs.AcceptSocket = null;

                // A false return means the accept completed synchronously and Completed will not
                // be raised, so the handler is called directly; the nested lock is allowed because
                // Monitor is reentrant.
                if (!listenSocket.AcceptAsync(connectionArgs))
                {
                    OnSocketAccepted(this, connectionArgs);
                }
            }
		}

		/// <summary>
		/// Dispatches on the accept outcome: success or reset re-arms the worker, an abort retires
		/// it, and other errors may report ListenStopped or spend the shared retry.
		/// </summary>
		private void OnSocketAccepted(object sender, SocketAsyncEventArgs e)
		{
            #region contract
            #endregion

            switch (e.SocketError)
            {
                case SocketError.Success:
                    {
                        #region Process incoming Connection

                        // Each successful accept restores the single retry that the default branch
                        // spends.
                        bListenRetry = true;

                        lock (_globalLock)
                        {
                            //if we are still processing accpets
                            if (bIsShutdown == false)
                            {
                                //add the connection
                                CynotorAsyncConnection newConnection = new CynotorAsyncConnection(protocol,
                                                                                    _globalLock, watchdogTimeout, e.AcceptSocket, bDisableWatchdogInDebug);
                                newConnection.DataRead += new EventHandler<CynotorAsyncEventArgs>(connection_DataRead);
                                newConnection.Disconnected += new EventHandler<CynotorAsyncEventArgs>(connection_Disconnected);
                                newConnection.SendCompleted += new EventHandler<CynotorAsyncEventArgs>(connection_SendCompleted);


                                #region Inform the caller of the new connection
                                // Accepted is raised under the global lock, before the connection
                                // starts reading and before it joins the list.
                                if (this.Accepted != null)
                                {
                                    CynotorAsyncEventArgs args = new CynotorAsyncEventArgs(newConnection);
                                    Accepted(this, args);
                                }
                                #endregion

                                //start reading
                                newConnection.Start();
                                // Inbound connections receive the constructor's watchdog timeout,
                                // unlike outbound ones.
                                connections.AddConnection(newConnection);

                                //start accpeting again
                                StartAccepting(e);
                            }
                            else
                            {

                                //close the accepted socket, and dispose this object
                                e.AcceptSocket?.Close();
                                e.Completed -= new EventHandler<SocketAsyncEventArgs>(OnSocketAccepted);
                                e.Dispose();
                            }
                        }
                        #endregion
                    }
                    break;

                // The client dropped the connection before the accept completed; nothing was
                // created, so the worker simply accepts again unless shutdown has begun.
                case SocketError.ConnectionReset:
                    {
                        #region client dropped connection - connection reset
                        //just move on, no harm no foul - on to the next accept
                        lock (_globalLock)
                        {
                            //if we are still processing accpets
                            if (bIsShutdown == false)
                            {
                                //start accpeting again
                                StartAccepting(e);
                            }
                            else
                            {
                                //close the accepted socket, and dispose this object and move on
                                e.AcceptSocket?.Close();
                                e.Completed -= new EventHandler<SocketAsyncEventArgs>(OnSocketAccepted);
                                e.Dispose();
                            }

                        }
                        #endregion
                    }
                    break;

                // These arise when the listen socket is closed, so the worker is retired even if
                // the shutdown flag is not set.
                case SocketError.OperationAborted:
                case SocketError.NotSocket:
                    {
                        #region Master Socket was Shutdown, not really an error
                        #region Why things Fail
                        //This indicates when a supplied object is not a Socket.
                        //This is a closed master socket most likely.
                        #endregion

                        lock (_globalLock)
                        {
                            //close the accepted socket, and dispose this object and move on
                            e.AcceptSocket?.Close();
                            e.Completed -= new EventHandler<SocketAsyncEventArgs>(OnSocketAccepted);
                            e.Dispose();
                        }
                        #endregion
                    }
                    break;

                // Other errors are reported through ListenStopped, and the worker resumes only if
                // a subscriber sets RestartRequest.
                default:
                    {
                        #region general error
                        lock (_globalLock)
                        {
                            if (bIsShutdown == false)
                            {
                                if (this.ListenStopped != null)
                                {
                                    CynotorAsyncListenArgs vAsyncArgs = new CynotorAsyncListenArgs(localEndPoint, e.SocketError);
                                    ListenStopped(this, vAsyncArgs);

                                    if (vAsyncArgs.RestartRequest == true)
                                    {
                                        StartAccepting(e);
                                    }
                                }
                                else
                                {
                                    // The retry flag is shared by all twenty workers: if worker A
                                    // fails, it re-arms and clears the flag, and if worker B fails
                                    // before any success, B is retired.
                                    if (bListenRetry == true)
                                    {
                                        bListenRetry = false;
                                        StartAccepting(e);
                                    }
                                    else
                                    {
                                        //nobody to tell that listening stopped: close the accepted socket, and dispose this object, as at shutdown
                                        e.AcceptSocket?.Close();
                                        e.Completed -= new EventHandler<SocketAsyncEventArgs>(OnSocketAccepted);
                                        e.Dispose();
                                    }
                                }
                            }
                            else
                            {
                                //close the accepted socket, and dispose this object and move on
                                e.AcceptSocket?.Close();
                                e.Completed -= new EventHandler<SocketAsyncEventArgs>(OnSocketAccepted);
                                e.Dispose();
                            }
                        }
                        #endregion
                    }
                    break;
            }
		}

		/// <summary>
		/// Inbound events name this socket as sender; the connection itself travels in
		/// e.UsedConnection.
		/// </summary>
		private void connection_SendCompleted(object sender, CynotorAsyncEventArgs e)
		{
            #region contract
            #endregion

            if (SendCompleted != null)
            {
                SendCompleted(this, e);
            }
            
		}

        /// <summary>
        /// Observerd connection Disconnected
        /// </summary>
        private void connection_Disconnected(object sender, CynotorAsyncEventArgs e)
        {
            #region contract
            #endregion
           
            // Subscribers hear of the disconnect before the connection is unhooked, disposed and
            // removed from the list.
            if (this.Disconnected != null)
            {
                Disconnected(this, e);
            }

            e.UsedConnection.DataRead -= new EventHandler<CynotorAsyncEventArgs>(connection_DataRead);
            e.UsedConnection.Disconnected -= new EventHandler<CynotorAsyncEventArgs>(connection_Disconnected);
            e.UsedConnection.SendCompleted -= new EventHandler<CynotorAsyncEventArgs>(connection_SendCompleted);
            e.UsedConnection.Dispose();

            // A true result means the list became empty; if a stop is in progress, that completes
            // it.
            if (connections.RemoveConnection(e.UsedConnection) == true)
            {
                if (this._bIsStopping == true)
                {
                    lock (_globalLock)
                    {
                        // Rechecked under the lock that StopAsync uses to set the flag before
                        // raising StopAsyncComplete.
                        if (this._bIsStopping == true)
                        {
                            if (StopAsyncComplete != null)
                            {
                                StopAsyncComplete(this, null);
                            }
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Inbound data reaches subscribers with this socket as sender, on the thread that
		/// completed the read.
		/// </summary>
		private void connection_DataRead(object sender, CynotorAsyncEventArgs e)
		{
            #region contract
            #endregion

            if (DataRead != null)
            {
                DataRead(this, e);
            }
		}


        #endregion
    }
}
