/*
 * Holds what every velocity request shares: the item's identity, the portal session reference and
 * a cancelled flag. It also provides helpers that build the hash key and read velocities from a
 * reply. One static message object serves all sessions, both for encoding requests and for
 * decoding replies, so its contents last only until the next session uses it.
 */
using System.Collections.Generic;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.PortalV2;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Velocity.Private
{
	internal abstract class VelocitySession
	{
		protected readonly object 							ClientReference;
		protected readonly uint								ItemType;
		protected readonly string							ItemInfo;
		protected readonly uint?							EventType;
		protected readonly string							SearchReference;
		/// <summary>
		/// Set by a subclass's StartSession call and cleared when the session fails or stops, so a
		/// non-null value means a portal session may still be open.
		/// </summary>
		protected object									SystemReferenceSession;
		internal static readonly Messages.VelocityMessage	Message = new Messages.VelocityMessage();

		public bool IsCancelled { get; private set; }

		internal VelocitySession(object ClientReference, uint ItemType, string ItemInfo, uint? EventType = null, string SearchReference = null)
		{
			this.ClientReference				= ClientReference;
			this.ItemType						= ItemType;
			this.ItemInfo						= ItemInfo;
			this.EventType						= EventType;
			this.SearchReference				= SearchReference;
		}

		internal abstract void Start();

		protected void GetHash(uint itemType, string itemInfo, out string HashText, out ulong Hash)
		{
			// For item type 3 and info "abc", the text is "3:abc". Only UHash1 of its MD5 result
			// is kept as the 64-bit hash.
			HashText							= string.Format("{0}:{1}", itemType, itemInfo);
			Encryption.Md5.Result				Result = cynotor.ng.encryption.md5.Get(HashText);
			Hash								= Result.UHash1;
		}

		protected IEnumerable<VelocityResult> GetVelocities(Messages.VelocityMessage Message)
		{
			List<VelocityResult> Velocities = new List<VelocityResult>();
			// Flattens every event's velocities from the shared message into one list. For
			// example, 2 events with 3 and 1 velocities give 4 results, each tagged with its event
			// type.
			for (int EventIndex = 0; EventIndex < VelocitySession.Message.m_ieEvents.Count; EventIndex++)
			{
				for (int VelocityIndex = 0; VelocityIndex < VelocitySession.Message.m_ieEvents[EventIndex].m_ieVelocities.Count; VelocityIndex++)
				{
					VelocityResult Velocity						= new VelocityResult();
					Velocity.EventType							= (uint)VelocitySession.Message.m_ieEvents[EventIndex].m_uiType;
					Velocity.VelocityType						= (uint)VelocitySession.Message.m_ieEvents[EventIndex].m_ieVelocities[VelocityIndex].m_uiType;
					Velocity.Count								= (uint)VelocitySession.Message.m_ieEvents[EventIndex].m_ieVelocities[VelocityIndex].m_uiCount;
					Velocity.Value								= (long)VelocitySession.Message.m_ieEvents[EventIndex].m_ieVelocities[VelocityIndex].m_i64Sum;
					Velocities.Add(Velocity);
				}
			}
			return Velocities;
		}

		internal void Cancel()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Velocity, this))
			{
				// The flag is set before cancelling, so callbacks that arrive afterwards drop
				// their result instead of notifying the client.
				IsCancelled								= true;
				if (SystemReferenceSession != null)
				{
					cynotor.ng.portalV2.session.Cancel(ref SystemReferenceSession);
				}
			}
		}
	}
}
