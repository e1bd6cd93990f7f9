/*
 * Defines an SMS message whose kind is either request or response. Its elements hold the A and B
 * numbers, the text, an identifier kept as a string, a result and a character count. The result
 * pairs an ESmsResult code with an optional error string. Each element is a nested CIE type
 * referenced by one public field, and a single shared instance is exposed through Instance.
 */
using System;
using Cynotor.Ng.Messaging;

//InternalUsings

namespace Messages
{
    //IncludeIeNameSpaceRef
    public class SmsMessage : CMessage	
	{
	    //IECodeDefinitionBegin
        public class MessageType : CIE
        {
            public enum EMessageType
            {
                SmsRequest = 1,
                SmsResponse = 2
            }

            public CEnumField<EMessageType> m_eMessageType;
        }

        public class ANumber : CIE
        {
            public CStringField m_sNumber;
        }

        public class BNumber : CIE
        {
            public CStringField m_sNumber;
        }

        public class Text : CIE
        {
            public CStringField m_sText;
        }

        /// <summary>
        /// Inside SmsMessage the simple name Guid resolves to this nested class rather than
        /// System.Guid, so code here must write System.Guid in full to use the system type.
        /// </summary>
        public class Guid : CIE
        {
            public CStringField m_sGuid;
        }

        public class Result : CIE
        {
            /// <summary>
            /// Unknown is 0, the default value of the enum, while Success is 1.
            /// </summary>
            public enum ESmsResult
            {	
                Unknown = 0,
                Success = 1,
                ConnectionFail = 2,
                OperatorFail = 3,
                UnsupportedOperator = 4,
                ExtractResultError = 5,
                DatabaseError = 6,
                NoRoute = 7,
                MissingMandatoryParameter = 8,
                SystemInMaintenance = 9,
                InvalidTimezone = 10,
                MaxScheduleTimeExceeded = 11,
                CarrierNotSupported = 12,
                OperatorDeliveryReportFail = 13,
                ServerError = 14,
                BalanceTooLow = 15,
                ServiceNotAllowedForThisLabel = 16
            }

            public CEnumField<ESmsResult> m_eResult;
            public CStringField m_sOptionalError;
        }
        
        public class CharactedCount : CIE
        {
            public CUIntField m_uiCharacterCount;
        }

        public MessageType ieMessageType;
        public ANumber ieANr;
        public BNumber ieBNr;
        public Text ieText;
        public Guid ieGuid;
        public Result ieResult;
        public CharactedCount ieCharacterCount;
	    //IECodeDefinitionEnd
		
        //MessageFactoryBegin
        private static SmsMessage _instance = new SmsMessage();
        public static SmsMessage Instance { get { return _instance; } }
        //MessageFactoryEnd
	}
}
