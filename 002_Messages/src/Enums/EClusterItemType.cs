/*
 * Kinds of item held in a cluster, numbered implicitly 0 to 12 in declaration order, so inserting
 * a member shifts every later value.
 */
namespace Messages.Enums
{
    public enum EClusterItemType
    {
       eCustomer,
       eAccount,
	   eCli,
       eEmailAddress,
       eVoipUserName, 
	   eIpMacAddress,
	   eUniqueId,
	   eMoneyBookersId, 
	   eClickAndBuyCustomerId, 
	   ePayPalPayerId,
	   eWebMoneyAccountId,
       eIdealAccountId,
       eSofortAccount     
    }
}
