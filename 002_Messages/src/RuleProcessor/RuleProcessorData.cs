/*
 * Declares the numeric ids of rule attributes and the text keys of rule sets as compile-time
 * constants, and turns an id back into its name. AllAttributes lists every known id as an Int32.
 * Attributes.ToString maps an Int64 id to a name through one switch and falls back to an "Unknown
 * Attribute" text. Each class nested in Attributes repeats, as Int64, only the ids that one rule
 * set works with, and RuleSet holds that set's text under the same member name. All members are
 * static constants, so there is no shared state and no call order; but one id can be written out
 * in the switch, in AllAttributes and in every group that uses it, and those copies must change
 * together.
 */
using System;

namespace RuleProcessor
{
    /// <summary>
    /// Holds only nested static classes and constants, so nothing is constructed or initialised,
    /// and any thread can read any member at any time. Attributes and AllAttributes describe one id
    /// space: Attributes per rule set, AllAttributes as a single flat list. RuleSet carries strings
    /// instead of numbers. Every value is a const, and C# puts a const's value into each expression
    /// that reads it at compile time. A changed id therefore reaches another assembly only after
    /// that assembly is rebuilt.
    /// </summary>
    public static class RuleProcessorData
    {
        /// <summary>
        /// Holds the id-to-text lookup and one nested class per rule set. Each nested class is
        /// named after a RuleSet member and lists, as Int64, the ids that set works with, using the
        /// member names AllAttributes uses; Attributes.WhiteListCheck.IpAddressInt, for example,
        /// reads as 102. The same id is repeated in many groups: 102 alone appears in more than
        /// forty. Each copy is a separate literal, so moving an id means editing every group that
        /// lists it, the AllAttributes member and the switch case below.
        /// </summary>
        public static class Attributes
        {
            /// <summary>
            /// Returns the text name for an attribute id. It first tests the id against a fixed
            /// range and then matches it in a switch with one case per known id. Any id left
            /// unmatched, inside or outside the range, gets "Unknown Attribute: " followed by the
            /// number, so the result is never null for any Int64. For example, 37 gives
            /// "IpAddress", 102 gives "IpAddressInt", and both 28 and 740 give the unknown text. It
            /// is a static method with a parameter, so it does not override object.ToString and is
            /// called as Attributes.ToString(id). An Int32 from AllAttributes widens to Int64
            /// without a cast.
            /// </summary>
            public static string ToString(Int64 AttribId)
            {
                // Ids below 0 or above 739 skip the switch and drop straight to the fallback
                // return. 739 is the highest case below, so a new id such as 740 needs both a new
                // case and a larger upper bound here. With a case alone, ToString(740) would still
                // return "Unknown Attribute: 740" because this test sends it past the switch. The
                // casts leave the value as it is, since AttribId is already Int64.
                if ((((Int64)AttribId >= 0) && ((Int64)AttribId <= 739)))
                switch ((Int64)AttribId)
                {
                    // Cases run in ascending id order with gaps, and an id in a gap returns the
                    // unknown text. Each case text is a separate literal from the AllAttributes
                    // member name with the same value, so renaming one does not rename the other.
                    // The text comes back exactly as written, with its own casing and underscores:
                    // case 4 returns the lower-case "destination", and no normalisation happens
                    // anywhere in the method.
                    case 0:
                        return "IpIsoCountryCode";

                    case 1:
                        return "IpIsoCountryCodeExtended";

                    case 2:
                        return "UserTotalSmsCountPerHour";

                    case 3:
                        return "IpTotalSmsCountPerHour";

                    case 4:
                        return "destination";

                    case 5:
                        return "DemoTotalSmsCountPerIp";

                    case 6:
                        return "NrOfCallsPerBnr";

                    case 7:
                        return "NrOfCallsPerUser";

                    case 8:
                        return "SelderoCustomerNr";

                    case 9:
                        return "SelderoProduct";

                    case 10:
                        return "Brand";

                    case 11:
                        return "UserName";

                    case 12:
                        return "IntLabelMatchTypeAnr";

                    case 13:
                        return "IntLabelMatchTypeBnr";

                    case 14:
                        return "CallType";

                    case 15:
                        return "PaymentRisk";

                    case 16:
                        return "jorisisgek";

                    case 17:
                        return "PaymentAccountAmount30DaysSum";

                    case 18:
                        return "PaymentAccountAmount30DaysCount";

                    case 19:
                        return "PaymentEmailAmount30DaysSum";

                    case 20:
                        return "PaymentEmailAmount30DaysCount";

                    case 21:
                        return "PaymentAccountAmountDaySum";

                    case 22:
                        return "PaymentAccountAmountDayCount";

                    case 23:
                        return "PaymentEmailAmountDaySum";

                    case 24:
                        return "PaymentEmailAmountDayCount";

                    case 25:
                        return "PaymentRiskExpiry";

                    case 26:
                        return "CurrentTimestamp";

                    case 27:
                        return "intWXXring";

                    // There is no case for 28, and AllAttributes has no member with that value
                    // either. ToString(28) therefore reaches the default branch and returns
                    // "Unknown Attribute: 28". The switch and AllAttributes skip the same ids
                    // throughout, so a new id should be added to both at once to keep them
                    // matched.
                    case 29:
                        return "UserBalance";

                    // Ids 30 and 31 have no case. An unlisted id inside 0 to 739 and an id outside
                    // that range end the same way. ToString(31) and ToString(-5) both return the
                    // unknown text and differ only in the number printed.
                    case 32:
                        return "PayAmount";

                    case 33:
                        return "UserEmail";

                    case 34:
                        return "ClusterItem";

                    case 35:
                        return "ClusterCluster";

                    case 36:
                        return "ClusterLink";

                    case 37:
                        return "IpAddress";

                    case 38:
                        return "DemoTotalSmsSumPerIp";

                    case 39:
                        return "Condition";

                    case 40:
                        return "Balance";

                    case 41:
                        return "PayType";

                    case 42:
                        return "Rating";

                    case 43:
                        return "UserType";

                    case 44:
                        return "Currency";

                    case 45:
                        return "TotalDayAmount";

                    case 46:
                        return "TotalWeekAmount";

                    case 47:
                        return "TotalDayDuration";

                    case 48:
                        return "TotalWeekDuration";

                    case 49:
                        return "TransCount";

                    case 50:
                        return "FreeCount";

                    case 51:
                        return "FreeDayDuration";

                    case 52:
                        return "FreeWeekDuration";

                    case 53:
                        return "TransAmountSum";

                    case 54:
                        return "TransDurationSum";

                    case 55:
                        return "FreeDurationSum";

                    case 56:
                        return "LastTransDate";

                    case 57:
                        return "Blacklisted";

                    case 58:
                        return "CreditExpireDate";

                    case 59:
                        return "FreeCallExpireTime";

                    case 60:
                        return "Properties";

                    case 61:
                        return "AutoPrepay";

                    case 62:
                        return "PaymentRiskExpireTime";

                    case 63:
                        return "Purchase_DayAmount";

                    case 64:
                        return "Purchase_WeekAmount";

                    case 65:
                        return "Purchase_Sum";

                    // 66 has no case, so the switch jumps from 65 to 67, and the run from 67 to 80
                    // that follows has no break. No group class lists any id from 63 to 81. Those
                    // names can be reached only through AllAttributes and this method.
                    case 67:
                        return "NAW_Title";

                    case 68:
                        return "NAW_FirstName";

                    case 69:
                        return "NAW_SurName";

                    case 70:
                        return "NAW_StreetName";

                    case 71:
                        return "NAW_HouseNr";

                    case 72:
                        return "NAW_ZipCode";

                    case 73:
                        return "NAW_City";

                    case 74:
                        return "NAW_CountryID";

                    case 75:
                        return "NAW_County";

                    case 76:
                        return "NAW_HouseName";

                    case 77:
                        return "NAW_FlatNr";

                    case 78:
                        return "NAW_PhoneNr";

                    case 79:
                        return "NAW_Gsm";

                    case 80:
                        return "NAW_AreaID";

                    case 81:
                        return "PayPalPayments_Customer";

                    case 82:
                        return "Recurring";

                    case 83:
                        return "IsWholesale";

                    case 84:
                        return "GMS_Blocks";

                    case 85:
                        return "UsedBadCCBinVelocity";

                    case 86:
                        return "GMS_Summary";

                    case 87:
                        return "GMS_Blocks_IP";

                    case 88:
                        return "GMS_Blocks_CLI";

                    case 89:
                        return "SelderoRingPoints";

                    case 90:
                        return "PrivilegeName";

                    case 91:
                        return "PrivilegeValue";

                    case 92:
                        return "HasOver50PercRisk";

                    case 93:
                        return "DepositAmountNonRiskCents";

                    case 94:
                        return "DepositAmountRiskCents";

                    case 95:
                        return "ASideDestination";

                    case 96:
                        return "AccountCreationDate";

                    case 97:
                        return "Purchase_LastDate";

                    case 98:
                        return "GMS_BlocksV2";

                    case 99:
                        return "IsoCountryCodeCCbin";

                    // 100 has no case, so ToString(100) returns "Unknown Attribute: 100". The ids
                    // from 101 to 120 below have no break, and many of them are listed by the card
                    // groups. Payment_IsCCAllowed, for instance, lists 101, 102, 103 and every id
                    // from 105 to 109.
                    case 101:
                        return "CcBin";

                    case 102:
                        return "IpAddressInt";

                    case 103:
                        return "VerifiedCli";

                    case 104:
                        return "Source";

                    case 105:
                        return "CardHolder";

                    case 106:
                        return "Cardnumber";

                    case 107:
                        return "CcIsOwnedByUser";

                    case 108:
                        return "GMS_Blocks_CLIV2";

                    case 109:
                        return "GMS_Blocks_IPV2";

                    case 110:
                        return "GMS_SummaryV2";

                    case 111:
                        return "WhiteListed";

                    case 112:
                        return "CreditCardVisible";

                    case 113:
                        return "CreditCardExpireDate";

                    case 114:
                        return "SelderoPlusPoints";

                    case 115:
                        return "SelderoMinPoints";

                    case 116:
                        return "LastVerifiedCli";

                    case 117:
                        return "UniqueCards";

                    case 118:
                        return "UniqueCountries";

                    case 119:
                        return "UniqueCCBin";

                    case 120:
                        return "IsReseller";

                    case 121:
                        return "CreditCardInitalPresent";

                    case 122:
                        return "ZongVelocityDay";

                    case 123:
                        return "ZongVelocityCliDay";

                    case 124:
                        return "ZongVelocityCustomerDay";

                    case 125:
                        return "AccountType";

                    case 126:
                        return "Cli";

                    case 127:
                        return "StatusLastCCPayment";

                    case 128:
                        return "PurchaseInfoDay";

                    case 129:
                        return "PurchaseInfoWeek";

                    case 130:
                        return "UkashRisk";

                    case 131:
                        return "UkashUniqueVoucherAmounts";

                    case 132:
                        return "UkashUniqueVoucherCurrencies";

                    case 133:
                        return "UkashVelocityCustomerDayAmount";

                    case 134:
                        return "UkashVelocityCustomerDayCount";

                    case 135:
                        return "UkashVelocityCustomerMonthAmount";

                    case 136:
                        return "UkashVelocityCustomerMonthCount";

                    case 137:
                        return "UkashVelocityCustomerWeekAmount";

                    case 138:
                        return "UkashVelocityCustomerWeekCount";

                    case 139:
                        return "UkashVelocityIpDayAmount";

                    case 140:
                        return "UkashVelocityIpDayCount";

                    case 141:
                        return "UkashVelocityIpWeekAmount";

                    case 142:
                        return "UkashVelocityIpWeekCount";

                    case 143:
                        return "UkashVelocityIpMonthAmount";

                    case 144:
                        return "UkashVelocityIpMonthCount";

                    case 145:
                        return "VoucherAmount";

                    case 146:
                        return "VoucherCurrency";

                    case 147:
                        return "IsNewReseller";

                    case 148:
                        return "EMailAddress";

                    case 149:
                        return "CK1";

                    case 150:
                        return "CK2";

                    case 151:
                        return "CK3";

                    case 152:
                        return "CK4";

                    case 153:
                        return "CK5";

                    case 154:
                        return "CK0";

                    case 155:
                        return "SubAccountType";

                    case 156:
                        return "IncassoAmount";

                    case 157:
                        return "MaxAmount";

                    case 158:
                        return "MinAmount";

                    case 159:
                        return "PaymentIpBlock";

                    case 160:
                        return "AppleVelocityCustomerDayAmount";

                    case 161:
                        return "AppleVelocityCustomerDayCount";

                    case 162:
                        return "AppleVelocityCustomerMonthCount";

                    case 163:
                        return "AppleVelocityCustomerMonthAmount";

                    case 164:
                        return "AppleVelocityCustomerWeekAmount";

                    case 165:
                        return "AppleVelocityCustomerWeekCount";

                    case 166:
                        return "AppleVelocityDeviceDayCount";

                    case 167:
                        return "AppleVelocityDeviceDayAmount";

                    case 168:
                        return "AppleVelocityDeviceWeekAmount";

                    case 169:
                        return "AppleVelocityDeviceWeekCount";

                    case 170:
                        return "AppleVelocityDeviceMonthCount";

                    case 171:
                        return "AppleVelocityDeviceMonthAmount";

                    case 172:
                        return "DeviceId";

                    case 173:
                        return "GMS_BlocksLastVerifiedCLI";

                    case 174:
                        return "NrOfRiskCountryLoginsLastWeek";

                    case 175:
                        return "NewExclPayAmount";

                    case 176:
                        return "NotificationRiskNonRiskRatioStarted";

                    case 177:
                        return "OrderCode";

                    case 178:
                        return "TotalExclNonRiskAmount";

                    case 179:
                        return "TotalExclRiskAmount";

                    case 180:
                        return "RiskNonRiskRatioStarted";

                    case 181:
                        return "TotalExclNonRiskAmountWithoutOrderCode";

                    case 182:
                        return "TotalExclRiskAmountWithoutOrderCode";

                    case 183:
                        return "TotalExclNonRiskAmount_LastWeek";

                    case 184:
                        return "TotalExclRiskAmount_LastWeek";

                    case 185:
                        return "TotalExclAmount_LastWeek";

                    case 186:
                        return "TotalExclNonRiskAmount_Last30Days";

                    case 187:
                        return "TotalExclRiskAmount_Last30Days";

                    case 188:
                        return "TotalExclAmount_Last30Days";

                    case 189:
                        return "CliLinkAttribute";

                    case 190:
                        return "CliClusterAttribute";

                    case 191:
                        return "CliItemAttribute";

                    case 192:
                        return "GoogleVelocityCustomerDayAmount";

                    case 193:
                        return "GoogleVelocityCustomerDayCount";

                    case 194:
                        return "GoogleVelocityCustomerWeekAmount";

                    case 195:
                        return "GoogleVelocityCustomerWeekCount";

                    case 196:
                        return "GoogleVelocityCustomerMonthAmount";

                    case 197:
                        return "GoogleVelocityCustomerMonthCount";

                    case 198:
                        return "GoogleVelocityDeviceDayAmount";

                    case 199:
                        return "GoogleVelocityDeviceWeekAmount";

                    case 200:
                        return "GoogleVelocityDeviceMonthAmount";

                    case 201:
                        return "GoogleVelocityDeviceDayCount";

                    case 202:
                        return "GoogleVelocityDeviceWeekCount";

                    case 203:
                        return "GoogleVelocityDeviceMonthCount";

                    case 204:
                        return "RiskPaymentVelocityCustomerDayAmountFailed";

                    case 205:
                        return "RiskPaymentVelocityCustomerDayAmountSuccess";

                    case 206:
                        return "RiskPaymentVelocityCustomerDayCountFailed";

                    case 207:
                        return "RiskPaymentVelocityCustomerDayCountSuccess";

                    // 208 has no case. Groups that list the customer velocity ids also jump from
                    // 207 to 209, so those twelve ids (204 to 207 and 209 to 216) are not one
                    // unbroken range. A loop from 204 to 216 would meet 208 and get the unknown
                    // text for it.
                    case 209:
                        return "RiskPaymentVelocityCustomerWeekAmountFailed";

                    case 210:
                        return "RiskPaymentVelocityCustomerWeekAmountSuccess";

                    case 211:
                        return "RiskPaymentVelocityCustomerWeekCountFailed";

                    case 212:
                        return "RiskPaymentVelocityCustomerWeekCountSuccess";

                    case 213:
                        return "RiskPaymentVelocityCustomerMonthAmountFailed";

                    case 214:
                        return "RiskPaymentVelocityCustomerMonthAmountSuccess";

                    case 215:
                        return "RiskPaymentVelocityCustomerMonthCountFailed";

                    case 216:
                        return "RiskPaymentVelocityCustomerMonthCountSuccess";

                    case 217:
                        return "CCListAttribute";

                    case 218:
                        return "TestAttrib2";

                    case 219:
                        return "RiskPaymentVelocityAccountDayCount";

                    case 220:
                        return "RiskPaymentVelocityAccountWeekCount";

                    case 221:
                        return "RiskPaymentVelocityAccountMonthCount";

                    case 222:
                        return "RiskPaymentVelocityAccountDayAmount";

                    case 223:
                        return "RiskPaymentVelocityAccountWeekAmount";

                    case 224:
                        return "RiskPaymentVelocityAccountMonthAmount";

                    case 225:
                        return "ClusterString";

                    case 226:
                        return "ClusterItemCC";

                    case 227:
                        return "ClusterLinkCC";

                    case 228:
                        return "ClusterClusterCC";

                    case 229:
                        return "UkashUsedCountries";

                    case 230:
                        return "VoucherCountry";

                    case 231:
                        return "AccountClientId";

                    case 232:
                        return "AccountClientIdsCount";

                    case 233:
                        return "AccountId";

                    case 234:
                        return "AccountsPerCustomerLimit";

                    case 235:
                        return "AllowedCountries";

                    case 236:
                        return "CheckAllowedCountry";

                    case 237:
                        return "ClientAccountId";

                    case 238:
                        return "ClientAccountIdsCount";

                    case 239:
                        return "ClientId";

                    case 240:
                        return "CompanyId";

                    case 241:
                        return "CustomerLinkCreation";

                    case 242:
                        return "CustomersPerAccountLimit";

                    case 243:
                        return "HasCustomerLink";

                    case 244:
                        return "ISOCountry";

                    case 245:
                        return "Limit_DTAccountUsed";

                    case 246:
                        return "Limit_DTTooManyAccounts";

                    case 247:
                        return "GoodOrBestBuyer";

                    case 248:
                        return "WholeSale";

                    case 249:
                        return "TotalNonRiskAmountEver";

                    case 250:
                        return "TotalRiskAmountEver";

                    case 251:
                        return "AccountsPerCustomerCount";

                    case 252:
                        return "CustomersPerAccountCount";

                    // 253 has no case. The ids from 254 to 265 that follow form an unbroken run of
                    // twelve. Payment_MayDoRisk_AccountVelocities, Payment_MayDoRisk_Velocities,
                    // Payment_MayDoCreditCard, Payment_MayDoPayPal_Confirm, Payment_MayDoSkrill
                    // and Payment_MayDoMoneybookers_Confirm each list that run in full.
                    case 254:
                        return "RiskPaymentVelocityAccountDayAmountFailed";

                    case 255:
                        return "RiskPaymentVelocityAccountWeekAmountFailed";

                    case 256:
                        return "RiskPaymentVelocityAccountMonthAmountFailed";

                    case 257:
                        return "RiskPaymentVelocityAccountDayAmountSuccess";

                    case 258:
                        return "RiskPaymentVelocityAccountWeekAmountSuccess";

                    case 259:
                        return "RiskPaymentVelocityAccountMonthAmountSuccess";

                    case 260:
                        return "RiskPaymentVelocityAccountDayCountFailed";

                    case 261:
                        return "RiskPaymentVelocityAccountWeekCountFailed";

                    case 262:
                        return "RiskPaymentVelocityAccountMonthCountFailed";

                    case 263:
                        return "RiskPaymentVelocityAccountDayCountSuccess";

                    case 264:
                        return "RiskPaymentVelocityAccountWeekCountSuccess";

                    case 265:
                        return "RiskPaymentVelocityAccountMonthCountSuccess";

                    case 266:
                        return "VerifiedCountries";

                    case 267:
                        return "AccountISOCountry";

                    case 268:
                        return "PaymentRiskExpired";

                    case 269:
                        return "TotalExclRiskAmountWithoutOrderCodeEver";

                    case 270:
                        return "TotalExclNonRiskAmountWithoutOrderCodeEver";

                    case 271:
                        return "NrOfSimultaneousSipCallsPerUser";

                    case 272:
                        return "LastVerifiedForPayment";

                    case 273:
                        return "VerifiedForPayment";

                    case 274:
                        return "AccountVelocityString";

                    // Four ids in a row, 275 to 278, have no case. ToString of any of them returns
                    // the unknown text with that number, and AllAttributes likewise has no members
                    // between 274 and 279.
                    case 279:
                        return "FirstPurchase";

                    case 280:
                        return "LastPurchase";

                    case 281:
                        return "TotalAmountEver";

                    case 282:
                        return "TotalPurchasesCount";

                    case 283:
                        return "LastRiskPurchase";

                    case 284:
                        return "card_firstused";

                    case 285:
                        return "card_lastused";

                    case 286:
                        return "lastriskpurchase_washighamount";

                    case 287:
                        return "TotalRiskAmountSincePayrisk";

                    case 288:
                        return "TotalNonRiskAmountSincePayrisk";

                    case 289:
                        return "MoneyBookersID";

                    case 290:
                        return "PayPalID";

                    case 291:
                        return "CustomerLinkLastUsed";

                    case 292:
                        return "ClusterItemPayPal";

                    case 293:
                        return "ClusterLinkPayPal";

                    case 294:
                        return "ClusterItemMBK";

                    case 295:
                        return "ClusterLinkMBK";

                    case 296:
                        return "ClusterClusterPayPal";

                    case 297:
                        return "ClusterClusterMBK";

                    case 298:
                        return "ClusterClusterEmail";

                    case 299:
                        return "ClusterItemEmail";

                    case 300:
                        return "ClusterLinkEmail";

                    case 301:
                        return "Password";

                    case 302:
                        return "Pincode";

                    case 303:
                        return "MaxAllowedRiskAmount";

                    case 304:
                        return "TotalUniqueBnrsExceeded";

                    case 305:
                        return "TotalUniqueBnrsPerUserVelocity";

                    case 306:
                        return "TotalAllowedUniqueBnrsPerDay";

                    case 307:
                        return "IPcountry_Firsttime";

                    case 308:
                        return "Change_PassMail_Lasttime";

                    case 309:
                        return "IpFailedLoginPromilage";

                    case 310:
                        return "IpAddressInt_GMS";

                    case 311:
                        return "ItemHitListHit";

                    case 312:
                        return "LinkHitListHit";

                    case 313:
                        return "ClusterHitListHit";

                    // 314 has no case, so ToString(314) returns "Unknown Attribute: 314". The ids
                    // 311 to 313 just above are listed by one group only,
                    // Attributes.SpCall_IsClickToCallAllowed.
                    case 315:
                        return "EndCause";

                    case 316:
                        return "ChargeType";

                    case 317:
                        return "ShortCodeAutoLoginFailedDay";

                    case 318:
                        return "ShortCodeAutoLoginFailedHour";

                    case 319:
                        return "ShortCodeAutoLoginSuccessHour";

                    case 320:
                        return "MaxAllowedNonRiskAmount";

                    case 321:
                        return "BnrFraudBlock";

                    case 322:
                        return "AnrFraudBlock";

                    case 323:
                        return "AnrFraudHit";

                    case 324:
                        return "IsDemo";

                    // 325 has no case. 324 above is shared by both call-permission groups. 326 and
                    // 327 here are named in AllAttributes and in this switch but listed by no
                    // group class.
                    case 326:
                        return "SetPaymentRuleHitVelocity";

                    case 327:
                        return "PaymentVelocityRuleHit";

                    case 328:
                        return "PaymentMethod";

                    case 329:
                        return "PaymentMethodType";

                    case 330:
                        return "CreditAmount";

                    case 331:
                        return "ExternalRef";

                    case 332:
                        return "GmsFastCbs";

                    case 333:
                        return "UBSaccountinfo_usedbefore";

                    case 334:
                        return "RiskPaymentVelocityCustomerDayCountRejected";

                    case 335:
                        return "RawData";

                    case 336:
                        return "NrOfCashuPayments";

                    // 337 has no case. 338, next, is listed in Payment_MayDoIDeal,
                    // Payment_MayDoMediumRisk, Payment_MayDoMoneyTransfer,
                    // Payment_MayDoPaySafeCard, Payment_MayDoUkash and
                    // Payment_MayDoUkash_NewReseller. Changing its value means editing all six of
                    // those groups as well as this case and AllAttributes.
                    case 338:
                        return "ResellerCreation";

                    case 339:
                        return "FirstPurchaseNG";

                    case 340:
                        return "LastRiskPurchaseNG";

                    case 341:
                        return "TotalAmountEverNG";

                    case 342:
                        return "TotalNonRiskAmountEverNG";

                    case 343:
                        return "TotalNonRiskAmountSincePayriskNG";

                    case 344:
                        return "TotalPurchasesCountNG";

                    case 345:
                        return "TotalRiskAmountEverNG";

                    case 346:
                        return "TotalRiskAmountSincePayriskNG";

                    case 347:
                        return "MinDigits3ASide";

                    case 348:
                        return "MinDigits4ASide";

                    case 349:
                        return "InvalidASide";

                    // 350 to 352 have no case. The run from 353 to 358 repeats the names of 183 to
                    // 188 with an NG suffix, in the same order. Payment_IsRiskNonRiskRatioExceeded
                    // is the one group that lists both runs, so the two sets of six can be read
                    // side by side there.
                    case 353:
                        return "TotalExclNonRiskAmount_LastWeekNG";

                    case 354:
                        return "TotalExclRiskAmount_LastWeekNG";

                    case 355:
                        return "TotalExclAmount_LastWeekNG";

                    case 356:
                        return "TotalExclNonRiskAmount_Last30DaysNG";

                    case 357:
                        return "TotalExclRiskAmount_Last30DaysNG";

                    case 358:
                        return "TotalExclAmount_Last30DaysNG";

                    case 359:
                        return "MinDigits3BSide";

                    case 360:
                        return "MinDigits4BSide";

                    case 361:
                        return "InvalidBSide";

                    case 362:
                        return "TotalExclRiskAmount_20120520NG";

                    case 363:
                        return "TotalExclNonRiskAmount_20120520NG";

                    case 364:
                        return "TotalExclAmount_20120520NG";

                    case 365:
                        return "TotalExclNonRiskAmount_EverNG";

                    case 366:
                        return "TotalExclRiskAmount_EverNG";

                    case 367:
                        return "TotalExclAmount_EverNG";

                    case 368:
                        return "TotalExclNonRiskAmount_SincePayRiskNg";

                    case 369:
                        return "TotalExclRiskAmount_SincePayRiskNg";

                    case 370:
                        return "TotalExclAmount_SincePayRiskNg";

                    case 371:
                        return "TotalExclRiskAmount_LastDayNG";

                    case 372:
                        return "TotalExclNonRiskAmount_LastDayNG";

                    case 373:
                        return "TotalExclAmount_LastDayNG";

                    case 374:
                        return "UBSaccountinfo_usedbeforeTemp";

                    case 375:
                        return "PaymentCountry";

                    case 376:
                        return "IpCountry";

                    case 377:
                        return "VerifyCountry";

                    // 378 and 379 have no case. From 380 on, several names start in lower case or
                    // mix cases. The returned text keeps that spelling exactly, so any comparison
                    // against these results has to respect case.
                    case 380:
                        return "cbprom";

                    case 381:
                        return "CaptchaRequired";

                    case 382:
                        return "CaptchaUsed";

                    case 383:
                        return "LastVerifiedCliCountry";

                    // 384 has no case, and ToString(384) returns the unknown text. 383 just above
                    // is listed by several groups, among them Payment_DetermineVATCountry,
                    // Payment_MayDoCreditCard and SpCall_IsCallAllowed.
                    case 385:
                        return "cbpromV2";

                    case 386:
                        return "CleanCCbin";

                    case 387:
                        return "FreeTrialBNRsLimitExceeded";

                    case 388:
                        return "FreeTrialBNRVelocity";

                    case 389:
                        return "CreditcardPaymentRiskExpireTime";

                    case 390:
                        return "RawDataShort";

                    case 391:
                        return "rawdatashort_isfraud";

                    case 392:
                        return "UserHash";

                    case 393:
                        return "TrendWatcherVelocity";

                    case 394:
                        return "BadCCbin";

                    case 395:
                        return "AccountIdNG";

                    case 396:
                        return "SubAccountIdNG";

                    case 397:
                        return "AccountNG_FirstUsed";

                    case 398:
                        return "AccountNG_LastUsed";

                    case 399:
                        return "AccountTypeNG";

                    case 400:
                        return "AccountNG_HasCustomerLink";

                    case 401:
                        return "AccountsNGByCustomer";

                    case 402:
                        return "CustomersByAccountNG";

                    case 403:
                        return "unique_cardsNG";

                    case 404:
                        return "unique_countriesNG";

                    case 405:
                        return "unique_ccbinNG";

                    case 406:
                        return "CreditCardPaymentRiskExpireTimeNG";

                    case 407:
                        return "CcBinNG";

                    case 408:
                        return "IsoCountryCodeCCbinNG";

                    case 409:
                        return "TrendWatcher_UserProfile";

                    case 410:
                        return "cbpromV3";

                    case 411:
                        return "TrendWatcher_ABC_cbprom";

                    case 412:
                        return "TrendWatcher_ABx_cbprom";

                    case 413:
                        return "TrendWatcher_xBC_cbprom";

                    case 414:
                        return "TrendWatcher_AxC_cbprom";

                    case 415:
                        return "TrendWatcher_combo_ABC";

                    case 416:
                        return "TrendWatcher_combo_ABx";

                    case 417:
                        return "TrendWatcher_combo_xBC";

                    case 418:
                        return "TrendWatcher_combo_AxC";

                    case 419:
                        return "LastSuccessfullCCBin";

                    case 420:
                        return "Destination_isocode";

                    case 421:
                        return "LastSuccessfullCCBin_Country";

                    case 422:
                        return "TrendWatcher_call_combo_CD";

                    case 423:
                        return "MayDoRisk_ccard";

                    case 424:
                        return "CallTypeId";

                    case 425:
                        return "ASN";

                    case 426:
                        return "TrendWatcher_UserProfileNG";

                    case 427:
                        return "RiskPaymentVelocityCustomerHourCountSuccess";

                    case 428:
                        return "RiskPaymentVelocityCustomerHourAmountSuccess";

                    // 429 has no case, and neither has 431 two cases below. 430, between them,
                    // appears only in AllAttributes and here; no group class lists it.
                    case 430:
                        return "LastPurchaseNG";

                    // 432 and 433, which start here, are listed only by
                    // Attributes.ConnectionServer_VtpForce. A change to either touches that class,
                    // AllAttributes and these two cases, and nothing else in this file.
                    case 432:
                        return "ForceVtp_Signaling";

                    case 433:
                        return "ForceVtp_Audio";

                    case 434:
                        return "LastSuccessfulIpCountry";

                    // 435 has no case, so ToString(435) returns the unknown text. The ids from 436
                    // to 438 after it appear in no group class.
                    case 436:
                        return "TrendWatcher_MultiCombo";

                    case 437:
                        return "TrendWatcherVelocity_ip";

                    case 438:
                        return "TrendWatcher_BadIP";

                    case 439:
                        return "IpBlockedInEdgeRouterTable";

                    case 440:
                        return "PasswordReservedWord";

                    case 441:
                        return "ResellerType";

                    case 442:
                        return "TrendWatcher_BadASN";

                    case 443:
                        return "MacAddress";

                    case 444:
                        return "CdrProduct";

                    case 445:
                        return "IpCountryBlock";

                    case 446:
                        return "IpMacBlock";

                    case 447:
                        return "RegistrationVelocityIp14Days";

                    case 448:
                        return "RegistrationVelocityIpMac14Days";

                    case 449:
                        return "MaxAllowedMediumRiskAmount";

                    case 450:
                        return "ResellerUsername";

                    case 451:
                        return "ResellerSelderoProduct";

                    case 452:
                        return "ResellerSelderoCustomerNr";

                    case 453:
                        return "USAccountCreation";

                    case 454:
                        return "NrOfFreePSTNOutCallsPerUser";

                    case 455:
                        return "FreeCallLimitExceeded";

                    case 456:
                        return "NrOfFreeNonPSTNOutCallsPerUser";

                    case 457:
                        return "SocialMediaAccount";

                    case 458:
                        return "UserHittedPayDisallowRules";

                    case 459:
                        return "NawIsoCountry";

                    case 460:
                        return "FritzboxUser";

                    case 461:
                        return "USAccountStatus";

                    case 462:
                        return "wxxcustomernr_dbs";

                    case 463:
                        return "RiskPaymentVelocityAccountHourCountSuccess";

                    case 464:
                        return "RiskPaymentVelocityAccountHourAmountSuccess";

                    case 465:
                        return "RiskPaymentVelocityAccountDayCountRejected";

                    case 466:
                        return "cbpromV4call";

                    case 467:
                        return "ClientOutputDevice";

                    case 468:
                        return "ClientOutputDeviceID";

                    case 469:
                        return "CustomerAgeID";

                    case 470:
                        return "AccountVisible";

                    case 471:
                        return "StatusLastPPPayment";

                    case 472:
                        return "TrendWatcherVelocity_paycountry";

                    // 473 to 476 have no case, four ids in a row. Of the ids from 477 to 483 that
                    // continue the list, 478 to 480, 482 and 483 are listed only in
                    // Payment_MayDoUkash. 477 and 481 are in no group.
                    case 477:
                        return "TrendWatcher_DiffABC";

                    case 478:
                        return "UkashAccountUniqueAmounts";

                    case 479:
                        return "UkashAccountUniqueCountries";

                    case 480:
                        return "UkashAccountUniqueCurrencies";

                    case 481:
                        return "TrendWatcher_Ukash";

                    case 482:
                        return "VoucherNumber";

                    case 483:
                        return "VoucherUkashCode";

                    case 484:
                        return "CustomerIdentityValid";

                    case 485:
                        return "CustomerIdentityExpiryUTC";

                    case 486:
                        return "NotificationEventType";

                    case 487:
                        return "Contract";

                    case 488:
                        return "PaymentAmountPSP";

                    case 489:
                        return "PaymentCurrencyPSP";

                    case 490:
                        return "ContractId";

                    case 491:
                        return "BrowserId";

                    case 492:
                        return "LocalStorageId";

                    // 493 and 494 have no case, between 492 and 495. 492 is shared widely, by
                    // payment, login, transfer and velocity groups. 495 appears only in the two
                    // air-time groups and in Payment_MayDoRisk.
                    case 495:
                        return "LocalStorageID_IsBad";

                    case 496:
                        return "Trendwatcher_UserProfile_Exists";

                    case 497:
                        return "Trendwatcher_UserProfile_KnownCalltype";

                    case 498:
                        return "Trendwatcher_UserProfile_KnownCountry";

                    case 499:
                        return "TrendWatcher_Userprofile_IgnoreChecking";

                    case 500:
                        return "Platform";

                    case 501:
                        return "Destination_Number";

                    case 502:
                        return "Source_Number";

                    case 503:
                        return "UserHasChargedSessions";

                    case 504:
                        return "prs_prefix";

                    case 505:
                        return "LocalStorageID_IsHacker";

                    case 506:
                        return "UsedUkashCountry";

                    case 507:
                        return "UkashRejectedVelocityCustomerDayCount";

                    case 508:
                        return "SetVelocity";

                    case 509:
                        return "NawIsoCountryIsEU";

                    case 510:
                        return "PaymentMethodRiskType";

                    case 511:
                        return "TrendWatcher_ABCVelocityHit";

                    case 512:
                        return "VatIsoCountry";

                    case 513:
                        return "IsAirtimeBNRBlacklisted";

                    case 514:
                        return "Logging";

                    case 515:
                        return "ChangeCountry";

                    case 516:
                        return "Blacklist";

                    case 517:
                        return "NawIsoCountryLastChange";

                    case 518:
                        return "UsedUkashHighRiskLast60Days";

                    case 519:
                        return "CrystalBallFraudPredicted";

                    case 520:
                        return "RecurringType";

                    case 521:
                        return "UserIsoCountry";

                    case 522:
                        return "VerificationType";

                    case 523:
                        return "LastVerificationType";

                    // 524 to 528 have no case: five ids in a row, the widest gap in the switch.
                    // 529 and 530 are listed only by Attributes.Vnp_OutboundCarrier.
                    case 529:
                        return "Ddi";

                    case 530:
                        return "DPC";

                    case 531:
                        return "DidRiskLast180DaysMBC";

                    case 532:
                        return "DidRiskLast180Days";

                    case 533:
                        return "EmailDomain";

                    case 534:
                        return "EmailDomainId";

                    case 535:
                        return "EmailVerified";

                    case 536:
                        return "MayDoRiskOverruled";

                    case 537:
                        return "Wholesale_palastinians";

                    case 538:
                        return "UserCreationPlatform";

                    case 539:
                        return "UserCreationIpAddress";

                    case 540:
                        return "UserCreationIpAddressInt";

                    case 541:
                        return "fms_cbprom_part1";

                    case 542:
                        return "fms_cbprom_part2";

                    // 543 has no case. The ids 541, 542, 544, 546, 547 and 550 around it are
                    // listed together by several payment groups. A loop from 541 to 550 would hit
                    // this gap and return the unknown text for 543.
                    case 544:
                        return "DidRiskLast180DaysFMS";

                    case 545:
                        return "TwoFactorAuthenticationRequired";

                    case 546:
                        return "fms_cbprom_part1_weight";

                    case 547:
                        return "fms_cbprom_part2_weight";

                    case 548:
                        return "PaymentId";

                    case 549:
                        return "AccountBlacklisted";

                    case 550:
                        return "fms_cbprom_calc";

                    case 551:
                        return "VoiceFile";

                    case 552:
                        return "lastriskpurchase_washighamount_NG";

                    case 553:
                        return "SkrillCustomerId";

                    case 554:
                        return "ClusterItemSkrill";

                    case 555:
                        return "ClusterLinkSkrill";

                    case 556:
                        return "ClusterClusterSkrill";

                    case 557:
                        return "LastSuccessPaymentMethod";

                    case 558:
                        return "LastSuccessAccountType";

                    case 559:
                        return "TwoFactorAuthenticationPhonenrCapable";

                    case 560:
                        return "PasswordInResetAccount";

                    case 561:
                        return "PasswordResetAccount";

                    case 562:
                        return "AccountExpireTime";

                    case 563:
                        return "PspAccountIsoCountry";

                    case 564:
                        return "SubAccountId";

                    case 565:
                        return "Account_FirstUsed";

                    case 566:
                        return "Account_LastUsed";

                    case 567:
                        return "Account_HasCustomerLink";

                    case 568:
                        return "Trendwatcher_userProfile_maylogin";

                    case 569:
                        return "Trendwatcher_userProfile_exists_maylogin";

                    case 570:
                        return "LastPurchaseUTC";

                    case 571:
                        return "LastRiskPurchaseUTC";

                    case 572:
                        return "TotalAmount_Ever";

                    case 573:
                        return "TotalRiskAmount_Ever";

                    case 574:
                        return "TotalNonRiskAmount_Ever";

                    case 575:
                        return "TotalAmount_SincePayRisk";

                    case 576:
                        return "TotalRiskAmount_SincePayRisk";

                    case 577:
                        return "TotalNonRiskAmount_SincePayRisk";

                    case 578:
                        return "TotalAmount_SinceRiskNonRiskRatio";

                    case 579:
                        return "TotalRiskAmount_SinceRiskNonRiskRatio";

                    case 580:
                        return "TotalNonRiskAmount_SinceRiskNonRiskRatio";

                    case 581:
                        return "RiskNonRiskRatio";

                    case 582:
                        return "RiskNonRiskRatio_SinceRiskNonRiskRatio";

                    case 583:
                        return "RiskNonRiskRatio_SincePayRisk";

                    case 584:
                        return "RiskNonRisk_RiskRatio_SinceRiskNonRiskRatio";

                    case 585:
                        return "RiskNonRisk_RiskRatio_SincePayRisk";

                    case 586:
                        return "AirTimeDestInUP";

                    case 587:
                        return "AirTimeUserHasValidUP";

                    case 588:
                        return "FMS_BadIP";

                    case 589:
                        return "FMS_BadASN";

                    case 590:
                        return "FMS_Clean_CCBin";

                    case 591:
                        return "FMS_Velocity_CCCountry";

                    case 592:
                        return "FMS_Velocity_ABC_Inactive";

                    case 593:
                        return "FMS_Velocity_CCIP_Hit";

                    case 594:
                        return "FMS_Velocity_ABC_CC_IP";

                    case 595:
                        return "FMS_combo_ABC_cbprom";

                    case 596:
                        return "FMS_combo_ABx_cbprom";

                    case 597:
                        return "FMS_combo_AxC_cbprom";

                    case 598:
                        return "FMS_combo_xBC_cbprom";

                    case 599:
                        return "FMS_Velocity_CC_IP";

                    case 600:
                        return "FMS_Has_Payment_UserProfile";

                    case 601:
                        return "FMS_Velocity_ABC_Today";

                    case 602:
                        return "FMS_ABC_Diff_cbprom";

                    case 603:
                        return "FMS_Ukash_cbprom";

                    case 604:
                        return "LocalStorageId_Profile_Exist";

                    case 605:
                        return "Blocked_SMSVerify_Prefix";

                    case 606:
                        return "Blocked_PRS_Prefix";

                    case 607:
                        return "Invalid_PRS_Prefix";

                    case 608:
                        return "fms_cbprom_calc_previous_accountpayment";

                    case 609:
                        return "Blocked_Verify_Prefix";

                    case 610:
                        return "Blocked_BNR_Fraud_Prefix";

                    case 611:
                        return "Cluster_Hitlist_CLI_String";

                    case 612:
                        return "Cluster_Hitlist_CLI_Item";

                    case 613:
                        return "Cluster_Hitlist_CLI_Link";

                    case 614:
                        return "Cluster_Hitlist_CLI_Cluster";

                    case 615:
                        return "Verification_Velocity_CLIString_Long";

                    case 616:
                        return "Verification_Velocity_CLIString_Short";

                    case 617:
                        return "VerificationVelocityAttemptCLILongDay";

                    case 618:
                        return "VerificationVelocityAttemptCLIShortDay";

                    case 619:
                        return "VerificationVelocityAttemptUserNameDay";

                    case 620:
                        return "VerificationVelocitySuccessCLILongDay";

                    case 621:
                        return "VerificationVelocitySuccessCLILongMonth";

                    case 622:
                        return "VerificationVelocitySuccessCLIShortDay";

                    case 623:
                        return "VerificationVelocitySuccessCLIShortMonth";

                    case 624:
                        return "VerificationVelocitySuccessUserNameDay";

                    case 625:
                        return "VerificationVelocitySuccessUserNameMonth";

                    case 626:
                        return "VerificationVelocityCodeAttemptCLIDay";

                    case 627:
                        return "VerificationVelocityCodeAttemptCLIMonth";

                    case 628:
                        return "VerificationVelocityCodeAttemptUserNameDay";

                    case 629:
                        return "VerificationVelocityCodeAttemptUserNameMonth";

                    case 630:
                        return "VerificationCodeValid";

                    case 631:
                        return "VerificationCode";

                    // 632 and 633 have no case. The ids from 634 to 641 here are listed only by
                    // the two air-time groups, which hold identical copies of them.
                    case 634:
                        return "AirtimeVelocityDestination5MinCount";

                    case 635:
                        return "AirtimeVelocityDestination5MinSum";

                    case 636:
                        return "AirtimeVelocityDestinationDayCount";

                    case 637:
                        return "AirtimeVelocityDestinationDaySum";

                    case 638:
                        return "AirtimeVelocityCustomerNr5MinCount";

                    case 639:
                        return "AirtimeVelocityCustomerNr5MinSum";

                    case 640:
                        return "AirtimeVelocityCustomerNrDayCount";

                    case 641:
                        return "AirtimeVelocityCustomerNrDaySum";

                    case 642:
                        return "SmsCarrier";

                    case 643:
                        return "VerificationCreationTimeStamp";

                    case 644:
                        return "SkipVelocities";

                    case 645:
                        return "fms_cbprom_vfs";

                    case 646:
                        return "fms_cbprom_vfs_weight";

                    // 647 has no case. 648 is listed only in Payment_IsPaymentAllowed, and the ids
                    // from 649 to 664 after it only in Payment_MayDoPaySafeCard.
                    case 648:
                        return "FMS_UserHitFMSRules";

                    case 649:
                        return "PaySafeCardUniqueVoucherAmount";

                    case 650:
                        return "PaySafeCardUniqueVoucherCurrencies";

                    case 651:
                        return "PaySafeCardUniqueVoucherCountries";

                    case 652:
                        return "PaySafeCardVelocityCustomerDayCount";

                    case 653:
                        return "PaySafeCardVelocityCustomerDayAmount";

                    case 654:
                        return "PaySafeCardVelocityCustomerWeekCount";

                    case 655:
                        return "PaySafeCardVelocityCustomerWeekAmount";

                    case 656:
                        return "PaySafeCardVelocityCustomerMonthCount";

                    case 657:
                        return "PaySafeCardVelocityCustomerMonthAmount";

                    case 658:
                        return "VoucherCountriesCount";

                    case 659:
                        return "VoucherCurrenciesCount";

                    case 660:
                        return "VoucherAmountsCount";

                    case 661:
                        return "VoucherCount";

                    case 662:
                        return "PaySafeCardRejectedVelocityCustomerDayCount";

                    case 663:
                        return "AccountPSCBlacklisted";

                    case 664:
                        return "FMS_PSC_cbprom";

                    case 665:
                        return "FirstSuccessPaySafeCardPayment";

                    case 666:
                        return "RiskPaymentVelocityLSUIDHourAmountSuccess";

                    case 667:
                        return "RiskPaymentVelocityLSUIDHourCountSuccess";

                    case 668:
                        return "RiskPaymentVelocityLSUIDDayAmountSuccess";

                    case 669:
                        return "RiskPaymentVelocityLSUIDDayCountSuccess";

                    case 670:
                        return "RiskPaymentVelocityLSUIDWeekAmountSuccess";

                    case 671:
                        return "RiskPaymentVelocityLSUIDWeekCountSuccess";

                    case 672:
                        return "RiskPaymentVelocityLSUIDMonthAmountSuccess";

                    case 673:
                        return "RiskPaymentVelocityLSUIDMonthCountSuccess";

                    case 674:
                        return "RiskPaymentVelocityLSUIDDayCountFailed";

                    case 675:
                        return "RiskPaymentVelocityLSUIDDayAmountFailed";

                    case 676:
                        return "RiskPaymentVelocityLSUIDWeekCountFailed";

                    case 677:
                        return "RiskPaymentVelocityLSUIDWeekAmountFailed";

                    case 678:
                        return "RiskPaymentVelocityLSUIDMonthCountFailed";

                    case 679:
                        return "RiskPaymentVelocityLSUIDMonthAmountFailed";

                    case 680:
                        return "RiskPaymentVelocityLSUIDDayCountRejected";

                    case 681:
                        return "VelocityAnonymousAccountLSUIDDaySuccess";

                    case 682:
                        return "VelocityAnonymousAccountLSUIDWeekSuccess";

                    case 683:
                        return "VelocityAnonymousAccountLSUIDMonthSuccess";

                    case 684:
                        return "VelocityAnonymousAccountLSUIDDayAmountSuccess";

                    case 685:
                        return "VelocityAnonymousAccountLSUIDWeekAmountSuccess";

                    case 686:
                        return "VelocityAnonymousAccountLSUIDMonthAmountSuccess";

                    case 687:
                        return "VelocityAnonymousAccountLSUIDDayCountSuccess";

                    case 688:
                        return "VelocityAnonymousAccountLSUIDWeekCountSuccess";

                    case 689:
                        return "VelocityAnonymousAccountLSUIDMonthCountSuccess";

                    case 690:
                        return "LastSuccessCCIsoCountry";

                    case 691:
                        return "LastSuccessCCCountryUTC";

                    case 692:
                        return "Airtime_FMS_cbprom";

                    case 693:
                        return "LastPaymentAttemptWasRisk";

                    case 694:
                        return "LastPaymentRejectedWithoutVelocity";

                    case 695:
                        return "AirTimeDayIPRiskPaymentVelocity";

                    case 696:
                        return "TotalTopUp_RiskPayment_DayIPVelocity";

                    case 697:
                        return "UseDefaultCharge";

                    case 698:
                        return "Airtime_TodayTrx";

                    case 699:
                        return "Airtime_MaxTrxAllowed";

                    case 700:
                        return "ForcedChargeType";

                    case 701:
                        return "VerificationCodeMobileValid";

                    case 702:
                        return "VerificationCreationMobileTimeStamp";

                    case 703:
                        return "SmsCarrierMobile";

                    case 704:
                        return "VerificationTypeMobile";

                    case 705:
                        return "fms_hash_part1";

                    case 706:
                        return "fms_hash_part2";

                    case 707:
                        return "kees";

                    case 708:
                        return "TestAttributeToTestCrashAtPhact";

                    case 709:
                        return "testcrash";

                    case 710:
                        return "DisableRisk";

                    case 711:
                        return "MCoinzVelocityCustomerDayAmountSuccess";

                    case 712:
                        return "MCoinzVelocityCustomerDayCountSuccess";

                    case 713:
                        return "MCoinzVelocityCustomerWeekAmountSuccess";

                    case 714:
                        return "MCoinzVelocityCustomerWeekCountSuccess";

                    case 715:
                        return "MCoinzVelocityCustomerMonthAmountSuccess";

                    case 716:
                        return "MCoinzVelocityCustomerMonthCountSuccess";

                    // 717 to 720 have no case, four in a row. The ids from 721 to 723 here appear
                    // in AllAttributes but in no group class.
                    case 721:
                        return "Clust_Hitlist_SelderoNr_Cluster";

                    case 722:
                        return "Clust_Hitlist_SelderoNr_Item";

                    case 723:
                        return "Clust_Hitlist_SelderoNr_Link";

                    case 724:
                        return "LastSuccessTrustlyPayment";

                    case 725:
                        return "FriendClusterCluster";

                    case 726:
                        return "FriendClusterItem";

                    case 727:
                        return "FriendClusterLink";

                    case 728:
                        return "FriendSelderoCustomerNr";

                    case 729:
                        return "FriendSelderoProductNr";

                    case 730:
                        return "FriendResellerType";

                    case 731:
                        return "CrossLabelAllowed";

                    case 732:
                        return "TransferMinAmount";

                    case 733:
                        return "TransferMaxAmount";

                    case 734:
                        return "LastSuccessPaySafeCardPayment";

                    case 735:
                        return "VoucherNumberInt";

                    case 736:
                        return "VoucherStatus";

                    case 737:
                        return "VoucherQuantity";

                    case 738:
                        return "ReceiveCrossLabelAllowed";

                    // 739 is the highest case and equals the upper bound in the range test above,
                    // and AllAttributes also ends at 739. A new id past it needs both a case here
                    // and a raised bound, or it keeps returning the unknown text.
                    case 739:
                        return "FMS_Velocity_ABC_Today2";

                    // Unlisted ids inside 0 to 739 arrive here. The break leaves the switch, so
                    // they share the fallback return below with out-of-range ids, and every Int64
                    // input ends in a return.
                    default:
                        break;
                }

                // This text is the only sign that an id is unknown, because the method has no
                // other way to report failure; a caller that needs to tell the two apart has to
                // match the "Unknown Attribute: " prefix. String.Format uses the current culture,
                // so the sign of a negative id follows that culture's number format, while an id
                // in a gap prints plainly, as in "Unknown Attribute: 525".
                return String.Format("Unknown Attribute: {0}", AttribId);
            }

