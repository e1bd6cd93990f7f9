/*
 * Opens an RTP media session for an IMedia listener. The host, port, payload type, samples per
 * frame and payload size given to the constructor go straight into the RTP start request. Received
 * RTP packets are forwarded with their offset, sequence number and timestamp. A successful
 * connection is not reported. A connect error, refusal or end reports Failed once and clears the
 * listener; cancellation also clears it, but without a report.
 */
using Cynotor.Ng.Connections.Vtp.Private;
using Cynotor.Ng.Connections.Vtp.messages;
using Cynotor.Ng.Connections.Vtp.proxy;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.Sessions
{
	public class MediaSession : VtpSession
	{
		private VtpPrivate _vtpPrivate;
		private IMedia _Interface;
		private object _ClientReference;

		/// <summary>
		/// RTP parameters stored for createSession; nothing here checks their values.
		/// </summary>
		string _host;
		int _port;
		byte _payloadType;
		int _samplesPerFrame;
		int _payloadSize;

		
		internal MediaSession(VtpPrivate vtpPrivate, bool encryptionRequired, IMedia interFace, object clientReference, string ip, int port, byte payloadType, int samplesPerFrame, int payloadSize)
			: base(vtpPrivate, null, encryptionRequired )
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				_vtpPrivate = vtpPrivate;
				_Interface = interFace;
				_ClientReference = clientReference;

				_host = ip;
				_port = port;
				_payloadType = payloadType;
				_samplesPerFrame = samplesPerFrame;
				_payloadSize = payloadSize;
			}
		}

		protected override ChannelInfo createSession(string endpointAddress, int? endpointPort)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				// The endpoint arguments are ignored; the session always targets the host and port
				// given to the constructor.
				return VtpClientProtocol.txSessionStartRtpRequest(ConnectionReference, _host, _port, _payloadType, _samplesPerFrame, _payloadSize);
			}
		}

		public override void cancelVtpSession()
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				_Interface = null;
				base.cancelVtpSession();
			}
		}

		/// <summary>
		/// Success produces no listener callback; the listener hears only of RTP data and failures.
		/// </summary>
		public override void vtpSessionConnected()
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
			}
		}

		public override void vtpSessionConnectError(string error)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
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
				// Cleared after Failed, so a later end or error callback does not report a second
				// time.
				if (_Interface != null)
				{
					_Interface.Failed(this, _ClientReference, reason);
					_Interface = null;
				}
			}
		}

		public override void handleRtpData(byte[] buffer, int offset, int length, short sequenceNumber, int timestamp)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				// The offset is passed through unchanged, so the listener reads the payload
				// starting at buffer[offset], not buffer[0].
				if (_Interface != null)
				{
					_Interface.RtpData(this, _ClientReference, buffer, offset, length, sequenceNumber, timestamp);
				}
			}
		}
	}
}
