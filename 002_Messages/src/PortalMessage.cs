/*
 * Defines a portal session message whose kind is start, failed, message or end. Its elements carry
 * a failure description, a session id with a flag for whether the sender created it, and a binary
 * payload. A single instance is created at type initialization.
 */
using Cynotor.Ng.Messaging;
//InternalUsings

namespace Messages
{
    //IncludeIeNameSpaceRef
    public class PortalMessage : CMessage	
	{
	    //IECodeDefinitionBegin
        public class MessageType : CIE
        {
            public enum EMessageType
            {
                SessionStart        = 1,
                SessionFailed       = 2,
                SessionMessage      = 3,
                SessionEnd          = 4
            }
            
			public CEnumField<EMessageType> m_eMessageType;
        }

        public class FailDescription : CIE
        {            
            public CStringField m_sDescription;
        }

        public class SessionId : CIE
        {            
            public CUIntField m_uiId;
            public CBoolField m_bIdCreatedBySender;
        }

        public class PayLoad : CIE
        {       
            public CBinaryField Data;
        }

        public MessageType ieMessageType;    
        public FailDescription ieFailDescription;
        public SessionId ieSessionId;        
        public PayLoad iePayload;
	    //IECodeDefinitionEnd

		//MessageFactoryBegin
        private static PortalMessage _instance = new PortalMessage();
        /// <summary>
        /// Internal rather than public, so only code in the same assembly can reach the shared
        /// instance.
        /// </summary>
        internal static PortalMessage Instance { get { return _instance; } }
        //MessageFactoryEnd
	}
}
