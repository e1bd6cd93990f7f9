namespace Messages
{
    using System;

    /// <summary>
    /// Description of a DotNetCS Messaging message.
    /// </summary>
    public class SMSSenderFrontEndMessage : Cynotor.Ng.Messaging.CMessage
    {
        /// <summary>
        /// IE holding the message type.
        /// </summary>
        public SMSSenderFrontEndMessage.MessageType ieMessageType;

        /// <summary>
        /// IE holding the explicit result of sending an SMS.
        /// </summary>
        public SMSSenderFrontEndMessage.Result ieResult;

        /// <summary>
        /// IE holding the encoded binary SMS message, i.e. an SMS in its binary format.
        /// </summary>
        public Cynotor.Ng.Messaging.CIEArray<SMSSenderFrontEndMessage.EncodedBinarySmsMessage> ieEncodedBinaryMessage;

        /// <summary>
        /// IE holding the carrier number.
        /// </summary>
        public SMSSenderFrontEndMessage.CarrierNumber ieCarrierNumber;

        /// <summary>
        /// IE holding the prefix, e.g. calling code for a mobile phone.
        /// </summary>
        public SMSSenderFrontEndMessage.Prefix iePrefix;

        /// <summary>
        /// IE holding the destination, i.e. target for an SMS, e.g mobile phone number.
        /// </summary>
        public SMSSenderFrontEndMessage.Destination ieDestination;

        /// <summary>
        /// IE holding several destinations for an SMS, i.e. a multicast. 
        /// </summary>
        public Cynotor.Ng.Messaging.CIEArray<SMSSenderFrontEndMessage.MultiDestination> ieMultipleDestinations;

        /// <summary>
        /// IE holding multiple parts of a single SMS that has been split up to fit different domains/streams.
        /// </summary>
        public SMSSenderFrontEndMessage.MultiPart ieMultiPart;

        /// <summary>
        /// IE holding the caller id.
        /// </summary>
        public SMSSenderFrontEndMessage.CallerId ieCallerId;

        /// <summary>
        /// IE holding the UTF16 encoding flag.
        /// </summary>
        public SMSSenderFrontEndMessage.UTF16Encoding ieUTF16Encoding;

        /// <summary>
        /// IE holding the SMS ID, which identifies an SMS that has been sent on.
        /// </summary>
        public SMSSenderFrontEndMessage.SMSID ieSMSID;

        /// <summary>
        /// IE holding the result of an SMS operation.
        /// </summary>
        public SMSSenderFrontEndMessage.SmsResult ieSmsResult;

        /// <summary>
        /// IE holding the carrier ID number, e.g. an SMPP ID.
        /// </summary>
        public SMSSenderFrontEndMessage.CarrierId ieCarrierId;

        /// <summary>
        /// Empty constructor.
        /// </summary>
        public SMSSenderFrontEndMessage()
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
        /// Different kinds of messages.
        /// </summary>
        public enum EMessageType
        {
            /// <summary>
            /// Send SMS message.
            /// </summary>
            eSendSMSMessage = 1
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
        /// Encoded binary SMS message.
        /// </summary>
        public class EncodedBinarySmsMessage : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Byte stream
            /// </summary>
            public Cynotor.Ng.Messaging.CByteField btMessageByte;
        }

        /// <summary>
        /// Carrier number (base 10).
        /// </summary>
        public class CarrierNumber : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// The carrier number (presumably between &lt; 0 - 999 &gt; ).
            /// </summary>
            public Cynotor.Ng.Messaging.CUIntField uiCarrierNumber;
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
        /// One of N(multi) destinations for an SMS.
        /// </summary>
        public class MultiDestination : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// String indicating destination.
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField sDestination;
        }

        /// <summary>
        /// Multiple parts of the same SMS.
        /// </summary>
        public class MultiPart : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Number of parts.
            /// </summary>
            public Cynotor.Ng.Messaging.CUIntField uiPartCount;

            /// <summary>
            /// Message reference, which is unique for the destination (phone no , ip address, etc).
            /// </summary>
            public Cynotor.Ng.Messaging.CByteField btMessageReference;

            /// <summary>
            /// Part number.
            /// </summary>
            public Cynotor.Ng.Messaging.CIntField iPart;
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
        /// Carrier ID number.
        /// </summary>
        public class CarrierId : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// SMPP ID.
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField sSMPPID;
        }
    }
}
