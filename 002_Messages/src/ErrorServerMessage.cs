/*
 * Defines the groups of error-server messages: a request type, the platform and user a request
 * concerns, preferred languages and product number, resolved error texts and which of them were
 * filled, and one error-detail group for each source, such as the service processor, user server,
 * payments, card, auto-login or the error server itself. Several groups reuse enums declared in
 * VoipSignalingMessageV2, UserServerMessage and StatusInterfaceData, so a change to those enums
 * changes these fields too. The message holds one instance of each group, and Instance returns a
 * single shared object.
 */
using Cynotor.Ng.Messaging;
using static Cynotor.Enums;
using Cynotor.Ng.Fcr;

namespace Messages
{
    /// <summary>
    /// This class embeds the messages used between the ErrorServer and BSAP-logic.
    /// </summary>

    public partial class ErrorServerMessage : CMessage
    {
        /// <summary>
        /// Unique Error Server message type identifier.
        /// </summary>
        public partial class MessageType : CIE
        {
            /// <summary>
            /// Values are explicit (0, 1 and 2), so adding a member with its own number leaves the
            /// existing ones unchanged.
            /// </summary>
            public enum EMessageType
            {
                GetErrorMessage = 0,
                ReportMessageUsage = 1,
                GetErrorMessageByID = 2
            }

            public CEnumField<EMessageType> eType = new CEnumField<EMessageType>();
        }

        /// <summary>
        /// Describes the about what user & platform a statistics information
        /// is associated with.
        /// </summary>
        public partial class StatisticsInfo : CIE
        {
            public CEnumField<EPlatform> ePlatform = new CEnumField<EPlatform>();
            public CStringField sUsername = new CStringField();
        }

        public partial class Description : CIE
        {
            public CStringField sDescription = new CStringField();
        }

        /// <summary>
        /// Contains all the needed information sent back to the bsap-logic.
        /// </summary>
        public partial class ErrorInfo : CIE
        {
            /// <summary>
            /// Success is 0, so the enum's default value is Success.
            /// </summary>
            public enum EErrorType
            {
                Success = 0,
                Error = 1,
            }


            public partial class MediumText : CIE
            {
                /// <summary>
                /// Medium and long texts get their own nested groups, while the header and short
                /// text are plain string fields of ErrorInfo.
                /// </summary>
                public CStringField sMediumText = new CStringField();
            }

            public partial class LongText : CIE
            {
                public CStringField sLongText = new CStringField();
            }

            public CEnumField<EErrorType> eErrorType = new CEnumField<EErrorType>();
            public CStringField sHeader = new CStringField();
            public CStringField sShortText = new CStringField();
            public MediumText ieMediumText = new MediumText();
            public LongText ieLongText = new LongText();
            /// <summary>
            /// iErrorId and iMessageId appear again as the only fields of ErrorInfoById.
            /// </summary>
            public CIntField iErrorId = new CIntField();
            public CIntField iApplicationId = new CIntField();
            public CIntField iMessageId = new CIntField();
            public CStringField sLanguage = new CStringField();
        }

        /// <summary>
        /// Provides additional information about which
        /// columns that were filled from the stored
        /// procedure.
        /// </summary>
        public partial class UsedInfo : CIE
        {
            /// <summary>
            /// One flag for each of ErrorInfo's four texts: header, short, medium and long.
            /// </summary>
            public CBoolField bHeaderUsed = new CBoolField();
            public CBoolField bShortTextUsed = new CBoolField();
            public CBoolField bMediumTextUsed = new CBoolField();
            public CBoolField bLongTextUsed = new CBoolField();
        }

        /// <summary>
        /// Declared at message level rather than inside a group, so Language and LanguageV2 share
        /// it; values are implicit, from Iso639Alpha2 at 0 to MsLocaleID at 3.
        /// </summary>
        public enum ELanguageType
        {
            Iso639Alpha2,
            Iso639Alpha3Bibliographic,
            Iso639Alpha3Terminologic,
            MsLocaleID
        }
        public partial class Language : CIE
        {
            /// <summary>
            /// Each entry pairs one language string with its ELanguageType, and several entries can
            /// be sent through ieaLanguages.
            /// </summary>
            public CEnumField<ELanguageType> eLanguageType = new CEnumField<ELanguageType>(); 
            public CStringField sLanguage = new CStringField();
        }

        public partial class LanguageV2 : CIE
        {
            /// <summary>
            /// Splits Language's single string into an app language and a device language, both
            /// under one ELanguageType.
            /// </summary>
            public CEnumField<ELanguageType> eLanguageType = new CEnumField<ELanguageType>();
            public CStringField sAppLanguage = new CStringField();
            public CStringField sDeviceLanguage = new CStringField();
        }

        public partial class ServiceProcessorErrorInfo : CIE
        {
            /// <summary>
            /// The end cause and end location are plain integers rather than enums, so any value
            /// passes through unchecked.
            /// </summary>
            public CIntField iEndCause = new CIntField();
            public CIntField iEndLocation = new CIntField();
            public CIntField iDepricated = new CIntField();
        }

        public partial class ServiceProcessorRuleID : CIE
        {
            public CIntField iRuleID = new CIntField();
        }

        /// <summary>
        /// This ie is used by error-server to get a closer error specification.
        /// </summary>
        public partial class SelderoProductNumber : CIE
        {
            public CIntField iSelderoProductNumber = new CIntField();
        }

