/*
 * Normalizes telephone numbers into a digit string that begins with a country calling code, and
 * maps such digit strings back to a country. GetIDP_NDP_CC is the per-country table of
 * international prefix (IDP), national prefix (NDP) and calling code (CC). ApplyNumberPlan first
 * cleans a number through CleanPhoneNumber; it then strips a '+' or the IDP, or replaces the NDP
 * with the CC, and otherwise falls back to CheckForDefaultPrefixes. The country-aware validity
 * check and ComparePhoneNumbers send their input through ApplyNumberPlan, while the NoCountry
 * variants only test characters and substrings. PhoneNumber2Country is a first-match prefix list
 * over the normalized digits, and nothing is stored between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cynotor.Ng.Misc
{
    /// <summary>
    /// Holds no fields, so every method works only on its arguments and returns results through its
    /// return value or its ref and out parameters. Calls therefore need no set-up and no fixed
    /// order. GetIDP_NDP_CC is the one table that the normalizing methods read, and
    /// PhoneNumber2Country is the reverse lookup that ApplyNumberPlan uses after it has normalized
    /// a number.
    /// </summary>
    public static class NumberPlan
    {
        /// <summary>
        /// Members are used by name throughout this class. The only numeric comparison is the
        /// equality test against cDefaultBCountry in ApplyNumberPlan. A member with a case in
        /// GetIDP_NDP_CC gets a dialing plan there. A member without one, such as cUnknown or any
        /// of the negative members, falls to that switch's default and gets resNDP_CC_Unavailable.
        /// </summary>
        public enum ECountry
        {
            /// <summary>
            /// Default value of ApplyNumberPlan's BCountry parameter. While BCountry keeps this
            /// value, ApplyNumberPlan skips its PhoneNumber2Country lookup after a successful
            /// normalization.
            /// </summary>
            cDefaultBCountry    = -1000,
            /// <summary>
            /// The negative members have no case in GetIDP_NDP_CC and no prefix test in
            /// PhoneNumber2Country. They therefore only reach GetIDP_NDP_CC's default, which
            /// returns resNDP_CC_Unavailable with IDP '00', NDP '0' and an empty CC.
            /// </summary>
            cARMAClikecarrier   = -14,
            cVpn                = -13,
            cSmsSpammers        = -12,
            cFraud              = -10,
            cFuckers            = -6,

            /// <summary>
            /// PhoneNumber2Country returns this value, together with false, for an empty number or
            /// for one that no prefix test matches. GetIDP_NDP_CC has no case for it and treats it
            /// as a country with no known plan.
            /// </summary>
            cUnknown 		= 0,
            cAfghanistan 	= 4,
            cAlandIslands 	= 248,
            cAlbania 		= 8,
            cAlgeria 		= 12,
            cAmericanSamoa 	= 16,
            cAndorra 		= 20,
            cAngola 		= 24,
            cAnguilla 		= 660,
            cAntarctica 	= 10,
            cAntiguaAndBarbuda 	= 28,
            cArgentina 		= 32,
            cArmenia 		= 51,
            cAruba 		= 533,
            cAustralia 		= 36,
            cAustria 		= 40,
            cAzerbaijan 	= 31,
            cBahamas 		= 44,
            cBahrain 		= 48,
            cBangladesh 	= 50,
            cBarbados 		= 52,
            cBelarus 		= 112,
            cBelgium 		= 56,
            cBelize 		= 84,
            cBenin 		= 204,
            cBermuda 		= 60,
            cBhutan 		= 64,
            cBolivia 		= 68,
            cBosniaAndHerzegovina = 70,
            cBotswana 		= 72,
            cBouvetIsland 	= 74,
            cBrazil 		= 76,
            cBritishIndianOceanTerritory = 86,
            cVirginIslands_British_ = 92,
            cBruneiDarussalam 	= 96,
            cBulgaria 		= 100,
            cBurkinaFaso 	= 854,
            cBurundi 		= 108,
            cCambodia 		= 116,
            cCameroon 		= 120,
            cCanada 		= 124,
            cCapeVerde 		= 132,
            cCaymanIslands 	= 136,
            cCentralAfricanRepublic = 140,
            cChad 		= 148,
            cChile 		= 152,
            cChina 		= 156,
            cChristmasIsland 	= 162,
            cCocos_Keeling_Islands = 166,
            cColombia 		= 170,
            cComoros 		= 174,
            cCongo 		= 178,
            cCookIslands 	= 184,
            cCostaRica 		= 188,
            cCoteDIvoire 	= 384,
            cCroatia 		= 191,
            cCuba 		= 192,
            cCyprus 		= 196,
            cCzechRepublic 	= 203,
            cDemocraticRepublicOfCongo = 180,
            cDenmark 		= 208,
            cDjibouti 		= 262,
            cDominica 		= 212,
            cDominicanRepublic 	= 214,
            cEcuador 		= 218,
            cEgypt 		= 818,
            cElSalvador 	= 222,
            cEquatorialGuinea 	= 226,
            cEritrea 		= 232,
            cEstonia 		= 233,
            cEthiopia 		= 231,
            cFalklandIslands_Malvinas_ = 238,
            cFaroeIslands 	= 234,
            cFiji 		= 242,
            cFinland 		= 246,
            cFrance 		= 250,
            cFrenchGuiana	= 254,
            cFrenchPolynesia 	= 258,
            cFrenchSouthernTerritories = 260,
            cGabon 		= 266,
            cGambia 		= 270,
            cGeorgia 		= 268,
            cGermany 		= 276,
            cGhana 		= 288,
            cGibraltar 		= 292,
            cGreece 		= 300,
            cGreenland 		= 304,
            cGrenada 		= 308,
            cGuadeloupe 	= 312,
            cGuam 		= 316,
            cGuatemala 		= 320,
            cGuernsey 		= 831,
            cGuinea 		= 324,
            cGuineaBissau 	= 624,
            cGuyana 		= 328,
            cHaiti 		= 332,
            cHeardIslandAndMcdonaldIslands = 334,
            cVaticanCityState_HolySee_ = 336,
            cHonduras 		= 340,
            cHongKong 		= 344,
            cHungary 		= 348,
            cIceland 		= 352,
            cIndia 		= 356,
            cIndonesia 		= 360,
            cIran 		= 364,
            cIraq 		= 368,
            cIreland 		= 372,
            cIsleOfMan 		= 833,
            cIsrael 		= 376,
            cItaly 		= 380,
            cJamaica 		= 388,
            cJapan 		= 392,
            cJersey 		= 832,
            cJordan 		= 400,
            cKazakhstan 	= 398,
            cKenya 		= 404,
            cKiribati 		= 296,
            cKuwait 		= 414,
            cKyrgyzstan 	= 417,
            cLaos 		= 418,
            cLatvia 		= 428,
            cLebanon 		= 422,
            cLesotho 		= 426,
            cLiberia 		= 430,
            cLibyanArabJamahiriya = 434,
            cLiechtenstein 	= 438,
            cLithuania 		= 440,
            cLuxembourg 	= 442,
            cMacao 		= 446,
            cMacedonia 		= 807,
            cMadagascar 	= 450,
            cMalawi 		= 454,
            cMalaysia 		= 458,
            cMaldives 		= 462,
            cMali 		= 466,
            cMalta 		= 470,
            cMarshallIslands 	= 584,
            cMartinique 	= 474,
            cMauritania 	= 478,
            cMauritius 		= 480,
            cMayotte 		= 175,
            cMexico 		= 484,
            cMicronesia 	= 583,
            cMoldavia 		= 498,
            cMonaco 		= 492,
            cMongolia 		= 496,
            cMontenegro 	= 499,
            cMontserrat 	= 500,
            cMorocco 		= 504,
            cMozambique 	= 508,
            cMyanmar 		= 104,
            cNamibia 		= 516,
            cNauru 		= 520,
            cNepal 		= 524,
            cNetherlands 	= 528,
            cNetherlandsAntilles = 530,
            cNewCaledonia 	= 540,
            cNewZealand 	= 554,
            cNicaragua 		= 558,
            cNiger 		= 562,
            cNigeria 		= 566,
            cNiue 		= 570,
            cNorfolkIsland 	= 574,
            cNorthKorea 	= 408,
            cNorthernMarianaIslands = 580,
            cNorway 		= 578,
            cOman 		= 512,
            cPakistan 		= 586,
            cPalau 		= 585,
            cPalestina 		= 275,
            cPanama 		= 591,
            cPapuaNewGuinea 	= 598,
            cParaguay 		= 600,
            cPeru 		= 604,
            cPhilippines 	= 608,
            cPitcairn 		= 612,
            cPoland 		= 616,
            cPortugal 		= 620,
            cPuertoRico 	= 630,
            cQatar 		= 634,
            cReunion 		= 638,
            cRomania 		= 642,
            cRussianFederation 	= 643,
            cRwanda 		= 646,
            cSaintBarthelemy 	= 652,
            cSaintHelena 	= 654,
            cSaintKittsAndNevis = 659,
            cSaintLucia 	= 662,
            cSaintMartin_FrenchPart = 663,
            cSaintPierreAndMiquelon = 666,
            cSaintVincentAndTheGrenadines = 670,
            cSamoa 		= 882,
            cSanMarino 		= 674,
            cSaoTomeAndPrincipe = 678,
            cSaudiArabia 	= 682,
            cSenegal 		= 686,
            cSerbia 		= 688,
            cSeychelles 	= 690,
            cSierraLeone 	= 694,
            cSingapore 		= 702,
            cSlovakia 		= 703,
            cSlovenia 		= 705,
            cSolomonIslands 	= 90,
            cSomalia 		= 706,
            cSouthAfrica 	= 710,
            cSouthGeorgiaAndTheSouthSandwichIslands = 239,
            cSouthKorea 	= 410,
            cSpain 		= 724,
            cSriLanka 		= 144,
            cSudan 		= 736,
            cSuriname 		= 740,
            cSvalbardAndJanMayen = 744,
            cSwaziland 		= 748,
            cSweden 		= 752,
            cSwitzerland 	= 756,
            cSyrianArabRepublic = 760,
            cTaiwan 		= 158,
            cTajikistan 	= 762,
            cTanzania 		= 834,
            cThailand 		= 764,
            cTimorLeste 	= 626,
            cTogo 		= 768,
            cTokelau 		= 772,
            cTonga 		= 776,
            cTrinidadAndTobago = 780,
            cTunisia 		= 788,
            cTurkey 		= 792,
            cTurkmenistan 	= 795,
            cTurksAndCaicosIslands = 796,
            cTuvalu 		= 798,
            cUganda 		= 800,
            cUkraine 		= 804,
            cUnitedArabEmirates = 784,
            cUnitedKingdom 	= 826,
            cUnitedStates 	= 840,
            cUnitedStatesMinorOutlyingIslands = 581,
            cUruguay 		= 858,
            cVirginIslands_US_ 	= 850,
            cUzbekistan 	= 860,
            cVanuatu 		= 548,
            cVenezuela 		= 862,
            cVietnam 		= 704,
            cWallisAndFutuna 	= 876,
            cWesternSahara 	= 732,
            cYemen 		= 887,
            cZambia 		= 894,
            cZimbabwe 		= 716
        }
        /// <summary>
        /// ApplyNumberPlan branches on this result. resComplete allows the IDP, NDP, area-code and
        /// default-prefix steps; resNDP_Unavailable runs the same steps except the NDP one;
        /// resNDP_CC_Unavailable tries the IDP and then the CC-less default check. resCC_Only and
        /// resFailed fall into ApplyNumberPlan's default case, where a national number is left
        /// unapplied. CleanNationalDialingPrefix acts on resComplete only.
        /// </summary>
        public enum EResult
        {
        resFailed,                //There was some error
        resComplete,              //The NDP and the CC are available
	resNDP_Unavailable,       //NDP is not available
	resNDP_CC_Unavailable,    //NDP and CC are unavailable
	resCC_Only                //CC only is the result, NDP is unavailable too.
        }
        /// <summary>
        /// Used by CleanPhoneNumber and both validity checks to tell separators, which may stay in
        /// a number, from characters that make it invalid or get stripped. Letters and '+' return
        /// false here; callers handle '+' separately and accept it only in first position.
        /// </summary>
        public static bool IsReadabilityChar(char ch)
        {

            switch (ch)
            {
                #region	 case " -./()\t"
	case ' ':
	case '-':
	case '\u0096':
	case '.':
	case '/':
	case '(':
	case ')':
	case '\t':
			#endregion
		// All separator cases share this single return, so adding a separator means adding one
		// more case label above it.
		return true;

            default:
		return false;
        }
    }

        
        //-----
        public static void CleanPhoneNumber(string PhoneNumber, bool LeaveInternationalPrefix, ref string CompletelyCleaned, ref string NumberWithReadabilityChars)
        {
            #region Cleadn Phone number before checkin

            // Builds up to two cleaned copies of PhoneNumber. A ref argument that arrives null is
            // left null and its form is skipped; a non-null one is overwritten, so callers choose
            // the output by passing null for the form they don't want. With
            // LeaveInternationalPrefix false, every leading '+' and '0' is trimmed first, in any
            // mix, and no '+' can survive the later filtering. Example: '+0034 91' becomes '34 91'
            // before filtering.
            if (!LeaveInternationalPrefix) //if not LeaveInternationalPrefix then remove Inter prefix (ex: 0099999999)
            {
                // TrimStart removes a whole run of these characters, not just one: '00+1 555'
                // loses '00+' and keeps '1 555'.
                PhoneNumber = PhoneNumber.TrimStart(new char[] { '+', '0' });
            }

            // The digits-only form is built only when the caller passed a non-null
            // CompletelyCleaned.
            if ((CompletelyCleaned != null) && (CompletelyCleaned != null))
            {
                CompletelyCleaned = PhoneNumber;

                int itr = 0;
                // The loop enumerates the string captured when it started, while Remove produces
                // new strings. itr counts the characters kept so far and is also the index of the
                // current character in the shrinking copy, so removing at itr without advancing
                // keeps both in step. Example with the prefix kept: '+34 (91)' gives '+3491'.
                foreach (char ch in CompletelyCleaned)
                {
                    // && binds tighter than ||, so a '+' is kept only when it would be the first
                    // kept character and LeaveInternationalPrefix is true; digits are always kept.
                    // char.IsDigit also accepts non-ASCII Unicode decimal digits, and those stay
                    // in the result.
                    if (((itr == 0) && LeaveInternationalPrefix) && (ch == '+') || char.IsDigit(ch))
                    {
                        itr++;
                    }
                    else
                    {
                        // Remove the non digits.
                        CompletelyCleaned = CompletelyCleaned.Remove(itr, 1);
                    }
                }
            }


            if (NumberWithReadabilityChars != null)
            {
                // Same walk as the digits-only form, except that readability characters are also
                // kept.
                NumberWithReadabilityChars = PhoneNumber;

                int itr = 0;
                foreach (char ch in NumberWithReadabilityChars)
                {
                    // Kept separators count toward itr, so a '+' that follows a leading space is
                    // removed here. Example: ' +34 91' gives ' 34 91' in this form, while the
                    // digits-only form above gives '+3491'.
                    if (((itr == 0) && LeaveInternationalPrefix) && (ch == '+') || char.IsDigit(ch) || IsReadabilityChar(ch))
                    {
                        itr++;
                    }
                    else
                    {
                        // Remove the non digits.
                        NumberWithReadabilityChars = NumberWithReadabilityChars.Remove(itr, 1);
                    }
                }
            }
            #endregion
        }

        //-----
        public static bool ApplyNumberPlan(ref string PhoneNumber, ECountry ACountry, bool AllowedReadabilityChars, ECountry BCountry = ECountry.cDefaultBCountry, string AreaCode = null)
        {
            // Normalizes PhoneNumber toward a CC-prefixed form for ACountry and returns whether
            // any rule applied. The result is written back through the ref only on success, so on
            // false the caller keeps the original text, separators included.
            // AllowedReadabilityChars chooses whether the cleaned form keeps separators or holds
            // digits only. A non-empty AreaCode is prefixed to numbers that start with neither the
            // IDP nor the NDP. A null PhoneNumber throws at the first StartsWith.
            string sPhone = PhoneNumber;
            bool AppliedNP = false;
            // sWCleanPhone is the null placeholder for the unwanted form. It stays null through
            // both CleanPhoneNumber calls, including the later one, so each call builds exactly
            // one form.
            string sWCleanPhone = null;
            if (AllowedReadabilityChars)
            {
                // With readability characters allowed, sPhone goes in the
                // NumberWithReadabilityChars slot. The international prefix is kept (true) so the
                // '+' tests below still see it. Example: '+34 612-345' stays '+34 612-345' here,
                // but becomes '+34612345' when readability characters are not allowed.
                CleanPhoneNumber(sPhone, true, ref sWCleanPhone, ref sPhone);
            }
            else
                CleanPhoneNumber(sPhone, true, ref sPhone, ref sWCleanPhone);

            // A leading '+0' is read as a '+' written in front of a '00' IDP. It is stripped only
            // when a third '0' follows and the fourth character isn't '0'. Example:
            // '+0034612345678' loses '+00' and becomes '34612345678'. '+034612' matches no rule,
            // so AppliedNP stays false and the caller's number is left unchanged.
            if (sPhone.StartsWith("+0"))
            {
                if (sPhone.Length >= 5 && sPhone[2] == '0' && sPhone[3] != '0')
                {
                    sPhone = sPhone.Remove(0, 3);
                    AppliedNP = true;
                }
            }
            else if (sPhone.StartsWith("+")) //e.g., +34701234567
            {
                // A plain '+' is dropped only when at least two more characters follow, so '+3'
                // alone fails. The digits after the '+' are taken as already CC-prefixed, and no
                // country rule is consulted.
                if (sPhone.Length >= 3)
                {
                    sPhone = sPhone.Remove(0, 1);
                    AppliedNP = true;
                }
            }
            else
            {

                // Each country in this switch has its CC, an empty NDP and resComplete in
                // GetIDP_NDP_CC, so the NDP step below would put the CC in front of any number. A
                // number already starting with that CC is accepted here unchanged instead.
                // Example: Spain '34612345678' returns true as is, where the NDP step would have
                // produced '3434612345678'. A national number that happens to begin with the same
                // digits is handled the same way.
                switch (ACountry) //Fixing exceptions
                {
                    case ECountry.cCyprus:
                        if (sPhone.StartsWith("357"))
                        { AppliedNP = true; }
                        break;
                    case ECountry.cCzechRepublic:
                        if (sPhone.StartsWith("420"))
                        { AppliedNP = true; }
                        break;
                    case ECountry.cDemocraticRepublicOfCongo:
                        if (sPhone.StartsWith("243"))
                        { AppliedNP = true; }
                        break;
                    case ECountry.cEstonia:
                        if (sPhone.StartsWith("372"))
                        { AppliedNP = true; }
                        break;
                    case ECountry.cGreece:
                        if (sPhone.StartsWith("30"))
                        { AppliedNP = true; }
                        break;
                    case ECountry.cNorfolkIsland:
                        if (sPhone.StartsWith("672"))
                        { AppliedNP = true; }
                        break;
                    case ECountry.cPortugal:
                        if (sPhone.StartsWith("351"))
                        { AppliedNP = true; }
                        break;
                    case ECountry.cSpain:
                        if (sPhone.StartsWith("34"))
                        { AppliedNP = true; }
                        break;

                    default:
                        break;
                }

                // Reached only by numbers that have no leading '+' and are not already accepted by
                // the CC checks above.
                if (!AppliedNP)
                {//Conditions
                    string sIDP = string.Empty, sNDP = string.Empty, sCC = string.Empty;
                    // The table also fills its ref values when it returns a result other than
                    // resComplete. sIDP is '00' unless the country overrides it, and for a country
                    // without a case sCC stays empty.
                    EResult hresult = GetIDP_NDP_CC(ACountry, ref sIDP, ref sNDP, ref sCC);
                    switch (hresult)
                    {
                        // Within this case the IDP test runs first, and a successful strip leaves
                        // the switch at once. A number that starts with both prefixes is therefore
                        // always read as international.
                        case EResult.resComplete: //Conditions, AND Defaults are allowed.
                            if (sPhone.StartsWith(sIDP)) //e.g., Spain - "0034571234567"
                            {
                                // After the IDP is removed, the rest must be longer than this
                                // country's CC, or AppliedNP stays false and the edit is never
                                // written back. Example for Spain: '0034612345678' gives
                                // '34612345678', while '0034' leaves only '34', which is shorter
                                // than the CC length plus one, so it fails.
                                sPhone = sPhone.Remove(0, sIDP.Length);
                                if (sPhone.Length < (sCC.Length + 1))
                                    break;
                                AppliedNP = true;
                                break;
                            }
                            else if (ACountry != ECountry.cItaly && sNDP == string.Empty && sPhone.Length >= 2 && sPhone[0] == '0' && sPhone[1] != '0')
                            {
                                sNDP = "0";
                            }
                            // An empty sNDP matches every string under StartsWith. For empty-NDP
                            // countries, every number that reaches this test takes this branch and
                            // simply gains the CC, so the area-code and default branches are
                            // reached only when the NDP is non-empty. Example for Germany (NDP
                            // '0', CC '49'): '030123456' becomes '4930123456'.
                            if (sPhone.StartsWith(sNDP)) //e.g., Spain - "601234567"
                            {
                                sPhone = sPhone.Remove(0, sNDP.Length);
                                // A number consisting of the NDP alone leaves nothing after the
                                // removal, so for Germany '0' fails and nothing is written back.
                                if (sPhone.Length < 1)
                                    break;
                                sPhone = sPhone.Insert(0, sCC);
                                AppliedNP = true;
                            }
                            else if (AreaCode != null && AreaCode != string.Empty) //e.g., Spain - "1234567" - with area code.
                            {
                                // An empty cleaned number stops here, so an AreaCode on its own is
                                // never turned into a result.
                                if (sPhone.Length < 1)
                                    break;
                                sPhone = sPhone.Insert(0, AreaCode);
                                if (sPhone.StartsWith(sNDP))
                                {
                                    sPhone = sPhone.Remove(0, sNDP.Length);
                                }
                                sPhone = sPhone.Insert(0, sCC);
                                AppliedNP = true;
                            }
                            else
                            {//Could be international 00.

                                // Neither a prefix nor an area code applied.
                                // CheckForDefaultPrefixes only answers yes or no and sPhone is
                                // kept as it is, so a true result writes back the cleaned number
                                // without a CC. Example for the United States (IDP '011', NDP
                                // '1'): '2125551234' gives true and stays '2125551234'.
                                AppliedNP = CheckForDefaultPrefixes(sPhone, sCC);
                            }
                            break;

                        // Same order as resComplete but without the NDP step. sNDP is still used
                        // by the area-code branch, and it isn't always empty for this result:
                        // Latvia returns NDP '8', and Papua New Guinea keeps the default '0'.
                        case EResult.resNDP_Unavailable: //Conditions, except the defaults; Defaults are not allowed.
                            if (sPhone.StartsWith(sIDP))
                            {
                                // A successful IDP strip doesn't break early here, but the effect
                                // is the same because the else branches are skipped. Example for
                                // Denmark (IDP '00', CC '45'): '004533123456' becomes
                                // '4533123456', which is longer than three characters, so it
                                // succeeds.
                                sPhone = sPhone.Remove(0, sIDP.Length);
                                if (sPhone.Length < (sCC.Length + 1))
                                    break;
                                AppliedNP = true;
                            }
                            else if (AreaCode != null && AreaCode != string.Empty) //e.g., Spain - "1234567" - with area code.
                            {
                                // Example for Denmark with AreaCode '33': '123456' becomes
                                // '33123456', the empty NDP strips nothing, and the result is
                                // '4533123456'.
                                if (sPhone.Length < 1)
                                    break;
                                sPhone = sPhone.Insert(0, AreaCode);
                                if (sPhone.StartsWith(sNDP))
                                {
                                    sPhone = sPhone.Remove(0, sNDP.Length);
                                }
                                sPhone = sPhone.Insert(0, sCC);
                                AppliedNP = true;
                            }
                            else
                            {//Could be international 00.

                                // Example for Denmark without an AreaCode: '33123456' doesn't
                                // start with '0', so CheckForDefaultPrefixes returns true and the
                                // digits are written back without '45'.
                                AppliedNP = CheckForDefaultPrefixes(sPhone, sCC);
                            }
                            break;

                        case EResult.resNDP_CC_Unavailable: //Conditions, except the defaults; Defaults are not allowed; Note: This is what happens when we don't know the Number Plan.
                            // Here sIDP is the default '00' and sCC is empty. A number starting
                            // with '00' keeps its remainder when at least two characters are left:
                            // '0049301234' becomes '49301234'. Otherwise CheckForDefaultPrefixes
                            // runs without a CC, so a single leading '0' followed by another digit
                            // fails. Example: '0612345' returns false, while '612345' returns true
                            // unchanged.
                            if (sPhone.StartsWith(sIDP))
                            {
                                sPhone = sPhone.Remove(0, sIDP.Length);
                                if (sPhone.Length >= 2) AppliedNP = true;
                            }
                            else AppliedNP = CheckForDefaultPrefixes(sPhone);
                            break;

                        // resCC_Only lands here as well. For countries that return only a CC, such
                        // as Jersey, Guernsey or Antarctica, a number without a leading '+' and
                        // not caught by the CC checks above is never applied, and the method
                        // returns false.
                        default:  //GetIDP_NDP_CC returned with failure.
                            break;
                    }
                }
            }

            // Runs only after success, and only when the caller passed a BCountry. The number is
            // cleaned again with the international prefix dropped, so leading '+' and '0'
            // characters and all separators go; PhoneNumber2Country has no prefix that starts with
            // '+' or '0'. The country found is assigned to the BCountry parameter. The number
            // written back below is still sPhone, not this stripped copy.
            if (AppliedNP && BCountry != ECountry.cDefaultBCountry)
            {
                string sClean = sPhone;
                CleanPhoneNumber(sPhone, false, ref sClean, ref sWCleanPhone);
                ECountry outCountry;
                PhoneNumber2Country(sClean, out outCountry);
                BCountry = outCountry;

            }
            // The ref is written only on success. Callers that ignore the return value, as
            // ComparePhoneNumbers does, keep working with the raw input when no rule applied.
            if (AppliedNP)
            {
                PhoneNumber = sPhone;

            }
            return AppliedNP;

        }
        //---------------------------
        //PhoneNumber2Country()
        public static bool PhoneNumber2Country(string PhoneNumber, out ECountry Country)
        {
            // Expects digits that start with a country code, in the form ApplyNumberPlan produces.
            // Prefixes are tested from top to bottom and the first match returns, so a longer
            // prefix must sit above any shorter prefix it begins with; Isle of Man '441624', for
            // example, sits above United Kingdom '44'. A number starting with '0' or '+' matches
            // nothing and gives cUnknown with false. A null number throws.
            if (PhoneNumber.Length == 0)
            {
                Country = ECountry.cUnknown; return false;
            }
            //Special numbers first.
            //Cocos Keeling Islands Test
            if (PhoneNumber.StartsWith("6189162"))
            {
                // These territory prefixes begin with '61' or '44', and they must stay above the
                // two-digit Australia and United Kingdom tests near the end, which would otherwise
                // claim them. '6189162123' stops here, while '61291234567' falls through to
                // Australia.
                Country = ECountry.cCocos_Keeling_Islands; return true;
            }
            //Isle of Man Test
            if (PhoneNumber.StartsWith("441624"))
            {
                Country = ECountry.cIsleOfMan; return true;
            }
            //West Island Test
            if (PhoneNumber.StartsWith("619162"))
            {
                Country = ECountry.cCocos_Keeling_Islands; return true;
            }
            //Christmas Island Test
            if (PhoneNumber.StartsWith("616724"))
            {
                Country = ECountry.cChristmasIsland; return true;
            }
            //West Island Test
            if (PhoneNumber.StartsWith("619164"))
            {
                Country = ECountry.cChristmasIsland; return true;
            }
            // Numbers that start with '1' are resolved by their area code, the three digits after
            // the '1', before the generic '1' test at the end. The territory area codes are
            // checked here first, ahead of the United States and Canada list below.
            if (PhoneNumber.StartsWith("1264"))
            { //Anguilla - Anguilla.
                Country = ECountry.cAnguilla; return true;
            }
            if (PhoneNumber.StartsWith("1268"))
            { //Antigua and Barbuda - Antigua and Barbuda.
                Country = ECountry.cAntiguaAndBarbuda; return true;
            }
            if (PhoneNumber.StartsWith("1242"))
            { //Bahamas - Bahamas.
                Country = ECountry.cBahamas; return true;
            }
            if (PhoneNumber.StartsWith("1246"))
            { //Barbados - Barbados.
                Country = ECountry.cBarbados; return true;
            }
            if (PhoneNumber.StartsWith("1441"))
            { //Bermuda - Bermuda.
                Country = ECountry.cBermuda; return true;
            }
            if (PhoneNumber.StartsWith("1284"))
            {  //British Virgin Islands - Virgin Islands, British.
                Country = ECountry.cVirginIslands_British_; return true;
            }
            if (PhoneNumber.StartsWith("1767"))
            { //Dominica - Dominica.
                Country = ECountry.cDominica; return true;
            }
            if (PhoneNumber.StartsWith("1809"))
            { //Dominican Republic - Dominican Republic.
                Country = ECountry.cDominicanRepublic; return true;
            }
            if (PhoneNumber.StartsWith("1829"))
            { //Dominican Republic - Dominican Republic.
                Country = ECountry.cDominicanRepublic; return true;
            }
            if (PhoneNumber.StartsWith("1473"))
            { //Grenada - Grenada.
                Country = ECountry.cGrenada; return true;
            }
            if (PhoneNumber.StartsWith("1671"))
            { //Guam - Guam.
                Country = ECountry.cGuam; return true;
            }
            if (PhoneNumber.StartsWith("1876"))
            { //Jamaica - Jamaica.
                Country = ECountry.cJamaica; return true;
            }
            if (PhoneNumber.StartsWith("1664"))
            { //Montserrat - Montserrat.
                Country = ECountry.cMontserrat; return true;
            }
            if (PhoneNumber.StartsWith("1670"))
            { //Northern Mariana Islands - Northern Mariana Islands.
                Country = ECountry.cNorthernMarianaIslands; return true;
            }
            if (PhoneNumber.StartsWith("1869"))
            { //Saint Kitts and Nevis - Saint Kitts and Nevis.
                Country = ECountry.cSaintKittsAndNevis; return true;
            }
            if (PhoneNumber.StartsWith("1758"))
            { //Saint Lucia - Saint Lucia.
                Country = ECountry.cSaintLucia; return true;
            }
            if (PhoneNumber.StartsWith("1784"))
            { //Saint Vincent and the Grenadines - Saint Vincent and the Grenadines.
                Country = ECountry.cSaintVincentAndTheGrenadines; return true;
            }
            if (PhoneNumber.StartsWith("1868"))
            { //Trinidad and Tobago - Trinidad and Tobago.
                Country = ECountry.cTrinidadAndTobago; return true;
            }
            if (PhoneNumber.StartsWith("1649"))
            { //Turks and Caicos Islands - Turks and Caicos Islands.
                Country = ECountry.cTurksAndCaicosIslands; return true;
            }
            if (PhoneNumber.StartsWith("1340"))
            { //U.S. Virgin Islands - Virgin Islands, U.S..
                Country = ECountry.cVirginIslands_US_; return true;
            }
            if (PhoneNumber.StartsWith("1787"))
            { //United States - Puerto Rico.
                Country = ECountry.cPuertoRico; return true;
            }
            if (PhoneNumber.StartsWith("1939"))
            { //United States - Puerto Rico.
                Country = ECountry.cPuertoRico; return true;
            }
            if (PhoneNumber.StartsWith("1345"))
            { //United States - Cayman Islands.
                Country = ECountry.cCaymanIslands; return true;
            }
            if (PhoneNumber.StartsWith("1684"))
            { //United States - Samoa, American.
                Country = ECountry.cAmericanSamoa; return true;
            }
            // From here, +1 area codes follow in ascending order, four digits each, with some runs
            // collapsed into a three-digit prefix such as '121'. An area code with no listed
            // prefix reaches the final '1' test and becomes cUnitedStates; for example,
            // '18005551234' matches nothing before it.
            if (PhoneNumber.StartsWith("1201"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1202"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1203"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1204"))
            {
                // Canadian area codes sit among the United States ones and return cCanada. Both
                // share CC '1', so only this list tells them apart; for example, '12045551234'
                // gives cCanada.
                Country = ECountry.cCanada; return true;
            }
            if (PhoneNumber.StartsWith("1205"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1206"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1207"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1208"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1209"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("121"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1220"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1221"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1223"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1224"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1225"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1226"))
            {
                Country = ECountry.cCanada; return true;
            }
            if (PhoneNumber.StartsWith("1227"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1228"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1229"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("123"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1241"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1242"))
            {
                Country = ECountry.cBahamas; return true;
            }
            if (PhoneNumber.StartsWith("1243"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1244"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1245"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1246"))
            {
                Country = ECountry.cBarbados; return true;
            }
            if (PhoneNumber.StartsWith("1247"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1248"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1249"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1250"))
            {
                Country = ECountry.cCanada; return true;
            }
            if (PhoneNumber.StartsWith("1251"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1252"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1253"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1254"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1255"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1256"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1257"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1258"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1259"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1260"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1261"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1262"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1263"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1264"))
            {
                Country = ECountry.cAnguilla; return true;
            }
            if (PhoneNumber.StartsWith("1265"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1266"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1267"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1268"))
            {
                Country = ECountry.cAntiguaAndBarbuda; return true;
            }
            if (PhoneNumber.StartsWith("1269"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("127"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1280"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1281"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1282"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1283"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1284"))
            {
                Country = ECountry.cVirginIslands_British_; return true;
            }
            if (PhoneNumber.StartsWith("1285"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1286"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1287"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1288"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1289"))
            {
                Country = ECountry.cCanada; return true;
            }
            if (PhoneNumber.StartsWith("1300"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1301"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1302"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1303"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1304"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1305"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1306"))
            {
                Country = ECountry.cCanada; return true;
            }
            if (PhoneNumber.StartsWith("1307"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1308"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1309"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("131"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("132"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("133"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1340"))
            {
                Country = ECountry.cVirginIslands_US_; return true;
            }
            if (PhoneNumber.StartsWith("1341"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1343"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1345"))
            {
                Country = ECountry.cCaymanIslands; return true;
            }
            if (PhoneNumber.StartsWith("1347"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1348"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("135"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("136"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("138"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1401"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1402"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1403"))
            {
                Country = ECountry.cCanada; return true;
            }
            if (PhoneNumber.StartsWith("1404"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1405"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1406"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1407"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1408"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1409"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1410"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1411"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1412"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1413"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1414"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1415"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1416"))
            {
                Country = ECountry.cCanada; return true;
            }
            if (PhoneNumber.StartsWith("1417"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1418"))
            {
                Country = ECountry.cCanada; return true;
            }
            if (PhoneNumber.StartsWith("1419"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("142"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1430"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1431"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1432"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1433"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1434"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1435"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1436"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1437"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1438"))
            {
                Country = ECountry.cCanada; return true;
            }
            if (PhoneNumber.StartsWith("1439"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1440"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1441"))
            {
                Country = ECountry.cBermuda; return true;
            }
            if (PhoneNumber.StartsWith("1442"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1443"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1445"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1446"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1447"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1448"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1449"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1450"))
            {
                Country = ECountry.cCanada; return true;
            }
            if (PhoneNumber.StartsWith("1456"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1458"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1459"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("146"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1473"))
            {
                Country = ECountry.cGrenada; return true;
            }
            if (PhoneNumber.StartsWith("1474"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1475"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1478"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1479"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("148"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1500"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1501"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1502"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1503"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1504"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1505"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1506"))
            {
                Country = ECountry.cCanada; return true;
            }
            if (PhoneNumber.StartsWith("1507"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1508"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1509"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1510"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1511"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1512"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1513"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1514"))
            {
                Country = ECountry.cCanada; return true;
            }
            if (PhoneNumber.StartsWith("1515"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1516"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1517"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1518"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1519"))
            {
                Country = ECountry.cCanada; return true;
            }
            if (PhoneNumber.StartsWith("152"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("153"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1540"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1541"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1542"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1544"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1545"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("1547"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("155"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("156"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("157"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("158"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            // Three-digit country codes follow. No two-digit code tested further down is the start
            // of any of them, so for these numbers the split into a three-digit block and a
            // two-digit block doesn't change the result.
            if (PhoneNumber.StartsWith("379"))
            {
                Country = ECountry.cVaticanCityState_HolySee_; return true;
            }
            if (PhoneNumber.StartsWith("355"))
            {
                Country = ECountry.cAlbania; return true;
            }
            if (PhoneNumber.StartsWith("213"))
            {
                Country = ECountry.cAlgeria; return true;
            }
            if (PhoneNumber.StartsWith("376"))
            {
                Country = ECountry.cAndorra; return true;
            }
            if (PhoneNumber.StartsWith("244"))
            {
                Country = ECountry.cAngola; return true;
            }
            if (PhoneNumber.StartsWith("672"))
            {
                Country = ECountry.cAntarctica; return true;
            }
            if (PhoneNumber.StartsWith("374"))
            {
                Country = ECountry.cArmenia; return true;
            }
            if (PhoneNumber.StartsWith("297"))
            {
                Country = ECountry.cAruba; return true;
            }
            if (PhoneNumber.StartsWith("994"))
            {
                Country = ECountry.cAzerbaijan; return true;
            }
            if (PhoneNumber.StartsWith("973"))
            {
                Country = ECountry.cBahrain; return true;
            }
            if (PhoneNumber.StartsWith("880"))
            {
                Country = ECountry.cBangladesh; return true;
            }
            if (PhoneNumber.StartsWith("375"))
            {
                Country = ECountry.cBelarus; return true;
            }
            if (PhoneNumber.StartsWith("501"))
            {
                Country = ECountry.cBelize; return true;
            }
            if (PhoneNumber.StartsWith("229"))
            {
                Country = ECountry.cBenin; return true;
            }
            if (PhoneNumber.StartsWith("975"))
            {
                Country = ECountry.cBhutan; return true;
            }
            if (PhoneNumber.StartsWith("591"))
            {
                Country = ECountry.cBolivia; return true;
            }
            if (PhoneNumber.StartsWith("387"))
            {
                Country = ECountry.cBosniaAndHerzegovina; return true;
            }
            if (PhoneNumber.StartsWith("267"))
            {
                Country = ECountry.cBotswana; return true;
            }
            if (PhoneNumber.StartsWith("246"))
            {
                Country = ECountry.cBritishIndianOceanTerritory; return true;
            }
            if (PhoneNumber.StartsWith("673"))
            {
                Country = ECountry.cBruneiDarussalam; return true;
            }
            if (PhoneNumber.StartsWith("359"))
            {
                Country = ECountry.cBulgaria; return true;
            }
            if (PhoneNumber.StartsWith("226"))
            {
                Country = ECountry.cBurkinaFaso; return true;
            }
            if (PhoneNumber.StartsWith("257"))
            {
                Country = ECountry.cBurundi; return true;
            }
            if (PhoneNumber.StartsWith("855"))
            {
                Country = ECountry.cCambodia; return true;
            }
            if (PhoneNumber.StartsWith("237"))
            {
                Country = ECountry.cCameroon; return true;
            }
            if (PhoneNumber.StartsWith("238"))
            {
                Country = ECountry.cCapeVerde; return true;
            }
            if (PhoneNumber.StartsWith("236"))
            {
                Country = ECountry.cCentralAfricanRepublic; return true;
            }
            if (PhoneNumber.StartsWith("235"))
            {
                Country = ECountry.cChad; return true;
            }
            if (PhoneNumber.StartsWith("269"))
            {
                Country = ECountry.cComoros; return true;
            }
            if (PhoneNumber.StartsWith("242"))
            {
                Country = ECountry.cCongo; return true;
            }
            if (PhoneNumber.StartsWith("682"))
            {
                Country = ECountry.cCookIslands; return true;
            }
            if (PhoneNumber.StartsWith("506"))
            {
                Country = ECountry.cCostaRica; return true;
            }
            if (PhoneNumber.StartsWith("225"))
            {
                Country = ECountry.cCoteDIvoire; return true;
            }
            if (PhoneNumber.StartsWith("385"))
            {
                Country = ECountry.cCroatia; return true;
            }
            if (PhoneNumber.StartsWith("357"))
            {
                // The CCs that ApplyNumberPlan accepts unchanged for Cyprus, the Czech Republic,
                // the Democratic Republic of Congo and Estonia resolve back to those same
                // countries in this block.
                Country = ECountry.cCyprus; return true;
            }
            if (PhoneNumber.StartsWith("420"))
            {
                Country = ECountry.cCzechRepublic; return true;
            }
            if (PhoneNumber.StartsWith("243"))
            {
                Country = ECountry.cDemocraticRepublicOfCongo; return true;
            }
            if (PhoneNumber.StartsWith("253"))
            {
                Country = ECountry.cDjibouti; return true;
            }
            if (PhoneNumber.StartsWith("593"))
            {
                Country = ECountry.cEcuador; return true;
            }
            if (PhoneNumber.StartsWith("503"))
            {
                Country = ECountry.cElSalvador; return true;
            }
            if (PhoneNumber.StartsWith("240"))
            {
                Country = ECountry.cEquatorialGuinea; return true;
            }
            if (PhoneNumber.StartsWith("291"))
            {
                Country = ECountry.cEritrea; return true;
            }
            if (PhoneNumber.StartsWith("372"))
            {
                Country = ECountry.cEstonia; return true;
            }
            if (PhoneNumber.StartsWith("251"))
            {
                Country = ECountry.cEthiopia; return true;
            }
            if (PhoneNumber.StartsWith("500"))
            {
                Country = ECountry.cFalklandIslands_Malvinas_; return true;
            }
            if (PhoneNumber.StartsWith("298"))
            {
                Country = ECountry.cFaroeIslands; return true;
            }
            if (PhoneNumber.StartsWith("679"))
            {
                Country = ECountry.cFiji; return true;
            }
            if (PhoneNumber.StartsWith("358"))
            {
                Country = ECountry.cFinland; return true;
            }
            if (PhoneNumber.StartsWith("594"))
            {
                Country = ECountry.cFrenchGuiana; return true;
            }
            if (PhoneNumber.StartsWith("689"))
            {
                Country = ECountry.cFrenchPolynesia; return true;
            }
            if (PhoneNumber.StartsWith("241"))
            {
                Country = ECountry.cGabon; return true;
            }
            if (PhoneNumber.StartsWith("220"))
            {
                Country = ECountry.cGambia; return true;
            }
            if (PhoneNumber.StartsWith("995"))
            {
                Country = ECountry.cGeorgia; return true;
            }
            if (PhoneNumber.StartsWith("233"))
            {
                Country = ECountry.cGhana; return true;
            }
            if (PhoneNumber.StartsWith("350"))
            {
                Country = ECountry.cGibraltar; return true;
            }
            if (PhoneNumber.StartsWith("299"))
            {
                Country = ECountry.cGreenland; return true;
            }
            if (PhoneNumber.StartsWith("590"))
            {
                Country = ECountry.cGuadeloupe; return true;
            }
            if (PhoneNumber.StartsWith("502"))
            {
                Country = ECountry.cGuatemala; return true;
            }
            if (PhoneNumber.StartsWith("224"))
            {
                Country = ECountry.cGuinea; return true;
            }
            if (PhoneNumber.StartsWith("245"))
            {
                Country = ECountry.cGuineaBissau; return true;
            }
            if (PhoneNumber.StartsWith("592"))
            {
                Country = ECountry.cGuyana; return true;
            }
            if (PhoneNumber.StartsWith("509"))
            {
                Country = ECountry.cHaiti; return true;
            }
            if (PhoneNumber.StartsWith("504"))
            {
                Country = ECountry.cHonduras; return true;
            }
            if (PhoneNumber.StartsWith("852"))
            {
                Country = ECountry.cHongKong; return true;
            }
            if (PhoneNumber.StartsWith("354"))
            {
                Country = ECountry.cIceland; return true;
            }
            if (PhoneNumber.StartsWith("964"))
            {
                Country = ECountry.cIraq; return true;
            }
            if (PhoneNumber.StartsWith("353"))
            {
                Country = ECountry.cIreland; return true;
            }
            if (PhoneNumber.StartsWith("972"))
            {
                Country = ECountry.cIsrael; return true;
            }
            if (PhoneNumber.StartsWith("962"))
            {
                Country = ECountry.cJordan; return true;
            }
            if (PhoneNumber.StartsWith("254"))
            {
                Country = ECountry.cKenya; return true;
            }
            if (PhoneNumber.StartsWith("686"))
            {
                Country = ECountry.cKiribati; return true;
            }
            if (PhoneNumber.StartsWith("965"))
            {
                Country = ECountry.cKuwait; return true;
            }
            if (PhoneNumber.StartsWith("996"))
            {
                Country = ECountry.cKyrgyzstan; return true;
            }
            if (PhoneNumber.StartsWith("856"))
            {
                Country = ECountry.cLaos; return true;
            }
            if (PhoneNumber.StartsWith("371"))
            {
                Country = ECountry.cLatvia; return true;
            }
            if (PhoneNumber.StartsWith("961"))
            {
                Country = ECountry.cLebanon; return true;
            }
            if (PhoneNumber.StartsWith("266"))
            {
                Country = ECountry.cLesotho; return true;
            }
            if (PhoneNumber.StartsWith("231"))
            {
                Country = ECountry.cLiberia; return true;
            }
            if (PhoneNumber.StartsWith("218"))
            {
                Country = ECountry.cLibyanArabJamahiriya; return true;
            }
            if (PhoneNumber.StartsWith("423"))
            {
                Country = ECountry.cLiechtenstein; return true;
            }
            if (PhoneNumber.StartsWith("370"))
            {
                Country = ECountry.cLithuania; return true;
            }
            if (PhoneNumber.StartsWith("352"))
            {
                Country = ECountry.cLuxembourg; return true;
            }
            if (PhoneNumber.StartsWith("853"))
            {
                Country = ECountry.cMacao; return true;
            }
            if (PhoneNumber.StartsWith("389"))
            {
                Country = ECountry.cMacedonia; return true;
            }
            if (PhoneNumber.StartsWith("261"))
            {
                Country = ECountry.cMadagascar; return true;
            }
            if (PhoneNumber.StartsWith("265"))
            {
                Country = ECountry.cMalawi; return true;
            }
            if (PhoneNumber.StartsWith("960"))
            {
                Country = ECountry.cMaldives; return true;
            }
            if (PhoneNumber.StartsWith("223"))
            {
                Country = ECountry.cMali; return true;
            }
            if (PhoneNumber.StartsWith("356"))
            {
                Country = ECountry.cMalta; return true;
            }
            if (PhoneNumber.StartsWith("692"))
            {
                Country = ECountry.cMarshallIslands; return true;
            }
            if (PhoneNumber.StartsWith("596"))
            {
                Country = ECountry.cMartinique; return true;
            }
            if (PhoneNumber.StartsWith("222"))
            {
                Country = ECountry.cMauritania; return true;
            }
            if (PhoneNumber.StartsWith("230"))
            {
                Country = ECountry.cMauritius; return true;
            }
            if (PhoneNumber.StartsWith("269"))
            {
                Country = ECountry.cMayotte; return true;
            }
            if (PhoneNumber.StartsWith("691"))
            {
                Country = ECountry.cMicronesia; return true;
            }
            if (PhoneNumber.StartsWith("373"))
            {
                Country = ECountry.cMoldavia; return true;
            }
            if (PhoneNumber.StartsWith("377"))
            {
                Country = ECountry.cMonaco; return true;
            }
            if (PhoneNumber.StartsWith("976"))
            {
                Country = ECountry.cMongolia; return true;
            }
            if (PhoneNumber.StartsWith("212"))
            {
                Country = ECountry.cMorocco; return true;
            }
            if (PhoneNumber.StartsWith("258"))
            {
                Country = ECountry.cMozambique; return true;
            }
            if (PhoneNumber.StartsWith("264"))
            {
                Country = ECountry.cNamibia; return true;
            }
            if (PhoneNumber.StartsWith("674"))
            {
                Country = ECountry.cNauru; return true;
            }
            if (PhoneNumber.StartsWith("977"))
            {
                Country = ECountry.cNepal; return true;
            }
            if (PhoneNumber.StartsWith("599"))
            {
                Country = ECountry.cNetherlandsAntilles; return true;
            }
            if (PhoneNumber.StartsWith("687"))
            {
                Country = ECountry.cNewCaledonia; return true;
            }
            if (PhoneNumber.StartsWith("505"))
            {
                Country = ECountry.cNicaragua; return true;
            }
            if (PhoneNumber.StartsWith("227"))
            {
                Country = ECountry.cNiger; return true;
            }
            if (PhoneNumber.StartsWith("234"))
            {
                Country = ECountry.cNigeria; return true;
            }
            if (PhoneNumber.StartsWith("683"))
            {
                Country = ECountry.cNiue; return true;
            }
            if (PhoneNumber.StartsWith("672"))
            {
                Country = ECountry.cNorfolkIsland; return true;
            }
            if (PhoneNumber.StartsWith("850"))
            {
                Country = ECountry.cNorthKorea; return true;
            }
            if (PhoneNumber.StartsWith("968"))
            {
                Country = ECountry.cOman; return true;
            }
            if (PhoneNumber.StartsWith("680"))
            {
                Country = ECountry.cPalau; return true;
            }
            if (PhoneNumber.StartsWith("970"))
            {
                Country = ECountry.cPalestina; return true;
            }
            if (PhoneNumber.StartsWith("507"))
            {
                Country = ECountry.cPanama; return true;
            }
            if (PhoneNumber.StartsWith("675"))
            {
                Country = ECountry.cPapuaNewGuinea; return true;
            }
            if (PhoneNumber.StartsWith("595"))
            {
                Country = ECountry.cParaguay; return true;
            }
            if (PhoneNumber.StartsWith("693"))
            {
                Country = ECountry.cPitcairn; return true;
            }
            if (PhoneNumber.StartsWith("351"))
            {
                Country = ECountry.cPortugal; return true;
            }
            if (PhoneNumber.StartsWith("974"))
            {
                Country = ECountry.cQatar; return true;
            }
            if (PhoneNumber.StartsWith("262"))
            {
                Country = ECountry.cReunion; return true;
            }
            if (PhoneNumber.StartsWith("250"))
            {
                Country = ECountry.cRwanda; return true;
            }
            if (PhoneNumber.StartsWith("290"))
            {
                Country = ECountry.cSaintHelena; return true;
            }
            if (PhoneNumber.StartsWith("508"))
            {
                Country = ECountry.cSaintPierreAndMiquelon; return true;
            }
            if (PhoneNumber.StartsWith("685"))
            {
                Country = ECountry.cSamoa; return true;
            }
            if (PhoneNumber.StartsWith("378"))
            {
                Country = ECountry.cSanMarino; return true;
            }
            if (PhoneNumber.StartsWith("239"))
            {
                Country = ECountry.cSaoTomeAndPrincipe; return true;
            }
            if (PhoneNumber.StartsWith("966"))
            {
                Country = ECountry.cSaudiArabia; return true;
            }
            if (PhoneNumber.StartsWith("221"))
            {
                Country = ECountry.cSenegal; return true;
            }
            if (PhoneNumber.StartsWith("381"))
            {
                Country = ECountry.cSerbia; return true;
            }
            if (PhoneNumber.StartsWith("382"))
            {
                Country = ECountry.cMontenegro; return true;
            }
            if (PhoneNumber.StartsWith("248"))
            {
                Country = ECountry.cSeychelles; return true;
            }
            if (PhoneNumber.StartsWith("232"))
            {
                Country = ECountry.cSierraLeone; return true;
            }
            if (PhoneNumber.StartsWith("421"))
            {
                Country = ECountry.cSlovakia; return true;
            }
            if (PhoneNumber.StartsWith("386"))
            {
                Country = ECountry.cSlovenia; return true;
            }
            if (PhoneNumber.StartsWith("677"))
            {
                Country = ECountry.cSolomonIslands; return true;
            }
            if (PhoneNumber.StartsWith("252"))
            {
                Country = ECountry.cSomalia; return true;
            }
            if (PhoneNumber.StartsWith("995"))
            {
                Country = ECountry.cSouthGeorgiaAndTheSouthSandwichIslands; return true;
            }
            if (PhoneNumber.StartsWith("249"))
            {
                Country = ECountry.cSudan; return true;
            }
            if (PhoneNumber.StartsWith("597"))
            {
                Country = ECountry.cSuriname; return true;
            }
            if (PhoneNumber.StartsWith("268"))
            {
                Country = ECountry.cSwaziland; return true;
            }
            if (PhoneNumber.StartsWith("963"))
            {
                Country = ECountry.cSyrianArabRepublic; return true;
            }
            if (PhoneNumber.StartsWith("886"))
            {
                Country = ECountry.cTaiwan; return true;
            }
            if (PhoneNumber.StartsWith("992"))
            {
                Country = ECountry.cTajikistan; return true;
            }
            if (PhoneNumber.StartsWith("255"))
            {
                Country = ECountry.cTanzania; return true;
            }
            if (PhoneNumber.StartsWith("670"))
            {
                Country = ECountry.cTimorLeste; return true;
            }
            if (PhoneNumber.StartsWith("228"))
            {
                Country = ECountry.cTogo; return true;
            }
            if (PhoneNumber.StartsWith("690"))
            {
                Country = ECountry.cTokelau; return true;
            }
            if (PhoneNumber.StartsWith("676"))
            {
                Country = ECountry.cTonga; return true;
            }
            if (PhoneNumber.StartsWith("216"))
            {
                Country = ECountry.cTunisia; return true;
            }
            if (PhoneNumber.StartsWith("993"))
            {
                Country = ECountry.cTurkmenistan; return true;
            }
            if (PhoneNumber.StartsWith("688"))
            {
                Country = ECountry.cTuvalu; return true;
            }
            if (PhoneNumber.StartsWith("256"))
            {
                Country = ECountry.cUganda; return true;
            }
            if (PhoneNumber.StartsWith("380"))
            {
                Country = ECountry.cUkraine; return true;
            }
            if (PhoneNumber.StartsWith("971"))
            {
                Country = ECountry.cUnitedArabEmirates; return true;
            }
            if (PhoneNumber.StartsWith("598"))
            {
                Country = ECountry.cUruguay; return true;
            }
            if (PhoneNumber.StartsWith("998"))
            {
                Country = ECountry.cUzbekistan; return true;
            }
            if (PhoneNumber.StartsWith("678"))
            {
                Country = ECountry.cVanuatu; return true;
            }
            if (PhoneNumber.StartsWith("681"))
            {
                Country = ECountry.cWallisAndFutuna; return true;
            }
            if (PhoneNumber.StartsWith("967"))
            {
                Country = ECountry.cYemen; return true;
            }
            if (PhoneNumber.StartsWith("260"))
            {
                Country = ECountry.cZambia; return true;
            }
            if (PhoneNumber.StartsWith("263"))
            {
                Country = ECountry.cZimbabwe; return true;
            }
            // Two-digit country codes come after every longer prefix. A number like '4930123456'
            // passes all the earlier tests and stops only at '49', Germany.
            if (PhoneNumber.StartsWith("58"))
            {
                Country = ECountry.cVenezuela; return true;
            }
            if (PhoneNumber.StartsWith("84"))
            {
                Country = ECountry.cVietnam; return true;
            }
            if (PhoneNumber.StartsWith("44"))
            {
                Country = ECountry.cUnitedKingdom; return true;
            }
            if (PhoneNumber.StartsWith("90"))
            {
                Country = ECountry.cTurkey; return true;
            }
            if (PhoneNumber.StartsWith("66"))
            {
                Country = ECountry.cThailand; return true;
            }
            if (PhoneNumber.StartsWith("46"))
            {
                Country = ECountry.cSweden; return true;
            }
            if (PhoneNumber.StartsWith("41"))
            {
                Country = ECountry.cSwitzerland; return true;
            }
            if (PhoneNumber.StartsWith("82"))
            {
                Country = ECountry.cSouthKorea; return true;
            }
            if (PhoneNumber.StartsWith("34"))
            {
                Country = ECountry.cSpain; return true;
            }
            if (PhoneNumber.StartsWith("94"))
            {
                Country = ECountry.cSriLanka; return true;
            }
            if (PhoneNumber.StartsWith("27"))
            {
                Country = ECountry.cSouthAfrica; return true;
            }
            if (PhoneNumber.StartsWith("65"))
            {
                Country = ECountry.cSingapore; return true;
            }
            if (PhoneNumber.StartsWith("40"))
            {
                Country = ECountry.cRomania; return true;
            }
            if (PhoneNumber.StartsWith("51"))
            {
                Country = ECountry.cPeru; return true;
            }
            if (PhoneNumber.StartsWith("63"))
            {
                Country = ECountry.cPhilippines; return true;
            }
            if (PhoneNumber.StartsWith("48"))
            {
                Country = ECountry.cPoland; return true;
            }
            if (PhoneNumber.StartsWith("92"))
            {
                Country = ECountry.cPakistan; return true;
            }
            if (PhoneNumber.StartsWith("47"))
            {
                Country = ECountry.cNorway; return true;
            }
            if (PhoneNumber.StartsWith("64"))
            {
                Country = ECountry.cNewZealand; return true;
            }
            if (PhoneNumber.StartsWith("31"))
            {
                Country = ECountry.cNetherlands; return true;
            }
            if (PhoneNumber.StartsWith("95"))
            {
                Country = ECountry.cMyanmar; return true;
            }
            if (PhoneNumber.StartsWith("52"))
            {
                Country = ECountry.cMexico; return true;
            }
            if (PhoneNumber.StartsWith("60"))
            {
                Country = ECountry.cMalaysia; return true;
            }
            if (PhoneNumber.StartsWith("81"))
            {
                Country = ECountry.cJapan; return true;
            }
            if (PhoneNumber.StartsWith("62"))
            {
                Country = ECountry.cIndonesia; return true;
            }
            if (PhoneNumber.StartsWith("98"))
            {
                Country = ECountry.cIran; return true;
            }
            if (PhoneNumber.StartsWith("39"))
            {
                Country = ECountry.cItaly; return true;
            }
            if (PhoneNumber.StartsWith("91"))
            {
                Country = ECountry.cIndia; return true;
            }
            if (PhoneNumber.StartsWith("36"))
            {
                Country = ECountry.cHungary; return true;
            }
            if (PhoneNumber.StartsWith("30"))
            {
                Country = ECountry.cGreece; return true;
            }
            if (PhoneNumber.StartsWith("49"))
            {
                Country = ECountry.cGermany; return true;
            }
            if (PhoneNumber.StartsWith("33"))
            {
                Country = ECountry.cFrance; return true;
            }
            if (PhoneNumber.StartsWith("20"))
            {
                Country = ECountry.cEgypt; return true;
            }
            if (PhoneNumber.StartsWith("45"))
            {
                Country = ECountry.cDenmark; return true;
            }
            if (PhoneNumber.StartsWith("53"))
            {
                Country = ECountry.cCuba; return true;
            }
            if (PhoneNumber.StartsWith("57"))
            {
                Country = ECountry.cColombia; return true;
            }
            if (PhoneNumber.StartsWith("56"))
            {
                Country = ECountry.cChile; return true;
            }
            if (PhoneNumber.StartsWith("86"))
            {
                Country = ECountry.cChina; return true;
            }
            if (PhoneNumber.StartsWith("55"))
            {
                Country = ECountry.cBrazil; return true;
            }
            if (PhoneNumber.StartsWith("32"))
            {
                Country = ECountry.cBelgium; return true;
            }
            if (PhoneNumber.StartsWith("61"))
            {
                Country = ECountry.cAustralia; return true;
            }
            if (PhoneNumber.StartsWith("43"))
            {
                Country = ECountry.cAustria; return true;
            }
            if (PhoneNumber.StartsWith("54"))
            {
                Country = ECountry.cArgentina; return true;
            }

            if (PhoneNumber.StartsWith("93"))
            {
                Country = ECountry.cAfghanistan; return true;
            }
            // Single-digit codes run last, because '1' and '7' would otherwise swallow every
            // longer code that begins with them.
            if (PhoneNumber.StartsWith("1"))
            {
                Country = ECountry.cUnitedStates; return true;
            }
            if (PhoneNumber.StartsWith("7"))
            {
                Country = ECountry.cRussianFederation; return true;
            }
            if (PhoneNumber.StartsWith("7"))
            {
                Country = ECountry.cKazakhstan; return true;
            }
            // No prefix matched. Country is an out parameter and must be assigned on every path,
            // so cUnknown is set here and the method returns false.
            Country = ECountry.cUnknown;
            return false;
        }

        //-----
        public static bool IsValidPhoneNumber(string PhoneNumber, ECountry Country, bool AnEmptyNumberIsValid)
        {
            // Shorthand for the full check with readability characters allowed, so a number like
            // '612 345-678' can pass for Spain.
            return IsValidPhoneNumber(PhoneNumber, Country, true, AnEmptyNumberIsValid);
        }

        /// <summary>
        /// A number is valid when, after trimming, it holds only digits, readability characters and
        /// at most one leading '+'. It also needs at least two digits, must not be all zeros, and
        /// ApplyNumberPlan must succeed for Country. The plan is applied to a local copy, so the
        /// caller's string is unchanged. Spain examples: '+34 612 345 678' passes, '612-ABC' fails
        /// at 'A', '0-0' fails as all zeros.
        /// </summary>
        public static bool IsValidPhoneNumber(string PhoneNumber, ECountry Country, bool AllowReadabilityChars, bool AnEmptyNumberIsValid)
        {
            // Trim removes surrounding whitespace, so outer tabs and spaces don't fail the
            // character test. A null number throws here.
            PhoneNumber = PhoneNumber.Trim();
            if (PhoneNumber == string.Empty)
            {
                if (AnEmptyNumberIsValid) return true;
                return false;
            }
            int NDigits = 0;
            int validDigits = 0;
            int zeros = 0;
            foreach (char ch in PhoneNumber)
            {
                // NDigits counts every accepted character, not only digits, so '+' is allowed only
                // before anything else: '+34' passes, but '-+34' and '3+4' fail.
                if (NDigits == 0 && ch == '+' || char.IsDigit(ch) || IsReadabilityChar(ch))
                {
                    NDigits++;
                    if (char.IsDigit(ch))
                    {
                        validDigits++;
                        if (ch == '0')
                        {
                            zeros++;
                        }
                    }
                }
                else return false;

            }
            // validDigits counts real digits only, so separators can't make up the two-digit
            // minimum: '(1)' fails.
            if (validDigits < 2)
            {
                return false;
            }
            // A number made only of zeros, such as '000', is rejected before the plan is tried.
            if (zeros == validDigits)
            {
                return false;
            }
            // Readability characters are passed through, so the plan works on the same form that
            // the checks above accepted. ApplyNumberPlan's bool becomes the answer. A Jersey
            // number without '+' fails here, for example, because Jersey's plan is CC-only.
            return ApplyNumberPlan(ref PhoneNumber, Country, AllowReadabilityChars);
        }

        /// <summary>
        /// Two numbers match when, after ApplyNumberPlan with readability characters removed, they
        /// are equal ignoring case. Example for Spain: '+34 612 345 678', '0034612345678' and
        /// '612345678' all become '34612345678' and match each other.
        /// </summary>
        public static bool ComparePhoneNumbers(string Number1, string Number2, ECountry Country, bool EmptyNumbersDoNotMatch, bool OnlyValidNumbersCanMatch)
        {
            if (OnlyValidNumbersCanMatch)
            {
                // EmptyNumbersDoNotMatch is inverted into AnEmptyNumberIsValid. With
                // EmptyNumbersDoNotMatch false, two empty numbers pass validity here and then
                // compare equal below.
                if (!IsValidPhoneNumber(Number1, Country, !EmptyNumbersDoNotMatch) ||
                    !IsValidPhoneNumber(Number2, Country, !EmptyNumbersDoNotMatch))
                {
                    return false;
                }
            }

            // The return values are ignored, so a number that no rule applies to keeps its
            // original text, separators and all, and is compared that way. For Jersey, '612 345'
            // and '612345' don't match. A null number throws inside ApplyNumberPlan.
            ApplyNumberPlan(ref Number1, Country, false);
            ApplyNumberPlan(ref Number2, Country, false);
            // Only the case where both are empty is rejected here; one empty and one non-empty
            // number simply compare unequal below.
            if (EmptyNumbersDoNotMatch && Number1 == string.Empty && Number2 == string.Empty) return false;
            // ToLower and CompareTo both use the current culture; for digit strings the outcome is
            // plain equality.
            return Number1.ToLower().CompareTo(Number2.ToLower()) == 0;

        }
        //---------------
        public static bool CheckForDefaultPrefixes(string PhoneNumber, string CC = null)
        {
            // Answers whether a number can stand as it is, given one of three openings: a first
            // character other than '0' (with at least two characters); '00' followed by at least
            // two more characters; or a single '0' followed by another digit when a CC is
            // supplied. Callers receive only the bool, and their string isn't changed. Examples:
            // '0049301234' true, '001' false, '0612' true with CC '34' and false without a CC, '7'
            // false.
            if (PhoneNumber.Length >= 2)
            {
                if (PhoneNumber[0] == '0')
                {
                    if ((PhoneNumber[1]) == '0')
                    { //e.g. Brazil		-/- 055831234567
                        PhoneNumber = PhoneNumber.Remove(0, 2);
                        // At least two characters must follow the '00', so '001' falls through to
                        // false.
                        if (PhoneNumber.Length >= 2)
                            return true;
                    }
                    else if (CC != null)
                    {
                        // When a CC is present, a single leading '0' counts as a national prefix,
                        // so the answer is true whatever digits follow.
                        PhoneNumber = PhoneNumber.Remove(0, 1);
                        PhoneNumber = PhoneNumber.Insert(0, CC);
                        return true;
                    }
                }
                else return true;
            }
            return false;
        }
        /// <summary>
        /// For resComplete countries only, removes an NDP that sits between the CC and the rest of
        /// a CC-prefixed number. Numbers that don't start with the CC, and countries with any other
        /// result, are left untouched. Example for Germany: '49030123456' becomes '4930123456'.
        /// With an empty NDP, as for Spain, StartsWith('') matches and nothing is removed.
        /// </summary>
        public static void CleanNationalDialingPrefix(ref string PhoneNumber, ECountry ACountry)
        {
            string sIDP = string.Empty;
            string sNDP = string.Empty;
            string sCC = string.Empty;
            EResult hresult = GetIDP_NDP_CC(ACountry, ref sIDP, ref sNDP, ref sCC); //Get the info. about this country's number plan (NDP + CC).
            // Any result other than resComplete returns before the ref is touched.
            switch (hresult)
            {
                case EResult.resComplete:
                    break;
                default:
                    return;
            }
            if (PhoneNumber.StartsWith(sCC))
            {
                PhoneNumber = PhoneNumber.Remove(0, sCC.Length);
                if (PhoneNumber.StartsWith(sNDP))
                {
                    PhoneNumber = PhoneNumber.Remove(0, sNDP.Length);
                }
                // The CC is put back even when no NDP was found, so at worst the number is rebuilt
                // unchanged.
                PhoneNumber = PhoneNumber.Insert(0, sCC);
            }

        }

        //------------------------------------------------------------------------------------
        public static EResult GetIDP_NDP_CC(ECountry Country, ref string IDP, ref string NDP, ref string CC)
        {
            // Fills IDP, NDP and CC for Country, and its result tells the caller which of them to
            // rely on. A case that ends with break returns resComplete; a case that returns early
            // gives its own result; a country with no case gets resNDP_CC_Unavailable.
            IDP = string.Empty;
            NDP = string.Empty;
            CC = string.Empty;
            // These defaults remain for every value a case doesn't set, early returns included.
            // Papua New Guinea sets no NDP and returns with NDP '0', and the unmatched default
            // returns IDP '00', which ApplyNumberPlan then strips from numbers of unknown
            // countries.
            IDP = "00";
            NDP = "0";
            switch (Country)
            {
                case ECountry.cAfghanistan:
                    CC = "93";
                    break;
                case ECountry.cAlbania:
                    CC = "355";
                    break;
                case ECountry.cAlgeria:
                    CC = "213";
                    // NDP values differ by country. With Algeria's '7', ApplyNumberPlan turns
                    // '71234567' into '2131234567'.
                    NDP = "7";
                    break;
                case ECountry.cAndorra:
                    CC = "376";
                    // Returning early with resNDP_Unavailable leaves NDP at its default '0', which
                    // ApplyNumberPlan then uses only in its area-code branch.
                    return EResult.resNDP_Unavailable;
                case ECountry.cAngola:
                    CC = "244";
                    break;
                case ECountry.cAntarctica:
                    CC = "672";
                    // resCC_Only hands back only a CC. ApplyNumberPlan applies nothing to a number
                    // from such a country unless it carries a '+', and CleanNationalDialingPrefix
                    // skips it.
                    return EResult.resCC_Only;
                case ECountry.cArgentina:
                    CC = "54";
                    break;
                case ECountry.cArmenia:
                    CC = "374";
                    NDP = "8";
                    break;
                case ECountry.cAruba:
                    CC = "297";
                    NDP = "";
                    // Clearing NDP on an early return means ApplyNumberPlan's area-code branch
                    // strips nothing after it inserts the area code.
                    return EResult.resNDP_Unavailable;
                case ECountry.cAustralia:
                // Case labels stacked without a break share one body, so Christmas Island and
                // Cocos (Keeling) Islands get Australia's CC '61' and the default prefixes.
                case ECountry.cChristmasIsland:
                case ECountry.cCocos_Keeling_Islands:
                    CC = "61";
                    break;
                case ECountry.cAustria:

                    CC = "43";
                    break;
                case ECountry.cAzerbaijan:

                    CC = "994";
                    NDP = "8";
                    break;
                case ECountry.cBahrain:

                    CC = "973";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cBangladesh:

                    CC = "880";
                    break;
                case ECountry.cBelarus:

                    CC = "375";
                    // IDP '810' replaces '00', so for Belarus ApplyNumberPlan strips '810' as the
                    // international prefix: '81049301234' gives '49301234'. A number that starts
                    // with '8' but not '810', such as '8171234567', loses the '8' as NDP and
                    // becomes '375171234567'.
                    IDP = "810";
                    NDP = "8";
                    break;
                case ECountry.cBelgium:

                    CC = "32";
                    break;
                case ECountry.cBelize:

                    CC = "501";
                    break;
                case ECountry.cBenin:

                    CC = "229";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cBhutan:

                    CC = "975";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cBolivia:

                    CC = "591";
                    break;
                case ECountry.cBosniaAndHerzegovina:

                    CC = "387";
                    break;
                case ECountry.cBotswana:

                    CC = "267";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cBrazil:

                    CC = "55";
                    break;
                case ECountry.cBritishIndianOceanTerritory:

                    CC = "246";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cBruneiDarussalam:

                    CC = "673";
                    break;
                case ECountry.cBulgaria:

                    CC = "359";
                    break;
                case ECountry.cBurkinaFaso:
                    CC = "226";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cBurundi:

                    CC = "257";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cCambodia:

                    CC = "855";
                    break;
                case ECountry.cCameroon:

                    CC = "237";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cCapeVerde:

                    CC = "238";
                    // An IDP of '0' takes every number starting with '0', because ApplyNumberPlan
                    // tests the IDP first: '0123456' becomes '123456'.
                    IDP = "0";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cCentralAfricanRepublic:

                    CC = "236";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cChad:

                    CC = "235";
                    // Chad's IDP is '15', so '15331234' becomes '331234'.
                    IDP = "15";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cChile:

                    CC = "56";
                    break;
                case ECountry.cChina:

                    CC = "86";
                    break;
                case ECountry.cColombia:

                    CC = "57";
                    break;
                case ECountry.cComoros:

                    CC = "269";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cCongo:

                    CC = "242";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cCookIslands:

                    CC = "682";
                    // This NDP equals the IDP, and ApplyNumberPlan tests the IDP first, so a Cook
                    // Islands number starting with '00' is always treated as international and
                    // never gains '682'.
                    NDP = "00";
                    break;
                case ECountry.cCostaRica:

                    CC = "506";
                    IDP = "00";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cCoteDIvoire:

                    CC = "225";
                    break;
                case ECountry.cCroatia:

                    CC = "385";
                    break;
                case ECountry.cCuba:

                    CC = "53";
                    // Cuba's IDP is '119': '11934123' becomes '34123', while '07123456' goes
                    // through NDP '0' and becomes '537123456'.
                    IDP = "119";
                    break;
                case ECountry.cCyprus:

                    CC = "357";
                    // Cyprus keeps resComplete with an empty NDP, which makes ApplyNumberPlan put
                    // '357' in front of any number that starts with neither '00' nor '357':
                    // '22123456' becomes '35722123456'.
                    NDP = "";
                    break;
                case ECountry.cCzechRepublic:

                    CC = "420";
                    NDP = "";
                    break;
                case ECountry.cDemocraticRepublicOfCongo:

                    CC = "243";
                    NDP = "";
                    break;
                case ECountry.cDenmark:

                    CC = "45";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cDjibouti:

                    CC = "253";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cEcuador:

                    CC = "593";
                    break;
                case ECountry.cEgypt:

                    CC = "20";
                    break;
                case ECountry.cElSalvador:

                    CC = "503";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cEquatorialGuinea:

                    CC = "240";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cEritrea:

                    CC = "291";
                    break;
                case ECountry.cEstonia:

                    CC = "372";
                    NDP = "";
                    break;
                case ECountry.cEthiopia:

                    CC = "251";
                    break;
                case ECountry.cFalklandIslands_Malvinas_:

                    CC = "500";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cFaroeIslands:

                    CC = "298";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cFiji:

                    CC = "679";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cFinland:

                    CC = "358";
                    IDP = "00";
                    break;
                case ECountry.cFrance:

                    CC = "33";
                    break;
                case ECountry.cFrenchGuiana:

                    CC = "594";
                    // French Guiana's IDP is '011', so '00' is not treated as an IDP there.
                    IDP = "011";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cFrenchPolynesia:

                    CC = "689";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cFrenchSouthernTerritories:

                    CC = "689";
                    break;
                case ECountry.cGabon:

                    CC = "241";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cGambia:

                    CC = "220";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cGeorgia:

                    CC = "995";
                    IDP = "810";
                    NDP = "8";
                    break;
                case ECountry.cGermany:

                    CC = "49";
                    break;
                case ECountry.cGhana:

                    CC = "233";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cGibraltar:

                    CC = "350";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cGreece:

                    CC = "30";
                    NDP = "";
                    break;
                case ECountry.cGreenland:

                    CC = "299";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cGuadeloupe:

                    CC = "590";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cGuatemala:

                    CC = "502";
                    NDP = "";
                    break;
                case ECountry.cGuinea:

                    CC = "224";
                    break;
                case ECountry.cGuineaBissau:

                    CC = "245";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cGuyana:

                    CC = "592";
                    break;
                case ECountry.cHaiti:

                    CC = "509";
                    break;
                case ECountry.cVaticanCityState_HolySee_:

                    CC = "39";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cHonduras:

                    CC = "504";
                    break;
                case ECountry.cHongKong:

                    CC = "852";
                    NDP = "";
                    break;
                case ECountry.cHungary:

                    CC = "36";
                    // Two-digit NDP: for Hungary, '0612345678' loses '06' and becomes
                    // '3612345678'. '012345' matches neither prefix, and CheckForDefaultPrefixes
                    // accepts it unchanged.
                    NDP = "06";
                    break;
                case ECountry.cIceland:

                    CC = "354";
                    break;
                case ECountry.cIndia:

                    CC = "91";
                    break;
                case ECountry.cIndonesia:

                    CC = "62";
                    break;
                case ECountry.cIran:

                    CC = "98";
                    break;
                case ECountry.cIraq:

                    CC = "964";
                    break;
                case ECountry.cIreland:

                    CC = "353";
                    break;
                case ECountry.cIsleOfMan:

                    // Isle of Man takes the United Kingdom's CC and default prefixes, so
                    // ApplyNumberPlan gives both the same digits. Only PhoneNumber2Country's
                    // '441624' test tells them apart afterwards.
                    CC = "44";
                    break;
                case ECountry.cIsrael:

                    CC = "972";
                    break;
                case ECountry.cItaly:

                    CC = "39";
                    IDP = "00";
                    NDP = "";
                    break;
                case ECountry.cJapan:

                    CC = "81";
                    break;
                case ECountry.cJordan:

                    CC = "962";
                    break;
                case ECountry.cKazakhstan:

                    // Kazakhstan uses the same CC, IDP and NDP as the Russian Federation below, so
                    // ApplyNumberPlan produces identical digits for both.
                    CC = "7";
                    IDP = "810";
                    NDP = "8";
                    break;
                case ECountry.cKenya:

                    CC = "254";
                    // Kenya's IDP is '000': '0004412345' becomes '4412345', while '0412345' goes
                    // through NDP '0' and becomes '254412345'.
                    IDP = "000";
                    break;
                case ECountry.cKiribati:

                    CC = "686";
                    break;
                case ECountry.cKuwait:

                    CC = "965";
                    break;
                case ECountry.cKyrgyzstan:

                    CC = "996";
                    break;
                case ECountry.cLaos:

                    CC = "856";
                    break;
                case ECountry.cLatvia:

                    CC = "371";
                    NDP = "8";
                    return EResult.resNDP_Unavailable;
                case ECountry.cLebanon:

                    CC = "961";
                    break;
                case ECountry.cLesotho:

                    CC = "266";
                    break;
                case ECountry.cLiberia:

                    CC = "231";
                    NDP = "22";
                    break;
                case ECountry.cLibyanArabJamahiriya:

                    CC = "218";
                    break;
                case ECountry.cLiechtenstein:

                    CC = "423";
                    NDP = "";
                    break;
                case ECountry.cLithuania:

                    CC = "370";
                    NDP = "8";
                    break;
                case ECountry.cLuxembourg:

                    CC = "352";
                    NDP = "";
                    break;
                case ECountry.cMacao:

                    CC = "853";
                    break;
                case ECountry.cMacedonia:

                    CC = "389";
                    break;
                case ECountry.cMadagascar:

                    CC = "261";
                    break;
                case ECountry.cMalawi:

                    CC = "265";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cMalaysia:

                    CC = "60";
                    break;
                case ECountry.cMaldives:

                    CC = "960";
                    break;
                case ECountry.cMali:

                    CC = "223";
                    break;
                case ECountry.cMalta:

                    CC = "356";
                    // Multi-digit NDP strings are matched and removed whole: Malta '21234567'
                    // becomes '356234567'.
                    NDP = "21";
                    break;
                case ECountry.cMarshallIslands:
                    CC = "692";
                    IDP = "011";
                    NDP = "1";
                    break;
                case ECountry.cMartinique:

                    CC = "596";
                    break;
                case ECountry.cMauritania:

                    CC = "222";
                    break;
                case ECountry.cMauritius:

                    CC = "230";
                    // Mauritius uses IDP '020' and NDP '1': '0201234' becomes '1234', and
                    // '1234567' becomes '230234567'.
                    IDP = "020";
                    NDP = "1";
                    break;
                case ECountry.cMayotte:

                    CC = "269";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cMexico:

                    CC = "52";
                    // For Mexico, '0155123456' becomes '5255123456' through NDP '01'. A number
                    // starting with '00' is taken by the IDP test first.
                    NDP = "01";
                    break;
                case ECountry.cMicronesia:

                    CC = "691";
                    IDP = "011";
                    NDP = "1";
                    break;
                case ECountry.cMoldavia:

                    CC = "373";
                    break;
                case ECountry.cMonaco:

                    CC = "377";
                    break;
                case ECountry.cMongolia:

                    CC = "976";
                    NDP = "0";
                    break;
                case ECountry.cMontenegro:
                    CC = "382";
                    break;
                case ECountry.cMorocco:
                // Western Sahara shares Morocco's body, so both return CC '212' with
                // resNDP_Unavailable.
                case ECountry.cWesternSahara:
                    CC = "212";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cMozambique:

                    CC = "258";
                    break;
                case ECountry.cMyanmar:

                    CC = "95";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cNamibia:

                    CC = "264";
                    break;
                case ECountry.cNauru:

                    CC = "674";
                    break;
                case ECountry.cNepal:

                    CC = "977";
                    break;
                case ECountry.cNetherlands:

                    CC = "31";
                    break;
                case ECountry.cNetherlandsAntilles:

                    CC = "599";
                    break;
                case ECountry.cNewCaledonia:

                    CC = "687";
                    break;
                case ECountry.cNewZealand:

                    CC = "64";
                    break;
                case ECountry.cNicaragua:

                    CC = "505";
                    break;
                case ECountry.cNiger:

                    CC = "227";
                    break;
                case ECountry.cNigeria:

                    CC = "234";
                    break;
                case ECountry.cNiue:

                    CC = "683";
                    NDP = "";
                    break;
                case ECountry.cHeardIslandAndMcdonaldIslands:
                    CC = "672";
                    NDP = "";
                    break;
                case ECountry.cNorfolkIsland:
                    CC = "672";
                    NDP = "";
                    break;
                case ECountry.cNorthKorea:

                    CC = "850";
                    break;
                case ECountry.cBouvetIsland:
                    // Bouvet Island, Norway, and Svalbard and Jan Mayen all get CC '47' with an
                    // empty NDP and resComplete: Norway '22123456' becomes '4722123456'.
                    CC = "47";
                    NDP = "";
                    break;
                case ECountry.cNorway:
                    CC = "47";
                    NDP = "";
                    break;
                case ECountry.cSvalbardAndJanMayen:
                    CC = "47";
                    NDP = "";
                    break;
                case ECountry.cOman:

                    CC = "968";
                    break;
                case ECountry.cPakistan:

                    CC = "92";
                    break;
                case ECountry.cPalau:

                    CC = "680";
                    IDP = "011";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cPalestina:

                    CC = "970";
                    break;
                case ECountry.cPanama:

                    CC = "507";
                    break;
                case ECountry.cPapuaNewGuinea:

                    CC = "675";
                    // Papua New Guinea's IDP is '05': '0561212345' becomes '61212345'.
                    IDP = "05";
                    return EResult.resNDP_Unavailable;
                case ECountry.cParaguay:

                    CC = "595";
                    break;
                case ECountry.cPeru:

                    CC = "51";
                    break;
                case ECountry.cPhilippines:

                    CC = "63";
                    break;
                case ECountry.cPitcairn:

                    CC = "64";
                    break;
                case ECountry.cPoland:

                    CC = "48";
                    break;
                case ECountry.cPortugal:

                    CC = "351";
                    NDP = "";
                    break;
                case ECountry.cQatar:

                    CC = "974";
                    break;
                case ECountry.cReunion:

                    CC = "262";
                    break;
                case ECountry.cRomania:

                    CC = "40";
                    break;
                case ECountry.cRussianFederation:

                    CC = "7";
                    IDP = "810";
                    NDP = "8";
                    break;
                case ECountry.cRwanda:

                    CC = "250";
                    break;
                case ECountry.cSaintHelena:

                    CC = "290";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cSaintPierreAndMiquelon:

                    CC = "508";
                    break;
                case ECountry.cSamoa:

                    CC = "685";
                    // IDP and NDP are both '0', and the IDP test runs first, so ApplyNumberPlan
                    // strips a leading '0' as international and never adds '685': '0123456'
                    // becomes '123456'.
                    IDP = "0";
                    NDP = "0";
                    break;
                case ECountry.cSanMarino:

                    CC = "378";
                    break;
                case ECountry.cSaoTomeAndPrincipe:

                    CC = "239";
                    break;
                case ECountry.cSaudiArabia:

                    CC = "966";
                    break;
                case ECountry.cSenegal:

                    CC = "221";
                    break;
                case ECountry.cSerbia:

                    CC = "381";
                    break;
                case ECountry.cSeychelles:

                    CC = "248";
                    break;
                case ECountry.cSierraLeone:

                    CC = "232";
                    break;
                case ECountry.cSingapore:

                    CC = "65";
                    NDP = "";
                    break;
                case ECountry.cSlovakia:

                    CC = "421";
                    break;
                case ECountry.cSlovenia:

                    CC = "386";
                    break;
                case ECountry.cSolomonIslands:

                    CC = "677";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cSomalia:

                    CC = "252";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cSouthAfrica:

                    CC = "27";
                    break;
                case ECountry.cSouthGeorgiaAndTheSouthSandwichIslands:

                    CC = "995";
                    IDP = "810";
                    NDP = "8";
                    break;
                case ECountry.cSouthKorea:

                    CC = "82";
                    IDP = "00";
                    NDP = "0";
                    break;
                case ECountry.cSpain:

                    CC = "34";
                    NDP = "";
                    break;
                case ECountry.cSriLanka:

                    CC = "94";
                    break;
                case ECountry.cSudan:

                    CC = "249";
                    break;
                case ECountry.cSuriname:

                    CC = "597";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cSwaziland:

                    CC = "268";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cSweden:

                    CC = "46";
                    break;
                case ECountry.cSwitzerland:

                    CC = "41";
                    break;
                case ECountry.cSyrianArabRepublic:

                    CC = "963";
                    break;
                case ECountry.cTaiwan:

                    CC = "886";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cTajikistan:

                    CC = "992";
                    IDP = "810";
                    NDP = "8";
                    break;
                case ECountry.cTanzania:

                    CC = "255";
                    break;
                case ECountry.cThailand:

                    CC = "66";
                    break;
                case ECountry.cTimorLeste:

                    CC = "670";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cTogo:

                    CC = "228";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cTokelau:

                    CC = "690";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cTonga:

                    CC = "676";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cTunisia:

                    CC = "216";
                    break;
                case ECountry.cTurkey:

                    CC = "90";
                    break;
                case ECountry.cTurkmenistan:

                    CC = "993";
                    IDP = "810";
                    NDP = "8";
                    break;
                case ECountry.cTuvalu:

                    CC = "688";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cUganda:

                    CC = "256";
                    break;
                case ECountry.cUkraine:

                    CC = "380";
                    IDP = "810";
                    NDP = "8";
                    break;
                case ECountry.cUnitedArabEmirates:

                    CC = "971";
                    NDP = "";
                    break;
                case ECountry.cUnitedKingdom:

                    CC = "44";
                    break;
                // Countries of the +1 plan. The 3-digit area code belongs to the national number, so
                // the CC is "1" for all of them. For example, Jamaica "18765551234" drops NDP "1"
                // and becomes "18765551234" again through CC "1", while Jamaica "8765551234" (not
                // starting with "1") is not NDP-matched.
                case ECountry.cUnitedStates:
                    CC = "1";
                    IDP = "011";
                    NDP = "1";
                    break;
                case ECountry.cAmericanSamoa:
                    CC = "1";
                    IDP = "011";
                    NDP = "1";
                    break;
                case ECountry.cAnguilla:
                    CC = "1";
                    IDP = "011";
                    NDP = "1";
                    break;
                case ECountry.cAntiguaAndBarbuda:
                    CC = "1";
                    IDP = "011";
                    NDP = "1";
                    break;
                case ECountry.cBahamas:
                    CC = "1";
                    IDP = "011";
                    NDP = "1";
                    break;
                case ECountry.cBarbados:
                    CC = "1";
                    IDP = "011";
                    NDP = "1";
                    break;
                case ECountry.cBermuda:
                    CC = "1";
                    IDP = "011";
                    NDP = "1";
                    break;
                case ECountry.cCanada:
                    CC = "1";
                    IDP = "011";
                    NDP = "1";
                    break;
                case ECountry.cCaymanIslands:
                    CC = "1";
                    IDP = "011";
                    NDP = "1";
                    break;
                case ECountry.cDominica:
                    CC = "1";
                    IDP = "011";
                    NDP = "1";
                    break;
                case ECountry.cDominicanRepublic:
                    CC = "1";
                    IDP = "011";
                    NDP = "1";
                    break;
                case ECountry.cGrenada:
                    CC = "1";
                    IDP = "011";
                    NDP = "1";
                    break;
                case ECountry.cGuam:
                    CC = "1";
                    IDP = "011";
                    NDP = "1";
                    break;
                case ECountry.cJamaica:
                    CC = "1";
                    IDP = "011";
                    NDP = "1";
                    break;
                case ECountry.cMontserrat:
                    CC = "1";
                    IDP = "011";
                    NDP = "1";
                    break;
                case ECountry.cNorthernMarianaIslands:
                    CC = "1";
                    IDP = "011";
                    NDP = "1";
                    break;
                case ECountry.cPuertoRico:
                    CC = "1";
                    IDP = "011";
                    NDP = "1";
                    break;
                case ECountry.cSaintKittsAndNevis:
                    CC = "1";
                    IDP = "011";
                    NDP = "1";
                    break;
                case ECountry.cSaintLucia:
                    CC = "1";
                    IDP = "011";
                    NDP = "1";
                    break;
                case ECountry.cSaintVincentAndTheGrenadines:
                    CC = "1";
                    IDP = "011";
                    NDP = "1";
                    break;
                case ECountry.cTrinidadAndTobago:
                    CC = "1";
                    IDP = "011";
                    NDP = "1";
                    break;
                case ECountry.cTurksAndCaicosIslands:
                    CC = "1";
                    IDP = "011";
                    NDP = "1";
                    break;
                case ECountry.cVirginIslands_British_:
                    CC = "1";
                    IDP = "011";
                    NDP = "1";
                    break;
                case ECountry.cVirginIslands_US_:
                    CC = "1";
                    IDP = "011";
                    NDP = "1";
                    break;
                case ECountry.cUnitedStatesMinorOutlyingIslands:
                    CC = "1";
                    break;
                case ECountry.cUruguay:

                    CC = "598";
                    break;
                case ECountry.cUzbekistan:

                    CC = "998";
                    IDP = "810";
                    NDP = "8";
                    break;
                case ECountry.cVanuatu:

                    CC = "678";
                    IDP = "011";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cVenezuela:

                    CC = "58";
                    IDP = "00";
                    NDP = "0";
                    break;
                case ECountry.cVietnam:

                    CC = "84";
                    break;
                case ECountry.cWallisAndFutuna:

                    CC = "681";
                    // Wallis and Futuna's IDP is '19': '19331234' becomes '331234'.
                    IDP = "19";
                    NDP = "";
                    return EResult.resNDP_Unavailable;
                case ECountry.cYemen:

                    CC = "967";
                    break;
                case ECountry.cZambia:

                    CC = "260";
                    break;
                case ECountry.cZimbabwe:

                    CC = "263";
                    break;
                case ECountry.cJersey:

                    CC = "44";
                    // Jersey and Guernsey get the United Kingdom's CC but resCC_Only, so
                    // ApplyNumberPlan leaves their national numbers unapplied.
                    return EResult.resCC_Only;
                case ECountry.cGuernsey:

                    CC = "44";
                    return EResult.resCC_Only;
                case ECountry.cSaintBarthelemy:

                    CC = "358";
                    return EResult.resCC_Only;
                case ECountry.cAlandIslands:

                    CC = "358";
                    return EResult.resCC_Only;
                case ECountry.cSaintMartin_FrenchPart:

                    CC = "1";
                    return EResult.resCC_Only;
                default:
                    // Any country without a case, including cUnknown and the negative members,
                    // ends here with IDP '00', NDP '0' and an empty CC.
                    return EResult.resNDP_CC_Unavailable;
            }
            // Reached only by cases that end with break.
            return EResult.resComplete;
        }
        //--------------
        public static bool ComparePhoneNumbersNoCountry(string Number1, string Number2, bool EmptyNumbersDoNotMatch, bool OnlyValidNumbersCanMatch)
        {
            // Two numbers match when Number2's text occurs within Number1's, ignoring case, with
            // no cleaning and no number plan. The test is one-directional and literal:
            // '34612345678' contains '612345678' and matches, the reverse pair doesn't, and '612
            // 345 678' doesn't match '612345678'.
            if (OnlyValidNumbersCanMatch)
            {
                // As in ComparePhoneNumbers, AnEmptyNumberIsValid is the inverse of
                // EmptyNumbersDoNotMatch.
                if (!IsValidPhoneNumberNoCountry(Number1, !EmptyNumbersDoNotMatch) ||
                    !IsValidPhoneNumberNoCountry(Number2, !EmptyNumbersDoNotMatch))
                {
                    return false;
                }
            }

            // When empty numbers must not match, an empty number on either side is rejected
            // before Contains.
            if (EmptyNumbersDoNotMatch && (Number1 == string.Empty || Number2 == string.Empty)) return false;
            // Contains returns true for an empty Number2, so when empty numbers may match, an
            // empty Number2 matches any Number1. ToLower is culture-sensitive, and a null number
            // throws here.
            return Number1.ToLower().Contains(Number2.ToLower());
        }
        //IsValidPhoneNumberNoCountry()
        public static bool IsValidPhoneNumberNoCountry(string PhoneNumber, bool AnEmptyNumberIsValid)
        {
            // Uses the same default as IsValidPhoneNumber, with readability characters allowed.
            return IsValidPhoneNumberNoCountry(PhoneNumber, true, AnEmptyNumberIsValid);
        }

        /// <summary>
        /// Runs only the character and digit-count tests of IsValidPhoneNumber, with no all-zero
        /// rule and no number plan. So '00' and '+0 0' pass here, while the country-aware check
        /// rejects them.
        /// </summary>
        public static bool IsValidPhoneNumberNoCountry(string PhoneNumber, bool AllowReadabilityChars, bool AnEmptyNumberIsValid)
        {
            PhoneNumber = PhoneNumber.Trim();
            if (PhoneNumber == string.Empty)
            {
                if (AnEmptyNumberIsValid) return true;
                return false;
            }
            int NDigits = 0;
            int validDigits = 0;
            foreach (char ch in PhoneNumber)
            {
                // '+' is accepted only as the first character, because NDigits counts separators
                // as well.
                if (NDigits == 0 && ch == '+' || char.IsDigit(ch) || IsReadabilityChar(ch))
                {
                    NDigits++;
                    if (char.IsDigit(ch))
                    {
                        validDigits++;
                    }
                }
                else return false;
            }

            // Separators don't count toward the minimum, so '(1)' fails and '12' passes.
            if (validDigits < 2)
            {
                return false;
            }

            return true;
        }
    }
}
