using System.Text;

namespace Cynotor.Ng.Fcr
{
	//XMLReference_ng.exe generated class
	
	/// interface to ng Status Status messaging
	public partial class StatusInterfaceData
	{
		/// <summary>
		///  identifying value 
		/// </summary>
		public enum EValue
		{
			/// outgoing 
			eValueSpecifierOutgoing = 10021001,
			/// incomming 
			eValueSpecifierIncomming = 10022123,
			/// incoming 
			eValueDirectionIncoming = 10041000,
			/// outgoing 
			eValueDirectionOutgoing = 10041001,
			/// up 
			eValueStatusUp = 10061002,
			/// down 
			eValueStatusDown = 10061003,
			/// half 
			eValueStatusFull = 10061004,
			/// 10 Mb 
			eValueSpeed10Mb = 10071005,
			/// 100 Mb 
			eValueSpeed100Mb = 10071006,
			/// 1 Gb 
			eValueSpeed1Gb = 10071007,
			/// unknown 
			eValueSpeedUnknown = 10071008,
			/// wrong config 
			eValueSpeedWrongConfig = 10071011,
			/// unknown 
			eValueModeUnknown = 10081008,
			/// full duplex 
			eValueModeFullDuplex = 10081009,
			/// half duplex 
			eValueModeHalfDuplex = 10081010,
			/// wrong config 
			eValueModeWrongConfig = 10081011,
			/// DB2 
			eValueDbsAliasDB2 = 10121055,
			/// not present 
			eValueDbsAliasNotPresent = 10121059,
			/// not in standby 
			eValueDbsAliasNotStandby = 10121060,
			/// full duplex 
			eValueModeInConfigFullDuplex = 10151009,
			/// half duplex 
			eValueModeInConfigHalfDuplex = 10151010,
			/// wrong config 
			eValueModeInConfigWrongConfig = 10151011,
			/// 10 Mb 
			eValueSpeedInConfig10Mb = 10201005,
			/// 100 Mb 
			eValueSpeedInConfig100Mb = 10201006,
			/// 1 Gb 
			eValueSpeedInConfig1Gb = 10201007,
			/// wrong config 
			eValueSpeedInConfigWrongConfig = 10201011,
			/// up 
			eValuePhysicalPortStatusUp = 10211002,
			/// down 
			eValuePhysicalPortStatusDown = 10211003,
			/// up 
			eValuePortStatusOnTrafficUp = 10221002,
			/// down 
			eValuePortStatusOnTrafficDown = 10221003,
			/// storedata 
			eValueDbsActionStoreData = 10231012,
			/// onoutboundcalladded 
			eValueDbsActionCheckItOut = 10231013,
			/// oninboundcalladded 
			eValueDbsActionCheckItIn = 10231014,
			/// readhvgip 
			eValueDbsActionReadHvg_ip = 10231015,
			/// readportdesc 
			eValueDbsActionReadPortdesc = 10231016,
			/// OnStatisticsThresholdsNotFound 
			eValueDbsActionCheckItStatistics = 10231017,
			/// ClearfromSetup 
			eValueDbsActionClearFromSetup = 10231080,
			/// GuardDatabase 
			eValueDbsActionGuardDatabase = 10231081,
			/// History Update failed 
			eValueDbsActionHistoryUpdateFailed = 10231082,
			/// odnlookup 
			eValueDbsActionOdnLookup = 10231083,
			/// history update failed 
			eValueDbsActionReadLastpacketFailed = 10231084,
			/// read tresholds 
			eValueDbsActionReadingTresholds = 10231085,
			/// information 
			eValueDescriptionInfo = 10431087,
			/// DbsEng 
			eValueProcessDescriptorDbsEng = 10471030,
			/// IND 
			eValueProcessDescriptorIND = 10471031,
			/// INSP 
			eValueProcessDescriptorINSP = 10471032,
			/// ISUP 
			eValueProcessDescriptorISUP = 10471033,
			/// Launcher 
			eValueProcessDescriptorLauncher = 10471034,
			/// TspRoute 
			eValueProcessDescriptorTspRoute = 10471035,
			/// Engine 
			eValueProcessDescriptorEngine = 10471036,
			/// BlsMod 
			eValueProcessDescriptorBlsMod = 10471037,
			/// CisMod 
			eValueProcessDescriptorCisMod = 10471038,
			/// CmsMod 
			eValueProcessDescriptorCmsMod = 10471039,
			/// GlosMod 
			eValueProcessDescriptorGlosMod = 10471040,
			/// MbsMod 
			eValueProcessDescriptorMbsMod = 10471041,
			/// OcisMod 
			eValueProcessDescriptorOcisMod = 10471042,
			/// OqsMod 
			eValueProcessDescriptorOqsMod = 10471043,
			/// RdcModCis 
			eValueProcessDescriptorRdcModCis = 10471044,
			/// RdcModCms 
			eValueProcessDescriptorRdcModCms = 10471045,
			/// RdcModGlos 
			eValueProcessDescriptorRdcModGlos = 10471046,
			/// LSR 
			eValueProcessDescriptorLsr = 10471056,
			/// Cashier 
			eValueProcessDescriptorCashier = 10471104,
			/// MTP3 
			eValueProcessDescriptorMTP3 = 10472003,
			/// VoipGateway 
			eValueProcessDescriptorVoipGateway = 10472004,
			/// VoipNodeProxy 
			eValueProcessDescriptorVoipNodeProxy = 10472005,
			/// ResourceControllerNG 
			eValueProcessDescriptorResourceControllerNG = 10472006,
			/// ServiceProcessorNG 
			eValueProcessDescriptorServiceProcessorNG = 10472007,
			/// QueryServer 
			eValueProcessDescriptorQueryServer = 10472008,
			/// ConnectionServer 
			eValueProcessDescriptorConnectionServer = 10472009,
			/// pControl 
			eValueProcessDescriptorpControl = 10472010,
			/// zMS 
			eValueProcessDescriptorZms = 10472011,
			/// StatLoader 
			eValueProcessDescriptorStatLoader = 10472012,
			/// StatMultiplex 
			eValueProcessDescriptorStatMultiplex = 10472013,
			/// Sr 
			eValueProcessDescriptorSr = 10472014,
			/// AtmPoller 
			eValueProcessDescriptorAtmPoller = 10472015,
			/// TwoVisionAgent 
			eValueProcessDescriptorTwoVisionAgent = 10472016,
			/// zMRDB 
			eValueProcessDescriptorzMRDB = 10472017,
			/// FileDistributer 
			eValueProcessDescriptorFileDistributer = 10472018,
			/// Guard 
			eValueProcessDescriptorGuard = 10472019,
			/// SDHControl 
			eValueProcessDescriptorSDHControl = 10472020,
			/// VoipProxy 
			eValueProcessDescriptorVoipProxy = 10472021,
			/// MessageQueueServer 
			eValueProcessDescriptorMessageQueueServer = 10472022,
			/// TapServer 
			eValueProcessDescriptorTapServer = 10472023,
			/// StatGuard 
			eValueProcessDescriptorStatGuard = 10472024,
			/// RdcTap 
			eValueProcessDescriptorRDCTAP = 10472025,
			/// Fcr2Ccr 
			eValueProcessDescriptorFcr2Ccr = 10472026,
			/// TapManager 
			eValueProcessDescriptorTapManager = 10472027,
			/// GsmProxy 
			eValueProcessDescriptorGsmProxy = 10472028,
			/// InstantBot 
			eValueProcessDescriptorInstantBot = 10472029,
			/// APC 
			eValueProcessDescriptorAPC = 10472030,
			/// StunServer 
			eValueProcessDescriptorStunServer = 10472031,
			/// RdIS 
			eValueProcessDescriptorRdIS = 10472032,
			/// PayPalBackOffice 
			eValueProcessDescriptorPayPalBackOffice = 10472033,
			/// GlobalCollectServer 
			eValueProcessDescriptorGlobalCollectServer = 10472034,
			/// clustermanager 
			eValueProcessDescriptorClusterManager = 10472035,
			/// cs_query_server 
			eValueProcessDescriptorCSQueryServer = 10472036,
			/// junxion 
			eValueProcessDescriptorJunXion = 10472037,
			/// gc interface 
			eValueProcessDescriptorGCInterface = 10472038,
			/// cashier interface test 
			eValueProcessDescriptorCashierInterfaceTest = 10472039,
			/// bulk sms server 
			eValueProcessDescriptorBulkSMSServer = 10472040,
			/// e1 control 
			eValueProcessDescriptorE1Control = 10472041,
			/// retrytransmodule 
			eValueProcessDescriptorRetryTransModule = 10472042,
			/// MoneyBookersProc 
			eValueProcessDescriptorMoneyBookersProc = 10472043,
			/// bibiproc 
			eValueProcessDescriptorBibitProc = 10472044,
			/// vpvserver 
			eValueProcessDescriptorVPVServer = 10472045,
			/// o 
			eValueProcessDescriptorOchestrator = 10472046,
			/// servtime 
			eValueProcessDescriptorServTime = 10472047,
			/// vsnsync 
			eValueProcessDescriptorCynotorSync = 10472048,
			/// cyclecontrol 
			eValueProcessDescriptorCycleControl = 10472049,
			/// cardExpired 
			eValueProcessDescriptorCardExpired = 10472050,
			/// checkdbstables 
			eValueProcessDescriptorCheckDbsTables = 10472051,
			/// db2portalserver 
			eValueProcessDescriptorDB2PortalServer = 10472052,
			/// rdcsms 
			eValueProcessDescriptorRdcSms = 10472053,
			/// cynotor_db2 
			eValueProcessDescriptorCYNOTOR_DB2 = 10472054,
			/// coinserver 
			eValueProcessDescriptorCoinServer = 10472055,
			/// clustering 
			eValueProcessDescriptorClustering = 10472056,
			/// frdserverproxy 
			eValueProcessDescriptorFRDServerProxy = 10472057,
			/// velocityserver 
			eValueProcessDescriptorVelocityServer = 10472058,
			/// instantbot_rdc 
			eValueProcessDescriptorInstantBot_RDC = 10472059,
			/// userserver 
			eValueProcessDescriptorUserServer = 10472060,
			/// ruleserver 
			eValueProcessDescriptorRuleServer = 10472061,
			/// altheonpoller 
			eValueProcessDescriptorAltheonPoller = 10472062,
			/// smtpguard 
			eValueProcessDescriptorSmtpGuard = 10472063,
			/// bandwidthpoller 
			eValueProcessDescriptorBandwidthPoller = 10472064,
			/// snmptp 
			eValueProcessDescriptorSnmpTp = 10472065,
			/// smssender 
			eValueProcessDescriptorSMSSender = 10472066,
			/// driver_vsnsdh 
			eValueProcessDescriptorHardware_DriverCynotorSdh = 10472067,
			/// driver_vsnzlvoip 
			eValueProcessDescriptorHardware_DriverCynotorZlVoip = 10472068,
			/// driver_vsnmsvoip 
			eValueProcessDescriptorHardware_DriverCynotorMsVoip = 10472069,
			/// eventlog 
			eValueProcessDescriptorEventLog = 10472070,
			/// mos_processor 
			eValueProcessDescriptorMosProcessor = 10472071,
			/// mos_front_end 
			eValueProcessDescriptorMosFrontEnd = 10472072,
			/// mos_node_lib 
			eValueProcessDescriptorMosNodeLib = 10472073,
			/// crash_fcr_dump 
			eValueProcessDescriptorCrashFcrDump = 10472074,
			/// RADSDH 
			eValueProcessDescriptorRADSDH = 10472075,
			/// UserServerEmulator 
			eValueProcessDescriptorUserServerEmulator = 10472076,
			/// RDCWAN 
			eValueProcessDescriptorRDCWAN = 10472077,
			/// RDCWAN 
			eValueProcessDescriptorRDCUSI = 10472078,
			/// PingGuard 
			eValueProcessDescriptorPingGuard = 10472079,
			/// PayPalServer 
			eValueProcessDescriptorPayPalServer = 10472080,
			/// MPF 
			eValueProcessDescriptorMPF = 10472081,
			/// PDA NG 
			eValueProcessDescriptorPDA = 10472082,
			/// NgModConfig 
			eValueProcessDescriptorNgModConfig = 10472182,
			/// ORF 
			eValueProcessDescriptorOrfMod = 10472209,
			/// ORT 
			eValueProcessDescriptorOrtMod = 10472210,
			/// no 
			eValueAlarmIndicationSignalNo = 10501018,
			/// yes 
			eValueAlarmIndicationSignalYes = 10501019,
			/// named pipe 
			eValueConnectionTypeNamedPipe = 10531020,
			/// shared memory 
			eValueConnectionTypeSharedMemory = 10531021,
			/// tcpip 
			eValueConnectionTypeTCP_IP = 10531022,
			/// server 
			eValueConnectionTypeServer = 10531079,
			/// client 
			eValueConnectionTypeClient = 10532121,
			/// false 
			eValueLastConnectionfalse = 10591047,
			/// true 
			eValueLastConnectiontrue = 10591048,
			/// ATM 
			eValuePortTypeATM = 10631023,
			/// GSM 
			eValuePortTypeGSM = 10631024,
			/// ISDNAculab 
			eValuePortTypeISDNAculab = 10631025,
			/// ISDNVSN 
			eValuePortTypeISDNVSN = 10631026,
			/// SS7 
			eValuePortTypeSS7 = 10631027,
			/// SS7NoCo 
			eValuePortTypeSS7NoCo = 10631028,
			/// VOIP 
			eValuePortTypeVOIP = 10631029,
			/// Uni 
			eValuePortTypeUni = 10631057,
			/// Wan 
			eValuePortTypeWan = 10631058,
			/// ziplink 
			eValuePortTypeZlVoip = 10632089,
			/// medsona 
			eValuePortTypeMsVoip = 10632090,
			/// ethernet 
			eValuePortTypeEthernet = 10632091,
			/// DbsEng 
			eValueAProcessDbsEng = 10641030,
			/// IND 
			eValueAProcessIND = 10641031,
			/// INSP 
			eValueAProcessINSP = 10641032,
			/// ISUP 
			eValueAProcessISUP = 10641033,
			/// Launcher 
			eValueAProcessLauncher = 10641034,
			/// TspRoute 
			eValueAProcessTspRoute = 10641035,
			/// Engine 
			eValueAProcessEngine = 10641036,
			/// RDC 
			eValueAProcessRDC = 10642187,
			/// ItemOperator 
			eValueAProcessItemOperator = 10642188,
			/// no 
			eValueRemoteAlarmIndicationNo = 10661018,
			/// yes 
			eValueRemoteAlarmIndicationYes = 10661019,
			/// no 
			eValueSignalNo = 10691018,
			/// yes 
			eValueSignalYes = 10691019,
			/// no 
			eValueSynchronisationNo = 10731018,
			/// yes 
			eValueSynchronisationYes = 10731019,
			/// MOS 
			eValueVOIPConnectionTypeMOS = 10761101,
			/// Normal/Olo 
			eValueVOIPConnectionTypeNormal = 10761102,
			/// Tap 
			eValueVOIPConnectionTypeTAP = 10761103,
			/// QuerySelectCheckThread 
			eValueQuerySelectCheckThread = 10832124,
			/// QueryDeleteRemoveThread 
			eValueQueryDeleteRemoveThread = 10832125,
			/// QueryDeleteOldRecords 
			eValueQueryDeleteOldRecords = 10832126,
			/// QueryInsertStorageThread 
			eValueQueryInsertStorageThread = 10832127,
			/// QuerySelectStorageThread 
			eValueQuerySelectStorageThread = 10832128,
			/// QueryCheckPayPerCall 
			eValueQueryCheckPayPerCall = 10832129,
			/// engine 
			eValueQueueTypeEngine = 10861036,
			/// db2 
			eValueQueueTypeDB2 = 10861055,
			/// cashier 
			eValueQueueTypeCashier = 10861104,
			/// frd 
			eValueQueueTypeFrd = 10861105,
			/// io 
			eValueQueueTypeIO = 10861106,
			/// misq 
			eValueQueueTypeMisq = 10861107,
			/// service 
			eValueQueueTypeService = 10861108,
			/// serviceprocessor 
			eValueQueueTypeServiceProcessor = 10861109,
			/// wait 
			eValueQueueTypeWait = 10861110,
			/// resourcecontroller 
			eValueQueueTypeResourceController = 10862160,
			/// MaximumRxThresholdReached 
			eValueErrorDescriptionMaximumRxThresholdReached = 11062149,
			/// MinimumRxThresholdReached 
			eValueErrorDescriptionMinimumRxThresholdReached = 11062150,
			/// MaximumTxThresholdReached 
			eValueErrorDescriptionMaximumTxThresholdReached = 11062151,
			/// MinimumTxThresholdReached 
			eValueErrorDescriptionMinimumTxThresholdReached = 11062152,
			/// TotalRxThresholdReached 
			eValueErrorDescriptionTotalRxThresholdReached = 11062153,
			/// TotalTxThresholdReached 
			eValueErrorDescriptionTotalTxThresholdReached = 11062154,
			/// active 
			eValueMemoryUsageActive = 11122136,
			/// standby 
			eValueMemoryUsageStandby = 11122137,
			/// critical 
			eValuePrioCritical = 11131049,
			/// major 
			eValuePrioMajor = 11131050,
			/// minor 
			eValuePrioMinor = 11131051,
			/// dead 
			eValuePrioDead = 11131086,
			/// information 
			eValuePrioInfo = 11131087,
			/// available 
			eValueAvailabilityRouteAvailable = 11171052,
			/// restricted 
			eValueAvailabilityRouteRestricted = 11171053,
			/// unavailable 
			eValueAvailabilityRouteUnavailable = 11171054,
			/// DB2 
			eValueTypeDB2 = 11401055,
			/// STM1 
			eValueTypeStm1 = 11402085,
			/// E3 
			eValueTypeE3 = 11402086,
			/// E3/E1 
			eValueTypeE3E1 = 11402087,
			/// E1Signalling 
			eValueTypeE1Signalling = 11402088,
			/// sip 
			eValueTypeSip = 11402094,
			/// h323 
			eValueTypeH323 = 11402095,
			/// snmpengine 
			eValueTypeSnmpEngine = 11402107,
			/// dbsstore 
			eValueTypeDbsStore = 11402108,
			/// trapprocessing 
			eValueTypeTrapProcessing = 11402109,
			/// runcommand 
			eValueTypeRunCommand = 11402110,
			/// mail 
			eValueTypeMailThread = 11402111,
			/// dbsupdate 
			eValueTypeDbsUpdate = 11402112,
			/// eventengine 
			eValueTypeEventEngine = 11402113,
			/// Master 
			eValueTypeMaster = 11402130,
			/// Slave 
			eValueTypeSlave = 11402131,
			/// Recycler 
			eValueTypeRecycler = 11402132,
			/// not present 
			eValueCpuInfoNotPresent = 11431059,
			/// not in standby 
			eValueCpuInfoNotStandby = 11431060,
			/// AdminDown 
			eValuePortErrorInfoAdminDown = 11491061,
			/// AllCallsFail 
			eValuePortErrorInfoAllCallsFail = 11491062,
			/// DeltaDroppedCBRCells 
			eValuePortErrorInfoDeltaDroppedCBRCells = 11491063,
			/// DeltaSignalRestart(s) 
			eValuePortErrorInfoDeltaSignalRestart_s_ = 11491064,
			/// NoCarrierPresent 
			eValuePortErrorInfoNoCarrierPresent = 11491065,
			/// SignalingDown 
			eValuePortErrorInfoSignalingDown = 11491066,
			/// filenotfound 
			eValueReasonFileNotFound = 11502114,
			/// filestillthere 
			eValueReasonFileStillThere = 11502115,
			/// no dbs name specified in environment or on command line 
			eValueReasonNoDbsName = 11502144,
			/// no user name specified in environment or on command line 
			eValueReasonNoUserName = 11502145,
			/// no password specified in environment or on command line 
			eValueReasonNoPassword = 11502146,
			/// Ini file not found 
			eValueReasonIniFileNotFound = 11502147,
			/// Wrong portnumber for db2 server 
			eValueReasonWrongPortnumber = 11502148,
			/// unknown 
			eValueErrorStateUnknown = 11561008,
			/// close 
			eValueErrorStateClose = 11561067,
			/// copy 
			eValueErrorStateCopy = 11561068,
			/// delete 
			eValueErrorStateDelete = 11561069,
			/// move 
			eValueErrorStateMove = 11561070,
			/// open 
			eValueErrorStateOpen = 11561071,
			/// read 
			eValueErrorStateRead = 11561072,
			/// start 
			eValueErrorStateStart = 11561073,
			/// stop 
			eValueErrorStateStop = 11561074,
			/// validate 
			eValueErrorStateValidate = 11561075,
			/// write 
			eValueErrorStateWrite = 11561076,
			/// unknown 
			eValueItemTypeUnknown = 11581008,
			/// filelocation 
			eValueItemTypeFilelocation = 11581077,
			/// segment 
			eValueItemTypeSegment = 11581078,
			/// server 
			eValueItemTypeServer = 11581079,
			/// false 
			eValueIgnoreRelease34false = 11761047,
			/// true 
			eValueIgnoreRelease34true = 11761048,
			/// DeadNode 
			eValueTypeDeadNode = 12221088,
			/// DeadNode_OPC_DPC 
			eValueTypeDeadNode_Opc_Dpc = 12221089,
			/// StatisticsConnectedCallsInb 
			eValueTypeStatisticsConnectedCallsInb = 12231090,
			/// StatisticsConnectedCallsOutb 
			eValueTypeStatisticsConnectedCallsOutb = 12231091,
			/// StatisticsFailedCallsInb 
			eValueTypeStatisticsFailedCallsInb = 12231092,
			/// StatisticsFailedCallsOutb 
			eValueTypeStatisticsFailedCallsOutb = 12231093,
			/// StatisticsGGDInb 
			eValueTypeStatisticsGGDInb = 12231094,
			/// StatisticsGGDOutb 
			eValueTypeStatisticsGGDOutb = 12231095,
			/// StatisticsNocallsInb 
			eValueTypeStatisticsNocallsInb = 12231096,
			/// StatisticsNocallsOutb 
			eValueTypeStatisticsNocallsOutb = 12231097,
			/// StatisticsRefusedCallsInb 
			eValueTypeStatisticsRefusedCallsInb = 12231098,
			/// StatisticsRefusedCallsOutb 
			eValueTypeStatisticsRefusedCallsOutb = 12231099,
			/// StatisticsThresholdsNotFound 
			eValueTypeStatisticsThresholdsNotFound = 12231100,
			/// Server_1 
			eValueConcerningServerServer1 = 12412001,
			/// Server_2 
			eValueConcerningServerServer2 = 12412002,
			/// no 
			eValueOutOfFrameNo = 12721018,
			/// yes 
			eValueOutOfFrameYes = 12721019,
			/// no 
			eValueLossOfSignalNo = 12731018,
			/// yes 
			eValueLossOfSignalYes = 12731019,
			/// no 
			eValueLossOfMultiFrameNo = 12741018,
			/// yes 
			eValueLossOfMultiFrameYes = 12741019,
			/// no 
			eValueMsRemoteDeflectIdentificationNo = 12781018,
			/// yes 
			eValueMsRemoteDeflectIdentificationYes = 12781019,
			/// no 
			eValueAuLossOfPointerNo = 12791018,
			/// yes 
			eValueAuLossOfPointerYes = 12791019,
			/// no 
			eValueHpUnequippedNo = 12801018,
			/// yes 
			eValueHpUnequippedYes = 12801019,
			/// no 
			eValueHpRemoteDeflectIdentificationNo = 12811018,
			/// yes 
			eValueHpRemoteDeflectIdentificationYes = 12811019,
			/// no 
			eValueMsAlarmIndicationSignalNo = 12841018,
			/// yes 
			eValueMsAlarmIndicationSignalYes = 12841019,
			/// no 
			eValueAuAlarmIndicationSignalNo = 12851018,
			/// yes 
			eValueAuAlarmIndicationSignalYes = 12851019,
			/// Internet 
			eValueNetworkSideInternet = 12922092,
			/// Intranet 
			eValueNetworkSideIntranet = 12922093,
			/// incoming 
			eValueUserServerInstanceIncoming = 13001000,
			/// outgoing 
			eValueUserServerInstanceOutgoing = 13001001,
			/// UserData 
			eValueMessageQueueTypeUserData = 13082096,
			/// RegistrationData 
			eValueMessageQueueTypeRegistrationData = 13082097,
			/// ContactData 
			eValueMessageQueueTypeContactData = 13082098,
			/// VersionStats 
			eValueMessageQueueTypeVersionStats = 13082099,
			/// UserServerStats 
			eValueMessageQueueTypeUserServerStats = 13082100,
			/// ClientStats 
			eValueMessageQueueTypeClientStats = 13082101,
			/// CallStats 
			eValueMessageQueueTypeCallStats = 13082102,
			/// PhoneNrData 
			eValueMessageQueueTypePhoneNrData = 13082103,
			/// BandwidthStats 
			eValueMessageQueueTypeBandwidthStats = 13082104,
			/// WordData 
			eValueMessageQueueTypeWordData = 13082105,
			/// SmsSmsdr 
			eValueMessageQueueTypeSmsSmsdr = 13082140,
			/// SmsdrStack 
			eValueMessageQueueTypeSmsdrStack = 13082141,
			/// CumSms 
			eValueMessageQueueTypeCumSms = 13082142,
			/// Commitment 
			eValueMessageQueueTypeCommitment = 13082143,
			/// SmsVerifyStatistics 
			eValueMessageQueueTypeSmsVerifyStatistics = 13082155,
			/// GmsData 
			eValueMessageQueueTypeGmsData = 13082161,
			/// IpMacData 
			eValueMessageQueueTypeIpMacData = 13082162,
			/// IpCumData 
			eValueMessageQueueTypeIpCumData = 13082163,
			/// PhoneVerifyStatistics 
			eValueMessageQueueTypePhoneVerifyStatistics = 13082170,
			/// EmailVerified 
			eValueMessageQueueTypeEmailVerified = 13082171,
			/// LastLoginData 
			eValueMessageQueueTypeLastLoginData = 13082173,
			/// FlowEvents 
			eValueMessageQueueTypeFlowEvents = 13082174,
			/// PasswordData 
			eValueMessageQueueTypePasswordData = 13082180,
			/// EmailAddressData 
			eValueMessageQueueTypeEmailAddressData = 13082181,
			/// PhoneByNarratorStatistics 
			eValueMessageQueueTypePhoneByNarratorStatistics = 13082191,
			/// RuleStatistics 
			eValueMessageQueueTypeRuleStatistics = 13082193,
			/// AccountStatusData 
			eValueMessageQueueTypeAccountStatusData = 13082199,
			/// VerifyNotifications 
			eValueMessageQueueTypeVerifyNotifications = 13082200,
			/// valid 
			eValueInputValid = 13252116,
			/// invalid 
			eValueInputInvalid = 13252117,
			/// valid 
			eValueOutputValid = 13262116,
			/// invalid 
			eValueOutputInvalid = 13262117,
			/// Slow 
			eValuePingTimeSlow = 13322118,
			/// TimeOut 
			eValuePingTimeTimeOut = 13322119,
			/// Unknown 
			eValueAppTypeUnknown = 13331008,
			/// Server 
			eValueAppTypeServer = 13331079,
			/// Node 
			eValueAppTypeNode = 13331088,
			/// DataController 
			eValueAppTypeDataController = 13332120,
			/// Client 
			eValueAppTypeClient = 13332121,
			/// Library 
			eValueAppTypeLibrary = 13332122,
			/// Get notifcation 
			eValueExceptionGetNotification = 13512194,
			/// Claim notifcation 
			eValueExceptionClaimNotification = 13512195,
			/// Delete notifcation 
			eValueExceptionDeleteNotification = 13512196,
			/// Subscription event 
			eValueExceptionSubscriptionEvent = 13512198,
			/// Get topup event 
			eValueExceptionGetTopUpEvent = 13512201,
			/// Claim payment 
			eValueExceptionClaimTopUpEvent = 13512202,
			/// Unclaim payment 
			eValueExceptionUnClaimTopUpEvent = 13512203,
			/// process new topup 
			eValueExceptionTopupEvent = 13512204,
			/// process topup 
			eValueExceptionProcessTopupEvent = 13512205,
			/// copy 
			eValueActionCopy = 13691068,
			/// delete 
			eValueActionDelete = 13691069,
			/// move 
			eValueActionMove = 13691070,
			/// changed 
			eValueActionChange = 13692133,
			/// created 
			eValueActionCreate = 13692134,
			/// renamed 
			eValueActionRename = 13692135,
			/// active 
			eValueStateInfoActive = 13792136,
			/// standby 
			eValueStateInfoStandby = 13792137,
			/// gci2_FailoverQueue 
			eValueItemInvolvedgci2_failoverqueue = 14072138,
			/// FormatName:DIRECT=TCP:10146654 
			eValueItemInvolvedFormatName_DIRECT_TCP_10146654 = 14072139,
			/// Encoding 
			eValueCodingTypeEncoding = 14252156,
			/// Decoding 
			eValueCodingTypeDecoding = 14252157,
			/// Geo-nmbr 
			eValueTableGeoNumbers = 14262158,
			/// Mobile-Transfer 
			eValueTableMobileForward = 14262159,
			/// QryExecFailed 
			eValueDatasourceQryExecFailed = 14292165,
			/// NoConnectionAvailable 
			eValueDatasourceNoConnectionAvailable = 14292166,
			/// QryOpenFailed 
			eValueDatasourceQryOpenFailed = 14292167,
			/// no 
			eValueLossOfFrameNo = 14321018,
			/// yes 
			eValueLossOfFrameYes = 14321019,
			/// DuplicateId 
			eValueResultDuplicateQueryId = 14402185,
			/// UnknownQueryType 
			eValueResultUnknownQueryType = 14402186,
			/// QryExecFailed 
			eValueDataActionQryExecFailed = 14732165,
			/// NoConnectionAvailable 
			eValueDataActionNoConnectionAvailable = 14732166,
			/// QryOpenFailed 
			eValueDataActionQryOpenFailed = 14732167,
			/// SmsModule 
			eValueVerificationModuleTypeSmsModule = 14742164,
			/// PhoneModule 
			eValueVerificationModuleTypePhoneModule = 14742168,
			/// EmailModule 
			eValueVerificationModuleTypeEmailModule = 14742169,
			/// PhoneByNarratorModule 
			eValueVerificationModuleTypePhoneByNarratorModule = 14742192,
			/// FlowEvents 
			eValueMessageQueueNameFlowEvents = 14892174,
			/// FlowEvents 
			eValueAlarmNameFlowEvents = 14962174,
			/// TotalQueueSizeTooLarge 
			eValueQueueAlarmTypeTotalQueueSizeTooLarge = 15062175,
			/// QueueSizeTooLarge 
			eValueQueueAlarmTypeQueueSizeTooLarge = 15062176,
			/// LocalQueueNotServiced 
			eValueQueueAlarmTypeLocalQueueNotServiced = 15062177,
			/// QueueContinuesGrowing 
			eValueQueueAlarmTypeQueueContinuesGrowing = 15062178,
			/// RemoteQueueNotAccesable 
			eValueQueueAlarmTypeRemoteQueueNotAccesable = 15062179,
			/// TransactionalDeadletterQueueNotEmpty 
			eValueQueueAlarmTypeTransactionalDeadletterQueueNotEmpty = 15062206,
			/// false 
			eValueIsWCFServerfalse = 15301047,
			/// true 
			eValueIsWCFServertrue = 15301048,
			/// VICOutboundCarrierCall 
			eValueTransactionTypeVicOutboundCarrierCall = 15312183,
			/// Unknown 
			eValueParentTypeUnknown = 15321008,
			/// ResourceController 
			eValueParentTypeResourceController = 15322160,
			/// SPC 
			eValueParentTypeSPC = 15322184,
			/// Inform contact 
			eValueActionRequiredInform_contactLanrelor = 15422189,
			/// Investigate problem and fix it 
			eValueActionRequiredInvestigateProblemAndFixIt = 15422190,
			/// IpEngine display for Main 
			eValueIpEngineControlLink_Main = 15972207,
			/// IpEngine display for Wan 
			eValueIpEngineControlLink_Wan = 15972208,
		}
	}
}
