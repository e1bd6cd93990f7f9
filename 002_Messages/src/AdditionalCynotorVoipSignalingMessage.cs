using Cynotor.Ng.Messaging;
using Cynotor.Ng.Codecs;

namespace Messages
{
    public partial class AdditionalCynotorVoipSignalingMessage : CMessage
    {
        /// <summary>
        /// Selects which of the following elements the message carries, for example Dtmf when the
        /// type is DTMF.
        /// </summary>
        public MessageType ieMessageType = new MessageType();
        public Dtmf ieDtmf = new Dtmf();
        public DtmfGenerationBSideOnly ieDtmfGenerationBSideOnly = new DtmfGenerationBSideOnly();
        public TotalChargeForCall ieTotalChargeForCall = new TotalChargeForCall();
        public ChargeInfo ieChargeInfo = new ChargeInfo();
        public Reference ieReference = new Reference();
        public EndCause ieEndCause = new EndCause();
        public CurrencyDetails ieCurrencyDetails = new CurrencyDetails();
        /// <summary>
        /// Contains unique data that can be sent from the user a certain
        /// distance in the network. Is recorded by VoipStat for every
        /// gateway it passes through.
        /// As long as a node does not remove this information it
        /// will continue down the path.
        /// </summary>
        public VoipStatReference ieVoipStatReference = new VoipStatReference();
        /// <summary>
        ///  The service porcessor is basically the machine
        ///  handling mobile blocking. This ie contains the name of
        ///  said processor,. Primarily a comma-separated list of 
        ///  content filters and actions performed for notification
        ///  of mobile content blocking responses.
        /// </summary>
        public ServiceProcessor ieServiceProcessor = new ServiceProcessor();
        /// <summary>
        /// A number that specifies what gateway handled the call
        /// attempt.
        /// </summary>
        public GatewaySpecifier ieGatewaySpecifier = new GatewaySpecifier();

        /// <summary>
        /// Shared template instance created once; every caller receives the same object.
        /// </summary>
        private static AdditionalCynotorVoipSignalingMessage _instance = new AdditionalCynotorVoipSignalingMessage();
        public static AdditionalCynotorVoipSignalingMessage Instance
        {
            get { return _instance; }
        }

        #region MessageType
        public partial class MessageType : CIE
        {
            /// <summary>
            /// Values are explicit and start at 1, so zero is not a defined type.
            /// </summary>
            public enum EMessageType
            {
                DTMF = 0x01,
                TotalCharge = 0x02,
                Charge = 0x03
            }

            public CEnumField<EMessageType> m_eMessageType = new CEnumField<EMessageType>();
        }
        #endregion

        #region Dtmf
        public partial class Dtmf : CIE 
        {
            /// <summary>
            /// The digits travel as a string, so one element can carry a sequence of several.
            /// </summary>
            public CStringField m_sDtmf = new CStringField();
        }
        #endregion

        #region DtmfGenerationBSideOnly
        public partial class DtmfGenerationBSideOnly : CIE { }
        #endregion

        #region TotalChargeForCall
        public partial class TotalChargeForCall : CIE
        {
            /// <summary>
            /// The total charge is signed 64-bit, while the setup charge and tariff in ChargeInfo
            /// are unsigned.
            /// </summary>
            public CInt64Field m_i64Charge = new CInt64Field();
            public CUIntField m_uiCallDuration = new CUIntField();
        }
        #endregion

        #region ChargeInfo
        public partial class ChargeInfo : CIE
        {
            /// <summary>
            /// Named with an i64 prefix but declared unsigned 64-bit; go by the field type when
            /// reading or writing it.
            /// </summary>
            public CUInt64Field m_i64SetupCharge = new CUInt64Field();
            public CUInt64Field m_i64Tariff = new CUInt64Field();
            public CUIntField m_uiTariffInterval = new CUIntField();
        }
        #endregion

        #region Reference
        public partial class Reference : CIE
        {
            public CUIntField m_uiReference = new CUIntField();
            /// <summary>
            /// Shows whether the sender owns the reference number that travels with it.
            /// </summary>
            public CBoolField m_bReferenceOwner = new CBoolField();
        }
        #endregion

        #region EndCause
        public partial class EndCause : CIE
        {
            public enum EEndCause
            {
                Unknown = 0,
                NotFound = 1,
                BalanceTooLow = 2,
                InvalidNumber = 3
            }
            /// <summary>
            /// An unknown value falls back to Unknown = 0, the default member.
            /// </summary>
            public CEnumField<EEndCause> m_eValue = new CEnumField<EEndCause>();
        }
        #endregion

        #region CurrencyDetails
        public partial class CurrencyDetails : CIE
        {
            public CStringField m_sCurrency = new CStringField();
            public CInt64Field m_i64CurrencyConversion = new CInt64Field();
        }
        #endregion

        #region VoipStatReference
        public partial class VoipStatReference : CIE
        {
            public CStringField m_sGenerationPoint = new CStringField();
            public CUIntField m_uiTransactionNumber = new CUIntField();
            public CUIntField m_uiUsrIsoCountry = new CUIntField();
            public CUIntField m_uiASN = new CUIntField();
            /// <summary>
            /// Plain IP address field, unlike the backwards-compatible v64 address fields used in
            /// the bearer message.
            /// </summary>
            public CIpAddressField m_ipGateway = new CIpAddressField();
        }
        #endregion

        #region ServiceProcessor
        public partial class ServiceProcessor : CIE 
        {
            /// <summary>
            /// Name (and path) of the service
            /// processor that has handled the call,
            /// if any.
            /// </summary>
            public CStringField m_sServiceProcessor = new CStringField();
        }
        #endregion

        #region GatewaySpecifier
        public partial class GatewaySpecifier : CIE
        {
            public CUIntField m_uGatewaySpecifier = new CUIntField();
        }
        #endregion

    }
}
