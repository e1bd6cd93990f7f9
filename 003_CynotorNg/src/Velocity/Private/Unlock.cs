/*
 * Sends an Unlock request for one item to the velocity server and reports the outcome to an
 * IUnlock client. Start fills the shared VelocitySession message with the item's type, text and
 * hash, then opens a portalV2 session keyed by the hash text. The reply arrives in
 * ISessionStopped, where only a Success code counts as success and every other outcome goes to
 * IUnlockVelocityFailed. Once Cancel has run, replies and failures are dropped without notifying
 * the client.
 */
using Cynotor.Ng.Messaging;
using Cynotor.Ng.PortalV2;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.PortalV2.Signaling;
using Cynotor.Ng.TimersV2;
using Cynotor.Ng.Velocity.Private;
using Messages = Cynotor.Ng.Velocity.Messages;


namespace Cynotor.Ng.Velocity.Private
{
	internal class Unlock : VelocitySession, ISession
	{
		private readonly IUnlock							IUnlock;


		public Unlock(object ClientReference, IUnlock IUnlock, uint ItemType, string ItemInfo)
			: base(ClientReference, ItemType, ItemInfo, null, null)
		{
			this.IUnlock					= IUnlock;
		}


		internal override void Start()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
			{
				string Item;
				ulong Hash;
				GetHash(ItemType, ItemInfo, out Item, out Hash);

				Message.Clear();
				Message.m_ieMessageType.Present							= true;
				Message.m_ieMessageType.m_eMessageType					= Messages.VelocityMessage.MessageType.EMessageType.Unlock;
				Message.m_ieItem.Present								= true;
				Message.m_ieItem.m_uiType								= ItemType;
				Message.m_ieItem.m_sInfo								= ItemInfo;
				Message.m_ieItem.m_ui64Hash								= Hash;
				// SearchReference is always null for Unlock, so an empty string is sent.
				Message.m_ieItem.m_sSearchReference						= SearchReference ?? string.Empty;

				cynotor.ng.logtrace.FwTrace(Activity.Velocity, "Sending Unlock message:\r\n{0}", Message.ToString());
				// Uses the same "ItemType:ItemInfo" key text as the other velocity sessions for
				// the same item.
				if (!cynotor.ng.portalV2.StartSession(VelocityImplementation.Instance.SystemReferenceVelocityPortal, Item, EDistributionSpecifier.eMD5, Message, this, ClientReference, out SystemReferenceSession))
				{
					// Failure to open the session is reported from a pool thread under the shared
					// lock, not from inside Start.
					cynotor.ng.threadpool.StartThread("VelocityCallback", delegate
					{
						lock (cynotor.ng.synchronization)
						{
							using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
							{
								IUnlock.IUnlockVelocityFailed(this, ClientReference, Messages.VelocityMessage.Result.ECode.InnerError, "Failed to send Unlock message to VelocityServer");
							}
						}
					});
				}
			}
		}


		void ISession.ISessionFailed(object SystemReference, object ClientReference, string sError)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
			{
				// Cleared so that a later Cancel does not target the finished session.
				SystemReferenceSession = null;
				if (!IsCancelled)
					IUnlock.IUnlockVelocityFailed(this, ClientReference, Messages.VelocityMessage.Result.ECode.InnerError, sError);
			}
		}


		void ISession.ISessionStopped(object SystemReference, object ClientReference, CBinaryField Message)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
			{
				SystemReferenceSession = null;
				if (!IsCancelled)
				{
					if (VelocitySession.Message.Decode(Message) == true)
					{
						cynotor.ng.logtrace.FwTrace(Activity.Velocity, "Received Unlock response:\r\n{0}", VelocitySession.Message.ToString());
						if (VelocitySession.Message.m_ieResult.Present)
						{
							// An unlock returns no velocities. Any code other than Success is a
							// failure, reported with the first inner error's description or, if
							// there is none, the code's name.
							if (VelocitySession.Message.m_ieResult.m_eCode.Value == Messages.VelocityMessage.Result.ECode.Success)
								IUnlock.IUnlockVelocitySuccess(this, ClientReference);
							else
								IUnlock.IUnlockVelocityFailed(this, ClientReference, VelocitySession.Message.m_ieResult.m_eCode.Value, VelocitySession.Message.m_ieResult.m_ieInnerErrors.Count > 0 ? VelocitySession.Message.m_ieResult.m_ieInnerErrors[0].m_sDescription.Value : VelocitySession.Message.m_ieResult.m_eCode.Value.ToString());
						}
						else
							IUnlock.IUnlockVelocityFailed(this, ClientReference, Messages.VelocityMessage.Result.ECode.InnerError, "Missing IE: Result");
					}
					else
						IUnlock.IUnlockVelocityFailed(this, ClientReference, Messages.VelocityMessage.Result.ECode.InnerError, "Failed to decode message");
				}
			}
		}


		void ISession.ISessionMessage(object SystemReference, object ClientReference, CBinaryField Message)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
			{
				// Extra messages during the session are only logged and never reach the client.
				if (VelocitySession.Message.Decode(Message) == true)
					cynotor.ng.logtrace.Log("Received unexpected Velocity Unlock message:\r\n{0}", VelocitySession.Message.ToString());
				else
					cynotor.ng.logtrace.Log("Received unexpected (undecodable) Velocity Unlock message");
			}
		}
	}
}
