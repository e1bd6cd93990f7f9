/*
 * Declares the local-access message as nested information-element (CIE) types, each holding typed
 * fields, with one public field per element on the message itself. EMessageType tells which of
 * five request or response kinds a message is. The other elements carry a result, a country, an
 * operator code, a phone number and an allow flag. One instance is created when the type is
 * initialized and handed out by Instance.
 */
using Cynotor.Ng.Messaging;
using static Cynotor.Ng.Misc.NumberPlan;

//InternalUsings

namespace Messages
{
    //IncludeIeNameSpaceRef
    public class LocalAccessMessage : CMessage    
    {									
        //IECodeDefinitionBegin
        public class MessageType : CIE
        {
            public enum EMessageType
            {
                /// <summary>
                /// Each kind has an explicit number, so reordering members leaves values unchanged;
                /// a new kind needs an unused number.
                /// </summary>
                NumberRequest = 1,
                NumberResponse = 2,                
                DestinationRequest = 3,
                DestinationResponse = 4,
                AllowRequest = 5           
            }
            
			public CEnumField<EMessageType> m_eMessageType;
		}

        public class Result : CIE
        {
            public CBoolField Success;
            public CStringField Description;          
        }

        public class IsoCountryCode : CIE
        {
            public CEnumField<ECountry> Value;
        }

        public class PhoneNumber : CIE
        {
            public CStringField Value;
        }

        public class OperatorCode : CIE
        {            
            public CIntField Value;
        }

        public class LocalAccessAllowed : CIE
        {
            public CBoolField Allowed;
        }

        public MessageType ieMessageType;
        public Result ieResult;
        public IsoCountryCode ieIsoCountryCode;        
        public OperatorCode ieOperatorCode;
        public PhoneNumber iePhoneNumber;
        public LocalAccessAllowed ieLocalAccessAllowed;
        //IECodeDefinitionEnd

        //MessageFactoryBegin
        private static LocalAccessMessage _instance = new LocalAccessMessage();
        /// <summary>
        /// Returns the same object on every call, so values set on its element fields are seen by
        /// every other caller of Instance.
        /// </summary>
        public static LocalAccessMessage Instance { get { return _instance; } }
        //MessageFactoryEnd
	}
}
