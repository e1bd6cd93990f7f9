/*
 * Payment methods with explicit values in numbered blocks: a low range up to 99, then groups from
 * 1000, 2000, 3000, 4000, 5000 and 6000, plus one member at 6758. Several names recur across
 * blocks, e.g. PayPal_Old 99 and PayPal 5016, so match members by value rather than by loose text.
 */
namespace Messages.Enums
{
    public enum EPaymentMethod
    {
        /// <summary>
        /// Default is -1 and NotUsed is 0, so an uninitialized EPaymentMethod reads as NotUsed, not
        /// Default.
        /// </summary>
        Default = -1,
        NotUsed = 0,
        /// <summary>
        /// Values 1 to 51 are unused; the low block is Creditcard at 3, then 52 to 99 in sequence.
        /// </summary>
        Creditcard = 3,
        Affiliate = 52,
		GoogleInAppOld = 53,
        BonusGift = 54,
        AppleITunes_Old = 55,
        Zong = 56,
        WalletOne_Old = 57,
        CashUDirectPay_Old = 58,
        CallCredit = 59,
        PayByCash_Old = 60,
        POLi_Old = 61,
        WebMoney_Old = 62,
        Envoy_Old = 63,
        /// <summary>
        /// UkashCASH 64, Ukash_Old 81 and Ukash 4010 are three distinct values; Enum.Parse of
        /// "Ukash" gives 4010.
        /// </summary>
        UkashCASH = 64,
        SofortUberweisung = 65,
        WalletOneReseller = 66,
        CashU_Old = 67,
        PayBone = 68,
        CCOnlinePayOn = 69,
        BankTransferKeyCollect = 70,
        Correction = 71,
        Fee = 72,
        BankTransfer_US = 73,
        GC_BankTransfer = 74,
        Moneybookers_Old = 75,
        BankTransfer_DE_USD = 76,
        BankTransfer_CH = 77,
        BankTransfer_ES = 78,
        WesternUnion_Old = 79,
        IDeal_Old = 80,
        Ukash_Old = 81,
        GlobalCollect_CC_ONLINE = 82,
        BankTransfer_BE = 83,
        BankTransfer_UK = 84,
        BankTransfer_NL = 85,
        FreeTrial = 86,
        BankTransfer_FR = 87,
        BankTransfer_AT = 88,
        SMS_TopUp = 89,
        InvitationGift = 90,
        Gift = 91,
        BankTransfer_DE_EUR = 92,
        Voucher = 93,
        SaferPay = 94,
        MoneyTransfer = 95,
        ClickAndBuy = 96,
        MoneyBookers_Old2 = 97,
        TopUp = 98,
        PayPal_Old = 99,


        /// <summary>
        /// Local_Banktransfer shares the value 1000 with EAccountType.PeyZo, so converting between
        /// the two enums by number maps them to each other.
        /// </summary>
        Local_Banktransfer = 1000,
        International_Banktransfer = 1001,

        /// <summary>
        /// Card brands fill 2000 to 2013 except 2011, which names no member.
        /// </summary>
        Visa = 2000,
        Mastercard = 2001,
        Dankort = 2002,
        CarteBleue = 2003,
        PostEPay = 2004,
        CarteBancaire = 2005,
        Maestro = 2006,
        CartaSi = 2007,
        Amex = 2008,
        Diners = 2009,
        Discover = 2010,
        UnionPay = 2012,
        JCB = 2013,

        /// <summary>
        /// The 3000 block runs from 3000 to 3030, with 3023 unused.
        /// </summary>
        BankLinkSwed = 3000,
        eKonto = 3001,
        EPS = 3002,
        EuTeller = 3003,
        MisterCash = 3004, // Belgique / België
        Multibanco = 3005,
        POLi = 3006,
        POLiNZ = 3007, // New Zealand
        Przelewy24 = 3008, // Polen
        Giropay = 3009, // Deutschland
        Lobanet = 3010,
        InstantBank = 3011,
        Sporopay = 3012,
        Sofort = 3013,
        UseMyBank = 3014,
        eCard = 3015,// Deutschland
        TrustPay = 3016,
        BankAxess = 3017,
        BankLinkUNet = 3018,
        BankLinkNordea = 3019,
        BPay = 3020, // Australien
        SID = 3021,
        AGMO = 3022, // Japan
        PlusPay = 3024,
        SafetyPay = 3025,
        iDEAL = 3026,
        Trustly = 3027,
        Interac = 3028,
        IPS = 3029,
        MyBank = 3030,

        /// <summary>
        /// The 4000 block runs to 4015, with 4012 unused; PaySafeCard 4006, CashU_DirectPay 4014
        /// and mCoinz 4015 equal the like-named EAccountType values.
        /// </summary>
        BoletoBancario = 4000,
        Neosurf = 4001,
        TeleIngreso = 4002,
        BarcodeSantander = 4003,
        TicketSurfPremium = 4004,
        Swiff = 4005,
        PaySafeCard = 4006,
        Baloto = 4007,
        ToditoCash = 4008,
        iCheque = 4009,
        Ukash = 4010,
        CashTicket = 4011,
        Western_Union = 4013,
        CashU_DirectPay = 4014,
        mCoinz = 4015,

        /// <summary>
        /// The 5000 block covers 5000 to 5023, then 5030 to 5054, with 5033, 5036 and 5037 unused.
        /// </summary>
        WalletOne = 5000,
        Abaqoos = 5001,
        EPay = 5002,
        Instadebit = 5003,   // Canada, UK IT
        Moneta = 5004,
        DineroMail = 5005,
        eWire_DK = 5006,
        eWire_SE = 5007,
        Yandex_Money = 5008,
        Qiwi = 5009,
        WebMoney = 5010,
        AstropayCard = 5011,
        AliPay = 5012,
        Speedcard = 5013,
        CashU = 5014,
        /// <summary>
        /// Skrill 5015 matches EAccountType.Skrill, while WebMoney 5010 and WalletOne 5000 differ
        /// from EAccountType's 62 and 57, which equal WebMoney_Old and WalletOne_Old here.
        /// </summary>
        Skrill = 5015,
        PayPal = 5016,
        M_PESA = 5017,
        AirtelMoney = 5018,
        yuCash = 5019,
        OrangeMoney = 5020,
        Eazzy24_7 = 5021,
        Kenswitch = 5022,
        eWire_NO = 5023,
        OneCard = 5030,
        DotPay = 5031,
        SuomenVerkkomaksut = 5032,
        PayU = 5034,
        Paga = 5035,
        PaySera = 5038,
        eNETSDebit = 5039,
        AmBank = 5040,
        CIMBClicks = 5041,
        FPX = 5042,
        HongLeongBankTransfer = 5043,
        MayBank2U = 5044,
        DragonPay = 5045,
        RHB = 5046,

        WebCash = 5047,
        BitCoin = 5048,
        DOKUWallet = 5049,
        VodaCom = 5050,
        Tigo = 5051,
        MTNMobileMoney = 5052,
        EzyPesa = 5053,
        Zoona = 5054,

        /// <summary>
        /// App store methods start at 6001; EnvoyAstropayCard_old at 6758 lies outside every block.
        /// </summary>
        GoogleInApp = 6001,
        AppleITunes = 6002,
        GCash = 6003,
        EnvoyAstropayCard_old = 6758
    }
}
