/*
 * Lays out the front-end server's message as a tree of nested CIE element classes built from typed
 * field objects: a header, request details, posted name/value parameters, a message-type selector,
 * a result and an action. Every element and array is created in its field initializer, so a new
 * FrontEndMessage already holds each element. The nested Action likewise holds its redirect,
 * fail-reason, XML, landing-page and payment-details sub-elements all at once. The only logic is
 * the two name lookups, and each searches just its own array.
 */
using System;
using System.Linq;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.DbsV2.StepControl.Handler;

namespace Messages
{
    /// <summary>
    /// FrontEndServer
    /// Message Interface used for Frontend Server (so called: EcashCashier)
    /// to support payment parameter setup and controer functions
    /// </summary>

    public class FrontEndMessage : StepMessageBase
    {
        /// <summary>
        /// Each element is instantiated here rather than left null, so code filling in a message
        /// can set fields on any element without creating it first.
        /// </summary>
        public Header ieHeader = new Header();
        public RequestInfo ieRequestInfo = new RequestInfo();
        public CIEArray<PostParameter> iePostParameters = new CIEArray<PostParameter>();
        public MessageType ieMessageType = new MessageType();
        public Result ieResult = new Result();
        /// <summary>
        /// Action here resolves to the nested FrontEndMessage.Action class, not System.Action,
        /// because a nested type name hides the delegate brought in by using System.
        /// </summary>
        public Action ieAction = new Action();

        /// <summary>
        /// Values are implicit: eNoError is 0, eSystemError 1, ePSPError 2 and
        /// eTransactionAlreadyProcessed 3.
        /// </summary>
        public enum EError
        {
            eNoError,
            eSystemError,
            ePSPError,
            eTransactionAlreadyProcessed
        };

        #region MsgElement (Heade) - CIE

        public class Header : CIE
        {
            public CInt64Field Hash1 = new CInt64Field("Hash1", true);
            public CInt64Field Hash2 = new CInt64Field("Hash2", true);
        }

        #endregion

        #region MsgElement (RequestInfo) - CIE

        public class RequestInfo : CIE
        {
            public CStringField CallingUrl = new CStringField("CallingUrl", true);
            public CBoolField IsMobile = new CBoolField("IsMobile", true);
            public CStringField HostAddress = new CStringField("HostAddress", false);
        }

        #endregion

        #region MsgElement (PostParameter) - CIE

        public class PostParameter : CIE
        {
            public CStringField Name = new CStringField("Name", true);
            /// <summary>
            /// Value uses the encrypted string field type while Name stays a plain string field;
            /// LandingData below repeats the same Name/Value pairing.
            /// </summary>
            public CEncryptedStringField Value = new CEncryptedStringField("Value", true);
        }

        #endregion

        #region MsgElement MessageType - CIE

        public class MessageType : CIE
        {
            /// <summary>
            /// Every member has an explicit number starting at 1, so 0 is not a named value, and
            /// the field below is given Transaction_Init as its starting value. A new member needs
            /// its own number: one inserted unnumbered after Transaction_Authorization would become
            /// 3, the same as Transaction_Refund.
            /// </summary>
            public enum EMessageType
            {
                Transaction_Init = 1,
                Transaction_Authorization = 2,
                Transaction_Refund = 3,
                Transaction_Authorization_Cancel = 4,
                GetAvailablePaymentMethods = 5,
                GetAvailableCurrencies = 6,
                BillingAgreement_Cancel = 7,
                Transaction_Unmatch = 8
            };

            public CEnumField<EMessageType> eMessageType = 
                new CEnumField<EMessageType>("FrontEndMessageType","MessageType", EMessageType.Transaction_Init);
        }

        #endregion
                    
        #region MsgElement (Result) - CIE

        public class Result : CIE
        {
            public CBoolField Success = new CBoolField("Success", true);
            public CStringField Description = new CStringField("Description", 1024);
            /// <summary>
            /// Error starts at eNoError, and nothing in this class ties it to Success; each is set
            /// on its own.
            /// </summary>
            public CEnumField<EError> Error = new CEnumField<EError>("Error", EError.eNoError);
        }

        #endregion


        #region MsgElement (Action) - CIE

        public class Action : CIE
        {
            /// <summary>
            /// Implicit values run from Redirect 0 to RequestPaymentDetails 4, and ActionType below
            /// starts at Redirect. Inserting a member anywhere but at the end shifts every later
            /// value.
            /// </summary>
            public enum EActionType
            {
                Redirect,
                ShowLandingPage,
                ReturnXml,
                MerchantRedirect,
                RequestPaymentDetails
            }

            #region MsgElement (Redirect) - CIE

            public class Redirect : CIE
            {
                public enum ERedirectType
                {
                    GET,	// use per "redirect through http/browser" in GET method 
                    POST,	// use per "redirect through form" in POST method
                    GETWITHPOSTPARAMS // use per "redirect through http/browser" within GET method but WITH post params
                }


