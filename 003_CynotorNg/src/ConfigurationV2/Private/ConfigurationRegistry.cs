/*
 * Keeps a local TCP connection to the management service and reports connection and
 * configuration-binding status through the FcrControl singleton. ManagementServiceConnection
 * starts a client connect attempt. On success it takes over the connection, resends every message
 * queued by Write, and passes decoded replies to the IManagementServiceConnection given to Start.
 * A failed connect or a stopped connection starts a retry timer whose expiry starts a new attempt,
 * so the cycle repeats until Cancel. FcrReport turns each event into one status message, and
 * RegistrationInstance is an abstract base that receives configuration changes under an absolute
 * key.
 */
using System;
using System.Net.Sockets;
using System.Net;
using Cynotor.Ng.Configuration.Private;
using Cynotor.Ng.LogTrace;
using System.Diagnostics;
using Activity = Cynotor.Ng.LogTrace.Activity;
using log4net;

namespace Cynotor.Ng.ConfigurationV2.Private
{
	/// <summary>
	/// Each method builds one StatusMessage from an error type and code, adds key fields
	/// identifying the connection or configuration key, adds a description and sends it at once;
	/// nothing is kept between calls.
	/// </summary>
	class FcrReport
	{
		public static void ReportManagementConnectError(string error, int port)
		{
			Cynotor.Ng.Fcr.StatusMessage statusMessage = new Cynotor.Ng.Fcr.StatusMessage(
						Cynotor.Ng.Fcr.StatusInterfaceData.EErrorType.eError,
						Cynotor.Ng.Fcr.StatusInterfaceData.EError.eErrorTcpIpConnectFailed );
			statusMessage.AddKeyField( Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldConnectionName, "ManagementService" );
			statusMessage.AddKeyField( Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldIpAddress, "127.0.0.1" );
			statusMessage.AddKeyField( Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldPortNumber, port );
			statusMessage.AddField( Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldDescription, 
				string.Format( "NG_Framework:Could not create a tcp connection to the management service, socketError:{0}", error ) );
			Cynotor.Ng.Fcr.FcrControl.Instance.Send( statusMessage );
		}

		/// <summary>
		/// Uses the same error code and key fields as ReportManagementConnectError and differs only
		/// in the eOk type and the description, so the success and failure reports for this
		/// connection carry identical keys.
		/// </summary>
		public static void ReportManagementConnectOk( int port )
		{
			Cynotor.Ng.Fcr.StatusMessage statusMessage = new Cynotor.Ng.Fcr.StatusMessage(
						Cynotor.Ng.Fcr.StatusInterfaceData.EErrorType.eOk,
						Cynotor.Ng.Fcr.StatusInterfaceData.EError.eErrorTcpIpConnectFailed );
			statusMessage.AddKeyField( Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldConnectionName, "ManagementService" );
			statusMessage.AddKeyField( Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldIpAddress, "127.0.0.1" );
			statusMessage.AddKeyField( Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldPortNumber, port );
			statusMessage.AddField( Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldDescription, 
				string.Format( "NG_Framework:Successfully created a tcp connection to the management service" ) );
			Cynotor.Ng.Fcr.FcrControl.Instance.Send( statusMessage );
		}

		public static void ReportConfigurationError( string key, string bindingClassName, string description )
		{
			Cynotor.Ng.Fcr.StatusMessage statusMessage = new Cynotor.Ng.Fcr.StatusMessage(
						Cynotor.Ng.Fcr.StatusInterfaceData.EErrorType.eError,
						Cynotor.Ng.Fcr.StatusInterfaceData.EError.eErrorConfigError );
			statusMessage.AddKeyField( Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldConfigurationKey, key );
			statusMessage.AddKeyField( Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldConfigurationBindingClass, bindingClassName );
			statusMessage.AddField( Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldDescription, 
				string.Format( "Binding problem:{0}", description ) );
			Cynotor.Ng.Fcr.FcrControl.Instance.Send( statusMessage );
		}

		/// <summary>
		/// Pairs with ReportConfigurationError: same error code and the same two key fields, with
		/// eOk instead of eError.
		/// </summary>
		public static void ReportConfigurationOk( string key, string bindingClassName )
		{
			Cynotor.Ng.Fcr.StatusMessage statusMessage = new Cynotor.Ng.Fcr.StatusMessage(
						Cynotor.Ng.Fcr.StatusInterfaceData.EErrorType.eOk,
						Cynotor.Ng.Fcr.StatusInterfaceData.EError.eErrorConfigError );
			statusMessage.AddKeyField( Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldConfigurationKey, key );
			statusMessage.AddKeyField( Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldConfigurationBindingClass, bindingClassName );
			statusMessage.AddField( Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldDescription, 
				string.Format( "Succesfully assigned bindingclass" ) );
			Cynotor.Ng.Fcr.FcrControl.Instance.Send( statusMessage );
		}

