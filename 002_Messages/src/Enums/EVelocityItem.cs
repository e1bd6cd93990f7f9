namespace Messages.Enums
{
    /// <summary>
    /// Describes the item type with which the velocity is linked.
    /// </summary>
    public enum EVelocityItem
    {
        /// <summary>
        /// Only eCustomer is explicit. The rest count up from 0, so eAccount is 1 and
        /// ePaymentIdentifier is 14. Insert new items only at the end.
        /// </summary>
        eCustomer = 0,
        eAccount,
        eCustomerAccount,
        eIPAddress,
        eClusterNr,
        eUserName,
        eCli,
        eIPAddressDDI,
        eCustomerDDI,
        ePurchaseAccountTypeCountry,
        eEmail,
        eCCBin,
        eUserNameAction,
        eCustomerAction,
        ePaymentIdentifier
    }    
}