            /// <summary>
            /// Three ids: 37, 318 and 319. Three ids carry the ShortCodeAutoLogin prefix (317, 318
            /// and 319), and 317 is in no group here, so only the pair whose names end in Hour is
            /// exposed. This group uses id 37, not 102. The two are separate ids with separate
            /// names, and a constant taken from another group's IpAddressInt cannot stand in for
            /// IpAddress here.
            /// </summary>
            public static class AutoLoginServer_ShortCodeCheckAllowed
            {
                public const Int64 IpAddress = 37;
                public const Int64 ShortCodeAutoLoginFailedHour = 318;
                public const Int64 ShortCodeAutoLoginSuccessHour = 319;
            }
            /// <summary>
            /// Lists only id 9, under the same name AllAttributes uses. RuleSet's member of the
            /// same name holds the text for this set, and that text is not the class name. Build
            /// the key from the RuleSet constant, not from nameof on this class. Its single id is
            /// also in the three-id group Test.
            /// </summary>
            public static class BobTest
            {
                public const Int64 SelderoProduct = 9;
            }
            /// <summary>
            /// Five ids: 0, 102, 425, 432 and 433. The last two appear in no other group, so
            /// changing either touches only this class, AllAttributes and the switch. 0, 102 and
            /// 425 are shared with many call and payment groups; SpCall_IsCallAllowed, for one,
            /// lists all three.
            /// </summary>
            public static class ConnectionServer_VtpForce
            {
                public const Int64 IpIsoCountryCode = 0;
                public const Int64 IpAddressInt = 102;
                public const Int64 ASN = 425;
                public const Int64 ForceVtp_Signaling = 432;
                public const Int64 ForceVtp_Audio = 433;
            }
            /// <summary>
            /// Ten ids: the run from 17 to 24, then 82 and 83. Ids 17 to 24 and 82 appear in no
            /// other group, while 83 is one of the most widely listed ids. Unlike most payment
            /// groups, this class has no constant for id 8 or id 9.
            /// </summary>
            public static class PaymentService_RedRules
            {
                public const Int64 PaymentAccountAmount30DaysSum = 17;
                public const Int64 PaymentAccountAmount30DaysCount = 18;
                public const Int64 PaymentEmailAmount30DaysSum = 19;
                public const Int64 PaymentEmailAmount30DaysCount = 20;
                public const Int64 PaymentAccountAmountDaySum = 21;
                public const Int64 PaymentAccountAmountDayCount = 22;
                public const Int64 PaymentEmailAmountDaySum = 23;
                public const Int64 PaymentEmailAmountDayCount = 24;
                public const Int64 Recurring = 82;
                public const Int64 IsWholesale = 83;
            }
            /// <summary>
            /// Thirteen ids. 512, 514, 515 and 517 appear only here. Every other id in this group
            /// (0, 8, 9, 83, 102, 116, 383, 459 and 509) is also listed in
            /// Verification_IsVerificationValid, so the two groups differ here only by those four.
            /// </summary>
            public static class Payment_DetermineVATCountry
            {
                public const Int64 IpIsoCountryCode = 0;
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 IsWholesale = 83;
                public const Int64 IpAddressInt = 102;
                public const Int64 LastVerifiedCli = 116;
                public const Int64 LastVerifiedCliCountry = 383;
                public const Int64 NawIsoCountry = 459;
                public const Int64 NawIsoCountryIsEU = 509;
                public const Int64 VatIsoCountry = 512;
                public const Int64 Logging = 514;
                public const Int64 ChangeCountry = 515;
                public const Int64 NawIsoCountryLastChange = 517;
            }
            /// <summary>
            /// Seven ids: 8, 9, 125, 233 and the run from 565 to 567. All seven also appear in
            /// Payment_MayDoCreditCard, Payment_MayDoPayPal_Confirm and Payment_MayDoSkrill. It
            /// shares 8, 9, 125, 233 and 567 with Payment_IsAccountValid; 565 and 566 are what it
            /// adds to that shared core.
            /// </summary>
            public static class Payment_IsAccountUsedBefore
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 AccountType = 125;
                public const Int64 AccountId = 233;
                public const Int64 Account_FirstUsed = 565;
                public const Int64 Account_LastUsed = 566;
                public const Int64 Account_HasCustomerLink = 567;
            }
            /// <summary>
            /// Nine ids. Four of them pair up by name: 234 with 251, and 242 with 252, where one
            /// name of each pair ends in Limit and the other in Count. Every id here also appears
            /// in Payment_MayDoCreditCard, Payment_MayDoPayPal_Confirm and Payment_MayDoSkrill.
            /// Payment_MayDoMoneybookers_Confirm lists the four Limit and Count ids, but it has 243
            /// where this group has 567.
            /// </summary>
            public static class Payment_IsAccountValid
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 AccountType = 125;
                public const Int64 AccountId = 233;
                public const Int64 AccountsPerCustomerLimit = 234;
                public const Int64 CustomersPerAccountLimit = 242;
                public const Int64 AccountsPerCustomerCount = 251;
                public const Int64 CustomersPerAccountCount = 252;
                public const Int64 Account_HasCustomerLink = 567;
            }
            /// <summary>
            /// Thirty-four ids. Only this group lists 117, 118, 119, 228, 284 and 285.
            /// Payment_MayDoCreditCard lists 403 to 405 instead, whose names repeat those of 117 to
            /// 119 in lower case with an NG suffix, and it has 226 and 227 without 228. Every id of
            /// UserPointsCalculation is also here, so a value read from either class under a shared
            /// name is the same number.
            /// </summary>
            public static class Payment_IsCCAllowed
            {
                public const Int64 IpIsoCountryCode = 0;
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 ClusterItem = 34;
                public const Int64 ClusterCluster = 35;
                public const Int64 ClusterLink = 36;
                public const Int64 Balance = 40;
                public const Int64 Rating = 42;
                public const Int64 PaymentRiskExpireTime = 62;
                public const Int64 IsWholesale = 83;
                public const Int64 SelderoRingPoints = 89;
                public const Int64 IsoCountryCodeCCbin = 99;
                public const Int64 CcBin = 101;
                public const Int64 IpAddressInt = 102;
                public const Int64 VerifiedCli = 103;
                public const Int64 CardHolder = 105;
                public const Int64 Cardnumber = 106;
                public const Int64 CcIsOwnedByUser = 107;
                public const Int64 GMS_Blocks_CLIV2 = 108;
                public const Int64 GMS_Blocks_IPV2 = 109;
                public const Int64 WhiteListed = 111;
                public const Int64 SelderoPlusPoints = 114;
                public const Int64 SelderoMinPoints = 115;
                public const Int64 UniqueCards = 117;
                public const Int64 UniqueCountries = 118;
                public const Int64 UniqueCCBin = 119;
                public const Int64 IsReseller = 120;
                public const Int64 NewExclPayAmount = 175;
                public const Int64 ClusterItemCC = 226;
                public const Int64 ClusterLinkCC = 227;
                public const Int64 ClusterClusterCC = 228;
                public const Int64 card_firstused = 284;
                public const Int64 card_lastused = 285;
                public const Int64 lastriskpurchase_washighamount = 286;
            }
            /// <summary>
            /// Ten ids. Payment_IsCustomerIdentityValid holds these ten plus 486.
            /// Payment_IsPaymentSuspicious holds these without 484 and 485 and adds 453. 484 and
            /// 485 appear only in the two identity groups, while 488, 489 and 490 appear in all
            /// three.
            /// </summary>
            public static class Payment_IsCustomerIdentityNeeded
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 IpAddressInt = 102;
                public const Int64 PaymentMethod = 328;
                public const Int64 CreditAmount = 330;
                public const Int64 CustomerIdentityValid = 484;
                public const Int64 CustomerIdentityExpiryUTC = 485;
                public const Int64 PaymentAmountPSP = 488;
                public const Int64 PaymentCurrencyPSP = 489;
                public const Int64 ContractId = 490;
            }
            /// <summary>
            /// Eleven ids: the ten of Payment_IsCustomerIdentityNeeded plus 486, which appears in
            /// no other group. A change to any shared id has to be made in both identity classes,
            /// since each holds its own copy.
            /// </summary>
            public static class Payment_IsCustomerIdentityValid
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 IpAddressInt = 102;
                public const Int64 PaymentMethod = 328;
                public const Int64 CreditAmount = 330;
                public const Int64 CustomerIdentityValid = 484;
                public const Int64 CustomerIdentityExpiryUTC = 485;
                public const Int64 NotificationEventType = 486;
                public const Int64 PaymentAmountPSP = 488;
                public const Int64 PaymentCurrencyPSP = 489;
                public const Int64 ContractId = 490;
            }
            /// <summary>
            /// Ten ids: 1, 8, 9, 102, 111, 125, 156, 244, 328 and 648. 648 appears only here. This
            /// class and UserServer_ValidateAccountCreation are the two groups that list id 1
            /// without id 0. It shares 125, 156 and 244 with Payment_IsPaymentFraud and with
            /// Payment_MayDoUnsuspiciousPayment.
            /// </summary>
            public static class Payment_IsPaymentAllowed
            {
                public const Int64 IpIsoCountryCodeExtended = 1;
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 IpAddressInt = 102;
                public const Int64 WhiteListed = 111;
                public const Int64 AccountType = 125;
                public const Int64 IncassoAmount = 156;
                public const Int64 ISOCountry = 244;
                public const Int64 PaymentMethod = 328;
                public const Int64 FMS_UserHitFMSRules = 648;
            }
            /// <summary>
            /// Nine ids. Payment_MayDoUnsuspiciousPayment lists every one of them except 391, which
            /// appears only here. That group adds 96, 330, 331, 333 and 335 on top of this shared
            /// set.
            /// </summary>
            public static class Payment_IsPaymentFraud
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 IpAddressInt = 102;
                public const Int64 AccountType = 125;
                public const Int64 SubAccountType = 155;
                public const Int64 IncassoAmount = 156;
                public const Int64 ISOCountry = 244;
                public const Int64 RawDataShort = 390;
                public const Int64 rawdatashort_isfraud = 391;
            }
            /// <summary>
            /// Nine ids, close to the two identity groups: it has their 8, 9, 102, 328, 330 and 488
            /// to 490, drops 484 and 485, and adds 453. RuleSet also has two members with similar
            /// spellings, and neither of them has a group class. This class pairs only with the
            /// RuleSet member spelled exactly like it.
            /// </summary>
            public static class Payment_IsPaymentSuspicious
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 IpAddressInt = 102;
                public const Int64 PaymentMethod = 328;
                public const Int64 CreditAmount = 330;
                public const Int64 USAccountCreation = 453;
                public const Int64 PaymentAmountPSP = 488;
                public const Int64 PaymentCurrencyPSP = 489;
                public const Int64 ContractId = 490;
            }
            /// <summary>
            /// Thirty-two ids. 177, 181 to 188, 269, 270, 353 to 358, 362 to 367 and 369 are listed
            /// by no other group. 183 to 188 and 353 to 358 carry the same six names in the same
            /// order, the second run with an NG suffix, so an offset of 170 links each pair. That
            /// holds only inside these two runs. 15 also appears in SpCall_BnrFraudCheck, and 155
            /// in the fraud and unsuspicious-payment groups.
            /// </summary>
            public static class Payment_IsRiskNonRiskRatioExceeded
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 PaymentRisk = 15;
                public const Int64 PaymentRiskExpireTime = 62;
                public const Int64 IsWholesale = 83;
                public const Int64 AccountType = 125;
                public const Int64 SubAccountType = 155;
                public const Int64 NewExclPayAmount = 175;
                public const Int64 OrderCode = 177;
                public const Int64 TotalExclNonRiskAmountWithoutOrderCode = 181;
                public const Int64 TotalExclRiskAmountWithoutOrderCode = 182;
                public const Int64 TotalExclNonRiskAmount_LastWeek = 183;
                public const Int64 TotalExclRiskAmount_LastWeek = 184;
                public const Int64 TotalExclAmount_LastWeek = 185;
                public const Int64 TotalExclNonRiskAmount_Last30Days = 186;
                public const Int64 TotalExclRiskAmount_Last30Days = 187;
                public const Int64 TotalExclAmount_Last30Days = 188;
                public const Int64 TotalExclRiskAmountWithoutOrderCodeEver = 269;
                public const Int64 TotalExclNonRiskAmountWithoutOrderCodeEver = 270;
                /// <summary>
                /// This run from 353 to 358 mirrors 183 to 188 above name for name. Keep both runs
                /// in the same order if either is edited, since rules that read them side by side
                /// rely on the names, not the positions.
                /// </summary>
                public const Int64 TotalExclNonRiskAmount_LastWeekNG = 353;
                public const Int64 TotalExclRiskAmount_LastWeekNG = 354;
                public const Int64 TotalExclAmount_LastWeekNG = 355;
                public const Int64 TotalExclNonRiskAmount_Last30DaysNG = 356;
                public const Int64 TotalExclRiskAmount_Last30DaysNG = 357;
                public const Int64 TotalExclAmount_Last30DaysNG = 358;
                public const Int64 TotalExclRiskAmount_20120520NG = 362;
                public const Int64 TotalExclNonRiskAmount_20120520NG = 363;
                public const Int64 TotalExclAmount_20120520NG = 364;
                public const Int64 TotalExclNonRiskAmount_EverNG = 365;
                public const Int64 TotalExclRiskAmount_EverNG = 366;
                public const Int64 TotalExclAmount_EverNG = 367;
                public const Int64 TotalExclRiskAmount_SincePayRiskNg = 369;
            }
            /// <summary>
            /// Nine ids. Payment_MayEasyRecharge lists all of them except 120, and it adds 0, 99,
            /// 121, 127, 233, 328 and 564. 112 and 113 appear only in these two recharge groups.
            /// </summary>
            public static class Payment_MayAutoRecharge
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 CcBin = 101;
                public const Int64 IpAddressInt = 102;
                public const Int64 CardHolder = 105;
                public const Int64 Cardnumber = 106;
                public const Int64 CreditCardVisible = 112;
                public const Int64 CreditCardExpireDate = 113;
                public const Int64 IsReseller = 120;
            }
            /// <summary>
            /// Fifty ids, identical to those of Payment_MayDoAirTimeTrx in names, values and order.
            /// Each class is its own copy, so an id change has to be made in both. 502, 513, 586,
            /// 587, 634 to 641, 665, 690, 692, 710, 724 and 734 appear only in these two groups.
            /// </summary>
            public static class Payment_MayDoAirTime
            {
                public const Int64 IpIsoCountryCode = 0;
                public const Int64 destination = 4;
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 Balance = 40;
                public const Int64 PaymentRiskExpireTime = 62;
                public const Int64 IsWholesale = 83;
                public const Int64 SelderoRingPoints = 89;
                public const Int64 IpAddressInt = 102;
                public const Int64 WhiteListed = 111;
                public const Int64 IsReseller = 120;
                public const Int64 AccountType = 125;
                public const Int64 AccountId = 233;
                public const Int64 PaymentMethod = 328;
                public const Int64 CreditAmount = 330;
                public const Int64 Destination_isocode = 420;
                public const Int64 CallTypeId = 424;
                public const Int64 ASN = 425;
                public const Int64 USAccountCreation = 453;
                public const Int64 FritzboxUser = 460;
                public const Int64 CustomerAgeID = 469;
                public const Int64 BrowserId = 491;
                public const Int64 LocalStorageId = 492;
                public const Int64 LocalStorageID_IsBad = 495;
                public const Int64 Trendwatcher_UserProfile_Exists = 496;
                public const Int64 Trendwatcher_UserProfile_KnownCountry = 498;
                public const Int64 TrendWatcher_Userprofile_IgnoreChecking = 499;
                public const Int64 Source_Number = 502;
                public const Int64 UserHasChargedSessions = 503;
                public const Int64 IsAirtimeBNRBlacklisted = 513;
                public const Int64 RecurringType = 520;
                public const Int64 UserIsoCountry = 521;
                public const Int64 SubAccountId = 564;
                public const Int64 LastRiskPurchaseUTC = 571;
                public const Int64 AirTimeDestInUP = 586;
                public const Int64 AirTimeUserHasValidUP = 587;
                /// <summary>
                /// The ids from 634 to 641 form an unbroken run that alternates a count and a sum
                /// name, first for one key and then, from 638, for another. No other group uses any
                /// of them, so they can be renumbered by touching only the two air-time classes,
                /// AllAttributes and the switch.
                /// </summary>
                public const Int64 AirtimeVelocityDestination5MinCount = 634;
                public const Int64 AirtimeVelocityDestination5MinSum = 635;
                public const Int64 AirtimeVelocityDestinationDayCount = 636;
                public const Int64 AirtimeVelocityDestinationDaySum = 637;
                public const Int64 AirtimeVelocityCustomerNr5MinCount = 638;
                public const Int64 AirtimeVelocityCustomerNr5MinSum = 639;
                public const Int64 AirtimeVelocityCustomerNrDayCount = 640;
                public const Int64 AirtimeVelocityCustomerNrDaySum = 641;
                public const Int64 FirstSuccessPaySafeCardPayment = 665;
                public const Int64 LastSuccessCCIsoCountry = 690;
                public const Int64 Airtime_FMS_cbprom = 692;
                public const Int64 DisableRisk = 710;
                public const Int64 LastSuccessTrustlyPayment = 724;
                public const Int64 LastSuccessPaySafeCardPayment = 734;
            }
            /// <summary>
            /// The same fifty ids as Payment_MayDoAirTime. Reading a value through either class
            /// gives the same number, so the two are interchangeable in code. Nothing ties them
            /// together, though: editing one leaves the other unchanged.
            /// </summary>
            public static class Payment_MayDoAirTimeTrx
            {
                public const Int64 IpIsoCountryCode = 0;
                public const Int64 destination = 4;
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 Balance = 40;
                public const Int64 PaymentRiskExpireTime = 62;
                public const Int64 IsWholesale = 83;
                public const Int64 SelderoRingPoints = 89;
                public const Int64 IpAddressInt = 102;
                public const Int64 WhiteListed = 111;
                public const Int64 IsReseller = 120;
                public const Int64 AccountType = 125;
                public const Int64 AccountId = 233;
                public const Int64 PaymentMethod = 328;
                public const Int64 CreditAmount = 330;
                public const Int64 Destination_isocode = 420;
                public const Int64 CallTypeId = 424;
                public const Int64 ASN = 425;
                public const Int64 USAccountCreation = 453;
                public const Int64 FritzboxUser = 460;
                public const Int64 CustomerAgeID = 469;
                public const Int64 BrowserId = 491;
                public const Int64 LocalStorageId = 492;
                public const Int64 LocalStorageID_IsBad = 495;
                public const Int64 Trendwatcher_UserProfile_Exists = 496;
                public const Int64 Trendwatcher_UserProfile_KnownCountry = 498;
                public const Int64 TrendWatcher_Userprofile_IgnoreChecking = 499;
                public const Int64 Source_Number = 502;
                public const Int64 UserHasChargedSessions = 503;
                public const Int64 IsAirtimeBNRBlacklisted = 513;
                public const Int64 RecurringType = 520;
                public const Int64 UserIsoCountry = 521;
                public const Int64 SubAccountId = 564;
                public const Int64 LastRiskPurchaseUTC = 571;
                public const Int64 AirTimeDestInUP = 586;
                public const Int64 AirTimeUserHasValidUP = 587;
                public const Int64 AirtimeVelocityDestination5MinCount = 634;
                public const Int64 AirtimeVelocityDestination5MinSum = 635;
                public const Int64 AirtimeVelocityDestinationDayCount = 636;
                public const Int64 AirtimeVelocityDestinationDaySum = 637;
                public const Int64 AirtimeVelocityCustomerNr5MinCount = 638;
                public const Int64 AirtimeVelocityCustomerNr5MinSum = 639;
                public const Int64 AirtimeVelocityCustomerNrDayCount = 640;
                public const Int64 AirtimeVelocityCustomerNrDaySum = 641;
                public const Int64 FirstSuccessPaySafeCardPayment = 665;
                public const Int64 LastSuccessCCIsoCountry = 690;
                public const Int64 Airtime_FMS_cbprom = 692;
                public const Int64 DisableRisk = 710;
                public const Int64 LastSuccessTrustlyPayment = 724;
                public const Int64 LastSuccessPaySafeCardPayment = 734;
            }
            /// <summary>
            /// Fifteen ids: 8, 9, 125, the run from 160 to 171, and 172. Payment_MayDoGoogle has
            /// the same shape, with 8, 9, 125, 172 and its own run from 192 to 203. Inside 160 to
            /// 171 the names follow no fixed order: 162 is a month count and 163 a month amount,
            /// while 164 is a week amount and 165 a week count. Look each one up by name, never by
            /// offset.
            /// </summary>
            public static class Payment_MayDoApple
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 AccountType = 125;
                public const Int64 AppleVelocityCustomerDayAmount = 160;
                public const Int64 AppleVelocityCustomerDayCount = 161;
                public const Int64 AppleVelocityCustomerMonthCount = 162;
                public const Int64 AppleVelocityCustomerMonthAmount = 163;
                public const Int64 AppleVelocityCustomerWeekAmount = 164;
                public const Int64 AppleVelocityCustomerWeekCount = 165;
                public const Int64 AppleVelocityDeviceDayCount = 166;
                public const Int64 AppleVelocityDeviceDayAmount = 167;
                public const Int64 AppleVelocityDeviceWeekAmount = 168;
                public const Int64 AppleVelocityDeviceWeekCount = 169;
                public const Int64 AppleVelocityDeviceMonthCount = 170;
                public const Int64 AppleVelocityDeviceMonthAmount = 171;
                public const Int64 DeviceId = 172;
            }
            /// <summary>
            /// The largest group, at 142 ids. It contains every id of Payment_IsAccountValid,
            /// Payment_IsAccountUsedBefore and Payment_MayDoRisk_AccountVelocities. 332, 392, 403
            /// to 405, 421, 540, 584, 588 to 592 and 595 to 601 appear in no other group. 705 and
            /// 706 appear only here and in Payment_MayDoPayPal_Confirm.
            /// </summary>
            public static class Payment_MayDoCreditCard
            {
                public const Int64 IpIsoCountryCode = 0;
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 UserName = 11;
                public const Int64 UserEmail = 33;
                public const Int64 Balance = 40;
                public const Int64 Rating = 42;
                public const Int64 PaymentRiskExpireTime = 62;
                public const Int64 IsWholesale = 83;
                public const Int64 SelderoRingPoints = 89;
                public const Int64 IsoCountryCodeCCbin = 99;
                public const Int64 CcBin = 101;
                public const Int64 IpAddressInt = 102;
                public const Int64 VerifiedCli = 103;
                public const Int64 CardHolder = 105;
                public const Int64 Cardnumber = 106;
                public const Int64 CcIsOwnedByUser = 107;
                public const Int64 WhiteListed = 111;
                public const Int64 LastVerifiedCli = 116;
                public const Int64 IsReseller = 120;
                public const Int64 AccountType = 125;
                public const Int64 NewExclPayAmount = 175;
                /// <summary>
                /// From here to 216 comes the customer velocity run of twelve ids, skipping 208,
                /// which has no id anywhere in this file. The same twelve recur, in this order, in
                /// Payment_MayDoRisk, Payment_MayDoRisk_CustomerVelocities,
                /// Payment_MayDoRisk_Velocities, Payment_MayDoMoneybookers_Confirm,
                /// Payment_MayDoPayPal_Confirm and Payment_MayDoSkrill.
                /// </summary>
                public const Int64 RiskPaymentVelocityCustomerDayAmountFailed = 204;
                public const Int64 RiskPaymentVelocityCustomerDayAmountSuccess = 205;
                public const Int64 RiskPaymentVelocityCustomerDayCountFailed = 206;
                public const Int64 RiskPaymentVelocityCustomerDayCountSuccess = 207;
                public const Int64 RiskPaymentVelocityCustomerWeekAmountFailed = 209;
                public const Int64 RiskPaymentVelocityCustomerWeekAmountSuccess = 210;
                public const Int64 RiskPaymentVelocityCustomerWeekCountFailed = 211;
                public const Int64 RiskPaymentVelocityCustomerWeekCountSuccess = 212;
                public const Int64 RiskPaymentVelocityCustomerMonthAmountFailed = 213;
                public const Int64 RiskPaymentVelocityCustomerMonthAmountSuccess = 214;
                public const Int64 RiskPaymentVelocityCustomerMonthCountFailed = 215;
                public const Int64 RiskPaymentVelocityCustomerMonthCountSuccess = 216;
                public const Int64 ClusterItemCC = 226;
                public const Int64 ClusterLinkCC = 227;
                public const Int64 AccountId = 233;
                public const Int64 AccountsPerCustomerLimit = 234;
                public const Int64 CompanyId = 240;
                public const Int64 CustomersPerAccountLimit = 242;
                public const Int64 AccountsPerCustomerCount = 251;
                public const Int64 CustomersPerAccountCount = 252;
                /// <summary>
                /// Here the account velocity run from 254 to 265 starts, twelve ids with no break.
                /// Unlike the customer run above, Payment_MayDoRisk and
                /// Payment_MayDoRisk_CustomerVelocities do not list it. The account-velocity group,
                /// the combined velocity group and the other confirm-style payment groups do.
                /// </summary>
                public const Int64 RiskPaymentVelocityAccountDayAmountFailed = 254;
                public const Int64 RiskPaymentVelocityAccountWeekAmountFailed = 255;
                public const Int64 RiskPaymentVelocityAccountMonthAmountFailed = 256;
                public const Int64 RiskPaymentVelocityAccountDayAmountSuccess = 257;
                public const Int64 RiskPaymentVelocityAccountWeekAmountSuccess = 258;
                public const Int64 RiskPaymentVelocityAccountMonthAmountSuccess = 259;
                public const Int64 RiskPaymentVelocityAccountDayCountFailed = 260;
                public const Int64 RiskPaymentVelocityAccountWeekCountFailed = 261;
                public const Int64 RiskPaymentVelocityAccountMonthCountFailed = 262;
                public const Int64 RiskPaymentVelocityAccountDayCountSuccess = 263;
                public const Int64 RiskPaymentVelocityAccountWeekCountSuccess = 264;
                public const Int64 RiskPaymentVelocityAccountMonthCountSuccess = 265;
                public const Int64 AccountVelocityString = 274;
                public const Int64 lastriskpurchase_washighamount = 286;
                public const Int64 PaymentMethod = 328;
                public const Int64 GmsFastCbs = 332;
                public const Int64 RiskPaymentVelocityCustomerDayCountRejected = 334;
                public const Int64 LastVerifiedCliCountry = 383;
                public const Int64 UserHash = 392;
                public const Int64 unique_cardsNG = 403;
                public const Int64 unique_countriesNG = 404;
                public const Int64 unique_ccbinNG = 405;
                public const Int64 LastSuccessfullCCBin_Country = 421;
                public const Int64 ASN = 425;
                public const Int64 RiskPaymentVelocityCustomerHourCountSuccess = 427;
                public const Int64 RiskPaymentVelocityCustomerHourAmountSuccess = 428;
                public const Int64 USAccountCreation = 453;
                public const Int64 USAccountStatus = 461;
                public const Int64 RiskPaymentVelocityAccountHourCountSuccess = 463;
                public const Int64 RiskPaymentVelocityAccountHourAmountSuccess = 464;
                public const Int64 RiskPaymentVelocityAccountDayCountRejected = 465;
                public const Int64 CustomerAgeID = 469;
                public const Int64 LocalStorageId = 492;
                public const Int64 NawIsoCountryIsEU = 509;
                public const Int64 RecurringType = 520;
                public const Int64 UserIsoCountry = 521;
                public const Int64 LastVerificationType = 523;
                public const Int64 EmailDomain = 533;
                public const Int64 EmailDomainId = 534;
                public const Int64 EmailVerified = 535;
                public const Int64 MayDoRiskOverruled = 536;
                public const Int64 UserCreationPlatform = 538;
                public const Int64 UserCreationIpAddressInt = 540;
                /// <summary>
                /// 541, 542, 544, 546, 547 and 550 travel together. Payment_MayDoPayPal_Confirm,
                /// Payment_MayDoSkrill, Payment_MayDoPaySafeCard and Payment_MayDoUkash list all
                /// six. Payment_MayDoRisk_AccountVelocities lists them without 544. 543, between
                /// them, has no id at all.
                /// </summary>
                public const Int64 fms_cbprom_part1 = 541;
                public const Int64 fms_cbprom_part2 = 542;
                public const Int64 DidRiskLast180DaysFMS = 544;
                public const Int64 fms_cbprom_part1_weight = 546;
                public const Int64 fms_cbprom_part2_weight = 547;
                public const Int64 PaymentId = 548;
                public const Int64 fms_cbprom_calc = 550;
                public const Int64 AccountExpireTime = 562;
                public const Int64 PspAccountIsoCountry = 563;
                public const Int64 SubAccountId = 564;
                public const Int64 Account_FirstUsed = 565;
                public const Int64 Account_LastUsed = 566;
                public const Int64 Account_HasCustomerLink = 567;
                public const Int64 LastPurchaseUTC = 570;
                public const Int64 LastRiskPurchaseUTC = 571;
                public const Int64 TotalAmount_Ever = 572;
                public const Int64 TotalRiskAmount_Ever = 573;
                public const Int64 TotalNonRiskAmount_Ever = 574;
                public const Int64 TotalAmount_SincePayRisk = 575;
                public const Int64 TotalRiskAmount_SincePayRisk = 576;
                public const Int64 TotalNonRiskAmount_SincePayRisk = 577;
                public const Int64 TotalAmount_SinceRiskNonRiskRatio = 578;
                public const Int64 TotalRiskAmount_SinceRiskNonRiskRatio = 579;
                public const Int64 TotalNonRiskAmount_SinceRiskNonRiskRatio = 580;
                public const Int64 RiskNonRisk_RiskRatio_SinceRiskNonRiskRatio = 584;
                public const Int64 RiskNonRisk_RiskRatio_SincePayRisk = 585;
                public const Int64 FMS_BadIP = 588;
                public const Int64 FMS_BadASN = 589;
                public const Int64 FMS_Clean_CCBin = 590;
                public const Int64 FMS_Velocity_CCCountry = 591;
                public const Int64 FMS_Velocity_ABC_Inactive = 592;
                public const Int64 FMS_combo_ABC_cbprom = 595;
                public const Int64 FMS_combo_ABx_cbprom = 596;
                public const Int64 FMS_combo_AxC_cbprom = 597;
                public const Int64 FMS_combo_xBC_cbprom = 598;
                public const Int64 FMS_Velocity_CC_IP = 599;
                public const Int64 FMS_Has_Payment_UserProfile = 600;
                public const Int64 FMS_Velocity_ABC_Today = 601;
                public const Int64 FMS_ABC_Diff_cbprom = 602;
                public const Int64 fms_cbprom_calc_previous_accountpayment = 608;
                /// <summary>
                /// The run from 666 to 680, fifteen ids with no break, starts here.
                /// Payment_MayDoPayPal_Confirm, Payment_MayDoSkrill, Payment_MayDoRisk and
                /// Payment_MayDoRisk_CustomerVelocities list the same fifteen. The Hour ids at 666
                /// and 667 come first, and the single Rejected id, 680, ends the run.
                /// </summary>
                public const Int64 RiskPaymentVelocityLSUIDHourAmountSuccess = 666;
                public const Int64 RiskPaymentVelocityLSUIDHourCountSuccess = 667;
                public const Int64 RiskPaymentVelocityLSUIDDayAmountSuccess = 668;
                public const Int64 RiskPaymentVelocityLSUIDDayCountSuccess = 669;
                public const Int64 RiskPaymentVelocityLSUIDWeekAmountSuccess = 670;
                public const Int64 RiskPaymentVelocityLSUIDWeekCountSuccess = 671;
                public const Int64 RiskPaymentVelocityLSUIDMonthAmountSuccess = 672;
                public const Int64 RiskPaymentVelocityLSUIDMonthCountSuccess = 673;
                public const Int64 RiskPaymentVelocityLSUIDDayCountFailed = 674;
                public const Int64 RiskPaymentVelocityLSUIDDayAmountFailed = 675;
                public const Int64 RiskPaymentVelocityLSUIDWeekCountFailed = 676;
                public const Int64 RiskPaymentVelocityLSUIDWeekAmountFailed = 677;
                public const Int64 RiskPaymentVelocityLSUIDMonthCountFailed = 678;
                public const Int64 RiskPaymentVelocityLSUIDMonthAmountFailed = 679;
                public const Int64 RiskPaymentVelocityLSUIDDayCountRejected = 680;
                public const Int64 fms_hash_part1 = 705;
                public const Int64 fms_hash_part2 = 706;
            }
            /// <summary>
            /// Fifteen ids: 8, 9, 125, 172 and the run from 192 to 203. In that run the customer
            /// ids alternate amount and count, from 192 to 197. The device ids list the three
            /// amounts first (198 to 200) and then the three counts (201 to 203). 172 is the one id
            /// this group shares with Payment_MayDoApple apart from 8, 9 and 125.
            /// </summary>
            public static class Payment_MayDoGoogle
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 AccountType = 125;
                public const Int64 DeviceId = 172;
                public const Int64 GoogleVelocityCustomerDayAmount = 192;
                public const Int64 GoogleVelocityCustomerDayCount = 193;
                public const Int64 GoogleVelocityCustomerWeekAmount = 194;
                public const Int64 GoogleVelocityCustomerWeekCount = 195;
                public const Int64 GoogleVelocityCustomerMonthAmount = 196;
                public const Int64 GoogleVelocityCustomerMonthCount = 197;
                public const Int64 GoogleVelocityDeviceDayAmount = 198;
                public const Int64 GoogleVelocityDeviceWeekAmount = 199;
                public const Int64 GoogleVelocityDeviceMonthAmount = 200;
                public const Int64 GoogleVelocityDeviceDayCount = 201;
                public const Int64 GoogleVelocityDeviceWeekCount = 202;
                public const Int64 GoogleVelocityDeviceMonthCount = 203;
            }
            /// <summary>
            /// Five ids: 8, 9, 102, 120 and 338. All five are also in Payment_MayDoMediumRisk, and
            /// Payment_MayGetFreeDays is this set without 338.
            /// </summary>
            public static class Payment_MayDoIDeal
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 IpAddressInt = 102;
                public const Int64 IsReseller = 120;
                public const Int64 ResellerCreation = 338;
            }
            /// <summary>
            /// Sixteen ids. Payment_MayDoRisk lists all of them except 108 and 109.
            /// Payment_MayHighAmount, described in its own summary, builds on this set.
            /// </summary>
            public static class Payment_MayDoIntermediateAmount
            {
                public const Int64 IpIsoCountryCode = 0;
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 ClusterItem = 34;
                public const Int64 ClusterCluster = 35;
                public const Int64 ClusterLink = 36;
                public const Int64 Balance = 40;
                public const Int64 Rating = 42;
                public const Int64 Properties = 60;
                public const Int64 PaymentRiskExpireTime = 62;
                public const Int64 IsWholesale = 83;
                public const Int64 SelderoRingPoints = 89;
                public const Int64 IpAddressInt = 102;
                public const Int64 GMS_Blocks_CLIV2 = 108;
                public const Int64 GMS_Blocks_IPV2 = 109;
                public const Int64 WhiteListed = 111;
            }
            /// <summary>
            /// Twenty ids. 711 to 716 appear only here. 145, 146 and 230 are also in
            /// Payment_MayDoUkash. 492, 520, 521, 548 and 564 recur across the card and account
            /// payment groups, so their values here must stay equal to those copies.
            /// </summary>
            public static class Payment_MayDoMCoinz
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 IpAddressInt = 102;
                public const Int64 AccountType = 125;
                public const Int64 VoucherAmount = 145;
                public const Int64 VoucherCurrency = 146;
                public const Int64 VoucherCountry = 230;
                public const Int64 AccountId = 233;
                public const Int64 PaymentMethod = 328;
                public const Int64 LocalStorageId = 492;
                public const Int64 RecurringType = 520;
                public const Int64 UserIsoCountry = 521;
                public const Int64 PaymentId = 548;
                public const Int64 SubAccountId = 564;
                public const Int64 MCoinzVelocityCustomerDayAmountSuccess = 711;
                public const Int64 MCoinzVelocityCustomerDayCountSuccess = 712;
                public const Int64 MCoinzVelocityCustomerWeekAmountSuccess = 713;
                public const Int64 MCoinzVelocityCustomerWeekCountSuccess = 714;
                public const Int64 MCoinzVelocityCustomerMonthAmountSuccess = 715;
                public const Int64 MCoinzVelocityCustomerMonthCountSuccess = 716;
            }
            /// <summary>
            /// Eight ids. 449 appears only here. 578 is shared only with Payment_MayDoCreditCard.
            /// The remaining six are the five of Payment_MayDoIDeal plus 83. Three ids with names
            /// of the form MaxAllowed…Amount (303, 320 and 449) each sit in a different group, and
            /// this is the one that holds 449.
            /// </summary>
            public static class Payment_MayDoMediumRisk
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 IsWholesale = 83;
                public const Int64 IpAddressInt = 102;
                public const Int64 IsReseller = 120;
                public const Int64 ResellerCreation = 338;
                public const Int64 MaxAllowedMediumRiskAmount = 449;
                public const Int64 TotalAmount_SinceRiskNonRiskRatio = 578;
            }
            /// <summary>
            /// Twenty-three ids. 725 to 727 and 731 to 733 appear only here, and 728 to 730 are
            /// shared with Voucher_MayRedeemVoucher. 725 to 727 carry the names of 34 to 36 with a
            /// Friend prefix, but in a different order: 725 is the Cluster name, while 34 is the
            /// Item name. Do not map one run onto the other by offset.
            /// </summary>
            public static class Payment_MayDoMoneyTransfer
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 ClusterItem = 34;
                public const Int64 ClusterCluster = 35;
                public const Int64 ClusterLink = 36;
                public const Int64 Balance = 40;
                public const Int64 IpAddressInt = 102;
                public const Int64 WhiteListed = 111;
                public const Int64 IsReseller = 120;
                public const Int64 CreditAmount = 330;
                public const Int64 ResellerCreation = 338;
                public const Int64 ResellerType = 441;
                public const Int64 LocalStorageId = 492;
                public const Int64 UserHasChargedSessions = 503;
                /// <summary>
                /// These three ids and the three that follow are a second copy of an account's
                /// cluster and product ids under a Friend prefix. A rule reading the two sides has
                /// to use these constants, not 34 to 36 or 8 and 9.
                /// </summary>
                public const Int64 FriendClusterCluster = 725;
                public const Int64 FriendClusterItem = 726;
                public const Int64 FriendClusterLink = 727;
                public const Int64 FriendSelderoCustomerNr = 728;
                public const Int64 FriendSelderoProductNr = 729;
                public const Int64 FriendResellerType = 730;
                public const Int64 CrossLabelAllowed = 731;
                public const Int64 TransferMinAmount = 732;
                public const Int64 TransferMaxAmount = 733;
            }
            /// <summary>
            /// Sixty-four ids, none above 465. 241, 243, 289, 291, 294 and 295 appear only here.
            /// Among the confirm-style payment groups, it is the one that lists 108, 109, 114 and
            /// 115, and the one that has 243 rather than 567.
            /// </summary>
            public static class Payment_MayDoMoneybookers_Confirm
            {
                public const Int64 IpIsoCountryCode = 0;
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 ClusterItem = 34;
                public const Int64 ClusterCluster = 35;
                public const Int64 ClusterLink = 36;
                public const Int64 Rating = 42;
                public const Int64 PaymentRiskExpireTime = 62;
                public const Int64 IsWholesale = 83;
                public const Int64 SelderoRingPoints = 89;
                public const Int64 IpAddressInt = 102;
                public const Int64 VerifiedCli = 103;
                public const Int64 GMS_Blocks_CLIV2 = 108;
                public const Int64 GMS_Blocks_IPV2 = 109;
                public const Int64 WhiteListed = 111;
                public const Int64 SelderoPlusPoints = 114;
                public const Int64 SelderoMinPoints = 115;
                public const Int64 AccountType = 125;
                public const Int64 NewExclPayAmount = 175;
                public const Int64 RiskPaymentVelocityCustomerDayAmountFailed = 204;
                public const Int64 RiskPaymentVelocityCustomerDayAmountSuccess = 205;
                public const Int64 RiskPaymentVelocityCustomerDayCountFailed = 206;
                public const Int64 RiskPaymentVelocityCustomerDayCountSuccess = 207;
                public const Int64 RiskPaymentVelocityCustomerWeekAmountFailed = 209;
                public const Int64 RiskPaymentVelocityCustomerWeekAmountSuccess = 210;
                public const Int64 RiskPaymentVelocityCustomerWeekCountFailed = 211;
                public const Int64 RiskPaymentVelocityCustomerWeekCountSuccess = 212;
                public const Int64 RiskPaymentVelocityCustomerMonthAmountFailed = 213;
                public const Int64 RiskPaymentVelocityCustomerMonthAmountSuccess = 214;
                public const Int64 RiskPaymentVelocityCustomerMonthCountFailed = 215;
                public const Int64 RiskPaymentVelocityCustomerMonthCountSuccess = 216;
                public const Int64 AccountId = 233;
                public const Int64 AccountsPerCustomerLimit = 234;
                public const Int64 CompanyId = 240;
                public const Int64 CustomerLinkCreation = 241;
                public const Int64 CustomersPerAccountLimit = 242;
                public const Int64 HasCustomerLink = 243;
                public const Int64 AccountsPerCustomerCount = 251;
                public const Int64 CustomersPerAccountCount = 252;
                public const Int64 RiskPaymentVelocityAccountDayAmountFailed = 254;
                public const Int64 RiskPaymentVelocityAccountWeekAmountFailed = 255;
                public const Int64 RiskPaymentVelocityAccountMonthAmountFailed = 256;
                public const Int64 RiskPaymentVelocityAccountDayAmountSuccess = 257;
                public const Int64 RiskPaymentVelocityAccountWeekAmountSuccess = 258;
                public const Int64 RiskPaymentVelocityAccountMonthAmountSuccess = 259;
                public const Int64 RiskPaymentVelocityAccountDayCountFailed = 260;
                public const Int64 RiskPaymentVelocityAccountWeekCountFailed = 261;
                public const Int64 RiskPaymentVelocityAccountMonthCountFailed = 262;
                public const Int64 RiskPaymentVelocityAccountDayCountSuccess = 263;
                public const Int64 RiskPaymentVelocityAccountWeekCountSuccess = 264;
                public const Int64 RiskPaymentVelocityAccountMonthCountSuccess = 265;
                public const Int64 AccountISOCountry = 267;
                public const Int64 AccountVelocityString = 274;
                public const Int64 lastriskpurchase_washighamount = 286;
                /// <summary>
                /// 289, 291, 294 and 295 from here on are listed by this group alone, so
                /// renumbering them touches only this class, AllAttributes and the switch.
                /// </summary>
                public const Int64 MoneyBookersID = 289;
                public const Int64 CustomerLinkLastUsed = 291;
                public const Int64 ClusterItemMBK = 294;
                public const Int64 ClusterLinkMBK = 295;
                public const Int64 RiskPaymentVelocityCustomerDayCountRejected = 334;
                public const Int64 RiskPaymentVelocityCustomerHourCountSuccess = 427;
                public const Int64 RiskPaymentVelocityCustomerHourAmountSuccess = 428;
                public const Int64 RiskPaymentVelocityAccountHourCountSuccess = 463;
                public const Int64 RiskPaymentVelocityAccountHourAmountSuccess = 464;
                public const Int64 RiskPaymentVelocityAccountDayCountRejected = 465;
            }
            /// <summary>
            /// Six ids. 320 appears only here. Payment_MayGetFreeDays is this set without 83 and
            /// 320, and Payment_MayDoMediumRisk shares all but 320.
            /// </summary>
            public static class Payment_MayDoNonRisk
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 IsWholesale = 83;
                public const Int64 IpAddressInt = 102;
                public const Int64 IsReseller = 120;
                public const Int64 MaxAllowedNonRiskAmount = 320;
            }
            /// <summary>
            /// One hundred and one ids. 290, 292 and 293 appear only here. It contains every id of
            /// Payment_MayDoRisk_AccountVelocities, Payment_IsAccountValid and
            /// Payment_IsAccountUsedBefore. Apart from the four ids unique to Payment_MayDoSkrill,
            /// it also contains that whole group.
            /// </summary>
            public static class Payment_MayDoPayPal_Confirm
            {
                public const Int64 IpIsoCountryCode = 0;
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 UserEmail = 33;
                public const Int64 PaymentRiskExpireTime = 62;
                public const Int64 IsWholesale = 83;
                public const Int64 SelderoRingPoints = 89;
                public const Int64 IpAddressInt = 102;
                public const Int64 VerifiedCli = 103;
                public const Int64 WhiteListed = 111;
                public const Int64 LastVerifiedCli = 116;
                public const Int64 IsReseller = 120;
                public const Int64 AccountType = 125;
                public const Int64 NewExclPayAmount = 175;
                public const Int64 RiskPaymentVelocityCustomerDayAmountFailed = 204;
                public const Int64 RiskPaymentVelocityCustomerDayAmountSuccess = 205;
                public const Int64 RiskPaymentVelocityCustomerDayCountFailed = 206;
                public const Int64 RiskPaymentVelocityCustomerDayCountSuccess = 207;
                public const Int64 RiskPaymentVelocityCustomerWeekAmountFailed = 209;
                public const Int64 RiskPaymentVelocityCustomerWeekAmountSuccess = 210;
                public const Int64 RiskPaymentVelocityCustomerWeekCountFailed = 211;
                public const Int64 RiskPaymentVelocityCustomerWeekCountSuccess = 212;
                public const Int64 RiskPaymentVelocityCustomerMonthAmountFailed = 213;
                public const Int64 RiskPaymentVelocityCustomerMonthAmountSuccess = 214;
                public const Int64 RiskPaymentVelocityCustomerMonthCountFailed = 215;
                public const Int64 RiskPaymentVelocityCustomerMonthCountSuccess = 216;
                public const Int64 AccountId = 233;
                public const Int64 AccountsPerCustomerLimit = 234;
                public const Int64 CompanyId = 240;
                public const Int64 CustomersPerAccountLimit = 242;
                public const Int64 AccountsPerCustomerCount = 251;
                public const Int64 CustomersPerAccountCount = 252;
                public const Int64 RiskPaymentVelocityAccountDayAmountFailed = 254;
                public const Int64 RiskPaymentVelocityAccountWeekAmountFailed = 255;
                public const Int64 RiskPaymentVelocityAccountMonthAmountFailed = 256;
                public const Int64 RiskPaymentVelocityAccountDayAmountSuccess = 257;
                public const Int64 RiskPaymentVelocityAccountWeekAmountSuccess = 258;
                public const Int64 RiskPaymentVelocityAccountMonthAmountSuccess = 259;
                public const Int64 RiskPaymentVelocityAccountDayCountFailed = 260;
                public const Int64 RiskPaymentVelocityAccountWeekCountFailed = 261;
                public const Int64 RiskPaymentVelocityAccountMonthCountFailed = 262;
                public const Int64 RiskPaymentVelocityAccountDayCountSuccess = 263;
                public const Int64 RiskPaymentVelocityAccountWeekCountSuccess = 264;
                public const Int64 RiskPaymentVelocityAccountMonthCountSuccess = 265;
                public const Int64 AccountISOCountry = 267;
                public const Int64 AccountVelocityString = 274;
                /// <summary>
                /// 290, 292 and 293 are the ids this group has that Payment_MayDoSkrill does not.
                /// The Skrill group puts its own four ids, 553 to 556, in their place.
                /// </summary>
                public const Int64 PayPalID = 290;
                public const Int64 ClusterItemPayPal = 292;
                public const Int64 ClusterLinkPayPal = 293;
                public const Int64 PaymentMethod = 328;
                public const Int64 RiskPaymentVelocityCustomerDayCountRejected = 334;
                public const Int64 LastVerifiedCliCountry = 383;
                public const Int64 ASN = 425;
                public const Int64 RiskPaymentVelocityCustomerHourCountSuccess = 427;
                public const Int64 RiskPaymentVelocityCustomerHourAmountSuccess = 428;
                public const Int64 USAccountCreation = 453;
                public const Int64 USAccountStatus = 461;
                public const Int64 RiskPaymentVelocityAccountHourCountSuccess = 463;
                public const Int64 RiskPaymentVelocityAccountHourAmountSuccess = 464;
                public const Int64 RiskPaymentVelocityAccountDayCountRejected = 465;
                public const Int64 CustomerAgeID = 469;
                public const Int64 LocalStorageId = 492;
                public const Int64 RecurringType = 520;
                public const Int64 UserIsoCountry = 521;
                public const Int64 LastVerificationType = 523;
                public const Int64 EmailDomain = 533;
                public const Int64 EmailDomainId = 534;
                public const Int64 EmailVerified = 535;
                public const Int64 UserCreationPlatform = 538;
                public const Int64 fms_cbprom_part1 = 541;
                public const Int64 fms_cbprom_part2 = 542;
                public const Int64 DidRiskLast180DaysFMS = 544;
                public const Int64 fms_cbprom_part1_weight = 546;
                public const Int64 fms_cbprom_part2_weight = 547;
                public const Int64 PaymentId = 548;
                public const Int64 fms_cbprom_calc = 550;
                public const Int64 AccountExpireTime = 562;
                public const Int64 PspAccountIsoCountry = 563;
                public const Int64 SubAccountId = 564;
                public const Int64 Account_FirstUsed = 565;
                public const Int64 Account_LastUsed = 566;
                public const Int64 Account_HasCustomerLink = 567;
                public const Int64 FMS_ABC_Diff_cbprom = 602;
                public const Int64 fms_cbprom_calc_previous_accountpayment = 608;
                public const Int64 RiskPaymentVelocityLSUIDHourAmountSuccess = 666;
                public const Int64 RiskPaymentVelocityLSUIDHourCountSuccess = 667;
                public const Int64 RiskPaymentVelocityLSUIDDayAmountSuccess = 668;
                public const Int64 RiskPaymentVelocityLSUIDDayCountSuccess = 669;
                public const Int64 RiskPaymentVelocityLSUIDWeekAmountSuccess = 670;
                public const Int64 RiskPaymentVelocityLSUIDWeekCountSuccess = 671;
                public const Int64 RiskPaymentVelocityLSUIDMonthAmountSuccess = 672;
                public const Int64 RiskPaymentVelocityLSUIDMonthCountSuccess = 673;
                public const Int64 RiskPaymentVelocityLSUIDDayCountFailed = 674;
                public const Int64 RiskPaymentVelocityLSUIDDayAmountFailed = 675;
                public const Int64 RiskPaymentVelocityLSUIDWeekCountFailed = 676;
                public const Int64 RiskPaymentVelocityLSUIDWeekAmountFailed = 677;
                public const Int64 RiskPaymentVelocityLSUIDMonthCountFailed = 678;
                public const Int64 RiskPaymentVelocityLSUIDMonthAmountFailed = 679;
                public const Int64 RiskPaymentVelocityLSUIDDayCountRejected = 680;
                public const Int64 fms_hash_part1 = 705;
                public const Int64 fms_hash_part2 = 706;
            }
            /// <summary>
            /// Sixty-four ids. 649 to 664 and 684 to 689 appear only here. 508 and 516 are shared
            /// with Payment_MayDoUkash alone, and the two groups have many common ids, such as 541
            /// to 550 and 563 and 564.
            /// </summary>
            public static class Payment_MayDoPaySafeCard
            {
                public const Int64 IpIsoCountryCode = 0;
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 UserEmail = 33;
                public const Int64 IsWholesale = 83;
                public const Int64 IpAddressInt = 102;
                public const Int64 VerifiedCli = 103;
                public const Int64 WhiteListed = 111;
                public const Int64 LastVerifiedCli = 116;
                public const Int64 IsReseller = 120;
                public const Int64 AccountType = 125;
                public const Int64 AccountId = 233;
                public const Int64 PaymentMethod = 328;
                public const Int64 ResellerCreation = 338;
                public const Int64 LastVerifiedCliCountry = 383;
                public const Int64 ASN = 425;
                public const Int64 ResellerType = 441;
                public const Int64 USAccountCreation = 453;
                public const Int64 NawIsoCountry = 459;
                public const Int64 USAccountStatus = 461;
                public const Int64 CustomerAgeID = 469;
                public const Int64 LocalStorageId = 492;
                public const Int64 SetVelocity = 508;
                public const Int64 Blacklist = 516;
                public const Int64 RecurringType = 520;
                public const Int64 UserIsoCountry = 521;
                public const Int64 LastVerificationType = 523;
                public const Int64 EmailDomain = 533;
                public const Int64 EmailDomainId = 534;
                public const Int64 EmailVerified = 535;
                public const Int64 UserCreationPlatform = 538;
                public const Int64 fms_cbprom_part1 = 541;
                public const Int64 fms_cbprom_part2 = 542;
                public const Int64 DidRiskLast180DaysFMS = 544;
                public const Int64 fms_cbprom_part1_weight = 546;
                public const Int64 fms_cbprom_part2_weight = 547;
                public const Int64 PaymentId = 548;
                public const Int64 fms_cbprom_calc = 550;
                public const Int64 PspAccountIsoCountry = 563;
                public const Int64 SubAccountId = 564;
                public const Int64 TotalAmount_Ever = 572;
                public const Int64 TotalNonRiskAmount_Ever = 574;
                /// <summary>
                /// The unbroken run from 649 to 663 starts here, fifteen ids with no other user.
                /// 664 follows and is also unique to this group, so every id from 649 to 664 can
                /// change without touching any other group class.
                /// </summary>
                public const Int64 PaySafeCardUniqueVoucherAmount = 649;
                public const Int64 PaySafeCardUniqueVoucherCurrencies = 650;
                public const Int64 PaySafeCardUniqueVoucherCountries = 651;
                public const Int64 PaySafeCardVelocityCustomerDayCount = 652;
                public const Int64 PaySafeCardVelocityCustomerDayAmount = 653;
                public const Int64 PaySafeCardVelocityCustomerWeekCount = 654;
                public const Int64 PaySafeCardVelocityCustomerWeekAmount = 655;
                public const Int64 PaySafeCardVelocityCustomerMonthCount = 656;
                public const Int64 PaySafeCardVelocityCustomerMonthAmount = 657;
                public const Int64 VoucherCountriesCount = 658;
                public const Int64 VoucherCurrenciesCount = 659;
                public const Int64 VoucherAmountsCount = 660;
                public const Int64 VoucherCount = 661;
                public const Int64 PaySafeCardRejectedVelocityCustomerDayCount = 662;
                public const Int64 AccountPSCBlacklisted = 663;
                public const Int64 FMS_PSC_cbprom = 664;
                public const Int64 VelocityAnonymousAccountLSUIDDayAmountSuccess = 684;
                public const Int64 VelocityAnonymousAccountLSUIDWeekAmountSuccess = 685;
                public const Int64 VelocityAnonymousAccountLSUIDMonthAmountSuccess = 686;
                public const Int64 VelocityAnonymousAccountLSUIDDayCountSuccess = 687;
                public const Int64 VelocityAnonymousAccountLSUIDWeekCountSuccess = 688;
                public const Int64 VelocityAnonymousAccountLSUIDMonthCountSuccess = 689;
            }
            /// <summary>
            /// Sixty-seven ids. It contains every id of Payment_MayDoRisk_CustomerVelocities and
            /// Payment_MayDoRisk_MaxAllowedAmount, and all of Payment_MayDoIntermediateAmount
            /// except 108 and 109. 423, 505, 557, 558 and 696 appear only here.
            /// </summary>
            public static class Payment_MayDoRisk
            {
                public const Int64 IpIsoCountryCode = 0;
                public const Int64 IpIsoCountryCodeExtended = 1;
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 UserName = 11;
                public const Int64 UserEmail = 33;
                public const Int64 ClusterItem = 34;
                public const Int64 ClusterCluster = 35;
                public const Int64 ClusterLink = 36;
                public const Int64 Balance = 40;
                public const Int64 Rating = 42;
                public const Int64 Properties = 60;
                public const Int64 PaymentRiskExpireTime = 62;
                public const Int64 IsWholesale = 83;
                public const Int64 SelderoRingPoints = 89;
                public const Int64 IpAddressInt = 102;
                public const Int64 VerifiedCli = 103;
                public const Int64 WhiteListed = 111;
                public const Int64 IsReseller = 120;
                public const Int64 RiskPaymentVelocityCustomerDayAmountFailed = 204;
                public const Int64 RiskPaymentVelocityCustomerDayAmountSuccess = 205;
                public const Int64 RiskPaymentVelocityCustomerDayCountFailed = 206;
                public const Int64 RiskPaymentVelocityCustomerDayCountSuccess = 207;
                public const Int64 RiskPaymentVelocityCustomerWeekAmountFailed = 209;
                public const Int64 RiskPaymentVelocityCustomerWeekAmountSuccess = 210;
                public const Int64 RiskPaymentVelocityCustomerWeekCountFailed = 211;
                public const Int64 RiskPaymentVelocityCustomerWeekCountSuccess = 212;
                public const Int64 RiskPaymentVelocityCustomerMonthAmountFailed = 213;
                public const Int64 RiskPaymentVelocityCustomerMonthAmountSuccess = 214;
                public const Int64 RiskPaymentVelocityCustomerMonthCountFailed = 215;
                public const Int64 RiskPaymentVelocityCustomerMonthCountSuccess = 216;
                /// <summary>
                /// 303 is listed only here and in Payment_MayDoRisk_MaxAllowedAmount. 320 and 449,
                /// whose names share the MaxAllowed…Amount form, sit only in Payment_MayDoNonRisk
                /// and Payment_MayDoMediumRisk respectively.
                /// </summary>
                public const Int64 MaxAllowedRiskAmount = 303;
                public const Int64 IPcountry_Firsttime = 307;
                public const Int64 RiskPaymentVelocityCustomerDayCountRejected = 334;
                public const Int64 MayDoRisk_ccard = 423;
                public const Int64 RiskPaymentVelocityCustomerHourCountSuccess = 427;
                public const Int64 RiskPaymentVelocityCustomerHourAmountSuccess = 428;
                public const Int64 USAccountCreation = 453;
                public const Int64 USAccountStatus = 461;
                public const Int64 CustomerAgeID = 469;
                public const Int64 BrowserId = 491;
                public const Int64 LocalStorageId = 492;
                public const Int64 LocalStorageID_IsBad = 495;
                public const Int64 LocalStorageID_IsHacker = 505;
                public const Int64 MayDoRiskOverruled = 536;
                public const Int64 LastSuccessPaymentMethod = 557;
                public const Int64 LastSuccessAccountType = 558;
                public const Int64 TotalAmount_SincePayRisk = 575;
                public const Int64 TotalRiskAmount_SincePayRisk = 576;
                public const Int64 TotalNonRiskAmount_SincePayRisk = 577;
                public const Int64 RiskNonRisk_RiskRatio_SincePayRisk = 585;
                public const Int64 RiskPaymentVelocityLSUIDHourAmountSuccess = 666;
                public const Int64 RiskPaymentVelocityLSUIDHourCountSuccess = 667;
                public const Int64 RiskPaymentVelocityLSUIDDayAmountSuccess = 668;
                public const Int64 RiskPaymentVelocityLSUIDDayCountSuccess = 669;
                public const Int64 RiskPaymentVelocityLSUIDWeekAmountSuccess = 670;
                public const Int64 RiskPaymentVelocityLSUIDWeekCountSuccess = 671;
                public const Int64 RiskPaymentVelocityLSUIDMonthAmountSuccess = 672;
                public const Int64 RiskPaymentVelocityLSUIDMonthCountSuccess = 673;
                public const Int64 RiskPaymentVelocityLSUIDDayCountFailed = 674;
                public const Int64 RiskPaymentVelocityLSUIDDayAmountFailed = 675;
                public const Int64 RiskPaymentVelocityLSUIDWeekCountFailed = 676;
                public const Int64 RiskPaymentVelocityLSUIDWeekAmountFailed = 677;
                public const Int64 RiskPaymentVelocityLSUIDMonthCountFailed = 678;
                public const Int64 RiskPaymentVelocityLSUIDMonthAmountFailed = 679;
                public const Int64 RiskPaymentVelocityLSUIDDayCountRejected = 680;
                public const Int64 TotalTopUp_RiskPayment_DayIPVelocity = 696;
            }
            /// <summary>
            /// Thirty-one ids, all of them also in Payment_MayDoCreditCard and in
            /// Payment_MayDoPayPal_Confirm. It holds the account velocity run from 254 to 265 and
            /// 463 to 465, but none of the customer run from 204 to 216, so its values follow the
            /// account side only.
            /// </summary>
            public static class Payment_MayDoRisk_AccountVelocities
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 PaymentRiskExpireTime = 62;
                public const Int64 IsWholesale = 83;
                public const Int64 IpAddressInt = 102;
                public const Int64 WhiteListed = 111;
                public const Int64 RiskPaymentVelocityAccountDayAmountFailed = 254;
                public const Int64 RiskPaymentVelocityAccountWeekAmountFailed = 255;
                public const Int64 RiskPaymentVelocityAccountMonthAmountFailed = 256;
                public const Int64 RiskPaymentVelocityAccountDayAmountSuccess = 257;
                public const Int64 RiskPaymentVelocityAccountWeekAmountSuccess = 258;
                public const Int64 RiskPaymentVelocityAccountMonthAmountSuccess = 259;
                public const Int64 RiskPaymentVelocityAccountDayCountFailed = 260;
                public const Int64 RiskPaymentVelocityAccountWeekCountFailed = 261;
                public const Int64 RiskPaymentVelocityAccountMonthCountFailed = 262;
                public const Int64 RiskPaymentVelocityAccountDayCountSuccess = 263;
                public const Int64 RiskPaymentVelocityAccountWeekCountSuccess = 264;
                public const Int64 RiskPaymentVelocityAccountMonthCountSuccess = 265;
                public const Int64 AccountVelocityString = 274;
                public const Int64 RiskPaymentVelocityAccountHourCountSuccess = 463;
                public const Int64 RiskPaymentVelocityAccountHourAmountSuccess = 464;
                public const Int64 RiskPaymentVelocityAccountDayCountRejected = 465;
                public const Int64 CustomerAgeID = 469;
                public const Int64 LocalStorageId = 492;
                public const Int64 fms_cbprom_part1 = 541;
                public const Int64 fms_cbprom_part2 = 542;
                public const Int64 fms_cbprom_part1_weight = 546;
                public const Int64 fms_cbprom_part2_weight = 547;
                public const Int64 fms_cbprom_calc = 550;
                public const Int64 AccountExpireTime = 562;
                public const Int64 fms_cbprom_calc_previous_accountpayment = 608;
            }
            /// <summary>
            /// Forty ids, every one of them also in Payment_MayDoRisk. It carries the customer
            /// velocity run (204 to 216 without 208), 334, 427, 428 and the run from 666 to 680.
            /// None of the account run from 254 to 265 is here.
            /// </summary>
            public static class Payment_MayDoRisk_CustomerVelocities
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 PaymentRiskExpireTime = 62;
                public const Int64 IsWholesale = 83;
                public const Int64 SelderoRingPoints = 89;
                public const Int64 IpAddressInt = 102;
                public const Int64 WhiteListed = 111;
                public const Int64 IsReseller = 120;
                public const Int64 RiskPaymentVelocityCustomerDayAmountFailed = 204;
                public const Int64 RiskPaymentVelocityCustomerDayAmountSuccess = 205;
                public const Int64 RiskPaymentVelocityCustomerDayCountFailed = 206;
                public const Int64 RiskPaymentVelocityCustomerDayCountSuccess = 207;
                public const Int64 RiskPaymentVelocityCustomerWeekAmountFailed = 209;
                public const Int64 RiskPaymentVelocityCustomerWeekAmountSuccess = 210;
                public const Int64 RiskPaymentVelocityCustomerWeekCountFailed = 211;
                public const Int64 RiskPaymentVelocityCustomerWeekCountSuccess = 212;
                public const Int64 RiskPaymentVelocityCustomerMonthAmountFailed = 213;
                public const Int64 RiskPaymentVelocityCustomerMonthAmountSuccess = 214;
                public const Int64 RiskPaymentVelocityCustomerMonthCountFailed = 215;
                public const Int64 RiskPaymentVelocityCustomerMonthCountSuccess = 216;
                public const Int64 RiskPaymentVelocityCustomerDayCountRejected = 334;
                public const Int64 RiskPaymentVelocityCustomerHourCountSuccess = 427;
                public const Int64 RiskPaymentVelocityCustomerHourAmountSuccess = 428;
                public const Int64 CustomerAgeID = 469;
                public const Int64 LocalStorageId = 492;
                public const Int64 RiskPaymentVelocityLSUIDHourAmountSuccess = 666;
                public const Int64 RiskPaymentVelocityLSUIDHourCountSuccess = 667;
                public const Int64 RiskPaymentVelocityLSUIDDayAmountSuccess = 668;
                public const Int64 RiskPaymentVelocityLSUIDDayCountSuccess = 669;
                public const Int64 RiskPaymentVelocityLSUIDWeekAmountSuccess = 670;
                public const Int64 RiskPaymentVelocityLSUIDWeekCountSuccess = 671;
                public const Int64 RiskPaymentVelocityLSUIDMonthAmountSuccess = 672;
                public const Int64 RiskPaymentVelocityLSUIDMonthCountSuccess = 673;
                public const Int64 RiskPaymentVelocityLSUIDDayCountFailed = 674;
                public const Int64 RiskPaymentVelocityLSUIDDayAmountFailed = 675;
                public const Int64 RiskPaymentVelocityLSUIDWeekCountFailed = 676;
                public const Int64 RiskPaymentVelocityLSUIDWeekAmountFailed = 677;
                public const Int64 RiskPaymentVelocityLSUIDMonthCountFailed = 678;
                public const Int64 RiskPaymentVelocityLSUIDMonthAmountFailed = 679;
                public const Int64 RiskPaymentVelocityLSUIDDayCountRejected = 680;
            }
            /// <summary>
            /// Seven ids, all of them also in Payment_MayDoRisk: 8, 9, 62, 83, 89, 303 and 453. 303
            /// is the only id here shared with no group except Payment_MayDoRisk.
            /// </summary>
            public static class Payment_MayDoRisk_MaxAllowedAmount
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 PaymentRiskExpireTime = 62;
                public const Int64 IsWholesale = 83;
                public const Int64 SelderoRingPoints = 89;
                public const Int64 MaxAllowedRiskAmount = 303;
                public const Int64 USAccountCreation = 453;
            }
            /// <summary>
            /// Thirty-two ids covering both the customer velocity run and the account velocity run.
            /// The Hour and Rejected ids (334, 427, 428 and 463 to 465) are not among them. 225
            /// appears only here.
            /// </summary>
            public static class Payment_MayDoRisk_Velocities
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 PaymentRiskExpireTime = 62;
                public const Int64 IsWholesale = 83;
                public const Int64 IpAddressInt = 102;
                public const Int64 WhiteListed = 111;
                public const Int64 AccountType = 125;
                public const Int64 RiskPaymentVelocityCustomerDayAmountFailed = 204;
                public const Int64 RiskPaymentVelocityCustomerDayAmountSuccess = 205;
                public const Int64 RiskPaymentVelocityCustomerDayCountFailed = 206;
                public const Int64 RiskPaymentVelocityCustomerDayCountSuccess = 207;
                public const Int64 RiskPaymentVelocityCustomerWeekAmountFailed = 209;
                public const Int64 RiskPaymentVelocityCustomerWeekAmountSuccess = 210;
                public const Int64 RiskPaymentVelocityCustomerWeekCountFailed = 211;
                public const Int64 RiskPaymentVelocityCustomerWeekCountSuccess = 212;
                public const Int64 RiskPaymentVelocityCustomerMonthAmountFailed = 213;
                public const Int64 RiskPaymentVelocityCustomerMonthAmountSuccess = 214;
                public const Int64 RiskPaymentVelocityCustomerMonthCountFailed = 215;
                public const Int64 RiskPaymentVelocityCustomerMonthCountSuccess = 216;
                public const Int64 ClusterString = 225;
                public const Int64 RiskPaymentVelocityAccountDayAmountFailed = 254;
                public const Int64 RiskPaymentVelocityAccountWeekAmountFailed = 255;
                public const Int64 RiskPaymentVelocityAccountMonthAmountFailed = 256;
                public const Int64 RiskPaymentVelocityAccountDayAmountSuccess = 257;
                public const Int64 RiskPaymentVelocityAccountWeekAmountSuccess = 258;
                public const Int64 RiskPaymentVelocityAccountMonthAmountSuccess = 259;
                public const Int64 RiskPaymentVelocityAccountDayCountFailed = 260;
                public const Int64 RiskPaymentVelocityAccountWeekCountFailed = 261;
                public const Int64 RiskPaymentVelocityAccountMonthCountFailed = 262;
                public const Int64 RiskPaymentVelocityAccountDayCountSuccess = 263;
                public const Int64 RiskPaymentVelocityAccountWeekCountSuccess = 264;
                public const Int64 RiskPaymentVelocityAccountMonthCountSuccess = 265;
            }
            /// <summary>
            /// Ninety-three ids. 553 to 556 appear only here, and every other id is also listed in
            /// Payment_MayDoPayPal_Confirm. A change to a shared id must be copied into both groups
            /// and into Payment_MayDoCreditCard, which holds most of them too.
            /// </summary>
            public static class Payment_MayDoSkrill
            {
                public const Int64 IpIsoCountryCode = 0;
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 UserEmail = 33;
                public const Int64 PaymentRiskExpireTime = 62;
                public const Int64 IsWholesale = 83;
                public const Int64 IpAddressInt = 102;
                public const Int64 VerifiedCli = 103;
                public const Int64 LastVerifiedCli = 116;
                public const Int64 AccountType = 125;
                public const Int64 RiskPaymentVelocityCustomerDayAmountFailed = 204;
                public const Int64 RiskPaymentVelocityCustomerDayAmountSuccess = 205;
                public const Int64 RiskPaymentVelocityCustomerDayCountFailed = 206;
                public const Int64 RiskPaymentVelocityCustomerDayCountSuccess = 207;
                public const Int64 RiskPaymentVelocityCustomerWeekAmountFailed = 209;
                public const Int64 RiskPaymentVelocityCustomerWeekAmountSuccess = 210;
                public const Int64 RiskPaymentVelocityCustomerWeekCountFailed = 211;
                public const Int64 RiskPaymentVelocityCustomerWeekCountSuccess = 212;
                public const Int64 RiskPaymentVelocityCustomerMonthAmountFailed = 213;
                public const Int64 RiskPaymentVelocityCustomerMonthAmountSuccess = 214;
                public const Int64 RiskPaymentVelocityCustomerMonthCountFailed = 215;
                public const Int64 RiskPaymentVelocityCustomerMonthCountSuccess = 216;
                public const Int64 AccountId = 233;
                public const Int64 AccountsPerCustomerLimit = 234;
                public const Int64 CustomersPerAccountLimit = 242;
                public const Int64 AccountsPerCustomerCount = 251;
                public const Int64 CustomersPerAccountCount = 252;
                public const Int64 RiskPaymentVelocityAccountDayAmountFailed = 254;
                public const Int64 RiskPaymentVelocityAccountWeekAmountFailed = 255;
                public const Int64 RiskPaymentVelocityAccountMonthAmountFailed = 256;
                public const Int64 RiskPaymentVelocityAccountDayAmountSuccess = 257;
                public const Int64 RiskPaymentVelocityAccountWeekAmountSuccess = 258;
                public const Int64 RiskPaymentVelocityAccountMonthAmountSuccess = 259;
                public const Int64 RiskPaymentVelocityAccountDayCountFailed = 260;
                public const Int64 RiskPaymentVelocityAccountWeekCountFailed = 261;
                public const Int64 RiskPaymentVelocityAccountMonthCountFailed = 262;
                public const Int64 RiskPaymentVelocityAccountDayCountSuccess = 263;
                public const Int64 RiskPaymentVelocityAccountWeekCountSuccess = 264;
                public const Int64 RiskPaymentVelocityAccountMonthCountSuccess = 265;
                public const Int64 AccountISOCountry = 267;
                public const Int64 AccountVelocityString = 274;
                public const Int64 PaymentMethod = 328;
                public const Int64 RiskPaymentVelocityCustomerDayCountRejected = 334;
                public const Int64 LastVerifiedCliCountry = 383;
                public const Int64 ASN = 425;
                public const Int64 RiskPaymentVelocityCustomerHourCountSuccess = 427;
                public const Int64 RiskPaymentVelocityCustomerHourAmountSuccess = 428;
                public const Int64 USAccountCreation = 453;
                public const Int64 USAccountStatus = 461;
                public const Int64 RiskPaymentVelocityAccountHourCountSuccess = 463;
                public const Int64 RiskPaymentVelocityAccountHourAmountSuccess = 464;
                public const Int64 RiskPaymentVelocityAccountDayCountRejected = 465;
                public const Int64 CustomerAgeID = 469;
                public const Int64 LocalStorageId = 492;
                public const Int64 RecurringType = 520;
                public const Int64 UserIsoCountry = 521;
                public const Int64 LastVerificationType = 523;
                public const Int64 EmailDomain = 533;
                public const Int64 EmailDomainId = 534;
                public const Int64 EmailVerified = 535;
                public const Int64 UserCreationPlatform = 538;
                public const Int64 fms_cbprom_part1 = 541;
                public const Int64 fms_cbprom_part2 = 542;
                public const Int64 DidRiskLast180DaysFMS = 544;
                public const Int64 fms_cbprom_part1_weight = 546;
                public const Int64 fms_cbprom_part2_weight = 547;
                public const Int64 fms_cbprom_calc = 550;
                /// <summary>
                /// 553 to 556 are this group's own ids. Every line above and below these four has a
                /// twin in Payment_MayDoPayPal_Confirm.
                /// </summary>
                public const Int64 SkrillCustomerId = 553;
                public const Int64 ClusterItemSkrill = 554;
                public const Int64 ClusterLinkSkrill = 555;
                public const Int64 ClusterClusterSkrill = 556;
                public const Int64 AccountExpireTime = 562;
                public const Int64 PspAccountIsoCountry = 563;
                public const Int64 SubAccountId = 564;
                public const Int64 Account_FirstUsed = 565;
                public const Int64 Account_LastUsed = 566;
                public const Int64 Account_HasCustomerLink = 567;
                public const Int64 fms_cbprom_calc_previous_accountpayment = 608;
                public const Int64 RiskPaymentVelocityLSUIDHourAmountSuccess = 666;
                public const Int64 RiskPaymentVelocityLSUIDHourCountSuccess = 667;
                public const Int64 RiskPaymentVelocityLSUIDDayAmountSuccess = 668;
                public const Int64 RiskPaymentVelocityLSUIDDayCountSuccess = 669;
                public const Int64 RiskPaymentVelocityLSUIDWeekAmountSuccess = 670;
                public const Int64 RiskPaymentVelocityLSUIDWeekCountSuccess = 671;
                public const Int64 RiskPaymentVelocityLSUIDMonthAmountSuccess = 672;
                public const Int64 RiskPaymentVelocityLSUIDMonthCountSuccess = 673;
                public const Int64 RiskPaymentVelocityLSUIDDayCountFailed = 674;
                public const Int64 RiskPaymentVelocityLSUIDDayAmountFailed = 675;
                public const Int64 RiskPaymentVelocityLSUIDWeekCountFailed = 676;
                public const Int64 RiskPaymentVelocityLSUIDWeekAmountFailed = 677;
                public const Int64 RiskPaymentVelocityLSUIDMonthCountFailed = 678;
                public const Int64 RiskPaymentVelocityLSUIDMonthAmountFailed = 679;
                public const Int64 RiskPaymentVelocityLSUIDDayCountRejected = 680;
            }
            /// <summary>
            /// Sixty-two ids. 478, 479, 480, 482, 483, 549 and 603 appear only here. 8, 9, 102,
            /// 111, 130 and 133 to 144 make up a core that Payment_MayDoUkash_Customer,
            /// Payment_MayDoUkash_NewReseller and Payment_MayDoUkash_WholeSale also hold in full.
            /// </summary>
            public static class Payment_MayDoUkash
            {
                public const Int64 IpIsoCountryCode = 0;
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 UserEmail = 33;
                public const Int64 IsWholesale = 83;
                public const Int64 IpAddressInt = 102;
                public const Int64 VerifiedCli = 103;
                public const Int64 WhiteListed = 111;
                public const Int64 LastVerifiedCli = 116;
                public const Int64 IsReseller = 120;
                public const Int64 AccountType = 125;
                /// <summary>
                /// 130 and the run from 133 to 144 form the shared core of the four groups listed
                /// above. Within the run, the names alternate amount and count, first per customer
                /// over day, month and week and then per IP over day, week and month. Match them by
                /// name.
                /// </summary>
                public const Int64 UkashRisk = 130;
                public const Int64 UkashVelocityCustomerDayAmount = 133;
                public const Int64 UkashVelocityCustomerDayCount = 134;
                public const Int64 UkashVelocityCustomerMonthAmount = 135;
                public const Int64 UkashVelocityCustomerMonthCount = 136;
                public const Int64 UkashVelocityCustomerWeekAmount = 137;
                public const Int64 UkashVelocityCustomerWeekCount = 138;
                public const Int64 UkashVelocityIpDayAmount = 139;
                public const Int64 UkashVelocityIpDayCount = 140;
                public const Int64 UkashVelocityIpWeekAmount = 141;
                public const Int64 UkashVelocityIpWeekCount = 142;
                public const Int64 UkashVelocityIpMonthAmount = 143;
                public const Int64 UkashVelocityIpMonthCount = 144;
                public const Int64 VoucherAmount = 145;
                public const Int64 VoucherCurrency = 146;
                public const Int64 VoucherCountry = 230;
                public const Int64 AccountId = 233;
                public const Int64 PaymentMethod = 328;
                public const Int64 ResellerCreation = 338;
                public const Int64 LastVerifiedCliCountry = 383;
                public const Int64 ASN = 425;
                public const Int64 ResellerType = 441;
                public const Int64 USAccountCreation = 453;
                public const Int64 USAccountStatus = 461;
                public const Int64 CustomerAgeID = 469;
                public const Int64 UkashAccountUniqueAmounts = 478;
                public const Int64 UkashAccountUniqueCountries = 479;
                public const Int64 UkashAccountUniqueCurrencies = 480;
                public const Int64 VoucherNumber = 482;
                public const Int64 VoucherUkashCode = 483;
                public const Int64 UkashRejectedVelocityCustomerDayCount = 507;
                public const Int64 SetVelocity = 508;
                public const Int64 Blacklist = 516;
                public const Int64 RecurringType = 520;
                public const Int64 UserIsoCountry = 521;
                public const Int64 LastVerificationType = 523;
                public const Int64 EmailDomain = 533;
                public const Int64 EmailDomainId = 534;
                public const Int64 EmailVerified = 535;
                public const Int64 UserCreationPlatform = 538;
                public const Int64 fms_cbprom_part1 = 541;
                public const Int64 fms_cbprom_part2 = 542;
                public const Int64 DidRiskLast180DaysFMS = 544;
                public const Int64 fms_cbprom_part1_weight = 546;
                public const Int64 fms_cbprom_part2_weight = 547;
                public const Int64 PaymentId = 548;
                public const Int64 AccountBlacklisted = 549;
                public const Int64 fms_cbprom_calc = 550;
                public const Int64 PspAccountIsoCountry = 563;
                public const Int64 SubAccountId = 564;
                public const Int64 FMS_Ukash_cbprom = 603;
            }
            /// <summary>
            /// Eighteen ids: the shared core of 8, 9, 102, 111, 130 and 133 to 144, plus 507, which
            /// only this group and Payment_MayDoUkash list.
            /// </summary>
            public static class Payment_MayDoUkash_Customer
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 IpAddressInt = 102;
                public const Int64 WhiteListed = 111;
                public const Int64 UkashRisk = 130;
                public const Int64 UkashVelocityCustomerDayAmount = 133;
                public const Int64 UkashVelocityCustomerDayCount = 134;
                public const Int64 UkashVelocityCustomerMonthAmount = 135;
                public const Int64 UkashVelocityCustomerMonthCount = 136;
                public const Int64 UkashVelocityCustomerWeekAmount = 137;
                public const Int64 UkashVelocityCustomerWeekCount = 138;
                public const Int64 UkashVelocityIpDayAmount = 139;
                public const Int64 UkashVelocityIpDayCount = 140;
                public const Int64 UkashVelocityIpWeekAmount = 141;
                public const Int64 UkashVelocityIpWeekCount = 142;
                public const Int64 UkashVelocityIpMonthAmount = 143;
                public const Int64 UkashVelocityIpMonthCount = 144;
                public const Int64 UkashRejectedVelocityCustomerDayCount = 507;
            }
            /// <summary>
            /// Twenty-one ids: the shared core plus 37, 147, 338 and 441. 147 appears only here.
            /// Like Payment_MayDoUkash_WholeSale, it lists both 37 and 102.
            /// </summary>
            public static class Payment_MayDoUkash_NewReseller
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 IpAddress = 37;
                public const Int64 IpAddressInt = 102;
                public const Int64 WhiteListed = 111;
                public const Int64 UkashRisk = 130;
                public const Int64 UkashVelocityCustomerDayAmount = 133;
                public const Int64 UkashVelocityCustomerDayCount = 134;
                public const Int64 UkashVelocityCustomerMonthAmount = 135;
                public const Int64 UkashVelocityCustomerMonthCount = 136;
                public const Int64 UkashVelocityCustomerWeekAmount = 137;
                public const Int64 UkashVelocityCustomerWeekCount = 138;
                public const Int64 UkashVelocityIpDayAmount = 139;
                public const Int64 UkashVelocityIpDayCount = 140;
                public const Int64 UkashVelocityIpWeekAmount = 141;
                public const Int64 UkashVelocityIpWeekCount = 142;
                public const Int64 UkashVelocityIpMonthAmount = 143;
                public const Int64 UkashVelocityIpMonthCount = 144;
                public const Int64 IsNewReseller = 147;
                public const Int64 ResellerCreation = 338;
                public const Int64 ResellerType = 441;
            }
            /// <summary>
            /// Eleven ids. 131, 132 and 229 appear only here. 145, 146 and 230 are also in
            /// Payment_MayDoUkash and Payment_MayDoMCoinz. 37 and 102 are both listed.
            /// </summary>
            public static class Payment_MayDoUkash_Recalculate
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 IpAddress = 37;
                public const Int64 IpAddressInt = 102;
                public const Int64 WhiteListed = 111;
                public const Int64 UkashUniqueVoucherAmounts = 131;
                public const Int64 UkashUniqueVoucherCurrencies = 132;
                public const Int64 VoucherAmount = 145;
                public const Int64 VoucherCurrency = 146;
                public const Int64 UkashUsedCountries = 229;
                public const Int64 VoucherCountry = 230;
            }
            /// <summary>
            /// Nineteen ids: the shared core plus 37 and 83, and nothing that appears only here.
            /// </summary>
            public static class Payment_MayDoUkash_WholeSale
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 IpAddress = 37;
                public const Int64 IsWholesale = 83;
                public const Int64 IpAddressInt = 102;
                public const Int64 WhiteListed = 111;
                public const Int64 UkashRisk = 130;
                public const Int64 UkashVelocityCustomerDayAmount = 133;
                public const Int64 UkashVelocityCustomerDayCount = 134;
                public const Int64 UkashVelocityCustomerMonthAmount = 135;
                public const Int64 UkashVelocityCustomerMonthCount = 136;
                public const Int64 UkashVelocityCustomerWeekAmount = 137;
                public const Int64 UkashVelocityCustomerWeekCount = 138;
                public const Int64 UkashVelocityIpDayAmount = 139;
                public const Int64 UkashVelocityIpDayCount = 140;
                public const Int64 UkashVelocityIpWeekAmount = 141;
                public const Int64 UkashVelocityIpWeekCount = 142;
                public const Int64 UkashVelocityIpMonthAmount = 143;
                public const Int64 UkashVelocityIpMonthCount = 144;
            }
            /// <summary>
            /// Thirteen ids. 331, 333 and 335 appear only here. It contains all of
            /// Payment_IsPaymentFraud except 391, and 96 is shared with the two call-permission
            /// groups.
            /// </summary>
            public static class Payment_MayDoUnsuspiciousPayment
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 AccountCreationDate = 96;
                public const Int64 IpAddressInt = 102;
                public const Int64 AccountType = 125;
                public const Int64 SubAccountType = 155;
                public const Int64 IncassoAmount = 156;
                public const Int64 ISOCountry = 244;
                public const Int64 CreditAmount = 330;
                public const Int64 ExternalRef = 331;
                public const Int64 UBSaccountinfo_usedbefore = 333;
                public const Int64 RawData = 335;
                public const Int64 RawDataShort = 390;
            }
            /// <summary>
            /// Six ids: 8, 9, 123, 124, 125 and 126. 123 and 124 appear only here, while 122, the
            /// third id with a Zong prefix in AllAttributes, is in no group. 126 is also in
            /// Verification_IsVerificationCodeValid and Vnp_OutboundCarrier.
            /// </summary>
            public static class Payment_MayDoZong
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 ZongVelocityCliDay = 123;
                public const Int64 ZongVelocityCustomerDay = 124;
                public const Int64 AccountType = 125;
                public const Int64 Cli = 126;
            }
            /// <summary>
            /// Fifteen ids. It contains every id of Payment_MayAutoRecharge except 120. 121 and 127
            /// appear only here. With Payment_PayPal_MayEasyRecharge it shares 0, 8, 9, 102, 233
            /// and 564.
            /// </summary>
            public static class Payment_MayEasyRecharge
            {
                public const Int64 IpIsoCountryCode = 0;
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 IsoCountryCodeCCbin = 99;
                public const Int64 CcBin = 101;
                public const Int64 IpAddressInt = 102;
                public const Int64 CardHolder = 105;
                public const Int64 Cardnumber = 106;
                public const Int64 CreditCardVisible = 112;
                public const Int64 CreditCardExpireDate = 113;
                public const Int64 CreditCardInitalPresent = 121;
                public const Int64 StatusLastCCPayment = 127;
                public const Int64 AccountId = 233;
                public const Int64 PaymentMethod = 328;
                public const Int64 SubAccountId = 564;
            }
            /// <summary>
            /// Four ids: 8, 9, 102 and 120. The same four appear together in several larger groups,
            /// among them Payment_MayDoIDeal, Payment_MayDoNonRisk, Payment_MayDoMediumRisk and
            /// Payment_MayAutoRecharge.
            /// </summary>
            public static class Payment_MayGetFreeDays
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 IpAddressInt = 102;
                public const Int64 IsReseller = 120;
            }
            /// <summary>
            /// Shares its name with RuleSet.Payment_MayHighAmount. It is
            /// Payment_MayDoIntermediateAmount plus SelderoPlusPoints (114) and SelderoMinPoints
            /// (115).
            /// </summary>
            public static class Payment_MayHighAmount
            {
                /// <summary>
                /// Payment_MaydoRisk_OS keeps fifteen of these eighteen ids: it drops 0, 102 and
                /// 111 and adds 32 and 120. UserPointsCalculation is wholly contained in this set.
                /// </summary>
                public const Int64 IpIsoCountryCode = 0;
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 ClusterItem = 34;
                public const Int64 ClusterCluster = 35;
                public const Int64 ClusterLink = 36;
                public const Int64 Balance = 40;
                public const Int64 Rating = 42;
                public const Int64 Properties = 60;
                public const Int64 PaymentRiskExpireTime = 62;
                public const Int64 IsWholesale = 83;
                public const Int64 SelderoRingPoints = 89;
                public const Int64 IpAddressInt = 102;
                public const Int64 GMS_Blocks_CLIV2 = 108;
                public const Int64 GMS_Blocks_IPV2 = 109;
                public const Int64 WhiteListed = 111;
                public const Int64 SelderoPlusPoints = 114;
                public const Int64 SelderoMinPoints = 115;
            }
            /// <summary>
            /// Thirteen ids. 174 and 308 appear only here. 307 is shared with Payment_MayDoRisk
            /// alone, and 571 with the card and air-time groups.
            /// </summary>
            public static class Payment_MayLeaveOutCvc
            {
                public const Int64 IpIsoCountryCode = 0;
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 UserName = 11;
                public const Int64 IsoCountryCodeCCbin = 99;
                public const Int64 CcBin = 101;
                public const Int64 IpAddressInt = 102;
                public const Int64 Cardnumber = 106;
                public const Int64 NrOfRiskCountryLoginsLastWeek = 174;
                public const Int64 IPcountry_Firsttime = 307;
                public const Int64 Change_PassMail_Lasttime = 308;
                public const Int64 USAccountCreation = 453;
                public const Int64 LastRiskPurchaseUTC = 571;
            }
            /// <summary>
            /// Seventeen ids. 32 appears only here. Against Payment_MayHighAmount it lacks 0, 102
            /// and 111 and adds 32 and 120, and it contains all of UserPointsCalculation.
            /// </summary>
            public static class Payment_MaydoRisk_OS
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 PayAmount = 32;
                public const Int64 ClusterItem = 34;
                public const Int64 ClusterCluster = 35;
                public const Int64 ClusterLink = 36;
                public const Int64 Balance = 40;
                public const Int64 Rating = 42;
                public const Int64 Properties = 60;
                public const Int64 PaymentRiskExpireTime = 62;
                public const Int64 IsWholesale = 83;
                public const Int64 SelderoRingPoints = 89;
                public const Int64 GMS_Blocks_CLIV2 = 108;
                public const Int64 GMS_Blocks_IPV2 = 109;
                public const Int64 SelderoPlusPoints = 114;
                public const Int64 SelderoMinPoints = 115;
                public const Int64 IsReseller = 120;
            }
            /// <summary>
            /// Nine ids. 470 and 471 appear only here. It shares 0, 8, 9, 102, 233 and 564 with
            /// Payment_MayEasyRecharge but lists none of that group's card ids, and it has 125 in
            /// their place.
            /// </summary>
            public static class Payment_PayPal_MayEasyRecharge
            {
                public const Int64 IpIsoCountryCode = 0;
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 IpAddressInt = 102;
                public const Int64 AccountType = 125;
                public const Int64 AccountId = 233;
                public const Int64 AccountVisible = 470;
                public const Int64 StatusLastPPPayment = 471;
                public const Int64 SubAccountId = 564;
            }
            /// <summary>
            /// Fourteen ids. 173 appears only here. Most of the rest (34 to 36, 40, 42, 60, 62, 89,
            /// 108 and 109) also appear in Payment_MayHighAmount and Payment_MaydoRisk_OS.
            /// </summary>
            public static class Payment_logtest
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 ClusterItem = 34;
                public const Int64 ClusterCluster = 35;
                public const Int64 ClusterLink = 36;
                public const Int64 Balance = 40;
                public const Int64 Rating = 42;
                public const Int64 Properties = 60;
                public const Int64 PaymentRiskExpireTime = 62;
                public const Int64 SelderoRingPoints = 89;
                public const Int64 GMS_Blocks_CLIV2 = 108;
                public const Int64 GMS_Blocks_IPV2 = 109;
                public const Int64 LastVerifiedCli = 116;
                public const Int64 GMS_BlocksLastVerifiedCLI = 173;
            }
            /// <summary>
            /// Ten ids. 88 appears only here. It lists 108 as well, and it is one of the few groups
            /// with 8 and 9 but no 83.
            /// </summary>
            public static class SpCall_AllowRiskPrefix
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 ClusterItem = 34;
                public const Int64 ClusterCluster = 35;
                public const Int64 ClusterLink = 36;
                public const Int64 Rating = 42;
                public const Int64 Properties = 60;
                public const Int64 GMS_Blocks_CLI = 88;
                public const Int64 SelderoRingPoints = 89;
                public const Int64 GMS_Blocks_CLIV2 = 108;
            }
            /// <summary>
            /// Eight ids. 110 appears only here. 85 is shared with the two call-permission groups,
            /// and 108 and 109 with the high-amount and confirm-style payment groups.
            /// </summary>
            public static class SpCall_BadGmsCcBin
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 Properties = 60;
                public const Int64 IsWholesale = 83;
                public const Int64 UsedBadCCBinVelocity = 85;
                public const Int64 GMS_Blocks_CLIV2 = 108;
                public const Int64 GMS_Blocks_IPV2 = 109;
                public const Int64 GMS_SummaryV2 = 110;
            }
            /// <summary>
            /// Four ids in a row, 12 to 15, with no 8 or 9. 12 and 13 appear only here. 14 is
            /// shared with the call-permission groups, and 15 with
            /// Payment_IsRiskNonRiskRatioExceeded.
            /// </summary>
            public static class SpCall_BnrFraudCheck
            {
                public const Int64 IntLabelMatchTypeAnr = 12;
                public const Int64 IntLabelMatchTypeBnr = 13;
                public const Int64 CallType = 14;
                public const Int64 PaymentRisk = 15;
            }
            /// <summary>
            /// Fifty-six ids. SpCall_IsClickToCallAllowed shares forty-two of them. Only this group
            /// lists 1, 116, 383, 420, 460, 469, 496 to 499, 504, 537, 551 and 700 from that pair,
            /// and 497, 504, 537, 551 and 700 appear in no other group at all.
            /// </summary>
            public static class SpCall_IsCallAllowed
            {
                public const Int64 IpIsoCountryCode = 0;
                public const Int64 IpIsoCountryCodeExtended = 1;
                public const Int64 destination = 4;
                public const Int64 NrOfCallsPerBnr = 6;
                public const Int64 NrOfCallsPerUser = 7;
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 CallType = 14;
                public const Int64 ClusterItem = 34;
                public const Int64 ClusterCluster = 35;
                public const Int64 ClusterLink = 36;
                public const Int64 Properties = 60;
                public const Int64 PaymentRiskExpireTime = 62;
                public const Int64 IsWholesale = 83;
                public const Int64 UsedBadCCBinVelocity = 85;
                public const Int64 ASideDestination = 95;
                public const Int64 AccountCreationDate = 96;
                public const Int64 IpAddressInt = 102;
                public const Int64 Source = 104;
                public const Int64 LastVerifiedCli = 116;
                public const Int64 NrOfSimultaneousSipCallsPerUser = 271;
                public const Int64 TotalUniqueBnrsExceeded = 304;
                public const Int64 TotalUniqueBnrsPerUserVelocity = 305;
                public const Int64 TotalAllowedUniqueBnrsPerDay = 306;
                public const Int64 EndCause = 315;
                public const Int64 ChargeType = 316;
                public const Int64 BnrFraudBlock = 321;
                public const Int64 IsDemo = 324;
                public const Int64 MinDigits3ASide = 347;
                public const Int64 MinDigits4ASide = 348;
                public const Int64 InvalidASide = 349;
                public const Int64 MinDigits3BSide = 359;
                public const Int64 MinDigits4BSide = 360;
                public const Int64 InvalidBSide = 361;
                public const Int64 LastVerifiedCliCountry = 383;
                public const Int64 FreeTrialBNRsLimitExceeded = 387;
                public const Int64 FreeTrialBNRVelocity = 388;
                public const Int64 Destination_isocode = 420;
                public const Int64 CallTypeId = 424;
                public const Int64 ASN = 425;
                public const Int64 LastSuccessfulIpCountry = 434;
                public const Int64 NrOfFreePSTNOutCallsPerUser = 454;
                public const Int64 FreeCallLimitExceeded = 455;
                public const Int64 NrOfFreeNonPSTNOutCallsPerUser = 456;
                public const Int64 FritzboxUser = 460;
                public const Int64 ClientOutputDevice = 467;
                public const Int64 CustomerAgeID = 469;
                public const Int64 Trendwatcher_UserProfile_Exists = 496;
                public const Int64 Trendwatcher_UserProfile_KnownCalltype = 497;
                public const Int64 Trendwatcher_UserProfile_KnownCountry = 498;
                public const Int64 TrendWatcher_Userprofile_IgnoreChecking = 499;
                /// <summary>
                /// 504, 537 and 551 here, and 700 below, are used by this group alone. The other
                /// call group has neither these nor 116 and 383.
                /// </summary>
                public const Int64 prs_prefix = 504;
                public const Int64 Wholesale_palastinians = 537;
                public const Int64 VoiceFile = 551;
                public const Int64 UseDefaultCharge = 697;
                public const Int64 ForcedChargeType = 700;
            }
            /// <summary>
            /// Forty-seven ids. It has 311, 312, 313, 322 and 323, which no other group lists, and
            /// it lacks fourteen ids that SpCall_IsCallAllowed has. The remaining forty-two are
            /// common to both, so a change to any of them must be made in both classes.
            /// </summary>
            public static class SpCall_IsClickToCallAllowed
            {
                public const Int64 IpIsoCountryCode = 0;
                public const Int64 destination = 4;
                public const Int64 NrOfCallsPerBnr = 6;
                public const Int64 NrOfCallsPerUser = 7;
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 CallType = 14;
                public const Int64 ClusterItem = 34;
                public const Int64 ClusterCluster = 35;
                public const Int64 ClusterLink = 36;
                public const Int64 Properties = 60;
                public const Int64 PaymentRiskExpireTime = 62;
                public const Int64 IsWholesale = 83;
                public const Int64 UsedBadCCBinVelocity = 85;
                public const Int64 ASideDestination = 95;
                public const Int64 AccountCreationDate = 96;
                public const Int64 IpAddressInt = 102;
                public const Int64 Source = 104;
                public const Int64 NrOfSimultaneousSipCallsPerUser = 271;
                public const Int64 TotalUniqueBnrsExceeded = 304;
                public const Int64 TotalUniqueBnrsPerUserVelocity = 305;
                public const Int64 TotalAllowedUniqueBnrsPerDay = 306;
                public const Int64 ItemHitListHit = 311;
                public const Int64 LinkHitListHit = 312;
                public const Int64 ClusterHitListHit = 313;
                public const Int64 EndCause = 315;
                public const Int64 ChargeType = 316;
                public const Int64 BnrFraudBlock = 321;
                public const Int64 AnrFraudBlock = 322;
                public const Int64 AnrFraudHit = 323;
                public const Int64 IsDemo = 324;
                public const Int64 MinDigits3ASide = 347;
                public const Int64 MinDigits4ASide = 348;
                public const Int64 InvalidASide = 349;
                public const Int64 MinDigits3BSide = 359;
                public const Int64 MinDigits4BSide = 360;
                public const Int64 InvalidBSide = 361;
                public const Int64 FreeTrialBNRsLimitExceeded = 387;
                public const Int64 FreeTrialBNRVelocity = 388;
                public const Int64 CallTypeId = 424;
                public const Int64 ASN = 425;
                public const Int64 LastSuccessfulIpCountry = 434;
                public const Int64 NrOfFreePSTNOutCallsPerUser = 454;
                public const Int64 FreeCallLimitExceeded = 455;
                public const Int64 NrOfFreeNonPSTNOutCallsPerUser = 456;
                public const Int64 ClientOutputDevice = 467;
                public const Int64 UseDefaultCharge = 697;
            }
            /// <summary>
            /// Three ids: 6, 7 and 9. All three also appear in both call-permission groups. The
            /// group has no 8, unlike most groups that list 9.
            /// </summary>
            public static class SpCall_NrOfCallsPerBnrOrUser
            {
                public const Int64 NrOfCallsPerBnr = 6;
                public const Int64 NrOfCallsPerUser = 7;
                public const Int64 SelderoProduct = 9;
            }
            /// <summary>
            /// Fourteen ids. It contains every id of SpSms_SmsPerHourVelocity (0 to 4). 315 and 321
            /// are shared with the call-permission groups.
            /// </summary>
            public static class SpSms_IsSmsAllowed
            {
                public const Int64 IpIsoCountryCode = 0;
                public const Int64 IpIsoCountryCodeExtended = 1;
                public const Int64 UserTotalSmsCountPerHour = 2;
                public const Int64 IpTotalSmsCountPerHour = 3;
                public const Int64 destination = 4;
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 ClusterItem = 34;
                public const Int64 ClusterCluster = 35;
                public const Int64 ClusterLink = 36;
                public const Int64 IsWholesale = 83;
                public const Int64 IpAddressInt = 102;
                public const Int64 EndCause = 315;
                public const Int64 BnrFraudBlock = 321;
            }
            /// <summary>
            /// Four ids: 4, 5, 37 and 38. 5 and 38 appear only here, and like the short-code group
            /// it lists 37 rather than 102.
            /// </summary>
            public static class SpSms_SmsDemoBlock
            {
                public const Int64 destination = 4;
                public const Int64 DemoTotalSmsCountPerIp = 5;
                public const Int64 IpAddress = 37;
                public const Int64 DemoTotalSmsSumPerIp = 38;
            }
            /// <summary>
            /// Five ids, 0 to 4, all of them also in SpSms_IsSmsAllowed. 2 and 3 appear only in
            /// these two SMS groups.
            /// </summary>
            public static class SpSms_SmsPerHourVelocity
            {
                public const Int64 IpIsoCountryCode = 0;
                public const Int64 IpIsoCountryCodeExtended = 1;
                public const Int64 UserTotalSmsCountPerHour = 2;
                public const Int64 IpTotalSmsCountPerHour = 3;
                public const Int64 destination = 4;
            }
            /// <summary>
            /// Three ids: 8, 9 and 89. Its RuleSet value is the plain member name. 89 also sits in
            /// groups such as Payment_MayDoRisk and UserPointsCalculation, so a value read here is
            /// the number those groups use.
            /// </summary>
            public static class Test
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 SelderoRingPoints = 89;
            }
            /// <summary>
            /// Three ids: 8, 9 and 40. RuleSet's member of the same name supplies this set's text,
            /// and that value is not the class name, so take the key from RuleSet.
            /// </summary>
            public static class Test_Martien
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 Balance = 40;
            }
            /// <summary>
            /// Four ids: 102, 116, 310 and 383. 310 appears only here. As with the group above,
            /// RuleSet's same-named member gives the set's text, and it differs from the class
            /// name.
            /// </summary>
            public static class Test_mark
            {
                public const Int64 IpAddressInt = 102;
                public const Int64 LastVerifiedCli = 116;
                public const Int64 IpAddressInt_GMS = 310;
                public const Int64 LastVerifiedCliCountry = 383;
            }
            /// <summary>
            /// Nine ids, all also in Payment_IsCCAllowed, Payment_MayHighAmount and
            /// Payment_MaydoRisk_OS. It is the only group whose ids are all drawn from 8, 9, 34 to
            /// 36, 42, 89, 114 and 115.
            /// </summary>
            public static class UserPointsCalculation
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 ClusterItem = 34;
                public const Int64 ClusterCluster = 35;
                public const Int64 ClusterLink = 36;
                public const Int64 Rating = 42;
                public const Int64 SelderoRingPoints = 89;
                public const Int64 SelderoPlusPoints = 114;
                public const Int64 SelderoMinPoints = 115;
            }
            /// <summary>
            /// Sixteen ids. It contains all of UserServer_ValidatePassword. 443, 446, 450, 451, 452
            /// and 457 appear only here, and it lists 37 and 102 together.
            /// </summary>
            public static class UserServer_ValidateAccountCreation
            {
                public const Int64 IpIsoCountryCodeExtended = 1;
                public const Int64 SelderoProduct = 9;
                public const Int64 UserName = 11;
                public const Int64 IpAddress = 37;
                public const Int64 IpAddressInt = 102;
                public const Int64 WhiteListed = 111;
                public const Int64 ISOCountry = 244;
                public const Int64 Password = 301;
                public const Int64 PasswordReservedWord = 440;
                public const Int64 MacAddress = 443;
                public const Int64 IpMacBlock = 446;
                public const Int64 ResellerUsername = 450;
                public const Int64 ResellerSelderoProduct = 451;
                public const Int64 ResellerSelderoCustomerNr = 452;
                public const Int64 SocialMediaAccount = 457;
                public const Int64 PasswordInResetAccount = 560;
            }
            /// <summary>
            /// Six ids: 11, 102, 111, 301, 440 and 560, all of them also in
            /// UserServer_ValidateAccountCreation. 301, 440 and 560 appear only in these two
            /// groups.
            /// </summary>
            public static class UserServer_ValidatePassword
            {
                public const Int64 UserName = 11;
                public const Int64 IpAddressInt = 102;
                public const Int64 WhiteListed = 111;
                public const Int64 Password = 301;
                public const Int64 PasswordReservedWord = 440;
                public const Int64 PasswordInResetAccount = 560;
            }
            /// <summary>
            /// Two ids: 11 and 302. 302 appears only here. It shares nothing with
            /// UserServer_ValidatePassword except 11.
            /// </summary>
            public static class UserServer_ValidatePincode
            {
                public const Int64 UserName = 11;
                public const Int64 Pincode = 302;
            }
            /// <summary>
            /// Thirteen ids. User_MayLogon holds all of them except 462, which appears only here.
            /// 309, 381, 382 and 439 appear only in these two login groups.
            /// </summary>
            public static class User_MayLogOnToMyAccount
            {
                public const Int64 IpIsoCountryCode = 0;
                public const Int64 IpIsoCountryCodeExtended = 1;
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 UserName = 11;
                public const Int64 IpAddressInt = 102;
                public const Int64 WhiteListed = 111;
                public const Int64 IpFailedLoginPromilage = 309;
                public const Int64 CaptchaRequired = 381;
                public const Int64 CaptchaUsed = 382;
                public const Int64 IpBlockedInEdgeRouterTable = 439;
                public const Int64 NawIsoCountry = 459;
                public const Int64 wxxcustomernr_dbs = 462;
            }
            /// <summary>
            /// Nineteen ids. It contains every id of User_MayLogOnToMyAccount except 462. 500, 545,
            /// 559, 568, 569 and 604 appear only here.
            /// </summary>
            public static class User_MayLogon
            {
                public const Int64 IpIsoCountryCode = 0;
                public const Int64 IpIsoCountryCodeExtended = 1;
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 UserName = 11;
                public const Int64 IpAddressInt = 102;
                public const Int64 WhiteListed = 111;
                public const Int64 IpFailedLoginPromilage = 309;
                public const Int64 CaptchaRequired = 381;
                public const Int64 CaptchaUsed = 382;
                public const Int64 IpBlockedInEdgeRouterTable = 439;
                public const Int64 NawIsoCountry = 459;
                public const Int64 LocalStorageId = 492;
                public const Int64 Platform = 500;
                public const Int64 TwoFactorAuthenticationRequired = 545;
                public const Int64 TwoFactorAuthenticationPhonenrCapable = 559;
                public const Int64 Trendwatcher_userProfile_maylogin = 568;
                public const Int64 Trendwatcher_userProfile_exists_maylogin = 569;
                public const Int64 LocalStorageId_Profile_Exist = 604;
            }
            /// <summary>
            /// Eighteen ids. 522, 626 to 631, 642, 643 and 701 to 704 appear only here. 615 is
            /// shared with Verification_MayVerify, and 126 with Payment_MayDoZong and
            /// Vnp_OutboundCarrier.
            /// </summary>
            public static class Verification_IsVerificationCodeValid
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 UserName = 11;
                public const Int64 Cli = 126;
                public const Int64 VerificationType = 522;
                public const Int64 Verification_Velocity_CLIString_Long = 615;
                public const Int64 VerificationVelocityCodeAttemptCLIDay = 626;
                public const Int64 VerificationVelocityCodeAttemptCLIMonth = 627;
                public const Int64 VerificationVelocityCodeAttemptUserNameDay = 628;
                public const Int64 VerificationVelocityCodeAttemptUserNameMonth = 629;
                public const Int64 VerificationCodeValid = 630;
                public const Int64 VerificationCode = 631;
                public const Int64 SmsCarrier = 642;
                public const Int64 VerificationCreationTimeStamp = 643;
                public const Int64 VerificationCodeMobileValid = 701;
                public const Int64 VerificationCreationMobileTimeStamp = 702;
                public const Int64 SmsCarrierMobile = 703;
                public const Int64 VerificationTypeMobile = 704;
            }
            /// <summary>
            /// Twenty-six ids. 272, 273, 510, 645, 646, 693 and 694 appear only here. Every id of
            /// Payment_DetermineVATCountry apart from that group's own four is also listed here.
            /// </summary>
            public static class Verification_IsVerificationValid
            {
                public const Int64 IpIsoCountryCode = 0;
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 IsWholesale = 83;
                public const Int64 IpAddressInt = 102;
                public const Int64 WhiteListed = 111;
                public const Int64 LastVerifiedCli = 116;
                public const Int64 IsReseller = 120;
                public const Int64 LastVerifiedForPayment = 272;
                public const Int64 VerifiedForPayment = 273;
                public const Int64 PaymentMethod = 328;
                public const Int64 LastVerifiedCliCountry = 383;
                public const Int64 ASN = 425;
                public const Int64 USAccountCreation = 453;
                public const Int64 NawIsoCountry = 459;
                public const Int64 CustomerAgeID = 469;
                public const Int64 NawIsoCountryIsEU = 509;
                public const Int64 PaymentMethodRiskType = 510;
                public const Int64 EmailDomainId = 534;
                public const Int64 EmailVerified = 535;
                public const Int64 UserCreationPlatform = 538;
                public const Int64 LastPurchaseUTC = 570;
                public const Int64 fms_cbprom_vfs = 645;
                public const Int64 fms_cbprom_vfs_weight = 646;
                public const Int64 LastPaymentAttemptWasRisk = 693;
                public const Int64 LastPaymentRejectedWithoutVelocity = 694;
            }
            /// <summary>
            /// Twenty-four ids. 606, 607, 609 to 614, 616 to 625 and 644 appear only here, and 615
            /// is shared with Verification_IsVerificationCodeValid. The other verification group
            /// starts its velocity run at 626, right after this group's run ends at 625.
            /// </summary>
            public static class Verification_MayVerify
            {
                public const Int64 destination = 4;
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 UserName = 11;
                public const Int64 Blocked_PRS_Prefix = 606;
                public const Int64 Invalid_PRS_Prefix = 607;
                public const Int64 Blocked_Verify_Prefix = 609;
                public const Int64 Blocked_BNR_Fraud_Prefix = 610;
                public const Int64 Cluster_Hitlist_CLI_String = 611;
                public const Int64 Cluster_Hitlist_CLI_Item = 612;
                public const Int64 Cluster_Hitlist_CLI_Link = 613;
                public const Int64 Cluster_Hitlist_CLI_Cluster = 614;
                public const Int64 Verification_Velocity_CLIString_Long = 615;
                public const Int64 Verification_Velocity_CLIString_Short = 616;
                public const Int64 VerificationVelocityAttemptCLILongDay = 617;
                public const Int64 VerificationVelocityAttemptCLIShortDay = 618;
                public const Int64 VerificationVelocityAttemptUserNameDay = 619;
                public const Int64 VerificationVelocitySuccessCLILongDay = 620;
                public const Int64 VerificationVelocitySuccessCLILongMonth = 621;
                public const Int64 VerificationVelocitySuccessCLIShortDay = 622;
                public const Int64 VerificationVelocitySuccessCLIShortMonth = 623;
                public const Int64 VerificationVelocitySuccessUserNameDay = 624;
                public const Int64 VerificationVelocitySuccessUserNameMonth = 625;
                public const Int64 SkipVelocities = 644;
            }
            /// <summary>
            /// Three ids: 126, 529 and 530. 529 and 530 appear only here.
            /// </summary>
            public static class Vnp_OutboundCarrier
            {
                public const Int64 Cli = 126;
                public const Int64 Ddi = 529;
                public const Int64 DPC = 530;
            }
            /// <summary>
            /// Eleven ids. 737 appears only here. 145 is also in the voucher-style payment groups,
            /// and 503 in the air-time and money-transfer groups.
            /// </summary>
            public static class Voucher_MayCreateVoucher
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 UserName = 11;
                public const Int64 ClusterItem = 34;
                public const Int64 ClusterCluster = 35;
                public const Int64 ClusterLink = 36;
                public const Int64 Balance = 40;
                public const Int64 IsReseller = 120;
                public const Int64 VoucherAmount = 145;
                public const Int64 UserHasChargedSessions = 503;
                public const Int64 VoucherQuantity = 737;
            }
            /// <summary>
            /// Eight ids. 735 and 738 appear only here. 728 to 730 are shared with
            /// Payment_MayDoMoneyTransfer, which holds 731 where this group has 738.
            /// </summary>
            public static class Voucher_MayRedeemVoucher
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 IsReseller = 120;
                public const Int64 FriendSelderoCustomerNr = 728;
                public const Int64 FriendSelderoProductNr = 729;
                public const Int64 FriendResellerType = 730;
                public const Int64 VoucherNumberInt = 735;
                public const Int64 ReceiveCrossLabelAllowed = 738;
            }
            /// <summary>
            /// Two ids, 102 and 111. Every group in this file that lists 111 also lists 102, so
            /// this pair is contained in each of them.
            /// </summary>
            public static class WhiteListCheck
            {
                public const Int64 IpAddressInt = 102;
                public const Int64 WhiteListed = 111;
            }
            /// <summary>
            /// Four ids: 8, 9, 93 and 94. 93 and 94 appear only here.
            /// </summary>
            public static class WholeSaleRiskAllowed
            {
                public const Int64 SelderoCustomerNr = 8;
                public const Int64 SelderoProduct = 9;
                public const Int64 DepositAmountNonRiskCents = 93;
                public const Int64 DepositAmountRiskCents = 94;
            }
        }

        /// <summary>
        /// Every id that Attributes.ToString knows, as Int32 consts in ascending order with the
        /// same gaps as the switch (28, 30, 31, 66, 100 and so on). The values equal those in the
        /// Attributes groups, but the types differ: Int32 here, Int64 there. A member here need not
        /// belong to any group, and ToString still names it.
        /// </summary>
        public static class AllAttributes
        {
            /// <summary>
            /// An Int32 constant here widens to Int64 without a cast, so it can be passed to
            /// ToString or compared with a group constant: 102 == 102L is true. Going the other
            /// way, a group's Int64 constant needs an explicit cast to go into an Int32 variable.
            /// </summary>
            public const Int32 IpIsoCountryCode = 0;
            public const Int32 IpIsoCountryCodeExtended = 1;
            public const Int32 UserTotalSmsCountPerHour = 2;
            public const Int32 IpTotalSmsCountPerHour = 3;
            public const Int32 destination = 4;
            public const Int32 DemoTotalSmsCountPerIp = 5;
            public const Int32 NrOfCallsPerBnr = 6;
            public const Int32 NrOfCallsPerUser = 7;
            public const Int32 SelderoCustomerNr = 8;
            public const Int32 SelderoProduct = 9;
            /// <summary>
            /// Id 10 is one of many ids named here that no group class lists. ToString(10) still
            /// returns its name, since the switch covers every member of this class.
            /// </summary>
            public const Int32 Brand = 10;
            public const Int32 UserName = 11;
            public const Int32 IntLabelMatchTypeAnr = 12;
            public const Int32 IntLabelMatchTypeBnr = 13;
            public const Int32 CallType = 14;
            public const Int32 PaymentRisk = 15;
            public const Int32 guusisgek = 16;
            public const Int32 PaymentAccountAmount30DaysSum = 17;
            public const Int32 PaymentAccountAmount30DaysCount = 18;
            public const Int32 PaymentEmailAmount30DaysSum = 19;
            public const Int32 PaymentEmailAmount30DaysCount = 20;
            public const Int32 PaymentAccountAmountDaySum = 21;
            public const Int32 PaymentAccountAmountDayCount = 22;
            public const Int32 PaymentEmailAmountDaySum = 23;
            public const Int32 PaymentEmailAmountDayCount = 24;
            public const Int32 PaymentRiskExpiry = 25;
            public const Int32 CurrentTimestamp = 26;
            public const Int32 intWXXring = 27;
            public const Int32 UserBalance = 29;
            public const Int32 PayAmount = 32;
            public const Int32 UserEmail = 33;
            public const Int32 ClusterItem = 34;
            public const Int32 ClusterCluster = 35;
            public const Int32 ClusterLink = 36;
            public const Int32 IpAddress = 37;
            public const Int32 DemoTotalSmsSumPerIp = 38;
            public const Int32 Condition = 39;
            public const Int32 Balance = 40;
            public const Int32 PayType = 41;
            public const Int32 Rating = 42;
            public const Int32 UserType = 43;
            public const Int32 Currency = 44;
            public const Int32 TotalDayAmount = 45;
            public const Int32 TotalWeekAmount = 46;
            public const Int32 TotalDayDuration = 47;
            public const Int32 TotalWeekDuration = 48;
            public const Int32 TransCount = 49;
            public const Int32 FreeCount = 50;
            public const Int32 FreeDayDuration = 51;
            public const Int32 FreeWeekDuration = 52;
            public const Int32 TransAmountSum = 53;
            public const Int32 TransDurationSum = 54;
            public const Int32 FreeDurationSum = 55;
            public const Int32 LastTransDate = 56;
            public const Int32 Blacklisted = 57;
            public const Int32 CreditExpireDate = 58;
            public const Int32 FreeCallExpireTime = 59;
            public const Int32 Properties = 60;
            public const Int32 AutoPrepay = 61;
            public const Int32 PaymentRiskExpireTime = 62;
            public const Int32 Purchase_DayAmount = 63;
            public const Int32 Purchase_WeekAmount = 64;
            public const Int32 Purchase_Sum = 65;
            public const Int32 NAW_Title = 67;
            public const Int32 NAW_FirstName = 68;
            public const Int32 NAW_SurName = 69;
            public const Int32 NAW_StreetName = 70;
            public const Int32 NAW_HouseNr = 71;
            public const Int32 NAW_ZipCode = 72;
            public const Int32 NAW_City = 73;
            public const Int32 NAW_CountryID = 74;
            public const Int32 NAW_County = 75;
            public const Int32 NAW_HouseName = 76;
            public const Int32 NAW_FlatNr = 77;
            public const Int32 NAW_PhoneNr = 78;
            public const Int32 NAW_Gsm = 79;
            public const Int32 NAW_AreaID = 80;
            public const Int32 PayPalPayments_Customer = 81;
            public const Int32 Recurring = 82;
            public const Int32 IsWholesale = 83;
            public const Int32 GMS_Blocks = 84;
            public const Int32 UsedBadCCBinVelocity = 85;
            public const Int32 GMS_Summary = 86;
            public const Int32 GMS_Blocks_IP = 87;
            public const Int32 GMS_Blocks_CLI = 88;
            public const Int32 SelderoRingPoints = 89;
            public const Int32 PrivilegeName = 90;
            public const Int32 PrivilegeValue = 91;
            public const Int32 HasOver50PercRisk = 92;
            public const Int32 DepositAmountNonRiskCents = 93;
            public const Int32 DepositAmountRiskCents = 94;
            public const Int32 ASideDestination = 95;
            public const Int32 AccountCreationDate = 96;
            public const Int32 Purchase_LastDate = 97;
            public const Int32 GMS_BlocksV2 = 98;
            public const Int32 IsoCountryCodeCCbin = 99;
            public const Int32 CcBin = 101;
            public const Int32 IpAddressInt = 102;
            public const Int32 VerifiedCli = 103;
            public const Int32 Source = 104;
            public const Int32 CardHolder = 105;
            public const Int32 Cardnumber = 106;
            public const Int32 CcIsOwnedByUser = 107;
            public const Int32 GMS_Blocks_CLIV2 = 108;
            public const Int32 GMS_Blocks_IPV2 = 109;
            public const Int32 GMS_SummaryV2 = 110;
            public const Int32 WhiteListed = 111;
            public const Int32 CreditCardVisible = 112;
            public const Int32 CreditCardExpireDate = 113;
            public const Int32 SelderoPlusPoints = 114;
            public const Int32 SelderoMinPoints = 115;
            public const Int32 LastVerifiedCli = 116;
            public const Int32 UniqueCards = 117;
            public const Int32 UniqueCountries = 118;
            public const Int32 UniqueCCBin = 119;
            public const Int32 IsReseller = 120;
            public const Int32 CreditCardInitalPresent = 121;
            public const Int32 ZongVelocityDay = 122;
            public const Int32 ZongVelocityCliDay = 123;
            public const Int32 ZongVelocityCustomerDay = 124;
            public const Int32 AccountType = 125;
            public const Int32 Cli = 126;
            public const Int32 StatusLastCCPayment = 127;
            public const Int32 PurchaseInfoDay = 128;
            public const Int32 PurchaseInfoWeek = 129;
            public const Int32 UkashRisk = 130;
            public const Int32 UkashUniqueVoucherAmounts = 131;
            public const Int32 UkashUniqueVoucherCurrencies = 132;
            public const Int32 UkashVelocityCustomerDayAmount = 133;
            public const Int32 UkashVelocityCustomerDayCount = 134;
            public const Int32 UkashVelocityCustomerMonthAmount = 135;
            public const Int32 UkashVelocityCustomerMonthCount = 136;
            public const Int32 UkashVelocityCustomerWeekAmount = 137;
            public const Int32 UkashVelocityCustomerWeekCount = 138;
            public const Int32 UkashVelocityIpDayAmount = 139;
            public const Int32 UkashVelocityIpDayCount = 140;
            public const Int32 UkashVelocityIpWeekAmount = 141;
            public const Int32 UkashVelocityIpWeekCount = 142;
            public const Int32 UkashVelocityIpMonthAmount = 143;
            public const Int32 UkashVelocityIpMonthCount = 144;
            public const Int32 VoucherAmount = 145;
            public const Int32 VoucherCurrency = 146;
            public const Int32 IsNewReseller = 147;
            public const Int32 EMailAddress = 148;
            public const Int32 CK1 = 149;
            public const Int32 CK2 = 150;
            public const Int32 CK3 = 151;
            public const Int32 CK4 = 152;
            public const Int32 CK5 = 153;
            public const Int32 CK0 = 154;
            public const Int32 SubAccountType = 155;
            public const Int32 IncassoAmount = 156;
            public const Int32 MaxAmount = 157;
            public const Int32 MinAmount = 158;
            public const Int32 PaymentIpBlock = 159;
            public const Int32 AppleVelocityCustomerDayAmount = 160;
            public const Int32 AppleVelocityCustomerDayCount = 161;
            public const Int32 AppleVelocityCustomerMonthCount = 162;
            public const Int32 AppleVelocityCustomerMonthAmount = 163;
            public const Int32 AppleVelocityCustomerWeekAmount = 164;
            public const Int32 AppleVelocityCustomerWeekCount = 165;
            public const Int32 AppleVelocityDeviceDayCount = 166;
            public const Int32 AppleVelocityDeviceDayAmount = 167;
            public const Int32 AppleVelocityDeviceWeekAmount = 168;
            public const Int32 AppleVelocityDeviceWeekCount = 169;
            public const Int32 AppleVelocityDeviceMonthCount = 170;
            public const Int32 AppleVelocityDeviceMonthAmount = 171;
            public const Int32 DeviceId = 172;
            public const Int32 GMS_BlocksLastVerifiedCLI = 173;
            public const Int32 NrOfRiskCountryLoginsLastWeek = 174;
            public const Int32 NewExclPayAmount = 175;
            public const Int32 NotificationRiskNonRiskRatioStarted = 176;
            public const Int32 OrderCode = 177;
            public const Int32 TotalExclNonRiskAmount = 178;
            public const Int32 TotalExclRiskAmount = 179;
            public const Int32 RiskNonRiskRatioStarted = 180;
            public const Int32 TotalExclNonRiskAmountWithoutOrderCode = 181;
            public const Int32 TotalExclRiskAmountWithoutOrderCode = 182;
            public const Int32 TotalExclNonRiskAmount_LastWeek = 183;
            public const Int32 TotalExclRiskAmount_LastWeek = 184;
            public const Int32 TotalExclAmount_LastWeek = 185;
            public const Int32 TotalExclNonRiskAmount_Last30Days = 186;
            public const Int32 TotalExclRiskAmount_Last30Days = 187;
            public const Int32 TotalExclAmount_Last30Days = 188;
            public const Int32 CliLinkAttribute = 189;
            public const Int32 CliClusterAttribute = 190;
            public const Int32 CliItemAttribute = 191;
            public const Int32 GoogleVelocityCustomerDayAmount = 192;
            public const Int32 GoogleVelocityCustomerDayCount = 193;
            public const Int32 GoogleVelocityCustomerWeekAmount = 194;
            public const Int32 GoogleVelocityCustomerWeekCount = 195;
            public const Int32 GoogleVelocityCustomerMonthAmount = 196;
            public const Int32 GoogleVelocityCustomerMonthCount = 197;
            public const Int32 GoogleVelocityDeviceDayAmount = 198;
            public const Int32 GoogleVelocityDeviceWeekAmount = 199;
            public const Int32 GoogleVelocityDeviceMonthAmount = 200;
            public const Int32 GoogleVelocityDeviceDayCount = 201;
            public const Int32 GoogleVelocityDeviceWeekCount = 202;
            public const Int32 GoogleVelocityDeviceMonthCount = 203;
            /// <summary>
            /// 204 to 216 skip 208 here exactly as in the switch. Code that walks the customer
            /// velocity run should list these constants by name, since an offset loop would produce
            /// 208, which has no member.
            /// </summary>
            public const Int32 RiskPaymentVelocityCustomerDayAmountFailed = 204;
            public const Int32 RiskPaymentVelocityCustomerDayAmountSuccess = 205;
            public const Int32 RiskPaymentVelocityCustomerDayCountFailed = 206;
            public const Int32 RiskPaymentVelocityCustomerDayCountSuccess = 207;
            public const Int32 RiskPaymentVelocityCustomerWeekAmountFailed = 209;
            public const Int32 RiskPaymentVelocityCustomerWeekAmountSuccess = 210;
            public const Int32 RiskPaymentVelocityCustomerWeekCountFailed = 211;
            public const Int32 RiskPaymentVelocityCustomerWeekCountSuccess = 212;
            public const Int32 RiskPaymentVelocityCustomerMonthAmountFailed = 213;
            public const Int32 RiskPaymentVelocityCustomerMonthAmountSuccess = 214;
            public const Int32 RiskPaymentVelocityCustomerMonthCountFailed = 215;
            public const Int32 RiskPaymentVelocityCustomerMonthCountSuccess = 216;
            public const Int32 CCListAttribute = 217;
            public const Int32 TestAttrib2 = 218;
            public const Int32 RiskPaymentVelocityAccountDayCount = 219;
            public const Int32 RiskPaymentVelocityAccountWeekCount = 220;
            public const Int32 RiskPaymentVelocityAccountMonthCount = 221;
            public const Int32 RiskPaymentVelocityAccountDayAmount = 222;
            public const Int32 RiskPaymentVelocityAccountWeekAmount = 223;
            public const Int32 RiskPaymentVelocityAccountMonthAmount = 224;
            public const Int32 ClusterString = 225;
            public const Int32 ClusterItemCC = 226;
            public const Int32 ClusterLinkCC = 227;
            public const Int32 ClusterClusterCC = 228;
            public const Int32 UkashUsedCountries = 229;
            public const Int32 VoucherCountry = 230;
            public const Int32 AccountClientId = 231;
            public const Int32 AccountClientIdsCount = 232;
            public const Int32 AccountId = 233;
            public const Int32 AccountsPerCustomerLimit = 234;
            public const Int32 AllowedCountries = 235;
            public const Int32 CheckAllowedCountry = 236;
            public const Int32 ClientAccountId = 237;
            public const Int32 ClientAccountIdsCount = 238;
            public const Int32 ClientId = 239;
            public const Int32 CompanyId = 240;
            public const Int32 CustomerLinkCreation = 241;
            public const Int32 CustomersPerAccountLimit = 242;
            public const Int32 HasCustomerLink = 243;
            public const Int32 ISOCountry = 244;
            public const Int32 Limit_DTAccountUsed = 245;
            public const Int32 Limit_DTTooManyAccounts = 246;
            public const Int32 GoodOrBestBuyer = 247;
            public const Int32 WholeSale = 248;
            public const Int32 TotalNonRiskAmountEver = 249;
            public const Int32 TotalRiskAmountEver = 250;
            public const Int32 AccountsPerCustomerCount = 251;
            public const Int32 CustomersPerAccountCount = 252;
            public const Int32 RiskPaymentVelocityAccountDayAmountFailed = 254;
            public const Int32 RiskPaymentVelocityAccountWeekAmountFailed = 255;
            public const Int32 RiskPaymentVelocityAccountMonthAmountFailed = 256;
            public const Int32 RiskPaymentVelocityAccountDayAmountSuccess = 257;
            public const Int32 RiskPaymentVelocityAccountWeekAmountSuccess = 258;
            public const Int32 RiskPaymentVelocityAccountMonthAmountSuccess = 259;
            public const Int32 RiskPaymentVelocityAccountDayCountFailed = 260;
            public const Int32 RiskPaymentVelocityAccountWeekCountFailed = 261;
            public const Int32 RiskPaymentVelocityAccountMonthCountFailed = 262;
            public const Int32 RiskPaymentVelocityAccountDayCountSuccess = 263;
            public const Int32 RiskPaymentVelocityAccountWeekCountSuccess = 264;
            public const Int32 RiskPaymentVelocityAccountMonthCountSuccess = 265;
            public const Int32 VerifiedCountries = 266;
            public const Int32 AccountISOCountry = 267;
            public const Int32 PaymentRiskExpired = 268;
            public const Int32 TotalExclRiskAmountWithoutOrderCodeEver = 269;
            public const Int32 TotalExclNonRiskAmountWithoutOrderCodeEver = 270;
            public const Int32 NrOfSimultaneousSipCallsPerUser = 271;
            public const Int32 LastVerifiedForPayment = 272;
            public const Int32 VerifiedForPayment = 273;
            public const Int32 AccountVelocityString = 274;
            public const Int32 FirstPurchase = 279;
            public const Int32 LastPurchase = 280;
            public const Int32 TotalAmountEver = 281;
            public const Int32 TotalPurchasesCount = 282;
            public const Int32 LastRiskPurchase = 283;
            public const Int32 card_firstused = 284;
            public const Int32 card_lastused = 285;
            public const Int32 lastriskpurchase_washighamount = 286;
            public const Int32 TotalRiskAmountSincePayrisk = 287;
            public const Int32 TotalNonRiskAmountSincePayrisk = 288;
            public const Int32 MoneyBookersID = 289;
            public const Int32 PayPalID = 290;
            public const Int32 CustomerLinkLastUsed = 291;
            public const Int32 ClusterItemPayPal = 292;
            public const Int32 ClusterLinkPayPal = 293;
            public const Int32 ClusterItemMBK = 294;
            public const Int32 ClusterLinkMBK = 295;
            public const Int32 ClusterClusterPayPal = 296;
            public const Int32 ClusterClusterMBK = 297;
            public const Int32 ClusterClusterEmail = 298;
            public const Int32 ClusterItemEmail = 299;
            public const Int32 ClusterLinkEmail = 300;
            public const Int32 Password = 301;
            public const Int32 Pincode = 302;
            public const Int32 MaxAllowedRiskAmount = 303;
            public const Int32 TotalUniqueBnrsExceeded = 304;
            public const Int32 TotalUniqueBnrsPerUserVelocity = 305;
            public const Int32 TotalAllowedUniqueBnrsPerDay = 306;
            public const Int32 IPcountry_Firsttime = 307;
            public const Int32 Change_PassMail_Lasttime = 308;
            public const Int32 IpFailedLoginPromilage = 309;
            public const Int32 IpAddressInt_GMS = 310;
            public const Int32 ItemHitListHit = 311;
            public const Int32 LinkHitListHit = 312;
            public const Int32 ClusterHitListHit = 313;
            public const Int32 EndCause = 315;
            public const Int32 ChargeType = 316;
            public const Int32 ShortCodeAutoLoginFailedDay = 317;
            public const Int32 ShortCodeAutoLoginFailedHour = 318;
            public const Int32 ShortCodeAutoLoginSuccessHour = 319;
            public const Int32 MaxAllowedNonRiskAmount = 320;
            public const Int32 BnrFraudBlock = 321;
            public const Int32 AnrFraudBlock = 322;
            public const Int32 AnrFraudHit = 323;
            public const Int32 IsDemo = 324;
            public const Int32 SetPaymentRuleHitVelocity = 326;
            public const Int32 PaymentVelocityRuleHit = 327;
            public const Int32 PaymentMethod = 328;
            public const Int32 PaymentMethodType = 329;
            public const Int32 CreditAmount = 330;
            public const Int32 ExternalRef = 331;
            public const Int32 GmsFastCbs = 332;
            public const Int32 UBSaccountinfo_usedbefore = 333;
            public const Int32 RiskPaymentVelocityCustomerDayCountRejected = 334;
            public const Int32 RawData = 335;
            public const Int32 NrOfCashuPayments = 336;
            public const Int32 ResellerCreation = 338;
            public const Int32 FirstPurchaseNG = 339;
            public const Int32 LastRiskPurchaseNG = 340;
            public const Int32 TotalAmountEverNG = 341;
            public const Int32 TotalNonRiskAmountEverNG = 342;
            public const Int32 TotalNonRiskAmountSincePayriskNG = 343;
            public const Int32 TotalPurchasesCountNG = 344;
            public const Int32 TotalRiskAmountEverNG = 345;
            public const Int32 TotalRiskAmountSincePayriskNG = 346;
            public const Int32 MinDigits3ASide = 347;
            public const Int32 MinDigits4ASide = 348;
            public const Int32 InvalidASide = 349;
            public const Int32 TotalExclNonRiskAmount_LastWeekNG = 353;
            public const Int32 TotalExclRiskAmount_LastWeekNG = 354;
            public const Int32 TotalExclAmount_LastWeekNG = 355;
            public const Int32 TotalExclNonRiskAmount_Last30DaysNG = 356;
            public const Int32 TotalExclRiskAmount_Last30DaysNG = 357;
            public const Int32 TotalExclAmount_Last30DaysNG = 358;
            public const Int32 MinDigits3BSide = 359;
            public const Int32 MinDigits4BSide = 360;
            public const Int32 InvalidBSide = 361;
            public const Int32 TotalExclRiskAmount_20120520NG = 362;
            public const Int32 TotalExclNonRiskAmount_20120520NG = 363;
            public const Int32 TotalExclAmount_20120520NG = 364;
            public const Int32 TotalExclNonRiskAmount_EverNG = 365;
            public const Int32 TotalExclRiskAmount_EverNG = 366;
            public const Int32 TotalExclAmount_EverNG = 367;
            public const Int32 TotalExclNonRiskAmount_SincePayRiskNg = 368;
            public const Int32 TotalExclRiskAmount_SincePayRiskNg = 369;
            public const Int32 TotalExclAmount_SincePayRiskNg = 370;
            public const Int32 TotalExclRiskAmount_LastDayNG = 371;
            public const Int32 TotalExclNonRiskAmount_LastDayNG = 372;
            public const Int32 TotalExclAmount_LastDayNG = 373;
            public const Int32 UBSaccountinfo_usedbeforeTemp = 374;
            public const Int32 PaymentCountry = 375;
            public const Int32 IpCountry = 376;
            public const Int32 VerifyCountry = 377;
            public const Int32 cbprom = 380;
            public const Int32 CaptchaRequired = 381;
            public const Int32 CaptchaUsed = 382;
            public const Int32 LastVerifiedCliCountry = 383;
            public const Int32 cbpromV2 = 385;
            public const Int32 CleanCCbin = 386;
            public const Int32 FreeTrialBNRsLimitExceeded = 387;
            public const Int32 FreeTrialBNRVelocity = 388;
            public const Int32 CreditcardPaymentRiskExpireTime = 389;
            public const Int32 RawDataShort = 390;
            public const Int32 rawdatashort_isfraud = 391;
            public const Int32 UserHash = 392;
            public const Int32 TrendWatcherVelocity = 393;
            public const Int32 BadCCbin = 394;
            public const Int32 AccountIdNG = 395;
            public const Int32 SubAccountIdNG = 396;
            public const Int32 AccountNG_FirstUsed = 397;
            public const Int32 AccountNG_LastUsed = 398;
            public const Int32 AccountTypeNG = 399;
            public const Int32 AccountNG_HasCustomerLink = 400;
            public const Int32 AccountsNGByCustomer = 401;
            public const Int32 CustomersByAccountNG = 402;
            public const Int32 unique_cardsNG = 403;
            public const Int32 unique_countriesNG = 404;
            public const Int32 unique_ccbinNG = 405;
            public const Int32 CreditCardPaymentRiskExpireTimeNG = 406;
            public const Int32 CcBinNG = 407;
            public const Int32 IsoCountryCodeCCbinNG = 408;
            public const Int32 TrendWatcher_UserProfile = 409;
            public const Int32 cbpromV3 = 410;
            public const Int32 TrendWatcher_ABC_cbprom = 411;
            public const Int32 TrendWatcher_ABx_cbprom = 412;
            public const Int32 TrendWatcher_xBC_cbprom = 413;
            public const Int32 TrendWatcher_AxC_cbprom = 414;
            public const Int32 TrendWatcher_combo_ABC = 415;
            public const Int32 TrendWatcher_combo_ABx = 416;
            public const Int32 TrendWatcher_combo_xBC = 417;
            public const Int32 TrendWatcher_combo_AxC = 418;
            public const Int32 LastSuccessfullCCBin = 419;
            public const Int32 Destination_isocode = 420;
            public const Int32 LastSuccessfullCCBin_Country = 421;
            public const Int32 TrendWatcher_call_combo_CD = 422;
            public const Int32 MayDoRisk_ccard = 423;
            public const Int32 CallTypeId = 424;
            public const Int32 ASN = 425;
            public const Int32 TrendWatcher_UserProfileNG = 426;
            public const Int32 RiskPaymentVelocityCustomerHourCountSuccess = 427;
            public const Int32 RiskPaymentVelocityCustomerHourAmountSuccess = 428;
            public const Int32 LastPurchaseNG = 430;
            public const Int32 ForceVtp_Signaling = 432;
            public const Int32 ForceVtp_Audio = 433;
            public const Int32 LastSuccessfulIpCountry = 434;
            public const Int32 TrendWatcher_MultiCombo = 436;
            public const Int32 TrendWatcherVelocity_ip = 437;
            public const Int32 TrendWatcher_BadIP = 438;
            public const Int32 IpBlockedInEdgeRouterTable = 439;
            public const Int32 PasswordReservedWord = 440;
            public const Int32 ResellerType = 441;
            public const Int32 TrendWatcher_BadASN = 442;
            public const Int32 MacAddress = 443;
            public const Int32 CdrProduct = 444;
            public const Int32 IpCountryBlock = 445;
            public const Int32 IpMacBlock = 446;
            public const Int32 RegistrationVelocityIp14Days = 447;
            public const Int32 RegistrationVelocityIpMac14Days = 448;
            public const Int32 MaxAllowedMediumRiskAmount = 449;
            public const Int32 ResellerUsername = 450;
            public const Int32 ResellerSelderoProduct = 451;
            public const Int32 ResellerSelderoCustomerNr = 452;
            public const Int32 USAccountCreation = 453;
            public const Int32 NrOfFreePSTNOutCallsPerUser = 454;
            public const Int32 FreeCallLimitExceeded = 455;
            public const Int32 NrOfFreeNonPSTNOutCallsPerUser = 456;
            public const Int32 SocialMediaAccount = 457;
            public const Int32 UserHittedPayDisallowRules = 458;
            public const Int32 NawIsoCountry = 459;
            public const Int32 FritzboxUser = 460;
            public const Int32 USAccountStatus = 461;
            public const Int32 wxxcustomernr_dbs = 462;
            public const Int32 RiskPaymentVelocityAccountHourCountSuccess = 463;
            public const Int32 RiskPaymentVelocityAccountHourAmountSuccess = 464;
            public const Int32 RiskPaymentVelocityAccountDayCountRejected = 465;
            public const Int32 cbpromV4call = 466;
            public const Int32 ClientOutputDevice = 467;
            public const Int32 ClientOutputDeviceID = 468;
            public const Int32 CustomerAgeID = 469;
            public const Int32 AccountVisible = 470;
            public const Int32 StatusLastPPPayment = 471;
            public const Int32 TrendWatcherVelocity_paycountry = 472;
            public const Int32 TrendWatcher_DiffABC = 477;
            public const Int32 UkashAccountUniqueAmounts = 478;
            public const Int32 UkashAccountUniqueCountries = 479;
            public const Int32 UkashAccountUniqueCurrencies = 480;
            public const Int32 TrendWatcher_Ukash = 481;
            public const Int32 VoucherNumber = 482;
            public const Int32 VoucherUkashCode = 483;
            public const Int32 CustomerIdentityValid = 484;
            public const Int32 CustomerIdentityExpiryUTC = 485;
            public const Int32 NotificationEventType = 486;
            public const Int32 Contract = 487;
            public const Int32 PaymentAmountPSP = 488;
            public const Int32 PaymentCurrencyPSP = 489;
            public const Int32 ContractId = 490;
            public const Int32 BrowserId = 491;
            public const Int32 LocalStorageId = 492;
            public const Int32 LocalStorageID_IsBad = 495;
            public const Int32 Trendwatcher_UserProfile_Exists = 496;
            public const Int32 Trendwatcher_UserProfile_KnownCalltype = 497;
            public const Int32 Trendwatcher_UserProfile_KnownCountry = 498;
            public const Int32 TrendWatcher_Userprofile_IgnoreChecking = 499;
            public const Int32 Platform = 500;
            public const Int32 Destination_Number = 501;
            public const Int32 Source_Number = 502;
            public const Int32 UserHasChargedSessions = 503;
            public const Int32 prs_prefix = 504;
            public const Int32 LocalStorageID_IsHacker = 505;
            public const Int32 UsedUkashCountry = 506;
            public const Int32 UkashRejectedVelocityCustomerDayCount = 507;
            public const Int32 SetVelocity = 508;
            public const Int32 NawIsoCountryIsEU = 509;
            public const Int32 PaymentMethodRiskType = 510;
            public const Int32 TrendWatcher_ABCVelocityHit = 511;
            public const Int32 VatIsoCountry = 512;
            public const Int32 IsAirtimeBNRBlacklisted = 513;
            public const Int32 Logging = 514;
            public const Int32 ChangeCountry = 515;
            public const Int32 Blacklist = 516;
            public const Int32 NawIsoCountryLastChange = 517;
            public const Int32 UsedUkashHighRiskLast60Days = 518;
            public const Int32 CrystalBallFraudPredicted = 519;
            public const Int32 RecurringType = 520;
            public const Int32 UserIsoCountry = 521;
            public const Int32 VerificationType = 522;
            public const Int32 LastVerificationType = 523;
            public const Int32 Ddi = 529;
            public const Int32 DPC = 530;
            public const Int32 DidRiskLast180DaysMBC = 531;
            public const Int32 DidRiskLast180Days = 532;
            public const Int32 EmailDomain = 533;
            public const Int32 EmailDomainId = 534;
            public const Int32 EmailVerified = 535;
            public const Int32 MayDoRiskOverruled = 536;
            public const Int32 Wholesale_palastinians = 537;
            public const Int32 UserCreationPlatform = 538;
            public const Int32 UserCreationIpAddress = 539;
            public const Int32 UserCreationIpAddressInt = 540;
            public const Int32 fms_cbprom_part1 = 541;
            public const Int32 fms_cbprom_part2 = 542;
            public const Int32 DidRiskLast180DaysFMS = 544;
            public const Int32 TwoFactorAuthenticationRequired = 545;
            public const Int32 fms_cbprom_part1_weight = 546;
            public const Int32 fms_cbprom_part2_weight = 547;
            public const Int32 PaymentId = 548;
            public const Int32 AccountBlacklisted = 549;
            public const Int32 fms_cbprom_calc = 550;
            public const Int32 VoiceFile = 551;
            public const Int32 lastriskpurchase_washighamount_NG = 552;
            public const Int32 SkrillCustomerId = 553;
            public const Int32 ClusterItemSkrill = 554;
            public const Int32 ClusterLinkSkrill = 555;
            public const Int32 ClusterClusterSkrill = 556;
            public const Int32 LastSuccessPaymentMethod = 557;
            public const Int32 LastSuccessAccountType = 558;
            public const Int32 TwoFactorAuthenticationPhonenrCapable = 559;
            public const Int32 PasswordInResetAccount = 560;
            public const Int32 PasswordResetAccount = 561;
            public const Int32 AccountExpireTime = 562;
            public const Int32 PspAccountIsoCountry = 563;
            public const Int32 SubAccountId = 564;
            public const Int32 Account_FirstUsed = 565;
            public const Int32 Account_LastUsed = 566;
            public const Int32 Account_HasCustomerLink = 567;
            public const Int32 Trendwatcher_userProfile_maylogin = 568;
            public const Int32 Trendwatcher_userProfile_exists_maylogin = 569;
            public const Int32 LastPurchaseUTC = 570;
            public const Int32 LastRiskPurchaseUTC = 571;
            public const Int32 TotalAmount_Ever = 572;
            public const Int32 TotalRiskAmount_Ever = 573;
            public const Int32 TotalNonRiskAmount_Ever = 574;
            public const Int32 TotalAmount_SincePayRisk = 575;
            public const Int32 TotalRiskAmount_SincePayRisk = 576;
            public const Int32 TotalNonRiskAmount_SincePayRisk = 577;
            public const Int32 TotalAmount_SinceRiskNonRiskRatio = 578;
            public const Int32 TotalRiskAmount_SinceRiskNonRiskRatio = 579;
            public const Int32 TotalNonRiskAmount_SinceRiskNonRiskRatio = 580;
            public const Int32 RiskNonRiskRatio = 581;
            public const Int32 RiskNonRiskRatio_SinceRiskNonRiskRatio = 582;
            public const Int32 RiskNonRiskRatio_SincePayRisk = 583;
            public const Int32 RiskNonRisk_RiskRatio_SinceRiskNonRiskRatio = 584;
            public const Int32 RiskNonRisk_RiskRatio_SincePayRisk = 585;
            public const Int32 AirTimeDestInUP = 586;
            public const Int32 AirTimeUserHasValidUP = 587;
            public const Int32 FMS_BadIP = 588;
            public const Int32 FMS_BadASN = 589;
            public const Int32 FMS_Clean_CCBin = 590;
            public const Int32 FMS_Velocity_CCCountry = 591;
            public const Int32 FMS_Velocity_ABC_Inactive = 592;
            public const Int32 FMS_Velocity_CCIP_Hit = 593;
            public const Int32 FMS_Velocity_ABC_CC_IP = 594;
            public const Int32 FMS_combo_ABC_cbprom = 595;
            public const Int32 FMS_combo_ABx_cbprom = 596;
            public const Int32 FMS_combo_AxC_cbprom = 597;
            public const Int32 FMS_combo_xBC_cbprom = 598;
            public const Int32 FMS_Velocity_CC_IP = 599;
            public const Int32 FMS_Has_Payment_UserProfile = 600;
            public const Int32 FMS_Velocity_ABC_Today = 601;
            public const Int32 FMS_ABC_Diff_cbprom = 602;
            public const Int32 FMS_Ukash_cbprom = 603;
            public const Int32 LocalStorageId_Profile_Exist = 604;
            public const Int32 Blocked_SMSVerify_Prefix = 605;
            public const Int32 Blocked_PRS_Prefix = 606;
            public const Int32 Invalid_PRS_Prefix = 607;
            public const Int32 fms_cbprom_calc_previous_accountpayment = 608;
            public const Int32 Blocked_Verify_Prefix = 609;
            public const Int32 Blocked_BNR_Fraud_Prefix = 610;
            public const Int32 Cluster_Hitlist_CLI_String = 611;
            public const Int32 Cluster_Hitlist_CLI_Item = 612;
            public const Int32 Cluster_Hitlist_CLI_Link = 613;
            public const Int32 Cluster_Hitlist_CLI_Cluster = 614;
            public const Int32 Verification_Velocity_CLIString_Long = 615;
            public const Int32 Verification_Velocity_CLIString_Short = 616;
            public const Int32 VerificationVelocityAttemptCLILongDay = 617;
            public const Int32 VerificationVelocityAttemptCLIShortDay = 618;
            public const Int32 VerificationVelocityAttemptUserNameDay = 619;
            public const Int32 VerificationVelocitySuccessCLILongDay = 620;
            public const Int32 VerificationVelocitySuccessCLILongMonth = 621;
            public const Int32 VerificationVelocitySuccessCLIShortDay = 622;
            public const Int32 VerificationVelocitySuccessCLIShortMonth = 623;
            public const Int32 VerificationVelocitySuccessUserNameDay = 624;
            public const Int32 VerificationVelocitySuccessUserNameMonth = 625;
            public const Int32 VerificationVelocityCodeAttemptCLIDay = 626;
            public const Int32 VerificationVelocityCodeAttemptCLIMonth = 627;
            public const Int32 VerificationVelocityCodeAttemptUserNameDay = 628;
            public const Int32 VerificationVelocityCodeAttemptUserNameMonth = 629;
            public const Int32 VerificationCodeValid = 630;
            public const Int32 VerificationCode = 631;
            public const Int32 AirtimeVelocityDestination5MinCount = 634;
            public const Int32 AirtimeVelocityDestination5MinSum = 635;
            public const Int32 AirtimeVelocityDestinationDayCount = 636;
            public const Int32 AirtimeVelocityDestinationDaySum = 637;
            public const Int32 AirtimeVelocityCustomerNr5MinCount = 638;
            public const Int32 AirtimeVelocityCustomerNr5MinSum = 639;
            public const Int32 AirtimeVelocityCustomerNrDayCount = 640;
            public const Int32 AirtimeVelocityCustomerNrDaySum = 641;
            public const Int32 SmsCarrier = 642;
            public const Int32 VerificationCreationTimeStamp = 643;
            public const Int32 SkipVelocities = 644;
            public const Int32 fms_cbprom_vfs = 645;
            public const Int32 fms_cbprom_vfs_weight = 646;
            public const Int32 FMS_UserHitFMSRules = 648;
            public const Int32 PaySafeCardUniqueVoucherAmount = 649;
            public const Int32 PaySafeCardUniqueVoucherCurrencies = 650;
            public const Int32 PaySafeCardUniqueVoucherCountries = 651;
            public const Int32 PaySafeCardVelocityCustomerDayCount = 652;
            public const Int32 PaySafeCardVelocityCustomerDayAmount = 653;
            public const Int32 PaySafeCardVelocityCustomerWeekCount = 654;
            public const Int32 PaySafeCardVelocityCustomerWeekAmount = 655;
            public const Int32 PaySafeCardVelocityCustomerMonthCount = 656;
            public const Int32 PaySafeCardVelocityCustomerMonthAmount = 657;
            public const Int32 VoucherCountriesCount = 658;
            public const Int32 VoucherCurrenciesCount = 659;
            public const Int32 VoucherAmountsCount = 660;
            public const Int32 VoucherCount = 661;
            public const Int32 PaySafeCardRejectedVelocityCustomerDayCount = 662;
            public const Int32 AccountPSCBlacklisted = 663;
            public const Int32 FMS_PSC_cbprom = 664;
            public const Int32 FirstSuccessPaySafeCardPayment = 665;
            public const Int32 RiskPaymentVelocityLSUIDHourAmountSuccess = 666;
            public const Int32 RiskPaymentVelocityLSUIDHourCountSuccess = 667;
            public const Int32 RiskPaymentVelocityLSUIDDayAmountSuccess = 668;
            public const Int32 RiskPaymentVelocityLSUIDDayCountSuccess = 669;
            public const Int32 RiskPaymentVelocityLSUIDWeekAmountSuccess = 670;
            public const Int32 RiskPaymentVelocityLSUIDWeekCountSuccess = 671;
            public const Int32 RiskPaymentVelocityLSUIDMonthAmountSuccess = 672;
            public const Int32 RiskPaymentVelocityLSUIDMonthCountSuccess = 673;
            public const Int32 RiskPaymentVelocityLSUIDDayCountFailed = 674;
            public const Int32 RiskPaymentVelocityLSUIDDayAmountFailed = 675;
            public const Int32 RiskPaymentVelocityLSUIDWeekCountFailed = 676;
            public const Int32 RiskPaymentVelocityLSUIDWeekAmountFailed = 677;
            public const Int32 RiskPaymentVelocityLSUIDMonthCountFailed = 678;
            public const Int32 RiskPaymentVelocityLSUIDMonthAmountFailed = 679;
            public const Int32 RiskPaymentVelocityLSUIDDayCountRejected = 680;
            public const Int32 VelocityAnonymousAccountLSUIDDaySuccess = 681;
            public const Int32 VelocityAnonymousAccountLSUIDWeekSuccess = 682;
            public const Int32 VelocityAnonymousAccountLSUIDMonthSuccess = 683;
            public const Int32 VelocityAnonymousAccountLSUIDDayAmountSuccess = 684;
            public const Int32 VelocityAnonymousAccountLSUIDWeekAmountSuccess = 685;
            public const Int32 VelocityAnonymousAccountLSUIDMonthAmountSuccess = 686;
            public const Int32 VelocityAnonymousAccountLSUIDDayCountSuccess = 687;
            public const Int32 VelocityAnonymousAccountLSUIDWeekCountSuccess = 688;
            public const Int32 VelocityAnonymousAccountLSUIDMonthCountSuccess = 689;
            public const Int32 LastSuccessCCIsoCountry = 690;
            public const Int32 LastSuccessCCCountryUTC = 691;
            public const Int32 Airtime_FMS_cbprom = 692;
            public const Int32 LastPaymentAttemptWasRisk = 693;
            public const Int32 LastPaymentRejectedWithoutVelocity = 694;
            public const Int32 AirTimeDayIPRiskPaymentVelocity = 695;
            public const Int32 TotalTopUp_RiskPayment_DayIPVelocity = 696;
            public const Int32 UseDefaultCharge = 697;
            public const Int32 Airtime_TodayTrx = 698;
            public const Int32 Airtime_MaxTrxAllowed = 699;
            public const Int32 ForcedChargeType = 700;
            public const Int32 VerificationCodeMobileValid = 701;
            public const Int32 VerificationCreationMobileTimeStamp = 702;
            public const Int32 SmsCarrierMobile = 703;
            public const Int32 VerificationTypeMobile = 704;
            public const Int32 fms_hash_part1 = 705;
            public const Int32 fms_hash_part2 = 706;
            public const Int32 piet = 707;
            public const Int32 TestAttributeToTestCrashAtPhact = 708;
            public const Int32 testcrash = 709;
            public const Int32 DisableRisk = 710;
            public const Int32 MCoinzVelocityCustomerDayAmountSuccess = 711;
            public const Int32 MCoinzVelocityCustomerDayCountSuccess = 712;
            public const Int32 MCoinzVelocityCustomerWeekAmountSuccess = 713;
            public const Int32 MCoinzVelocityCustomerWeekCountSuccess = 714;
            public const Int32 MCoinzVelocityCustomerMonthAmountSuccess = 715;
            public const Int32 MCoinzVelocityCustomerMonthCountSuccess = 716;
            public const Int32 Clust_Hitlist_SelderoNr_Cluster = 721;
            public const Int32 Clust_Hitlist_SelderoNr_Item = 722;
            public const Int32 Clust_Hitlist_SelderoNr_Link = 723;
            public const Int32 LastSuccessTrustlyPayment = 724;
            public const Int32 FriendClusterCluster = 725;
            public const Int32 FriendClusterItem = 726;
            public const Int32 FriendClusterLink = 727;
            public const Int32 FriendSelderoCustomerNr = 728;
            public const Int32 FriendSelderoProductNr = 729;
            public const Int32 FriendResellerType = 730;
            public const Int32 CrossLabelAllowed = 731;
            public const Int32 TransferMinAmount = 732;
            public const Int32 TransferMaxAmount = 733;
            public const Int32 LastSuccessPaySafeCardPayment = 734;
            public const Int32 VoucherNumberInt = 735;
            public const Int32 VoucherStatus = 736;
            public const Int32 VoucherQuantity = 737;
            public const Int32 ReceiveCrossLabelAllowed = 738;
            /// <summary>
            /// 739 is the largest id and the upper bound ToString checks. A constant added above it
            /// must come with a raised bound and a new case in that method, or ToString reports it
            /// as unknown.
            /// </summary>
            public const Int32 FMS_Velocity_ABC_Today2 = 739;
        }

        /// <summary>
        /// Text keys of rule sets, as string consts. Every Attributes group class has a member here
        /// with the same name. For most members the value equals the member name, but a few carry a
        /// different value, so the value, not nameof, is the key. Six members have no group class:
        /// Debug_test_ruleset1, Bebug_test_ruleset2, tst, Payment_PaymentIsSuspicious,
        /// Payment_IsPaymentSuspicous and Payment_MayDoVoucher.
        /// </summary>
        public static class RuleSet
        {
            /// <summary>
            /// Members follow neither alphabetical order nor the order of the group classes, so
            /// search by name. As consts, each value is fixed into the code that reads it when that
            /// code is compiled.
            /// </summary>
            public const string SpSms_SmsPerHourVelocity = "SpSms_SmsPerHourVelocity";
            public const string SpSms_SmsDemoBlock = "SpSms_SmsDemoBlock";
            public const string SpCall_NrOfCallsPerBnrOrUser = "SpCall_NrOfCallsPerBnrOrUser";
            public const string SpCall_BnrFraudCheck = "SpCall_BnrFraudCheck";
            public const string Test = "Test";
            public const string PaymentService_RedRules = "PaymentService_RedRules";
            public const string Payment_logtest = "Payment_logtest";
            public const string SpCall_BadGmsCcBin = "SpCall_BadGmsCcBin";
            public const string UserPointsCalculation = "UserPointsCalculation";
            public const string WholeSaleRiskAllowed = "WholeSaleRiskAllowed";
            public const string SpCall_AllowRiskPrefix = "SpCall_AllowRiskPrefix";
            /// <summary>
            /// The group class of this name holds sixty-seven ids, and two smaller groups named
            /// with this value as a prefix are wholly contained in it.
            /// </summary>
            public const string Payment_MayDoRisk = "Payment_MayDoRisk";
            public const string SpCall_IsCallAllowed = "SpCall_IsCallAllowed";
            public const string Payment_MayHighAmount = "Payment_MayHighAmount";
            public const string Payment_MaydoRisk_OS = "Payment_MaydoRisk_OS";
            public const string Payment_IsCCAllowed = "Payment_IsCCAllowed";
            /// <summary>
            /// This member and the next one are among those with no group class in Attributes. No
            /// typed id list exists for them in this file; only their text is defined.
            /// </summary>
            public const string Debug_test_ruleset1 = "Debug_test_ruleset1";
            public const string Bebug_test_ruleset2 = "Bebug_test_ruleset2";
            public const string Payment_MayAutoRecharge = "Payment_MayAutoRecharge";
            public const string Payment_MayEasyRecharge = "Payment_MayEasyRecharge";
            public const string Payment_MayDoIntermediateAmount = "Payment_MayDoIntermediateAmount";
            /// <summary>
            /// Another key with no group class. Its value equals its name.
            /// </summary>
            public const string tst = "tst";
            public const string Payment_MayDoZong = "Payment_MayDoZong";
            public const string Payment_MayDoUkash = "Payment_MayDoUkash";
            public const string Payment_MayDoUkash_WholeSale = "Payment_MayDoUkash_WholeSale";
            public const string Payment_MayDoUkash_NewReseller = "Payment_MayDoUkash_NewReseller";
            public const string Payment_MayDoUkash_Customer = "Payment_MayDoUkash_Customer";
            public const string Payment_MayDoUkash_Recalculate = "Payment_MayDoUkash_Recalculate";
            public const string Payment_IsPaymentAllowed = "Payment_IsPaymentAllowed";
            public const string WhiteListCheck = "WhiteListCheck";
            public const string Payment_MayDoApple = "Payment_MayDoApple";
            public const string Payment_MayLeaveOutCvc = "Payment_MayLeaveOutCvc";
            public const string Payment_IsRiskNonRiskRatioExceeded = "Payment_IsRiskNonRiskRatioExceeded";
            public const string Test_mark = "Test_lars";
            public const string Payment_MayDoGoogle = "Payment_MayDoGoogle";
            public const string Payment_MayDoRisk_Velocities = "Payment_MayDoRisk_Velocities";
            public const string Payment_IsAccountValid = "Payment_IsAccountValid";
            public const string Payment_MayDoPayPal_Confirm = "Payment_MayDoPayPal_Confirm";
            public const string Payment_MayDoMoneybookers_Confirm = "Payment_MayDoMoneybookers_Confirm";
            public const string Payment_MayDoCreditCard = "Payment_MayDoCreditCard";
            public const string Payment_MayDoRisk_CustomerVelocities = "Payment_MayDoRisk_CustomerVelocities";
            public const string Payment_MayDoRisk_AccountVelocities = "Payment_MayDoRisk_AccountVelocities";
            public const string Verification_IsVerificationValid = "Verification_IsVerificationValid";
            public const string Payment_IsAccountUsedBefore = "Payment_IsAccountUsedBefore";
            public const string Payment_IsPaymentFraud = "Payment_IsPaymentFraud";
            public const string UserServer_ValidatePassword = "UserServer_ValidatePassword";
            public const string UserServer_ValidatePincode = "UserServer_ValidatePincode";
            public const string User_MayLogOnToMyAccount = "User_MayLogOnToMyAccount";
            public const string AutoLoginServer_ShortCodeCheckAllowed = "AutoLoginServer_ShortCodeCheckAllowed";
            public const string Payment_MayDoNonRisk = "Payment_MayDoNonRisk";
            public const string SpCall_IsClickToCallAllowed = "SpCall_IsClickToCallAllowed";
            public const string Payment_MayGetFreeDays = "Payment_MayGetFreeDays";
            public const string Payment_IsPaymentSuspicious = "Payment_IsPaymentSuspicious";
            public const string Payment_MayDoUnsuspiciousPayment = "Payment_MayDoUnsuspiciousPayment";
            public const string Payment_MayDoIDeal = "Payment_MayDoIDeal";
            public const string Test_Martien = "Test_Ruben";
            public const string ConnectionServer_VtpForce = "ConnectionServer_VtpForce";
            public const string UserServer_ValidateAccountCreation = "UserServer_ValidateAccountCreation";
            public const string Payment_MayDoMediumRisk = "Payment_MayDoMediumRisk";
            public const string SpSms_IsSmsAllowed = "SpSms_IsSmsAllowed";
            public const string Payment_MayDoRisk_MaxAllowedAmount = "Payment_MayDoRisk_MaxAllowedAmount";
            /// <summary>
            /// This member and the next are distinct strings from Payment_IsPaymentSuspicious,
            /// which does have a group class. Neither of these two has one, and each names a key of
            /// its own; a lookup using one does not reach the others.
            /// </summary>
            public const string Payment_PaymentIsSuspicious = "Payment_PaymentIsSuspicious";
            public const string Payment_IsPaymentSuspicous = "Payment_IsPaymentSuspicous";
            public const string Payment_PayPal_MayEasyRecharge = "Payment_PayPal_MayEasyRecharge";
            public const string Payment_IsCustomerIdentityValid = "Payment_IsCustomerIdentityValid";
            public const string Payment_IsCustomerIdentityNeeded = "Payment_IsCustomerIdentityNeeded";
            public const string User_MayLogon = "User_MayLogon";
            public const string Payment_MayDoAirTime = "Payment_MayDoAirTime";
            public const string Payment_DetermineVATCountry = "Payment_DetermineVATCountry";
            public const string Vnp_OutboundCarrier = "Vnp_OutboundCarrier";
            public const string Payment_MayDoSkrill = "Payment_MayDoSkrill";
            public const string BobTest = "SamTest";
            public const string Verification_MayVerify = "Verification_MayVerify";
            public const string Verification_IsVerificationCodeValid = "Verification_IsVerificationCodeValid";
            public const string Payment_MayDoPaySafeCard = "Payment_MayDoPaySafeCard";
            public const string Payment_MayDoMCoinz = "Payment_MayDoMCoinz";
            public const string Payment_MayDoMoneyTransfer = "Payment_MayDoMoneyTransfer";
            /// <summary>
            /// Payment_MayDoVoucher has no group class. The two Voucher_ members below do, with
            /// eleven and eight ids respectively.
            /// </summary>
            public const string Payment_MayDoVoucher = "Payment_MayDoVoucher";
            public const string Voucher_MayCreateVoucher = "Voucher_MayCreateVoucher";
            public const string Voucher_MayRedeemVoucher = "Voucher_MayRedeemVoucher";
            /// <summary>
            /// Its group class holds the same fifty ids as the one for Payment_MayDoAirTime. The
            /// two keys differ, so each names a separate set even though their id lists match.
            /// </summary>
            public const string Payment_MayDoAirTimeTrx = "Payment_MayDoAirTimeTrx";
        }
    }
}
