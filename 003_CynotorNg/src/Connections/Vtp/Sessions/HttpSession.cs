/*
 * Performs one web request through the "vtpwebgateway" service over a VTP session and reports the
 * response to an IWebGateway listener. The constructor builds a WebRequestData message with the
 * URL and optional key/value parameters, and that message is sent once the session connects. Each
 * received chunk is decoded into the same message object, checked for a 2xx result code and binary
 * data, and held back. A held chunk is forwarded as not-last only when the next chunk arrives, and
 * the final one is delivered as last when the session ends. A failure reports Failed and clears
 * the listener, after which further data is ignored.
 */
using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.Connections.Vtp.Private;
using Cynotor.Ng.Connections.Vtp.messages;
using Cynotor.Ng.Connections.Vtp.proxy;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.Sessions
{
	public class HttpSession : VtpSession
	{
		private VtpPrivate _vtpPrivate;
		private object _ClientReference;
		private IWebGateway _Interface;
		/// <summary>
		/// One message object is used both to build the outgoing request and, through Decode, to
		/// hold each received response.
		/// </summary>
		WebGatewayMessage _WebGatewayMessage = new WebGatewayMessage();
		/// <summary>
		/// Holds the most recent chunk of response data. It is withheld so that the final chunk can
		/// be flagged as last when the session ends.
		/// </summary>
		private object _PreviousReceivedData;

		internal HttpSession(VtpPrivate vtpPrivate, IVtpSession vtpSessionItf, string url, Dictionary<string, string> Params, IWebGateway interFace, object clientReference) : base(vtpPrivate, vtpSessionItf, false)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				_Interface = interFace;
				_ClientReference = clientReference;

				_WebGatewayMessage.Clear();
				_WebGatewayMessage.ieMessageType.Present = true;
				_WebGatewayMessage.ieMessageType.m_eMessageType = WebGatewayMessage.MessageType.EMessageType.WebRequestData;

				_WebGatewayMessage.ieUrl.Present = true;
				_WebGatewayMessage.ieUrl.url = url;

				_vtpPrivate = vtpPrivate;

				// Parameters fill ieKeyValuePair slots in the order the dictionary enumerates its
				// keys, and Values enumerates in the matching order. For {"a":"1","b":"2"}, slot 0
				// gets a/1 and slot 1 gets b/2.
				if (Params != null)
				{
					for (int i = 0; i < Params.Keys.Count; i++)
					{
						_WebGatewayMessage.ieKeyValuePair[i].key = Params.Keys.ElementAt(i);
						_WebGatewayMessage.ieKeyValuePair[i].value = Params.Values.ElementAt(i);
					}
				}

			}
		}

		protected override ChannelInfo createSession(string endpointAddress, int? endpointPort)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				// No caller override applies here; endpointAddress and endpointPort are ignored,
				// and without a DNS endpoint null is returned.
				VtpSettings.Dns dns = _vtpPrivate.getDnsRecord("vtpwebgateway");

				if (dns != null)
				{
					VtpSettings.Dns.EndPoint endPoint = dns.Endpoint;
					if (endPoint != null)
					{
						return VtpClientProtocol.txSessionStart(ConnectionReference, IpAddress.IntToString(endPoint.Address), endPoint.Port, ChannelInfo.ChannelTypeEnum.TYPE_TCP);
					}
				}

				return null;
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

		public override void vtpSessionConnected()
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				// Forward to connected peer
				VtpClientProtocol.sendSessionMessage(Channel, _WebGatewayMessage, true);
				// Wait for response ...
			}
		}

		public override void handleData(byte[] buffer, int length)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				cynotor.ng.logtrace.FwTraceFunctionParameter( Activity.Vtp, "length           ", length );

				if (_Interface == null)
				{
					// May occur if HTTP transaction already stopped
					// No need for further hadling of received data
					cynotor.ng.logtrace.FwTrace( Activity.Vtp, "WebGateway session already canceled... no need for further processing" );
					return;
				}

				// A chunk that fails to decode aborts the whole request, including any data still
				// held back.
				if (!_WebGatewayMessage.Decode(buffer, length))
				{
					// Decode failed... exit session
					_Interface.Failed(this, _ClientReference, "Unable to decode WebGatewayMessage");
					_Interface = null;
					return;
				}
				else
				{
					cynotor.ng.logtrace.FwTraceMultiLineFunctionParameter( Activity.Vtp, "WebGatewayMessage", _WebGatewayMessage.ToString() );
				}

				// check http result code
				if (!_WebGatewayMessage.ieHttpResultCode.Present)
				{
					_Interface.Failed(this, _ClientReference, "No http resultcode available");
					_Interface = null;
					return;
				}
				else
				{
					// Only codes 200 to 299 count as success. For example, 204 passes, while 301
					// and 404 fail with the code placed in the reason text.
					if (_WebGatewayMessage.ieHttpResultCode.resultCode < 200 || _WebGatewayMessage.ieHttpResultCode.resultCode >= 300)
					{
						_Interface.Failed(this, _ClientReference, string.Format("Http request failed, http resultcode is {0}", _WebGatewayMessage.ieHttpResultCode.resultCode.Value));
						_Interface = null;
						return;
					}
				}

				// check binary data
				if (!_WebGatewayMessage.ieBinaryData.Present)
				{
					_Interface.Failed(this, _ClientReference, "No data returned by webserver");
					_Interface = null;
					return;
				}

				// Forwarding the previous chunk now, marked as not last, keeps exactly one chunk
				// in hand. For three chunks A, B and C, A goes out when B arrives, B goes out when
				// C arrives, and C goes out at session end.
				if (_PreviousReceivedData != null)
				{
					_Interface.Data(this, _ClientReference, _PreviousReceivedData, false /* more data expected */);
				}

				// Save data for sending at a later point in time
				byte[] bytes = new byte [_WebGatewayMessage.ieBinaryData.data.Value.Length];
				System.Buffer.BlockCopy(_WebGatewayMessage.ieBinaryData.data.Value, 0, bytes, 0, _WebGatewayMessage.ieBinaryData.data.Value.Length);

				_PreviousReceivedData = bytes;
			}
		}

		public override void vtpSessionConnectRefused()
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				if (_Interface != null)
				{
					_Interface.Failed(this, _ClientReference, "The VTP session was refused");
					_Interface = null;
				}
			}
		}

		public override void vtpSessionConnectError(string error)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				if (_Interface != null)
				{
					// The channel's error text is not passed on; the listener gets a fixed message
					// instead.
					_Interface.Failed(this, _ClientReference, "Unable to connect the VTP session");
					_Interface = null;
				}
			}
		}

		public override void vtpSessionEnded(string reason)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				// Session end is how completion is signalled. The held chunk becomes the last data
				// notification, and if no chunk was ever held the end counts as a failure. The
				// listener is not cleared here.
				if (_Interface != null)
				{
					if (_PreviousReceivedData != null)
					{
						_Interface.Data(this, _ClientReference, _PreviousReceivedData, true /* last data notification */);
					}
					else
					{
						_Interface.Failed(this, _ClientReference, string.IsNullOrEmpty(reason) ? "No data returned by webserver" : reason);
					}
				}
			}
		}
	}
}
