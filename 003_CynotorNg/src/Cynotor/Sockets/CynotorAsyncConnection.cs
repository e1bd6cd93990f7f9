using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.ComponentModel;
using System.Timers;
using Cynotor.Sockets.Parsers;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Sockets
{
    /// <summary>
    /// Implements an asynchronous TCP socket connection. This class function are
    /// event based and the user is notified thru the registered events when data 
    /// or statuses are available.
    /// All events should be registered BEFORE any call on this object instance is made.
    /// (NOT because the events are published and hence shared among threads).
    /// </summary>
    public class CynotorAsyncConnection : IDisposable
	{
        private Socket socket;
        private readonly byte[] rxBuf = new byte[receiveBufferSize];
        private SocketEventArgPool sockArgPool = new SocketEventArgPool();
        private IPEndPoint localEndpoint;
        private IPEndPoint remoteEndpoint;
        private AsyncProtocol protocol;
        private const int receiveBufferSize = 8192;
        private SocketAsyncEventArgs receiveArgs;
        private CynotorProtocol parser;
        private OldCynotorProtocol oldparser;
        private object usrReference;
        private object _globalLock;
        private Watchdog watchDog;
        private SocketAsyncEventArgs connectEventArg;
        private bool _bDisposed;
        private bool _bWatchdogDisabledInDebug;

        #region Constructors & Destructors

		[EditorBrowsable(EditorBrowsableState.Never)]
        public CynotorAsyncConnection(AsyncProtocol protocolType, object GlobalLock, bool bWatchdogDisableInDebug)
		{
            _bDisposed = false;
            _bWatchdogDisabledInDebug = bWatchdogDisableInDebug;
            protocol = protocolType;
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _globalLock = GlobalLock;
            // Linger, a zero send buffer and Nagle off are set on both constructors, so sends go
            // straight out with no kernel-side buffering or batching.
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, true);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, 0);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.UseOnlyOverlappedIO = true;
            socket.NoDelay = true;
            switch (protocol)
            {
                case AsyncProtocol.CynotorAsync:
                    parser = new CynotorProtocol();
                    parser.Completed += new EventHandler<CynotorParseResultArgs>(parser_Completed);
                    break;
                case AsyncProtocol.OldCynotorAsync:
                    oldparser = new OldCynotorProtocol();
                    oldparser.Completed += new EventHandler<CynotorParseResultArgs>(parser_Completed);
                    break;
                case AsyncProtocol.RawTcp:
                    // Only raw outgoing TCP enables keep-alive. The framed protocols detect a dead
                    // link through the watchdog instead.
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                    break;
            }
		}

        [EditorBrowsable(EditorBrowsableState.Never)]
        public CynotorAsyncConnection(AsyncProtocol protocolType, object GlobalLock, int iWatchdogTimeout, Socket s, bool bWatchdogDisableInDebug)
        {
            _bDisposed = false;
            protocol = protocolType;
            _bWatchdogDisabledInDebug = bWatchdogDisableInDebug;
            socket = s;
            _globalLock = GlobalLock;
            // The endpoints are copied when the socket is wrapped, so ToString and the endpoint
            // properties still work after the socket is closed.
            localEndpoint = new IPEndPoint(((IPEndPoint)s.LocalEndPoint).Address, ((IPEndPoint)s.LocalEndPoint).Port);
            remoteEndpoint = new IPEndPoint(((IPEndPoint)s.RemoteEndPoint).Address, ((IPEndPoint)s.RemoteEndPoint).Port);
            socket.NoDelay = true;
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, true);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, 0);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.UseOnlyOverlappedIO = true;
            switch (protocol)
            {
                case AsyncProtocol.CynotorAsync:
                    // An accepted socket is already connected, so the watchdog starts here.
                    // Outgoing connections start it in the connect callback instead.
                    PrepareWatchdogOperation(iWatchdogTimeout);
                    parser = new CynotorProtocol();
                    parser.Completed += new EventHandler<CynotorParseResultArgs>(parser_Completed);
                    break;
                case AsyncProtocol.OldCynotorAsync:
                    oldparser = new OldCynotorProtocol();
                    oldparser.Completed += new EventHandler<CynotorParseResultArgs>(parser_Completed);
                    break;
                case AsyncProtocol.RawTcp:
                    break;
            }
        }

        // This destructor will run only if the Dispose method does not get called.
        // It gives your base class the opportunity to finalize.
        ~CynotorAsyncConnection()
        {
            Dispose(false);
        }

        /// <summary>
        /// The object and all its reference will be disposed. Any attempt to call methods on this object results in
        /// uncertain behaviour if the object has been disposed.
        /// </summary>
        public void Dispose()
		{
            Dispose(true);
            // Take yourself off the Finalization queue
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
		}

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects. Only unmanaged resources can be disposed.
        protected virtual void Dispose(bool bDisposing)
        {
            // Check to see if Dispose has already been called.
            if (_bDisposed)
            {
                return;
            }

            // Note disposing has been done.
            _bDisposed = true;

            // The events are cleared under the same lock that guards every raise, so once Dispose
            // returns no handler is called again.
            lock (_globalLock)
            {
                ConnectResult = null;
                DataRead = null;
                Disconnected = null;
                SendCompleted = null;
            }
            try
            {
                socket.Close();
            }
            catch (Exception)
            { }

            if (parser != null)
            {
                parser.Completed -= new EventHandler<CynotorParseResultArgs>(parser_Completed);
            }
            if (oldparser != null)
            {
                oldparser.Completed -= new EventHandler<CynotorParseResultArgs>(parser_Completed);
            }

            yourReference = null;
            StopWatchdog();
            sockArgPool.Dispose();
        }

        #endregion

        /// <summary>
        /// This methods issues a socket shutdown on "sending" and subsequently attempts
        /// to read the remaining data to un-block the connection. No more sends on this
        /// connection object are allowed. The remote end closes its socket as soon as
        /// the logon request is rejected and last messages are send and received).
        /// </summary>
        public void CloseConnection()
        {
            try
            {
                if (socket.Connected)
                {
                    socket.Shutdown(SocketShutdown.Send);
                }
            }
            catch (SocketException)
            { }
            catch (Exception)
            { }
        }

        /// <summary>
        /// This method closes the socket. The connection is closed abruptly, possibly data sent on
        /// this socket will not reach the destination.
        /// </summary>
        public void EndConnection()
        {
            try
            {
                if (socket.Connected)
                {
                    socket.Close();
                }
            }
            catch (SocketException)
            { }
            catch (Exception)
            { }
        }

        /// <summary>
        /// The reference to an external object that we wish to associate with this object. Most of the time, this
        /// will be the parent object of this connection, that could be a server instance or a client instance. Based
        /// on the runtime type of the external object the user callback can use the sender object and evaluate the
        /// instance as required by the application.
        /// </summary>
        public object yourReference
        {
            get { return usrReference; }
            set { usrReference = value; }
        }

        /// <summary>
        /// Returns true if the underlying socket connection is connected.
        /// </summary>
        public bool Connected
        {
            get
            {
                try
                {
                    if (socket == null)
                    {
                        return false;
                    }
                    else
                    {
                        return socket.Connected;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The Remote endpoint if the client is connected. No any other read/write data action will be instantiated if
        /// this object is not connected. The socket will be closed by the underlying object.
        /// </summary>
        public IPEndPoint RemoteEndPoint
        {
            get
            {
                try
                {
                    return remoteEndpoint;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The Local endpoint if the client is connected. No any other read/write data action will be instantiated if
        /// this object is not connected. The socket will be closed by the underlying object.
        /// </summary>
        public IPEndPoint LocalEndPoint
        {
            get
            {
                try
                {
                    return localEndpoint;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The object instance used as shared lock withi this assembly. Use this property to syncronize
        /// shared data used by point to multi-point servers as example. All servers having shared data
        /// should share this object as well.
        /// </summary>
        public object GetLockObject
        {
            get
            {
                return _globalLock;
            }
        }

        /// <summary>
        /// This is the callback issued when the underlying socket connection has been closed or lost.
        /// The user must check for result messages in order to know the reason of the disconnection.
        /// </summary>
        public event EventHandler<CynotorAsyncEventArgs> Disconnected;

        /// <summary>
        /// This is the callback used to notify the user a new message has been read. It is completly
        /// parsed according to the protocol. It might contain zero bytes if a valid timeout or TCP/IP state message
        /// has been received as example.
        /// </summary>
        public event EventHandler<CynotorAsyncEventArgs> DataRead;

        /// <summary>
        /// The callback is issued when a "connect" request has been completed. The user must check the socket error
        /// arguments of the callback to know if success or not.
        /// </summary>
        public event EventHandler<CynotorAsyncEventArgs> ConnectResult;
   
        /// <summary>
        /// This callback is issued when a request to send data has been completed. Any send request is always accepted
        /// (return "no error" immediately) even if no send is performed. If a socket send shunts down between two send
        /// requests it is at the user discretion to handle this closed TCP/IP connection. Messages notified on this
        /// callback contains an allocated buffer containing what should have been sent.
        /// as notified by the final receiving socket.
        /// </summary>
        public event EventHandler<CynotorAsyncEventArgs> SendCompleted;

        /// <summary>
        /// Returns a human readable string that describes the underlying socket status.
        /// </summary>
        /// <returns>string value of the end point (ipaddress:port)</returns>
        public override string ToString()
        {
            // remoteEndpoint is null until Connect is called or a socket is wrapped, so calling
            // this earlier throws.
            return string.Format("{0}:{1}", remoteEndpoint.Address, remoteEndpoint.Port);
        }

        /// <summary>
        /// The socket is connected using a call back.
        /// Somebody should be listening to the #ConnectResult event.
        /// if the #CynotorAsyncEventArgs.SocketError from the #ConnectResult event is SocketError.Success
        ///       the result is positive and the socket is connected and ready for reading and sending.
        ///       after that the connection is closed by the remote peer the Disconnected event will react.
        /// else the connection could not be stabilished, It is not usable.
        /// If the call was correct but the connection is not possidle this event is called whit another #CynotorAsyncEventArgs.SocketError
        /// res - the value of the #CynotorAsyncEventArgs.SocketError
        /// No other read/write data action will be instantiated if
        /// this object is not connected. The socket will be closed by the underlying object.
        /// </summary>
        /// <param name="endPoint">The IPEndPoint to connet with. For servers it has to be a local IP address.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal void Connect(IPEndPoint endPoint)
        {
            Connect(endPoint, 10000);
        }

        /// <summary>
        /// Fixed Timeout value to verify peer connection
        /// </summary>
        /// <param name="endPoint"></param>
        /// <param name="iWatchdogTimeout">-1 = Disable</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal void Connect(IPEndPoint endPoint, int iWatchdogTimeout)
        {
            if (_bDisposed)
            { /* Do not proceed if the object has been disposed */ return; }
            if (endPoint == null)
            {
                // A null endpoint is reported through the normal ConnectResult path with
                // AddressNotAvailable, so callers handle every connect failure in one place.
                connectEventArg = new SocketAsyncEventArgs();
                connectEventArg.SocketError = SocketError.AddressNotAvailable;
                connectEventArg.Completed += new EventHandler<SocketAsyncEventArgs>(connectEventArg_Completed);
                connectEventArg_Completed(this, connectEventArg);
                return;
            }
            connectEventArg = new SocketAsyncEventArgs();
            connectEventArg.RemoteEndPoint = endPoint;
            connectEventArg.Completed += new EventHandler<SocketAsyncEventArgs>(connectEventArg_Completed);
            connectEventArg.UserToken = iWatchdogTimeout;
            remoteEndpoint = new IPEndPoint(endPoint.Address, endPoint.Port);
            // ConnectAsync returns false when it completed synchronously. In that case Completed
            // is not raised, so the handler is called directly.
            if (!socket.ConnectAsync(connectEventArg))
            {
                /* completed synchronously, sent the event to time it out */
                connectEventArg_Completed(this, connectEventArg);
            }
        }

        private void connectEventArg_Completed(object sender, SocketAsyncEventArgs e)
        {
            bool bYieldConnections = false;
            // Reading the disposed flag under the global lock stops callbacks from reaching
            // handlers after Dispose has cleared the events under that same lock.
            lock (_globalLock) { bYieldConnections = _bDisposed; }
            if (!bYieldConnections)
            {
                if (e.SocketError == SocketError.Success)
                {
                    lock (_globalLock)
                    {
                        if (!_bDisposed)
                        {
                            switch (protocol)
                            {
                                case AsyncProtocol.CynotorAsync:
                                    // UserToken carries the watchdog timeout given to Connect. It
                                    // holds an int whenever the connect reached ConnectAsync.
                                    PrepareWatchdogOperation((int)(e.UserToken));
                                    break;
                                case AsyncProtocol.RawTcp:
                                    break;
                            }
                            if (ConnectResult != null)
                            {
                                CynotorAsyncEventArgs ev = new CynotorAsyncEventArgs(this);
                                // The local endpoint is captured only after a successful connect,
                                // and only when a ConnectResult handler is attached.
                                localEndpoint = new IPEndPoint(((IPEndPoint)socket.LocalEndPoint).Address, ((IPEndPoint)socket.LocalEndPoint).Port);
                                ev.LastSocketError = e.SocketError;
                                ConnectResult(this, ev);
                            }
                            /* submit now the forst read */
                            Start();
                        }
                    }
                }
                else
                {
                    lock (_globalLock)
                    {
                        if (!_bDisposed)
                        {
                            if (ConnectResult != null && !_bDisposed)
                            {
                                CynotorAsyncEventArgs ev = new CynotorAsyncEventArgs(this);
                                ev.LastSocketError = e.SocketError;
                                ConnectResult(this, ev);
                            }
                            /* close the socket as it is not operational */
                            socket.Close();
                        }
                    }
                }
            }
            /* dispose the connect event args for reuse */
            e.Completed -= new EventHandler<SocketAsyncEventArgs>(connectEventArg_Completed);
            // The args are cleared and disposed after every outcome, so each Connect call builds
            // its own args.
            e.UserToken = null;
            e.RemoteEndPoint = null;
            e.AcceptSocket = null;
            e.Dispose();
            connectEventArg = null;
        }

        #region Writing

        /// <summary>
        /// Sends an Object using the BinaryFormatter. It will be serialized and sent over the wire.
        /// Sent an object here only if you know you are connecting to a CYNOTOR service that is able to parse this
        /// object (example an other C# application). The object is serialized using the standard Net library
        /// serialization.
        /// You should not play around with the bytes if you send an object in this fashion. You should enhance your
        /// protocol using the inheritance, the root class receiving this serialized object will take all relevant
        /// actions to deserialize it.
        /// Notice to use the Write function with the byte[] argument if you wish to switch to a better private protocol.
        /// At this point the SocketError.Success result just indicate that the object has been sent to the underlying
        /// socket, not more. No assumption can be undertaken that the object has been sent and received correctly.
        /// A good usage of objects is when the serialized object contains a "event response value" (i.e. a "request
        /// response bool value") so that the parent can determine the result of an operation and continue
        /// processing.
        /// see WriteManaged(object objToSend, object objUserData)
        /// </summary>
        /// <param name="objToStream">The object to send.</param>
        /// <returns>The Socket error read from the underlying socket send operation. Always SocketError.Success is
        /// returned when the operation was scheduled (even in case of a closed socket by the final peer).</returns>
        public SocketError WriteManaged(object objToStream)
        {
            return WriteManaged(objToStream, null);
        }

        /// <summary>
        /// Sends an Object using the BinaryFormatter. It will be serialized and sent over the wire.
        /// Sent an object here only if you know you are connecting to a CYNOTOR service that is able to parse this
        /// object (example an other C# application). The object is serialized using the standard Net library
        /// serialization.
        /// You should not play around with the bytes if you send an object in this fashion. You should enhance your
        /// protocol using the inheritance, the root class receiving this serialized object will take all relevant
        /// actions to deserialize it.
        /// Notice to use the Write function with the byte[] argument if you wish to switch to a better private protocol.
        /// At this point the SocketError.Success result just indicate that the object has been sent to the underlying
        /// socket, not more. No assumption can be undertaken that the object has been sent and received correctly.
        /// A good usage of objects is when the serialized object contains a "event response value" (i.e. a "request
        /// response bool value") so that the parent can determine the result of an operation and continue
        /// processing.
        /// Notice that if this object is serialized and sent using an asynchronous protcool you will get the call back
        /// "SendCompleted" with the same object you passed as user data of this function. Use this parameter when you
        /// need to proceed further once the object has been sent on the wire and received on the final peer destination.
        /// </summary>
        /// <param name="objToStream">The object to send.</param>
        /// <param name="objUserData">Any object that you wish returned in the SendCompleted call back.</param>
        /// <returns>The Socket error read from the underlying socket send operation. Always SocketError.Success is
        /// returned when the operation was scheduled (even in case of a closed socket by the final peer).</returns>
        public SocketError WriteManaged(object objToStream, object objUserData)
        { 
            byte[] buffer;
            try
            {
                // A serialization failure is reported as Fault and nothing is sent.
                buffer = Serialize(objToStream);
            }
            catch (Exception)
            {
                return SocketError.Fault;
            }
            return Write(buffer, buffer.Length, objUserData);
        }

        /// <summary>
        /// Sends a message to the underlying socket, regardless on the protocol. The actual bytes on the wire
        /// depends on the required protocol used by this object instance. This function expects an unicode
        /// string otherwise if you need to sent more complex data you should consider using the other OVERLOADED
        /// function.
        /// The data is not guaranteed to be actually sent, but it is queued to the underlying socket for deliver. This
        /// function will return SocketError.Success if the socket is still connected during the queueing operation.
        /// If by any reason the socket is closed, any attempt to sent data to the underlying socket will result in a
        /// SocketError value.
        /// Notice that if you call a number of times "Write" operations, you are not demanding to sent more data in a
        /// burst of network traffic, you are just queueing the delivery of each message. It is at this object discretion
        /// to handle delays among data queued to the underlying socket. A good implementation is to send a call-back
        /// message if the last data has been correctly sent to the destination peer. This implementation is left to you.
        /// </summary>
        /// <param name="sToSend">What you wish to send in UNICODE</param>
        /// <returns>The Socket error read from the underlying socket send operation. Always SocketError.Success is
        /// returned when the operation was scheduled (even in case of a closed socket by the final peer).</returns>
        public SocketError Write(string sToSend)
        {
            /* Transmits the unicode bytes (not the ansi one) */
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(sToSend);
            return Write(buffer, buffer.Length);
        }

        /// <summary>
        /// Same as Write(string sToSend), it is an overloaded function. Use this one if you wish to notify back the
        /// user (callback) if the data has been correctly sent to the underlying socket.
        /// </summary>
        /// <param name="sToSend">What you wish to send in UNICODE</param>
        /// <param name="objUserData">Any object you wish back as reference in the send completed call back.</param>
        /// <returns>The Socket error read from the underlying socket send operation. Always SocketError.Success is
        /// returned when the operation was scheduled (even in case of a closed socket by the final peer).</returns>
        public SocketError Write(string sToSend, object objUserData)
        {
            /* Transmits the unicode bytes (not the ansi one) */
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(sToSend);
            return Write(buffer, buffer.Length, objUserData);
        }

        /// <summary>
        /// Bytes are queued to the underlying socket for transmision, the timestamp is
        /// always attached to the message trasmitted. 
        /// </summary>
        /// <param name="buf">The bytes to transmit. The bytes number being transmitted can be slipped by passing
        /// a reduced value at the uiSize parameter.</param>
        /// <param name="iSize">THe number of bytes actually transmitted starting from the index 0 in the buf argument.
        /// </param>
        /// <returns>The Socket error read from the underlying socket send operation. Always SocketError.Success is
        /// returned when the operation was scheduled (even in case of a closed socket by the final peer).</returns>
        public SocketError Write(byte[] buf, int iSize)
        {
            return Write(buf, iSize, null);
        }

        /// <summary>
        /// Bytes are queued to the underlying socket for transmision, the timestamp is
        /// always attached to the message trasmitted. Notice that the call back returns the buffer without
        /// the extra bytes required by the protocol.
        /// Any object you passed at this procedure will be forwarded in the SendCompleted call back.
        /// </summary>
        /// <param name="buf">The bytes to transmit. The bytes number being transmitted can be slipped by passing
        /// a reduced value at the iSize parameter. To not overburden the library bytes are not copied but attached
        /// here so be aware of race conditions when actually sending the data.</param>
        /// <param name="iSize">THe number of bytes actually transmitted starting from the index 0 in the buf argument.
        /// </param>
        /// <param name="objUserData">You may pass here any object as reference will be passed back in the SendCompleted
        /// call back</param>
        /// <returns>The Socket error read from the underlying socket send operation. Always SocketError.Success is
        /// returned when the operation was scheduled (even in case of a closed socket by the final peer).</returns>
        public SocketError Write(byte[] buf, int iSize, object objUserData)
        {
            switch (protocol)
            {
                case AsyncProtocol.CynotorAsync:
                    return SendCynotorAsync(buf, iSize, objUserData);
                case AsyncProtocol.OldCynotorAsync:
                    return SendOldCynotorAsync(buf, iSize, objUserData);
                case AsyncProtocol.RawTcp:
                    return SendRawTcp(buf, iSize, objUserData);
                default:
                    return SocketError.ProtocolType;
            }
        }

        // A Raw Tcp does not envelop the data. Send function must be performed as quickly as possible with no memory cpoy
        // More in details this is because UDMA is not performed in overlapped io by the underlying protocol with larger
        // buffers (Overlapped buffers must be small). For this reason every call of the sndasync must manage its own
        // send information and not rely on a common function with variable buffer size like in all other protocol
        // we implement.
        private SocketError SendRawTcp(byte[] buf, int iSize, object objUserData)
        {
            SocketAsyncEventArgs e = sockArgPool.Get();
            if (e == null)
            {
                // An empty pool means no arg is free, and the send is refused rather than queued.
                // The caller sees IOPending and must retry on its own.
                return SocketError.IOPending;
            }
            
            // this is the first init of the send info class that info the callback to notify the user only is objUserData is valid
            if (e.UserToken == null)
            {
                e.UserToken = new SendInfo(objUserData);
                // A fresh arg is reset to Success so a synchronous completion does not report an
                // error left over from an earlier use.
                e.SocketError = SocketError.Success;
            }
            e.Completed += new EventHandler<SocketAsyncEventArgs>(Send_Completed);
            // Raw TCP adds no header, so a reused buffer only needs to hold the payload itself.
            // The bytes are always copied, so the caller may reuse its array once this returns.
            if (((SendInfo)e.UserToken).BufferSize < iSize)
            {
                byte[] bufSend = new byte[iSize];
                ((SendInfo)e.UserToken).SetUserInfo(objUserData, iSize);
                Buffer.BlockCopy(buf, 0, bufSend, 0, iSize);
                e.SetBuffer(bufSend, 0, iSize);
            }
            else
            {
                Buffer.BlockCopy(buf, 0, e.Buffer, 0, iSize);
                e.SetBuffer(0, iSize);
            }
            try
            {
                if (!socket.SendAsync(e))
                {
                    // When the send finishes synchronously, Completed is not raised, so the
                    // completion handler is called here. Without this call the arg would never go
                    // back to the pool.
                    Send_Completed(this, e);
                    return e.SocketError;
                }
            }
            catch (SocketException exe)
            {
                // An exception from SendAsync still runs the completion path, so the handler is
                // detached and the arg is released or disposed.
                Send_Completed(this, e);
                return exe.SocketErrorCode;
            }
            catch (Exception)
            {
                e.SocketError = SocketError.Shutdown;
                Send_Completed(this, e);
                return SocketError.Shutdown;
            }
            return SocketError.Success;
        }

        private SocketError SendCynotorAsync(byte[] buf, int iSize, object objUserData)
        {
            SocketAsyncEventArgs e = sockArgPool.Get();
            if (e == null)
            {
                return SocketError.IOPending;
            }
            // this is the first init of the send info class that info the callback to notify the user only is objUserData is valid
            if (e.UserToken == null)
            {
                e.UserToken = new SendInfo(objUserData);
                e.SocketError = SocketError.Success;
            }
            e.Completed += new EventHandler<SocketAsyncEventArgs>(Send_Completed);

            // A pooled arg keeps the buffer it last sent. It is reused only when that buffer
            // already holds payload plus the 5-byte header; otherwise a new array of exactly that
            // size is allocated and recorded in SendInfo.
            if (((SendInfo)e.UserToken).BufferSize < iSize + 5)
            {
                // The payload starts at offset 5 so the 4-byte length and the 1-byte type can be
                // written in front of it without shifting data.
                byte[] bufSend = new byte[iSize+5];
                ((SendInfo)e.UserToken).SetUserInfo(objUserData, iSize+5);
                Buffer.BlockCopy(buf, 0, bufSend, 5, iSize);
                e.SetBuffer(bufSend, 0, iSize + 5);
            }
            else
            {
                Buffer.BlockCopy(buf, 0, e.Buffer, 5, iSize);
                e.SetBuffer(0, iSize + 5);
            }
            // Byte 4 marks the frame as data. The watchdog frames reuse this byte with a zero
            // length field, so a payload frame must never carry those marker values here.
            e.Buffer[4] = (byte)3;
            // The length prefix counts only the payload, not the 5-byte header: a 10-byte payload
            // goes out as 15 bytes whose first four hold 0x0000000A in network byte order. The
            // header is written after the payload copy because the buffer may be swapped for a
            // larger one just above.
            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(iSize)), 0, e.Buffer, 0, 4);
            try
            {
                if (!socket.SendAsync(e))
                {
                    Send_Completed(this, e);
                    return e.SocketError;
                }
            }
            catch (SocketException exe)
            {
                Send_Completed(this, e);
                return exe.SocketErrorCode;
            }
            catch (Exception)
            {
                e.SocketError = SocketError.Shutdown;
                Send_Completed(this, e);
                return SocketError.Shutdown;
            }
            return SocketError.Success;
        }

        private SocketError SendOldCynotorAsync(byte[] buf, int iSize, object objUserData)
        {
            SocketAsyncEventArgs e = sockArgPool.Get();
            if (e == null)
            {
                return SocketError.IOPending;
            }
            // this is the first init of the send info class that info the callback to notify the user only is objUserData is valid
            if (e.UserToken == null)
            {
                e.UserToken = new SendInfo(objUserData);
                e.SocketError = SocketError.Success;
            }
            e.Completed += new EventHandler<SocketAsyncEventArgs>(Send_Completed);
            // Same reuse rule as the framed send, but with a 4-byte header, so the buffer must
            // hold payload plus 4.
            if (((SendInfo)e.UserToken).BufferSize < iSize + 4)
            {
                byte[] bufSend = new byte[iSize + 4];
                ((SendInfo)e.UserToken).SetUserInfo(objUserData, iSize + 4);
                Buffer.BlockCopy(buf, 0, bufSend, 4, iSize);
                e.SetBuffer(bufSend, 0, iSize + 4);
            }
            else
            {
                Buffer.BlockCopy(buf, 0, e.Buffer, 4, iSize);
                e.SetBuffer(0, iSize + 4);
            }
            // The older framing has no type byte: a 4-byte big-endian payload length, then the
            // payload. A 10-byte payload goes out as 14 bytes.
            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(iSize)), 0, e.Buffer, 0, 4);
            try
            {
                if (!socket.SendAsync(e))
                {
                    Send_Completed(this, e);
                    return e.SocketError;
                }
            }
            catch (SocketException exe)
            {
                Send_Completed(this, e);
                return exe.SocketErrorCode;
            }
            catch (Exception)
            {
                e.SocketError = SocketError.Shutdown;
                Send_Completed(this, e);
                return SocketError.Shutdown;
            }
            return SocketError.Success;
        }

        private void Send_Completed(object sender, SocketAsyncEventArgs e)
        {
            // The sender is notified only when user data was passed. Internal and plain writes
            // complete silently.
            if (e.UserToken != null && ((SendInfo)e.UserToken).NotifySender)
            {
                lock (_globalLock)
                {
                    if (SendCompleted != null)
                    {
                        CynotorAsyncEventArgs ev = new CynotorAsyncEventArgs(this);
                        ev.LastSocketError = e.SocketError;
                        ev.SetSendObjectParameter(((SendInfo)e.UserToken).usrSuppliedObject);
                        // The callback buffer drops the header of the protocol in use (5 bytes
                        // framed, 4 bytes old framing, none for raw TCP) and reports the
                        // transferred bytes minus that header.
                        int iHeader = protocol == AsyncProtocol.CynotorAsync ? 5 : (protocol == AsyncProtocol.OldCynotorAsync ? 4 : 0);
                        ev.SetBuffer(e.Buffer.Skip(iHeader).ToArray(), e.BytesTransferred - iHeader);
                        SendCompleted(this, ev);
                    }
                }
            }
            e.Completed -= new EventHandler<SocketAsyncEventArgs>(Send_Completed);
            ((SendInfo)e.UserToken).SetUserInfo(null,0);
            // Once the socket is down, pooled args are dropped rather than kept for reuse. That
            // stops later sends from picking up args bound to a dead socket.
            if (!socket.Connected)
            {
                e.UserToken = null;
                e.Dispose();
                sockArgPool.Clear();
            }
            else /* Release the arg after the overlapped IO is completed */
            {
                sockArgPool.Release(e);
            }
        }

        // This function serializes an object to a byte[] in memory. Notice this object must be serializable according
        // with the platform standards.
        private byte[] Serialize(object oToSerialize)
        {
            byte[] buffer;
            using (MemoryStream oMemStream = new MemoryStream())
            {
                BinaryFormatter serializer = new BinaryFormatter(); // When handling with another C# application the formatter is defined here in the library
                serializer.Serialize(oMemStream, oToSerialize);             // It is ok to use the generic object, all received bytes go into a buffer
                buffer = new byte[oMemStream.Length];
                oMemStream.Position = 0;
                // The whole stream is copied into an array that is exactly its length. The
                // serialized form is not cut short or padded.
                oMemStream.Read(buffer, 0, (Int32)oMemStream.Length);
            }
            return buffer;
        }

        #endregion

        #region Reading

        // This function is called by the proper constructor to start up the read operation. We have only one
        // read outstanding at time to prevent overlapped IO.
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal void Start()
        {
            receiveArgs = new SocketAsyncEventArgs();
            // All receives share the single rxBuf. Only one receive is outstanding at a time, and
            // the buffer is handed to the parser or to DataRead before the next receive reuses it.
            receiveArgs.SetBuffer(rxBuf, 0, receiveBufferSize);
            receiveArgs.Completed += new EventHandler<SocketAsyncEventArgs>(receiveArgs_Completed);
            StartRx(receiveArgs);
        }

        // Read on the socket
        private void StartRx(SocketAsyncEventArgs ev)
        {
            try
            {
                if (!socket.ReceiveAsync(ev))
                {
                    // A synchronous receive is handled inline. That handler posts the next receive
                    // itself, so a long run of synchronous completions makes the call stack grow.
                    receiveArgs_Completed(this, ev);
                    return;
                }
            }
            catch (Exception)
            {
                if (socket.Connected)
                {
                    socket.Shutdown(SocketShutdown.Both);
                    socket.Close();
                }
                if (protocol == AsyncProtocol.CynotorAsync)
                {
                    StopWatchdog();
                }
                if (Disconnected != null)
                {
                    CynotorAsyncEventArgs e = new CynotorAsyncEventArgs(this);
                    // TimedOut is reported when the watchdog caused the loss. Any other receive
                    // failure is reported as ProtocolType.
                    if (watchDog != null && watchDog.WatchdogHasFired)
                    {
                        e.LastSocketError = SocketError.TimedOut;
                    }
                    else
                    {
                        e.LastSocketError = SocketError.ProtocolType;
                    }
                    Disconnected(this, e);
                }
                sockArgPool.Clear();
                receiveArgs.Completed -= new EventHandler<SocketAsyncEventArgs>(receiveArgs_Completed);
                receiveArgs.Dispose();
                receiveArgs = null;
            }
        }

        // This is the completition function of a receive
        private void receiveArgs_Completed(object sender, SocketAsyncEventArgs e)
        {
            // Zero bytes means the peer closed its side or the receive failed, and the disconnect
            // path below runs.
            if (e.BytesTransferred > 0)
            {
                // The parser could find illegal bytes therefore disconnection the peer.
                switch (protocol)
                {
                    case AsyncProtocol.CynotorAsync:
                        // A parse failure drops the link only while the socket is still connected.
                        // Otherwise the code falls through and posts the next receive.
                        if (!parser.Parse(e.Buffer, e.BytesTransferred) && socket.Connected)
                        {
                            StopWatchdog();
                            socket.Shutdown(SocketShutdown.Both);
                            socket.Close();
                            receiveArgs.Completed -= new EventHandler<SocketAsyncEventArgs>(receiveArgs_Completed);
                            receiveArgs.Dispose();
                            receiveArgs = null;
                            parser.Completed -= new EventHandler<CynotorParseResultArgs>(parser_Completed);
                            parser = null;
                            if (Disconnected != null)
                            {
                                CynotorAsyncEventArgs ev = new CynotorAsyncEventArgs(this);
                                ev.LastSocketError = SocketError.ProtocolType;
                                Disconnected(this, ev);
                            }
                            sockArgPool.Clear();
                            return;
                        }
                        break;

                    case AsyncProtocol.OldCynotorAsync:
                        if (!oldparser.Parse(e.Buffer, e.BytesTransferred) && socket.Connected)
                        {
                            socket.Shutdown(SocketShutdown.Both);
                            socket.Close();
                            receiveArgs.Completed -= new EventHandler<SocketAsyncEventArgs>(receiveArgs_Completed);
                            receiveArgs.Dispose();
                            receiveArgs = null;
                            oldparser.Completed -= new EventHandler<CynotorParseResultArgs>(parser_Completed);
                            oldparser = null;

                            if (Disconnected != null)
                            {
                                CynotorAsyncEventArgs ev = new CynotorAsyncEventArgs(this);
                                ev.LastSocketError = SocketError.ProtocolType;
                                Disconnected(this, ev);
                            }
                            sockArgPool.Clear();
                            return;
                        }
                        break;

                    case AsyncProtocol.RawTcp:
                        lock (_globalLock)
                        {
                            if (DataRead != null)
                            {
                                CynotorAsyncEventArgs ev = new CynotorAsyncEventArgs(this);
                                ev.LastSocketError = SocketError.Success;
                                ev.SetBuffer(e.Buffer, e.BytesTransferred);
                                DataRead(this, ev);
                            }
                        }
                        break;
                }
                lock (_globalLock)
                {
                    // The next receive is posted under the global lock, so it is serialized with
                    // Dispose clearing the events.
                    StartRx(e);
                }
            }
            else
            {
                lock (_globalLock)
                {
                    if (Disconnected != null)
                    {
                        CynotorAsyncEventArgs ev = new CynotorAsyncEventArgs(this);
                        // The watchdog has already been stopped and set to null on some paths, so
                        // TimedOut is reported only while it still exists.
                        if (watchDog != null && watchDog.WatchdogHasFired)
                        {
                            ev.LastSocketError = SocketError.TimedOut;
                        }
                        else
                        {
                            ev.LastSocketError = e.SocketError;
                        }
                        Disconnected(this, ev);
                    }
                    try
                    {
                        if (socket.Connected)
                        {
                            socket.Shutdown(SocketShutdown.Both);
                        }
                        socket.Close();
                    }
                    catch (Exception)
                    { }
                }

                switch (protocol)
                {
                    case AsyncProtocol.CynotorAsync:
                        StopWatchdog();
                        parser.Completed -= new EventHandler<CynotorParseResultArgs>(parser_Completed);
                        break;
                    case AsyncProtocol.OldCynotorAsync:
                        oldparser.Completed -= new EventHandler<CynotorParseResultArgs>(parser_Completed);
                        break;
                }
                receiveArgs.Completed -= new EventHandler<SocketAsyncEventArgs>(receiveArgs_Completed);
                receiveArgs.Dispose();
                receiveArgs = null;
                sockArgPool.Clear();
            }
        }

        // This method is the first sample how you can operate with the messages received from the
        // underlying protocol and take action if necesary.
        private void parser_Completed(object sender, CynotorParseResultArgs e)
        {
            // All parser callbacks and watchdog traffic are serialized on this shared
            // synchronization object, so they run one at a time.
            lock (_globalLock)
            lock (cynotor.ng.synchronization)
            {
            Activity logActivity = Activity.General;
            switch (e.MessageType)
            {
                case EMessageType.WatchdogRequest:
                case EMessageType.WatchdogResponse:
                case EMessageType.DisableWatchdog:
                    logActivity = Activity.ConnectionWatchdog; break;
            }
            using(CLogTrace.FwFunctionEntry(logActivity))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(logActivity, "MessageType", e.MessageType);
                switch (e.MessageType)
                {
                    case EMessageType.Data:
                        lock (_globalLock)
                        {
                            if (DataRead != null)
                            {
                                CynotorAsyncEventArgs ev = new CynotorAsyncEventArgs(this);
                                ev.LastSocketError = SocketError.Success;
                                ev.SetBuffer(e.Buffer, e.Size);
                                DataRead(this, ev);
                            }
                        }
                        break;

                    // When using the Watchdog verify if we are performing a query or we should just reply from here
                    case EMessageType.WatchdogRequest:
                        SendLinkTestResponse();
                        break;

                    case EMessageType.WatchdogResponse:
                        if (watchDog != null)
                        {
                            watchDog.MarkLinkResponseReceived();
                        }
                        break;

                    case EMessageType.DisableWatchdog:
                        // The watchdog is stopped, not disposed. Its handlers stay attached until
                        // StopWatchdog.
                        watchDog.Stop();
                        break;
                    
                    // Although this shoud not happen as the parser will break and disconnect the peer
                    // we leave it here anyway.
                    default:
                        cynotor.ng.logtrace.FwTrace(Activity.General, "MessageType is not implemented and will be ignored");
                        break;
                }
            }
            }

        }

        private void PrepareWatchdogOperation(int iWatchdogTimeout)
        {
            watchDog = new Watchdog(iWatchdogTimeout, this);
            watchDog.WdAlarm += new EventHandler<EventArgs>(watchDog_WdAlarm);
            watchDog.WdSend += new EventHandler<EventArgs>(watchDog_WdSend);
            watchDog.Start();
            // The first link test goes out at once. Its reply must arrive before the first tick,
            // or the link is closed on that tick.
            SendLinkTest();
        }

        /// <summary>
        /// Sends a Watchdog synchronization packet, not user accessible
        /// </summary>
        private void SendLinkTest()
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.ConnectionWatchdog))
                {
                    try
                    {
                        if (!_bDisposed)
                        {
                            // A watchdog frame takes an arg from the same pool as user sends. When
                            // the pool is empty, Get returns null and the catch below swallows the
                            // failure, so the frame is skipped.
                            SocketAsyncEventArgs e = sockArgPool.Get();
                            e.Completed += new EventHandler<SocketAsyncEventArgs>(watchSendDogArg_Completed);
                            e.SetBuffer(watchDog.BufferWdLinkTestRequest, 0, watchDog.BufferWdLinkTestRequest.Length);
                            if (!socket.SendAsync(e))
                            {
                                watchSendDogArg_Completed(this, e);
                            }
                        }
                    }
                    catch (Exception)
                    { }
                }
            }
        }

        /// <summary>
        /// Sends a watchdog response if WDT has been enabled.
        /// </summary>
        private void SendLinkTestResponse()
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.ConnectionWatchdog))
                {
                    cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.ConnectionWatchdog, "Connection", this.GetHashCode());
                    try
                    {
                        if (!_bDisposed)
                        {
                            SocketAsyncEventArgs e = sockArgPool.Get();
                            e.Completed += new EventHandler<SocketAsyncEventArgs>(watchSendDogArg_Completed);
                            e.SetBuffer(watchDog.BufferWdLinkTestResponse, 0, watchDog.BufferWdLinkTestResponse.Length);
                            if (!socket.SendAsync(e))
                            {
                                watchSendDogArg_Completed(this, e);
                            }
                        }
                    }
                    catch (Exception)
                    { }
                }
            }
        }

        /// <summary>
        /// Notify the peer we are going to close the connection but nothing else should be shunt down.
        /// </summary>
        private void SendWatchdogDisableRequest()
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.General))
                {
                    try
                    {
                        if (!_bDisposed)
                        {
                            SocketAsyncEventArgs e = sockArgPool.Get();
                            e.Completed += new EventHandler<SocketAsyncEventArgs>(watchSendDogArg_Completed);
                            e.SetBuffer(watchDog.BufferWdDisable, 0, watchDog.BufferWdDisable.Length);
                            if (!socket.SendAsync(e))
                            {
                                watchSendDogArg_Completed(this, e);
                            }
                        }
                    }
                    catch (Exception)
                    { }
                }
            }
        }

        // Completition routine to Release the Wd Sent buffers
        private void watchSendDogArg_Completed(object sender, SocketAsyncEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                e.Completed -= new EventHandler<SocketAsyncEventArgs>(watchSendDogArg_Completed);
                // Watchdog args go back to the pool even when the socket is down, unlike user send
                // args.
                sockArgPool.Release(e);
            }
        }

        // Call back notifying the Watchdog is ready
        private void watchDog_WdSend(object sender, EventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.ConnectionWatchdog))
                {
                    cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.ConnectionWatchdog, "Connection", this.GetHashCode());
                    SendLinkTest();
                }
            }
        }

        // Call back notyfing the Watchdog has not received the responses so the connection is closed under the TCP stan
        // and no user will be notified of a disconnect.
        private void watchDog_WdAlarm(object sender, EventArgs e)
        {
            // The alarm closes the socket directly. Disconnected is raised later by the failing
            // receive, which then reports TimedOut.
            EndConnection();
        }
        
        private void StopWatchdog()
        {
            lock (_globalLock)
            {
                if (watchDog != null)
                {
                    // The handlers are detached before Dispose, so a tick already running cannot
                    // raise the alarm on a cleared connection.
                    watchDog.WdAlarm -= new EventHandler<EventArgs>(watchDog_WdAlarm);
                    watchDog.WdSend -= new EventHandler<EventArgs>(watchDog_WdSend);
                    watchDog.Dispose();
                    watchDog = null;
                }
            }
        }

        #endregion

        // This class is used to keep track about the state of the Watchdog check.
        internal class Watchdog : IDisposable
        {
            /// <summary>
            /// The default value, Sent, means the first tick raises the alarm unless a response has
            /// been marked acknowledged by then.
            /// </summary>
            private WdState wdState;
            private enum WdState { wdSent = 0, wdAcknowledged };
            private Timer _wdTimer;
            private bool _bWatchdogFired;
            public event EventHandler<EventArgs> WdAlarm;
            public event EventHandler<EventArgs> WdSend;
            private bool _bRunning;
            private bool _bDisposed;
            private int _iWatchdogTimeout;
            private byte[] _BufferWatchdogLinkTestRequest;
            private byte[] _BufferWatchdogLinkTestResponse;
            private byte[] _BufferWatchdogWatchdogDisable;
            private Object _ConnectionReference;


            public Watchdog(int iWatchdogTimeout, object ConnectionReference)
            {
                lock (cynotor.ng.synchronization)
                {
                    using (CLogTrace.FwFunctionEntry(Activity.ConnectionWatchdog))
                    {
                        _bRunning = false;
                        _bWatchdogFired = false;
                        _bDisposed = false;
                        _iWatchdogTimeout = iWatchdogTimeout;
                        _ConnectionReference = ConnectionReference;

                        // Array specified for the Protocol 0 Watchdog
                        // 0-0-0-0-1: REQUEST Link test
                        // 0-0-0-0-2: RESPONSE link test accepted
                        // 0-0-0-0-4: Disable watchdog
                        _BufferWatchdogLinkTestRequest = new byte[5];
                        _BufferWatchdogLinkTestRequest[0] = 0;
                        _BufferWatchdogLinkTestRequest[1] = 0;
                        _BufferWatchdogLinkTestRequest[2] = 0;
                        _BufferWatchdogLinkTestRequest[3] = 0;
                        _BufferWatchdogLinkTestRequest[4] = 1;

                        _BufferWatchdogLinkTestResponse = new byte[5];
                        _BufferWatchdogLinkTestResponse[0] = 0;
                        _BufferWatchdogLinkTestResponse[1] = 0;
                        _BufferWatchdogLinkTestResponse[2] = 0;
                        _BufferWatchdogLinkTestResponse[3] = 0;
                        _BufferWatchdogLinkTestResponse[4] = 2;

                        _BufferWatchdogWatchdogDisable = new byte[5];
                        _BufferWatchdogWatchdogDisable[0] = 0;
                        _BufferWatchdogWatchdogDisable[1] = 0;
                        _BufferWatchdogWatchdogDisable[2] = 0;
                        _BufferWatchdogWatchdogDisable[3] = 0;
                        _BufferWatchdogWatchdogDisable[4] = 4;

                        // A timeout of -1 creates no timer, so Start does nothing and the link is
                        // never tested for silence.
                        if (iWatchdogTimeout != -1)
                        {
                            // Elapsed fires on every period, and each tick moves the state one
                            // step. An unanswered request therefore closes the link after two
                            // periods: with 10000 ms the request goes out at 10 s and the alarm
                            // fires at 20 s if no response has arrived.
                            _wdTimer = new Timer((double)iWatchdogTimeout);
                            _wdTimer.Elapsed += new ElapsedEventHandler(wdTimer_Elapsed);
                        }
                    }
                }
            }

            ~Watchdog()
            {
                Dispose(false);
            }

            public void Dispose()
            {
                Dispose(true);
                // Take yourself off the Finalization queue
                // to prevent finalization code for this object
                // from executing a second time.
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool bDisposing)
            {
                // Check to see if Dispose has already been called.
                if (_bDisposed)
                {
                    return;
                }
                // Individually dispose object data members, we do not reference now external objects
                // so now disposing others objects is tryied.
                if (_wdTimer != null)
                {
                    _wdTimer.Enabled = false;
                    _wdTimer.Elapsed -= new ElapsedEventHandler(wdTimer_Elapsed);
                    _wdTimer.Close();
                    _wdTimer.Dispose();
                    _wdTimer = null;
                    _bRunning = false;
                }
                WdAlarm = null;
                WdSend = null;
                _bDisposed = true;
            }

            #region Properties

            public byte[] BufferWdLinkTestRequest
            {
                get { return _BufferWatchdogLinkTestRequest; }
            }

            public byte[] BufferWdLinkTestResponse
            {
                get { return _BufferWatchdogLinkTestResponse; }
            }

            public byte[] BufferWdDisable
            {
                get { return _BufferWatchdogWatchdogDisable; }
            }

            #endregion

            // Starts the watchdog timer.
            public void Start()
            {
                lock (cynotor.ng.synchronization)
                {
                    using (CLogTrace.FwFunctionEntry(Activity.ConnectionWatchdog))
                    {
                        if (!_bRunning && _wdTimer != null)
                        {
                            _wdTimer.Start();
                            _bRunning = true;
                        }
                    }
                }
            }

            // Stops the watchdog and also the timer with this object instance. No new watchdog will be instantiated
            public void Stop()
            {
                lock (cynotor.ng.synchronization)
                {
                    using (CLogTrace.FwFunctionEntry(Activity.ConnectionWatchdog))
                    {
                        if (_wdTimer != null)
                        {
                            _wdTimer.Enabled = false;
                            _wdTimer.Close();
                            _wdTimer.Dispose();
                            _wdTimer = null;
                            _bRunning = false;
                        }
                    }
                }
            }

            // Notifies the watchdog state has been updated. Messages could have been received anyway.
            public void MarkLinkResponseReceived()
            {
                lock (cynotor.ng.synchronization)
                {
                    using (CLogTrace.FwFunctionEntry(Activity.ConnectionWatchdog))
                    {
                        cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.ConnectionWatchdog, "Connection", this._ConnectionReference.GetHashCode());
                        wdState = WdState.wdAcknowledged;
                    }
                }
            }

            public bool WatchdogHasFired
            {
                get { return _bWatchdogFired; }
            }

            // Callback called at each Watchdog time/out expiration
            private void wdTimer_Elapsed(object sender, ElapsedEventArgs e)
            {
                lock (cynotor.ng.synchronization)
                {
                using (CLogTrace.FwFunctionEntry(Activity.ConnectionWatchdog))
                {
                    cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.ConnectionWatchdog, "wdState            ", this.wdState);
                    cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.ConnectionWatchdog, "Connection         ", this._ConnectionReference.GetHashCode());
                    cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.ConnectionWatchdog, "Expected fire time ", e.SignalTime.ToString() + "." + e.SignalTime.Millisecond);
                    switch (wdState)
                    {
                        // Send a watchdog request
                        case WdState.wdAcknowledged:
                            // The state is set to Sent before the request goes out. Only a
                            // response that arrives before the next tick resets it to Acknowledged
                            // and so keeps the link open.
                            wdState = WdState.wdSent;
                            // The sender must register the event (specifing the type of packet to be send on overlapped IO)
                            if (WdSend != null)
                            {
                                EventArgs ev = new EventArgs();
                                WdSend(this, ev);
                            }
                            break;

                        // Close the connection if the response has not arrived
                        case WdState.wdSent:
                            // This flag lets the disconnect path report TimedOut instead of the
                            // socket's own error once the peer has gone silent.
                            _bWatchdogFired = true;
                            if (WdAlarm != null)
                            {
                                EventArgs ev = new EventArgs();
                                WdAlarm(this, ev);
                            }
                            break;
                    }
                }
                }
            }
        }

        // This object instance is allocted so that the user knowns about the data and the offset to use when sending
        // data with his own protocol
        internal sealed class SendInfo
        {
            public SendInfo(object objUserData)
            {
                SetUserInfo(objUserData, 0);
            }

            public void SetUserInfo(object objUserData, int iBufferSizeAllocated)
            {
                // BufferSize is the capacity of the arg's own buffer, and the send paths compare
                // it with the frame size before reusing that buffer.
                iCurrentBufferSize = iBufferSizeAllocated;
                if (objUserData == null)
                {
                    usrObject = null;
                    // Without user data, bNotifyUser stays false and SendCompleted is never raised
                    // for this send.
                    bNotifyUser = false;
                }
                else
                {
                    usrObject = objUserData;
                    bNotifyUser = true;
                }
            }

            public bool NotifySender
            {
                get
                {
                    return bNotifyUser;
                }
            }

            public int BufferSize
            {
                get { return iCurrentBufferSize; }
                set { iCurrentBufferSize = value; }
            }

            public object usrSuppliedObject
            {
                get { return usrObject; }
            }

            private int iCurrentBufferSize;
            private object usrObject;
            private bool bNotifyUser;       // do not notify the user if the user did not specify and object in
                                            // the send operaiton
        }

    }
}
