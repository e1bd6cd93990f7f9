/*
 * Routes operations on a configured connection to the matching transport. Each method takes an
 * opaque reference, casts it to ConnectionInstance, and switches on its ConnectionClass to call
 * the TCP or SSL connection API with the wrapped SystemRefConnection. The references are wrappers
 * such as those ServerInstance builds when a client connects and hands to the consumer, so a
 * consumer can act on a connection without knowing its transport. For UDP most calls do nothing
 * and the endpoint queries return null, while RegistrationKey and Name need no dispatch because
 * they are stored on the wrapper itself.
 */
using System.Net;

using Cynotor.Ng.Connections.Configured.Connection;
using Cynotor.Ng.Connections.Configured.Connection.Private;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Configured.Connection.Private
{
    /// <summary>
    /// Holds no fields, so one object can serve every connection; the per-connection state lives in
    /// the ConnectionInstance passed to each call.
    /// </summary>
    internal class ConnectionImplementation : Connection
    {
        /// <summary>
        /// Shared instance; since the class has no state, callers need not create their own.
        /// </summary>
        public static readonly ConnectionImplementation Instance = new ConnectionImplementation();

        #region Connection Implementierung

        /// <summary>
        /// Sends the whole buffer over the connection's transport. The reference must be a
        /// ConnectionInstance: any other object makes the as-cast yield null, and reading
        /// ConnectionClass then throws NullReferenceException.
        /// </summary>
        public void Send(object systemReferenceConnection, byte[] data)
        {
            // The using block closes the trace scope when the method leaves, including by
            // exception.
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                ConnectionInstance connectionInstance = systemReferenceConnection as ConnectionInstance;

                // Any ConnectionClass value without a case here falls through the switch and
                // nothing is sent.
                switch (connectionInstance.ConnectionClass)
                {
                    case EConnectionClass.eTcp:
                        {
                            // SystemRefConnection is the transport's own handle, kept in the
                            // wrapper when the connection was created.
                            cynotor.ng.connections.tcp.connection.Send(connectionInstance.SystemRefConnection, data);
                        }
                        break;
                    // The UDP branch returns without an error, so a caller cannot tell from this
                    // method that nothing went out.
                    case EConnectionClass.eUdp:
                        {
                            // Es ist kein Send mit remote-Adressenangabe verfuegbar
                            // Es liegen keine remote-Adressendaten im data-Objekt vor
                            // Es koennen keine Telegramme ueber harte -> Serverseitig angelegte <- Verbindung
                            // versand werden.
                        }
                        break;

                    case EConnectionClass.eSsl:
                        {
                            cynotor.ng.connections.ssl.connection.Send(connectionInstance.SystemRefConnection, data);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Same dispatch as the whole-buffer Send, but only count bytes starting at offset are
        /// passed on; for example offset 4 and count 10 send data[4] through data[13]. This method
        /// does no range check of its own.
        /// </summary>
        public void Send(object systemReferenceConnection, byte[] data, int offset, int count)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                ConnectionInstance connectionInstance = systemReferenceConnection as ConnectionInstance;

                switch (connectionInstance.ConnectionClass)
                {
                    case EConnectionClass.eTcp:
                        {
                            cynotor.ng.connections.tcp.connection.Send(connectionInstance.SystemRefConnection, data, offset, count);
                        }
                        break;
                    case EConnectionClass.eUdp:
                        {
                            // Es ist kein Send mit remote-Adressenangabe verfuegbar
                            // Es liegen keine remote-Adressendaten im data-Objekt vor
                            // Es koennen keine Telegramme ueber harte -> Serverseitig angelegte <- Verbindung
                            // versand werden.
                        }
                        break;

                    case EConnectionClass.eSsl:
                        {
                            cynotor.ng.connections.ssl.connection.Send(connectionInstance.SystemRefConnection, data, offset, count);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Cancels the connection in its transport; the caller's reference stays set, so the ref
        /// overload is the one that also clears it.
        /// </summary>
        public void Cancel(object systemReferenceConnection)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                ConnectionInstance connectionInstance = systemReferenceConnection as ConnectionInstance;

                switch (connectionInstance.ConnectionClass)
                {
                    case EConnectionClass.eTcp:
                        {
                            cynotor.ng.connections.tcp.connection.Cancel(connectionInstance.SystemRefConnection);
                        }
                        break;
                    case EConnectionClass.eUdp:
                        {
                            // Es ist kein Cancel verfuegbar
                            // Cancel klappt nur bei Tcp und Ssl, weil sie den Verbindungsaufbau selber entgegennehmen und
                            // deshalb den Socket ablegen.
                            // Udp uebernimmt dies bei der ersten eingegangenen Nachricht.
                        }
                        break;

                    case EConnectionClass.eSsl:
                        {
                            cynotor.ng.connections.ssl.connection.Cancel(connectionInstance.SystemRefConnection);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Cancels through the non-ref overload, then sets the caller's variable to null. The
        /// clearing happens even for UDP, where nothing was cancelled.
        /// </summary>
        public void Cancel(ref object systemReferenceConnection)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                Cancel(systemReferenceConnection);

                systemReferenceConnection = null;
            }
        }

        /// <summary>
        /// Same dispatch as Cancel, but calls the transport's Stop instead.
        /// </summary>
        public void Stop(object systemReferenceConnection)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                ConnectionInstance connectionInstance = systemReferenceConnection as ConnectionInstance;

                switch (connectionInstance.ConnectionClass)
                {
                    case EConnectionClass.eTcp:
                        {
                            cynotor.ng.connections.tcp.connection.Stop(connectionInstance.SystemRefConnection);
                        }
                        break;
                    case EConnectionClass.eUdp:
                        {
                            // Es ist kein Stop verfuegbar
                            // Stop klappt nur bei Tcp und Ssl, weil sie den Verbindungsaufbau selber entgegennehmen und
                            // deshalb den Socket ablegen.
                            // Udp uebernimmt dies bei der ersten eingegangenen Nachricht.
                        }
                        break;

                    case EConnectionClass.eSsl:
                        {
                            cynotor.ng.connections.ssl.connection.Stop(connectionInstance.SystemRefConnection);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Like Cancel(ref): stop first, then null the caller's variable, also for UDP.
        /// </summary>
        public void Stop(ref object systemReferenceConnection)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                Stop(systemReferenceConnection);

                systemReferenceConnection = null;
            }
        }

        /// <summary>
        /// Turns off the transport's watchdog for this connection. Unlike Send, Cancel and Stop
        /// there is no eUdp case, so UDP references fall through the switch and nothing happens.
        /// </summary>
        public void DisableWatchdog(object systemReferenceConnection)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                ConnectionInstance connectionInstance = systemReferenceConnection as ConnectionInstance;

                switch (connectionInstance.ConnectionClass)
                {
                    case EConnectionClass.eTcp:
                        {
                            cynotor.ng.connections.tcp.connection.DisableWatchdog(connectionInstance.SystemRefConnection);
                        }
                        break;

                    case EConnectionClass.eSsl:
                        {
                            cynotor.ng.connections.ssl.connection.DisableWatchdog(connectionInstance.SystemRefConnection);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Replaces the callback interface the transport uses for this connection with interFace;
        /// UDP and any other class without a case are ignored.
        /// </summary>
        public void SetInterface(object systemReferenceConnection, IConnection interFace)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                ConnectionInstance connectionInstance = systemReferenceConnection as ConnectionInstance;

                switch (connectionInstance.ConnectionClass)
                {
                    case EConnectionClass.eTcp:
                        {
                            cynotor.ng.connections.tcp.connection.SetInterface(connectionInstance.SystemRefConnection, interFace);
                        }
                        break;

                    case EConnectionClass.eSsl:
                        {
                            cynotor.ng.connections.ssl.connection.SetInterface(connectionInstance.SystemRefConnection, interFace);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the transport's text form of the remote endpoint. For UDP or any class without a
        /// case the switch is left and the method returns null, so callers must check for null.
        /// </summary>
        public string RemoteEndPoint(object systemReferenceConnection)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                ConnectionInstance connectionInstance = systemReferenceConnection as ConnectionInstance;

                switch (connectionInstance.ConnectionClass)
                {
                    case EConnectionClass.eTcp:
                        {
                            return cynotor.ng.connections.tcp.connection.RemoteEndPoint(connectionInstance.SystemRefConnection);
                        }

                    case EConnectionClass.eSsl:
                        {
                            return cynotor.ng.connections.ssl.connection.RemoteEndPoint(connectionInstance.SystemRefConnection);
                        }
                }

                return null;
            }
        }

        /// <summary>
        /// Same dispatch as RemoteEndPoint but returns the endpoint as an IPEndPoint, again null
        /// for UDP.
        /// </summary>
        public IPEndPoint RemoteEndPointIP(object systemReferenceConnection)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                ConnectionInstance connectionInstance = systemReferenceConnection as ConnectionInstance;

                switch (connectionInstance.ConnectionClass)
                {
                    case EConnectionClass.eTcp:
                        {
                            return cynotor.ng.connections.tcp.connection.RemoteEndPointIP(connectionInstance.SystemRefConnection);
                        }

                    case EConnectionClass.eSsl:
                        {
                            return cynotor.ng.connections.ssl.connection.RemoteEndPointIP(connectionInstance.SystemRefConnection);
                        }
                }

                return null;
            }
        }

        /// <summary>
        /// Local endpoint as an IPEndPoint, taken from the TCP or SSL layer; null for UDP and other
        /// classes.
        /// </summary>
        public IPEndPoint LocalEndPointIP(object systemReferenceConnection)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                ConnectionInstance connectionInstance = systemReferenceConnection as ConnectionInstance;

                switch (connectionInstance.ConnectionClass)
                {
                    case EConnectionClass.eTcp:
                        {
                            return cynotor.ng.connections.tcp.connection.LocalEndPointIP(connectionInstance.SystemRefConnection);
                        }

                    case EConnectionClass.eSsl:
                        {
                            return cynotor.ng.connections.ssl.connection.LocalEndPointIP(connectionInstance.SystemRefConnection);
                        }
                }

                return null;
            }
        }

        /// <summary>
        /// Read straight from the wrapper, so it works for every connection class including UDP;
        /// for wrappers built by ServerInstance it is the server binding's RegistrationKey.
        /// </summary>
        public string RegistrationKey(object systemReferenceConnection)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                ConnectionInstance connectionInstance = systemReferenceConnection as ConnectionInstance;

                return connectionInstance.RegistrationKey;
            }
        }

        /// <summary>
        /// Also read from the wrapper without dispatch; ServerInstance fills it with the binding's
        /// Name.
        /// </summary>
        public string Name(object systemReferenceConnection)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                ConnectionInstance connectionInstance = systemReferenceConnection as ConnectionInstance;

                return connectionInstance.Name;
            }
        }

        #endregion
    }
}
