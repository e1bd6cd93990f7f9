/*
 * Abstract base that tunnels one raw TCP connection through the "vtptcpproxy" service. Subclasses
 * call connect, write and disconnect, and receive the results through four abstract callbacks.
 * Once the VTP session is up, a CmdCreateConnection for the target address and port is sent, and
 * the proxy answers with notifications that handleData decodes. The Connected flag turns channel
 * and proxy events into callbacks. A connect error is reported only before connection, a
 * disconnect only after it, and a connected notification only on the first transition. Writes and
 * the close request are sent as proxy commands on the same session.
 */
using Cynotor.Ng.Connections.Vtp.Private;
using Cynotor.Ng.Connections.Vtp.messages;
using Cynotor.Ng.Connections.Vtp.proxy;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.Sessions
{
	public abstract class TcpSession : VtpSession
	{
		/// <summary>
		/// Host and port of the remote TCP target, sent to the proxy in the create command. The VTP
		/// channel itself goes to the proxy's DNS endpoint.
		/// </summary>
		string address;
		int port;
		VtpPrivate vtpPrivate;

		VtpTcpProxyMessage txMessage = new VtpTcpProxyMessage();
		VtpTcpProxyMessage rxMessage = new VtpTcpProxyMessage();

		/// <summary>
		/// Set true by NotifyConnected and false by a close, an error or a session end. It is
		/// public and settable, so changing it from outside alters which callbacks fire.
		/// </summary>
		public bool Connected { get; set; }

		protected TcpSession(VtpPrivate vtpPrivate, string address, int port, bool encryptionRequired)
			: base(vtpPrivate, null, encryptionRequired)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				Connected = false;
				this.address = address;
				this.port = port;
				this.vtpPrivate = vtpPrivate;
			}
		}

		/// <summary>
		/// Endpoint overrides are ignored. Without a "vtptcpproxy" DNS record or endpoint, null is
		/// returned and no channel opens.
		/// </summary>
		protected override ChannelInfo createSession(string endpointAddress, int? endpointPort)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				VtpSettings.Dns dns = vtpPrivate.getDnsRecord("vtptcpproxy");

				if (dns != null)
				{
					VtpSettings.Dns.EndPoint endPoint = dns.Endpoint;
					if (endPoint != null)
					{
						return VtpClientProtocol.txSessionStart(ConnectionReference, IpAddress.IntToString(endPoint.Address), endPoint.Port, ChannelInfo.ChannelTypeEnum.TYPE_TCP );
					}
				}

				return null;
			}
		}

		public override void vtpSessionConnected()
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				// Sent when the channel connects. tcpSessionConnected waits for the proxy's
				// NotifyConnected rather than firing here.
				txMessage.Clear();
				txMessage.ieMessageType.Present = true;
				txMessage.ieMessageType.m_eMessageType = VtpTcpProxyMessage.MessageType.EMessageType.CmdCreateConnection;
				txMessage.ieCreateConnection.Present = true;
				txMessage.ieCreateConnection.address = address;
				txMessage.ieCreateConnection.port = port;
				txMessage.ieCreateConnection.m_eConnectionType = VtpTcpProxyMessage.CreateConnection.ConnectionType.RawSocket;

				sendMessage(txMessage);
			}
		}

		public override void vtpSessionConnectError(string error)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				// A connect error is passed on only if the connection was not yet up; once
				// connected the subclass gets no connect error callback.
				if (!Connected)
					tcpSessionConnectError(error);
				
				Connected = false;
				}
		}

		/// <summary>
		/// Follows the same rule as session end: tcpSessionDisconnected fires only while connected,
		/// then the flag drops, so a second call reports nothing.
		/// </summary>
		public void vtpSessionDisconnected()
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				if (Connected)
					tcpSessionDisconnected();
				
				Connected = false;
				}
		}

		public override void vtpSessionEnded(string reason)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				if (Connected)
					tcpSessionDisconnected();
				
				Connected = false;
				}
		}

		public override void handleData(byte[] buffer, int length)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				cynotor.ng.logtrace.Trace("Length = {0}", length);

				if (rxMessage.Decode(buffer, length))
				{
					cynotor.ng.logtrace.Trace("Received VtpTcpProxyMessage:\n{0}", rxMessage.ToString() );

					if (rxMessage.ieMessageType.Present)
					{
						switch (rxMessage.ieMessageType.m_eMessageType.Value)
						{
							case VtpTcpProxyMessage.MessageType.EMessageType.NotifyConnected:
								// Only the false-to-true transition calls tcpSessionConnected; a
								// repeated NotifyConnected just keeps the flag set.
								if (!Connected)
									tcpSessionConnected();
								
								Connected = true;
								break;
							case VtpTcpProxyMessage.MessageType.EMessageType.NotifyConnectError:
								// A connect error from the proxy is reported only while no
								// connection exists.
								if (!Connected)
									tcpSessionConnectError("");
								
								Connected = false;
								break;
							case VtpTcpProxyMessage.MessageType.EMessageType.NotifyClosed:
								if (Connected)
									tcpSessionDisconnected();
								
								Connected = false;
								break;
							// Data notifications do not check Connected. Data is passed on
							// whenever the Data IE is present, with its BufferLength as the byte
							// count. Message types not listed fall through the switch unhandled.
							case VtpTcpProxyMessage.MessageType.EMessageType.NotifyReceivedData:
								if (rxMessage.ieData.Present)
								{
									tcpSessionData(rxMessage.ieData.data.Value, rxMessage.ieData.data.BufferLength);
								}
								else
									cynotor.ng.logtrace.Log("Missing IE: Data");
								break;
						}
					}
					else
						cynotor.ng.logtrace.Log("Missing IE: MessageType");
				}
			}
		}

		/// <summary>
		/// Returns whatever createVtpSession returns. The target connection itself is requested
		/// later, in vtpSessionConnected.
		/// </summary>
		public bool connect()
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				return createVtpSession(null, null);
			}
		}

		/// <summary>
		/// Only asks the proxy to close. Connected keeps its value until NotifyClosed or the
		/// session end arrives.
		/// </summary>
		public void disconnect()
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				txMessage.Clear();
				txMessage.ieMessageType.Present = true;
				txMessage.ieMessageType.m_eMessageType = VtpTcpProxyMessage.MessageType.EMessageType.CmdCloseConnection;

				sendMessage(txMessage);
			}
		}

		/// <summary>
		/// The bytes go into the message through Set with the given length; nothing here checks
		/// Connected before sending.
		/// </summary>
		public void write(byte[] buffer, int length)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{

				txMessage.Clear();
				txMessage.ieMessageType.Present = true;
				txMessage.ieMessageType.m_eMessageType = VtpTcpProxyMessage.MessageType.EMessageType.CmdWriteData;
				txMessage.ieData.Present = true;                                                                                
				txMessage.ieData.data.Set(buffer, length);

				sendMessage(txMessage);

			}

		}

		public abstract void tcpSessionConnected();
		public abstract void tcpSessionConnectError(string error);
		public abstract void tcpSessionDisconnected();
		public abstract void tcpSessionData(byte[] buffer, int length);
	}
}
