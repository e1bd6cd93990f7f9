/*
 * Keeps one configured outgoing TCP or SSL connection going, and reconnects after 10 seconds when
 * an attempt fails or a live connection stops. Start stores the binding, creates a statistics
 * record for the chosen transport and calls PrivateStart, which asks the tcp or ssl client module
 * to connect. On Success, the new system connection is wrapped in a configured ConnectionInstance
 * and handed to IConfigured.Connected, and this instance puts itself in as the transport's
 * IConnection so that Data and Stopped are looked up in _ClientConnections and forwarded with the
 * wrapper. Failed and an uncancelled IConnectionStopped.Stopped start a timer whose Expired calls
 * PrivateStart again. Cancel sets _IsCancelled and releases the pending attempt, the timer and the
 * live connection.
 */
using System;
using System.Collections.Generic;
using Cynotor.Ng.Connections.Configured.Connection.Private;
using Cynotor.Ng.Connections.Private;
using Cynotor.Ng.Connections.Ssl;
using Cynotor.Ng.Connections.Ssl.Private;
using Cynotor.Ng.Connections.Tcp.Private;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.TimersV2;

//============================================ Cynotor.Ng.Connections.Configured.Private Begin =======================================
namespace Cynotor.Ng.Connections.Configured.Private
{/// <summary>
    /// Instance of a connection to be established
    /// </summary>
    internal class ClientInstance : ITimers, Cynotor.Ng.Connections.Tcp.IClient, Cynotor.Ng.Connections.Ssl.IClient, IConnection, IConnectionStopped
    {
        #region Member data
        /// <summary>
        /// Set by Start and set to null at the end of Cancel; IConnection.Stopped checks it for
        /// null because a stop can arrive after Cancel.
        /// </summary>
        private ClientBinding _ClientBinding;
        /// <summary>
        /// Reference from Start, passed back to IConfigured.Connected on every successful connect.
        /// </summary>
        private object _ClientReference;
        private IConfigured _ItfConfigured;
        /// <summary>
        /// Handle of a connect attempt in progress, written by the client Start call and set to
        /// null in Success and Failed, so Cancel only cancels an attempt that is still pending.
        /// </summary>
        private Object _ConfiguredReference;
        /// <summary>
        /// Handle of the latest live system connection; Cancel stops it.
        /// </summary>
        private Object _ConnectionReference;
        /// <summary>
        /// Handle of the pending 10-second retry timer; Expired sets it to null before
        /// reconnecting.
        /// </summary>
        private Object _TimerReference;
        /// <summary>
        /// Set by Cancel so that IConnectionStopped.Stopped no longer registers statistics, reports
        /// a disconnect or schedules a reconnect.
        /// </summary>
        private bool _IsCancelled;
        /// <summary>
        /// Maps each system connection handle to the upstream IConnection and the configured
        /// wrapper; it is created on the first Success and stays null until then.
        /// </summary>
        Dictionary<Object, InterfaceAdmin> _ClientConnections;
        private Cynotor.Ng.Connections.Tcp.StatisticsRecord _TcpStatistics;
        private Cynotor.Ng.Connections.Ssl.StatisticsRecord _SslStatistics;

        /// <summary>
        /// Pairs the IConnection returned by IConfigured.Connected with the wrapper that was passed
        /// to it, so forwarded calls carry the wrapper instead of the system handle.
        /// </summary>
        private class InterfaceAdmin
        {
            public IConnection ItfConnection;
            public Cynotor.Ng.Connections.Configured.Connection.Private.ConnectionInstance ConnectionInstance;
        }
        #endregion

        /// <summary>
        /// Start creates only one of the two records, chosen by UseSsl, and the other stays null;
        /// for a disabled binding both stay null.
        /// </summary>
        public Cynotor.Ng.Connections.Tcp.StatisticsRecord TcpStatistics
        {
            get
            {
                return _TcpStatistics;
            }
        }

        public Cynotor.Ng.Connections.Ssl.StatisticsRecord SslStatistics
        {
            get
            {
                return _SslStatistics;
            }
        }