                public CStringField Url = new CStringField("Url", true);
                /// <summary>
                /// PostParameter resolves to the outer FrontEndMessage.PostParameter, so redirect
                /// parameters have the same name and encrypted-value shape as the message's own
                /// iePostParameters but sit in a separate array.
                /// </summary>
                public CIEArray<PostParameter> iePostParameters = new CIEArray<PostParameter>();                
                public CEnumField<ERedirectType> RedirectType = new CEnumField<ERedirectType>("RedirectType", ERedirectType.GET);
            }

            /// <summary>
            /// Created up front like every other Action sub-element, so it exists whatever
            /// ActionType holds.
            /// </summary>
            public Redirect ieRedirect = new Redirect();

            #endregion

            #region MsgElement (Failreason) - CIE

            public class FailReason : CIE
            {
                public CStringField ErrorId = new CStringField("ErrorId", true);
                public CStringField Description = new CStringField("Description", 1024);
                public CIntField ErrorServerErrorId = new CIntField("ErrorServerErrorId", 10);
                public CStringField ErrorServerText = new CStringField("ErrorServerText", 1024);
            }


            public FailReason ieFailReason = new FailReason();

            #endregion

            /// <summary>
            /// The constructor body is empty. All sub-elements come from field initializers, which
            /// run before it, so code added here sees them already created.
            /// </summary>
            public Action()
            {
            }



            #region MsgElement (ReturnXML) - CIE

            /// <summary>
            /// ActionType is declared among the sub-element regions but is an ordinary field of
            /// Action, starting at Redirect.
            /// </summary>
            public CEnumField<EActionType> ActionType = new CEnumField<EActionType>("ActionType", EActionType.Redirect, false);

            public class ReturnXml : CIE
            {
                public CStringField XML = new CStringField("XML", true);
            }

            public ReturnXml ieReturnXml = new ReturnXml();

            #endregion

            #region MsgElement (LandingPage) - CIE

            public class LandingPage : CIE
            {
                public enum ELandingType
                {
                    BankInstructions,
                }

                /// <summary>
                /// ELandingType has one member, BankInstructions (0), which is also the starting
                /// value here.
                /// </summary>
                public CEnumField<ELandingType> LandingType = new CEnumField<ELandingType>("LandingType", ELandingType.BankInstructions);

                #region MsgElement (LandingData) - CIE

                public class LandingData : CIE
                {
                    public CStringField Name = new CStringField("Name", true);
                    public CEncryptedStringField Value = new CEncryptedStringField("Value", true);
                }

                public CIEArray<LandingData> ieLandingData = new CIEArray<LandingData>();

                /// <summary>
                /// Method to retrieve individual LandingData elements by element name.
                /// Name is case-insensitive. If element was not found null is returned.
                /// </summary>
                /// <param name="name">Element name, case-insensitive</param>
                /// <returns></returns>
                public LandingData GetLandingData(string name)
                {
                    // Walks ieLandingData in enumeration order and returns the first element whose
                    // Name.Value equals name once both are lowercased with the current culture, or
                    // null when none matches. For example, with entries "IBAN" and then "iban",
                    // GetLandingData("Iban") returns "IBAN". name.ToLower() runs inside the
                    // filter, so a null name throws NullReferenceException only if the array has
                    // an element; an empty array yields null for any name. Under a Turkish culture
                    // "I" lowercases to a dotless i, so such names may not match.
                    LandingData ret = (from landingElement in ieLandingData where landingElement.Name.Value.ToLower() == name.ToLower() select landingElement).FirstOrDefault();
                    return ret;
                }

                #endregion

            }
            
            public LandingPage ieLandingPage = new LandingPage();

            #endregion LandingPage

            #region MsgElement (RequestPaymentDetails) - CIE

            public class RequestPaymentDetails : CIE
            {
                public CStringField ieHtmlHeader = new CStringField("ieHtmlHeader", true);

                public CStringField ieHtmlFooter = new CStringField("ieHtmlFooter");

                public CStringField ieSubmitUrl = new CStringField("ieSubmitUrl", true);

                public CStringField ieCancelUrl = new CStringField("ieCancelUrl", true);

                public CBoolField ieObsoleteBool1 = new CBoolField("ieObsoleteBool1", false);
                
                #region MsgElement (FieldData) - CIE

                public class UserInputOptions : CIE
                {
                    public CStringField Description = new CStringField("Description", 64);
                    public CStringField InputInfo = new CStringField("InputInfo", 128);
                    public CIntField MaxLength = new CIntField("MaxLength", 128);
                    public CStringField Pattern = new CStringField("Pattern", 128);
                    public CBoolField IsValidInput = new CBoolField("IsValidInput", false);
                    public CStringField InvalidInfo = new CStringField("InvalidInfo", 128);
                    public CStringField AdditionalInfo = new CStringField("AdditionalInfo", 1024);
                }

