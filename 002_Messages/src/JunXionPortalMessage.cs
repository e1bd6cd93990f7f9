namespace Messages {
    using Cynotor.Ng.Messaging;
    
    
    /// <summary>
    /// Junxion portal message
    /// </summary>
    public class JunXionPortalMessage : CMessage {
        
        /// <summary>
        /// Field definition for Message of type CMess
        /// </summary>
        public CMess Message;
        
        /// <summary>
        /// Field definition for m_cRequestType of type RequestType
        /// </summary>
        public RequestType m_cRequestType;
        
        /// <summary>
        /// Field definition for m_cRelayDestination of type RelayDestination
        /// </summary>
        public RelayDestination m_cRelayDestination;
        
        /// <summary>
        /// Field definition for m_cRelayRequestType of type RelayRequestType
        /// </summary>
        public RelayRequestType m_cRelayRequestType;
        
        /// <summary>
        /// Field definition for m_cSelderoInfo of type SelderoInfo
        /// </summary>
        public SelderoInfo m_cSelderoInfo;
        
        /// <summary>
        /// Field definition for m_cUserAppData of type UserAppData
        /// </summary>
        public UserAppData m_cUserAppData;
        
        /// <summary>
        /// Field definition for m_cAccount of type Account
        /// </summary>
        public Account m_cAccount;
        
        /// <summary>
        /// Field definition for m_cOverrule of type Overrule
        /// </summary>
        public Overrule m_cOverrule;
        
        /// <summary>
        /// Field definition for m_cTransaction of type Transaction
        /// </summary>
        public Transaction m_cTransaction;
        
        /// <summary>
        /// Field definition for m_cDeposit of type Deposit
        /// </summary>
        public Deposit m_cDeposit;
        
        /// <summary>
        /// Field definition for m_cCallInfo of type CallInfo
        /// </summary>
        public CallInfo m_cCallInfo;
        
        /// <summary>
        /// Field definition for m_cResult of type Result
        /// </summary>
        public Result m_cResult;
        
        /// <summary>
        /// Field definition for m_cRelayResult of type RelayResult
        /// </summary>
        public RelayResult m_cRelayResult;
        
        /// <summary>
        /// Field definition for m_cPurchase of type Purchase
        /// </summary>
        public Purchase m_cPurchase;
        
        /// <summary>
        /// Field definition for m_cFreeDays of type FreeDays
        /// </summary>
        public FreeDays m_cFreeDays;
        
        /// <summary>
        /// Field definition for m_cOrderLine of type OrderLine
        /// </summary>
        public CIEArray<OrderLine> m_cOrderLine;
        
        /// <summary>
        /// Field definition for m_cCashier_UserInfoV10 of type Cashier_UserInfoV10
        /// </summary>
        public Cashier_UserInfoV10 m_cCashier_UserInfoV10;
        
        /// <summary>
        /// Field definition for m_cCashier_PurchaseInfo of type Cashier_PurchaseInfo
        /// </summary>
        public Cashier_PurchaseInfo m_cCashier_PurchaseInfo;
        
        /// <summary>
        /// Field definition for m_cCashier_NewUser of type Cashier_NewUser
        /// </summary>
        public Cashier_NewUser m_cCashier_NewUser;
        
        /// <summary>
        /// Field definition for m_cCashier_SetUserPropery of type Cashier_SetUserPropery
        /// </summary>
        public Cashier_SetUserPropery m_cCashier_SetUserPropery;
        
        /// <summary>
        /// Field definition for m_cCashier_SetFreeDays of type Cashier_SetFreeDays
        /// </summary>
        public Cashier_SetFreeDays m_cCashier_SetFreeDays;
        
        /// <summary>
        /// Field definition for m_cVelocity of type Velocity
        /// </summary>
        public Velocity m_cVelocity;
        
        /// <summary>
        /// Field definition for m_cVelocityEvent of type VelocityEvent
        /// </summary>
        public VelocityEvent m_cVelocityEvent;
        
        /// <summary>
        /// Field definition for m_cVelocityIncrementAmount of type VelocityIncrementAmount
        /// </summary>
        public VelocityIncrementAmount m_cVelocityIncrementAmount;
        
        /// <summary>
        /// Field definition for m_cHitLists of type HitLists
        /// </summary>
        public HitLists m_cHitLists;
        
        /// <summary>
        /// Field definition for m_cCliHitLists of type CliHitLists
        /// </summary>
        public CliHitLists m_cCliHitLists;
        
        /// <summary>
        /// Field definition for m_cCustomerHitLists of type CustomerHitLists
        /// </summary>
        public CustomerHitLists m_cCustomerHitLists;
        
        /// <summary>
        /// Field definition for m_cCreditCardHitLists of type CreditCardHitLists
        /// </summary>
        public CreditCardHitLists m_cCreditCardHitLists;
        
        /// <summary>
        /// Field definition for m_cPayPalHitlists of type PayPalHitlists
        /// </summary>
        public PayPalHitlists m_cPayPalHitlists;
        
        /// <summary>
        /// Field definition for m_cMoneybookersHitlists of type MoneybookersHitlists
        /// </summary>
        public MoneybookersHitlists m_cMoneybookersHitlists;
        
        /// <summary>
        /// Field definition for m_cEmailHitlists of type EmailHitlists
        /// </summary>
        public EmailHitlists m_cEmailHitlists;
        
        /// <summary>
        /// Field definition for m_cVelocityLock of type VelocityLock
        /// </summary>
        public VelocityLock m_cVelocityLock;
        
        /// <summary>
        /// Field definition for m_cFreeTime of type FreeTime
        /// </summary>
        public FreeTime m_cFreeTime;

        /// <summary>
        /// The constructor sets none of the parts itself. Which parts a message carries depends on
        /// its request type, so a reader should check each part it uses before reading it.
        /// </summary>
        public JunXionPortalMessage() {
        }
        
        /// <summary>
        /// Message container (m_n64RequestId and m_abyData)
        /// </summary>
        public class CMess : CIE {
            
            /// <summary>
            /// Field definition for SelderoMessage of type CBinaryField
            /// </summary>
            public CBinaryField SelderoMessage;
            
            /// <summary>
            /// Field definition for RequestId of type CInt64Field
            /// </summary>
            public CInt64Field RequestId;
            
            /// <summary>
            /// RequestId is 64-bit, so request ids can grow past the 32-bit range without wrapping.
            /// This type carries SelderoMessage only as raw bytes and does not read them.
            /// </summary>
            public CMess() {
            }
        }
        
        /// <summary>
        /// Request type
        /// </summary>
        public class RequestType : CIE {
            
            /// <summary>
            /// Field definition for Type of type CEnumField<RequestType.ERequestType>
            /// </summary>
            public CEnumField<RequestType.ERequestType> Type;
            
            /// <summary>
            /// RequestType has just two values and they are far apart (5 and 110). Keep the
            /// existing numbers as they are, because a value that has been sent or stored is read
            /// back by its number.
            /// </summary>
            public RequestType() {
            }
            
            /// <summary>
            /// Enumeration for ERequestType
            /// </summary>
            public enum ERequestType {
                
                eJunXion_Relay = 5,
                
                eJunXion_SetDeposit = 110,
            }
        }
        
        /// <summary>
        /// Relay destination
        /// </summary>
        public class RelayDestination : CIE {
            
            /// <summary>
            /// Field definition for Destination of type CEnumField<RelayDestination.ERelayDestination>
            /// </summary>
            public CEnumField<RelayDestination.ERelayDestination> Destination;
            
            /// <summary>
            /// The destination numbers are sparse (0, 4, 7, 11). A new member should take an unused
            /// number rather than shifting the existing ones.
            /// </summary>
            public RelayDestination() {
            }
            
            /// <summary>
            /// Enumeration for ERelayDestination
            /// </summary>
            public enum ERelayDestination {
                
                /// <summary>
                /// eCashier is 0, which is also the default value of any C# enum. A Destination
                /// that was never set therefore reads as eCashier, not as "no destination".
                /// </summary>
                eCashier = 0,
                
                eClusters = 4,
                
                ePurchaseServer = 7,
                
                eVS_2007 = 11,
            }
        }
        
        /// <summary>
        /// Relay request type
        /// </summary>
        public class RelayRequestType : CIE {
            
            /// <summary>
            /// Field definition for Type of type CEnumField<RelayRequestType.ERelayRequestType>
            /// </summary>
            public CEnumField<RelayRequestType.ERelayRequestType> Type;
            
            /// <summary>
            /// The request numbers fall roughly into blocks: cashier and cluster in the 200s and
            /// 300s, velocity from 600 to 614, and 910 on its own. Gaps are left between them, so
            /// keep existing numbers fixed and put additions in free slots.
            /// </summary>
            public RelayRequestType() {
            }
            
            /// <summary>
            /// Enumeration for ERelayRequestType
            /// </summary>
            public enum ERelayRequestType {
                
                /// <summary>
                /// No member here has the value 0, so a relay request type left at its default
                /// matches none of the named requests.
                /// </summary>
                eCashier_GetPurchaseInfo = 220,
                
                eCashier_GetUserInfoV10 = 231,
                
                eCashier_SetDeposit = 240,
                
                eCashier_SetUserProperty = 260,
                
                eCashier_GetNewUser = 280,
                
                eCluster_GetHitLists = 300,
                
                eCluster_GetHitListsCli = 301,
                
                eCluster_SetLink = 320,
                
                eCashier_SetFreeDays = 370,
                
                eCashier_SetFreeTime = 375,
                
                eCashier_SetTransaction = 380,
                
                eVelocity_SetLock = 600,
                
                eVelocity_SetUnlock = 601,
                
                eVelocity_SetEvent = 602,
                
                eVelocity_GetEvent = 603,
                
                eVelocity_ResetEvent = 609,
                
                eVelocity_CheckLock = 614,
                
                ePIS_UpdatePurchase = 910,
            }
        }
        
        /// <summary>
        /// Seldero info
        /// </summary>
        public class SelderoInfo : CIE {
            
            /// <summary>
            /// Field definition for ProductNr of type CIntField
            /// </summary>
            public CIntField ProductNr;
            
            /// <summary>
            /// Field definition for CustomerNr of type CIntField
            /// </summary>
            public CIntField CustomerNr;
            
            /// <summary>
            /// ProductNr and CustomerNr are 32-bit. CustomerHitLists carries the same two numbers
            /// under the names SelderoCustomerNr and SelderoProductNr.
            /// </summary>
            public SelderoInfo() {
            }
        }
        
        /// <summary>
        /// Account application data
        /// </summary>
        public class UserAppData : CIE {
            
            /// <summary>
            /// Field definition for AppData of type CStringField
            /// </summary>
            public CStringField AppData;
            
            public UserAppData() {
            }
        }
        
        /// <summary>
        /// Account type
        /// </summary>
        public class Account : CIE {
            
            /// <summary>
            /// Field definition for Type of type CIntField
            /// </summary>
            public CIntField Type;
            
            public Account() {
            }
        }
        
        /// <summary>
        /// Overruled
        /// </summary>
        public class Overrule : CIE {
            
            /// <summary>
            /// Field definition for Value of type CBoolField
            /// </summary>
            public CBoolField Value;
            
            public Overrule() {
            }
        }
        
        /// <summary>
        /// Transaction
        /// </summary>
        public class Transaction : CIE {
            
            /// <summary>
            /// Field definition for AmountMc of type CInt64Field
            /// </summary>
            public CInt64Field AmountMc;
            
            /// <summary>
            /// Field definition for Inverse of type CBoolField
            /// </summary>
            public CBoolField Inverse;
            
            /// <summary>
            /// Field definition for Type of type CIntField
            /// </summary>
            public CIntField Type;
            
            /// <summary>
            /// Field definition for Info1 of type CStringField
            /// </summary>
            public CStringField Info1;
            
            /// <summary>
            /// Field definition for Info2 of type CStringField
            /// </summary>
            public CStringField Info2;
            
            /// <summary>
            /// Field definition for Info3 of type CStringField
            /// </summary>
            public CStringField Info3;
            
            /// <summary>
            /// Field definition for Info4 of type CStringField
            /// </summary>
            public CStringField Info4;
            
            /// <summary>
            /// Field definition for Info5 of type CStringField
            /// </summary>
            public CStringField Info5;
            
            /// <summary>
            /// AmountMc is 64-bit, and the Inverse flag is a separate field from the sign of the
            /// amount. Info1 to Info5 are free strings, laid out the same way as in Deposit and
            /// Purchase.
            /// </summary>
            public Transaction() {
            }
        }
        
        /// <summary>
        /// Deposit
        /// </summary>
        public class Deposit : CIE {
            
            /// <summary>
            /// Field definition for CreditCents of type CInt64Field
            /// </summary>
            public CInt64Field CreditCents;
            
            /// <summary>
            /// Field definition for TransCost of type CInt64Field
            /// </summary>
            public CInt64Field TransCost;
            
            /// <summary>
            /// Field definition for VatCost of type CInt64Field
            /// </summary>
            public CInt64Field VatCost;
            
            /// <summary>
            /// Field definition for Type of type CIntField
            /// </summary>
            public CIntField Type;
            
            /// <summary>
            /// Field definition for Info1 of type CStringField
            /// </summary>
            public CStringField Info1;
            
            /// <summary>
            /// Field definition for Info2 of type CStringField
            /// </summary>
            public CStringField Info2;
            
            /// <summary>
            /// Field definition for Info3 of type CStringField
            /// </summary>
            public CStringField Info3;
            
            /// <summary>
            /// Field definition for Info4 of type CStringField
            /// </summary>
            public CStringField Info4;
            
            /// <summary>
            /// Field definition for Info5 of type CStringField
            /// </summary>
            public CStringField Info5;
            
            /// <summary>
            /// Field definition for UnBlock of type CBoolField
            /// </summary>
            public CBoolField UnBlock;
            
            /// <summary>
            /// Field definition for Amount of type CInt64Field
            /// </summary>
            public CInt64Field Amount;
            
            /// <summary>
            /// Field definition for ExclAmount of type CInt64Field
            /// </summary>
            public CInt64Field ExclAmount;
            
            /// <summary>
            /// Field definition for CompanyId of type CIntField
            /// </summary>
            public CIntField CompanyId;
            
            /// <summary>
            /// Field definition for ContractId of type CIntField
            /// </summary>
            public CIntField ContractId;
            
            /// <summary>
            /// Every money field here is a 64-bit integer, so amounts are whole units with no
            /// fraction; for example, 12.50 in cents travels as CreditCents 1250. This type does
            /// not tie Amount, ExclAmount, TransCost and VatCost to each other, so any relation
            /// between them has to be kept by the sender.
            /// </summary>
            public Deposit() {
            }
        }
        
        /// <summary>
        /// Call info
        /// </summary>
        public class CallInfo : CIE {
            
            /// <summary>
            /// Field definition for DurationMs of type CIntField
            /// </summary>
            public CIntField DurationMs;
            
            /// <summary>
            /// Field definition for FreeDurationMs of type CIntField
            /// </summary>
            public CIntField FreeDurationMs;
            
            /// <summary>
            /// DurationMs is a 32-bit int, so the largest duration it holds is 2,147,483,647 ms,
            /// about 24.8 days.
            /// </summary>
            public CallInfo() {
            }
        }
        
        /// <summary>
        /// Result
        /// </summary>
        public class Result : CIE {
            
            /// <summary>
            /// Field definition for Success of type CBoolField
            /// </summary>
            public CBoolField Success;
            
            /// <summary>
            /// Field definition for ErrorCode of type CIntField
            /// </summary>
            public CIntField ErrorCode;
            
            /// <summary>
            /// Field definition for ErrorString of type CStringField
            /// </summary>
            public CStringField ErrorString;
            
            /// <summary>
            /// Success and ErrorCode are independent fields, and nothing in this type keeps them
            /// consistent.
            /// </summary>
            public Result() {
            }
        }
        
        /// <summary>
        /// External relay result
        /// </summary>
        public class RelayResult : CIE {
            
            /// <summary>
            /// Field definition for Success of type CBoolField
            /// </summary>
            public CBoolField Success;
            
            /// <summary>
            /// Field definition for ErrorCode of type CIntField
            /// </summary>
            public CIntField ErrorCode;
            
            /// <summary>
            /// Field definition for ErrorString of type CStringField
            /// </summary>
            public CStringField ErrorString;
            
            /// <summary>
            /// This has the same shape as Result but is a separate part. Because the message
            /// carries both, a relay outcome and a local outcome can travel together.
            /// </summary>
            public RelayResult() {
            }
        }
        
        /// <summary>
        /// Purchase
        /// </summary>
        public class Purchase : CIE {
            
            /// <summary>
            /// Field definition for Ordercode of type CStringField
            /// </summary>
            public CStringField Ordercode;
            
            /// <summary>
            /// Field definition for Booktime of type CDateTimeField
            /// </summary>
            public CDateTimeField Booktime;
            
            /// <summary>
            /// Field definition for Status of type CIntField
            /// </summary>
            public CIntField Status;
            
            /// <summary>
            /// Field definition for Type of type CIntField
            /// </summary>
            public CIntField Type;
            
            /// <summary>
            /// Field definition for Info1 of type CStringField
            /// </summary>
            public CStringField Info1;
            
            /// <summary>
            /// Field definition for Info2 of type CStringField
            /// </summary>
            public CStringField Info2;
            
            /// <summary>
            /// Field definition for Info3 of type CStringField
            /// </summary>
            public CStringField Info3;
            
            /// <summary>
            /// Field definition for Info4 of type CStringField
            /// </summary>
            public CStringField Info4;
            
            /// <summary>
            /// Field definition for Info5 of type CStringField
            /// </summary>
            public CStringField Info5;
            
            /// <summary>
            /// Field definition for Update of type CBoolField
            /// </summary>
            public CBoolField Update;
            
            /// <summary>
            /// Booktime is a date-time, while Status and Type are plain ints and not enums, so
            /// their allowed values are not listed here.
            /// </summary>
            public Purchase() {
            }
        }
        
        /// <summary>
        /// Free days
        /// </summary>
        public class FreeDays : CIE {
            
            /// <summary>
            /// Field definition for Days of type CIntField
            /// </summary>
            public CIntField Days;
            
            /// <summary>
            /// Field definition for Costs of type CInt64Field
            /// </summary>
            public CInt64Field Costs;
            
            /// <summary>
            /// Days is 32-bit and Costs is 64-bit.
            /// </summary>
            public FreeDays() {
            }
        }
        
        /// <summary>
        /// An order line
        /// </summary>
        public class OrderLine : CIE {
            
            /// <summary>
            /// Field definition for Id of type CIntField
            /// </summary>
            public CIntField Id;
            
            /// <summary>
            /// Field definition for ProductType of type CIntField
            /// </summary>
            public CIntField ProductType;
            
            /// <summary>
            /// Field definition for Quantity of type CInt64Field
            /// </summary>
            public CInt64Field Quantity;
            
            /// <summary>
            /// Field definition for Price of type CInt64Field
            /// </summary>
            public CInt64Field Price;
            
            /// <summary>
            /// m_cOrderLine is a CIEArray, so a message can carry zero or more lines. Quantity and
            /// Price are both 64-bit, so a line total Quantity * Price overflows long once both
            /// factors exceed about 3.04e9.
            /// </summary>
            public OrderLine() {
            }
        }
        
        /// <summary>
        /// User information for the cashier (JunXionReste)
        /// </summary>
        public class Cashier_UserInfoV10 : CIE {
            
            /// <summary>
            /// Field definition for Condition of type CStringField
            /// </summary>
            public CStringField Condition;
            
            /// <summary>
            /// Field definition for Balance of type CInt64Field
            /// </summary>
            public CInt64Field Balance;
            
            /// <summary>
            /// Field definition for Rating of type CIntField
            /// </summary>
            public CIntField Rating;
            
            /// <summary>
            /// Field definition for UserType of type CIntField
            /// </summary>
            public CIntField UserType;
            
            /// <summary>
            /// Field definition for PaymentType of type CIntField
            /// </summary>
            public CIntField PaymentType;
            
            /// <summary>
            /// Field definition for Currency of type CStringField
            /// </summary>
            public CStringField Currency;
            
            /// <summary>
            /// Field definition for TotalDayAmount of type CInt64Field
            /// </summary>
            public CInt64Field TotalDayAmount;
            
            /// <summary>
            /// Field definition for TotalWeekAmount of type CInt64Field
            /// </summary>
            public CInt64Field TotalWeekAmount;
            
            /// <summary>
            /// Field definition for TotalDayDuration of type CIntField
            /// </summary>
            public CIntField TotalDayDuration;
            
            /// <summary>
            /// Field definition for TotalWeekDuration of type CIntField
            /// </summary>
            public CIntField TotalWeekDuration;
            
            /// <summary>
            /// Field definition for FreeDayDuration of type CIntField
            /// </summary>
            public CIntField FreeDayDuration;
            
            /// <summary>
            /// Field definition for FreeWeekDuration of type CIntField
            /// </summary>
            public CIntField FreeWeekDuration;
            
            /// <summary>
            /// Field definition for TransCount of type CInt64Field
            /// </summary>
            public CInt64Field TransCount;
            
            /// <summary>
            /// Field definition for FreeCount of type CInt64Field
            /// </summary>
            public CInt64Field FreeCount;
            
            /// <summary>
            /// Field definition for TransAmountSum of type CInt64Field
            /// </summary>
            public CInt64Field TransAmountSum;
            
            /// <summary>
            /// Field definition for TransDurationSum of type CInt64Field
            /// </summary>
            public CInt64Field TransDurationSum;
            
            /// <summary>
            /// Field definition for FreeDurationSum of type CInt64Field
            /// </summary>
            public CInt64Field FreeDurationSum;
            
            /// <summary>
            /// Field definition for LastTransDate of type CDateField
            /// </summary>
            public CDateField LastTransDate;
            
            /// <summary>
            /// Field definition for AppData of type CStringField
            /// </summary>
            public CStringField AppData;
            
            /// <summary>
            /// Field definition for BlackListed of type CIntField
            /// </summary>
            public CIntField BlackListed;
            
            /// <summary>
            /// Field definition for CreditExpireDate of type CDateField
            /// </summary>
            public CDateField CreditExpireDate;
            
            /// <summary>
            /// Field definition for tFreeCallExpireTime of type CDateTimeField
            /// </summary>
            public CDateTimeField tFreeCallExpireTime;
            
            /// <summary>
            /// Field definition for Properties of type CIntField
            /// </summary>
            public CIntField Properties;
            
            /// <summary>
            /// Field definition for AutoPrePay of type CBoolField
            /// </summary>
            public CBoolField AutoPrePay;
            
            /// <summary>
            /// Field definition for tPaymentRiskExpireTime of type CDateTimeField
            /// </summary>
            public CDateTimeField tPaymentRiskExpireTime;
            
            /// <summary>
            /// The day and week durations are 32-bit ints, while the running sums and counts are
            /// 64-bit. LastTransDate and CreditExpireDate are date-only, but tFreeCallExpireTime
            /// and tPaymentRiskExpireTime carry a time of day as well.
            /// </summary>
            public Cashier_UserInfoV10() {
            }
        }
        
        /// <summary>
        /// Purchase info for the cashier (JunXionReste)
        /// </summary>
        public class Cashier_PurchaseInfo : CIE {
            
            /// <summary>
            /// Field definition for DayAmount of type CInt64Field
            /// </summary>
            public CInt64Field DayAmount;
            
            /// <summary>
            /// Field definition for WeekAmount of type CInt64Field
            /// </summary>
            public CInt64Field WeekAmount;
            
            /// <summary>
            /// Field definition for Sum of type CInt64Field
            /// </summary>
            public CInt64Field Sum;
            
            /// <summary>
            /// Field definition for LastDate of type CDateTimeField
            /// </summary>
            public CDateTimeField LastDate;
            
            /// <summary>
            /// DayAmount, WeekAmount and Sum are 64-bit. LastDate carries a time of day, unlike
            /// LastTransDate in Cashier_UserInfoV10.
            /// </summary>
            public Cashier_PurchaseInfo() {
            }
        }
        
        /// <summary>
        /// New user (JunXionReste)
        /// </summary>
        public class Cashier_NewUser : CIE {
            
            /// <summary>
            /// Field definition for CustomerNr of type CIntField
            /// </summary>
            public CIntField CustomerNr;
            
            public Cashier_NewUser() {
            }
        }
        
        /// <summary>
        /// Set user property (JunXionReste)
        /// </summary>
        public class Cashier_SetUserPropery : CIE {
            
            /// <summary>
            /// Field definition for UserProperty of type CIntField
            /// </summary>
            public CIntField UserProperty;
            
            /// <summary>
            /// Field definition for SetProperty of type CBoolField
            /// </summary>
            public CBoolField SetProperty;
            
            /// <summary>
            /// SetProperty is the flag that goes with UserProperty. The meaning of true versus
            /// false is not fixed by this type.
            /// </summary>
            public Cashier_SetUserPropery() {
            }
        }
        
        /// <summary>
        /// Set free days (JunXionReste)
        /// </summary>
        public class Cashier_SetFreeDays : CIE {
            
            /// <summary>
            /// Field definition for FreeDays of type CIntField
            /// </summary>
            public CIntField FreeDays;
            
            public Cashier_SetFreeDays() {
            }
        }
        
        /// <summary>
        /// Velocity
        /// </summary>
        public class Velocity : CIE {
            
            /// <summary>
            /// Field definition for Minutes30 of type Minutes_30
            /// </summary>
            public Minutes_30 Minutes30;
            
            /// <summary>
            /// Field definition for Hours1 of type Hours_1
            /// </summary>
            public Hours_1 Hours1;
            
            /// <summary>
            /// Field definition for Hours3 of type Hours_3
            /// </summary>
            public Hours_3 Hours3;
            
            /// <summary>
            /// Field definition for Hours6 of type Hours_6
            /// </summary>
            public Hours_6 Hours6;
            
            /// <summary>
            /// Field definition for Days1 of type Days_1
            /// </summary>
            public Days_1 Days1;
            
            /// <summary>
            /// Field definition for Days7 of type Days_7
            /// </summary>
            public Days_7 Days7;
            
            /// <summary>
            /// Field definition for Days30 of type Days_30
            /// </summary>
            public Days_30 Days30;
            
            /// <summary>
            /// Field definition for Days90 of type Days_90
            /// </summary>
            public Days_90 Days90;
            
            /// <summary>
            /// Field definition for Days365 of type Days_365
            /// </summary>
            public Days_365 Days365;
            
            /// <summary>
            /// Field definition for Weeks4 of type Weeks_4
            /// </summary>
            public Weeks_4 Weeks4;
            
            /// <summary>
            /// Field definition for Months12 of type Months_12
            /// </summary>
            public Months_12 Months12;
            
            /// <summary>
            /// Velocity has eleven window parts, each with Value and Sum as 32-bit ints.
            /// EVelocityType lists 60-day and 14-day windows, but no part here matches them.
            /// </summary>
            public Velocity() {
            }
            
            /// <summary>
            /// 30minutes (using start of 30 minute interval)
            /// </summary>
            public class Minutes_30 : CIE {
                
                /// <summary>
                /// Field definition for Value of type CIntField
                /// </summary>
                public CIntField Value;
                
                /// <summary>
                /// Field definition for Sum of type CIntField
                /// </summary>
                public CIntField Sum;
                
                /// <summary>
                /// The window starts on the half hour, so an event at 10:47 counts in the window
                /// that began at 10:30.
                /// </summary>
                public Minutes_30() {
                }
            }
            
            /// <summary>
            /// 1hour (using start of 1hour interval)
            /// </summary>
            public class Hours_1 : CIE {
                
                /// <summary>
                /// Field definition for Value of type CIntField
                /// </summary>
                public CIntField Value;
                
                /// <summary>
                /// Field definition for Sum of type CIntField
                /// </summary>
                public CIntField Sum;
                
                public Hours_1() {
                }
            }
            
            /// <summary>
            /// 3hours (using start of 3hours interval)
            /// </summary>
            public class Hours_3 : CIE {
                
                /// <summary>
                /// Field definition for Value of type CIntField
                /// </summary>
                public CIntField Value;
                
                /// <summary>
                /// Field definition for Sum of type CIntField
                /// </summary>
                public CIntField Sum;
                
                public Hours_3() {
                }
            }
            
            /// <summary>
            /// 6hours (using start of 6hours interval)
            /// </summary>
            public class Hours_6 : CIE {
                
                /// <summary>
                /// Field definition for Value of type CIntField
                /// </summary>
                public CIntField Value;
                
                /// <summary>
                /// Field definition for Sum of type CIntField
                /// </summary>
                public CIntField Sum;
                
                public Hours_6() {
                }
            }
            
            /// <summary>
            /// 1day (using start of 1day interval)
            /// </summary>
            public class Days_1 : CIE {
                
                /// <summary>
                /// Field definition for Value of type CIntField
                /// </summary>
                public CIntField Value;
                
                /// <summary>
                /// Field definition for Sum of type CIntField
                /// </summary>
                public CIntField Sum;
                
                public Days_1() {
                }
            }
            
            /// <summary>
            /// 7days (using start of 7day interval, monday as start of new week)
            /// </summary>
            public class Days_7 : CIE {
                
                /// <summary>
                /// Field definition for Value of type CIntField
                /// </summary>
                public CIntField Value;
                
                /// <summary>
                /// Field definition for Sum of type CIntField
                /// </summary>
                public CIntField Sum;
                
                /// <summary>
                /// The week starts on Monday, so an event on a Wednesday counts in the window that
                /// began on the Monday before it.
                /// </summary>
                public Days_7() {
                }
            }
            
            /// <summary>
            /// 30days (using start of 30day interval, first day of the month as start of new period)
            /// </summary>
            public class Days_30 : CIE {
                
                /// <summary>
                /// Field definition for Value of type CIntField
                /// </summary>
                public CIntField Value;
                
                /// <summary>
                /// Field definition for Sum of type CIntField
                /// </summary>
                public CIntField Sum;
                
                /// <summary>
                /// The period restarts on the first day of the month, so the 30 days are counted
                /// from the month start and not from the event.
                /// </summary>
                public Days_30() {
                }
            }
            
            /// <summary>
            /// 90days (using start of 90day interval, first day of the month as start of new period)
            /// </summary>
            public class Days_90 : CIE {
                
                /// <summary>
                /// Field definition for Value of type CIntField
                /// </summary>
                public CIntField Value;
                
                /// <summary>
                /// Field definition for Sum of type CIntField
                /// </summary>
                public CIntField Sum;
                
                public Days_90() {
                }
            }
            
            /// <summary>
            /// 365days (using start of 365day interval, first day of the month as start of new period)
            /// </summary>
            public class Days_365 : CIE {
                
                /// <summary>
                /// Field definition for Value of type CIntField
                /// </summary>
                public CIntField Value;
                
                /// <summary>
                /// Field definition for Sum of type CIntField
                /// </summary>
                public CIntField Sum;
                
                public Days_365() {
                }
            }
            
            /// <summary>
            /// 4weeks (using 28 days as period, first day of the month as start of new period)
            /// </summary>
            public class Weeks_4 : CIE {
                
                /// <summary>
                /// Field definition for Value of type CIntField
                /// </summary>
                public CIntField Value;
                
                /// <summary>
                /// Field definition for Sum of type CIntField
                /// </summary>
                public CIntField Sum;
                
                /// <summary>
                /// The period is 28 days, restarting on the first of the month. A 31-day month
                /// therefore does not fit exactly into one period.
                /// </summary>
                public Weeks_4() {
                }
            }
            
            /// <summary>
            /// 12months (using 365 days as period, calenderyear as start of new period)
            /// </summary>
            public class Months_12 : CIE {
                
                /// <summary>
                /// Field definition for Value of type CIntField
                /// </summary>
                public CIntField Value;
                
                /// <summary>
                /// Field definition for Sum of type CIntField
                /// </summary>
                public CIntField Sum;
                
                /// <summary>
                /// Although the name says 12 months, the period is 365 days and restarts at the
                /// calendar year.
                /// </summary>
                public Months_12() {
                }
            }
        }
        
        /// <summary>
        /// Velocity
        /// </summary>
        public class VelocityEvent : CIE {
            
            /// <summary>
            /// Field definition for EventType of type CEnumField<VelocityEvent.EVelocityEventType>
            /// </summary>
            public CEnumField<VelocityEvent.EVelocityEventType> EventType;
            
            /// <summary>
            /// Field definition for ItemType of type CEnumField<VelocityEvent.EVelocityItemType>
            /// </summary>
            public CEnumField<VelocityEvent.EVelocityItemType> ItemType;
            
            /// <summary>
            /// Field definition for ItemValue of type CStringField
            /// </summary>
            public CStringField ItemValue;
            
            /// <summary>
            /// Field definition for VelocityType of type CEnumField<VelocityEvent.EVelocityType>
            /// </summary>
            public CEnumField<VelocityEvent.EVelocityType> VelocityType;
            
            /// <summary>
            /// VelocityType selects the window, ItemType says what ItemValue identifies, and
            /// ItemValue is a free string.
            /// </summary>
            public VelocityEvent() {
            }
            
            /// <summary>
            /// Enumeration of velocity event types
            /// </summary>
            public enum EVelocityEventType {
                
                /// <summary>
                /// The event numbers are sparse and not in any grouping order. Keep them fixed and
                /// give new events unused numbers.
                /// </summary>
                eIpCountryRisk = 5,
                
                eFreeVerificationSMS = 6,
                
                ePhoneVerify = 8,
                
                eSMSVerify = 19,
                
                eFixedPhoneVerify = 28,
                
                eSMSVerifyAttempt = 41,
                
                eRiskPayment = 44,
                
                eVerificationAttempt = 46,
                
                eVerificationSuccess = 47,
                
                eZongPayment = 49,
                
                eUkashPayment = 50,
                
                eApplePayment = 51,
                
                eRiskPaymentSuccess = 52,
                
                eRiskPaymentFailed = 53,
                
                eGooglePayment = 54,
                
                eFailedLoginPassword = 55,
                
                ePinCodeFailed = 60,
                
                eShortCodeAutoLoginFailed = 61,
                
                eShortCodeAutoLoginSuccess = 62,
                
                ePaymentRuleHit = 63,
                
                eRiskPaymentRejected = 64,
                
                eBnrFreeTrail = 65,
                
                eAnrFreeTrail = 66,
                
                eTopUp = 67,
                
                eABCallBSideNotConnected = 68,
                
                eLastSuccessfulCCBin = 69,
                
                eShortTestVelocity = 70,
                
                eLogon = 71,
                
                eLastSuccessfulIpCountry = 72,
                
                eRegistrationLimit = 73,
            }
            
            /// <summary>
            /// Enumeration of velocity item types
            /// </summary>
            public enum EVelocityItemType {
                
                /// <summary>
                /// eCustomer is 0, so an ItemType left unset reads as eCustomer.
                /// </summary>
                eCustomer = 0,
                
                eAccount = 1,
                
                eCustomerAccount = 2,
                
                eIPAddress = 3,
                
                eUserName = 5,
                
                eCli = 6,
                
                eIPAddressDDI = 7,
                
                eCustomerDDI = 8,
                
                ePurchaseAccountTypeCountry = 9,
                
                eEmail = 10,
                
                eCCBin = 11,
                
                eUserNameAction = 12,
                
                eCustomerAction = 13,
                
                ePaymentIdentifier = 14,
                
                eIpMac = 15,
            }
            
            /// <summary>
            /// These numbers do not follow the length of the window, and 9 and 14 are unused. No
            /// member is 0, so a default value matches no window.
            /// </summary>
            public enum EVelocityType {
                
                eSevenDays = 1,
                
                eThirtyDays = 2,
                
                eYear = 3,
                
                eOneDay = 4,
                
                eFourWeeks = 5,
                
                eOneHour = 6,
                
                eThirtyMinutes = 7,
                
                eTwelveMonths = 8,
                
                eSixHours = 10,
                
                eNinetyDays = 11,
                
                eThreeHours = 12,
                
                eSixtyDays = 13,
                
                eFourteenDays = 15,
            }
        }
        
        /// <summary>
        /// Velocity increment amount
        /// </summary>
        public class VelocityIncrementAmount : CIE {
            
            /// <summary>
            /// Field definition for m_i64IncrementAmount of type CInt64Field
            /// </summary>
            public CInt64Field m_i64IncrementAmount;
            
            /// <summary>
            /// The increment is 64-bit, but each Velocity window stores Value and Sum as 32-bit
            /// ints.
            /// </summary>
            public VelocityIncrementAmount() {
            }
        }
        
        /// <summary>
        /// HitLists
        /// </summary>
        public class HitLists : CIE {
            
            /// <summary>
            /// Field definition for ItemHitList of type CInt64Field
            /// </summary>
            public CInt64Field ItemHitList;
            
            /// <summary>
            /// Field definition for LinkHitList of type CInt64Field
            /// </summary>
            public CInt64Field LinkHitList;
            
            /// <summary>
            /// Field definition for ClusterHitList of type CInt64Field
            /// </summary>
            public CInt64Field ClusterHitList;
            
            /// <summary>
            /// All three hit-list values are 64-bit.
            /// </summary>
            public HitLists() {
            }
        }
        
        /// <summary>
        /// Cli/Account HitLists
        /// </summary>
        public class CliHitLists : CIE {
            
            /// <summary>
            /// Field definition for Cli of type CStringField
            /// </summary>
            public CStringField Cli;
            
            /// <summary>
            /// ItemType
            /// </summary>
            public CEnumField<CliHitLists.EClusterItemType> ItemType;
            
            /// <summary>
            /// EClusterItemType uses different numbers from EVelocityItemType: eCli is 2 here but 6
            /// there, while eAccount is 1 in both. Do not pass one enum's value as the other.
            /// </summary>
            public CliHitLists() {
            }
            
            /// <summary>
            /// Enumeration for EClusterItemType
            /// </summary>
            public enum EClusterItemType {
                
                /// <summary>
                /// No member is 0, so an ItemType left unset matches none of these types.
                /// </summary>
                eAccount = 1,
                
                eCli = 2,
                
                eEmail = 3,
                
                eMoneybookers = 7,
                
                ePaypal = 9,
            }
        }
        
        /// <summary>
        /// Cli HitLists
        /// </summary>
        public class CustomerHitLists : CIE {
            
            /// <summary>
            /// Field definition for SelderoCustomerNr of type CIntField
            /// </summary>
            public CIntField SelderoCustomerNr;
            
            /// <summary>
            /// Field definition for SelderoProductNr of type CIntField
            /// </summary>
            public CIntField SelderoProductNr;
            
            public CustomerHitLists() {
            }
        }
        
        /// <summary>
        /// CreditCard HitLists
        /// </summary>
        public class CreditCardHitLists : CIE {
            
            /// <summary>
            /// Field definition for CreditCardNr of type CStringField
            /// </summary>
            public CStringField CreditCardNr;
            
            public CreditCardHitLists() {
            }
        }
        
        /// <summary>
        /// PayPal HitLists
        /// </summary>
        public class PayPalHitlists : CIE {
            
            /// <summary>
            /// Field definition for m_sPayerId of type CStringField
            /// </summary>
            public CStringField m_sPayerId;
            
            public PayPalHitlists() {
            }
        }
        
        /// <summary>
        /// Moneybookers HitLists
        /// </summary>
        public class MoneybookersHitlists : CIE {
            
            /// <summary>
            /// Field definition for m_sMoneybookersId of type CStringField
            /// </summary>
            public CStringField m_sMoneybookersId;
            
            public MoneybookersHitlists() {
            }
        }
        
        /// <summary>
        /// Email HitLists
        /// </summary>
        public class EmailHitlists : CIE {
            
            /// <summary>
            /// Field definition for m_sEmailAddress of type CStringField
            /// </summary>
            public CStringField m_sEmailAddress;
            
            public EmailHitlists() {
            }
        }
        
        /// <summary>
        /// VelocityLock
        /// </summary>
        public class VelocityLock : CIE {
            
            /// <summary>
            /// Field definition for DurationSeconds of type CIntField
            /// </summary>
            public CIntField DurationSeconds;
            
            /// <summary>
            /// DurationSeconds is a 32-bit int, which holds up to about 68 years of seconds.
            /// </summary>
            public VelocityLock() {
            }
        }
        
        /// <summary>
        /// SetFreeTime
        /// </summary>
        public class FreeTime : CIE {
            
            /// <summary>
            /// Field definition for m_dtFreeTime of type CDateTimeField
            /// </summary>
            public CDateTimeField m_dtFreeTime;
            
            /// <summary>
            /// m_dtFreeTime is a single date-time, not a duration.
            /// </summary>
            public FreeTime() {
            }
        }
    }
}