		/// <summary>
		/// Unlike the local reports, address and port come from the endpoint, so each master
		/// endpoint is reported under its own key fields.
		/// </summary>
		public static void ReportMasterManagementConnectError( System.Net.Sockets.SocketError error, IPEndPoint endpoint )
		{
			Cynotor.Ng.Fcr.StatusMessage statusMessage = new Cynotor.Ng.Fcr.StatusMessage(
						Cynotor.Ng.Fcr.StatusInterfaceData.EErrorType.eError,
						Cynotor.Ng.Fcr.StatusInterfaceData.EError.eErrorTcpIpConnectFailed );
			statusMessage.AddKeyField( Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldConnectionName, "MasterManagementService" );
			statusMessage.AddKeyField( Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldIpAddress, endpoint.Address.ToString() );
			statusMessage.AddKeyField( Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldPortNumber, endpoint.Port );
			statusMessage.AddField( Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldDescription, 
				string.Format( "NG_Framework:Could not create a tcp connection to the master management service, socketError:{0}", error.ToString() ) );
			Cynotor.Ng.Fcr.FcrControl.Instance.Send( statusMessage );
		}

		/// <summary>
		/// Sent as eRepeating with only the connection name as key, because no endpoint is
		/// available here; the caller's text becomes the description after the prefix.
		/// </summary>
		public static void ReportMasterManagementResolveError(string sError)
		{
			Cynotor.Ng.Fcr.StatusMessage statusMessage = new Cynotor.Ng.Fcr.StatusMessage(
						Cynotor.Ng.Fcr.StatusInterfaceData.EErrorType.eRepeating,
						Cynotor.Ng.Fcr.StatusInterfaceData.EError.eErrorTcpIpConnectFailed );
			statusMessage.AddKeyField( Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldConnectionName, "MasterManagementService" );
			statusMessage.AddField(Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldDescription,
				string.Format("NG_Framework:{0}", sError));
			Cynotor.Ng.Fcr.FcrControl.Instance.Send( statusMessage );
		}

		/// <summary>
		/// Pairs with ReportMasterManagementConnectError: same code and endpoint-derived key
		/// fields, with eOk instead of eError.
		/// </summary>
		public static void ReportMasterManagementConnectOk( System.Net.IPEndPoint endpoint )
		{
			Cynotor.Ng.Fcr.StatusMessage statusMessage = new Cynotor.Ng.Fcr.StatusMessage(
						Cynotor.Ng.Fcr.StatusInterfaceData.EErrorType.eOk,
						Cynotor.Ng.Fcr.StatusInterfaceData.EError.eErrorTcpIpConnectFailed );
			statusMessage.AddKeyField( Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldConnectionName, "MasterManagementService" );
			statusMessage.AddKeyField( Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldIpAddress, endpoint.Address.ToString() );
			statusMessage.AddKeyField( Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldPortNumber, endpoint.Port);
			statusMessage.AddField( Cynotor.Ng.Fcr.StatusInterfaceData.EField.eFieldDescription, 
				string.Format( "NG_Framework:Successfully created a tcp connection to the master management service" ) );
			Cynotor.Ng.Fcr.FcrControl.Instance.Send( statusMessage );
		}
	}

	/// <summary>
	/// Implements the client, connection and timer callbacks itself, so the connection and timer
	/// libraries call back into this object and it can reconnect on its own without outside help.
	/// </summary>
	class ManagementServiceConnection : Cynotor.Ng.Connections.Tcp.IClient, Cynotor.Ng.Connections.IConnection, Cynotor.Ng.TimersV2.ITimers
	{
		#region Attributes

		const int IpManagementPort = 16103 + 0;
		const string IpManagementAddress = "127.0.0.1";