                public class UserInputSelectionOptions : CIE
                {
                    public CStringField Description = new CStringField("Description", 64);
                    public CFieldArray<CStringField> SelectionRange = new CFieldArray<CStringField>();
                }


                /// <summary>
                /// CompositeFieldData holds an array of FieldData while FieldData holds a
                /// CompositeFieldData, so a composite field can contain further fields, including
                /// other composites, to any depth.
                /// </summary>
                public class CompositeFieldData : CIE
                {
                    public CStringField Description = new CStringField("Description", 64);
                    public CStringField InputInfo = new CStringField("InputInfo", 128);
                    public CIEArray<FieldData> CompositeData = new CIEArray<FieldData>();
                    public CBoolField IsValidInput = new CBoolField("IsValidInput", false);
                    public CStringField InvalidInfo = new CStringField("InvalidInfo", 128);
                }

                #endregion

                #region MsgElement (FieldData) - CIE

                /// <summary>
                /// Implicit values run from Fixed 0 to CompositeUserInput 3, and FieldType below
                /// starts at Fixed. Each FieldData carries the options elements for every type at
                /// once, and nothing in this class picks among them by FieldType.
                /// </summary>
                public enum EFieldType
                {
                    Fixed,
                    UserInput,
                    UserInputSelection,
                    CompositeUserInput
                }

                public class FieldData : CIE
                {
                    public CEnumField<EFieldType> FieldType = new CEnumField<EFieldType>("FieldType", EFieldType.Fixed);

                    public CStringField Name = new CStringField("Name", 64);  // field at the server
                    public CEncryptedStringField Value = new CEncryptedStringField("Value",false); // pre-set form field value
                    
                    /// <summary>
                    /// A field named like its own type is legal C#. Inside FieldData,
                    /// UserInputOptions means this field where a value is expected and the class
                    /// where a type is expected.
                    /// </summary>
                    public UserInputOptions UserInputOptions = new UserInputOptions();
                    public UserInputSelectionOptions UserInputSelectionOptions = new UserInputSelectionOptions();
                    public CompositeFieldData CompositeFieldData = new CompositeFieldData();

                    public CBoolField IsReadOnly = new CBoolField("IsReadOnly", false);
                }

                /// <summary>
                /// Method to retrieve individual FieldData elements by element name.
                /// Name is case-insensitive. If element was not found null is returned.
                /// </summary>
                /// <param name="name">Element name, case-insensitive</param>
                /// <returns></returns>
                public FieldData GetFieldData(string name)
                {
                    // Same lookup as GetLandingData but over ieFieldData: the first
                    // case-insensitive match on Name.Value, or null. It searches only the
                    // top-level array, so a field nested in some entry's
                    // CompositeFieldData.CompositeData is never found. A composite "Card" holding
                    // "Cvv" makes GetFieldData("Cvv") return null.
                    FieldData ret = (from field in ieFieldData where field.Name.Value.ToLower() == name.ToLower() select field).FirstOrDefault();
                    return ret;
                }

                /// <summary>
                /// Declaring this after GetFieldData is fine, because the method reads it only when
                /// called, after all initializers have run.
                /// </summary>
                public CIEArray<FieldData> ieFieldData = new CIEArray<FieldData>();

                #endregion

                public CStringField ieFormFooterImageObsolete = new CStringField("ieFormFooterImageObsolete", 1024);

                #region MsgElement (Captcha) - CIE

                public class Captcha : CIE
                {
                    public CStringField PublicKey = new CStringField("PublicKey", 64);
                    public CStringField CaptchaError = new CStringField("CaptchaError", 64);
                }

                public Captcha ieCaptcha = new Captcha();

                #endregion

                #region MsgElement (HeaderImage) - CIE

                public CStringField ieFormFooterImageFileName = new CStringField("ieFormFooterImageFileName", 100);  // contains the FileName of the image which was moved to Images

                public class HeaderImage : CIE
                {
                    public CStringField ieImageFileName = new CStringField("ieImageFileName", 500);  // name of the image file in Files
                    public CStringField ieImageAltText = new CStringField("ieImageAltText", 500);    // alternate text, should be used on the client for accessibility reasons
                    public CStringField ieImageUrl = new CStringField("ieImageUrl", 200);            // url of the linked target
                    public CStringField ieImageTarget = new CStringField("ieImageTarget", 20);       // target is needed to have the control where the target should be opened
                }

                public HeaderImage IeHeaderImage = new HeaderImage();

                #endregion image

            }

            public RequestPaymentDetails ieRequestPaymentDetails = new RequestPaymentDetails();
            #endregion RequestPaymentDetails
        }

        #endregion MsgElement (Action) - CIE
    }

}
