/*
 * Defines a message for a VoIP account tool and for payment operations. A type field selects the
 * operation. Separate sections carry a result with an error code, user details (email, name,
 * notify flag), a customer and product number, and a list of payment ids. Each section is a public
 * field on the message, and the type enum runs from 0 to 27 with a gap.
 */
using Cynotor.Ng.Messaging;

namespace Messages
{
    public class PSNG_VoipAccountToolMessage: CMessage
    {
        public class Result : CIE
        {
            public CBoolField Success;
            public CStringField Description;
            public CEnumField<EError> Error;
        }
        /// <summary>
        /// EError sits on the message rather than inside Result, so it is named
        /// PSNG_VoipAccountToolMessage.EError; it has no member for 0, the default value of any
        /// enum.
        /// </summary>
        public enum EError
        {
            eSystemError         = 1,
            eDuplicateError      = 2
        }

        public Result ieResult;

        public class IEVoipAccountToolUserInfo : CIE
        {
            public CStringField EmailAddress;
            public CStringField UserName;
            public CBoolField DoNotify;
        }

        public IEVoipAccountToolUserInfo ieVoipAccountToolUserInfo;

        public class IECustomerInfo : CIE
        {
            /// <summary>
            /// Customer and product numbers are 32-bit ints, while the payment ids below are
            /// 64-bit.
            /// </summary>
            public CIntField CustomerNr;
            public CIntField ProductNr;
        }

        public IECustomerInfo ieCustomerInfo;

        public class IEPaymentData : CIE
        {
            public CInt64Field PaymentId;
        }
        /// <summary>
        /// Declared as an array, so one message can carry several payment ids, each in its own
        /// IEPaymentData entry.
        /// </summary>
        public CIEArray<IEPaymentData> iePaymentData;

        public class MessageType : CIE
        {
            public CEnumField<EMessageType> eMessageType;

            public enum EMessageType
            {
                /// <summary>
                /// Values 0 to 10 all carry the obsolete prefix in their names; the members without
                /// it start at 11.
                /// </summary>
                eObsoleteForPSNGPayzusPaymentRemovedObsoleteForPSNGPayzus           = 0,
                eObsoleteForPSNGPayzusPaymentFraud                                  = 1,
                eObsoleteForPSNGPayzusPaymentRecalculate                            = 2,
                eObsoleteForPSNGPayzusPaymentRefund                                 = 3,
                eObsoleteForPSNGPayzusPaymentStorno                                 = 4,
                eObsoleteForPSNGPayzusPaymentFailed                                 = 5,
                eObsoleteForPSNGPayzusPaymentPaid                                   = 6,
                eObsoleteForPSNGPayzusPaymentExpired                                = 7,
                eObsoleteForPSNGPayzusPaymentSuspicious                             = 8,
                eObsoleteForPSNGPayzusPaymentPending                                = 9,
                eObsoleteForPSNGPayzusPaymentCheckAtPsp                             = 10,
                ePaymentBulkRefund                                                  = 11,
                // Block refund makes sure that payments of the same psp transaction are refunded.
                ePaymentBlockRefund                                                 = 12,
                // ePaymentBlockFraudRefund contributes to updating funnel dashboard. It is same as ePaymentBlockRefund but with 
                // reason fraud instead of chargeback.
                ePaymentBlockFraudRefund                                            = 13,
                /// <summary>
                /// Numbers 14 to 19 are unassigned, so the enum jumps from 13 straight to 20 here.
                /// </summary>
                ePaymentToSuccess                                                   = 20,
                ePaymentToRefundInternal                                            = 21,
                ePaymentToRefundAtPsp                                               = 22,
                ePaymentToRefundAtPspWithFraud                                      = 23,
                ePaymentRecalculate                                                 = 24,
                ePaymentToFraud                                                     = 25,
                ePaymentToRemoved                                                   = 26,
                ePaymentToFailed                                                    = 27,
            }

        }

        public MessageType ieMessageType;
    }
}
