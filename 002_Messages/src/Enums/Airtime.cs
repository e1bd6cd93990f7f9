/*
 * Groups three airtime enums under the static class Airtime, so code names them as
 * Airtime.EAirtimeStatus and so on.
 */
namespace Messages.Enums
{
    public static class Airtime
    {
        public enum EAirtimeServerRequest
        {
            GetCountries    = 10,
            GetAmounts      = 20,
            DoDeposit       = 30
        }

        public enum EAirtimeStatus
        {
            /// <summary>
            /// These status numbers match the same-named EPaymentStatus members, e.g. Success is 20
            /// and Rejected is 90 in both.
            /// </summary>
            NotSet          = -1,
            New             = 0,
            Success         = 20,
            Failed          = 30,
            Cancelled       = 40,
            Refund          = 70,
            Rejected        = 90
        }

        public enum ERefundStatus
        {
            NotApplicable = 0,
            Started = 1,
            NotPossible = 2,
            Failed = 3
        }
    }
}
