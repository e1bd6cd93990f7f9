/*
 * Call and message kinds with explicit numbers from 0 to 42, so each member's number doesn't
 * depend on the order of declaration.
 */
namespace Cynotor.CommonTypes
{
    public enum CallType
    {
        /// <summary>
        /// Unknown is 0, which is also what default(CallType) gives.
        /// </summary>
        Unknown = 0,
        PSTNIn = 1,
        PSTNOut = 2,
        P2PIn = 3,
        P2POut = 4,
        PSTNOutForwarded = 5,
        PSTNInForwarded = 6,
        SipP2POut = 7,
        ClickToCallASide = 8,
        ClickToCallBSide = 9,
        SMS = 10,
        Click2Call = 11,
        SipP2PIn = 12,
        CarrierOut = 13,
        SMSCost = 14,
        /// <summary>
        /// Values 15 to 18 are the Sip forms of the PSTN kinds 1, 2, 6 and 5, in that order.
        /// </summary>
        PSTNInSip = 15,
        PSTNOutSip = 16,
        PSTNInForwardedSip = 17,
        PSTNOutForwardedSip = 18,
        WebCallASide = 19,
        WebCallBSide = 20,
        PhoneNumberVerificationCall = 21,
        WebSMSCost = 22,
        UrlSMSCost = 23,
        SMSCallBackASide = 24,
        SMSCallBackBSide = 25,
        MobileSmsCost = 26,
        MobileCallASide = 27,
        MobileCallBSide = 28,
        MobileGeoCall = 29,
        PSTNOutH323 = 30,
        PSTNOutPlugin = 31,
        MobileGeoCallBlackBerry = 32,
        MobileGeoCallSymbian = 33,
        PhoneNrVerificationByNarrator = 34,
        GeoCall = 35,
        CallingCard = 36,
        GeoCallMyGeoNumber = 37,
        CallingCardMyGeoNumber = 38,
        /// <summary>
        /// Values 39 to 42 pair the A and B sides of the callback forms of GeoCall and CallingCard.
        /// </summary>
        GeoCallCallbackASide = 39,
        GeoCallCallbackBSide = 40,
        CallingCardCallbackASide = 41,
        CallingCardCallbackBSide = 42
    }
}
