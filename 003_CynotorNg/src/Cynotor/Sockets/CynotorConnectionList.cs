using System;
using System.Collections.Generic;

namespace Cynotor.Sockets
{
    /// <summary>
    /// List container for asynchsock connections. This list is used internally to
    /// track client connections, in case the application wants to forcefully close 
    /// all connections without using client notify timers defined in the CynotorAsyncProtocol
    /// </summary>
    internal sealed class CynotorConnectionList : IDisposable
    {
        // list reference holder
        private List<CynotorAsyncConnection> _list;

        // indicates if disposing or clearing
        private Boolean _bClearing;
        /// <summary>
        /// Set once by Dispose and never cleared; adds and removes are ignored from then on.
        /// </summary>
        private Boolean _bDisposed;

        // synchronization 
        private Object _globalLock;

        /// <summary>
        /// Constructor, creates the initial list
        /// </summary>
        public CynotorConnectionList(Object globalLock)
        {
            // Initial capacity only; the list grows as connections are added.
            _list = new List<CynotorAsyncConnection>(10);
            _bClearing = false;
            _bDisposed = false;
            _globalLock = globalLock;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~CynotorConnectionList()
        {
            Dispose(false);
        }

        /// <summary>
        /// Adds a new connection to the list if the list is neither clearing or disposing
        /// </summary>
        /// <param name="connection"> AsyncConnect reference to keep track of</param>
        public void AddConnection(CynotorAsyncConnection connection)
        {
            lock(_globalLock)
            {
                // A connection added after dispose is silently not tracked.
                if ((_bClearing == false) && (_bDisposed == false))
                {
                    //add to the connection list
                    _list.Add(connection);
                }
            }
        }

        /// <summary>
        /// Removes a connection from the list as soon as it is closed
        /// </summary>
        /// <param name="connection">asyncConnect connections</param>
        /// <returns> Returns true if this was the last connection</returns>
        public Boolean RemoveConnection(CynotorAsyncConnection connection)
        {
            lock (_globalLock)
            {
                if ((_bClearing == false) && (_bDisposed == false))
                {
                    //remove Connection from the connection list
                    _list.Remove(connection);
                }

                // Reports emptiness after the call, so it is true even when nothing was removed or
                // the list is already disposed.
                return _list.Count == 0;
            }
        }

        /// <summary>
        /// Calls EndConnection on every connection in the list
        /// </summary>
        public void EndAllConnections()
        {
            lock (_globalLock)
            {
                // Runs with the global lock held, so handlers raised synchronously by
                // EndConnection also run under it.
                foreach (CynotorAsyncConnection conn in _list)
	            {
		            conn.EndConnection();
	            }
            }
        }

        /// <summary>
        /// Calls CloseConnection on every connection in the list
        /// </summary>
        public void CloseAllConnections()
        {
            lock (_globalLock)
            {
                foreach (CynotorAsyncConnection conn in _list)
                {
                    conn.CloseConnection();
                }
            }
        }
		
		/// <summary>
		/// Returns a count of all current Connections
		/// </summary>
		public Int32 Count {
			get {
				lock (_globalLock)
				{
					return _list.Count;
				}
			}
		}
		
		
        /// <summary>
        /// Public dispose handler used in finally statements
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // remove this object from C#'s internal gc queue
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Warning, may be called from finalizer thread where NO managed objects can be accessed
        /// all items on the connection lists are disposed, and the class sets the bDispose flag
        /// to true, to avoid further mods to the connection list.
        /// </summary>
        private void Dispose(Boolean bIsDisposing)
        {
            // The flag is set before the lock is taken; the body runs once whichever path calls
            // first.
            if (_bDisposed==false)
            {
                _bDisposed = true;

                lock (_globalLock)
                {
                    foreach (CynotorAsyncConnection conn in _list)
                    {
                        conn.Dispose();
                    }
                    
                    _list.Clear();
                    // Releases the backing array once the list is empty.
                    _list.TrimExcess();

                    // should remain true after the lock release from here out,
                    // to avoid any one trying to clear the lists past this point

                }

            }
        }
    }
}