        public partial class UserServerErrorInfo : CIE
        {
            /// <summary>
            /// Message type and result use VoipSignalingMessageV2's enums; UserServerErrorInfoNg
            /// differs only in taking its message type from UserServerMessage.
            /// </summary>
            public CEnumField<VoipSignalingMessageV2.EMessageType> eMessageType = new CEnumField<VoipSignalingMessageV2.EMessageType>();
            public CEnumField<VoipSignalingMessageV2.EResult> eResult = new CEnumField<VoipSignalingMessageV2.EResult>();
            public CIntField iErrorCode = new CIntField();
        }
        public partial class UserServerErrorInfoNg : CIE
        {
            public CEnumField<UserServerMessage.EMessageType> eMessageType = new CEnumField<UserServerMessage.EMessageType>();
            public CEnumField<VoipSignalingMessageV2.EResult> eResult = new CEnumField<VoipSignalingMessageV2.EResult>();
            public CIntField iErrorCode = new CIntField();
        }

        public partial class RuleProcessorMessage : CIE
        {
            /// <summary>
            /// Holds a rule-processor message as raw bytes whose structure this class does not
            /// know.
            /// </summary>
            public CBinaryField btMessage = new CBinaryField();
        }

        public partial class PaymentsErrorInfo : CIE
        {
            /// <summary>
            /// eApplication uses the same StatusInterfaceData.EProcess enum as
            /// ErrorServerErrorInfo.eProcess.
            /// </summary>
            public CEnumField<StatusInterfaceData.EProcess> eApplication = new CEnumField<StatusInterfaceData.EProcess>();
            /// <summary>
            /// Despite its prefix, iErrorId is declared as a string field, so the error id travels
            /// as text, as sErrorId does in VirtoCardErrorInfo.
            /// </summary>
            public CStringField iErrorId = new CStringField();
            public CIntField iPaymentMethod = new CIntField();
        }

        /// <summary>
        /// This ie is used to differentiate Virto response codes
        /// instead of the paymentsserver message, or nothing..
        /// </summary>
        public partial class VirtoCardErrorInfo : CIE
        {
            /// <summary>
            /// Source and action type are plain integers, not enums.
            /// </summary>
            public CIntField iSource = new CIntField();
            public CIntField iActionType = new CIntField();
            public CStringField sErrorId = new CStringField();
            public CIntField iPaymentMethod = new CIntField();
        }

        /// <summary>
        /// This ie is used to differentiate VoIP signaling
        /// errors from Virto card request errors, for example.
        /// </summary>
        public partial class VoipSignalingMessageResult : CIE
        {
            public CEnumField<VoipSignalingMessageV2.EResult> eResult = new CEnumField<VoipSignalingMessageV2.EResult>();
        }

        public partial class AutoLoginServerErrorInfo : CIE
        {
            public CIntField iMessageType = new CIntField();
            public CIntField iEvent = new CIntField();
        }

        public partial class ErrorServerErrorInfo : CIE
        {
            public CEnumField<StatusInterfaceData.EProcess> eProcess = new CEnumField<StatusInterfaceData.EProcess>();
            /// <summary>
            /// Any number of ErrorLevel entries can be listed, each carrying a single string Value.
            /// </summary>
            public CIEArray<ErrorLevel> listErrorLevels = new CIEArray<ErrorLevel>();
        }

        public partial class ErrorLevel : CIE
        {
            public CStringField Value = new CStringField();
        }

        public partial class ErrorInfoById : CIE
        {
            public CIntField iErrorId = new CIntField();
            public CIntField iMessageId = new CIntField();
        }

        public MessageType ieMessageType = new MessageType();
        public StatisticsInfo ieStatisticsInfo = new StatisticsInfo();
        public ErrorInfo ieErrorInfo = new ErrorInfo();
        public UsedInfo ieUsedInfo = new UsedInfo();
        /// <summary>
        /// Languages arrive as an array of Language, while ieLanguage further down holds a single
        /// LanguageV2 despite its name.
        /// </summary>
        public CIEArray<Language> ieaLanguages = new CIEArray<Language>();
        public Description ieDescription = new Description();
        public VoipSignalingMessageResult ieVoipSignalingMessageResult = new VoipSignalingMessageResult();
        public ServiceProcessorErrorInfo ieServiceProcessorErrorInfo = new ServiceProcessorErrorInfo();
        public ServiceProcessorRuleID ieServiceProcessorRuleID = new ServiceProcessorRuleID();
        public UserServerErrorInfo ieUserServerErrorInfo = new UserServerErrorInfo();
        public UserServerErrorInfoNg ieUserServerErrorInfoNg = new UserServerErrorInfoNg();
        public PaymentsErrorInfo iePaymentsErrorInfo = new PaymentsErrorInfo();
        public VirtoCardErrorInfo ieVirtoCardErrorInfo = new VirtoCardErrorInfo();
        public AutoLoginServerErrorInfo ieAutoLoginServerErrorInfo = new AutoLoginServerErrorInfo();
        public ErrorServerErrorInfo ieErrorServerErrorInfo = new ErrorServerErrorInfo();
        public ErrorInfoById ieErrorInfoById = new ErrorInfoById();
        public LanguageV2 ieLanguage = new LanguageV2();
        public SelderoProductNumber ieSelderoProductNumber = new SelderoProductNumber();
        public RuleProcessorMessage ieRuleProcessorMessage = new RuleProcessorMessage();


        /// <summary>
        /// Readonly, unlike the other messages' instances, so the reference cannot be replaced
        /// after static initialization; its fields can still be changed through Instance and are
        /// seen by every caller.
        /// </summary>
        private static readonly ErrorServerMessage _Instance = new ErrorServerMessage();
        public static ErrorServerMessage Instance
        {
            get { return _Instance; }
        }
    }
}
