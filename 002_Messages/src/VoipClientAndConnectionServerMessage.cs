using Cynotor.Ng.Messaging;


namespace Messages
{
	/// <summary>
	/// Wrapper for client and connection server signalling. Each element holds one complete inner
	/// message, either in a CMessageField or as a plain version or flag element.
	/// </summary>
	public class VoipClientAndConnectionServerMessage : CMessage
	{
		public static VoipClientAndConnectionServerMessage Instance { get { return _instance; } }

		private static VoipClientAndConnectionServerMessage _instance = new VoipClientAndConnectionServerMessage();

		public VoipClientAndConnectionServerMessage()
		{
		}

		#region Message-Specific Enumerations (to select IE repetition)

		#region UserAccountMessage
		// Content of message moved to UserAccountMessage.cs in this directory
		public class UserAccountMessage : CIE
		{
			public CMessageField<Messages.UserAccountMessage> Message;
		}
		#endregion
	
		#region CallControlMessage
		public class CallControlMessage : CIE
		{
			public CMessageField<Messages.CallControlMessage> Message;
		}
		#endregion

		#region P2PMessage
		/// <summary>
		/// Phone2PhoneMessage has no nested namesake here, so it is used without the Messages.
		/// prefix.
		/// </summary>
		public class CPhone2PhoneMessage : CIE
		{
			public CMessageField<Phone2PhoneMessage> Message;
		}
		#endregion

		#region DCSignallingMessage
		public class LocalAccessMessage : CIE
		{
			public CMessageField<GsmProxyMessage> Message;
		}
		#endregion

		#region SmsMessage
		// Content of message moved to SmsMessage.cs in this directory
		public class SmsMessage : CIE
		{
			public CMessageField<Messages.SmsMessage> Message;
		}
		#endregion

		#region VCCBVersion
		public class VCCBVersion : CIE
		{
			/// <summary>
			/// Max and min are two separate fields. Nothing in this element checks that
			/// m_iVersionMin &lt;= m_iVersionMax.
			/// </summary>
			public CIntField m_iVersionMax;
			public CIntField m_iVersionMin;
		}
		#endregion

		#region AckRequest
		/// <summary>
		/// This element has no fields, so it can only convey whether it is present.
		/// </summary>
		public class AckRequest : CIE
		{
		}
		#endregion

		#region AckResponse
		/// <summary>
		/// Like AckRequest, this element carries no data beyond its presence.
		/// </summary>
		public class AckResponse : CIE
		{
		}
		#endregion

		#region Portal
		public class PortalMessage : CIE
		{
			public CMessageField<Messages.PortalMessage> Message;
		}
		#endregion

		#region OverruleClientPublicIpAddress
		public class OverruleClientPublicIpAddress : CIE
		{
			/// <summary>
			/// Marked BackwardsCompatible, the only such field in this message.
			/// </summary>
			[BackwardsCompatible()]
			public CIPv64AddressField Address;
		}
		#endregion

		#region ErrorServerMessage
		public class ErrorServerMessage : CIE
		{
			public CMessageField<Messages.ErrorServerMessage> mMessage;
		}
		#endregion

		#endregion

		#region Attributes

		// Assigned to a UserAccountMessage
		public UserAccountMessage ieUserAccountMessage;
		
		// Assigned to a CallControlMessage
		public CallControlMessage ieCallControlMessage;
		
		// Assigned to a CPhone2PhoneMessage
		public CPhone2PhoneMessage iePhone2PhoneMessage;
		
		public LocalAccessMessage ieLocalAccessMessage;
		
		// Assigned to a SmsMessage
		public SmsMessage ieSmsMessage;
		
		// Assigned to a VCCBVersion
		public VCCBVersion ieVCCBVersion;
		
		// Assigned to a AckRequest
		public AckRequest ieAckRequest;
		
		// Assigned to a AckResponse
		public AckResponse ieAckResponse;
		
		// Assigned to a PortalMessage
		public PortalMessage iePortalMessage;
		
		// Assigned to a OverruleClientPublicIpAddress
		public OverruleClientPublicIpAddress ieOverruleClientPublicIpAddress;

		// Assigned to a ErrorServerMessage
		public ErrorServerMessage ieErrorServerMessage;
		#endregion	
	}
}
