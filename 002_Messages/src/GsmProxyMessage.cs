using Cynotor.Ng.Messaging;

namespace Messages
{
    public partial class GsmProxyMessage : CMessage
    {
        #region MessageType
        public partial class MessageType : CIE
        {
            /// <summary>
            /// A request and its response share this message class; only this type field tells them
            /// apart.
            /// </summary>
            public enum EMessageType
            {
                GeoCallRequest  = 0x01,
                GeoCallResponse = 0x02
            }

            public CEnumField<EMessageType> m_eMessageType = new CEnumField<EMessageType>();
        }
        #endregion

        #region ResponseError
        public partial class ResponseError : CIE
        {
            public enum EResponseError
            {
                /* Default error message */
                ResponseError_DecodeError = 0x01,
                ResponseError_UnsupportedMessageType = 0x02,
                ResponseError_MissingMessageType = 0x03,
                ResponseError_MissingIE = 0x04,
                ResponseError_NoQueryServerAvailable = 0x05,
                ResponseError_EncodeErrorToQs = 0x06,
                ResponseError_DecodeErrorFromQs = 0x07,
             
                /* Messages from QueryServer */
             
                //ErrorLog.cs: address resolve failure, rule setted to end call with failure
                ResponseError_LowBalance = 0x14, //QS_AR_BALANCE_TOO_LOW || QS_AR_BALANCE_TOO_LOW_LABEL     
                //ErrorLog.cs: address resolve failure, rule setted to end call with no charge
                ResponseError_NotFree = 0x15,                  //QS_AR_NOT_FREE_CALL || QS_AR_NOT_FREE_CALL_LABEL
                //ErrorLog.cs: address resolve failure, rule setted to end call with no charge
                ResponseError_Blocked = 0x16, //QS_AR_BLOCKED   ||  QS_AR_SERVICE_PROCESSOR_BLOCKED_NUMBER
                //ErrorLog.cs: address resolve failure, rule setted to end call with no charge and no AR messages but dialplan throw
                ResponseError_InvalidNumber = 0x17,              //QS_AR_INVALID_NUMBER 
                //ErrorLog.cs: address resolve failure, rule setted to end call with no charge
                ResponseError_ConditionRed = 0x18,            //QS_AR_CONDITION_RED
                //ErrorLog.cs: address resolve failure, rule setted to end call with no charge
                ResponseError_MaxFreeCallsReached = 0x19, //QS_AR_MAX_FREE_CALLS_REACHED || QS_AR_MAX_FREE_CALLS_REACHED_LABEL   //No such message is supported today.
                //ErrorLog.cs: address resolve failure, rule setted to end call with no charge
                ResponseError_DestinationNotSupported = 0x1A,   //QS_AR_DESTINATION_NOT_SUPPORTED
                //See details in log
                ResponseError_LoginFailed = 0x1B,                   //QS_AR_LOGIN_FAILED
                //ErrorLog.cs: address resolve failure, rule setted to end call with no charge
                ResponseError_MaxTariffReached = 0x1C, //QS_AR_CHARGE_LIMIT_REACHED || QS_AR_MAX_TARIFF_REACHED
             
                /* Internal messages */
                //Qs could not respond on RequestMessage
                ResponseError_QueryServerTimeout = 0x1D, //Dialplan (ccOARequestGeoNumber), QsResponseStatus_Timeout
                //Call attemp to a gsmproxy configured with a QueryServer, but no QueryServer IP and port is configured
                //so the call cannot be routed further on.
                ResponseError_GeoCallServerNotAvailable = 0x1F,         //Dialplan (ccOARequestGeoNumber), QsResponseStatus_NotAvailable
                //QueryResponseStatus.cs
                ResponseError_NoGeoNumberForThisArea = 0x20,                    //QsResponseStatus_NoGeoNumberForThisArea
                //Dialplan (ccOARequestGeoNumber=0)
                ResponseError_GeoCallServerRespTimeout = 0x21,       //Qs generated a timeout response
                /// <summary>
                /// Value 0x1E is left unused, between QueryServerTimeout at 0x1D and
                /// GeoCallServerNotAvailable at 0x1F.
                /// </summary>
                ResponseError_GeoNumberNotRecognized = 0x22,           //QsResponseStatus_NotRecognized (=0x06)
                //QueryServer() : ymBERR_CALL_RULE_VIOLATION
                ResponseError_ServiceNotAllowedForThisLabel = 0x23,            //Qs encountered an ymBERR_CALL_RULE_VIOLATION error
             
                /* Other (reserved/spare) error messages */
                ResponseError_Unspecified = 0x32
            }

            public CEnumField<EResponseError> m_eResponseError = new CEnumField<EResponseError>();
        }
        #endregion
        
        #region GeoRequestInformation
        public partial class GeoRequestInformation : CIE
        {
            public CStringField m_sOriginationNumber = new CStringField();
            public CStringField m_sTargetDestinationNumber = new CStringField();
            /// <summary>
            /// The country code is a plain int, and the request carries the origin's IP address.
            /// </summary>
            public CIntField    m_iImsiCountryCode = new CIntField();
            public CIpAddressField m_ipOriginationIpAddress = new CIpAddressField();
        }
        #endregion

        #region GeoResponseInformation
        public partial class GeoResponseInformation : CIE
        {
            /// <summary>
            /// The answer to a geo call request: the geographic number to use.
            /// </summary>
            public CStringField m_sGeoNumberToUse = new CStringField();
        }
        #endregion

        #region GeoRequestIsoCountryInformation
        public partial class GeoRequestIsoCountryInformation : CIE
        {
            public CIntField m_iIsoCountryCode = new CIntField();
        }
        #endregion


        public MessageType ieMessageType = new MessageType();
        public ResponseError ieResponseError = new ResponseError();
        public GeoRequestInformation ieGeoRequestInfo = new GeoRequestInformation();
        public GeoResponseInformation ieGeoResponseInfo = new GeoResponseInformation();
        public GeoRequestIsoCountryInformation ieGeoRequestIsoCountryInfo = new GeoRequestIsoCountryInformation();

        /// <summary>
        /// Shared template instance created once.
        /// </summary>
        private static GsmProxyMessage _instance = new GsmProxyMessage();
        public static GsmProxyMessage Instance
        {
            get
            {
                return _instance;
            }
        }
    }
}
