/*
 * Cluster marks form a Flags bit set with one bit per member, combined with |: Fraud | StolenCard
 * is 4 + 16 = 20, and no member is zero.
 */
using System;

namespace Messages.Enums
{
    [Flags]
    public enum EClusterFlag 
    {
        Abused = 1 << 0,
        Chargeback = 1 << 1,
        Fraud = 1 << 2,
        OldBlacklist = 1 << 3,
        StolenCard = 1 << 4,
        NoCredit = 1 << 5,
        AccountOveruse = 1 << 6,
        AccountRefused = 1 << 7,
        PaymentRisk = 1 << 8,
        CountryRisk = 1 << 9
    }
}
