/*
 * Sets or clears a lock on an item on the Velocity server through a PortalV2 session. Start builds
 * a Lock or Unlock request, chosen by Block, with a duration in seconds, in the shared Message and
 * routes it by the item's distribution id. The ISession callbacks report Success to the ILock
 * client and every other outcome as a failure. A session that cannot be opened is failed from a
 * thread-pool thread.
 */
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.PortalV2;
using Cynotor.Ng.Velocity.Messages;
using System;
using Cynotor.Ng.ThreadPool;
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Velocity.Private
{
	class SetLock : VelocitySession, ISession
	{
		readonly ILock ILock;
		/// <summary>
		/// Lock length in seconds, sent in the Duration element for both Lock and Unlock requests.
		/// </summary>
		private readonly UInt32 Duration;
		/// <summary>
		/// True sends a Lock request and false sends an Unlock request.
		/// </summary>
		private readonly Boolean Block;

		public SetLock(Object ClientReference, ILock ILock, UInt32 ItemType, String ItemInfo, UInt32 Duration, Boolean Block)
			: base(ClientReference, ItemType, ItemInfo)
		{
			this.ILock = ILock;
			this.Duration = Duration;
			this.Block = Block;
		}

		internal override void Start()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
			{
				string DistributionId;
				UInt64 Hash;
				GetHash(ItemType, ItemInfo, out DistributionId, out Hash);

				// The shared static Message is cleared so that only this request's elements are
				// sent.
				Message.Clear();
				Message.m_ieMessageType.Present = true;
				Message.m_ieMessageType.m_eMessageType = Block ? VelocityMessage.MessageType.EMessageType.Lock : VelocityMessage.MessageType.EMessageType.Unlock;
				Message.m_ieItem.Present = true;
				Message.m_ieItem.m_uiType = ItemType;
				Message.m_ieItem.m_sInfo = ItemInfo;
				Message.m_ieItem.m_ui64Hash = Hash;
				// A null SearchReference is sent as an empty string.
				Message.m_ieItem.m_sSearchReference = SearchReference ?? "";
				Message.m_ieDuration.Present = true;
				Message.m_ieDuration.m_uiSeconds = Duration;

				cynotor.ng.logtrace.FwTrace(Activity.Velocity, "Sending Lock message:\r\n{0}", Message.ToString());

				// When StartSession fails, the client's failure callback runs on a separate
				// "VelocityCallback" thread under the global synchronization lock, because no
				// portal callback will come.
				if (!cynotor.ng.portalV2.StartSession(VelocityImplementation.Instance.SystemReferenceVelocityPortal, DistributionId, EDistributionSpecifier.eMD5, Message, this, ClientReference, out SystemReferenceSession))
					cynotor.ng.threadpool.StartThread("VelocityCallback", () =>
					{
						lock (cynotor.ng.synchronization)
							using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
								ILock.ILockVelocityFailed(this, ClientReference, VelocityMessage.Result.ECode.InnerError, "Failed to send Lock message to VelocityServer");
					});
			}
		}

		void Cynotor.Ng.PortalV2.ISession.ISessionFailed(Object SystemReference, Object ClientReference, String sError)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
			{
				// The session reference is cleared even when the session was cancelled.
				SystemReferenceSession = null;

				if (!IsCancelled)
					ILock.ILockVelocityFailed(this, ClientReference, VelocityMessage.Result.ECode.InnerError, sError);
			}
		}

		void Cynotor.Ng.PortalV2.ISession.ISessionStopped(Object SystemReference, Object ClientReference, CBinaryField Message)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
			{
				SystemReferenceSession = null;

				// Replies to cancelled sessions are dropped without a client callback.
				if (!IsCancelled)
					if (VelocitySession.Message.Decode(Message))
					{
						cynotor.ng.logtrace.FwTrace(Activity.Velocity, "Received Lock response:\r\n{0}", VelocitySession.Message.ToString());

						if (VelocitySession.Message.m_ieResult.Present)
							if ((VelocityMessage.Result.ECode)VelocitySession.Message.m_ieResult.m_eCode == VelocityMessage.Result.ECode.Success)
								ILock.ILockVelocitySuccess(this, ClientReference);

							else
								ILock.ILockVelocityFailed(this, ClientReference, (VelocityMessage.Result.ECode)VelocitySession.Message.m_ieResult.m_eCode, VelocitySession.Message.m_ieResult.m_ieInnerErrors.Count > 0 ? VelocitySession.Message.m_ieResult.m_ieInnerErrors[0].m_sDescription.Value : VelocitySession.Message.m_ieResult.m_eCode.Value.ToString());

						else
							ILock.ILockVelocityFailed(this, ClientReference, VelocityMessage.Result.ECode.InnerError, "Missing IE: Result");
					}

					else
						ILock.ILockVelocityFailed(this, ClientReference, VelocityMessage.Result.ECode.InnerError, "Failed to decode message");
			}
		}

		/// <summary>
		/// Messages before the session stops are logged only; decoding them overwrites the shared
		/// Message.
		/// </summary>
		void Cynotor.Ng.PortalV2.ISession.ISessionMessage(Object SystemReference, Object ClientReference, CBinaryField Message)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
				if (VelocitySession.Message.Decode(Message))
					cynotor.ng.logtrace.Log("Received unexpected Velocity Lock message:\r\n{0}", VelocitySession.Message.ToString());

				else
					cynotor.ng.logtrace.Log("Received unexpected (undecodable) Velocity Lock message");
		}
	}
}