		/// <summary>
		/// Opaque handles from the connection and timer libraries; null means no connect attempt,
		/// no open connection or no pending retry, respectively.
		/// </summary>
		System.Object _SystemRefClient;
		System.Object _SystemRefConnection;
		System.Object _SystemRefRetryTimer;
		Cynotor.Ng.Configuration.Private.ManagementServiceMessage _MSMessage;
		/// <summary>
		/// Listener set by Start and cleared by Cancel; Data checks it for null, so replies that
		/// arrive after Cancel are dropped.
		/// </summary>
		IManagementServiceConnection _Itf;
		/// <summary>
		/// Every encoded message passed to Write, kept in call order until Cancel, so each new
		/// connection resends all of them.
		/// </summary>
		System.Collections.Generic.List< byte[] > _RegistrationRequests;

		#endregion Attributes

		#region Construction

		public ManagementServiceConnection()
		{
			this._MSMessage = new Cynotor.Ng.Configuration.Private.ManagementServiceMessage();
			this._RegistrationRequests = new System.Collections.Generic.List< byte[] >();
		}

		#endregion Construction

		#region Public
		public void Start( IManagementServiceConnection itfMSC )
		{
			using (CLogTrace.FwFunctionEntry(Activity.Config))
			{
				this._Itf = itfMSC;
				this.PrivateStart();
			}
		}

		/// <summary>
		/// Clears the listener first, then cancels whichever of the connect attempt, open
		/// connection and retry timer exists, and empties the queue, so a later Start begins
		/// without old messages.
		/// </summary>
		public void Cancel()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Config))
			{
				this._Itf = null;
				if (this._SystemRefClient != null)
				{
					cynotor.ng.connections.tcp.client.Cancel( this._SystemRefClient );
					this._SystemRefClient = null;
				}
				if (this._SystemRefConnection != null)
				{
					cynotor.ng.connections.tcp.connection.Cancel( this._SystemRefConnection );
					this._SystemRefConnection = null;
				}
				if (this._SystemRefRetryTimer != null)
				{
					cynotor.ng.timersv2.Cancel( ref this._SystemRefRetryTimer );
				}
				this._RegistrationRequests.Clear();
			}
		}

		/// <summary>
		/// Encodes and stores the message, and sends it at once only while a connection is up;
		/// otherwise Success sends it after the next connect.
		/// </summary>
		public void Write( Cynotor.Ng.Messaging.CMessage message )
		{
			using (CLogTrace.FwFunctionEntry(Activity.Config))
			{
				CLogTrace.Instance.FwTraceMultiLineFunctionParameter(Activity.Config, "ManagementServiceMessage", message);
				message.Encode();
				byte[] buffer = new byte[message.EncodedBufferSize];
				// Copies just EncodedBufferSize bytes, so the stored array holds exactly the
				// encoded message even when EncodedBuffer is longer.
				System.Array.Copy( message.EncodedBuffer, buffer, message.EncodedBufferSize );
				this._RegistrationRequests.Add( buffer );
				if (this._SystemRefConnection != null)
				{
					cynotor.ng.connections.tcp.connection.Send( this._SystemRefConnection, buffer );
				}
			}
		}
		#endregion Public
		#region Private
		/// <summary>
		/// Starts one connect attempt to the fixed local management address and port; the result
		/// arrives through IClient.Success or IClient.Failed.
		/// </summary>
		void PrivateStart()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Config))
			{
				cynotor.ng.connections.tcp.client.Start( this,
					null, out this._SystemRefClient,
					ManagementServiceConnection.IpManagementAddress, ManagementServiceConnection.IpManagementPort,
					Cynotor.Ng.Connections.DataProtocol.Cynotor, "ManagementService" );
			}
		}
		#endregion Private
		#region IClient
		/// <summary>
		/// Reports OK, returns this object as the new connection's callback interface, and replays
		/// every queued message in order, so the service receives registrations written both before
		/// and between connections.
		/// </summary>
		void Cynotor.Ng.Connections.Tcp.IClient.Success( object systemReferenceClient, object clientReferenceClient, object systemReferenceConnection,
			out Cynotor.Ng.Connections.IConnection interfaceConnection, ref object clientReferenceConnection )
		{
			using (CLogTrace.FwFunctionEntry(Activity.Config))
			{
				FcrReport.ReportManagementConnectOk(ManagementServiceConnection.IpManagementPort);
				// The attempt is over, so its handle is dropped; from here on only the connection
				// handle is held.
				this._SystemRefClient = null;
				interfaceConnection = this;
				this._SystemRefConnection = systemReferenceConnection;
				foreach (byte[] message in this._RegistrationRequests)
				{
					cynotor.ng.connections.tcp.connection.Send( systemReferenceConnection, message );
				}
			}
		}

		void Cynotor.Ng.Connections.Tcp.IClient.Failed( object systemReferenceClient, object clientReferenceClient, string description )
		{
			using (CLogTrace.FwFunctionEntry(Activity.Config))
			{
				this._SystemRefClient = null;
				// The retry timer's expiry calls PrivateStart, so a failed connect is retried with
				// the interval 10000 rather than immediately.
				cynotor.ng.timersv2.Start( 10000, this, null, out this._SystemRefRetryTimer );
				FcrReport.ReportManagementConnectError(description, IpManagementPort);
			}
		}
		#endregion IClient

		#region IConnection

		/// <summary>
		/// Decodes each received chunk into the single reused _MSMessage and hands that same
		/// instance to the listener on every call; a chunk that fails to decode is not forwarded,
		/// and a notice is sent instead.
		/// </summary>
		void Cynotor.Ng.Connections.IConnection.Data( object systemReference, object clientReference, byte[] data, int offset, int count )
		{
			using (CLogTrace.FwFunctionEntry(Activity.Config))
			{
				if (this._MSMessage.Decode( data, offset, count ))
				{
					if (this._Itf != null)
					{
						this._Itf.IManagementServiceConnection_MessageRxd( this._MSMessage );
					}
				}
				else
				{
					cynotor.ng.guard.SendMailToProgrammer( "Could not decode message from managementService application ??" );
				}
			}
		}

		/// <summary>
		/// Any stop, normal or abnormal, clears the connection handle and schedules a reconnect;
		/// the queued messages are resent when Success fires again.
		/// </summary>
		void Cynotor.Ng.Connections.IConnection.Stopped( object systemReference, object clientReference, bool bAbnormal, string abnormalReason )
		{
			using (CLogTrace.FwFunctionEntry(Activity.Config))
			{
				this._SystemRefConnection = null;
				cynotor.ng.timersv2.Start( 10000, this, null, out this._SystemRefRetryTimer );
			}
		}
		#endregion

		#region ITimers
		/// <summary>
		/// Clears the timer handle before starting a new attempt, so a Failed callback during that
		/// attempt can store a fresh timer handle.
		/// </summary>
		void Cynotor.Ng.TimersV2.ITimers.Expired( object systemReference, object clientReference )
		{
			using (CLogTrace.FwFunctionEntry(Activity.Config))
			{
				this._SystemRefRetryTimer = null;
				this.PrivateStart();
			}
		}
