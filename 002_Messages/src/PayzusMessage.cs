using Messages.Enums;
using Cynotor.Ng.Messaging;

namespace Messages
{
    public class PayzusMessage : CMessage
    {
        public Result ieResult;
        
        public class Result : CIE
        {
            public CBoolField Success;
            public CStringField Description;
            public CEnumField<EError> Error;
        }
        
        /// <summary>
        /// Declared outside Result, unlike the file manager message, so code that refers to it uses
        /// PayzusMessage.EError.
        /// </summary>
        public enum EError
        {
            eNoError                        = 0,
            
            eSystemError                    = 1
        }
        
        public MessageType ieMessageType;
        
        public class MessageType : CIE
        {
            public CEnumField<EMessageType> eMessageType;
        
            public enum EMessageType
            {
                // if we want ot match a n unmatched transaction to another contract, use this message
                eMatchTransaction                 = 0,
            
                // if we want to remove a payment from the unmatched table, use this message
                eRemoveUnmatchedPayment           = 1,
            
                // if we want to create a new transaction, use this message
                eCreateTransaction                = 2,
    
                /// <summary>
                /// These numeric values travel on the wire. Keep existing numbers and add new types
                /// at the end.
                /// </summary>
                eImportEMSChargebackFile          = 3,
            
                eSaveMatchString                  = 4,
            }
        }
        
        public MatchTransactionInfo ieTransactionToMatch;
        
        public class MatchTransactionInfo : CIE
        {
            public CInt64Field TransactionId;
            public CStringField MerchantReference;
            public CIntField MerchantId;
            public CIntField PaymentMethod;
            public CIntField ContractId;
            public CStringField AutoMatchString;
        }

        public Header ieHeader;

        public class Header : CIE
        {
            /// <summary>
            /// The two hashes are meant to be sent together, with Hash2 computed in the opposite
            /// order from Hash1. The receiver has to compute both the same way.
            /// </summary>
            public CInt64Field Hash1; // normal hash
            public CInt64Field Hash2; // the other way around !
        }
        
        public IESessionInfo ieSessionInfo;
        
        public class IESessionInfo : CIE
        {
            public CStringField ComputerName;
            public CStringField Instance;
            public CStringField ApplicationName;
        }

        public RemoveUnmatchedInfo ieRemoveUnmatchedInfo;

        public class RemoveUnmatchedInfo : CIE
        {
            /// <summary>
            /// Names the unmatched payment removed by eRemoveUnmatchedPayment.
            /// </summary>
            public CInt64Field TransactionId;
        }

        // Create Transaction IE
        public CreateTransaction ieCreateTransaction;

        public class CreateTransaction : CIE
        {
            // Transaction id.
            public CStringField Reference;

            // Merchant transaction id.
            public CStringField MerchantReference;

            // The payment method to create the transaction for.
            public CIntField PaymentMethod;

            /// <summary>
            /// Plain ints stand for payment method, currency, PSP and recurring type here, so both
            /// ends must share the same numbering.
            /// </summary>
            public CIntField RecurringType;

            // The amount of the transaction. Is this value is not provided *and*
            // we are not checking the provider we are going to set the value
            // zero (0).
            public CDecimalField Amount;

            // The currency of the Amount, current set to euro.
            public CIntField Currency;

            // The Currency of the merchant, when different from the currency of the Amount
            // for example when the external party gives the transaction to the Merchant in his
            // own currency
            public CIntField MerchantCurrency;

            // Country (actually country id) of the user as indicated by the PSP
            // NOTE: no IE_IsoCountry here because this field is INTERN ONLY.
            public CIntField UserIsoCountry;

            public CIntField MerchantId;

            public CStringField PSPReference;

            public CIntField PSP;

            public CIntField ContractId;

            public CStringField MerchantCustomerReference;
        }

        public EMSChargebackFile ieEMSChargebackFile;

        public class EMSChargebackFile : CIE
        {
            public CStringField FileName;
            public CBinaryField btFile;
            public CInt64Field FileSize;
            public CDateTimeField FileDate;
        }

    }
}
