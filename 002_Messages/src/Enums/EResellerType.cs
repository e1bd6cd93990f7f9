/*
 * Reseller states, each with display text in a Description attribute; non-reseller states are zero
 * or negative, and reseller tiers are 1 to 6.
 */
using System.ComponentModel;

namespace Messages.Enums
{
    public enum EResellerType
    {
        [Description("Not set")]NotSet = -123,
        [Description("User stopped reselling")]UserStoppedReselling = -5,
        [Description("Cleaned")]Cleaned = -4,
        [Description("No Reseller: Warning (Type 1)")]NoResellerWarningType1 = -3,
        [Description("No Reseller: Warning (Type 2)")]NoResellerWarningType2 = -2,
        [Description("No Reseller: Give Option")]NoResellerGiveOption = -1,
        /// <summary>
        /// OfferRejected is 0, so default(EResellerType) is OfferRejected rather than NotSet, which
        /// sits apart at -123.
        /// </summary>
        [Description("Offer Rejected")]OfferRejected = 0,
        /// <summary>
        /// Within each tier the Listed member is odd and the Not Listed one even, e.g.
        /// MegaTOPResellerNotListed is 6.
        /// </summary>
        [Description("Reseller: Listed")]ResellerListed = 1,
        [Description("Reseller: Not Listed")]ResellerNotListed = 2,
        [Description("TOP-reseller: Listed")]TOPResellerListed = 3,
        [Description("TOP-reseller: Not Listed")]TOPResellerNotListed = 4,
        [Description("Mega-TOP-reseller: Listed")]MegaTOPResellerListed = 5,
        [Description("Mega-TOP-reseller: Not Listed")]MegaTOPResellerNotListed = 6,
    }
}
