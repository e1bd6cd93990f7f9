/*
 * Describes the message used to get or set a customer's Chamber of Commerce and VAT numbers. A
 * type element chooses between the two operations, a user-information element names the product
 * and customer, and result and state elements report the outcome. As in UserServerMobileMessage,
 * one process-wide Instance holds every element as an instance field built at construction.
 */
using Cynotor.Ng.Messaging;
using Messages.Enums;

namespace Messages
{
    public class VATNumberServerMessage : CMessage
    {
        // Singleton
        public static VATNumberServerMessage Instance { get { return _Instance; } }
        private static readonly VATNumberServerMessage _Instance = new VATNumberServerMessage();

        public class MessageType : CIE
        {
            /// <summary>
            /// Declared inside the MessageType element rather than on the message; Get is 0 and Set
            /// is 1.
            /// </summary>
            public enum EMessageType
            {
                GetChamberOfCommerceAndVATNumber,
                SetChamberOfCommerceAndVATNumber,
            }

            public CEnumField<EMessageType> eMessageType = new CEnumField<EMessageType>();
        }

        public MessageType ieMessageType = new MessageType();

        public class Result : CIE
        {
            /// <summary>
            /// Success is 0, NotFound 1, AlreadyVerified 2 and Error 3; Description carries free
            /// text beside the code.
            /// </summary>
            public enum EResult
            {
                Success,
                NotFound,
                AlreadyVerified,
                Error
            }

            public CEnumField<EResult> eResult = new CEnumField<EResult>();
            public CStringField Description = new CStringField();
        }

        public Result CResult = new Result();

        public class UserInformation : CIE
        {
            /// <summary>
            /// These carry the product and customer numbers as ints, like the iSeldero fields in
            /// UserServerMobileMessage.
            /// </summary>
            public CIntField ProductNr = new CIntField();
            public CIntField CustomerNr = new CIntField();
        }

        public UserInformation CUserInformation = new UserInformation();

        public class ChamberOfCommerceAndVATNumber : CIE
        {
            public CStringField ChamberOfCommerceNumber = new CStringField();
            public CStringField VATNumber = new CStringField();
        }

        public ChamberOfCommerceAndVATNumber CChamberOfCommerceAndVATNumber = new ChamberOfCommerceAndVATNumber();

        /// <summary>
        /// Both enum types are declared outside this class.
        /// </summary>
        public class VATNumberInformation : CIE
        {
            public CEnumField<EVATNumberState> eVATNumberState = new CEnumField<EVATNumberState>();
            public CEnumField<EVIESResult> eVIESResult = new CEnumField<EVIESResult>();
        }

        public VATNumberInformation CVATNumberInformation = new VATNumberInformation();

        public class SetOptions : CIE
        {
            public CBoolField OverrideValidateCheck = new CBoolField();
        }

        public SetOptions CSetOptions = new SetOptions();
    }
}
