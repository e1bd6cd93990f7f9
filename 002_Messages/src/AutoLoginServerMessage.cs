/*
 * Defines the auto-login server message, one CMessage whose public fields hold the CIE elements
 * for its prepare and validate steps for logins, links and short codes. MessageType chooses the
 * step and RequestType the kind of request. The other elements carry a user name, password,
 * hashes, nonce, key, short code, IP address, product and customer numbers, a login limit, an
 * expiry, a request id, a result and an embedded error message. A single shared instance is also
 * exposed through a static property.
 */
using Cynotor.Ng.Messaging;

namespace Messages
{
    public class AutoLoginServerMessage : CMessage
    {
        /// <summary>
        /// Created once by the static initializer; every caller of Instance gets this same object,
        /// so a value set on one of its fields is seen by all other users of Instance.
        /// </summary>
        private static readonly AutoLoginServerMessage _Instance = new AutoLoginServerMessage();
        public static AutoLoginServerMessage Instance { get { return _Instance; } }

        public MessageType ieMessageType = new MessageType();
        public Username ieUsername = new Username();
        public Userhash ieUserhash = new Userhash();
        public Password iePassword = new Password();
        public Nonce ieNonce = new Nonce();
        public Loginhash ieLoginhash = new Loginhash();
        public SelderoProductNr ieSelderoProductNr = new SelderoProductNr();
        public SelderoCustomerNr ieSelderoCustomerNr = new SelderoCustomerNr();
        public Result ieResult = new Result();
        public ExpirationTime ieExpirationTime = new ExpirationTime();
        public MaxNumberOfAutoLogins ieMaxNumberOfAutoLogins = new MaxNumberOfAutoLogins();
        public RequestId ieRequestId = new RequestId();
        public Key ieKey = new Key();
        public RequestType ieRequestType = new RequestType();
        public ShortCode ieShortCode = new ShortCode();
        public IpAddress ieIpAddress = new IpAddress();
        public ErrorServerMessage IeErrorServerMessage = new ErrorServerMessage();

        public class MessageType : CIE
        {
            /// <summary>
            /// Starts with mtUnknown as the zero value, followed by prepare and validate pairs
            /// numbered 1 to 6.
            /// </summary>
            public enum EMessageType
            {
                mtUnknown,
                mtPrepareLogin,
                mtValidateLogin,
                mtPrepareLink,
                mtValidateLink,
                mtPrepareShortCode,
                mtValidateShortCode
            }
            public CEnumField<EMessageType> eType = new CEnumField<EMessageType>();
        }

        public class Username : CIE
        {
            public CStringField sUsername = new CStringField();
        }

        /// <summary>
        /// Userhash and Loginhash have the same shape, one 64-bit hash each, but they are separate
        /// elements, so both can be set in one message.
        /// </summary>
        public class Userhash : CIE
        {
            public CInt64Field i64Hash = new CInt64Field();
        }

        public class Password : CIE
        {
            public CPasswordField sPassword = new CPasswordField();
        }

        public class Nonce : CIE
        {
            public CInt64Field i64Nonce = new CInt64Field();
        }

        public class Loginhash : CIE
        {
            public CInt64Field i64Hash = new CInt64Field();
        }

        public class SelderoProductNr : CIE
        {
            public CUIntField uiSelderoProductNr = new CUIntField();
        }

        public class SelderoCustomerNr : CIE
        {
            public CUIntField uiSelderoCustomerNr = new CUIntField();
        }

        public class Result : CIE
        {
            public CBoolField bSuccess = new CBoolField();
            public CStringField sDescription = new CStringField();
        }

        public class ExpirationTime : CIE
        {
            public CUIntField uiSeconds = new CUIntField();
        }

        public class MaxNumberOfAutoLogins : CIE
        {
            public CIntField iCount = new CIntField();
        }

        public class RequestId : CIE
        {
            public CInt64Field i64RequestId = new CInt64Field();
        }

        public class Key : CIE
        {
            public CStringField sKey = new CStringField();
        }

        public class RequestType : CIE
        {
            /// <summary>
            /// Numbering starts at 1, so no member has the value 0.
            /// </summary>
            public enum ERequestType
            {
                AutoLogin = 1,
                Link = 2,
                ShortCode = 3
            }
            public CEnumField<ERequestType> eType = new CEnumField<ERequestType>();
        }

        public class ShortCode : CIE
        {
            public CStringField sCode = new CStringField();
        }

        public class IpAddress : CIE
        {
            public CIpAddressField cIpAddress = new CIpAddressField();
        }

        /// <summary>
        /// This nested class shares its name with Messages.ErrorServerMessage, so the field type is
        /// written fully qualified; a bare name here would resolve to this nested class itself.
        /// </summary>
        public class ErrorServerMessage : CIE
        {
            public CMessageField<Messages.ErrorServerMessage> Message = new CMessageField<Messages.ErrorServerMessage>();
        }
    }
}
