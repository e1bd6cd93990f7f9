/*
 * Keeps one shared instance that holds a TCP client connection to a trace host and writes text
 * lines to it. Start cancels any pending client and connection, then begins a new client attempt;
 * IClient.Success stores the connection and raises StateChange with true, while IClient.Failed and
 * IConnection.Stopped arm a 1000 timer whose expiry starts the client again. That retry loop
 * repeats until Stop cancels the client, the connection and the timer. Send writes each line only
 * while a connection is held and drops it otherwise.
 */
using System;
using Cynotor.Ng.Connections;
using Cynotor.Ng.Connections.Tcp;

using Cynotor.Ng.TimersV2;

namespace Cynotor.Ng.LogTrace
{
    public class NetworkTrace : ITimers, IClient, IConnection
    {
        private object _SystemReferenceTimer;
        private object _SystemReferenceClient;
        private object _SystemReferenceConnection;
        private string _host;
        private int _port;

        /// <summary>
        /// Created at type initialisation; every static member works through this single instance.
        /// </summary>
        private static NetworkTrace _instance = new NetworkTrace();
        static public event EventHandler<StateChangeEventArgs> StateChange;
        public class StateChangeEventArgs : EventArgs
        {
            public Boolean Connected { get; set; }
        }

        public static bool Connected
        {
            get
            {
                // Only a connection reference counts, so a client attempt still in progress reads
                // as not connected.
                return Instance._SystemReferenceConnection != null;
            }
        }

        public static void Start(string host, int port)
        {
            Instance._Start(host, port);
        }

        public static void Stop()
        {
            Instance._Stop();
        }

        public static void SendStoredTraceFile()
        {
            // Tracing stays switched off for the whole transfer; the disabler's shared count keeps
            // the nested disablers in Send from switching it back on early.
            using (var TraceDisabler = new TraceDisabler())
            {
                // FileMode.Open requires the application's ".trc" file to already exist in
                // isolated storage.
                System.IO.IsolatedStorage.IsolatedStorageFileStream ff = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication().OpenFile(cynotor.ng.ApplicationName + ".trc", System.IO.FileMode.Open);
                Instance.Send("******************************************");
                // Reports the file length in bytes, not a line count.
                Instance.Send("* sending {0} bytes", ff.Length);
                System.IO.StreamReader ll = new System.IO.StreamReader(ff);
                string line;
                while ((line = ll.ReadLine()) != null)
                {
                    Instance.Send(line);
                }
                ll.Close();
                Instance.Send("##########################################");
            }
        }

        internal static NetworkTrace Instance
        {
            get
            {
                return _instance;
            }
        }

        internal NetworkTrace()
        {
        }

        private void _Start(string host, int port)
        {
            System.Net.IPAddress address;
            // Only a literal IP address is accepted; anything else leaves the old host, port and
            // connection untouched.
            if (System.Net.IPAddress.TryParse(host, out address))
            {
                _host = host;
                _port = port;

                // Restart client ..
                if (_SystemReferenceClient != null)
                {
                    cynotor.ng.connections.tcp.client.Cancel(_SystemReferenceClient);
                    _SystemReferenceClient = null;
                }
                // ..and connection
                if (_SystemReferenceConnection != null)
                {
                    cynotor.ng.connections.tcp.connection.Cancel(_SystemReferenceConnection);
                    _SystemReferenceConnection = null;
                }
                StartConnection();
            }
        }

        private void StartConnection()
        {
            // Passes this object as the IClient, so the outcome comes back through Success or
            // Failed; the reference string identifies the client.
            cynotor.ng.connections.tcp.client.Start(this, null, out _SystemReferenceClient, _host, _port, DataProtocol.Cynotor, "NetworkTrace");
        }

        private void _Stop()
        {
            // Stop Client
            if (_SystemReferenceClient != null)
            {
                cynotor.ng.connections.tcp.client.Cancel(_SystemReferenceClient);
                _SystemReferenceClient = null;
            }
            if (_SystemReferenceConnection != null)
            {
                cynotor.ng.connections.tcp.connection.Cancel(_SystemReferenceConnection);
                _SystemReferenceConnection = null;
            }
            if (_SystemReferenceTimer != null)
            {
                // Cancelling a pending retry keeps Expired from restarting the client after Stop.
                cynotor.ng.timersv2.Cancel(_SystemReferenceTimer);
                _SystemReferenceTimer = null;
            }
            if (StateChange != null)
            {
                // Raised even when no connection was held.
                StateChange(this, new StateChangeEventArgs { Connected = false });
            }
        }

        internal void Send(string TheString)
        {
            // The lock keeps concurrent senders from interleaving their lines.
            lock (cynotor.ng.synchronization)
            {
                using (var TraceDisabler = new TraceDisabler())
                {
                    if (_SystemReferenceConnection != null)
                    {
                        // Each line is sent as UTF-8 with CRLF appended.
                        cynotor.ng.connections.tcp.connection.Send(_SystemReferenceConnection, System.Text.Encoding.UTF8.GetBytes(TheString + "\r\n"));
                    }
                }
            }
        }

        internal void Send(string format, params object[] Args)
        {
            // For example, "* sending {0} bytes" with 2048 is sent as "* sending 2048 bytes".
            Send(String.Format(format, Args));
        }

        #region ITimers interface method implementations
        void ITimers.Expired(object SystemReference, object ClientReference)
        {
            // The timer has already fired, so its reference is cleared before a new attempt
            // starts.
            _SystemReferenceTimer = null;
            StartConnection();
        }
        #endregion
        #region IClient interface method implementations
        void IClient.Success(object systemReferenceClient, object clientReferenceClient, object systemReferenceConnection, out IConnection interfaceConnection, ref object clientReferenceConnection)
        {
            _SystemReferenceClient = null;
            // Storing this reference is what makes Connected true and lets Send write.
            _SystemReferenceConnection = systemReferenceConnection;
            // Returning this routes the connection's Data and Stopped callbacks back to this
            // object.
            interfaceConnection = this;
            clientReferenceConnection = "NetworkTrace";
            if (StateChange != null)
            {
                StateChange(this, new StateChangeEventArgs { Connected = true });
            }
        }

        void IClient.Failed(object systemReferenceClient, object clientReferenceSender, string description)
        {
            _SystemReferenceClient = null;
            // A failed attempt is retried when the timer expires.
            cynotor.ng.timersv2.Start(1000, this, null, out _SystemReferenceTimer);
        }
        #endregion

        #region IConnection interface implementation
        /// <summary>
        /// Incoming data is ignored.
        /// </summary>
        void IConnection.Data(object systemReference, object ClientReference, byte[] Data, int Offset, int Count)
        {
        }

        /// <summary>
        /// Any stop, abnormal or not, clears both references, reports Connected false and schedules
        /// a reconnect.
        /// </summary>
        void IConnection.Stopped(object systemReference, object ClientReference, bool bAbnormal, string abnormalReason)
        {
            _SystemReferenceClient = null;
            _SystemReferenceConnection = null;
            if (StateChange != null)
            {
                StateChange(this, new StateChangeEventArgs { Connected = false });
            }
            cynotor.ng.timersv2.Start(1000, this, null, out _SystemReferenceTimer);
        }
        #endregion
    }
}
