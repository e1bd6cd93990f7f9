/*
 * Turns an EProcess value into the display text for that process through one large switch, and
 * falls back to a numbered "Unknown process" text for any value that has no case. The method reads
 * no fields of StatusInterfaceData, so its result depends only on the argument and it needs no
 * setup or earlier call. Most texts are the member name with the leading "eProcess" removed. A
 * number of cases change the letter case, the punctuation or the spacing, so the full text cannot
 * be rebuilt from the member name alone. The System import serves the String.Format call in the
 * fallback branch.
 */
using System;

namespace Cynotor.Ng.Fcr
{
    public partial class StatusInterfaceData
    {
        /// <summary>
        /// Returns a non-null string for every input value. Its parameter list differs from
        /// object.ToString(), so it is an overload: it neither overrides nor hides the
        /// parameterless ToString, and a plain ToString() call on this object never reaches this
        /// switch. No instance state is read, so any StatusInterfaceData instance gives the same
        /// text for the same value.
        /// </summary>
        public string ToString(EProcess eProcess)
        {
            // Has no initial value, so the compiler's definite-assignment check requires every
            // case and the default to assign it before the return below. A new case that leaves
            // out the assignment therefore fails to compile instead of returning null.
            string str;
            // Case labels are matched by value, not by position, so the order of the cases below
            // has no effect on the result. Each label must be a distinct constant. If two EProcess
            // members ever shared one underlying value, the compiler would reject the second
            // label, and that value could carry only one text.
            switch (eProcess)
            {
                // Usual pattern, traced: eProcessAPC with the "eProcess" prefix cut off leaves
                // "APC", which is returned as is. Every case ends in break because C# does not let
                // control fall from one case section into the next.
                case EProcess.eProcessAPC: str = "APC"; break;
                case EProcess.eProcessARAC: str = "ARAC"; break;
                // Capital runs in the member are copied exactly, so a case-sensitive comparison
                // against this output must use "ARINFileProcessor" and not a re-cased form such as
                // "ArinFileProcessor".
                case EProcess.eProcessARINFileProcessor: str = "ARINFileProcessor"; break;
                case EProcess.eProcessARINFileRetriever: str = "ARINFileRetriever"; break;
                // "AccountManager" is the whole text of this case and also the start of the next
                // one. Only an exact equality test, not a starts-with test, tells the two returned
                // texts apart.
                case EProcess.eProcessAccountManager: str = "AccountManager"; break;
                case EProcess.eProcessAccountManagerWeb: str = "AccountManagerWeb"; break;
                case EProcess.eProcessAccountProfileCacheServer: str = "AccountProfileCacheServer"; break;
                case EProcess.eProcessAccountServer: str = "AccountServer"; break;
                case EProcess.eProcessAccountStatusServer: str = "AccountStatusServer"; break;
                case EProcess.eProcessActiveApplicationChecker: str = "ActiveApplicationChecker"; break;
                case EProcess.eProcessAdac: str = "Adac"; break;
                case EProcess.eProcessAlarmRouteChanger: str = "AlarmRouteChanger"; break;
                case EProcess.eProcessAlarmingModelServer: str = "AlarmingModelServer"; break;
                case EProcess.eProcessAlarmingPortalServer: str = "AlarmingPortalServer"; break;
                case EProcess.eProcessAliveService: str = "AliveService"; break;
                case EProcess.eProcessAltheonPoller: str = "AltheonPoller"; break;
                case EProcess.eProcessApcPollAndView: str = "ApcPollAndView"; break;
                case EProcess.eProcessApkBuilder: str = "ApkBuilder"; break;
                case EProcess.eProcessAppleGateway: str = "AppleGateway"; break;
                case EProcess.eProcessApplicationInsights: str = "ApplicationInsights"; break;
                case EProcess.eProcessArbitrator: str = "Arbitrator"; break;
                case EProcess.eProcessAsteriskDialOut: str = "AsteriskDialOut"; break;
                case EProcess.eProcessAtmPoller: str = "AtmPoller"; break;
                case EProcess.eProcessAtmRouteLoader: str = "AtmRouteLoader"; break;
                // A trailing "64" on the member stays in the text, so "AtmRouteLoader" and
                // "AtmRouteLoader64" stay distinct. Stripping digits from the output would merge
                // the two processes.
                case EProcess.eProcessAtmRouteLoader64: str = "AtmRouteLoader64"; break;
                case EProcess.eProcessAutoLoginServer: str = "AutoLoginServer"; break;
                case EProcess.eProcessAutoRechargeServer: str = "AutoRechargeServer"; break;
                case EProcess.eProcessAutoRechargeSettingsServer: str = "AutoRechargeSettingsServer"; break;
                case EProcess.eProcessBBQViewer: str = "BBQViewer"; break;
                case EProcess.eProcessBTAServer: str = "BTAServer"; break;
                case EProcess.eProcessBTAV2: str = "BTAV2"; break;
                case EProcess.eProcessBackOfficeSchedulerServer: str = "BackOfficeSchedulerServer"; break;
                case EProcess.eProcessBandwidthPoller: str = "BandwidthPoller"; break;
                case EProcess.eProcessBandwidthTestServer: str = "BandwidthTestServer"; break;
                case EProcess.eProcessBankingArchiveManager: str = "BankingArchiveManager"; break;
                case EProcess.eProcessBankingToolService: str = "BankingToolService"; break;
                case EProcess.eProcessBankingToolWebsite: str = "BankingToolWebsite"; break;
                case EProcess.eProcessBibitProc: str = "BibitProc"; break;
                case EProcess.eProcessBlsMod: str = "BlsMod"; break;
                case EProcess.eProcessBuis: str = "Buis"; break;
                case EProcess.eProcessBulkSMSServer: str = "BulkSMSServer"; break;
                case EProcess.eProcessCCRViewer: str = "CCRViewer"; break;
                case EProcess.eProcessCDRLegacyToNg: str = "CDRLegacyToNg"; break;
                case EProcess.eProcessCDRserv: str = "CDRserv"; break;
                // The lower-case "service" is copied from the member, so this text differs in case
                // from "PaymentService" further down and a case-sensitive search for "Service"
                // misses it.
                case EProcess.eProcessCSPaymentservice: str = "CSPaymentservice"; break;
                case EProcess.eProcessCSQueryServer: str = "CSQueryServer"; break;
                case EProcess.eProcessCacheMatching: str = "CacheMatching"; break;
                case EProcess.eProcessCardExpired: str = "CardExpired"; break;
                case EProcess.eProcessCarrierTestServer: str = "CarrierTestServer"; break;
                case EProcess.eProcessCashUGateway: str = "CashUGateway"; break;
                // StartsWith("Cashier") is true for the texts of this case and of the three after
                // it. Code that groups or finds processes by a leading part of the text would mix
                // all four.
                case EProcess.eProcessCashier: str = "Cashier"; break;
                case EProcess.eProcessCashierInterfaceTest: str = "CashierInterfaceTest"; break;
                case EProcess.eProcessCashierServer: str = "CashierServer"; break;
                case EProcess.eProcessCashierXP: str = "CashierXP"; break;
                case EProcess.eProcessCatalogHost: str = "CatalogHost"; break;
                case EProcess.eProcessCatalogService: str = "CatalogService"; break;
                case EProcess.eProcessChartsViewer: str = "ChartsViewer"; break;
                case EProcess.eProcessCheckDbsTables: str = "CheckDbsTables"; break;
                case EProcess.eProcessCheckPartitions: str = "CheckPartitions"; break;
                case EProcess.eProcessCheckSmtpServer: str = "CheckSmtpServer"; break;
                case EProcess.eProcessCisMod: str = "CisMod"; break;
                case EProcess.eProcessClickAndBuyOffice: str = "ClickAndBuyOffice"; break;
                case EProcess.eProcessClientSettingsServer: str = "ClientSettingsServer"; break;
                case EProcess.eProcessClusterCrypter: str = "ClusterCrypter"; break;
                case EProcess.eProcessClusterManager: str = "ClusterManager"; break;
                // Three texts form a chain here: "ClusterServer" begins "ClusterServerNG", which
                // in turn begins "ClusterServerNGx64". Each must be matched in full to pick the
                // right one.
                case EProcess.eProcessClusterServer: str = "ClusterServer"; break;
                case EProcess.eProcessClusterServerNG: str = "ClusterServerNG"; break;
                case EProcess.eProcessClusterServerNGx64: str = "ClusterServerNGx64"; break;
                case EProcess.eProcessClustering: str = "Clustering"; break;
                // Digits inside the member, here the year-like suffix, are kept verbatim.
                // "Clustering" and "Clustering2009" are therefore two separate texts, and the
                // first is a prefix of the second.
                case EProcess.eProcessClustering2009: str = "Clustering2009"; break;
                case EProcess.eProcessCmsMod: str = "CmsMod"; break;
                case EProcess.eProcessCoinServer: str = "CoinServer"; break;
                // "ConnectionServer" begins the texts of the next three cases, which add "32",
                // "64" or "_DTAG". A prefix test on this base text matches all four.
                case EProcess.eProcessConnectionServer: str = "ConnectionServer"; break;
                case EProcess.eProcessConnectionServer32: str = "ConnectionServer32"; break;
                case EProcess.eProcessConnectionServer64: str = "ConnectionServer64"; break;
                // The underscore is kept here. In the GCServer cases further down, underscores
                // become parentheses instead, so underscore handling is decided case by case and
                // not by one rule.
                case EProcess.eProcessConnectionServer_DTAG: str = "ConnectionServer_DTAG"; break;
                case EProcess.eProcessContraGuard: str = "ContraGuard"; break;
                case EProcess.eProcessConvertDataServer: str = "ConvertDataServer"; break;
                case EProcess.eProcessCostCalculator: str = "CostCalculator"; break;
                case EProcess.eProcessCrashFcrDump: str = "CrashFcrDump"; break;
                case EProcess.eProcessCreditCardFixTool: str = "CreditCardFixTool"; break;
                case EProcess.eProcessCrystalBall: str = "CrystalBall"; break;
                case EProcess.eProcessCrystalReportServer: str = "CrystalReportServer"; break;
                case EProcess.eProcessCurrencyExchangeRateRetriever: str = "CurrencyExchangeRateRetriever"; break;
                case EProcess.eProcessCycleControl: str = "CycleControl"; break;
                case EProcess.eProcessDB2PortalServer: str = "DB2PortalServer"; break;
                case EProcess.eProcessDDatProc: str = "DDatProc"; break;
                case EProcess.eProcessDTAUSGateway: str = "DTAUSGateway"; break;
                case EProcess.eProcessDataControlProcessor: str = "DataControlProcessor"; break;
                case EProcess.eProcessDataNode: str = "DataNode"; break;
                case EProcess.eProcessDb2Sync: str = "Db2Sync"; break;
                case EProcess.eProcessDbStoreGuard: str = "DbStoreGuard"; break;
                // "DbsEngV3" and "Dbseng" on the next line differ in the case of "eng". Each text
                // copies its own member's casing, so a case-insensitive match on "dbseng" would
                // hit only the second, through its prefix.
                case EProcess.eProcessDbsEngV3: str = "DbsEngV3"; break;
                case EProcess.eProcessDbseng: str = "Dbseng"; break;
                case EProcess.eProcessDelayMeasurementRecorder: str = "DelayMeasurementRecorder"; break;
                case EProcess.eProcessDispLauncher: str = "DispLauncher"; break;
                // The underscore between the name and "TestVersion" is kept, so the text matches
                // the member name after the prefix exactly.
                case EProcess.eProcessDispLauncher_TestVersion: str = "DispLauncher_TestVersion"; break;
                case EProcess.eProcessDnsGuard: str = "DnsGuard"; break;
                case EProcess.eProcessDnsPortal: str = "DnsPortal"; break;
                case EProcess.eProcessE1Control: str = "E1Control"; break;
                // Every case from here down to EV_ZlVoip keeps the underscore after "EV". No other
                // text in the table starts with "EV_", so that prefix of the returned string picks
                // out exactly this group.
                case EProcess.eProcessEV_ASPDotNet: str = "EV_ASPDotNet"; break;
                case EProcess.eProcessEV_ApplicationError: str = "EV_ApplicationError"; break;
                case EProcess.eProcessEV_CheckTime: str = "EV_CheckTime"; break;
                case EProcess.eProcessEV_DEP: str = "EV_DEP"; break;
                case EProcess.eProcessEV_DNS: str = "EV_DNS"; break;
                case EProcess.eProcessEV_Disk: str = "EV_Disk"; break;
                case EProcess.eProcessEV_DotNetRuntime: str = "EV_DotNetRuntime"; break;
                case EProcess.eProcessEV_IAANTMon: str = "EV_IAANTMon"; break;
                case EProcess.eProcessEV_MSMQ: str = "EV_MSMQ"; break;
                case EProcess.eProcessEV_MailGuard: str = "EV_MailGuard"; break;
                case EProcess.eProcessEV_Meinberg: str = "EV_Meinberg"; break;
                case EProcess.eProcessEV_MsSqlExpress: str = "EV_MsSqlExpress"; break;
                case EProcess.eProcessEV_NOD32: str = "EV_NOD32"; break;
                case EProcess.eProcessEV_NPS: str = "EV_NPS"; break;
                case EProcess.eProcessEV_NT4DISKGuard: str = "EV_NT4DISKGuard"; break;
                case EProcess.eProcessEV_NTP: str = "EV_NTP"; break;
                case EProcess.eProcessEV_NTPTime: str = "EV_NTPTime"; break;
                case EProcess.eProcessEV_Nagios: str = "EV_Nagios"; break;
                case EProcess.eProcessEV_OpenPortsChecker: str = "EV_OpenPortsChecker"; break;
                case EProcess.eProcessEV_Quancom: str = "EV_Quancom"; break;
                case EProcess.eProcessEV_RaidScan: str = "EV_RaidScan"; break;
                case EProcess.eProcessEV_RestartManager: str = "EV_RestartManager"; break;
                case EProcess.eProcessEV_ServiceControlManager: str = "EV_ServiceControlManager"; break;
                case EProcess.eProcessEV_SoftwareMirror: str = "EV_SoftwareMirror"; break;
                case EProcess.eProcessEV_Srv: str = "EV_Srv"; break;
                case EProcess.eProcessEV_SupportSS7: str = "EV_SupportSS7"; break;
                case EProcess.eProcessEV_TermService: str = "EV_TermService"; break;
                case EProcess.eProcessEV_VFM: str = "EV_VFM"; break;
                case EProcess.eProcessEV_VSNATMVoice: str = "EV_VSNATMVoice"; break;
                case EProcess.eProcessEV_VSNATMnic: str = "EV_VSNATMnic"; break;
                case EProcess.eProcessEV_VSNE3: str = "EV_VSNE3"; break;
                case EProcess.eProcessEV_VSNHDLC: str = "EV_VSNHDLC"; break;
                case EProcess.eProcessEV_VSNHDLCSwitch: str = "EV_VSNHDLCSwitch"; break;
                case EProcess.eProcessEV_VSNcPri: str = "EV_VSNcPri"; break;
                case EProcess.eProcessEV_W32Time: str = "EV_W32Time"; break;
                case EProcess.eProcessEV_WAS: str = "EV_WAS"; break;
                case EProcess.eProcessEV_WER: str = "EV_WER"; break;
                case EProcess.eProcessEV_WindowsTimeService: str = "EV_WindowsTimeService"; break;
                case EProcess.eProcessEV_ZlVoip: str = "EV_ZlVoip"; break;
                case EProcess.eProcessEngine: str = "Engine"; break;
                case EProcess.eProcessEnvoyGateway: str = "EnvoyGateway"; break;
                case EProcess.eProcessErrorServer: str = "ErrorServer"; break;
                case EProcess.eProcessEventLog: str = "EventLog"; break;
                // "EventLog" from the case above is a prefix of "EventLogGuard", so the two need
                // an exact comparison to be told apart.
                case EProcess.eProcessEventLogGuard: str = "EventLogGuard"; break;
                case EProcess.eProcessFCRTests: str = "FCRTests"; break;
                case EProcess.eProcessFRDServerProxy: str = "FRDServerProxy"; break;
                case EProcess.eProcessFRTestApp: str = "FRTestApp"; break;
                case EProcess.eProcessFcr2Ccr: str = "Fcr2Ccr"; break;
                case EProcess.eProcessFcrProxy: str = "FcrProxy"; break;
                case EProcess.eProcessFeedbackParser: str = "FeedbackParser"; break;
                case EProcess.eProcessFileDistributer: str = "FileDistributer"; break;
                case EProcess.eProcessFileLoader: str = "FileLoader"; break;
                case EProcess.eProcessFileMultiplexer: str = "FileMultiplexer"; break;
                case EProcess.eProcessFlowBoundsProcessor: str = "FlowBoundsProcessor"; break;
                case EProcess.eProcessFlowControlViewer: str = "FlowControlViewer"; break;
                case EProcess.eProcessFlowEventsProcessor: str = "FlowEventsProcessor"; break;
                case EProcess.eProcessFlowHost: str = "FlowHost"; break;
                case EProcess.eProcessFlowMaster: str = "FlowMaster"; break;
                case EProcess.eProcessFrd_Db2: str = "Frd_Db2"; break;
                case EProcess.eProcessGCI2: str = "GCI2"; break;
                case EProcess.eProcessGCInterface: str = "GCInterface"; break;
                case EProcess.eProcessGCOffice: str = "GCOffice"; break;
                case EProcess.eProcessGCServer: str = "GCServer"; break;
                // Underscores become parentheses here. eProcessGCServer_CS_ loses its prefix to
                // give GCServer_CS_; the first underscore turns into "(" and the trailing one into
                // ")", giving "GCServer(CS)". The VOIP case on the next line follows the same
                // shape, and stripping the prefix alone would not give these texts.
                case EProcess.eProcessGCServer_CS_: str = "GCServer(CS)"; break;
                case EProcess.eProcessGCServer_VOIP_: str = "GCServer(VOIP)"; break;
                case EProcess.eProcessGIS: str = "GIS"; break;
                case EProcess.eProcessGameServer: str = "GameServer"; break;
                case EProcess.eProcessGenericBulkLoader: str = "GenericBulkLoader"; break;
                case EProcess.eProcessGeoCallServer: str = "GeoCallServer"; break;
                case EProcess.eProcessGetCurrencies2008: str = "GetCurrencies2008"; break;
                case EProcess.eProcessGlobalCollectGateway: str = "GlobalCollectGateway"; break;
                case EProcess.eProcessGlosMod: str = "GlosMod"; break;
                case EProcess.eProcessGoogleGateway: str = "GoogleGateway"; break;
                case EProcess.eProcessGraphAlarming: str = "GraphAlarming"; break;
                case EProcess.eProcessGsmProxy: str = "GsmProxy"; break;
                // "Guard" also appears inside many other texts, such as "MachineGuard" and
                // "QueueGuard". A substring search for it matches far more than this one process.
                case EProcess.eProcessGuard: str = "Guard"; break;
                // Here the underscore becomes " / " and a space is added before the last word.
                // eProcessHardware_DriverCynotorMsVoip yields "Hardware / Driver CynotorMsVoip".
                // With the next two cases, these texts hold spaces and a slash, so splitting the
                // output on whitespace or '/' breaks them into pieces.
                case EProcess.eProcessHardware_DriverCynotorMsVoip: str = "Hardware / Driver CynotorMsVoip"; break;
                case EProcess.eProcessHardware_DriverCynotorSdh: str = "Hardware / Driver CynotorSdh"; break;
                case EProcess.eProcessHardware_DriverCynotorZlVoip: str = "Hardware / Driver CynotorZlVoip"; break;
                case EProcess.eProcessHitListRequester: str = "HitListRequester"; break;
                case EProcess.eProcessHtmlVoipClient: str = "HtmlVoipClient"; break;
                case EProcess.eProcessHttpSubsystemInterface: str = "HttpSubsystemInterface"; break;
                case EProcess.eProcessIDealGateway: str = "IDealGateway"; break;
                // "Ideal" here and "IDealGateway" on the line above differ in the case of the "D".
                // Each follows its own member, so a case-sensitive prefix test for "Ideal" does
                // not match the gateway text.
                case EProcess.eProcessIdeal: str = "Ideal"; break;
                case EProcess.eProcessIncassoProcessingGuard: str = "IncassoProcessingGuard"; break;
                case EProcess.eProcessIncassoProcessingInterface: str = "IncassoProcessingInterface"; break;
                case EProcess.eProcessInd: str = "Ind"; break;
                case EProcess.eProcessInsp: str = "Insp"; break;
                case EProcess.eProcessInstantBot: str = "InstantBot"; break;
                case EProcess.eProcessInstantBot_RDC: str = "InstantBot_RDC"; break;
                // Spaces are put between the words of the member name, which gives "Intel Raid
                // Controller". Nothing in the member marks where the spaces go, so only this table
                // holds the text.
                case EProcess.eProcessIntelRaidController: str = "Intel Raid Controller"; break;
                case EProcess.eProcessInvoiceServer: str = "InvoiceServer"; break;
                case EProcess.eProcessIpEngineControl: str = "IpEngineControl"; break;
                case EProcess.eProcessIpEngineSite: str = "IpEngineSite"; break;
                case EProcess.eProcessIpToAsn: str = "IpToAsn"; break;
                case EProcess.eProcessIsup: str = "Isup"; break;
                case EProcess.eProcessJunXion: str = "JunXion"; break;
                case EProcess.eProcessKafkaLibraryTester: str = "KafkaLibraryTester"; break;
                case EProcess.eProcessKongShareCheck: str = "KongShareCheck"; break;
                case EProcess.eProcessLoadBalancerMonitorAgent: str = "LoadBalancerMonitorAgent"; break;
                case EProcess.eProcessLocalAccessServer: str = "LocalAccessServer"; break;
                case EProcess.eProcessLsr: str = "Lsr"; break;
                case EProcess.eProcessMBOffice: str = "MBOffice"; break;
                case EProcess.eProcessMPF: str = "MPF"; break;
                case EProcess.eProcessMT940Splitter: str = "MT940Splitter"; break;
                case EProcess.eProcessMTP3: str = "MTP3"; break;
                case EProcess.eProcessMachineGuard: str = "MachineGuard"; break;
                case EProcess.eProcessMailProxy: str = "MailProxy"; break;
                case EProcess.eProcessMaintainer: str = "Maintainer"; break;
                case EProcess.eProcessManagementServiceNG: str = "ManagementServiceNG"; break;
                case EProcess.eProcessMbsMod: str = "MbsMod"; break;
                case EProcess.eProcessMessage2Database: str = "Message2Database"; break;
                case EProcess.eProcessMessageFromKafka: str = "MessageFromKafka"; break;
                case EProcess.eProcessMessageQueueServer: str = "MessageQueueServer"; break;
                case EProcess.eProcessMobilePushServer: str = "MobilePushServer"; break;
                case EProcess.eProcessMobileRegistrationServer: str = "MobileRegistrationServer"; break;
                case EProcess.eProcessMobileUserManagement: str = "MobileUserManagement"; break;
                case EProcess.eProcessMobileVoipStatisticsCollector: str = "MobileVoipStatisticsCollector"; break;
                // The lower-case "push" is copied from the member and differs from
                // "MobilePushServer" a few lines up. A case-sensitive search for "MobilePush"
                // finds that text but not this one.
                case EProcess.eProcessMobilepush: str = "Mobilepush"; break;
                // "MoneyBookersProc" has a capital B while "MoneybookersGateway" two lines below
                // has a lower-case b. Each text copies its own member exactly.
                case EProcess.eProcessMoneyBookersProc: str = "MoneyBookersProc"; break;
                case EProcess.eProcessMoneyService: str = "MoneyService"; break;
                case EProcess.eProcessMoneybookersGateway: str = "MoneybookersGateway"; break;
                case EProcess.eProcessMonitorServer: str = "MonitorServer"; break;
                case EProcess.eProcessMonitorServer64: str = "MonitorServer64"; break;
                case EProcess.eProcessMosFrontEnd: str = "MosFrontEnd"; break;
                case EProcess.eProcessMosMqDb2Save: str = "MosMqDb2Save"; break;
                case EProcess.eProcessMosNodeLib: str = "MosNodeLib"; break;
                case EProcess.eProcessMosProcessor: str = "MosProcessor"; break;
                case EProcess.eProcessMqToDb2: str = "MqToDb2"; break;
                case EProcess.eProcessNGConfigTestApplication: str = "NGConfigTestApplication"; break;
                case EProcess.eProcessNSAFileLoader: str = "NSAFileLoader"; break;
                case EProcess.eProcessNgServiceConfigPortal: str = "NgServiceConfigPortal"; break;
                case EProcess.eProcessNikkiCream: str = "NikkiCream"; break;
                case EProcess.eProcessNormalizedStatisticsApplication: str = "NormalizedStatisticsApplication"; break;
                // "Notification" begins the texts of the five cases that follow, and
                // "NotificationServer" in turn begins "NotificationServerNG". Only a full-text
                // comparison separates them.
                case EProcess.eProcessNotification: str = "Notification"; break;
                case EProcess.eProcessNotificationArchiver: str = "NotificationArchiver"; break;
                case EProcess.eProcessNotificationPostProcessor: str = "NotificationPostProcessor"; break;
                case EProcess.eProcessNotificationProvider: str = "NotificationProvider"; break;
                case EProcess.eProcessNotificationServer: str = "NotificationServer"; break;
                case EProcess.eProcessNotificationServerNG: str = "NotificationServerNG"; break;
                case EProcess.eProcessNotifyMyDeviceDatabaseHandler: str = "NotifyMyDeviceDatabaseHandler"; break;
                case EProcess.eProcessNumberPlanServer: str = "NumberPlanServer"; break;
                case EProcess.eProcessObjectSafe: str = "ObjectSafe"; break;
                case EProcess.eProcessOchestrator: str = "Ochestrator"; break;
                case EProcess.eProcessOcisMod: str = "OcisMod"; break;
                case EProcess.eProcessOnNetServer: str = "OnNetServer"; break;
                case EProcess.eProcessOpenManageMonitor: str = "OpenManageMonitor"; break;
                case EProcess.eProcessOpsview: str = "Opsview"; break;
                case EProcess.eProcessOqsMod: str = "OqsMod"; break;
                case EProcess.eProcessOrderHost: str = "OrderHost"; break;
                case EProcess.eProcessOrderService: str = "OrderService"; break;
                // "PAS" is a prefix of "PAS136" on the next line. The digits are part of a
                // separate member's text, not a variant of this one.
                case EProcess.eProcessPAS: str = "PAS"; break;
                case EProcess.eProcessPAS136: str = "PAS136"; break;
                case EProcess.eProcessPControl32: str = "PControl32"; break;
                case EProcess.eProcessPDA: str = "PDA"; break;
                case EProcess.eProcessPDFInvoiceGenerator: str = "PDFInvoiceGenerator"; break;
                case EProcess.eProcessPDFInvoices: str = "PDFInvoices"; break;
                case EProcess.eProcessPSWinComOffice: str = "PSWinComOffice"; break;
                case EProcess.eProcessPartyHost: str = "PartyHost"; break;
                case EProcess.eProcessPartyService: str = "PartyService"; break;
                case EProcess.eProcessPayByCashGateway: str = "PayByCashGateway"; break;
                case EProcess.eProcessPayDistributer: str = "PayDistributer"; break;
                case EProcess.eProcessPayOnGateway: str = "PayOnGateway"; break;
                // These two PayPal texts get a space after "PayPal", while "PayPalGateway" and
                // "PayPalTransactions" right after them do not. The spacing must be taken from
                // this table and cannot be inferred from the neighbouring names.
                case EProcess.eProcessPayPalBackOffice: str = "PayPal BackOffice"; break;
                case EProcess.eProcessPayPalServer: str = "PayPal Server"; break;
                case EProcess.eProcessPayPalGateway: str = "PayPalGateway"; break;
                case EProcess.eProcessPayPalTransactions: str = "PayPalTransactions"; break;
                case EProcess.eProcessPaymentAlarm: str = "PaymentAlarm"; break;
                case EProcess.eProcessPaymentDataServer: str = "PaymentDataServer"; break;
                case EProcess.eProcessPaymentEventsProcessor: str = "PaymentEventsProcessor"; break;
                case EProcess.eProcessPaymentGuardAutoMail: str = "PaymentGuardAutoMail"; break;
                case EProcess.eProcessPaymentService: str = "PaymentService"; break;
                case EProcess.eProcessPaymentServiceFileRetriever: str = "PaymentServiceFileRetriever"; break;
                case EProcess.eProcessPaymentServiceNG: str = "PaymentServiceNG"; break;
                case EProcess.eProcessPaymentStatusServer: str = "PaymentStatusServer"; break;
                case EProcess.eProcessPaymentStatusService: str = "PaymentStatusService"; break;
                // "Payzus" begins "PayzusFileManager" and "PayzusFrontEnd" below, so a starts-with
                // match on this text hits three processes.
                case EProcess.eProcessPayzus: str = "Payzus"; break;
                case EProcess.eProcessPayzusFileManager: str = "PayzusFileManager"; break;
                case EProcess.eProcessPayzusFrontEnd: str = "PayzusFrontEnd"; break;
                // An "NG" suffix makes a separate member with its own text, here "PeyzoGatewayNG"
                // after "PeyzoGateway". The same pairing appears for several other names in the
                // table.
                case EProcess.eProcessPeyzoGateway: str = "PeyzoGateway"; break;
                case EProcess.eProcessPeyzoGatewayNG: str = "PeyzoGatewayNG"; break;
                case EProcess.eProcessPingGuard: str = "PingGuard"; break;
                case EProcess.eProcessPolicyServer: str = "PolicyServer"; break;
                case EProcess.eProcessPortalClientTest: str = "PortalClientTest"; break;
                case EProcess.eProcessPortalServerTest: str = "PortalServerTest"; break;
                case EProcess.eProcessPricingServer: str = "PricingServer"; break;
                case EProcess.eProcessProcessOwner: str = "ProcessOwner"; break;
                case EProcess.eProcessProcessReporter: str = "ProcessReporter"; break;
                case EProcess.eProcessProtoRuleServer: str = "ProtoRuleServer"; break;
                case EProcess.eProcessPrototypeODBCTextDriver: str = "PrototypeODBCTextDriver"; break;
                case EProcess.eProcessPurchaseFraudDetector: str = "PurchaseFraudDetector"; break;
                case EProcess.eProcessPurchaseServer: str = "PurchaseServer"; break;
                case EProcess.eProcessPushTokenizer: str = "PushTokenizer"; break;
                case EProcess.eProcessQsStats: str = "QsStats"; break;
                // "QueryServer" is a prefix of "QueryServerEmulator" and also sits inside
                // "CSQueryServer" and "StreamQueryServer". Neither a prefix nor a substring search
                // isolates it.
                case EProcess.eProcessQueryServer: str = "QueryServer"; break;
                case EProcess.eProcessQueryServerEmulator: str = "QueryServerEmulator"; break;
                case EProcess.eProcessQueueGuard: str = "QueueGuard"; break;
                case EProcess.eProcessQueueGuardLib: str = "QueueGuardLib"; break;
                case EProcess.eProcessRADSDH: str = "RADSDH"; break;
                // "RDCSMS64" is all capitals, while the case for "RdcSms" further down uses mixed
                // case. Unlike "RDCTAP" and "RDCTAP64" just below, these two do not form a base
                // and "64" pair under exact matching.
                case EProcess.eProcessRDCSMS64: str = "RDCSMS64"; break;
                case EProcess.eProcessRDCTAP: str = "RDCTAP"; break;
                case EProcess.eProcessRDCTAP64: str = "RDCTAP64"; break;
                case EProcess.eProcessRDCUSI: str = "RDCUSI"; break;
                case EProcess.eProcessRDCUSI64: str = "RDCUSI64"; break;
                case EProcess.eProcessRDCWAN: str = "RDCWAN"; break;
                case EProcess.eProcessRDCWAN64: str = "RDCWAN64"; break;
                case EProcess.eProcessRPDOP: str = "RPDOP"; break;
                case EProcess.eProcessRcBaseDevelop: str = "RcBaseDevelop"; break;
                case EProcess.eProcessRdIS: str = "RdIS"; break;
                case EProcess.eProcessRdcSms: str = "RdcSms"; break;
                case EProcess.eProcessRelayServer: str = "RelayServer"; break;
                case EProcess.eProcessResearchServer: str = "ResearchServer"; break;
                case EProcess.eProcessResellerCacheServer: str = "ResellerCacheServer"; break;
                case EProcess.eProcessResellerModule: str = "ResellerModule"; break;
                case EProcess.eProcessResellerSite: str = "ResellerSite"; break;
                case EProcess.eProcessResourceControllerNG: str = "ResourceControllerNG"; break;
                case EProcess.eProcessRetryTransModule: str = "RetryTransModule"; break;
                case EProcess.eProcessRpGuard: str = "RpGuard"; break;
                case EProcess.eProcessRtcpAnalyser: str = "RtcpAnalyser"; break;
                case EProcess.eProcessRuleProcessor: str = "RuleProcessor"; break;
                case EProcess.eProcessRuleProcessorAttributeConfigurator: str = "RuleProcessorAttributeConfigurator"; break;
                // The text ends in lower-case "Ng", copied from the member, while most other
                // next-generation texts in the table, such as "ClusterServerNG", end in capital
                // "NG". A case-sensitive search for "NG" misses this one.
                case EProcess.eProcessRuleProcessorNg: str = "RuleProcessorNg"; break;
                case EProcess.eProcessRuleProcessorPortal: str = "RuleProcessorPortal"; break;
                case EProcess.eProcessRuleProcessorTestClient: str = "RuleProcessorTestClient"; break;
                case EProcess.eProcessRuleServer: str = "RuleServer"; break;
                case EProcess.eProcessRunnableWeb: str = "RunnableWeb"; break;
                case EProcess.eProcessSDHControl: str = "SDHControl"; break;
                case EProcess.eProcessSMSProxy: str = "SMSProxy"; break;
                case EProcess.eProcessSMSSender: str = "SMSSender"; break;
                case EProcess.eProcessSMSSenderBackend: str = "SMSSenderBackend"; break;
                case EProcess.eProcessSMSSenderFrontEnd: str = "SMSSenderFrontEnd"; break;
                case EProcess.eProcessSMSTopUpGateway: str = "SMSTopUpGateway"; break;
                case EProcess.eProcessSOLcontrol: str = "SOLcontrol"; break;
                case EProcess.eProcessSPB: str = "SPB"; break;
                case EProcess.eProcessSaldoReader: str = "SaldoReader"; break;
                case EProcess.eProcessServTime: str = "ServTime"; break;
                case EProcess.eProcessServiceProcessorNG: str = "ServiceProcessorNG"; break;
                // A space goes in before "Build902", so the text is "ServiceProcessorNG Build902".
                // It begins with the whole text of the case above, and it holds a space that
                // splitting on whitespace would cut.
                case EProcess.eProcessServiceProcessorNGBuild902: str = "ServiceProcessorNG Build902"; break;
                case EProcess.eProcessServiceProxy: str = "ServiceProxy"; break;
                // The capital S inside "SetSubScription" is kept from the member. The later text
                // "subscriptionserver" uses lower-case throughout, so the two share no
                // case-sensitive substring "Subscription".
                case EProcess.eProcessSetSubScription: str = "SetSubScription"; break;
                case EProcess.eProcessShippingHost: str = "ShippingHost"; break;
                case EProcess.eProcessShippingService: str = "ShippingService"; break;
                case EProcess.eProcessSipConnectionServerTester: str = "SipConnectionServerTester"; break;
                case EProcess.eProcessSmsDRH: str = "SmsDRH"; break;
                case EProcess.eProcessSmsQualityProcessor: str = "SmsQualityProcessor"; break;
                case EProcess.eProcessSmsRoutingPortal: str = "SmsRoutingPortal"; break;
                case EProcess.eProcessSmtpGuard: str = "SmtpGuard"; break;
                case EProcess.eProcessSnapShotCoordinator: str = "SnapShotCoordinator"; break;
                case EProcess.eProcessSnmpTp: str = "SnmpTp"; break;
                case EProcess.eProcessSocialMediaProxy: str = "SocialMediaProxy"; break;
                // A dot is put between "Spc" and "Framework", so eProcessSpcFramework yields
                // "Spc.Framework". Splitting the output on '.' gives two parts for this process,
                // while the next case, "SpcOutboundCarrier", has no dot.
                case EProcess.eProcessSpcFramework: str = "Spc.Framework"; break;
                case EProcess.eProcessSpcOutboundCarrier: str = "SpcOutboundCarrier"; break;
                case EProcess.eProcessSqlFileLoader: str = "SqlFileLoader"; break;
                case EProcess.eProcessSr: str = "Sr"; break;
                case EProcess.eProcessSslProxyControl: str = "SslProxyControl"; break;
                case EProcess.eProcessStaleManager: str = "StaleManager"; break;
                case EProcess.eProcessStatGuard: str = "StatGuard"; break;
                case EProcess.eProcessStatLoader: str = "StatLoader"; break;
                case EProcess.eProcessStatMultiplex: str = "StatMultiplex"; break;
                case EProcess.eProcessStreamCollector: str = "StreamCollector"; break;
                case EProcess.eProcessStreamQueryServer: str = "StreamQueryServer"; break;
                case EProcess.eProcessStreamWriter: str = "StreamWriter"; break;
                case EProcess.eProcessStrikeRealTimeServer: str = "StrikeRealTimeServer"; break;
                case EProcess.eProcessStunServer: str = "StunServer"; break;
                case EProcess.eProcessStunServerGuard: str = "StunServerGuard"; break;
                case EProcess.eProcessSureStoreMirrorTest: str = "SureStoreMirrorTest"; break;
                case EProcess.eProcessSureStoreTest: str = "SureStoreTest"; break;
                case EProcess.eProcessSurestoreStepControl: str = "SurestoreStepControl"; break;
                case EProcess.eProcessSwitchBackup: str = "SwitchBackup"; break;
                case EProcess.eProcessSymLinker: str = "SymLinker"; break;
                case EProcess.eProcessTCPForwarder: str = "TCPForwarder"; break;
                case EProcess.eProcessTFV: str = "TFV"; break;
                case EProcess.eProcessTSDOffloaderController: str = "TSDOffloaderController"; break;
                case EProcess.eProcessTapManager: str = "TapManager"; break;
                case EProcess.eProcessTapServer: str = "TapServer"; break;
                case EProcess.eProcessTeaszme: str = "Teaszme"; break;
                case EProcess.eProcessTeazer: str = "Teazer"; break;
                case EProcess.eProcessTrafficAnalyzer: str = "TrafficAnalyzer"; break;
                case EProcess.eProcessTsproute: str = "Tsproute"; break;
                case EProcess.eProcessTwoVisionAgent: str = "TwoVisionAgent"; break;
                case EProcess.eProcessUBSGateway: str = "UBSGateway"; break;
                case EProcess.eProcessUdpEcho: str = "UdpEcho"; break;
                case EProcess.eProcessUkashFixer: str = "UkashFixer"; break;
                case EProcess.eProcessUkashGateway: str = "UkashGateway"; break;
                case EProcess.eProcessUserAccountViewer: str = "UserAccountViewer"; break;
                case EProcess.eProcessUserNotificationServer: str = "UserNotificationServer"; break;
                case EProcess.eProcessUserPaymentNotificationServer: str = "UserPaymentNotificationServer"; break;
                // "UserServer" begins the texts of the three cases after it, which add "Emulator",
                // "Mobile" and "RequestHandler".
                case EProcess.eProcessUserServer: str = "UserServer"; break;
                case EProcess.eProcessUserServerEmulator: str = "UserServerEmulator"; break;
                case EProcess.eProcessUserServerMobile: str = "UserServerMobile"; break;
                case EProcess.eProcessUserServerRequestHandler: str = "UserServerRequestHandler"; break;
                // The underscore in eProcessV_Stun becomes a hyphen, giving "V-Stun". It is the
                // only hyphen among all the texts in this switch.
                case EProcess.eProcessV_Stun: str = "V-Stun"; break;
                case EProcess.eProcessVATNumberServer: str = "VATNumberServer"; break;
                case EProcess.eProcessVATTableChecker: str = "VATTableChecker"; break;
                case EProcess.eProcessVBS_lfm: str = "VBS_lfm"; break;
                case EProcess.eProcessVGW2DB: str = "VGW2DB"; break;
                case EProcess.eProcessVITZ: str = "VITZ"; break;
                case EProcess.eProcessVPVServer: str = "VPVServer"; break;
                case EProcess.eProcessVRS: str = "VRS"; break;
                // The three CYNOTOR_ cases sit among the V entries, out of alphabetical place,
                // which changes nothing because labels match by value. They keep the upper-case
                // prefix and the underscore, so their texts differ in form from the mixed-case
                // "Cynotor" texts further down.
                case EProcess.eProcessCYNOTOR_DB2: str = "CYNOTOR_DB2"; break;
                case EProcess.eProcessCYNOTOR_Hadoop: str = "CYNOTOR_Hadoop"; break;
                case EProcess.eProcessCYNOTOR_Unix: str = "CYNOTOR_Unix"; break;
                case EProcess.eProcessVTPIPEngineControl: str = "VTPIPEngineControl"; break;
                case EProcess.eProcessVdfToDb2: str = "VdfToDb2"; break;
                // "VelocityServer" is a prefix of "VelocityServer2007", "VelocityServerNG" and
                // "VelocityServerNGManager". "VelocityServerNG" is itself a prefix of the last of
                // these.
                case EProcess.eProcessVelocityServer: str = "VelocityServer"; break;
                case EProcess.eProcessVelocityServer2007: str = "VelocityServer2007"; break;
                case EProcess.eProcessVelocityServerNG: str = "VelocityServerNG"; break;
                case EProcess.eProcessVelocityServerNGManager: str = "VelocityServerNGManager"; break;
                case EProcess.eProcessVelocityTool: str = "VelocityTool"; break;
                case EProcess.eProcessVerificationServer: str = "VerificationServer"; break;
                case EProcess.eProcessVerificationServerV2: str = "VerificationServerV2"; break;
                case EProcess.eProcessVerifyGuard: str = "VerifyGuard"; break;
                case EProcess.eProcessVersionDocServer: str = "VersionDocServer"; break;
                case EProcess.eProcessVersionDocWeb: str = "VersionDocWeb"; break;
                case EProcess.eProcessVersionServer: str = "VersionServer"; break;
                case EProcess.eProcessVersionServerFw: str = "VersionServerFw"; break;
                case EProcess.eProcessVirtualCardServerAllInOne: str = "VirtualCardServerAllInOne"; break;
                case EProcess.eProcessVmware: str = "Vmware"; break;
                case EProcess.eProcessVoiceTrading: str = "VoiceTrading"; break;
                case EProcess.eProcessVoipAccountTool: str = "VoipAccountTool"; break;
                case EProcess.eProcessVoipGateway: str = "VoipGateway"; break;
                case EProcess.eProcessVoipGuard: str = "VoipGuard"; break;
                case EProcess.eProcessVoipNodeProxy: str = "VoipNodeProxy"; break;
                case EProcess.eProcessVoipProxy: str = "VoipProxy"; break;
                case EProcess.eProcessVoipProxyNG: str = "VoipProxyNG"; break;
                case EProcess.eProcessVoipStatConv: str = "VoipStatConv"; break;
                case EProcess.eProcessVoipStatsToFile: str = "VoipStatsToFile"; break;
                // The dotted text "Cynotor.Ng.Framework.Default" is written out in full. The
                // member name has no dots, so the text cannot be built from it.
                case EProcess.eProcessCynotorNgFrameworkDefault: str = "Cynotor.Ng.Framework.Default"; break;
                // These Cynotor cases go back to the plain pattern of cutting off the prefix, with
                // no dots and no case change.
                case EProcess.eProcessCynotorFrameworkTest: str = "CynotorFrameworkTest"; break;
                case EProcess.eProcessCynotorHelloServer: str = "CynotorHelloServer"; break;
                case EProcess.eProcessCynotorSync: str = "CynotorSync"; break;
                case EProcess.eProcessVtpProxyControl: str = "VtpProxyControl"; break;
                case EProcess.eProcessVtpTcpProxy: str = "VtpTcpProxy"; break;
                case EProcess.eProcessWCFLibrary: str = "WCFLibrary"; break;
                case EProcess.eProcessWUGateway: str = "WUGateway"; break;
                case EProcess.eProcessWalletOneGateway: str = "WalletOneGateway"; break;
                case EProcess.eProcessWanFire: str = "WanFire"; break;
                case EProcess.eProcessWarehouseServer: str = "WarehouseServer"; break;
                case EProcess.eProcessWarehouseWeb: str = "WarehouseWeb"; break;
                case EProcess.eProcessWebCallServer: str = "WebCallServer"; break;
                case EProcess.eProcessWebDeliveryReports: str = "WebDeliveryReports"; break;
                case EProcess.eProcessWebGateway: str = "WebGateway"; break;
                case EProcess.eProcessWebGuard: str = "WebGuard"; break;
                case EProcess.eProcessWebGuardNG: str = "WebGuardNG"; break;
                case EProcess.eProcessWebMoneyGateway: str = "WebMoneyGateway"; break;
                case EProcess.eProcessWebMoneyGatewayNG: str = "WebMoneyGatewayNG"; break;
                case EProcess.eProcessWebProxy: str = "WebProxy"; break;
                case EProcess.eProcessWebTeaszer: str = "WebTeaszer"; break;
                case EProcess.eProcessWindowsFormsApplication2: str = "WindowsFormsApplication2"; break;
                case EProcess.eProcessWuProc: str = "WuProc"; break;
                // This pair is another out of alphabetical sequence, placed among the W and Z
                // entries. Its position has no effect on which text a value gets.
                case EProcess.eProcessSelderoAlarm: str = "SelderoAlarm"; break;
                case EProcess.eProcessSelderoGateway: str = "SelderoGateway"; break;
                case EProcess.eProcessZms: str = "Zms"; break;
                case EProcess.eProcessZongGateway: str = "ZongGateway"; break;
                // From here to the last case, each text starts with a lower-case letter while its
                // member starts with a capital. eProcessDbsclient gives "dbsclient".
                // Case-sensitive comparisons must use the lower-case start.
                case EProcess.eProcessDbsclient: str = "dbsclient"; break;
                case EProcess.eProcessDbstore: str = "dbstore"; break;
                case EProcess.eProcessInterconnectstatsserver: str = "interconnectstatsserver"; break;
                case EProcess.eProcessItemoperator: str = "itemoperator"; break;
                case EProcess.eProcessLoadbalancermonitorserver: str = "loadbalancermonitorserver"; break;
                // Only the first letter is lowered, so the text is "pControl", next to
                // "pControlNT". "PControl32" earlier keeps its capital P, so the three texts do
                // not share a common case-sensitive prefix.
                case EProcess.eProcessPControl: str = "pControl"; break;
                case EProcess.eProcessPControlNT: str = "pControlNT"; break;
                // The underscore is kept along with the all-lower-case form, and the next case
                // adds "64" to the same text.
                case EProcess.eProcessRdcng_config: str = "rdcng_config"; break;
                case EProcess.eProcessRdcng_config64: str = "rdcng_config64"; break;
                // The returned text is "devtest", which does not come from the member name by any
                // of the patterns above, and the next case returns "devtest3". A prefix test for
                // "devtest" matches both.
                case EProcess.eProcessRoberttest: str = "devtest"; break;
                case EProcess.eProcessRoberttest3: str = "devtest3"; break;
                case EProcess.eProcessRpdopng: str = "rpdopng"; break;
                // Only the leading letter is lowered in these two, so "sFlowCollector" and
                // "sFlowPoller" keep their inner capitals.
                case EProcess.eProcessSFlowCollector: str = "sFlowCollector"; break;
                case EProcess.eProcessSFlowPoller: str = "sFlowPoller"; break;
                case EProcess.eProcessSubscriptionserver: str = "subscriptionserver"; break;
                case EProcess.eProcessUdpmultiplier: str = "udpmultiplier"; break;
                case EProcess.eProcessVoiceplayermanager: str = "voiceplayermanager"; break;
                // This run of "vsn" texts, down to "vsnort64", is lower-case throughout, and each
                // ends in "64".
                case EProcess.eProcessVsnbls64: str = "vsnbls64"; break;
                case EProcess.eProcessVsncis64: str = "vsncis64"; break;
                case EProcess.eProcessVsncms64: str = "vsncms64"; break;
                case EProcess.eProcessVsnglos64: str = "vsnglos64"; break;
                case EProcess.eProcessVsnind64: str = "vsnind64"; break;
                case EProcess.eProcessVsnmbs64: str = "vsnmbs64"; break;
                case EProcess.eProcessVsnoqs64: str = "vsnoqs64"; break;
                case EProcess.eProcessVsnorf64: str = "vsnorf64"; break;
                case EProcess.eProcessVsnort64: str = "vsnort64"; break;
                // Only the first letter is lowered: eProcessZMRDB gives "zMRDB". Any value not
                // named in the cases above goes to the default below.
                case EProcess.eProcessZMRDB: str = "zMRDB"; break;


                // Reached by any value without a case, including an integer cast to EProcess that
                // no member defines. For a value such as 9999 with no case, the result is "Unknown
                // process 9999". The int cast prints the number even for a defined member that
                // lacks a case; without it, String.Format would print that member's name.
                // Formatting uses the current culture, which sets the sign shown for a negative
                // value.
                default: str = String.Format("Unknown process {0}", (int)eProcess); break;
            }

            // Every branch has set str by this point, so the result is either a literal from the
            // table or the formatted fallback, and it is never null.
            return str;
        }
    }
}