        /// <summary>
        /// A disabled binding still stores the three references, but no statistics are created and
        /// no connection is started.
        /// </summary>
        public void Start(IConfigured interfaceConfigured, Object clientReference, ClientBinding clientBinding)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                _ClientBinding = clientBinding;
                _ClientReference = clientReference;
                _ItfConfigured = interfaceConfigured;

                _IsCancelled = false;

                if (!clientBinding.Disabled)
                {
                    if (_ClientBinding.UseSsl)
                    {
                        _SslStatistics = new Cynotor.Ng.Connections.Ssl.StatisticsRecord();
                        _SslStatistics.UtcCreateTime = DateTime.UtcNow;
                        _SslStatistics.CertificateName = string.IsNullOrEmpty(_ClientBinding.sslClientCertificate) ? "<no certificate>" : _ClientBinding.sslClientCertificate;
                        _SslStatistics.SourceEP = "---";
                        _SslStatistics.TargetEP = _ClientBinding.EndpointAddress + ":" + _ClientBinding.Port.ToString();
                        _SslStatistics.BytesTX = 0;
                        _SslStatistics.BytesRX = 0;
                        _SslStatistics.DisplayName = _ClientBinding.Name;

                        // Registration with the statistics module follows the connection state:
                        // Success unregisters, while Failed and both Stopped handlers register
                        // again.
                        Cynotor.Ng.Connections.Ssl.Private.Statistics.Instance.RegisterConfiguredConnection(this);
                    }
                    else
                    {
                        _TcpStatistics = new Cynotor.Ng.Connections.Tcp.StatisticsRecord();
                        _TcpStatistics.UtcCreateTime = DateTime.UtcNow;
                        _TcpStatistics.SourceEP = "---";
                        _TcpStatistics.TargetEP = _ClientBinding.EndpointAddress + ":" + _ClientBinding.Port.ToString();
                        _TcpStatistics.BytesTX = 0;
                        _TcpStatistics.BytesRX = 0;
                        _TcpStatistics.DisplayName = _ClientBinding.Name;

                        Cynotor.Ng.Connections.Tcp.Private.Statistics.Instance.RegisterConfiguredConnection(this);
                    }

                    PrivateStart();
                }
            }
        }

        public void Cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                // The flag is set first, so any IConnectionStopped.Stopped that arrives while the
                // handles below are released skips the reconnect.
                _IsCancelled = true;

                FcrReport.ReportClientConnected(_ClientBinding.RegistrationKey, _ClientBinding.Name, _ClientBinding.EndpointAddress, _ClientBinding.Port);

                // Mirrors Start, which registered statistics only for enabled bindings.
                if (!_ClientBinding.Disabled)
                {
                    if (_ClientBinding.UseSsl)
                    {
                        Cynotor.Ng.Connections.Ssl.Private.Statistics.Instance.UnregisterConfiguredConnection(this);
                    }
                    else
                    {
                        Cynotor.Ng.Connections.Tcp.Private.Statistics.Instance.UnregisterConfiguredConnection(this);
                    }
                }

                // Each handle is released through the tcp or ssl module that produced it, chosen
                // by the same UseSsl flag that PrivateStart used.
                if (_ConfiguredReference != null)
                {
                    if (_ClientBinding.UseSsl)
                    {
                        cynotor.ng.connections.ssl.client.Cancel(ref _ConfiguredReference);
                    }
                    else
                    {
                        cynotor.ng.connections.tcp.client.Cancel(ref _ConfiguredReference);
                    }
                }

                if (_TimerReference != null)
                {
                    cynotor.ng.timersv2.Cancel(ref _TimerReference);
                }

                if (_ConnectionReference != null)
                {
                    // Stop client connection
                    if (_ClientBinding.UseSsl)
                    {
                        cynotor.ng.connections.ssl.connection.Stop(ref _ConnectionReference);
                    }
                    else
                    {
                        cynotor.ng.connections.tcp.connection.Stop(ref _ConnectionReference);
                    }
                }

                // After this, IConnection.Stopped sees a null binding and does not register
                // statistics again.
                _ClientBinding = null;
            }
        }

        #region Private Methods
        //------------------------------------ Private Methods Begin -------------------------------------
        private void PrivateStart()
        {
            // Shared by Start and the retry timer. UtcCreateTime is reset on each call so the
            // statistics show when the latest attempt began, and the attempt handle is stored in
            // _ConfiguredReference for Cancel.
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                if (_ClientBinding.UseSsl)
                {
                    _SslStatistics.UtcCreateTime = DateTime.UtcNow;
                    cynotor.ng.logtrace.FwTrace(Activity.ConfiguredConnection, "Starting ssl connection to:{0}:{1}", _ClientBinding.EndpointAddress, _ClientBinding.Port);
                    // The SSL start receives the negation of sslVerifyServerCertificate, so a
                    // configured true is passed as false, and it receives the certificate name,
                    // which may be empty.
                    cynotor.ng.connections.ssl.client.Start(this, null, out _ConfiguredReference, _ClientBinding.EndpointAddress, _ClientBinding.Port, _ClientBinding.DataProtocol, !_ClientBinding.sslVerifyServerCertificate, _ClientBinding.Name, _ClientBinding.sslClientCertificate);
                }
                else
                {
                    _TcpStatistics.UtcCreateTime = DateTime.UtcNow;
                    cynotor.ng.logtrace.FwTrace(Activity.ConfiguredConnection, "Starting tcp connection to:{0}:{1}", _ClientBinding.EndpointAddress, _ClientBinding.Port);
                    cynotor.ng.connections.tcp.client.Start(this, null, out _ConfiguredReference, _ClientBinding.EndpointAddress, _ClientBinding.Port, _ClientBinding.DataProtocol, _ClientBinding.Name);
                }
            }
        }
        //------------------------------------- Private Methods End --------------------------------------
        #endregion

        #region Tcp.Client Interface & Impl
        //------------------------------------ Tcp.Client Interface & Impl Begin ----------------------------------
        void Cynotor.Ng.Connections.Tcp.IClient.Success(Object systemReferenceClient, Object clientReferenceClient, Object systemReferenceConnection, out IConnection interfaceConnection, ref Object clientReferenceConnection)
        {
            // Called by the tcp client when the connect completes. The attempt handle is cleared
            // first because no attempt is pending any more.
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                _ConfiguredReference = null;

                cynotor.ng.logtrace.FwTrace(Activity.ConfiguredConnection, "Tcp connected with:{0}:{1}", _ClientBinding.EndpointAddress, _ClientBinding.Port);

                Cynotor.Ng.Connections.Tcp.Private.Statistics.Instance.UnregisterConfiguredConnection(this);

                IConnection itfConnection;
                Cynotor.Ng.Connections.Configured.Connection.Private.ConnectionInstance connInstance = new Cynotor.Ng.Connections.Configured.Connection.Private.ConnectionInstance(EConnectionClass.eTcp, systemReferenceConnection, _ClientBinding.RegistrationKey, _ClientBinding.Name);
                // IConfigured receives the wrapper and returns its own IConnection in
                // itfConnection, while the tcp layer receives this instance, so every Data and
                // Stopped call from the socket passes through this class before being forwarded.
                _ItfConfigured.Connected(this, _ClientReference, connInstance, out itfConnection, ref clientReferenceConnection);
                interfaceConnection = this;

                Cynotor.Ng.Connections.Tcp.Private.ConnectionInstance connectionInstance = systemReferenceConnection as Cynotor.Ng.Connections.Tcp.Private.ConnectionInstance;
                if (connectionInstance != null)
                {
                    // Registers this instance for IConnectionStopped so a lost connection
                    // schedules a reconnect; if the handle is not a tcp ConnectionInstance, no
                    // stop notice is set up here.
                    connectionInstance.SetStopInterface(this);
                }

                FcrReport.ReportClientConnected(_ClientBinding.RegistrationKey, _ClientBinding.Name, _ClientBinding.EndpointAddress, _ClientBinding.Port);

                _ConnectionReference = systemReferenceConnection;

                if (_ClientConnections == null)
                {
                    _ClientConnections = new Dictionary<object, InterfaceAdmin>();
                }

                InterfaceAdmin itfAdmin = new InterfaceAdmin() { ConnectionInstance = connInstance, ItfConnection = itfConnection };
                // Dictionary.Add throws ArgumentException if the same handle is already present in
                // the map.
                _ClientConnections.Add(systemReferenceConnection, itfAdmin);
            }
        }

        void Cynotor.Ng.Connections.Tcp.IClient.Failed(Object systemReferenceClient, Object clientReferenceClient, string description)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                // The failed attempt is finished, so there is nothing left for Cancel to cancel
                // under this handle.
                _ConfiguredReference = null;

                cynotor.ng.logtrace.Log("Failed to tcp connect to {0}:{1} reason:{2}", _ClientBinding.EndpointAddress, _ClientBinding.Port, description);

                FcrReport.ReportClientConnectError(_ClientBinding.RegistrationKey, _ClientBinding.Name, _ClientBinding.EndpointAddress, _ClientBinding.Port, description);

                // Retries after 10000 ms through ITimers.Expired and PrivateStart; each failure
                // repeats this cycle until Cancel stops the timer.
                cynotor.ng.timersv2.Start(10000, this, null, out _TimerReference);

                Cynotor.Ng.Connections.Tcp.Private.Statistics.Instance.RegisterConfiguredConnection(this);
            }
        }
        //------------------------------------- Tcp.Client Interface & Impl End -----------------------------------
        #endregion

        #region Ssl.Client Interface & Impl
        //------------------------------------ Ssl.Client Interface & Impl Begin ----------------------------------
        void Cynotor.Ng.Connections.Ssl.IClient.Success(Object systemReferenceClient, Object clientReferenceClient, Object systemReferenceConnection, out IConnection interfaceConnection, ref Object clientReferenceConnection)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                // Same sequence as the tcp Success, but the wrapper is created as eSsl and the ssl
                // statistics and ssl ConnectionInstance are used.
                _ConfiguredReference = null;

                cynotor.ng.logtrace.FwTrace(Activity.ConfiguredConnection, "Ssl connected with:{0}:{1}", _ClientBinding.EndpointAddress, _ClientBinding.Port);

                Cynotor.Ng.Connections.Ssl.Private.Statistics.Instance.UnregisterConfiguredConnection(this);

                IConnection itfConnection;
                Cynotor.Ng.Connections.Configured.Connection.Private.ConnectionInstance connInstance = new Cynotor.Ng.Connections.Configured.Connection.Private.ConnectionInstance(EConnectionClass.eSsl, systemReferenceConnection, _ClientBinding.RegistrationKey, _ClientBinding.Name);
                _ItfConfigured.Connected(this, _ClientReference, connInstance, out itfConnection, ref clientReferenceConnection);
                interfaceConnection = this;

                Cynotor.Ng.Connections.Ssl.Private.ConnectionInstance connectionInstance = systemReferenceConnection as Cynotor.Ng.Connections.Ssl.Private.ConnectionInstance;
                if (connectionInstance != null)
                {
                    connectionInstance.SetStopInterface(this);
                }

                FcrReport.ReportClientConnected(_ClientBinding.RegistrationKey, _ClientBinding.Name, _ClientBinding.EndpointAddress, _ClientBinding.Port);

                _ConnectionReference = systemReferenceConnection;

                if (_ClientConnections == null)
                {
                    _ClientConnections = new Dictionary<object, InterfaceAdmin>();
                }

                InterfaceAdmin itfAdmin = new InterfaceAdmin() { ConnectionInstance = connInstance, ItfConnection = itfConnection };
                _ClientConnections.Add(systemReferenceConnection, itfAdmin);
            }
        }

        void Cynotor.Ng.Connections.Ssl.IClient.Failed(Object systemReferenceClient, Object clientReferenceClient, string description)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                _ConfiguredReference = null;

                // The text is formatted once and written to both the log and the trace, where the
                // tcp path only logs.
                string text = string.Format("Failed to connect with Ssl to {0}:{1} reason:{2}", _ClientBinding.EndpointAddress, _ClientBinding.Port, description);
                cynotor.ng.logtrace.Log(text);
                cynotor.ng.logtrace.FwTrace(Activity.ConfiguredConnection, text);

                FcrReport.ReportClientConnectError(_ClientBinding.RegistrationKey, _ClientBinding.Name, _ClientBinding.EndpointAddress, _ClientBinding.Port, description);

                // Same 10-second retry cycle as the tcp Failed.
                cynotor.ng.timersv2.Start(10000, this, null, out _TimerReference);

                Cynotor.Ng.Connections.Ssl.Private.Statistics.Instance.RegisterConfiguredConnection(this);
            }
        }
        //------------------------------------- Ssl.Client Interface & Impl End -----------------------------------
        #endregion

        #region ITimers Interface & Impl
        //-------------------------------------- ITimers Interface & Impl Begin ----------------------------------
        void ITimers.Expired(Object systemReference, Object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                // The timer has fired, so the handle is cleared before reconnecting; otherwise
                // Cancel would try to cancel a timer that has already expired.
                _TimerReference = null;
                PrivateStart();
            }
        }
        //---------------------------------------- ITimers Interface & Impl End -----------------------------------
        #endregion

        #region IConnectionStopped Impl
        //---------------------------------- IConnectionStopped Interface & Impl Begin ---------------------------------
        void IConnectionStopped.Stopped(Object systemReferenceConnection, bool bAbnormal, string abnormalReason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                // After Cancel a stop is ignored, which keeps a connection that is being stopped
                // from being reopened.
                if (!_IsCancelled)
                {
                    if (_ClientBinding.UseSsl)
                    {
                        Cynotor.Ng.Connections.Ssl.Private.Statistics.Instance.RegisterConfiguredConnection(this);
                    }
                    else
                    {
                        Cynotor.Ng.Connections.Tcp.Private.Statistics.Instance.RegisterConfiguredConnection(this);
                    }

                    // Example: a stop with bAbnormal false is reported with the reason "Normal
                    // closed", whatever abnormalReason holds.
                    FcrReport.ReportClientDisconnectError(_ClientBinding.RegistrationKey, _ClientBinding.Name, _ClientBinding.EndpointAddress, _ClientBinding.Port, bAbnormal ? abnormalReason : "Normal closed");
                    // After removal, Data for this handle finds no entry in the map and is
                    // dropped.
                    _ClientConnections.Remove(systemReferenceConnection);

                    // Starts the same 10-second reconnect cycle used after a failed attempt.
                    cynotor.ng.timersv2.Start(10000, this, null, out _TimerReference);
                }
            }
        }
        //------------------------------------ IConnectionStopped Interface & Impl End ----------------------------------
        #endregion

        #region IConnection Interface & Impl
        //------------------------------------ IConnection Interface & Impl Begin ----------------------------------
        void IConnection.Data(Object systemReference, Object clientReference, byte[] data, int offset, int count)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                InterfaceAdmin itfAdmin;
                // Data for a handle that is not in the map, such as one already removed after a
                // stop, is dropped without notice.
                if (_ClientConnections.TryGetValue(systemReference, out itfAdmin))
                {
                    itfAdmin.ItfConnection.Data(itfAdmin.ConnectionInstance, clientReference, data, offset, count);
                }
            }
        }

        void IConnection.Stopped(Object systemReference, Object clientReference, bool bAbnormal, string abnormalReason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.ConfiguredConnection, this))
            {
                InterfaceAdmin itfAdmin;
                // The upstream IConnection is told about the stop before the entry is removed, so
                // the wrapper is still available for the forwarded call.
                if (_ClientConnections.TryGetValue(systemReference, out itfAdmin))
                {
                    itfAdmin.ItfConnection.Stopped(itfAdmin.ConnectionInstance, clientReference, bAbnormal, abnormalReason);
                    _ClientConnections.Remove(systemReference);

                    // The binding is null only after Cancel, and then statistics are not
                    // registered again.
                    if (_ClientBinding != null)
                    {
                        if (_ClientBinding.UseSsl)
                        {
                            Cynotor.Ng.Connections.Ssl.Private.Statistics.Instance.RegisterConfiguredConnection(this);
                        }
                        else
                        {
                            Cynotor.Ng.Connections.Tcp.Private.Statistics.Instance.RegisterConfiguredConnection(this);
                        }
                    }

                }
            }
        }
        //-------------------------------------- IConnection Interface & Impl End ----------------------------------
        #endregion
    }
}
//============================================ Cynotor.Ng.Connections.Configured.Private End ========================================
