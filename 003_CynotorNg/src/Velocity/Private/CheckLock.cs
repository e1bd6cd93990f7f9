/*
 * Checks whether an item is locked by asking the Velocity server through a PortalV2 session. Start
 * fills the shared Message with a CheckLock request and opens a session that is routed by the
 * item's distribution id. The portal then calls back through the ISession methods, and the reply
 * is passed to the ICheckLock client as locked/unlocked or as a failure. If the session cannot be
 * opened, the failure is reported from a thread-pool thread instead.
 */
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.PortalV2;
using Cynotor.Ng.Velocity.Messages;
using System;
using Cynotor.Ng.ThreadPool;
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Velocity.Private
{
	class CheckLock : VelocitySession, ISession
	{
		/// <summary>
		/// Client callback that receives the lock state or the failure reason for this check.
		/// </summary>
		readonly ICheckLock ICheckLock;

		public CheckLock(Object ClientReference, ICheckLock ICheckLock, UInt32 ItemType, String ItemInfo)
			: base(ClientReference, ItemType, ItemInfo)
		{
			this.ICheckLock = ICheckLock;
		}

		internal override void Start()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
			{
				string DistributionId;
				UInt64 Hash;
				// DistributionId selects the server the portal session is routed to (MD5
				// distribution); Hash travels in the Item element of the request.
				GetHash(ItemType, ItemInfo, out DistributionId, out Hash);

				// Message is a static member shared by all sessions (elsewhere it is reached as
				// VelocitySession.Message), so Clear drops any elements left over from the
				// previous request before this one is built.
				Message.Clear();
				Message.m_ieMessageType.Present = true;
				Message.m_ieMessageType.m_eMessageType = VelocityMessage.MessageType.EMessageType.CheckLock;
				Message.m_ieItem.Present = true;
				Message.m_ieItem.m_uiType = ItemType;
				Message.m_ieItem.m_sInfo = ItemInfo;
				Message.m_ieItem.m_ui64Hash = Hash;
				// A null SearchReference is sent as an empty string.
				Message.m_ieItem.m_sSearchReference = SearchReference ?? "";

				cynotor.ng.logtrace.FwTrace(Activity.Velocity, "Sending CheckLock message:\r\n{0}", Message.ToString());

				// When StartSession returns false, no portal callback will follow. The client is
				// told on a separate "VelocityCallback" thread, inside the global synchronization
				// lock, rather than from within Start.
				if (!cynotor.ng.portalV2.StartSession(VelocityImplementation.Instance.SystemReferenceVelocityPortal, DistributionId, EDistributionSpecifier.eMD5, Message, this, ClientReference, out SystemReferenceSession))
					cynotor.ng.threadpool.StartThread("VelocityCallback", () =>
					{
						lock (cynotor.ng.synchronization)
							using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
								ICheckLock.ICheckLockVelocityFailed(this, ClientReference, VelocityMessage.Result.ECode.InnerError, "Failed to send CheckLock message to VelocityServer");
					});
			}
		}

		void Cynotor.Ng.PortalV2.ISession.ISessionFailed(Object SystemReference, Object ClientReference, String sError)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
			{
				// The session reference is cleared before the cancel check, so it is reset even
				// for cancelled sessions.
				SystemReferenceSession = null;

				if (!IsCancelled)
					ICheckLock.ICheckLockVelocityFailed(this, ClientReference, VelocityMessage.Result.ECode.InnerError, sError);
			}
		}

		void Cynotor.Ng.PortalV2.ISession.ISessionStopped(Object SystemReference, Object ClientReference, CBinaryField Message)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
			{
				SystemReferenceSession = null;

				// A cancelled session ignores the reply and makes no client callback.
				if (!IsCancelled)
					if (VelocitySession.Message.Decode(Message))
					{
						cynotor.ng.logtrace.FwTrace(Activity.Velocity, "Received CheckLock response:\r\n{0}", VelocitySession.Message.ToString());

						if (VelocitySession.Message.m_ieResult.Present)
							switch (VelocitySession.Message.m_ieResult.m_eCode.Value)
							{
								// Only Locked and Unlocked count as answers; true means locked.
								case VelocityMessage.Result.ECode.Locked:
									ICheckLock.ICheckLockVelocitySuccess(this, ClientReference, true);
									break;

								case VelocityMessage.Result.ECode.Unlocked:
									ICheckLock.ICheckLockVelocitySuccess(this, ClientReference, false);
									break;

								default:
									// Any other code is passed on as a failure. Its text is the
									// first inner error's description, or the code's name when the
									// list is empty, e.g. an ItemUnknown result with no inner
									// errors yields "ItemUnknown".
									ICheckLock.ICheckLockVelocityFailed(this, ClientReference, (VelocityMessage.Result.ECode)VelocitySession.Message.m_ieResult.m_eCode, VelocitySession.Message.m_ieResult.m_ieInnerErrors.Count > 0 ? VelocitySession.Message.m_ieResult.m_ieInnerErrors[0].m_sDescription.Value : VelocitySession.Message.m_ieResult.m_eCode.Value.ToString());
									break;
							}

						else
							ICheckLock.ICheckLockVelocityFailed(this, ClientReference, VelocityMessage.Result.ECode.InnerError, "Missing IE: Result");
					}

					else
						ICheckLock.ICheckLockVelocityFailed(this, ClientReference, VelocityMessage.Result.ECode.InnerError, "Failed to decode message");
			}
		}

		/// <summary>
		/// Messages that arrive before the session stops are only logged. Decoding them still
		/// overwrites the shared Message.
		/// </summary>
		void Cynotor.Ng.PortalV2.ISession.ISessionMessage(Object SystemReference, Object ClientReference, CBinaryField Message)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
				if (VelocitySession.Message.Decode(Message))
					cynotor.ng.logtrace.Log("Received unexpected Velocity CheckLock message:\r\n{0}", VelocitySession.Message.ToString());

				else
					cynotor.ng.logtrace.Log("Received unexpected (undecodable) Velocity CheckLock message");
		}
	}
}