#endregion
	}

    /// <summary>
    /// Base for one configuration registration; subclasses implement the change callbacks and
    /// Cancel, and the registration is identified by AbsoluteKey.
    /// </summary>
    abstract class RegistrationInstance
    {
        public string AbsoluteKey { get; private set; } //this uniquely identifies a registration instance
        public string Key { get; private set; } //the local key 
        public EConfigLocation Location { get; private set; }
        /// <summary>
        /// Not set by the constructor, so it stays false until code in the same assembly sets it.
        /// </summary>
        public bool Tree { get; internal set; }

        public RegistrationInstance(string combinedKey, EConfigLocation location, string key)
        {
            this.AbsoluteKey = combinedKey;
            this.Key = key;
            this.Location = location;
        }

        /// <summary>
        /// Tells UpdateConfig whether an entry was added, removed or updated; Unknown is the zero
        /// value and so the default.
        /// </summary>
        public enum ChangeType
        {
            Unknown = 0,
            Add = 1,
            Remove = 2,
            Update = 3
        }

        /// <summary>
        /// Receives the old and new tables of entries for one configuration key, each a SortedList
        /// keyed by string.
        /// </summary>
        public abstract void UpdatedClassData(string configKey, System.Collections.Generic.SortedList<string, ConfigurationEntry> old_data, System.Collections.Generic.SortedList<string, ConfigurationEntry> new_data); //data table changed
        /// <summary>
        /// Receives old and new nested tables, each mapping an outer key to its table of entries,
        /// along with the parent key and the kind of change.
        /// </summary>
        public abstract void UpdateConfig(string configKey, string parentKey, System.Collections.Generic.SortedList<string, System.Collections.Generic.SortedList<string, ConfigurationEntry>> oldConfig, System.Collections.Generic.SortedList<string, System.Collections.Generic.SortedList<string, ConfigurationEntry>> newConfig, ChangeType changeType); //configentry added or removed from list
        public abstract void Cancel();
    }
}
