/*
 * Declares a step message that carries a received notification: a header with two 64-bit hashes,
 * the receiving IP and the receive time as ticks, the posted form as key-value pairs, the
 * notification URL, PSP number and raw data, a type of update or verify, and a result with
 * success, description and content.
 */
using Cynotor.Ng.DbsV2.StepControl.Handler;
using Cynotor.Ng.Messaging;

namespace Messages
{
    public class NotificationServerMessageNg:StepMessageBase
    {
        public class Header:CIE
        {
            public CIntField _Deprecated_PaymentMethod;

            public CInt64Field Hash1;

            public CInt64Field Hash2;

            public CDateTimeField _Deprecated_ReceiveTimestamp;

            public CIpAddressField ReceivedOnIp;

            public CInt64Field ReceiveTimestampTicks;
        }
        public class FormKeyValue:CIE
        {
            public CStringField sKey;

            public CStringField sValue;
        }
        public class NotificationInfo:CIE
        {
            public CStringField Url;

            public CIntField PSP;

            public CStringField RawData;
        }
        public class MessageType:CIE
        {
            public enum EMessageType
            {
                /// <summary>
                /// NotSet is -1, so the members after it take 0 and 1: Update is 0 and Verify is 1.
                /// </summary>
                NotSet = -1,

                Update,

                Verify
            }

            public CEnumField<NotificationServerMessageNg.MessageType.EMessageType> eMessageType;
        }
        public class Result:CIE
        {
            public CBoolField Success;

            public CStringField Description;

            public CStringField ContentString;
        }

        public NotificationServerMessageNg.Header ieHeader;

        public CIEArray<NotificationServerMessageNg.FormKeyValue> ieKeyValues;

        public NotificationServerMessageNg.NotificationInfo ieNotificationInfo;

        public NotificationServerMessageNg.MessageType ieMessageType;

        public NotificationServerMessageNg.Result ieResult;
    }
}
