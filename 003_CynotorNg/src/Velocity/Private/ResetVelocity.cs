/*
 * Asks the Velocity server to reset the counters of one event type for an item, using a PortalV2
 * session. Start writes a ResetEvent request into the shared Message and routes it by the item's
 * distribution id. The portal's ISession callbacks decode the reply and report plain success or a
 * failure code to the IResetVelocity client. If the session cannot be opened, the failure is
 * reported from a thread-pool thread.
 */
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.PortalV2;
using Cynotor.Ng.Velocity.Messages;
using System;
using Cynotor.Ng.ThreadPool;
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Velocity.Private
{
	class ResetVelocity : VelocitySession, ISession
	{
		/// <summary>
		/// Client that is told whether the reset succeeded.
		/// </summary>
		readonly IResetVelocity IResetVelocity;

		/// <summary>
		/// EventType is required here (not nullable), so the base class always holds a value for
		/// it.
		/// </summary>
		public ResetVelocity(Object ClientReference, IResetVelocity IResetVelocity, UInt32 ItemType, String ItemInfo, UInt32 EventType)
			: base(ClientReference, ItemType, ItemInfo, EventType)
		{
			this.IResetVelocity = IResetVelocity;
		}

		internal override void Start()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
			{
				string DistributionId;
				UInt64 Hash;
				// Produces the routing id used by StartSession and the hash that is sent with the
				// item.
				GetHash(ItemType, ItemInfo, out DistributionId, out Hash);

				// Message is static and shared by all sessions; clearing it keeps elements from an
				// earlier request out of this one.
				Message.Clear();
				Message.m_ieMessageType.Present = true;
				Message.m_ieMessageType.m_eMessageType = VelocityMessage.MessageType.EMessageType.ResetEvent;
				Message.m_ieItem.Present = true;
				Message.m_ieItem.m_uiType = ItemType;
				Message.m_ieItem.m_sInfo = ItemInfo;
				Message.m_ieItem.m_ui64Hash = Hash;
				Message.m_ieItem.m_sSearchReference = string.Empty;
				// The event type to reset always goes into the first Events entry; the constructor
				// guarantees that EventType.Value exists.
				Message.m_ieEvents[0].Present = true;
				Message.m_ieEvents[0].m_uiType = EventType.Value;

				cynotor.ng.logtrace.FwTrace(Activity.Velocity, "Sending ResetVelocity message:\r\n{0}", Message.ToString());

				// A false return means the portal will not call back. The failure is raised on a
				// "VelocityCallback" thread while holding the global synchronization lock.
				if (!cynotor.ng.portalV2.StartSession(VelocityImplementation.Instance.SystemReferenceVelocityPortal, DistributionId, EDistributionSpecifier.eMD5, Message, this, ClientReference, out SystemReferenceSession))
					cynotor.ng.threadpool.StartThread("VelocityCallback", () =>
					{
						lock (cynotor.ng.synchronization)
							using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
								IResetVelocity.IResetVelocityFailed(this, ClientReference, VelocityMessage.Result.ECode.InnerError, "Failed to send ResetVelocity message to VelocityServer");
					});
			}
		}

		void Cynotor.Ng.PortalV2.ISession.ISessionFailed(Object SystemReference, Object ClientReference, String sError)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
			{
				// The session reference is reset before the cancel check, so it is cleared in
				// every case.
				SystemReferenceSession = null;

				// Once cancelled, failures are no longer forwarded to the client.
				if (!IsCancelled)
					IResetVelocity.IResetVelocityFailed(this, ClientReference, VelocityMessage.Result.ECode.InnerError, sError);
			}
		}

		void Cynotor.Ng.PortalV2.ISession.ISessionStopped(Object SystemReference, Object ClientReference, CBinaryField Message)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
			{
				SystemReferenceSession = null;

				// A cancelled session discards the reply without decoding it.
				if (!IsCancelled)
					if (VelocitySession.Message.Decode(Message))
					{
						cynotor.ng.logtrace.FwTrace(Activity.Velocity, "Received ResetVelocity response:\r\n{0}", VelocitySession.Message.ToString());

						if (VelocitySession.Message.m_ieResult.Present)
							switch (VelocitySession.Message.m_ieResult.m_eCode.Value)
							{
								// ItemUnknown and EventUnknown also report success, since an
								// unknown item or event leaves nothing to reset.
								case VelocityMessage.Result.ECode.Success:
								case VelocityMessage.Result.ECode.ItemUnknown:
								case VelocityMessage.Result.ECode.EventUnknown:
									IResetVelocity.IResetVelocitySuccess(this, ClientReference);
									break;

								default:
									// The error text comes from the first inner error, or from the
									// result code's name when there are no inner errors.
									IResetVelocity.IResetVelocityFailed(this, ClientReference, (VelocityMessage.Result.ECode)VelocitySession.Message.m_ieResult.m_eCode, VelocitySession.Message.m_ieResult.m_ieInnerErrors.Count > 0 ? VelocitySession.Message.m_ieResult.m_ieInnerErrors[0].m_sDescription.Value : VelocitySession.Message.m_ieResult.m_eCode.Value.ToString());
									break;
							}

						else
							IResetVelocity.IResetVelocityFailed(this, ClientReference, VelocityMessage.Result.ECode.InnerError, "Missing IE: Result");
					}

					else
						IResetVelocity.IResetVelocityFailed(this, ClientReference, VelocityMessage.Result.ECode.InnerError, "Failed to decode message");
			}
		}

		/// <summary>
		/// Unexpected mid-session messages are only logged, but decoding still overwrites the
		/// shared Message.
		/// </summary>
		void Cynotor.Ng.PortalV2.ISession.ISessionMessage(Object SystemReference, Object ClientReference, CBinaryField Message)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
				if (VelocitySession.Message.Decode(Message))
					cynotor.ng.logtrace.Log("Received unexpected ResetVelocity message:\r\n{0}", VelocitySession.Message.ToString());

				else
					cynotor.ng.logtrace.Log("Received unexpected (undecodable) ResetVelocity message");
		}
	}
}
