/*
 * Maps a process name string to its StatusInterfaceData.EProcess value. It compares the name,
 * ignoring case, against a fixed list of literal names and returns the member paired with the
 * literal that equals it. The single static method keeps no state and reads only its argument and
 * constants, so calls need no set-up and no particular order. The comparisons are split into
 * consecutive if/else-if chains. After each chain the result is tested against the eProcess
 * default, and a match returns at once so later chains never run. A name that matches no literal,
 * including null or an empty string, comes back as eProcess.
 */
using System;

namespace Cynotor.Ng.Fcr
{
    public partial class StatusInterfaceData
    {
        /// <summary>
        /// Returns the member paired with cProcess, or eProcess when no literal equals it. Matching
        /// uses string.Compare with StringComparison.OrdinalIgnoreCase, which compares character
        /// codes after folding letters to one case and applies no culture rules. So "apc", "APC"
        /// and "Apc" all yield eProcessAPC, while leading or trailing spaces, or a different
        /// separator inside the name, prevent a match. A null argument does not throw:
        /// string.Compare orders null before any non-null string, so every comparison is nonzero
        /// and null ends as eProcess.
        /// </summary>
        public static StatusInterfaceData.EProcess GetProcessEnumerator(string cProcess)
        {
            // eProcess is the not-found marker. It is the starting value, it is what each
            // intermediate check tests for, and it is what unknown names return. Because those
            // checks read "still eProcess" as "nothing matched yet", no literal may be paired with
            // eProcess itself. If one were, its match would look like a miss and the search would
            // carry on into the following chains before returning eProcess anyway.
            EProcess result = EProcess.eProcess;
            // The first chain runs from "APC" to "CashUGateway" and holds fifty literals. Because
            // the branches are else-if, at most one assignment in a chain runs, and the remaining
            // comparisons of that chain are skipped once one succeeds. Only a zero result counts
            // as a match. The sign of a nonzero result, which says which string would sort first,
            // plays no part here.
            if (string.Compare(cProcess, "APC", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Case folding works in both directions. An input of "apc" or "Apc" lands here
                // just as "APC" does. The same holds for every literal below, whatever mix of
                // capitals the literal itself is written in.
                result = EProcess.eProcessAPC;
            }
            else if (string.Compare(cProcess, "ARAC", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessARAC;
            }
            else if (string.Compare(cProcess, "ARINFileProcessor", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Comparison is on the whole string, not a prefix. "ARINFileProcessor" and
                // "ARINFileRetriever" share their first eight characters, yet each input reaches
                // only its own branch. "ARINFile" alone matches neither literal and continues
                // through every chain to eProcess.
                result = EProcess.eProcessARINFileProcessor;
            }
            else if (string.Compare(cProcess, "ARINFileRetriever", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessARINFileRetriever;
            }
            else if (string.Compare(cProcess, "AccountManager", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessAccountManager;
            }
            else if (string.Compare(cProcess, "AccountManagerWeb", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "AccountManager" is tested before "AccountManagerWeb", but an input of
                // "AccountManagerWeb" is not caught by the shorter literal. The lengths differ, so
                // that comparison is nonzero, and the next branch assigns
                // eProcessAccountManagerWeb. Branch order therefore never lets a shorter name
                // capture a longer one.
                result = EProcess.eProcessAccountManagerWeb;
            }
            else if (string.Compare(cProcess, "AccountProfileCacheServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessAccountProfileCacheServer;
            }
            else if (string.Compare(cProcess, "AccountServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessAccountServer;
            }
            else if (string.Compare(cProcess, "AccountStatusServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessAccountStatusServer;
            }
            else if (string.Compare(cProcess, "ActiveApplicationChecker", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessActiveApplicationChecker;
            }
            else if (string.Compare(cProcess, "ADAC", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The member name is written by hand and does not follow the literal's spelling:
                // "ADAC" is paired with eProcessAdac. Adding a process means adding both a literal
                // here and an enum member, and the pairing must be typed explicitly. Neither can
                // be computed from the other, so a quick check of casing against the literal does
                // not confirm the branch.
                result = EProcess.eProcessAdac;
            }
            else if (string.Compare(cProcess, "AlarmRouteChanger", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessAlarmRouteChanger;
            }
            else if (string.Compare(cProcess, "AlarmingModelServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessAlarmingModelServer;
            }
            else if (string.Compare(cProcess, "AlarmingPortalServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessAlarmingPortalServer;
            }
            else if (string.Compare(cProcess, "AliveService", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessAliveService;
            }
            else if (string.Compare(cProcess, "AltheonPoller", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessAltheonPoller;
            }
            else if (string.Compare(cProcess, "ApcPollAndView", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "ApcPollAndView" and "APC" near the top of this chain are unrelated as far as
                // this method is concerned. An input "APC" stops at the first branch, and
                // "ApcPollAndView" only matches here, because equality is tested on the full
                // string.
                result = EProcess.eProcessApcPollAndView;
            }
            else if (string.Compare(cProcess, "ApkBuilder", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessApkBuilder;
            }
            else if (string.Compare(cProcess, "AppleGateway", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessAppleGateway;
            }
            else if (string.Compare(cProcess, "ApplicationInsights", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessApplicationInsights;
            }
            else if (string.Compare(cProcess, "Arbitrator", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessArbitrator;
            }
            else if (string.Compare(cProcess, "AsteriskDialOut", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessAsteriskDialOut;
            }
            else if (string.Compare(cProcess, "AtmPoller", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessAtmPoller;
            }
            else if (string.Compare(cProcess, "AtmRouteLoader", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Worked example of neighbouring literals: for the input "atmrouteloader64", the
                // comparison with "AtmRouteLoader" gives nonzero because the input has two extra
                // characters. The following branch compares equal ignoring case and sets
                // eProcessAtmRouteLoader64.
                result = EProcess.eProcessAtmRouteLoader;
            }
            else if (string.Compare(cProcess, "AtmRouteLoader64", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessAtmRouteLoader64;
            }
            else if (string.Compare(cProcess, "AutoLoginServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessAutoLoginServer;
            }
            else if (string.Compare(cProcess, "AutoRechargeServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessAutoRechargeServer;
            }
            else if (string.Compare(cProcess, "AutoRechargeSettingsServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "AutoRechargeServer" and "AutoRechargeSettingsServer" differ only in their
                // middle part, and each needs its exact spelling to match. An input that drops the
                // "Settings" word lands on the previous branch instead, which is the intended
                // pairing for that exact string.
                result = EProcess.eProcessAutoRechargeSettingsServer;
            }
            else if (string.Compare(cProcess, "BBQViewer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessBBQViewer;
            }
            else if (string.Compare(cProcess, "BTAServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessBTAServer;
            }
            else if (string.Compare(cProcess, "BTAV2", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The literal "BTAV2" is tested after "BTAServer". Neither is a special case of
                // the other: "BTA" alone matches nothing in this method and returns eProcess.
                result = EProcess.eProcessBTAV2;
            }
            else if (string.Compare(cProcess, "BackOfficeSchedulerServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessBackOfficeSchedulerServer;
            }
            else if (string.Compare(cProcess, "BandwidthPoller", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessBandwidthPoller;
            }
            else if (string.Compare(cProcess, "BandwidthTestServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessBandwidthTestServer;
            }
            else if (string.Compare(cProcess, "BankingArchiveManager", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessBankingArchiveManager;
            }
            else if (string.Compare(cProcess, "BankingToolService", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessBankingToolService;
            }
            else if (string.Compare(cProcess, "BankingToolWebsite", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessBankingToolWebsite;
            }
            else if (string.Compare(cProcess, "BibitProc", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessBibitProc;
            }
            else if (string.Compare(cProcess, "BlsMod", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessBlsMod;
            }
            else if (string.Compare(cProcess, "BUIS", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // All-capital literals still accept lower-case input. "buis" compares equal to
                // "BUIS" under OrdinalIgnoreCase and yields eProcessBuis, whose own casing differs
                // from the literal.
                result = EProcess.eProcessBuis;
            }
            else if (string.Compare(cProcess, "BulkSMSServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessBulkSMSServer;
            }
            else if (string.Compare(cProcess, "CCRViewer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessCCRViewer;
            }
            else if (string.Compare(cProcess, "CdrLegacyTONG", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The literal "CdrLegacyTONG" and the member eProcessCDRLegacyToNg are cased
                // differently. Only the literal matters for matching, so "cdrlegacytong" and
                // "CDRLEGACYTONG" both land here.
                result = EProcess.eProcessCDRLegacyToNg;
            }
            else if (string.Compare(cProcess, "CdrServ", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "CdrServ" pairs with eProcessCDRserv. As elsewhere, renaming the enum member
                // would not change which input strings reach this branch, and editing the literal
                // would not touch the enum.
                result = EProcess.eProcessCDRserv;
            }
            else if (string.Compare(cProcess, "CSPaymentservice", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessCSPaymentservice;
            }
            else if (string.Compare(cProcess, "CsQueryServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "CsQueryServer" pairs with eProcessCSQueryServer. Callers that produce
                // "CSQueryServer" still match, since the difference is only in letter case.
                result = EProcess.eProcessCSQueryServer;
            }
            else if (string.Compare(cProcess, "CacheMatching", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessCacheMatching;
            }
            else if (string.Compare(cProcess, "CardExpired", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessCardExpired;
            }
            else if (string.Compare(cProcess, "CarrierTestServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessCarrierTestServer;
            }
            else if (string.Compare(cProcess, "CashUGateway", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "CashUGateway" is the last literal of the first chain. An input that reaches
                // here without matching leaves result at eProcess, so the check that follows lets
                // the search continue.
                result = EProcess.eProcessCashUGateway;
            }
            // Leaves after the first chain when it set a value. Without this return the next chain
            // would still run its comparisons. If a later literal equalled an earlier one ignoring
            // case, it would overwrite the result, so the return also makes the first-listed
            // literal the one that counts. The same applies to each check of this kind below.
            if (result != EProcess.eProcess)
            {
                return result;
            }
            // The second chain runs from "Cashier" to "E1Control". The four literals starting
            // "Cashier" only match their exact strings. For example, "CashierX" equals none of
            // "Cashier", "CashierInterfaceTest", "CashierServer" or "CashierXP", and so ends as
            // eProcess.
            if (string.Compare(cProcess, "Cashier", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessCashier;
            }
            else if (string.Compare(cProcess, "CashierInterfaceTest", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessCashierInterfaceTest;
            }
            else if (string.Compare(cProcess, "CashierServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessCashierServer;
            }
            else if (string.Compare(cProcess, "CashierXP", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessCashierXP;
            }
            else if (string.Compare(cProcess, "Cataloghost", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "Cataloghost" has a lower-case h while the member is eProcessCatalogHost.
                // Because case is ignored, the input "CatalogHost" matches the literal anyway.
                result = EProcess.eProcessCatalogHost;
            }
            else if (string.Compare(cProcess, "CatalogService", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessCatalogService;
            }
            else if (string.Compare(cProcess, "ChartsViewer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessChartsViewer;
            }
            else if (string.Compare(cProcess, "CheckDBsTables", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "CheckDBsTables" pairs with eProcessCheckDbsTables. The mixed capitals inside
                // the literal impose nothing on callers; "checkdbstables" is accepted too.
                result = EProcess.eProcessCheckDbsTables;
            }
            else if (string.Compare(cProcess, "CheckPartitions", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessCheckPartitions;
            }
            else if (string.Compare(cProcess, "CheckSmtpServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessCheckSmtpServer;
            }
            else if (string.Compare(cProcess, "CisMod", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessCisMod;
            }
            else if (string.Compare(cProcess, "ClickAndBuyOffice", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessClickAndBuyOffice;
            }
            else if (string.Compare(cProcess, "ClientSettingsServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessClientSettingsServer;
            }
            else if (string.Compare(cProcess, "ClusterCrypter", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessClusterCrypter;
            }
            else if (string.Compare(cProcess, "ClusterManager", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessClusterManager;
            }
            else if (string.Compare(cProcess, "ClusterServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessClusterServer;
            }
            else if (string.Compare(cProcess, "ClusterServerNG", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "ClusterServer", "ClusterServerNG" and "ClusterServerNGx64" form a family where
                // each literal is a prefix of the next. Worked case: "ClusterServerNGX64" fails
                // the first two on length and matches the third ignoring case, giving
                // eProcessClusterServerNGx64.
                result = EProcess.eProcessClusterServerNG;
            }
            else if (string.Compare(cProcess, "ClusterServerNGx64", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessClusterServerNGx64;
            }
            else if (string.Compare(cProcess, "Clustering", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessClustering;
            }
            else if (string.Compare(cProcess, "Clustering2009", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "Clustering2009" is an ordinary string literal. Its trailing digits are compared
                // character by character like any letters, so "Clustering" and "Clustering2009"
                // stay distinct.
                result = EProcess.eProcessClustering2009;
            }
            else if (string.Compare(cProcess, "CmsMod", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessCmsMod;
            }
            else if (string.Compare(cProcess, "CoinServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessCoinServer;
            }
            else if (string.Compare(cProcess, "ConnectionServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessConnectionServer;
            }
            else if (string.Compare(cProcess, "ConnectionServer32", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "ConnectionServer32" and "ConnectionServer64" both need their digits. An input
                // "ConnectionServer" lands on the branch before, not on either numbered variant.
                result = EProcess.eProcessConnectionServer32;
            }
            else if (string.Compare(cProcess, "ConnectionServer64", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessConnectionServer64;
            }
            else if (string.Compare(cProcess, "ConnectionServer_DTAG", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The underscore in "ConnectionServer_DTAG" must appear in the input.
                // "ConnectionServer DTAG" with a space, or "ConnectionServerDTAG" with nothing,
                // matches no literal and returns eProcess.
                result = EProcess.eProcessConnectionServer_DTAG;
            }
            else if (string.Compare(cProcess, "ContraGuard", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessContraGuard;
            }
            else if (string.Compare(cProcess, "ConvertDataServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessConvertDataServer;
            }
            else if (string.Compare(cProcess, "CostCalculator", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessCostCalculator;
            }
            else if (string.Compare(cProcess, "CrashFcrDump", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessCrashFcrDump;
            }
            else if (string.Compare(cProcess, "CreditCardFixTool", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessCreditCardFixTool;
            }
            else if (string.Compare(cProcess, "CrystalBall", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessCrystalBall;
            }
            else if (string.Compare(cProcess, "CrystalReportServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessCrystalReportServer;
            }
            else if (string.Compare(cProcess, "CurrencyExchangeRateRetriever", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessCurrencyExchangeRateRetriever;
            }
            else if (string.Compare(cProcess, "CycleControl", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessCycleControl;
            }
            else if (string.Compare(cProcess, "DB2PortalServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessDB2PortalServer;
            }
            else if (string.Compare(cProcess, "DDatProc", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "DDatProc" begins with a repeated letter. An input missing one of the two Ds is
                // a different string and falls through.
                result = EProcess.eProcessDDatProc;
            }
            else if (string.Compare(cProcess, "DTAUSGateway", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessDTAUSGateway;
            }
            else if (string.Compare(cProcess, "DataControlProcessor", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessDataControlProcessor;
            }
            else if (string.Compare(cProcess, "DataNode", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessDataNode;
            }
            else if (string.Compare(cProcess, "db2sync", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The literal "db2sync" is written all lower-case. Under OrdinalIgnoreCase that is
                // the same as "DB2Sync" or "DB2SYNC", and all of them yield eProcessDb2Sync.
                result = EProcess.eProcessDb2Sync;
            }
            else if (string.Compare(cProcess, "DBStoreGuard", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessDbStoreGuard;
            }
            else if (string.Compare(cProcess, "DbsEngV3", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessDbsEngV3;
            }
            else if (string.Compare(cProcess, "Dbseng", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "DbsEngV3" and "Dbseng" differ by the "V3" suffix. Case folding makes "DbsEng"
                // equal to "Dbseng", so this branch, not the one before it, takes the unsuffixed
                // name.
                result = EProcess.eProcessDbseng;
            }
            else if (string.Compare(cProcess, "DelayMeasurementRecorder", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessDelayMeasurementRecorder;
            }
            else if (string.Compare(cProcess, "DispLauncher", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessDispLauncher;
            }
            else if (string.Compare(cProcess, "DispLauncher_TestVersion", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "DispLauncher_TestVersion" needs both its underscore and its suffix. A plain
                // "DispLauncher" is matched by the previous branch.
                result = EProcess.eProcessDispLauncher_TestVersion;
            }
            else if (string.Compare(cProcess, "DnsGuard", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessDnsGuard;
            }
            else if (string.Compare(cProcess, "DnsPortal", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessDnsPortal;
            }
            else if (string.Compare(cProcess, "E1Control", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "E1Control" closes the second chain. Names from here to the next check follow
                // the same early-exit rule.
                result = EProcess.eProcessE1Control;
            }
            // Second exit point: any match among the "Cashier" to "E1Control" literals returns
            // here, and the third chain is skipped.
            if (result != EProcess.eProcess)
            {
                return result;
            }
            // The third chain holds the event-source style names with the "EV_" prefix, then the
            // remaining E and F names up to "FeedbackParser". The prefix is part of each literal,
            // so it must be in the input: "DNS" alone matches none of these, while "ev_dns" yields
            // eProcessEV_DNS.
            if (string.Compare(cProcess, "EV_ASPDotNet", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_ASPDotNet;
            }
            else if (string.Compare(cProcess, "EV_ApplicationError", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_ApplicationError;
            }
            else if (string.Compare(cProcess, "EV_CheckTime", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_CheckTime;
            }
            else if (string.Compare(cProcess, "EV_DEP", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_DEP;
            }
            else if (string.Compare(cProcess, "EV_DNS", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_DNS;
            }
            else if (string.Compare(cProcess, "EV_Disk", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_Disk;
            }
            else if (string.Compare(cProcess, "EV_DotNetRuntime", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_DotNetRuntime;
            }
            else if (string.Compare(cProcess, "EV_IAANTMon", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_IAANTMon;
            }
            else if (string.Compare(cProcess, "EV_MSMQ", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_MSMQ;
            }
            else if (string.Compare(cProcess, "EV_MailGuard", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_MailGuard;
            }
            else if (string.Compare(cProcess, "EV_Meinberg", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_Meinberg;
            }
            else if (string.Compare(cProcess, "EV_MsSqlExpress", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_MsSqlExpress;
            }
            else if (string.Compare(cProcess, "EV_NOD32", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_NOD32;
            }
            else if (string.Compare(cProcess, "EV_NPS", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_NPS;
            }
            else if (string.Compare(cProcess, "EV_NT4DISKGuard", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_NT4DISKGuard;
            }
            else if (string.Compare(cProcess, "EV_NTP", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "EV_NTP" and "EV_NTPTime" are separate literals. "EV_NTP" matches only itself,
                // and the longer input reaches the next branch because the lengths differ.
                result = EProcess.eProcessEV_NTP;
            }
            else if (string.Compare(cProcess, "EV_NTPTime", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_NTPTime;
            }
            else if (string.Compare(cProcess, "EV_Nagios", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_Nagios;
            }
            else if (string.Compare(cProcess, "EV_OpenPortsChecker", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_OpenPortsChecker;
            }
            else if (string.Compare(cProcess, "EV_Quancom", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_Quancom;
            }
            else if (string.Compare(cProcess, "EV_RaidScan", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_RaidScan;
            }
            else if (string.Compare(cProcess, "EV_RestartManager", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Each "EV_" literal is compared independently. "EV_RestartManager" and
                // "EV_ServiceControlManager" only share the prefix, so an input that stops after
                // "EV_" matches neither and falls through to eProcess.
                result = EProcess.eProcessEV_RestartManager;
            }
            else if (string.Compare(cProcess, "EV_ServiceControlManager", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_ServiceControlManager;
            }
            else if (string.Compare(cProcess, "EV_SoftwareMirror", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_SoftwareMirror;
            }
            else if (string.Compare(cProcess, "EV_Srv", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_Srv;
            }
            else if (string.Compare(cProcess, "EV_SupportSS7", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_SupportSS7;
            }
            else if (string.Compare(cProcess, "EV_TermService", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_TermService;
            }
            else if (string.Compare(cProcess, "EV_VFM", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_VFM;
            }
            else if (string.Compare(cProcess, "EV_VSNATMVoice", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_VSNATMVoice;
            }
            else if (string.Compare(cProcess, "EV_VSNATMnic", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_VSNATMnic;
            }
            else if (string.Compare(cProcess, "EV_VSNE3", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_VSNE3;
            }
            else if (string.Compare(cProcess, "EV_VSNHDLC", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "EV_VSNHDLC" and "EV_VSNHDLCSwitch" follow the prefix pattern again.
                // Whole-string equality keeps them apart whichever one is tested first.
                result = EProcess.eProcessEV_VSNHDLC;
            }
            else if (string.Compare(cProcess, "EV_VSNHDLCSwitch", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_VSNHDLCSwitch;
            }
            else if (string.Compare(cProcess, "EV_VSNcPri", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "EV_VSNcPri" has a lower-case c in the middle. Case does not matter here, so
                // "EV_VSNCPRI" lands on this branch as well.
                result = EProcess.eProcessEV_VSNcPri;
            }
            else if (string.Compare(cProcess, "EV_W32Time", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_W32Time;
            }
            else if (string.Compare(cProcess, "EV_WAS", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_WAS;
            }
            else if (string.Compare(cProcess, "EV_WER", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_WER;
            }
            else if (string.Compare(cProcess, "EV_WindowsTimeService", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_WindowsTimeService;
            }
            else if (string.Compare(cProcess, "EV_ZlVoip", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEV_ZlVoip;
            }
            else if (string.Compare(cProcess, "Engine", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "Engine" sits in the same chain as the "EV_" names. Chain boundaries only decide
                // where the search may stop early; they do not group names by meaning, and moving
                // a literal to another chain changes no result.
                result = EProcess.eProcessEngine;
            }
            else if (string.Compare(cProcess, "EnvoyGateway", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEnvoyGateway;
            }
            else if (string.Compare(cProcess, "ErrorServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessErrorServer;
            }
            else if (string.Compare(cProcess, "EventLog", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEventLog;
            }
            else if (string.Compare(cProcess, "EventLogGuard", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessEventLogGuard;
            }
            else if (string.Compare(cProcess, "FCRTests", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "FCRTests" and "FRTestApp" are unrelated literals despite their similar letters.
                // Each returns its own member only for an exact, case-insensitive match.
                result = EProcess.eProcessFCRTests;
            }
            else if (string.Compare(cProcess, "FRDServerProxy", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessFRDServerProxy;
            }
            else if (string.Compare(cProcess, "FRTestApp", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessFRTestApp;
            }
            else if (string.Compare(cProcess, "Fcr2Ccr", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "Fcr2Ccr" includes a digit, and digits have no case, so that character must
                // match exactly while the letters around it may vary in case.
                result = EProcess.eProcessFcr2Ccr;
            }
            else if (string.Compare(cProcess, "FcrProxy", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessFcrProxy;
            }
            else if (string.Compare(cProcess, "FeedbackParser", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "FeedbackParser" ends the third chain. An input still unmatched here continues
                // to the next chain.
                result = EProcess.eProcessFeedbackParser;
            }
            // Third exit point: a match among the "EV_" through "FeedbackParser" literals returns
            // here.
            if (result != EProcess.eProcess)
            {
                return result;
            }
            // The fourth chain spans "FileDistributer" to "LoadBalancerMonitorAgent". As in
            // earlier chains, the literals are tested in listed order and the first equal one
            // wins. Since all literals differ ignoring case, the order affects only how many
            // comparisons run before the hit.
            if (string.Compare(cProcess, "FileDistributer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessFileDistributer;
            }
            else if (string.Compare(cProcess, "FileLoader", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessFileLoader;
            }
            else if (string.Compare(cProcess, "FileMultiplexer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessFileMultiplexer;
            }
            else if (string.Compare(cProcess, "FlowBoundsProcessor", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessFlowBoundsProcessor;
            }
            else if (string.Compare(cProcess, "FlowControlViewer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessFlowControlViewer;
            }
            else if (string.Compare(cProcess, "FlowEventsProcessor", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessFlowEventsProcessor;
            }
            else if (string.Compare(cProcess, "FlowHost", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessFlowHost;
            }
            else if (string.Compare(cProcess, "FlowMaster", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessFlowMaster;
            }
            else if (string.Compare(cProcess, "FRD_DB2", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "FRD_DB2" pairs with eProcessFrd_Db2. The underscore is literal, and only letter
                // case is relaxed.
                result = EProcess.eProcessFrd_Db2;
            }
            else if (string.Compare(cProcess, "GCI2", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessGCI2;
            }
            else if (string.Compare(cProcess, "GCInterface", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessGCInterface;
            }
            else if (string.Compare(cProcess, "GCOffice", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessGCOffice;
            }
            else if (string.Compare(cProcess, "GCServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "GCServer", "GCServer(CS)" and "GCServer(VOIP)" are three separate literals. The
                // parenthesised part belongs to the string, so "GCServer" with nothing after it
                // lands here and the qualified forms land on the next two branches.
                result = EProcess.eProcessGCServer;
            }
            else if (string.Compare(cProcess, "GCServer(CS)", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The enum member replaces the parentheses with underscores, but matching uses the
                // literal. "GCServer(cs)" matches here; "GCServer_CS_" matches nothing and returns
                // eProcess.
                result = EProcess.eProcessGCServer_CS_;
            }
            else if (string.Compare(cProcess, "GCServer(VOIP)", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessGCServer_VOIP_;
            }
            else if (string.Compare(cProcess, "GIS", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessGIS;
            }
            else if (string.Compare(cProcess, "GameServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessGameServer;
            }
            else if (string.Compare(cProcess, "GenericBulkLoader", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessGenericBulkLoader;
            }
            else if (string.Compare(cProcess, "GeoCallServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessGeoCallServer;
            }
            else if (string.Compare(cProcess, "GetCurrencies2008", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessGetCurrencies2008;
            }
            else if (string.Compare(cProcess, "GlobalCollectGateway", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessGlobalCollectGateway;
            }
            else if (string.Compare(cProcess, "GlosMod", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessGlosMod;
            }
            else if (string.Compare(cProcess, "GoogleGateway", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessGoogleGateway;
            }
            else if (string.Compare(cProcess, "GraphAlarming", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessGraphAlarming;
            }
            else if (string.Compare(cProcess, "GsmProxy", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessGsmProxy;
            }
            else if (string.Compare(cProcess, "Guard", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessGuard;
            }
            else if (string.Compare(cProcess, "Hardware / Driver CynotorMsVoip", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The three "Hardware / Driver" literals contain spaces around the slash. An input
                // must reproduce that spacing exactly: "Hardware/Driver CynotorMsVoip" is a
                // different string and ends as eProcess.
                result = EProcess.eProcessHardware_DriverCynotorMsVoip;
            }
            else if (string.Compare(cProcess, "Hardware / Driver cynotorSdh", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // This literal writes "cynotorSdh" with a lower-case c while its siblings
                // capitalise it. Because case is ignored, the capitalised form used in the
                // neighbouring literals still matches here.
                result = EProcess.eProcessHardware_DriverCynotorSdh;
            }
            else if (string.Compare(cProcess, "Hardware / Driver CynotorZlVoip", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessHardware_DriverCynotorZlVoip;
            }
            else if (string.Compare(cProcess, "HitListRequester", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessHitListRequester;
            }
            else if (string.Compare(cProcess, "HtmlVoipClient", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessHtmlVoipClient;
            }
            else if (string.Compare(cProcess, "HttpSubsystemInterface", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessHttpSubsystemInterface;
            }
            else if (string.Compare(cProcess, "IDealGateway", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessIDealGateway;
            }
            else if (string.Compare(cProcess, "Ideal", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "IDealGateway" and "Ideal" are checked in that order, and neither catches the
                // other: "IDEAL" fails the gateway literal on length and matches "Ideal" ignoring
                // case.
                result = EProcess.eProcessIdeal;
            }
            else if (string.Compare(cProcess, "IncassoProcessingGuard", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessIncassoProcessingGuard;
            }
            else if (string.Compare(cProcess, "IncassoProcessingInterface", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessIncassoProcessingInterface;
            }
            else if (string.Compare(cProcess, "Ind", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "Ind" is a three-letter literal and matches only "Ind" in any casing. Longer
                // names starting with those letters, such as "IncassoProcessingGuard" two branches
                // up, have their own branches.
                result = EProcess.eProcessInd;
            }
            else if (string.Compare(cProcess, "INSP", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessInsp;
            }
            else if (string.Compare(cProcess, "InstantBot", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessInstantBot;
            }
            else if (string.Compare(cProcess, "InstantBot_RDC", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessInstantBot_RDC;
            }
            else if (string.Compare(cProcess, "Intel Raid Controller", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "Intel Raid Controller" is matched with its two spaces. The member name
                // eProcessIntelRaidController drops them, but callers must still send the spaced
                // form.
                result = EProcess.eProcessIntelRaidController;
            }
            else if (string.Compare(cProcess, "InvoiceServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessInvoiceServer;
            }
            else if (string.Compare(cProcess, "IpEngineControl", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessIpEngineControl;
            }
            else if (string.Compare(cProcess, "IpEngineSite", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessIpEngineSite;
            }
            else if (string.Compare(cProcess, "IpToAsn", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessIpToAsn;
            }
            else if (string.Compare(cProcess, "ISUP", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "ISUP" pairs with eProcessIsup. The member's casing differs from the literal,
                // and as with the other all-capital literals, lower-case input is accepted.
                result = EProcess.eProcessIsup;
            }
            else if (string.Compare(cProcess, "JunXion", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessJunXion;
            }
            else if (string.Compare(cProcess, "KafkaLibraryTester", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessKafkaLibraryTester;
            }
            else if (string.Compare(cProcess, "KongShareCheck", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessKongShareCheck;
            }
            else if (string.Compare(cProcess, "LoadBalancerMonitorAgent", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "LoadBalancerMonitorAgent" ends the fourth chain. A related lower-case literal,
                // "loadbalancermonitorserver", appears much later in the last chain, and the two
                // match different strings.
                result = EProcess.eProcessLoadBalancerMonitorAgent;
            }
            // Fourth exit point: the search stops here for names between "FileDistributer" and
            // "LoadBalancerMonitorAgent".
            if (result != EProcess.eProcess)
            {
                return result;
            }
            // The fifth chain spans "LocalAccessServer" to "OrderHost". "LSR", "MPF" and "MTP3"
            // are short literals that only match themselves, so they cannot shadow the longer
            // names around them.
            if (string.Compare(cProcess, "LocalAccessServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessLocalAccessServer;
            }
            else if (string.Compare(cProcess, "LSR", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessLsr;
            }
            else if (string.Compare(cProcess, "MBOffice", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessMBOffice;
            }
            else if (string.Compare(cProcess, "MPF", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessMPF;
            }
            else if (string.Compare(cProcess, "MT940Splitter", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessMT940Splitter;
            }
            else if (string.Compare(cProcess, "MTP3", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "MTP3" is tested after "MT940Splitter". The shared "MT" start has no effect,
                // since only full equality counts.
                result = EProcess.eProcessMTP3;
            }
            else if (string.Compare(cProcess, "MachineGuard", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessMachineGuard;
            }
            else if (string.Compare(cProcess, "MailProxy", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessMailProxy;
            }
            else if (string.Compare(cProcess, "Maintainer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessMaintainer;
            }
            else if (string.Compare(cProcess, "ManagementServiceNG", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessManagementServiceNG;
            }
            else if (string.Compare(cProcess, "MbsMod", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessMbsMod;
            }
            else if (string.Compare(cProcess, "Message2Database", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessMessage2Database;
            }
            else if (string.Compare(cProcess, "MessageFromKafka", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessMessageFromKafka;
            }
            else if (string.Compare(cProcess, "MessageQueueServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessMessageQueueServer;
            }
            else if (string.Compare(cProcess, "MobilePushServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "MobilePushServer" and, a few branches later, "Mobilepush" are distinct. Worked
                // case: "MOBILEPUSH" fails "MobilePushServer" on length and reaches "Mobilepush",
                // giving eProcessMobilepush.
                result = EProcess.eProcessMobilePushServer;
            }
            else if (string.Compare(cProcess, "MobileRegistrationServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessMobileRegistrationServer;
            }
            else if (string.Compare(cProcess, "MobileUserManagement", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessMobileUserManagement;
            }
            else if (string.Compare(cProcess, "MobileVoipStatisticsCollector", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessMobileVoipStatisticsCollector;
            }
            else if (string.Compare(cProcess, "Mobilepush", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessMobilepush;
            }
            else if (string.Compare(cProcess, "MoneyBookersProc", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessMoneyBookersProc;
            }
            else if (string.Compare(cProcess, "MoneyService", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessMoneyService;
            }
            else if (string.Compare(cProcess, "MoneybookersGateway", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "MoneyBookersProc" and "MoneybookersGateway" spell the shared part with
                // different capitals. That difference is irrelevant under OrdinalIgnoreCase; only
                // the suffixes separate them.
                result = EProcess.eProcessMoneybookersGateway;
            }
            else if (string.Compare(cProcess, "MonitorServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessMonitorServer;
            }
            else if (string.Compare(cProcess, "MonitorServer64", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "MonitorServer" and "MonitorServer64" follow the same prefix pattern as other
                // numbered variants. The plain name stops one branch earlier.
                result = EProcess.eProcessMonitorServer64;
            }
            else if (string.Compare(cProcess, "MosFrontEnd", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessMosFrontEnd;
            }
            else if (string.Compare(cProcess, "MosMqDb2Save", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessMosMqDb2Save;
            }
            else if (string.Compare(cProcess, "MosNodeLib", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessMosNodeLib;
            }
            else if (string.Compare(cProcess, "MosProcessor", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessMosProcessor;
            }
            else if (string.Compare(cProcess, "MqToDb2", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessMqToDb2;
            }
            else if (string.Compare(cProcess, "NGConfigTestApplication", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "NGConfigTestApplication" and "NgServiceConfigPortal" show the mixed casing used
                // across literals. Callers need not match it, only the letters and their order.
                result = EProcess.eProcessNGConfigTestApplication;
            }
            else if (string.Compare(cProcess, "NSAFileLoader", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessNSAFileLoader;
            }
            else if (string.Compare(cProcess, "NgServiceConfigPortal", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessNgServiceConfigPortal;
            }
            else if (string.Compare(cProcess, "NikkiCream", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessNikkiCream;
            }
            else if (string.Compare(cProcess, "NormalizedStatisticsApplication", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessNormalizedStatisticsApplication;
            }
            else if (string.Compare(cProcess, "Notification", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessNotification;
            }
            else if (string.Compare(cProcess, "NotificationArchiver", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessNotificationArchiver;
            }
            else if (string.Compare(cProcess, "NotificationPostProcessor", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessNotificationPostProcessor;
            }
            else if (string.Compare(cProcess, "NotificationProvider", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessNotificationProvider;
            }
            else if (string.Compare(cProcess, "NotificationServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessNotificationServer;
            }
            else if (string.Compare(cProcess, "NotificationServerNG", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "NotificationServer" and "NotificationServerNG" are adjacent. The input
                // "notificationserverng" fails the first on length and matches the second.
                result = EProcess.eProcessNotificationServerNG;
            }
            else if (string.Compare(cProcess, "NotifyMyDeviceDatabaseHandler", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessNotifyMyDeviceDatabaseHandler;
            }
            else if (string.Compare(cProcess, "NumberPlanServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessNumberPlanServer;
            }
            else if (string.Compare(cProcess, "ObjectSafe", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessObjectSafe;
            }
            else if (string.Compare(cProcess, "Ochestrator", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessOchestrator;
            }
            else if (string.Compare(cProcess, "OcisMod", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessOcisMod;
            }
            else if (string.Compare(cProcess, "OnNetServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessOnNetServer;
            }
            else if (string.Compare(cProcess, "OpenManageMonitor", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessOpenManageMonitor;
            }
            else if (string.Compare(cProcess, "Opsview", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessOpsview;
            }
            else if (string.Compare(cProcess, "OqsMod", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessOqsMod;
            }
            else if (string.Compare(cProcess, "OrderHost", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "OrderHost" ends the fifth chain, while "OrderService" starts the next one.
                // Splitting related names across chains changes nothing but which exit point
                // returns them.
                result = EProcess.eProcessOrderHost;
            }
            // Fifth exit point: names from "LocalAccessServer" to "OrderHost" return here.
            if (result != EProcess.eProcess)
            {
                return result;
            }
            // The sixth chain runs from "OrderService" to "RDCSMS64". For "PAS" and "PAS136" the
            // shorter literal is tested first, and "PAS136" still reaches its own branch because
            // the lengths differ.
            if (string.Compare(cProcess, "OrderService", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessOrderService;
            }
            else if (string.Compare(cProcess, "PAS", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPAS;
            }
            else if (string.Compare(cProcess, "PAS136", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPAS136;
            }
            else if (string.Compare(cProcess, "PControl32", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "PControl32" is separate from the later "pcontrol" and "pcontrolnt" literals in
                // the last chain. An input of "PControl" misses this branch and is found only in
                // that final chain.
                result = EProcess.eProcessPControl32;
            }
            else if (string.Compare(cProcess, "PDA", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPDA;
            }
            else if (string.Compare(cProcess, "PDFInvoiceGenerator", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPDFInvoiceGenerator;
            }
            else if (string.Compare(cProcess, "PDFInvoices", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPDFInvoices;
            }
            else if (string.Compare(cProcess, "PSWinComOffice", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPSWinComOffice;
            }
            else if (string.Compare(cProcess, "PartyHost", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPartyHost;
            }
            else if (string.Compare(cProcess, "PartyService", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPartyService;
            }
            else if (string.Compare(cProcess, "PayByCashGateway", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPayByCashGateway;
            }
            else if (string.Compare(cProcess, "PayDistributer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPayDistributer;
            }
            else if (string.Compare(cProcess, "PayOnGateway", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPayOnGateway;
            }
            else if (string.Compare(cProcess, "PayPal Backoffice", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "PayPal Backoffice" contains a space and pairs with eProcessPayPalBackOffice.
                // The input must keep the space; "PayPalBackoffice" matches nothing.
                result = EProcess.eProcessPayPalBackOffice;
            }
            else if (string.Compare(cProcess, "Paypal server", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "Paypal server" is also spaced and uses a lower-case s. Case folding accepts
                // "PayPal Server", but a version without the space falls through.
                result = EProcess.eProcessPayPalServer;
            }
            else if (string.Compare(cProcess, "PaypalGateway", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "PaypalGateway" and "PaypalTransactions" have no space and pair with members
                // spelled "PayPal". Only the literal governs matching.
                result = EProcess.eProcessPayPalGateway;
            }
            else if (string.Compare(cProcess, "PaypalTransactions", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPayPalTransactions;
            }
            else if (string.Compare(cProcess, "PaymentAlarm", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPaymentAlarm;
            }
            else if (string.Compare(cProcess, "PaymentDataServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPaymentDataServer;
            }
            else if (string.Compare(cProcess, "PaymentEventsProcessor", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPaymentEventsProcessor;
            }
            else if (string.Compare(cProcess, "PaymentGuardAutoMail", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPaymentGuardAutoMail;
            }
            else if (string.Compare(cProcess, "PaymentService", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPaymentService;
            }
            else if (string.Compare(cProcess, "PaymentserviceFileRetriever", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "PaymentserviceFileRetriever" and "PaymentserviceNG" write "service" in lower
                // case while "PaymentService" above capitalises it. All three are distinct
                // strings, and case differences alone never separate them.
                result = EProcess.eProcessPaymentServiceFileRetriever;
            }
            else if (string.Compare(cProcess, "PaymentserviceNG", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPaymentServiceNG;
            }
            else if (string.Compare(cProcess, "PaymentStatusServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPaymentStatusServer;
            }
            else if (string.Compare(cProcess, "PaymentStatusService", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPaymentStatusService;
            }
            else if (string.Compare(cProcess, "Payzus", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPayzus;
            }
            else if (string.Compare(cProcess, "PayzusFileManager", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "Payzus", "PayzusFileManager" and "PayzusFrontEnd" form a prefix family. Each
                // input lands only on its own full literal.
                result = EProcess.eProcessPayzusFileManager;
            }
            else if (string.Compare(cProcess, "PayzusFrontEnd", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPayzusFrontEnd;
            }
            else if (string.Compare(cProcess, "PeyzoGateway", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPeyzoGateway;
            }
            else if (string.Compare(cProcess, "PeyzoGatewayNG", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPeyzoGatewayNG;
            }
            else if (string.Compare(cProcess, "PingGuard", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPingGuard;
            }
            else if (string.Compare(cProcess, "PolicyServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPolicyServer;
            }
            else if (string.Compare(cProcess, "PortalClientTest", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPortalClientTest;
            }
            else if (string.Compare(cProcess, "PortalServerTest", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPortalServerTest;
            }
            else if (string.Compare(cProcess, "PricingServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPricingServer;
            }
            else if (string.Compare(cProcess, "ProcessOwner", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessProcessOwner;
            }
            else if (string.Compare(cProcess, "ProcessReporter", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessProcessReporter;
            }
            else if (string.Compare(cProcess, "ProtoRuleServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessProtoRuleServer;
            }
            else if (string.Compare(cProcess, "PrototypeODBCTextDriver", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "PrototypeODBCTextDriver" mixes an all-capital acronym into the name. The
                // acronym may arrive in any case, since OrdinalIgnoreCase folds every letter.
                result = EProcess.eProcessPrototypeODBCTextDriver;
            }
            else if (string.Compare(cProcess, "PurchaseFraudDetector", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPurchaseFraudDetector;
            }
            else if (string.Compare(cProcess, "PurchaseServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPurchaseServer;
            }
            else if (string.Compare(cProcess, "PushTokenizer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPushTokenizer;
            }
            else if (string.Compare(cProcess, "QsStats", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessQsStats;
            }
            else if (string.Compare(cProcess, "QueryServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessQueryServer;
            }
            else if (string.Compare(cProcess, "QueryServerEmulator", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessQueryServerEmulator;
            }
            else if (string.Compare(cProcess, "QueueGuard", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessQueueGuard;
            }
            else if (string.Compare(cProcess, "QueueGuardLib", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "QueueGuard" and "QueueGuardLib" are adjacent. An input with the suffix fails
                // the first on length and is taken by this branch.
                result = EProcess.eProcessQueueGuardLib;
            }
            else if (string.Compare(cProcess, "RADSDH", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessRADSDH;
            }
            else if (string.Compare(cProcess, "RDCSMS64", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "RDCSMS64" ends the sixth chain. The unsuffixed "RdcSms" appears in the next
                // chain, and the two never match each other's input.
                result = EProcess.eProcessRDCSMS64;
            }
            // Sixth exit point: names from "OrderService" to "RDCSMS64" return here.
            if (result != EProcess.eProcess)
            {
                return result;
            }
            // The seventh chain runs from "RDCTAP" to "SocialMediaProxy". The "RDC" literals come
            // in plain and "64" pairs, and each pair is kept apart by length.
            if (string.Compare(cProcess, "RDCTAP", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessRDCTAP;
            }
            else if (string.Compare(cProcess, "RDCTAP64", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessRDCTAP64;
            }
            else if (string.Compare(cProcess, "RDCUSI", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessRDCUSI;
            }
            else if (string.Compare(cProcess, "RDCUSI64", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessRDCUSI64;
            }
            else if (string.Compare(cProcess, "RDCWAN", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessRDCWAN;
            }
            else if (string.Compare(cProcess, "RDCWAN64", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessRDCWAN64;
            }
            else if (string.Compare(cProcess, "RPDOP", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessRPDOP;
            }
            else if (string.Compare(cProcess, "RcBaseDevelop", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessRcBaseDevelop;
            }
            else if (string.Compare(cProcess, "RDIS", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "RDIS" pairs with eProcessRdIS. As elsewhere, the member's casing is independent
                // of the literal.
                result = EProcess.eProcessRdIS;
            }
            else if (string.Compare(cProcess, "RdcSms", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessRdcSms;
            }
            else if (string.Compare(cProcess, "RelayServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessRelayServer;
            }
            else if (string.Compare(cProcess, "ResearchServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessResearchServer;
            }
            else if (string.Compare(cProcess, "ResellerCacheServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessResellerCacheServer;
            }
            else if (string.Compare(cProcess, "ResellerModule", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessResellerModule;
            }
            else if (string.Compare(cProcess, "ResellerSite", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessResellerSite;
            }
            else if (string.Compare(cProcess, "ResourceControllerNG", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessResourceControllerNG;
            }
            else if (string.Compare(cProcess, "RetryTransModule", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessRetryTransModule;
            }
            else if (string.Compare(cProcess, "RpGuard", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessRpGuard;
            }
            else if (string.Compare(cProcess, "RTCPAnalyser", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "RTCPAnalyser" pairs with eProcessRtcpAnalyser, and "rtcpanalyser" is accepted.
                // Spelling of the letters themselves must match exactly, since no other
                // normalisation is applied.
                result = EProcess.eProcessRtcpAnalyser;
            }
            else if (string.Compare(cProcess, "RuleProcessor", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessRuleProcessor;
            }
            else if (string.Compare(cProcess, "RuleProcessorAttributeConfigurator", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessRuleProcessorAttributeConfigurator;
            }
            else if (string.Compare(cProcess, "RuleProcessorNG", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "RuleProcessor", "RuleProcessorAttributeConfigurator", "RuleProcessorNG",
                // "RuleProcessorPortal" and "RuleProcessorTestClient" all share a prefix. Only the
                // branch whose literal equals the whole input is taken, so adding another variant
                // cannot disturb the existing ones.
                result = EProcess.eProcessRuleProcessorNg;
            }
            else if (string.Compare(cProcess, "RuleProcessorPortal", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessRuleProcessorPortal;
            }
            else if (string.Compare(cProcess, "RuleProcessorTestClient", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessRuleProcessorTestClient;
            }
            else if (string.Compare(cProcess, "RuleServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessRuleServer;
            }
            else if (string.Compare(cProcess, "RunnableWeb", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessRunnableWeb;
            }
            else if (string.Compare(cProcess, "SDHControl", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSDHControl;
            }
            else if (string.Compare(cProcess, "SMSProxy", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSMSProxy;
            }
            else if (string.Compare(cProcess, "SMSSender", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSMSSender;
            }
            else if (string.Compare(cProcess, "SMSSenderBackend", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSMSSenderBackend;
            }
            else if (string.Compare(cProcess, "SMSSenderFrontEnd", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSMSSenderFrontEnd;
            }
            else if (string.Compare(cProcess, "SMSTopUpGateway", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSMSTopUpGateway;
            }
            else if (string.Compare(cProcess, "SOLcontrol", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSOLcontrol;
            }
            else if (string.Compare(cProcess, "SPB", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSPB;
            }
            else if (string.Compare(cProcess, "SaldoReader", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSaldoReader;
            }
            else if (string.Compare(cProcess, "ServTime", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessServTime;
            }
            else if (string.Compare(cProcess, "ServiceProcessorNG", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessServiceProcessorNG;
            }
            else if (string.Compare(cProcess, "ServiceProcessorNG Build902", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "ServiceProcessorNG Build902" contains a space before the build suffix.
                // "ServiceProcessorNG" alone matches the previous branch, and
                // "ServiceProcessorNGBuild902" without the space matches neither.
                result = EProcess.eProcessServiceProcessorNGBuild902;
            }
            else if (string.Compare(cProcess, "ServiceProxy", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessServiceProxy;
            }
            else if (string.Compare(cProcess, "SetSubScription", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSetSubScription;
            }
            else if (string.Compare(cProcess, "ShippingHost", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessShippingHost;
            }
            else if (string.Compare(cProcess, "ShippingService", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessShippingService;
            }
            else if (string.Compare(cProcess, "SipConnectionServerTester", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSipConnectionServerTester;
            }
            else if (string.Compare(cProcess, "SMSdrh", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "SMSdrh" pairs with eProcessSmsDRH, whose casing is inverted relative to the
                // literal. Callers may use either form.
                result = EProcess.eProcessSmsDRH;
            }
            else if (string.Compare(cProcess, "SMSQualityProcessor", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSmsQualityProcessor;
            }
            else if (string.Compare(cProcess, "SMSRoutingPortal", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSmsRoutingPortal;
            }
            else if (string.Compare(cProcess, "SmtpGuard", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSmtpGuard;
            }
            else if (string.Compare(cProcess, "SnapShotCoordinator", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSnapShotCoordinator;
            }
            else if (string.Compare(cProcess, "SnmpTp", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSnmpTp;
            }
            else if (string.Compare(cProcess, "SocialMediaProxy", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "SocialMediaProxy" ends the seventh chain.
                result = EProcess.eProcessSocialMediaProxy;
            }
            // Seventh exit point: names from "RDCTAP" to "SocialMediaProxy" return here.
            if (result != EProcess.eProcess)
            {
                return result;
            }
            // The eighth chain runs from "Spc.Framework" to "CYNOTOR_DB2". The dot in
            // "Spc.Framework" is an ordinary character, so "SpcFramework" without it returns
            // eProcess.
            if (string.Compare(cProcess, "Spc.Framework", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSpcFramework;
            }
            else if (string.Compare(cProcess, "SpcOutboundCarrier", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSpcOutboundCarrier;
            }
            else if (string.Compare(cProcess, "SqlFileLoader", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSqlFileLoader;
            }
            else if (string.Compare(cProcess, "SR", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "SR" matches only the two-character input "SR" in any case. Names that begin
                // with those letters, such as "SSLProxyControl" or "StaleManager", compare unequal
                // because of their length.
                result = EProcess.eProcessSr;
            }
            else if (string.Compare(cProcess, "SSLProxyControl", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSslProxyControl;
            }
            else if (string.Compare(cProcess, "StaleManager", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessStaleManager;
            }
            else if (string.Compare(cProcess, "StatGuard", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessStatGuard;
            }
            else if (string.Compare(cProcess, "StatLoader", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessStatLoader;
            }
            else if (string.Compare(cProcess, "StatMultiplex", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessStatMultiplex;
            }
            else if (string.Compare(cProcess, "StreamCollector", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessStreamCollector;
            }
            else if (string.Compare(cProcess, "StreamQueryServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessStreamQueryServer;
            }
            else if (string.Compare(cProcess, "StreamWriter", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessStreamWriter;
            }
            else if (string.Compare(cProcess, "StrikeRealTimeServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessStrikeRealTimeServer;
            }
            else if (string.Compare(cProcess, "STUNServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "STUNServer" and "STUNServerGuard" are a prefix pair. The hyphenated "V-STUN"
                // further down is a separate literal again.
                result = EProcess.eProcessStunServer;
            }
            else if (string.Compare(cProcess, "STUNServerGuard", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessStunServerGuard;
            }
            else if (string.Compare(cProcess, "SureStoreMirrorTest", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSureStoreMirrorTest;
            }
            else if (string.Compare(cProcess, "SureStoreTest", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSureStoreTest;
            }
            else if (string.Compare(cProcess, "SurestoreStepControl", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSurestoreStepControl;
            }
            else if (string.Compare(cProcess, "SwitchBackup", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSwitchBackup;
            }
            else if (string.Compare(cProcess, "SymLinker", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSymLinker;
            }
            else if (string.Compare(cProcess, "TCPForwarder", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessTCPForwarder;
            }
            else if (string.Compare(cProcess, "TFV", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessTFV;
            }
            else if (string.Compare(cProcess, "TSDOffloaderController", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessTSDOffloaderController;
            }
            else if (string.Compare(cProcess, "TapManager", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessTapManager;
            }
            else if (string.Compare(cProcess, "TapServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessTapServer;
            }
            else if (string.Compare(cProcess, "Teaszme", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessTeaszme;
            }
            else if (string.Compare(cProcess, "Teazer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessTeazer;
            }
            else if (string.Compare(cProcess, "TrafficAnalyzer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessTrafficAnalyzer;
            }
            else if (string.Compare(cProcess, "Tsproute", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessTsproute;
            }
            else if (string.Compare(cProcess, "TwoVisionAgent", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessTwoVisionAgent;
            }
            else if (string.Compare(cProcess, "UBSGateway", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessUBSGateway;
            }
            else if (string.Compare(cProcess, "UdpEcho", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessUdpEcho;
            }
            else if (string.Compare(cProcess, "UkashFixer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessUkashFixer;
            }
            else if (string.Compare(cProcess, "UkashGateway", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessUkashGateway;
            }
            else if (string.Compare(cProcess, "UserAccountViewer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessUserAccountViewer;
            }
            else if (string.Compare(cProcess, "UserNotificationServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessUserNotificationServer;
            }
            else if (string.Compare(cProcess, "UserPaymentNotificationServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessUserPaymentNotificationServer;
            }
            else if (string.Compare(cProcess, "UserServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessUserServer;
            }
            else if (string.Compare(cProcess, "UserServerEmulator", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessUserServerEmulator;
            }
            else if (string.Compare(cProcess, "UserServerMobile", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessUserServerMobile;
            }
            else if (string.Compare(cProcess, "UserServerRequestHandler", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessUserServerRequestHandler;
            }
            else if (string.Compare(cProcess, "V-STUN", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The hyphen in "V-STUN" must be present. The member eProcessV_Stun uses an
                // underscore, but "V_STUN" as input matches nothing here.
                result = EProcess.eProcessV_Stun;
            }
            else if (string.Compare(cProcess, "VATNumberServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVATNumberServer;
            }
            else if (string.Compare(cProcess, "VATTableChecker", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVATTableChecker;
            }
            else if (string.Compare(cProcess, "VBS_LFM", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "VBS_LFM" pairs with eProcessVBS_lfm. The underscore is required, and the
                // letters may arrive in either case.
                result = EProcess.eProcessVBS_lfm;
            }
            else if (string.Compare(cProcess, "VGW2DB", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVGW2DB;
            }
            else if (string.Compare(cProcess, "VITZ", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVITZ;
            }
            else if (string.Compare(cProcess, "VPVServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVPVServer;
            }
            else if (string.Compare(cProcess, "VRS", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVRS;
            }
            else if (string.Compare(cProcess, "CYNOTOR_DB2", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "CYNOTOR_DB2" is listed after the V names. Position has no effect on which input
                // it accepts; it only decides that its comparison runs after the preceding ones in
                // this chain.
                result = EProcess.eProcessCYNOTOR_DB2;
            }
            // Eighth exit point: names from "Spc.Framework" to "CYNOTOR_DB2" return here.
            if (result != EProcess.eProcess)
            {
                return result;
            }
            // The ninth chain runs from "CYNOTOR_Hadoop" to "WuProc". "CYNOTOR_Hadoop" and
            // "CYNOTOR_Unix" continue the underscore-suffixed pattern of "CYNOTOR_DB2", just
            // across a chain boundary.
            if (string.Compare(cProcess, "CYNOTOR_Hadoop", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessCYNOTOR_Hadoop;
            }
            else if (string.Compare(cProcess, "CYNOTOR_Unix", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessCYNOTOR_Unix;
            }
            else if (string.Compare(cProcess, "VTPIPEngineControl", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVTPIPEngineControl;
            }
            else if (string.Compare(cProcess, "VdfToDb2", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVdfToDb2;
            }
            else if (string.Compare(cProcess, "VelocityServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVelocityServer;
            }
            else if (string.Compare(cProcess, "VelocityServer2007", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVelocityServer2007;
            }
            else if (string.Compare(cProcess, "VelocityServerNG", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "VelocityServer", "VelocityServer2007", "VelocityServerNG" and
                // "VelocityServerNGManager" form a four-step prefix family. For
                // "VelocityServerNGManager" the first three comparisons fail on length and this
                // branch's successor assigns the result.
                result = EProcess.eProcessVelocityServerNG;
            }
            else if (string.Compare(cProcess, "VelocityServerNGManager", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVelocityServerNGManager;
            }
            else if (string.Compare(cProcess, "VelocityTool", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVelocityTool;
            }
            else if (string.Compare(cProcess, "VerificationServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVerificationServer;
            }
            else if (string.Compare(cProcess, "VerificationServerV2", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "VerificationServer" and "VerificationServerV2" differ only by the suffix. Each
                // is reached only by its exact string.
                result = EProcess.eProcessVerificationServerV2;
            }
            else if (string.Compare(cProcess, "VerifyGuard", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVerifyGuard;
            }
            else if (string.Compare(cProcess, "VersionDocServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVersionDocServer;
            }
            else if (string.Compare(cProcess, "VersionDocWeb", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVersionDocWeb;
            }
            else if (string.Compare(cProcess, "VersionServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVersionServer;
            }
            else if (string.Compare(cProcess, "VersionServerFw", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVersionServerFw;
            }
            else if (string.Compare(cProcess, "VirtualCardServerAllInOne", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVirtualCardServerAllInOne;
            }
            else if (string.Compare(cProcess, "VMWare", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "VMWare" pairs with eProcessVmware. Inputs such as "VMware" or "vmware" are
                // accepted through case folding.
                result = EProcess.eProcessVmware;
            }
            else if (string.Compare(cProcess, "VoiceTrading", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVoiceTrading;
            }
            else if (string.Compare(cProcess, "VoipAccountTool", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVoipAccountTool;
            }
            else if (string.Compare(cProcess, "VoipGateway", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVoipGateway;
            }
            else if (string.Compare(cProcess, "VoipGuard", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVoipGuard;
            }
            else if (string.Compare(cProcess, "VoipNodeProxy", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVoipNodeProxy;
            }
            else if (string.Compare(cProcess, "VoipProxy", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVoipProxy;
            }
            else if (string.Compare(cProcess, "VoipProxyNG", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVoipProxyNG;
            }
            else if (string.Compare(cProcess, "VoipStatConv", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVoipStatConv;
            }
            else if (string.Compare(cProcess, "VoipStatsToFile", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVoipStatsToFile;
            }
            else if (string.Compare(cProcess, "CYNOTOR.NG.Framework.Default", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "CYNOTOR.NG.Framework.Default" contains dots. They must be present in the input,
                // and no dot-free or underscore form is recognised.
                result = EProcess.eProcessCynotorNgFrameworkDefault;
            }
            else if (string.Compare(cProcess, "CYNOTORFrameworkTest", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "CYNOTORFrameworkTest" and "CYNOTORHelloServer" run the product prefix straight
                // into the rest of the name. "CynotorSync" below uses mixed case for the same
                // prefix, which makes no difference to matching.
                result = EProcess.eProcessCynotorFrameworkTest;
            }
            else if (string.Compare(cProcess, "CYNOTORHelloServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessCynotorHelloServer;
            }
            else if (string.Compare(cProcess, "CynotorSync", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessCynotorSync;
            }
            else if (string.Compare(cProcess, "VTPproxyControl", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVtpProxyControl;
            }
            else if (string.Compare(cProcess, "VtpTcpProxy", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVtpTcpProxy;
            }
            else if (string.Compare(cProcess, "WCFLibrary", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessWCFLibrary;
            }
            else if (string.Compare(cProcess, "WUGateway", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessWUGateway;
            }
            else if (string.Compare(cProcess, "WalletOneGateway", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessWalletOneGateway;
            }
            else if (string.Compare(cProcess, "WanFire", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessWanFire;
            }
            else if (string.Compare(cProcess, "WarehouseServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessWarehouseServer;
            }
            else if (string.Compare(cProcess, "WarehouseWeb", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessWarehouseWeb;
            }
            else if (string.Compare(cProcess, "WebCallServer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessWebCallServer;
            }
            else if (string.Compare(cProcess, "WebDeliveryReports", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessWebDeliveryReports;
            }
            else if (string.Compare(cProcess, "WebGateway", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessWebGateway;
            }
            else if (string.Compare(cProcess, "WebGuard", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessWebGuard;
            }
            else if (string.Compare(cProcess, "WebGuardNG", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "WebGuard" and "WebGuardNG" are a prefix pair, and the "NG" variant is reached
                // only when the full string is given. The same holds for "WebMoneyGateway" and
                // "WebMoneyGatewayNG" just below.
                result = EProcess.eProcessWebGuardNG;
            }
            else if (string.Compare(cProcess, "WebMoneyGateway", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessWebMoneyGateway;
            }
            else if (string.Compare(cProcess, "WebMoneyGatewayNG", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessWebMoneyGatewayNG;
            }
            else if (string.Compare(cProcess, "WebProxy", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessWebProxy;
            }
            else if (string.Compare(cProcess, "WebTeaszer", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessWebTeaszer;
            }
            else if (string.Compare(cProcess, "WindowsFormsApplication2", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessWindowsFormsApplication2;
            }
            else if (string.Compare(cProcess, "WuProc", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "WuProc" ends the ninth chain. "WUGateway" earlier in this chain shares the
                // first two letters but not the rest.
                result = EProcess.eProcessWuProc;
            }
            // Ninth exit point: names from "CYNOTOR_Hadoop" to "WuProc" return here.
            if (result != EProcess.eProcess)
            {
                return result;
            }
            // The last chain starts with "SelderoAlarm" and then lists many all-lower-case
            // literals. No check follows it, because the final return yields whatever it assigned
            // or the untouched eProcess. An unknown name is compared against every literal in all
            // chains before eProcess comes back.
            if (string.Compare(cProcess, "SelderoAlarm", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSelderoAlarm;
            }
            else if (string.Compare(cProcess, "SelderoGateway", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSelderoGateway;
            }
            else if (string.Compare(cProcess, "ZMS", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessZms;
            }
            else if (string.Compare(cProcess, "ZongGateway", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessZongGateway;
            }
            else if (string.Compare(cProcess, "dbsclient", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "dbsclient" and "dbstore" are written in lower case but, like every literal
                // here, accept any casing. "DbStore" therefore yields eProcessDbstore.
                result = EProcess.eProcessDbsclient;
            }
            else if (string.Compare(cProcess, "dbstore", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessDbstore;
            }
            else if (string.Compare(cProcess, "interconnectstatsserver", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessInterconnectstatsserver;
            }
            else if (string.Compare(cProcess, "itemoperator", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessItemoperator;
            }
            else if (string.Compare(cProcess, "loadbalancermonitorserver", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessLoadbalancermonitorserver;
            }
            else if (string.Compare(cProcess, "pcontrol", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "pcontrol" and "pcontrolnt" are a prefix pair distinct from "PControl32" in the
                // sixth chain. Worked case: "PControlNT" misses "PControl32" earlier on its last
                // characters, fails "pcontrol" on length, and matches this next branch.
                result = EProcess.eProcessPControl;
            }
            else if (string.Compare(cProcess, "pcontrolnt", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessPControlNT;
            }
            else if (string.Compare(cProcess, "rdcng_config", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "rdcng_config" and "rdcng_config64" keep the underscore, and the suffix
                // separates them as in the other numbered pairs.
                result = EProcess.eProcessRdcng_config;
            }
            else if (string.Compare(cProcess, "rdcng_config64", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessRdcng_config64;
            }
            else if (string.Compare(cProcess, "alextest", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessRoberttest;
            }
            else if (string.Compare(cProcess, "alextest3", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessRoberttest3;
            }
            else if (string.Compare(cProcess, "rpdopng", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessRpdopng;
            }
            else if (string.Compare(cProcess, "sflowcollector", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSFlowCollector;
            }
            else if (string.Compare(cProcess, "sflowpoller", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSFlowPoller;
            }
            else if (string.Compare(cProcess, "subscriptionserver", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessSubscriptionserver;
            }
            else if (string.Compare(cProcess, "udpmultiplier", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessUdpmultiplier;
            }
            else if (string.Compare(cProcess, "voiceplayermanager", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVoiceplayermanager;
            }
            else if (string.Compare(cProcess, "vsnbls64", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The "vsn...64" literals that follow are each matched only whole. The "64" suffix
                // is needed, so "vsnbls" without it matches nothing.
                result = EProcess.eProcessVsnbls64;
            }
            else if (string.Compare(cProcess, "vsncis64", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVsncis64;
            }
            else if (string.Compare(cProcess, "vsncms64", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVsncms64;
            }
            else if (string.Compare(cProcess, "vsnglos64", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVsnglos64;
            }
            else if (string.Compare(cProcess, "vsnind64", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVsnind64;
            }
            else if (string.Compare(cProcess, "vsnmbs64", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVsnmbs64;
            }
            else if (string.Compare(cProcess, "vsnoqs64", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVsnoqs64;
            }
            else if (string.Compare(cProcess, "vsnorf64", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVsnorf64;
            }
            else if (string.Compare(cProcess, "vsnort64", StringComparison.OrdinalIgnoreCase) == 0)
            {
                result = EProcess.eProcessVsnort64;
            }
            else if (string.Compare(cProcess, "ZMRDB", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // "ZMRDB" is the last literal tested. An input still unmatched here leaves result
                // at eProcess.
                result = EProcess.eProcessZMRDB;
            }
            // Returns either the member set by the last chain or eProcess. Earlier chains that
            // matched have already returned, so reaching this line with a value other than
            // eProcess means the match came from the final chain.
            return result;
        }
    }
}
