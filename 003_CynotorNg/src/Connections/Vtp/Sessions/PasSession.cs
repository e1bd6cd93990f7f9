/*
 * Runs the client side of the PAS exchange over a VTP session and routes its events to VtpPrivate.
 * Connection outcomes go to pasConnected, pasConnectRefused or pasConnectFailed.
 * sendPasInfoRequest builds a request carrying the client identity, the proxies that
 * ProxySelection lists as failed, and the statistics from two singletons. Replies are decoded in
 * handleData and passed on as pasResponse or pasReject. Sending and receiving use separate message
 * objects, so decoding a reply does not touch the request fields.
 */
using System.Collections.Generic;
using Cynotor.Ng.Connections.Vtp.Private;
using Cynotor.Ng.Connections.Vtp.messages;
using Cynotor.Ng.Connections.Vtp.Private.Statistics;
using Cynotor.Ng.Connections.Vtp.proxy;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.Sessions
{
	public class PasSession : VtpSession
	{
		private VtpPrivate vtp;
		private ProxySelection proxySelection;

		PasClientMessage txMessage = new PasClientMessage();
		PasClientMessage rxMessage = new PasClientMessage();

		public PasSession(IVtpSession vtpSessionItf, VtpPrivate vtpPrivate, ProxySelection proxySelection)
			: base(vtpPrivate, vtpSessionItf, false)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				vtp = vtpPrivate;
				this.proxySelection = proxySelection;
			}
		}

		protected override ChannelInfo createSession(string endpointAddress, int? endpointPort)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				// The endpoint arguments are not used; txPasServerSessionStart is given only the
				// connection reference.
				return VtpClientProtocol.txPasServerSessionStart(ConnectionReference);
			}
		}

		public override void handleData(byte[] buffer, int length)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				// Data that fails to decode and messages without a type are dropped silently, and
				// message types other than the two handled are ignored.
				if (rxMessage.Decode(buffer, length))
				{
					cynotor.ng.logtrace.FwTraceMultiLineFunctionParameter( Activity.Vtp, "PasClientMessage", rxMessage.ToString() );

					if (rxMessage.ieMessageType.Present)
					{
						switch(rxMessage.ieMessageType.m_eMessageType.Value)
						{
							case PasClientMessage.MessageType.EMessageType.PasInfoResponse:
								vtp.pasResponse(rxMessage);
								break;
							case PasClientMessage.MessageType.EMessageType.PasReject:
								// A reject without a reason is passed on as "Unknown".
								vtp.pasReject(rxMessage.ieRejectReason.Present? rxMessage.ieRejectReason.Reason.Value : "Unknown");
								break;
							default:
								break;
						}
					}
				}
			}
		}

		public void sendPasInfoRequest(string uniqueKey, int majorVersion, int minorVersion, int build, string description, VtpSettings.Proxy currentProxy)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				// Clear resets the reused outgoing message, so no field from an earlier request is
				// sent again; only the fields set below are marked present.
				txMessage.Clear();
				txMessage.ieMessageType.Present = true;
				txMessage.ieMessageType.m_eMessageType = PasClientMessage.MessageType.EMessageType.PasInfoRequest;

				txMessage.ieClientInfo.Present = true;
				txMessage.ieClientInfo.UniqueKey = uniqueKey;

				txMessage.ieClientIdentification.Present = true;
				txMessage.ieClientIdentification.MajorVersion = majorVersion;
				txMessage.ieClientIdentification.MinorVersion = minorVersion;
				txMessage.ieClientIdentification.Build = build;
				txMessage.ieClientIdentification.Description = description;

				// Failed proxies fill ieFailedList slots by index in list order, and an empty list
				// adds none.
				List<VtpSettings.Proxy> failedList = proxySelection.getFailedProxies();
				for (int n = 0; n < failedList.Count; n++)
				{
					txMessage.ieFailedList[n].Address = IpAddress.IntToString(failedList[n].Address);
					txMessage.ieFailedList[n].ServiceName = failedList[n].ServiceName;
				}
			
				// Statistics are added on every request, after the failed-proxy list and just
				// before sending.
				AddressRetrieverStatistics.Instance.AddAllStatsToMessageAndClearStats(txMessage);
				ProxyStatistics.Instance.AddAllStatsToMessageAndClearStats(txMessage);

				sendMessage(txMessage);
			}
		}

		/// <summary>
		/// Connection events keep no state in this session; each one goes straight to VtpPrivate.
		/// </summary>
		public override void vtpSessionConnected()
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				vtp.pasConnected();
			}
		}

		public override void vtpSessionConnectRefused()
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				vtp.pasConnectRefused();
			}
		}

		public override void vtpSessionConnectError(string error)
		{
			using ( CLogTrace.FwFunctionEntry( Activity.Vtp, this ) )
			{
				vtp.pasConnectFailed(error);
			}
		}

	}
}
