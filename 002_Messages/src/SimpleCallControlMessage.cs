/*
 * Defines a simple call-control message whose kind runs Start, Ringing, Connected, End. Its
 * elements hold the A and B numbers, a field-less element for the A number's presentation, and an
 * end cause. Each element is a nested CIE type with one public field on the message, and Instance
 * returns one object created at type initialization.
 */
using Cynotor.Ng.Messaging;
//InternalUsings

namespace Messages
{   
    //IncludeIeNameSpaceRef
    public class SimpleCallControlMessage : CMessage
    {
        //IECodeDefinitionBegin
        public class MessageType : CIE
        {
            public enum EMessageType
            {
                Start = 1,
				Ringing = 2,
                Connected = 3,                                
                End = 4
            }
            
			public CEnumField<EMessageType> m_eMessageType;
		}

        public class ANumber : CIE
        {            
            public CStringField m_sNumber;
        }

        /// <summary>
        /// Holds no fields, so it conveys nothing beyond the element itself.
        /// </summary>
        public class ANumberPresentationNotAllowed : CIE
        {            
        }
		
		public class BNumber : CIE
        {
            public CStringField m_sNumber;
        }
		
		public class EndCause : CIE
        {
            /// <summary>
            /// Stops at 7; the end cause in Phone2PhoneMessage keeps the same numbering and adds 8
            /// and 9.
            /// </summary>
            public enum EEndCause
            {
                Undefined = 0,
                Normal = 1,
                Busy = 2,
                NoAnswer = 3,
                SystemFailure = 4,
                ExternalProtocolCause = 5,
                NotFound = 6,
                BalancetooLow = 7
            }
            
            public CEnumField<EEndCause> m_eEndCause;
        }

        public MessageType ieMessageType;    
        public ANumber ieANumber;
        public ANumberPresentationNotAllowed ieANumberPresentationNotAllowed;
        public BNumber ieBNumber;
        public EndCause ieEndCause;
        //IECodeDefinitionEnd

        //MessageFactoryBegin
        private static SimpleCallControlMessage _instance = new SimpleCallControlMessage();
        public static SimpleCallControlMessage Instance { get { return _instance; } }
        //MessageFactoryEnd
    }
}
