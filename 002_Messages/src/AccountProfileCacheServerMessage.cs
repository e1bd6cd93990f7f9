/*
 * Defines the account profile cache server message as a StepMessageBase subclass with one shared
 * static instance. A MessageType element selects one of three codes. The other elements carry a
 * customer and product number pair, a profile with name, address and phone fields, and reseller
 * data.
 */
using Cynotor.Ng.DbsV2.StepControl.Handler;
using Cynotor.Ng.Messaging;

namespace Messages
{
    public class AccountProfileCacheServerMessage : StepMessageBase
    {
        /// <summary>
        /// The instance is created once when the class is initialized, and Instance returns that
        /// same object on every call.
        /// </summary>
        private static readonly AccountProfileCacheServerMessage _Instance = new AccountProfileCacheServerMessage();
        public static AccountProfileCacheServerMessage Instance { get { return _Instance; } }

        public class MessageType : CIE
        {
            public enum EMessageType
            {
                /// <summary>
                /// The combined code is 0, the enum default, so an unset eMessageType reads as this
                /// value.
                /// </summary>
                eAccountProfileAndResellerData = 0,
                eAccountProfile = 1,
                eResellerData = 2
            }
            public CEnumField<EMessageType> eMessageType;
        }
        public MessageType ieMessageType;

        public class IECustomerInfo : CIE
        {
            public CIntField CustomerNr;
            public CIntField ProductNr;
        }
        public IECustomerInfo ieCustomerInfo;

        public class IEAccountProfile : CIE
        {
            public CStringField VoipUserName;
            public CStringField Title;
            public CStringField FirstName;
            public CStringField SurName;
            public CStringField Street;
            public CStringField HouseNr;
            public CStringField ZipCode;
            public CStringField City;
            /// <summary>
            /// CountryId and Area are integers, while County is a string.
            /// </summary>
            public CIntField CountryId;
            public CIntField Area;
            public CStringField County;
            public CStringField Housename;
            public CStringField FlatNr;
            public CStringField PhoneNr;
            public CStringField MobileNr;
            public CStringField FaxNr;
            public CDateTimeField LastCountryChange;
        }
        public IEAccountProfile ieAccountProfile;

        public class IEReseller : CIE
        {
            public CIntField ResellerType;
            /// <summary>
            /// This is an unsigned 64-bit field, so it cannot hold a negative limit.
            /// </summary>
            public CUInt64Field TransferLimit;
            //Note is indicating if the customer was directly or indirectly subbordinate towards a reseller
            public CStringField ResellerNote;
            public CDateTimeField InsertDate;
            public CStringField Description;
        }
        public IEReseller ieReseller;

    }
}
