/*
 * Fetches the recorded velocity (event data) for an item from the Velocity server over a PortalV2
 * session. Start builds a GetEvent request in the shared Message, optionally narrowed to one event
 * type, and routes it by the item's distribution id. The portal's ISession callbacks decode the
 * reply, turn the result code into success or failure, and pass it to the IGetVelocity client. A
 * session that cannot be opened is failed from a thread-pool thread.
 */
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.PortalV2;
using Cynotor.Ng.Velocity.Messages;
using System;
using Cynotor.Ng.ThreadPool;
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Velocity.Private
{
	class GetVelocity : VelocitySession, ISession
	{
		/// <summary>
		/// Client that receives the velocities or the failure reason.
		/// </summary>
		readonly IGetVelocity IGetVelocity;

		public GetVelocity(Object ClientReference, IGetVelocity IGetVelocity, UInt32 ItemType, String ItemInfo, UInt32? EventType)
			: base(ClientReference, ItemType, ItemInfo, EventType)
		{
			this.IGetVelocity = IGetVelocity;
		}

		internal override void Start()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
			{
				string DistributionId;
				UInt64 Hash;
				// GetHash yields the routing id for the portal and the 64-bit hash that is placed
				// in the request's Item element.
				GetHash(ItemType, ItemInfo, out DistributionId, out Hash);

				// The shared static Message is reused across sessions, so it is cleared before
				// each request is built.
				Message.Clear();
				Message.m_ieMessageType.Present = true;
				Message.m_ieMessageType.m_eMessageType = VelocityMessage.MessageType.EMessageType.GetEvent;
				Message.m_ieItem.Present = true;
				Message.m_ieItem.m_uiType = ItemType;
				Message.m_ieItem.m_sInfo = ItemInfo;
				Message.m_ieItem.m_ui64Hash = Hash;
				// No search reference is sent for this request.
				Message.m_ieItem.m_sSearchReference = string.Empty;

				// A null EventType leaves the Events element absent, so the request is not limited
				// to one event type; otherwise only the first Events entry is filled.
				if (EventType != null)
				{
					Message.m_ieEvents[0].Present = true;
					Message.m_ieEvents[0].m_uiType = EventType.Value;
				}

				cynotor.ng.logtrace.FwTrace(Activity.Velocity, "Sending GetVelocity message:\r\n{0}", Message.ToString());

				// On a false return no portal callbacks arrive. The failure is delivered on a new
				// "VelocityCallback" thread under the global synchronization lock.
				if (!cynotor.ng.portalV2.StartSession(VelocityImplementation.Instance.SystemReferenceVelocityPortal, DistributionId, EDistributionSpecifier.eMD5, Message, this, ClientReference, out SystemReferenceSession))
					cynotor.ng.threadpool.StartThread("VelocityCallback", () =>
					{
						lock (cynotor.ng.synchronization)
							using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
								IGetVelocity.IGetVelocityFailed(this, ClientReference, VelocityMessage.Result.ECode.InnerError, "Failed to send GetVelocity message to VelocityServer");
					});
			}
		}

		void Cynotor.Ng.PortalV2.ISession.ISessionFailed(Object SystemReference, Object ClientReference, String sError)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
			{
				// The reference is cleared whether or not the session was cancelled.
				SystemReferenceSession = null;

				// Cancelled sessions report nothing to the client.
				if (!IsCancelled)
					IGetVelocity.IGetVelocityFailed(this, ClientReference, VelocityMessage.Result.ECode.InnerError, sError);
			}
		}

		void Cynotor.Ng.PortalV2.ISession.ISessionStopped(Object SystemReference, Object ClientReference, CBinaryField Message)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
			{
				SystemReferenceSession = null;

				// The response is decoded into the shared Message, which GetVelocities then reads.
				if (!IsCancelled)
					if (VelocitySession.Message.Decode(Message))
					{
						cynotor.ng.logtrace.FwTrace(Activity.Velocity, "Received GetVelocity response:\r\n{0}", VelocitySession.Message.ToString());

						if (VelocitySession.Message.m_ieResult.Present)
							switch (VelocitySession.Message.m_ieResult.m_eCode.Value)
							{
								// ItemUnknown and EventUnknown are treated as success. The client
								// receives whatever GetVelocities extracts from the reply instead
								// of an error.
								case VelocityMessage.Result.ECode.Success:
								case VelocityMessage.Result.ECode.ItemUnknown:
								case VelocityMessage.Result.ECode.EventUnknown:
									IGetVelocity.IGetVelocitySuccess(this, ClientReference, GetVelocities(VelocitySession.Message));
									break;

								default:
									// For other codes, the failure text is the first inner error's
									// description if there is one, otherwise the code's name.
									IGetVelocity.IGetVelocityFailed(this, ClientReference, (VelocityMessage.Result.ECode)VelocitySession.Message.m_ieResult.m_eCode, VelocitySession.Message.m_ieResult.m_ieInnerErrors.Count > 0 ? VelocitySession.Message.m_ieResult.m_ieInnerErrors[0].m_sDescription.Value : VelocitySession.Message.m_ieResult.m_eCode.Value.ToString());
									break;
							}

						else
							IGetVelocity.IGetVelocityFailed(this, ClientReference, VelocityMessage.Result.ECode.InnerError, "Missing IE: Result");
					}

					else
						IGetVelocity.IGetVelocityFailed(this, ClientReference, VelocityMessage.Result.ECode.InnerError, "Failed to decode message");
			}
		}

		/// <summary>
		/// Intermediate messages are logged and otherwise ignored; they do not finish the session.
		/// </summary>
		void Cynotor.Ng.PortalV2.ISession.ISessionMessage(Object SystemReference, Object ClientReference, CBinaryField Message)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
				if (VelocitySession.Message.Decode(Message))
					cynotor.ng.logtrace.Log("Received unexpected GetVelocity message:\r\n{0}", VelocitySession.Message.ToString());

				else
					cynotor.ng.logtrace.Log("Received unexpected (undecodable) GetVelocity message");
		}
	}
}
