using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Velocity.Messages
{
	/// <summary>
	/// Request and reply between the velocity client (Cynotor.Ng.Velocity) and VelocityServerNg. One message
	/// per session: the request carries MessageType and Item (plus SetEvent, Events or Duration by type), the
	/// reply carries Result and, for the velocity requests, the Events with their velocities.
	/// The field names and order are read by CMessage, so renaming or reordering them changes the message.
	/// </summary>
	public class VelocityMessage : CMessage
	{
		public VelocityMessage()
		{
		}

		#region Messages

		public class MessageType : CIE
		{
			/// <summary>
			/// The numeric values go on the wire and must match the server.
			/// </summary>
			public enum EMessageType
			{
				GetEvent = 1,
				SetEvent = 2,
				ResetEvent = 3,
				Lock = 4,
				Unlock = 5,
				CheckLock = 6
			}

			public CEnumField<EMessageType> m_eMessageType;
		}

		/// <summary>
		/// The item the counters or the lock belong to; the hash is the MD5 of "type:info".
		/// </summary>
		public class Item : CIE
		{
			public CUIntField m_uiType;
			public CStringField m_sInfo;
			public CUInt64Field m_ui64Hash;
			public CStringField m_sSearchReference;
		}

		/// <summary>
		/// One occurrence to add: event type, count and value at a time (all-zero time: the server's now),
		/// with limits per velocity type whose excess is reported as ConditionHit.
		/// </summary>
		public class SetEvent : CIE
		{
			public class Condition : CIE
			{
				public CUIntField m_uiVeloType;
				public CUInt64Field m_ui64Max;
			}

			public CUIntField m_uiType;
			public CUIntField m_uiCount;
			public CUInt64Field m_ui64Value;
			public CDateTimeField m_cTime;
			public CIEArray<Condition> m_ieMaxCountConditions;
			public CIEArray<Condition> m_ieMaxValueConditions;
		}

		/// <summary>
		/// The counter of one velocity type (time window) of an event: number of events and sum of values.
		/// </summary>
		public class EventVelocity : CIE
		{
			public CUIntField m_uiType;
			public CUIntField m_uiCount;
			public CInt64Field m_i64Sum;
		}

		/// <summary>
		/// An event type; in a request it selects the event, in a reply it carries its velocities.
		/// </summary>
		public class Event : CIE
		{
			public CUIntField m_uiType;
			public CIEArray<EventVelocity> m_ieVelocities;
		}

		/// <summary>
		/// Lock time in seconds.
		/// </summary>
		public class Duration : CIE
		{
			public CUIntField m_uiSeconds;
		}

		public class InnerError : CIE
		{
			public CStringField m_sDescription;
		}

		public class Result : CIE
		{
			/// <summary>
			/// The numeric values go on the wire and must match the server. Locked and Unlocked answer
			/// CheckLock; Locked also answers a Lock of an item another holder has locked.
			/// </summary>
			public enum ECode
			{
				Success = 0,
				ConditionHit = 1,
				InnerError = 2,
				ItemUnknown = 3,
				EventUnknown = 4,
				Locked = 5,
				Unlocked = 6
			}

			public CEnumField<ECode> m_eCode;
			public CIEArray<InnerError> m_ieInnerErrors;
		}

		#endregion

		public MessageType m_ieMessageType;
		public Item m_ieItem;
		public SetEvent m_ieSetEvent;
		public CIEArray<Event> m_ieEvents;
		public Duration m_ieDuration;
		public Result m_ieResult;
	}
}
