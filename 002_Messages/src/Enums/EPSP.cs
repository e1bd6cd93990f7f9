namespace Messages.Enums
{
    /// <summary>
    /// Provider ids are persisted, and Belvavik stands apart at 100. Append new providers without
    /// reusing numbers.
    /// </summary>
    public enum EPSP
    {
        NotSet          = 0,
        Payzus          = 1,
        GlobalCollect   = 2,
        WebMoney        = 3,
        PayPal          = 4,
        Adyen           = 5,
        Cashu           = 6,
        Google          = 7,
        Envoy           = 8,
        OneCard         = 9,
        Ipay            = 10,
        WalletOne       = 11,
        Skrill      	= 12,
        Ukash           = 13,
        UBS             = 14,
        PayOn           = 15,
        CreditSuisse    = 16,
        Smart2Pay	    = 17,
        MintRoute	    = 18,
        Apple 		    = 19,
        Bitpay          = 20,
        GGGDirectPay    = 21,
        Belvavik         = 100
    }
}
