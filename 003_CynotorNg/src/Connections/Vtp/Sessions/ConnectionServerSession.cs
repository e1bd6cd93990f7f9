/*
 * Opens a VTP session to a connection server and relays its lifecycle and data callbacks to an
 * IConnectionServer listener, together with an opaque client reference. createSession takes the
 * endpoint from the "connectionserver" DNS record, lets caller-supplied address and port values
 * replace it, and starts a TCP channel. The listener field is the shared state. Cancelling clears
 * it, and so does any failure or end callback, so later callbacks are dropped and Failed reaches
 * the listener at most once.
 */
using Cynotor.Ng.Connections.Vtp.Private;
using Cynotor.Ng.Connections.Vtp.proxy;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.Sessions
{
	public class ConnectionServerSession : VtpSession
	{
		private VtpPrivate _vtpPrivate;
		/// <summary>
		/// The listener. It becomes null after cancellation or after a failure is reported, which
		/// silences every later callback.
		/// </summary>
		private IConnectionServer _Interface;
		/// <summary>
		/// Opaque value from the caller, handed back unchanged in every listener call.
		/// </summary>
		private object _ClientReference;
		
		internal ConnectionServerSession(VtpPrivate vtpPrivate, bool encryptionRequired, IConnectionServer interFace, object clientReference) : base(vtpPrivate, null, encryptionRequired)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				_vtpPrivate = vtpPrivate;
				_Interface = interFace;
				_ClientReference = clientReference;
			}
		}

		protected override ChannelInfo createSession(string endpointAddress, int? endpointPort)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				// These defaults apply when neither the DNS record nor an override supplies a
				// value. For example, a DNS record without an Endpoint plus endpointPort 8443 and
				// a null endpointAddress leaves the address empty, so the method returns null
				// below.
				string address = "";
				int port = 443;

				VtpSettings.Dns dns = _vtpPrivate.getDnsRecord("connectionserver");

				if (dns != null && dns.Endpoint != null)
				{
					address = IpAddress.IntToString(dns.Endpoint.Address);
					port = (int)dns.Endpoint.Port;
				}

				// Overrides are applied after the DNS lookup, so a non-null argument always wins.
				// For example, endpointPort 8443 replaces the DNS port while the DNS address
				// stays.
				if (endpointAddress != null)
				{
					cynotor.ng.logtrace.Trace( Activity.Vtp, "Overriding endpoint address to {0}", endpointAddress );
					address = endpointAddress;
				}
				if (endpointPort != null)
				{
					cynotor.ng.logtrace.Trace( Activity.Vtp, "Overriding endpoint port to {0}", endpointPort.Value);
					port = endpointPort.Value;
				}

				// Without an address no channel is started and null is returned instead.
				if (string.IsNullOrEmpty(address))
				{
					cynotor.ng.logtrace.Trace( Activity.Vtp, "No address for channel creation" );
					return null;
				}

				return VtpClientProtocol.txSessionStart(ConnectionReference, address, (uint) port, ChannelInfo.ChannelTypeEnum.TYPE_TCP);
			}
		}

		public override void cancelVtpSession()
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				// Cleared before the base cancel, so callbacks that arrive afterwards reach no
				// listener.
				_Interface = null;
				base.cancelVtpSession();
			}
		}

		public override void vtpSessionConnected()
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				if (_Interface != null)
				{
					_Interface.Connected(this, _ClientReference);
				}
			}
		}

		public override void vtpSessionConnectError(string error)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				// Clearing after Failed means the listener hears of a failure once, even if
				// several error, refusal or end callbacks arrive.
				if (_Interface != null)
				{
					_Interface.Failed(this, _ClientReference, error);
					_Interface = null;
				}
			}
		}

		public override void vtpSessionConnectRefused()
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				if (_Interface != null)
				{
					_Interface.Failed(this, _ClientReference, "Connection refused");
					_Interface = null;
				}
			}
		}

		public override void vtpSessionEnded(string reason)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				if (_Interface != null)
				{
					_Interface.Failed(this, _ClientReference, reason);
					_Interface = null;
				}
			}
		}

		public override void handleData(byte[] buffer, int length)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				if (_Interface != null)
				{
					// Passed on with offset 0 and the given length. The listener is not cleared
					// here, so data keeps flowing until a failure or cancellation.
					_Interface.Data(this, _ClientReference, buffer, 0, length);
				}
			}
		}


	}
}
