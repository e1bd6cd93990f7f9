/*
 * Velocity time windows, each with a short display label in a Description attribute; value 9 names
 * no member.
 */
using System.ComponentModel;

namespace Messages.Enums
{
    public enum EVelocityType
    {
        /// <summary>
        /// Values start at 1, so the default 0 names no window.
        /// </summary>
        [System.ComponentModel.Description("7D")]eSevenDays = 1,
        [System.ComponentModel.Description("30D")]eThirtyDays = 2,
        [System.ComponentModel.Description("Year")]eYear = 3,
        [System.ComponentModel.Description("1D")]eOneDay = 4,
        [System.ComponentModel.Description("4Wk")]eFourWeeks = 5, // 4 week's
        [System.ComponentModel.Description("Hr")]eOneHour = 6,
        [System.ComponentModel.Description("30Min")]eThirtyMinutes = 7,
        [System.ComponentModel.Description("12 Mnths")]eTwelveMonths = 8, // 12 months
        /// <summary>
        /// Numeric order is not window length: eSixHours is 10 but eTwoMinutes is 14, so comparing
        /// values does not compare durations.
        /// </summary>
        [System.ComponentModel.Description("6Hr")]eSixHours = 10, // 6    hrs
        [System.ComponentModel.Description("90D")]eNinetyDays = 11,
        [System.ComponentModel.Description("3Hr")]eThreeHours = 12, // 3    hrs
        [System.ComponentModel.Description("60D")]eSixtyDays = 13,
        [System.ComponentModel.Description("2Min")]eTwoMinutes = 14, //2    minutes
        [System.ComponentModel.Description("14D")]eFourteenDays = 15, // 14 days
        [System.ComponentModel.Description("5Min")]eFiveMinutes = 16
    }
}
