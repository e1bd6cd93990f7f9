/*
 * Defines a request and response message for hit-list queries and for setting flags and links on
 * items. The type element marks request or response, a request type selects GetHitLists, SetFlag
 * or SetLink, a 64-bit request number goes with them, and result elements carry the outcome and
 * flag masks. An item is named by a kind (a number, CLI, e-mail, card, bank account or
 * payment-method kind) plus a string. The same GetHitListsInfo element is reused inside SetFlag
 * and SetLink.
 */
namespace Messages
{
    using System;
    using Cynotor.Ng.Messaging;

    public class CLSMessage : CMessage
    {
        public class MessageType : CIE
        {
            public enum EMessageType
            {
                Request,
                Response
            }
            
            public CEnumField<EMessageType> m_eType = new CEnumField<EMessageType>();
        }
        public class RequestType : CIE
        {
            public enum ERequestType
            {
                GetHitLists = 300,
                SetFlag = 310,
                SetLink = 320
            }
            
            public CEnumField<ERequestType> m_eType = new CEnumField<ERequestType>();
        }
        public class RequestNr : CIE
        {
            public CInt64Field m_iRequestNr = new CInt64Field();
        }

        public class Result : CIE
        {
            public enum EResult
            {
                /// <summary>
                /// Success is 1, so Failed is 2 and NoData is 3; 0 is not a member.
                /// </summary>
                Success = 1,
                Failed,
                NoData,
            }
            
            public CEnumField<EResult>  m_eResult = new CEnumField<EResult>();
        }
        /// <summary>
        /// Declares only an enum and no field, so m_ieAction carries nothing of its own. EAction
        /// (Set 0, Remove 1) is the field type used in SetFlag and SetLink.
        /// </summary>
        public class Action : CIE
        {
            public enum EAction
            {
                Set,
                Remove,
            }
        }

        public class GetHitListsInfo : CIE
        {
            public enum EHitListType
            {
                SelderoNr,
                Cli,
                Email,
                CCard,
                BankAccount,
                Moneybookers,
                ClickAndBuy,
                PayPal,
                WebMoney,
                Ideal,
                Sofort
            }

            public CEnumField<EHitListType> m_eType = new CEnumField<EHitListType>();
            public CStringField m_sInfo = new CStringField();
        }

        public class HitListsResult : CIE
        {
            /// <summary>
            /// Each member is a single bit, so several can be combined in one field; for example
            /// Fraud | StolenCard is 0x14. The extra leading zero in two literals does not change
            /// their values, 0x8 and 0x80.
            /// </summary>
            [FlagsAttribute]
            public enum EFlag
            {
                Abused = 0x00000001,
                Storno = 0x00000002,
                Fraud = 0x00000004,
                OldBlacklist = 0x000000008,
                StolenCard = 0x00000010,
                NoCredit = 0x00000020,
                AccountOveruse = 0x00000040,
                AccountRefused = 0x000000080,
                PaymentRisk = 0x000000100,
                CountryRisk = 0x000000200,
            }
            
            public CEnumField<EFlag> m_iItem = new CEnumField<EFlag>();
            public CEnumField<EFlag> m_iGroup = new CEnumField<EFlag>();
            public CEnumField<EFlag> m_iCluster = new CEnumField<EFlag>();
        }

        public class SetFlag : CIE
        {
            /// <summary>
            /// Unlike HitListsResult.EFlag, these are ordinals from 0 to 9, not bits: Fraud is 2
            /// here but 0x4 there. A cast between the two enums therefore gives the wrong member,
            /// and one SetFlag names exactly one flag.
            /// </summary>
            public enum EFlag
            {
                Abused = 0x00000000,
                Storno = 0x00000001,
                Fraud = 0x00000002,
                OldBlackList = 0x00000003,
                StolenCard = 0x00000004,
                NoCredit = 0x00000005,
                AccRefused = 0x00000006,
                PaymentRisk = 0x00000007,
                IpCountryRisk = 0x00000008,
                FraudCluster = 0x00000009
            }


            public GetHitListsInfo m_Item = new GetHitListsInfo();
            public CEnumField<EFlag> m_eFlag = new CEnumField<EFlag>();
            public CEnumField<Action.EAction> m_eAction = new CEnumField<Action.EAction>();
        }

        public class SetLink : CIE
        {
            public GetHitListsInfo m_ItemA = new GetHitListsInfo();
            public GetHitListsInfo m_ItemB = new GetHitListsInfo();
            public CEnumField<Action.EAction> m_eAction = new CEnumField<Action.EAction>();
        }

        /// <summary>
        /// A single shared instance is built when the type loads. Its element fields are public and
        /// mutable, so anything written to it is seen by every user of Instance.
        /// </summary>
        public static readonly CLSMessage Instance = new CLSMessage();

        public MessageType m_ieMessageType = new MessageType();
        public RequestType m_ieRequestType = new RequestType();
        public RequestNr m_ieRequestNr = new RequestNr();
        public Result m_ieResult = new Result();
        public GetHitListsInfo m_ieItem = new GetHitListsInfo();
        public HitListsResult m_ieHitListsResult = new HitListsResult();
        public Action m_ieAction = new Action();
        public SetFlag m_ieSetFlag = new SetFlag();
        public SetLink m_ieSetLink = new SetLink();
    }
}
