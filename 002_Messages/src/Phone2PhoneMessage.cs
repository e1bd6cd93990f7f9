/*
 * Describes a phone-to-phone call message built from nested CIE element types. They carry the
 * message kind, a call id, the A and B numbers, charge data for each side, and a total charge with
 * duration. Further elements record how and where the call ended, caller-ID data and a
 * service-processor name. The message holds one public field per element. Its EMessageType
 * separates session start, its response and stop from the dialing, ringing and connected progress
 * of each side. One shared instance is built at type initialization and returned by Instance.
 */
using Cynotor.Ng.Messaging;

//InternalUsings

namespace Messages
{
  	//IncludeIeNameSpaceRef
  	public class Phone2PhoneMessage : CMessage	
	{
	    //IECodeDefinitionBegin
        public class MessageType : CIE
        {
            public enum EMessageType
            {
                /// <summary>
                /// Session control takes 1 to 3 and call progress takes 4 to 9, with the A side (4
                /// to 6) and the B side (7 to 9) each ordered dialing, ringing, connected.
                /// </summary>
                SessionStart = 1,
                SessionStartResponse = 2,
                SessionStop = 3,
                ASideDialing = 4,
                ASideRinging = 5,
                ASideConnected = 6,
                BSideDialing = 7,
                BSideRinging = 8,
                BSideConnected = 9,
            }
            
			public CEnumField<EMessageType> m_eMessageType;
		}

        public class IECallId : CIE
        {        
            public CUIntField m_uiId;
        }

        public class ANumber : CIE
        {
            public CStringField m_sNumber;                    
        }

        public class BNumber : CIE
        {
            public CStringField m_sNumber;                    
        }

        public class ChargeInfoA : CIE
        {
            public CUInt64Field m_ui64SetupCharge;
            public CUInt64Field m_ui64Tariff;
            public CUIntField m_uiTariffInterval;
        }

        /// <summary>
        /// Same three fields as ChargeInfoA but a separate element type, so the message can hold
        /// charge data for both sides at once in ieChargeInfoA and ieChargeInfoB.
        /// </summary>
        public class ChargeInfoB : CIE
        {
            public CUInt64Field m_ui64SetupCharge;
            public CUInt64Field m_ui64Tariff;
            public CUIntField m_uiTariffInterval;
        }

        public class TotalChargeForCall : CIE
        {
            /// <summary>
            /// Signed, unlike the unsigned setup charge and tariff fields, so this total can hold a
            /// negative value.
            /// </summary>
            public CInt64Field m_i64Charge;
            public CUIntField m_uiCallDuration;
        }

        public class EndCause : CIE
        {
            /// <summary>
            /// Values 0 to 7 match SimpleCallControlMessage.EndCause.EEndCause by name and number;
            /// 8 and 9 exist only here, so casting 8 to that other enum yields a value with no
            /// named member.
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
                BalancetooLow = 7,
                InvalidNumber = 8,
                ServiceNotAllowdForThisLabel = 9
            }

            public CEnumField<EEndCause> m_eEndCause;
        }

        public class CEndLocation : CIE
        {
            public enum EEndLocation
            {
                Unknown = 0, 
                Client = 1, //Client is the general name for a SoftDialer client that tries to call a number
                RemoteNetwork = 2, //CallServer
                LocalNetworkSP = 3, //ServiceProcessor
                LocalClient = 4, // Client is set terminton
                OtherClient = 5, // Client is set termination
                ASideRemoteNetwork = 6, // NetwrokServer sets Callserver termination
                BSideRemoteNetwork = 7, // NetwrokServer sets Callserver termination
                Initiator = 8, // Client init termination,
                LocalNetworkCS = 9,
                LocalNetworkUS = 10,
                LocalNetworkSS = 11,
            }
            public CEnumField<EEndLocation> m_eEndLocation;
        }

        public class CallerID : CIE
        {
            public CStringField m_sCallerID;            
        }

        /// <summary>
        /// Has no fields, so it carries no data of its own.
        /// </summary>
        public class CallerIDPresentationRestricted : CIE
        {
        }

        public class ServiceProcessor : CIE
        {            
            public CStringField m_sServiceProcessor;
        }

		public MessageType ieMessageType;
        public IECallId ieCallId;
        public ANumber ieANr;
        public BNumber ieBNr;
        public ChargeInfoA ieChargeInfoA;
        public ChargeInfoB ieChargeInfoB;
        public TotalChargeForCall ieTotalCharge;
        public EndCause ieEndCause;
        public CEndLocation ieEndLocation;
        public CallerID ieCallerID;
        public CallerIDPresentationRestricted ieCallerIDPresentationRestricted;
        public ServiceProcessor ieServiceProcessor;
	    //IECodeDefinitionEnd
	
		//MessageFactoryBegin
        private static Phone2PhoneMessage _instance = new Phone2PhoneMessage();
        public static Phone2PhoneMessage Instance { get { return _instance; } }
        //MessageFactoryEnd
	}
}
