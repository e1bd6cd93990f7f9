namespace Messages
{
    using System;

    /// <summary>
    /// Description of a DotNetCS Messaging message.
    /// </summary>
    public class SMSSenderBackEndMessage : Cynotor.Ng.Messaging.CMessage
    {
        /// <summary>
        /// IE holding the message type.
        /// </summary>
        public SMSSenderBackEndMessage.MessageType ieMessageType;

        /// <summary>
        /// IE holding the explicit result of sending an SMS.
        /// </summary>
        public SMSSenderBackEndMessage.Result ieResult;

        /// <summary>
        /// IE holding the SMS text.
        /// </summary>
        public SMSSenderBackEndMessage.SmsText ieSmsText;

        /// <summary>
        /// IE holding the carrier number.
        /// </summary>
        public SMSSenderBackEndMessage.CarrierNumber ieCarrierNumber;

        /// <summary>
        /// IE holding the caller id.
        /// </summary>
        public SMSSenderBackEndMessage.CallerId ieCallerId;

        /// <summary>
        /// IE holding statistics information for the SMS that was sent, used for billing.
        /// </summary>
        public SMSSenderBackEndMessage.SmsBillingStatisticsInfo ieSmsBillingStatisticsInfo;

        /// <summary>
        /// IE holding the prefix, e.g. calling code for a mobile phone.
        /// </summary>
        public SMSSenderBackEndMessage.Prefix iePrefix;

        /// <summary>
        /// IE holding the destination i.e. target for the SMS, e.g. mobile phone number.
        /// </summary>
        public SMSSenderBackEndMessage.Destination ieDestination;

        /// <summary>
        /// IE holding the username for the SMS that is destined for the backend. 
        /// </summary>
        public SMSSenderBackEndMessage.Username ieUsername;

        /// <summary>
        /// IE holding the carrier ID number, e.g. the SMPP ID.
        /// </summary>
        public SMSSenderBackEndMessage.CarrierId ieCarrierId;

        /// <summary>
        /// IE holding the product information.
        /// </summary>
        public SMSSenderBackEndMessage.ProductInfo ieProductInfo;

        /// <summary>
        /// IE holding the type of SMS request, e.g. MT or MO.
        /// </summary>
        public SMSSenderBackEndMessage.SmsRequestType ieSmsRequestType;

        /// <summary>
        /// IE holding the SMS UTF16 encondig flag.
        /// </summary>
        public SMSSenderBackEndMessage.UTF16Encoding ieUTF16Encoding;

        /// <summary>
        /// IE holding the SMS ID, which identifies an SMS that has been sent on.
        /// </summary>
        public SMSSenderBackEndMessage.SMSID ieSMSID;

        /// <summary>
        /// IE holding the result of an SMS operation.
        /// </summary>
        public SMSSenderBackEndMessage.SmsResult ieSmsResult;

        /// <summary>
        /// IE holding the scheduled date and time for when an SMS should be delivered.
        /// </summary>
        public SMSSenderBackEndMessage.ScheduledDateTime ieScheduledDateTime;

        /// <summary>
        /// IE holding the client date and time for when an SMS should be delivered.
        /// </summary>
        public SMSSenderBackEndMessage.ClientDateTime ieClientDateTime;

        /// <summary>
        /// IE holding carrier information necessary when establishing a connection to a carrier.
        /// </summary>
        public SMSSenderBackEndMessage.CarrierInformation ieCarrierInformation;

        /// <summary>
        /// IE holding the public IP address (i.e. corresponding to the eth4 interface) that has been allocated to the backend.
        /// </summary>
        public SMSSenderBackEndMessage.PublicIpAddress iePublicIpAddress;

        /// <summary>
        /// IE holding the global unique ID.
        /// </summary>
        public SMSSenderBackEndMessage.GUID ieGUID;

        /// <summary>
        /// Empty constructor.
        /// </summary>
        public SMSSenderBackEndMessage()
        {
        }

        /// <summary>
        /// The type of this message.
        /// </summary>
        public class MessageType : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// The actual type of the message.
            /// </summary>
            public Cynotor.Ng.Messaging.CEnumField<EMessageType> eMessageType;
        }

        /// <summary>
        /// The different types of messages.
        /// </summary>
        public enum EMessageType
        {
            /// <summary>
            /// Send SMS request.
            /// </summary>
            eSendSMSMessage = 1 /* W->T */,

            /// <summary>
            /// Delivery report request.
            /// </summary>
            eDeliveryReport = 2 /* T->W */,

            /// <summary>
            /// Schedule SMS.
            /// </summary>
            eScheduleSms = 3 /* W->T */,

            /// <summary>
            /// Response to "Send SMS" request.
            /// </summary>
            eSendSMSMessageResponse = 5 /* T->W */,

            /// <summary>
            /// Request to T, starting configuration session
            /// </summary>
            eConfigurationSession = 10 /* C->T */,

            /// <summary>
            /// Request to T, connecting to the carrier
            /// </summary>
            eConnectToCarrier = 11 /* W->T */,

            /// <summary>
            /// Request to T, close connection to the carrier
            /// </summary>
            eCloseConnectionToCarrier = 12 /* W->T */
        };

        /// <summary>
        /// The enumeration of different explicit results of sending an SMS.
        /// </summary>
        public enum ESmsResult
        {
            /// <summary>
            /// Unknown (e.g. a BT crash).
            /// </summary>
            resUnknown = 0,

            /// <summary>
            /// SMS successfully sent.
            /// </summary>
            resSuccess = 1,

            /// <summary>
            /// Connection failure e.g. no carrier connection available.
            /// </summary>
            resConnectionFail = 2,

            /// <summary>
            /// Failed to process the information in the operator response due to invalid data in the response.
            /// </summary>
            resOperatorFail = 3,

            /// <summary>
            /// Failed to determine the operator.
            /// </summary>
            resUnsupportedOperator = 4,

            /// <summary>
            /// Failed to extract result from operator response.
            /// </summary>
            resExtractResultError = 5,

            /// <summary>
            /// Failed to find a route.
            /// </summary>
            resDatabaseError = 6,

            /// <summary>
            /// Failed to find destination based on prefix.
            /// </summary>
            resNoRoute = 7,

            /// <summary>
            /// SMS IE is missing in message from worker to back end.
            /// </summary>
            resMissingMandatoryParameter = 8,

            /// <summary>
            /// Invalid time zone in scheduled date and time.
            /// </summary>
            resInvalidTimezone = 10,

            /// <summary>
            /// Carrier not supported.
            /// </summary>
            resCarrierNotSupported = 12,

            /// <summary>
            /// Failed to process the delivery report due to something that indicates a malfunctioning carrier.
            /// </summary>
            resOperatorDeliveryReportFail = 13
        }
        
        /// <summary>
        /// The result of sending an SMS.
        /// </summary>
        public class Result : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// true if successful, false otherwise.
            /// </summary>
            public Cynotor.Ng.Messaging.CBoolField bSuccess;

            /// <summary>
            /// Describing string.
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField sDescription;

            /// <summary>
            /// Enumerated explicit result.
            /// </summary>
            public Cynotor.Ng.Messaging.CEnumField<ESmsResult> eSmsResult;
        }

        /// <summary>
        /// SMS text.
        /// </summary>
        public class SmsText : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// String.
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField sSmsText;
        }
        
        /// <summary>
        /// Carrier number (base 10).
        /// </summary>
        public class CarrierNumber : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// The carrier number (presumed between &lt; 0 - 999 &gt; ).
            /// </summary>
            public Cynotor.Ng.Messaging.CUIntField uiCarrierNumber;
        }

        /// <summary>
        /// Caller ID.
        /// </summary>
        public class CallerId : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// String.
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField sCallerId;
        }

        /// <summary>
        /// Statistics information for the carried out SMS operation, used for billing.
        /// </summary>
        public class SmsBillingStatisticsInfo : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// The ISO country code for where the user IP number is registered.
            /// </summary>
            public Cynotor.Ng.Messaging.CEnumField<Cynotor.Country.ECountry> UserIpIsoCountryCode;

            /// <summary>
            /// The Cynotor.Ep.Charge IE, i.e. what was charged for the service.
            /// </summary>
            public Cynotor.Ng.Messaging.CInt64Field Charge;

            /// <summary>
            /// The Cynotor.Ep.ChargeClass IE.
            /// </summary>
            public Cynotor.Ng.Messaging.CIntField ChargeClass;

            /// <summary>
            /// The Seldero.Customer ID.
            /// </summary>
            public Cynotor.Ng.Messaging.CUIntField SelderoCustomer;

            /// <summary>
            /// The Rule ID.
            /// </summary>
            public Cynotor.Ng.Messaging.CEnumField<Cynotor.SPRuleId.ESPRuleId> RuleId;
        }

        /// <summary>
        /// Prefix.
        /// </summary>
        public class Prefix : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// String indicating prefix.
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField sPrefix;
        }

        /// <summary>
        /// Destination.
        /// </summary>
        public class Destination : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// String indicating destination.
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField sDestination;
        }
        
        /// <summary>
        /// Username.
        /// </summary>
        public class Username : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// The username.
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField sUsername;
        }

        /// <summary>
        /// Carrier ID number.
        /// </summary>
        public class CarrierId : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// SMPP ID.
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField sSMPPID;
        }

        /// <summary>
        /// Product information.
        /// </summary>
        public class ProductInfo : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Product number.
            /// </summary>
            public Cynotor.Ng.Messaging.CUIntField usProduct;

            /// <summary>
            /// Product brand.
            /// </summary>
            public Cynotor.Ng.Messaging.CUIntField usBrand;
        }

        /// <summary>
        /// Type of SMS request (e.g. MT or MO).
        /// </summary>
        public class SmsRequestType : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// The SMS request type.
            /// </summary>
            public Cynotor.Ng.Messaging.CEnumField<Messages.Enums.ESmsRequestType> RequestType;
        }

        /// <summary>
        /// UTF16 encoding flag.
        /// </summary>
        public class UTF16Encoding : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// If true - UTF16 encoding.
            /// </summary>
            public Cynotor.Ng.Messaging.CBoolField bUTF16Encoding;
        }

        /// <summary>
        /// SMS ID.
        /// </summary>
        public class SMSID : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// The SMS ID.
            /// </summary>
            public Cynotor.Ng.Messaging.CInt64Field iSMSID;
        }

        /// <summary>
        /// Result of sending an SMS to a carrier.
        /// </summary>
        public class SmsResult : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Status.
            /// </summary>
            public Cynotor.Ng.Messaging.CIntField iStatus;
        }

        /// <summary>
        /// Scheduled date and time for sending an SMS.
        /// </summary>
        public class ScheduledDateTime : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// The scheduled date and time.
            /// </summary>
            public Cynotor.Ng.Messaging.CDateTimeField m_dtSchedule;
        }

        /// <summary>
        /// Client date and time for when to send an SMS.
        /// If time zone does not match the scheduled date and time then rejection of the request should be performed.
        /// </summary>
        public class ClientDateTime : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// The client date and time.
            /// </summary>
            public Cynotor.Ng.Messaging.CDateTimeField m_dtClient;
        }

        /// <summary>
        /// Carrier information.
        /// </summary>
        public class CarrierInformation : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Carrier number.
            /// </summary>
            public Cynotor.Ng.Messaging.CIntField Number;

            /// <summary>
            /// Name.
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField Name;

            /// <summary>
            /// Address.
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField Address;

            /// <summary>
            /// Port.
            /// </summary>
            public Cynotor.Ng.Messaging.CIntField Port;

            /// <summary>
            /// Username.
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField Username;

            /// <summary>
            /// Password.
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField Password;

            /// <summary>
            /// Alphanumeric sender ID.
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField Overrulesenderid;

            /// <summary>
            /// System type.
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField SystemType;

            /// <summary>
            /// Tracing flag.
            /// </summary>
            public Cynotor.Ng.Messaging.CIntField Tracing;
        }

        /// <summary>
        /// IpAddress.
        /// </summary>
        public class PublicIpAddress : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Ip address.
            /// </summary>
            public Cynotor.Ng.Messaging.CInt64Field IpAddress;
        }

        /// <summary>
        /// The global unique ID.
        /// </summary>
        public class GUID : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// The value.
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField Guid;
        }
    }
}
