using System;
using System.Net.Sockets;
using System.Net;
using System.Collections.Generic;
using System.ComponentModel;


namespace Cynotor.Sockets
{
    /// <summary>
    /// Event data for a listen result on localEndpoint. RestartRequest is the only value a handler
    /// can change, and it starts false.
    /// </summary>
    public class CynotorAsyncListenArgs : EventArgs
    {
        private IPEndPoint localEndpoint;
        private System.Net.Sockets.SocketError sockError;
        private bool bRestart = false;

        public CynotorAsyncListenArgs(IPEndPoint localEndpoint, System.Net.Sockets.SocketError sockError)
        {
            this.localEndpoint = localEndpoint;
            this.sockError = sockError;
        }

        private IPEndPoint localEndPoint
        {
            get
            {
                return this.localEndpoint;
            }
        }

        public System.Net.Sockets.SocketError SocketError
        {
            get
            {
                return this.sockError;
            }
        }

        public bool RestartRequest
        {
            get
            {
                return this.bRestart;
            }
            set
            {
                this.bRestart = value;
            }
        }

    }



    public class CynotorAsyncEventArgs : EventArgs
    {
        private byte[] data;
        private int dataLength;
        private bool connected;
        private CynotorAsyncConnection connection;
        private SocketError socketError;
        private object usrSendObject;
        private object usrConnectObject;
        
        /// <summary>
        /// Precondition: connection is not null, since its yourReference is read in this
        /// constructor.
        /// </summary>
        public CynotorAsyncEventArgs(CynotorAsyncConnection connection)
        {
            this.connection = connection;
            this.connected = (connection != null);
            this.dataLength = 0;
            this.usrSendObject = null;
            // Copied once here. Later changes to yourReference on the connection are not seen
            // through UserConnectObject.
            this.usrConnectObject = connection.yourReference;
        }

        public CynotorAsyncConnection UsedConnection
        {
            get
            {
                return this.connection;
            }
        }

        /// <summary>
        /// Null until SetBuffer is called. Only the first BytesReceived bytes are the transferred
        /// data.
        /// </summary>
        public byte[] Buffer
        {
            get
            {
                return this.data;
            }
        }

        /// <summary>
        /// Gets the number of bytes transferred in the buffer.
        /// </summary>
        /// <value>
        /// The number of bytes transferred.
        /// </value>
        public int BytesReceived
        {
            get
            {
                return this.dataLength;
            }
        }

        /// <summary>
        /// Gets a value indicating whether client is connected
        /// </summary>
        public bool Connected
        {
            get
            {
                // Reads the connection's state at the time of the call, not its state when the
                // event data was created.
                return this.connection.Connected;
            }
        }

        /// <summary>
        /// Get or set the last async operation error
        /// </summary>
        public SocketError LastSocketError
        {
            get
            {
                return this.socketError;
            }
            set
            {
                this.socketError = value;
            }
        }

        /// <summary>
        /// Hidden from IntelliSense only, so outside code can still call it. The array is stored
        /// rather than copied, and size is not checked against its length.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetBuffer(byte[] buffer, int size)
        {
            this.data = buffer;
            this.dataLength = size;
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetSendObjectParameter(object SendObject)
        {
            this.usrSendObject = SendObject;
        }

        public object UserSendObject
        {
            get
            {
                return this.usrSendObject;
            }
        }

        public object UserConnectObject
        {
            get
            {
                return this.usrConnectObject;
            }
        }

    }

    /// <summary>
    /// This class is responsible to keep a pool of SocketAsyncEventArgs objects.
    /// </summary>
    /// <remarks>Thread Safety: The type implements all members and all instances of the type as thread-safe</remarks>
    internal sealed class SocketEventArgPool : IDisposable
    {
        private int _MaxBurst;
        private Stack<SocketAsyncEventArgs> _pool;
        private bool _bDisposed;


        /// <summary>
        /// Constructor
        /// </summary>
        public SocketEventArgPool()
        {
            // At most 50 idle objects are kept. Get creates a new object when the pool is empty,
            // so this does not limit how many objects are in use.
            _MaxBurst = 50;
            _pool = new Stack<SocketAsyncEventArgs>(_MaxBurst);
            _bDisposed = false;
        }


        /// <summary>
        /// Destructor
        /// </summary>
        ~SocketEventArgPool()
        {
            Dispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both the Dispose path and the finalizer path clear the pool. A second call does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_bDisposed == true)
                return;	// already disposed

            // clear the pool
            this.Clear();

            // set the flag that the object is disposed
            _bDisposed = true;
        }
        #endregion

        /// <summary>
        /// Return a SocketAsyncEventArgs object from pool
        /// </summary>
        /// <returns>SocketAsyncEventArgs object ready for usage</returns>
        public SocketAsyncEventArgs Get()
        {
            lock (_pool)
            {
                // if we have extra objects then return one, otherwise create new one
                if (_pool.Count == 0)
                {
                    return new SocketAsyncEventArgs();
                }

                // A pooled object comes back with the UserToken, buffer and Completed handlers its
                // last user left on it.
                return (SocketAsyncEventArgs)_pool.Pop();
            }
        }

        /// <summary>
        /// Release SocketAsyncEventArgs object to pool
        /// </summary>
        /// <param name="e">SocketAsyncEventArgs object</param>
        public void Release(SocketAsyncEventArgs e)
        {
            lock (_pool)
            {
                // limit the maximum poolsize based on MaxBurst. This is done to prevent memory leaks
                if (_pool.Count >= _MaxBurst)
                {
                    e.UserToken = null;
                    e.Dispose();
                    return;
                }

                _pool.Push(e);
            }
        }

        /// <summary>
        /// The number of SocketAsyncEventArgs objects in the pool/free list
        /// </summary>
        public int Count
        {
            get 
            {
                lock (_pool)
                {
                    return (_pool.Count);
                }
            }
        }

        /// <summary>
        /// Clear the SocketAsyncEventArgs pool
        /// </summary>
        public void Clear()
        {
            lock (_pool)
            {
                foreach (SocketAsyncEventArgs p in _pool)
                {
                    p.UserToken = null;
                    p.Dispose();
                }

                _pool.Clear();
                // With the limit at 0, every later Release disposes its object, so after Clear or
                // Dispose the pool never holds objects again. Get keeps working by creating new
                // ones.
                _MaxBurst = 0;
            }
        }
    }
}
