/*
 * Turns a value of the nested EValue enum into a fixed display text, using one switch with a case
 * for each listed member. Most texts are a group label followed directly by a value label, often
 * with no space between them. Any value without its own case, such as an integer cast to the enum,
 * gets "Unknown value " followed by its integer. The method keeps no state and reads no instance
 * field, so the result depends only on the argument and calls can come in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cynotor.Ng.Fcr
{
	/// <summary>
	/// This class contains conversion from enum to numeric or string
	/// and vv.
	/// </summary>
	public partial class StatusInterfaceData
	{
        /// <summary>
        /// Gets the display text for eValue by matching it against the case labels below; the first
        /// match sets the local, break leaves the switch, and the local is returned. This overload
        /// takes a parameter, so it sits beside object.ToString() and does not replace it; calling
        /// ToString() with no argument still reaches the inherited method. Each branch assigns
        /// either a non-null literal or a concatenation, so the result is never null. No instance
        /// field is read, so any StatusInterfaceData instance gives the same answer for the same
        /// value.
        /// </summary>
        public string ToString(StatusInterfaceData.EValue eValue)
        {
            // The local is declared without a value; the compiler accepts the return below only
            // because every case, default included, assigns it before break. A new case that
            // leaves out the assignment fails to compile with an unassigned-variable error and
            // does not return null.
            string sStringRepresentation;
            // Matching is on the enum's underlying constant values. Case labels must be distinct
            // constants, so two members with the same underlying number could not both have their
            // own case here. Such a pair would fail to compile and would not have one text
            // silently win.
            switch (eValue)
            {
                // The direction-specifier texts are the group label "Specifier" joined to the
                // value label with no space, so the outgoing member gives one unbroken word,
                // "SpecifierOutgoing". The incoming specifier text keeps the same spelling as its
                // member name.
                case EValue.eValueSpecifierOutgoing:
                    sStringRepresentation = "SpecifierOutgoing";
                    break;
                case EValue.eValueSpecifierIncomming:
                    sStringRepresentation = "SpecifierIncomming";
                    break;
                // The direction pair uses the label "Direction" and is separate from the specifier
                // pair above. A caller that wants "Incoming" passes eValueDirectionIncoming or
                // eValueSpecifierIncomming and gets a different prefix back for each.
                case EValue.eValueDirectionIncoming:
                    sStringRepresentation = "DirectionIncoming";
                    break;
                case EValue.eValueDirectionOutgoing:
                    sStringRepresentation = "DirectionOutgoing";
                    break;
                // The status group has three members, so the texts are not a simple up/down pair;
                // eValueStatusFull gives "StatusFull". These are not the same as the physical-port
                // and traffic status texts further down, which carry longer prefixes.
                case EValue.eValueStatusUp:
                    sStringRepresentation = "StatusUp";
                    break;
                case EValue.eValueStatusDown:
                    sStringRepresentation = "StatusDown";
                    break;
                case EValue.eValueStatusFull:
                    sStringRepresentation = "StatusFull";
                    break;
                // Speed texts put the unit straight after the label, so eValueSpeed1Gb gives
                // "Speed1Gb" and not "Speed 1 Gb". Text split on spaces stays a single token for
                // the three numeric speeds and for the unknown speed.
                case EValue.eValueSpeed10Mb:
                    sStringRepresentation = "Speed10Mb";
                    break;
                case EValue.eValueSpeed100Mb:
                    sStringRepresentation = "Speed100Mb";
                    break;
                case EValue.eValueSpeed1Gb:
                    sStringRepresentation = "Speed1Gb";
                    break;
                case EValue.eValueSpeedUnknown:
                    sStringRepresentation = "SpeedUnknown";
                    break;
                // This is the first text in the speed group with an inner space, because the value
                // label "Wrong Config" keeps its own space. Split on spaces it gives two tokens,
                // "SpeedWrong" and "Config", and not the group label on its own.
                case EValue.eValueSpeedWrongConfig:
                    sStringRepresentation = "SpeedWrong Config";
                    break;
                // The duplex-mode group pairs an unknown member with full, half and
                // wrong-configuration members. As with speed, the joined label gives
                // "ModeUnknown", and the value labels that have spaces give texts such as
                // "ModeFull Duplex".
                case EValue.eValueModeUnknown:
                    sStringRepresentation = "ModeUnknown";
                    break;
                case EValue.eValueModeFullDuplex:
                    sStringRepresentation = "ModeFull Duplex";
                    break;
                case EValue.eValueModeHalfDuplex:
                    sStringRepresentation = "ModeHalf Duplex";
                    break;
                case EValue.eValueModeWrongConfig:
                    sStringRepresentation = "ModeWrong Config";
                    break;
                // The three alias texts share the prefix "Dbs Alias", which contains a space, and
                // the value label follows with no space. So eValueDbsAliasNotPresent gives "Dbs
                // AliasNot present", with the space after Dbs but none after Alias.
                case EValue.eValueDbsAliasDB2:
                    sStringRepresentation = "Dbs AliasDB2";
                    break;
                case EValue.eValueDbsAliasNotPresent:
                    sStringRepresentation = "Dbs AliasNot present";
                    break;
                case EValue.eValueDbsAliasNotStandby:
                    sStringRepresentation = "Dbs AliasNot standby";
                    break;
                // The configured-mode texts start with "Mode in Config", which is longer than the
                // live-mode label above. So the configured full-duplex value gives "Mode in
                // ConfigFull Duplex", while the live one gives "ModeFull Duplex". The two can be
                // told apart by their prefix.
                case EValue.eValueModeInConfigFullDuplex:
                    sStringRepresentation = "Mode in ConfigFull Duplex";
                    break;
                case EValue.eValueModeInConfigHalfDuplex:
                    sStringRepresentation = "Mode in ConfigHalf Duplex";
                    break;
                case EValue.eValueModeInConfigWrongConfig:
                    sStringRepresentation = "Mode in ConfigWrong Config";
                    break;
                // The configured-speed texts follow the same rule as the configured-mode texts:
                // "Speed in Config" plus the unit with no space, so eValueSpeedInConfig100Mb gives
                // "Speed in Config100Mb". This group has no member for an unknown speed, unlike
                // the live speed group.
                case EValue.eValueSpeedInConfig10Mb:
                    sStringRepresentation = "Speed in Config10Mb";
                    break;
                case EValue.eValueSpeedInConfig100Mb:
                    sStringRepresentation = "Speed in Config100Mb";
                    break;
                case EValue.eValueSpeedInConfig1Gb:
                    sStringRepresentation = "Speed in Config1Gb";
                    break;
                case EValue.eValueSpeedInConfigWrongConfig:
                    sStringRepresentation = "Speed in ConfigWrong Config";
                    break;
                // Physical-port status and traffic-based port status are two separate pairs with
                // different prefixes. eValuePhysicalPortStatusDown gives "Physical Port
                // StatusDown", and the traffic pair below gives "Port Status on TrafficDown".
                case EValue.eValuePhysicalPortStatusUp:
                    sStringRepresentation = "Physical Port StatusUp";
                    break;
                case EValue.eValuePhysicalPortStatusDown:
                    sStringRepresentation = "Physical Port StatusDown";
                    break;
                case EValue.eValuePortStatusOnTrafficUp:
                    sStringRepresentation = "Port Status on TrafficUp";
                    break;
                case EValue.eValuePortStatusOnTrafficDown:
                    sStringRepresentation = "Port Status on TrafficDown";
                    break;
                // The database-action group is the largest group so far, with eleven members
                // sharing the prefix "Dbs Action". Each value label follows with no space, so
                // eValueDbsActionReadHvg_ip gives "Dbs ActionRead hvg_ip", where the part after
                // the prefix keeps its lower-case spelling and underscore.
                case EValue.eValueDbsActionStoreData:
                    sStringRepresentation = "Dbs ActionStore Data";
                    break;
                case EValue.eValueDbsActionCheckItOut:
                    sStringRepresentation = "Dbs ActionCheckItOut";
                    break;
                case EValue.eValueDbsActionCheckItIn:
                    sStringRepresentation = "Dbs ActionCheckItIn";
                    break;
                case EValue.eValueDbsActionReadHvg_ip:
                    sStringRepresentation = "Dbs ActionRead hvg_ip";
                    break;
                case EValue.eValueDbsActionReadPortdesc:
                    sStringRepresentation = "Dbs ActionRead portdesc";
                    break;
                case EValue.eValueDbsActionCheckItStatistics:
                    sStringRepresentation = "Dbs ActionCheckItStatistics";
                    break;
                case EValue.eValueDbsActionClearFromSetup:
                    sStringRepresentation = "Dbs ActionClear from setup";
                    break;
                case EValue.eValueDbsActionGuardDatabase:
                    sStringRepresentation = "Dbs ActionGuard database";
                    break;
                // This text and the lastpacket one two cases down are the only "Dbs Action" texts
                // that end in a failure word. It is written "Failed" here and "failed" in the
                // lastpacket text, so a case-sensitive search for one spelling will not match
                // both.
                case EValue.eValueDbsActionHistoryUpdateFailed:
                    sStringRepresentation = "Dbs ActionHistory Update Failed";
                    break;
                case EValue.eValueDbsActionOdnLookup:
                    sStringRepresentation = "Dbs ActionOdn Lookup";
                    break;
                case EValue.eValueDbsActionReadLastpacketFailed:
                    sStringRepresentation = "Dbs ActionRead lastpacket failed";
                    break;
                case EValue.eValueDbsActionReadingTresholds:
                    sStringRepresentation = "Dbs ActionReading tresholds";
                    break;
                // This is a single member with no sibling, the group label "Description" directly
                // followed by "Info". It gives "DescriptionInfo" and has no space in it.
                case EValue.eValueDescriptionInfo:
                    sStringRepresentation = "DescriptionInfo";
                    break;
                // The process-descriptor group runs from here to the last OrtMod case. Every text
                // in it starts with "Process descriptor" and the name follows with no space, so
                // eValueProcessDescriptorDbsEng gives "Process descriptorDbsEng". Removing the
                // prefix "Process descriptor", which is 18 characters long, leaves the process
                // name.
                case EValue.eValueProcessDescriptorDbsEng:
                    sStringRepresentation = "Process descriptorDbsEng";
                    break;
                // The name part keeps its capitals as written, so the IND, INSP and ISUP members
                // give "Process descriptorIND", "Process descriptorINSP" and "Process
                // descriptorISUP". No case change is applied anywhere in the method.
                case EValue.eValueProcessDescriptorIND:
                    sStringRepresentation = "Process descriptorIND";
                    break;
                case EValue.eValueProcessDescriptorINSP:
                    sStringRepresentation = "Process descriptorINSP";
                    break;
                case EValue.eValueProcessDescriptorISUP:
                    sStringRepresentation = "Process descriptorISUP";
                    break;
                case EValue.eValueProcessDescriptorLauncher:
                    sStringRepresentation = "Process descriptorLauncher";
                    break;
                case EValue.eValueProcessDescriptorTspRoute:
                    sStringRepresentation = "Process descriptorTspRoute";
                    break;
                case EValue.eValueProcessDescriptorEngine:
                    sStringRepresentation = "Process descriptorEngine";
                    break;
                case EValue.eValueProcessDescriptorBlsMod:
                    sStringRepresentation = "Process descriptorBlsMod";
                    break;
                case EValue.eValueProcessDescriptorCisMod:
                    sStringRepresentation = "Process descriptorCisMod";
                    break;
                case EValue.eValueProcessDescriptorCmsMod:
                    sStringRepresentation = "Process descriptorCmsMod";
                    break;
                case EValue.eValueProcessDescriptorGlosMod:
                    sStringRepresentation = "Process descriptorGlosMod";
                    break;
                case EValue.eValueProcessDescriptorMbsMod:
                    sStringRepresentation = "Process descriptorMbsMod";
                    break;
                case EValue.eValueProcessDescriptorOcisMod:
                    sStringRepresentation = "Process descriptorOcisMod";
                    break;
                case EValue.eValueProcessDescriptorOqsMod:
                    sStringRepresentation = "Process descriptorOqsMod";
                    break;
                case EValue.eValueProcessDescriptorRdcModCis:
                    sStringRepresentation = "Process descriptorRdcModCis";
                    break;
                case EValue.eValueProcessDescriptorRdcModCms:
                    sStringRepresentation = "Process descriptorRdcModCms";
                    break;
                case EValue.eValueProcessDescriptorRdcModGlos:
                    sStringRepresentation = "Process descriptorRdcModGlos";
                    break;
                case EValue.eValueProcessDescriptorLsr:
                    sStringRepresentation = "Process descriptorLsr";
                    break;
                case EValue.eValueProcessDescriptorCashier:
                    sStringRepresentation = "Process descriptorCashier";
                    break;
                case EValue.eValueProcessDescriptorMTP3:
                    sStringRepresentation = "Process descriptorMTP3";
                    break;
                case EValue.eValueProcessDescriptorVoipGateway:
                    sStringRepresentation = "Process descriptorVoipGateway";
                    break;
                case EValue.eValueProcessDescriptorVoipNodeProxy:
                    sStringRepresentation = "Process descriptorVoipNodeProxy";
                    break;
                case EValue.eValueProcessDescriptorResourceControllerNG:
                    sStringRepresentation = "Process descriptorResourceControllerNG";
                    break;
                case EValue.eValueProcessDescriptorServiceProcessorNG:
                    sStringRepresentation = "Process descriptorServiceProcessorNG";
                    break;
                case EValue.eValueProcessDescriptorQueryServer:
                    sStringRepresentation = "Process descriptorQueryServer";
                    break;
                case EValue.eValueProcessDescriptorConnectionServer:
                    sStringRepresentation = "Process descriptorConnectionServer";
                    break;
                // The name part here begins with a lower-case letter, so the text is "Process
                // descriptorpControl". The prefix and the name run together with no capital
                // marking the join, so a reader has to know the fixed prefix length to split them.
                case EValue.eValueProcessDescriptorpControl:
                    sStringRepresentation = "Process descriptorpControl";
                    break;
                case EValue.eValueProcessDescriptorZms:
                    sStringRepresentation = "Process descriptorZms";
                    break;
                case EValue.eValueProcessDescriptorStatLoader:
                    sStringRepresentation = "Process descriptorStatLoader";
                    break;
                case EValue.eValueProcessDescriptorStatMultiplex:
                    sStringRepresentation = "Process descriptorStatMultiplex";
                    break;
                case EValue.eValueProcessDescriptorSr:
                    sStringRepresentation = "Process descriptorSr";
                    break;
                case EValue.eValueProcessDescriptorAtmPoller:
                    sStringRepresentation = "Process descriptorAtmPoller";
                    break;
                case EValue.eValueProcessDescriptorTwoVisionAgent:
                    sStringRepresentation = "Process descriptorTwoVisionAgent";
                    break;
                // As with pControl, the name starts in lower case after the prefix, giving
                // "Process descriptorzMRDB". A capital letter after "descriptor" is not a reliable
                // marker of where the name begins.
                case EValue.eValueProcessDescriptorzMRDB:
                    sStringRepresentation = "Process descriptorzMRDB";
                    break;
                case EValue.eValueProcessDescriptorFileDistributer:
                    sStringRepresentation = "Process descriptorFileDistributer";
                    break;
                case EValue.eValueProcessDescriptorGuard:
                    sStringRepresentation = "Process descriptorGuard";
                    break;
                case EValue.eValueProcessDescriptorSDHControl:
                    sStringRepresentation = "Process descriptorSDHControl";
                    break;
                case EValue.eValueProcessDescriptorVoipProxy:
                    sStringRepresentation = "Process descriptorVoipProxy";
                    break;
                case EValue.eValueProcessDescriptorMessageQueueServer:
                    sStringRepresentation = "Process descriptorMessageQueueServer";
                    break;
                case EValue.eValueProcessDescriptorTapServer:
                    sStringRepresentation = "Process descriptorTapServer";
                    break;
                case EValue.eValueProcessDescriptorStatGuard:
                    sStringRepresentation = "Process descriptorStatGuard";
                    break;
                case EValue.eValueProcessDescriptorRDCTAP:
                    sStringRepresentation = "Process descriptorRDCTAP";
                    break;
                case EValue.eValueProcessDescriptorFcr2Ccr:
                    sStringRepresentation = "Process descriptorFcr2Ccr";
                    break;
                case EValue.eValueProcessDescriptorTapManager:
                    sStringRepresentation = "Process descriptorTapManager";
                    break;
                case EValue.eValueProcessDescriptorGsmProxy:
                    sStringRepresentation = "Process descriptorGsmProxy";
                    break;
                case EValue.eValueProcessDescriptorInstantBot:
                    sStringRepresentation = "Process descriptorInstantBot";
                    break;
                case EValue.eValueProcessDescriptorAPC:
                    sStringRepresentation = "Process descriptorAPC";
                    break;
                case EValue.eValueProcessDescriptorStunServer:
                    sStringRepresentation = "Process descriptorStunServer";
                    break;
                case EValue.eValueProcessDescriptorRdIS:
                    sStringRepresentation = "Process descriptorRdIS";
                    break;
                // This text and the server text near the end of the group have a space inside the
                // name part, "BackOffice" and "Server" each coming after a space. So their texts
                // contain two spaces, while most process-descriptor texts contain one.
                case EValue.eValueProcessDescriptorPayPalBackOffice:
                    sStringRepresentation = "Process descriptorPayPal BackOffice";
                    break;
                case EValue.eValueProcessDescriptorGlobalCollectServer:
                    sStringRepresentation = "Process descriptorGlobalCollectServer";
                    break;
                case EValue.eValueProcessDescriptorClusterManager:
                    sStringRepresentation = "Process descriptorClusterManager";
                    break;
                case EValue.eValueProcessDescriptorCSQueryServer:
                    sStringRepresentation = "Process descriptorCSQueryServer";
                    break;
                case EValue.eValueProcessDescriptorJunXion:
                    sStringRepresentation = "Process descriptorJunXion";
                    break;
                case EValue.eValueProcessDescriptorGCInterface:
                    sStringRepresentation = "Process descriptorGCInterface";
                    break;
                case EValue.eValueProcessDescriptorCashierInterfaceTest:
                    sStringRepresentation = "Process descriptorCashierInterfaceTest";
                    break;
                case EValue.eValueProcessDescriptorBulkSMSServer:
                    sStringRepresentation = "Process descriptorBulkSMSServer";
                    break;
                case EValue.eValueProcessDescriptorE1Control:
                    sStringRepresentation = "Process descriptorE1Control";
                    break;
                case EValue.eValueProcessDescriptorRetryTransModule:
                    sStringRepresentation = "Process descriptorRetryTransModule";
                    break;
                case EValue.eValueProcessDescriptorMoneyBookersProc:
                    sStringRepresentation = "Process descriptorMoneyBookersProc";
                    break;
                case EValue.eValueProcessDescriptorBibitProc:
                    sStringRepresentation = "Process descriptorBibitProc";
                    break;
                case EValue.eValueProcessDescriptorVPVServer:
                    sStringRepresentation = "Process descriptorVPVServer";
                    break;
                case EValue.eValueProcessDescriptorOchestrator:
                    sStringRepresentation = "Process descriptorOchestrator";
                    break;
                case EValue.eValueProcessDescriptorServTime:
                    sStringRepresentation = "Process descriptorServTime";
                    break;
                case EValue.eValueProcessDescriptorCynotorSync:
                    sStringRepresentation = "Process descriptorCynotorSync";
                    break;
                case EValue.eValueProcessDescriptorCycleControl:
                    sStringRepresentation = "Process descriptorCycleControl";
                    break;
                case EValue.eValueProcessDescriptorCardExpired:
                    sStringRepresentation = "Process descriptorCardExpired";
                    break;
                case EValue.eValueProcessDescriptorCheckDbsTables:
                    sStringRepresentation = "Process descriptorCheckDbsTables";
                    break;
                case EValue.eValueProcessDescriptorDB2PortalServer:
                    sStringRepresentation = "Process descriptorDB2PortalServer";
                    break;
                case EValue.eValueProcessDescriptorRdcSms:
                    sStringRepresentation = "Process descriptorRdcSms";
                    break;
                // The underscore in the member name is kept in the text, so this case gives
                // "Process descriptorCYNOTOR_DB2" and the later InstantBot_RDC case gives "Process
                // descriptorInstantBot_RDC". The member-name suffix and the name part of the text
                // are identical in these two cases.
                case EValue.eValueProcessDescriptorCYNOTOR_DB2:
                    sStringRepresentation = "Process descriptorCYNOTOR_DB2";
                    break;
                case EValue.eValueProcessDescriptorCoinServer:
                    sStringRepresentation = "Process descriptorCoinServer";
                    break;
                case EValue.eValueProcessDescriptorClustering:
                    sStringRepresentation = "Process descriptorClustering";
                    break;
                case EValue.eValueProcessDescriptorFRDServerProxy:
                    sStringRepresentation = "Process descriptorFRDServerProxy";
                    break;
                case EValue.eValueProcessDescriptorVelocityServer:
                    sStringRepresentation = "Process descriptorVelocityServer";
                    break;
                case EValue.eValueProcessDescriptorInstantBot_RDC:
                    sStringRepresentation = "Process descriptorInstantBot_RDC";
                    break;
                case EValue.eValueProcessDescriptorUserServer:
                    sStringRepresentation = "Process descriptorUserServer";
                    break;
                case EValue.eValueProcessDescriptorRuleServer:
                    sStringRepresentation = "Process descriptorRuleServer";
                    break;
                case EValue.eValueProcessDescriptorAltheonPoller:
                    sStringRepresentation = "Process descriptorAltheonPoller";
                    break;
                case EValue.eValueProcessDescriptorSmtpGuard:
                    sStringRepresentation = "Process descriptorSmtpGuard";
                    break;
                case EValue.eValueProcessDescriptorBandwidthPoller:
                    sStringRepresentation = "Process descriptorBandwidthPoller";
                    break;
                case EValue.eValueProcessDescriptorSnmpTp:
                    sStringRepresentation = "Process descriptorSnmpTp";
                    break;
                case EValue.eValueProcessDescriptorSMSSender:
                    sStringRepresentation = "Process descriptorSMSSender";
                    break;
                // In the three hardware-driver cases the underscore in the member name stands for
                // " / Driver " in the text. So eValueProcessDescriptorHardware_DriverCynotorSdh
                // gives "Process descriptorHardware / Driver CynotorSdh", with spaces around the
                // slash, and the member name cannot be rebuilt from the text by a plain character
                // swap.
                case EValue.eValueProcessDescriptorHardware_DriverCynotorSdh:
                    sStringRepresentation = "Process descriptorHardware / Driver CynotorSdh";
                    break;
                case EValue.eValueProcessDescriptorHardware_DriverCynotorZlVoip:
                    sStringRepresentation = "Process descriptorHardware / Driver CynotorZlVoip";
                    break;
                case EValue.eValueProcessDescriptorHardware_DriverCynotorMsVoip:
                    sStringRepresentation = "Process descriptorHardware / Driver CynotorMsVoip";
                    break;
                case EValue.eValueProcessDescriptorEventLog:
                    sStringRepresentation = "Process descriptorEventLog";
                    break;
                case EValue.eValueProcessDescriptorMosProcessor:
                    sStringRepresentation = "Process descriptorMosProcessor";
                    break;
                case EValue.eValueProcessDescriptorMosFrontEnd:
                    sStringRepresentation = "Process descriptorMosFrontEnd";
                    break;
                case EValue.eValueProcessDescriptorMosNodeLib:
                    sStringRepresentation = "Process descriptorMosNodeLib";
                    break;
                case EValue.eValueProcessDescriptorCrashFcrDump:
                    sStringRepresentation = "Process descriptorCrashFcrDump";
                    break;
                case EValue.eValueProcessDescriptorRADSDH:
                    sStringRepresentation = "Process descriptorRADSDH";
                    break;
                case EValue.eValueProcessDescriptorUserServerEmulator:
                    sStringRepresentation = "Process descriptorUserServerEmulator";
                    break;
                case EValue.eValueProcessDescriptorRDCWAN:
                    sStringRepresentation = "Process descriptorRDCWAN";
                    break;
                case EValue.eValueProcessDescriptorRDCUSI:
                    sStringRepresentation = "Process descriptorRDCUSI";
                    break;
                case EValue.eValueProcessDescriptorPingGuard:
                    sStringRepresentation = "Process descriptorPingGuard";
                    break;
                case EValue.eValueProcessDescriptorPayPalServer:
                    sStringRepresentation = "Process descriptorPayPal Server";
                    break;
                case EValue.eValueProcessDescriptorMPF:
                    sStringRepresentation = "Process descriptorMPF";
                    break;
                case EValue.eValueProcessDescriptorPDA:
                    sStringRepresentation = "Process descriptorPDA";
                    break;
                case EValue.eValueProcessDescriptorNgModConfig:
                    sStringRepresentation = "Process descriptorNgModConfig";
                    break;
                // The process-descriptor group ends with the OrfMod and OrtMod texts. The next
                // case starts the alarm-indication pair, whose texts have no "Process descriptor"
                // prefix.
                case EValue.eValueProcessDescriptorOrfMod:
                    sStringRepresentation = "Process descriptorOrfMod";
                    break;
                case EValue.eValueProcessDescriptorOrtMod:
                    sStringRepresentation = "Process descriptorOrtMod";
                    break;
                // Yes/no flags are written as the group label followed by "No" or "Yes" with no
                // space, so this pair gives "Alarm Indication SignalNo" and "Alarm Indication
                // SignalYes". The remote-alarm, signal, synchronisation, frame, pointer and
                // section pairs further down follow the same pattern.
                case EValue.eValueAlarmIndicationSignalNo:
                    sStringRepresentation = "Alarm Indication SignalNo";
                    break;
                case EValue.eValueAlarmIndicationSignalYes:
                    sStringRepresentation = "Alarm Indication SignalYes";
                    break;
                // Connection-type texts put the value label straight after "Connection type", so
                // the TCP member gives "Connection typeTCP-IP" with a hyphen where the member name
                // has an underscore. The server and client members share this prefix with the
                // three transport members.
                case EValue.eValueConnectionTypeNamedPipe:
                    sStringRepresentation = "Connection typeNamed Pipe";
                    break;
                case EValue.eValueConnectionTypeSharedMemory:
                    sStringRepresentation = "Connection typeShared Memory";
                    break;
                case EValue.eValueConnectionTypeTCP_IP:
                    sStringRepresentation = "Connection typeTCP-IP";
                    break;
                case EValue.eValueConnectionTypeServer:
                    sStringRepresentation = "Connection typeServer";
                    break;
                case EValue.eValueConnectionTypeClient:
                    sStringRepresentation = "Connection typeClient";
                    break;
                // This boolean-style pair uses lower-case "false" and "true", giving "Last
                // connectionfalse". That differs from bool.ToString(), which returns "False" and
                // "True", so the text cannot be built by joining the label with a formatted bool.
                case EValue.eValueLastConnectionfalse:
                    sStringRepresentation = "Last connectionfalse";
                    break;
                case EValue.eValueLastConnectiontrue:
                    sStringRepresentation = "Last connectiontrue";
                    break;
                // Port-type texts join "Port Type" and the type name with no space, for example
                // "Port TypeATM". The ISDN, SS7-without-CO and similar members have a space inside
                // the type name, so their texts read "Port TypeISDN Aculab" and "Port TypeSS7
                // NoCo".
                case EValue.eValuePortTypeATM:
                    sStringRepresentation = "Port TypeATM";
                    break;
                case EValue.eValuePortTypeGSM:
                    sStringRepresentation = "Port TypeGSM";
                    break;
                case EValue.eValuePortTypeISDNAculab:
                    sStringRepresentation = "Port TypeISDN Aculab";
                    break;
                // The text for this member does not repeat the member's suffix: the name ends in
                // VSN, but the text ends in a different word after "ISDN ". A search through the
                // texts for the member's suffix will not find this entry, so look it up by enum
                // value.
                case EValue.eValuePortTypeISDNVSN:
                    sStringRepresentation = "Port TypeISDN CYNOTOR";
                    break;
                case EValue.eValuePortTypeSS7:
                    sStringRepresentation = "Port TypeSS7";
                    break;
                case EValue.eValuePortTypeSS7NoCo:
                    sStringRepresentation = "Port TypeSS7 NoCo";
                    break;
                case EValue.eValuePortTypeVOIP:
                    sStringRepresentation = "Port TypeVOIP";
                    break;
                case EValue.eValuePortTypeUni:
                    sStringRepresentation = "Port TypeUni";
                    break;
                case EValue.eValuePortTypeWan:
                    sStringRepresentation = "Port TypeWan";
                    break;
                case EValue.eValuePortTypeZlVoip:
                    sStringRepresentation = "Port TypeZlVoip";
                    break;
                case EValue.eValuePortTypeMsVoip:
                    sStringRepresentation = "Port TypeMsVoip";
                    break;
                case EValue.eValuePortTypeEthernet:
                    sStringRepresentation = "Port TypeEthernet";
                    break;
                // The "A. Process" group names nine processes, several of them the same as names
                // in the process-descriptor group. The prefix is different, so
                // eValueAProcessEngine gives "A. ProcessEngine" and eValueProcessDescriptorEngine
                // gives "Process descriptorEngine"; the two never give the same string.
                case EValue.eValueAProcessDbsEng:
                    sStringRepresentation = "A. ProcessDbsEng";
                    break;
                case EValue.eValueAProcessIND:
                    sStringRepresentation = "A. ProcessIND";
                    break;
                case EValue.eValueAProcessINSP:
                    sStringRepresentation = "A. ProcessINSP";
                    break;
                case EValue.eValueAProcessISUP:
                    sStringRepresentation = "A. ProcessISUP";
                    break;
                case EValue.eValueAProcessLauncher:
                    sStringRepresentation = "A. ProcessLauncher";
                    break;
                case EValue.eValueAProcessTspRoute:
                    sStringRepresentation = "A. ProcessTspRoute";
                    break;
                case EValue.eValueAProcessEngine:
                    sStringRepresentation = "A. ProcessEngine";
                    break;
                case EValue.eValueAProcessRDC:
                    sStringRepresentation = "A. ProcessRDC";
                    break;
                case EValue.eValueAProcessItemOperator:
                    sStringRepresentation = "A. ProcessItemOperator";
                    break;
                // The remote-alarm pair adds "Remote" to the label but ends in "Indication" and
                // not "Indication Signal". Its texts are "Remote Alarm IndicationNo" and "Remote
                // Alarm IndicationYes", which differ from the alarm-indication-signal pair above.
                case EValue.eValueRemoteAlarmIndicationNo:
                    sStringRepresentation = "Remote Alarm IndicationNo";
                    break;
                case EValue.eValueRemoteAlarmIndicationYes:
                    sStringRepresentation = "Remote Alarm IndicationYes";
                    break;
                // Signal and synchronisation are two single-word yes/no pairs with no space, for
                // example "SignalNo" and "SynchronisationYes". "SignalNo" is also how the
                // alarm-indication text ends, so matching on a suffix alone is ambiguous; compare
                // whole strings.
                case EValue.eValueSignalNo:
                    sStringRepresentation = "SignalNo";
                    break;
                case EValue.eValueSignalYes:
                    sStringRepresentation = "SignalYes";
                    break;
                case EValue.eValueSynchronisationNo:
                    sStringRepresentation = "SynchronisationNo";
                    break;
                case EValue.eValueSynchronisationYes:
                    sStringRepresentation = "SynchronisationYes";
                    break;
                // The VoIP connection types use the label "VOIP Connection Type" in capitals,
                // which is separate from the "Connection type" group above.
                // eValueVOIPConnectionTypeTAP gives "VOIP Connection TypeTAP".
                case EValue.eValueVOIPConnectionTypeMOS:
                    sStringRepresentation = "VOIP Connection TypeMOS";
                    break;
                case EValue.eValueVOIPConnectionTypeNormal:
                    sStringRepresentation = "VOIP Connection TypeNormal";
                    break;
                case EValue.eValueVOIPConnectionTypeTAP:
                    sStringRepresentation = "VOIP Connection TypeTAP";
                    break;
                // Query texts put the statement kind straight after "Query" and then a space
                // before the object, so eValueQueryDeleteOldRecords gives "QueryDelete old
                // Records". The pay-per-call member uses "Check" as its kind and gives "QueryCheck
                // PayPerCall".
                case EValue.eValueQuerySelectCheckThread:
                    sStringRepresentation = "QuerySelect CheckThread";
                    break;
                case EValue.eValueQueryDeleteRemoveThread:
                    sStringRepresentation = "QueryDelete RemoveThread";
                    break;
                case EValue.eValueQueryDeleteOldRecords:
                    sStringRepresentation = "QueryDelete old Records";
                    break;
                case EValue.eValueQueryInsertStorageThread:
                    sStringRepresentation = "QueryInsert StorageThread";
                    break;
                case EValue.eValueQuerySelectStorageThread:
                    sStringRepresentation = "QuerySelect StorageThread";
                    break;
                case EValue.eValueQueryCheckPayPerCall:
                    sStringRepresentation = "QueryCheck PayPerCall";
                    break;
                // Queue-type texts are "Queue Type" plus the queue name with no space, for example
                // "Queue TypeDB2". These ten names are separate from the message-queue types and
                // queue-alarm types further down, which have their own prefixes.
                case EValue.eValueQueueTypeEngine:
                    sStringRepresentation = "Queue TypeEngine";
                    break;
                case EValue.eValueQueueTypeDB2:
                    sStringRepresentation = "Queue TypeDB2";
                    break;
                case EValue.eValueQueueTypeCashier:
                    sStringRepresentation = "Queue TypeCashier";
                    break;
                case EValue.eValueQueueTypeFrd:
                    sStringRepresentation = "Queue TypeFrd";
                    break;
                case EValue.eValueQueueTypeIO:
                    sStringRepresentation = "Queue TypeIO";
                    break;
                case EValue.eValueQueueTypeMisq:
                    sStringRepresentation = "Queue TypeMisq";
                    break;
                case EValue.eValueQueueTypeService:
                    sStringRepresentation = "Queue TypeService";
                    break;
                case EValue.eValueQueueTypeServiceProcessor:
                    sStringRepresentation = "Queue TypeServiceProcessor";
                    break;
                case EValue.eValueQueueTypeWait:
                    sStringRepresentation = "Queue TypeWait";
                    break;
                case EValue.eValueQueueTypeResourceController:
                    sStringRepresentation = "Queue TypeResourceController";
                    break;
                // The six threshold texts share the prefix "Error description" and a value label
                // that contains spaces. For example eValueErrorDescriptionTotalTxThresholdReached
                // gives "Error descriptionTotal Tx threshold reached". Minimum, maximum and total
                // each have a receive and a transmit member.
                case EValue.eValueErrorDescriptionMaximumRxThresholdReached:
                    sStringRepresentation = "Error descriptionMaximum Rx threshold reached";
                    break;
                case EValue.eValueErrorDescriptionMinimumRxThresholdReached:
                    sStringRepresentation = "Error descriptionMinimum Rx threshold reached";
                    break;
                case EValue.eValueErrorDescriptionMaximumTxThresholdReached:
                    sStringRepresentation = "Error descriptionMaximum Tx threshold reached";
                    break;
                case EValue.eValueErrorDescriptionMinimumTxThresholdReached:
                    sStringRepresentation = "Error descriptionMinimum Tx threshold reached";
                    break;
                case EValue.eValueErrorDescriptionTotalRxThresholdReached:
                    sStringRepresentation = "Error descriptionTotal Rx threshold reached";
                    break;
                case EValue.eValueErrorDescriptionTotalTxThresholdReached:
                    sStringRepresentation = "Error descriptionTotal Tx threshold reached";
                    break;
                // The memory-usage pair and the state-info pair further down both end in Active
                // and Standby, but they have different prefixes. eValueMemoryUsageActive gives
                // "MemoryUsageActive" with no spaces, while the state-info member gives "State
                // InfoActive".
                case EValue.eValueMemoryUsageActive:
                    sStringRepresentation = "MemoryUsageActive";
                    break;
                case EValue.eValueMemoryUsageStandby:
                    sStringRepresentation = "MemoryUsageStandby";
                    break;
                // There are five priority texts, all "Prio" plus a level with no space. Dead and
                // Info sit next to the critical, major and minor levels, and the switch gives them
                // no order; any ordering comes from the underlying enum values and not from this
                // method.
                case EValue.eValuePrioCritical:
                    sStringRepresentation = "PrioCritical";
                    break;
                case EValue.eValuePrioMajor:
                    sStringRepresentation = "PrioMajor";
                    break;
                case EValue.eValuePrioMinor:
                    sStringRepresentation = "PrioMinor";
                    break;
                case EValue.eValuePrioDead:
                    sStringRepresentation = "PrioDead";
                    break;
                case EValue.eValuePrioInfo:
                    sStringRepresentation = "PrioInfo";
                    break;
                // Route-availability texts join "Availability" and a label that starts with "Route
                // ", so eValueAvailabilityRouteRestricted gives "AvailabilityRoute restricted",
                // with the state word in lower case.
                case EValue.eValueAvailabilityRouteAvailable:
                    sStringRepresentation = "AvailabilityRoute available";
                    break;
                case EValue.eValueAvailabilityRouteRestricted:
                    sStringRepresentation = "AvailabilityRoute restricted";
                    break;
                case EValue.eValueAvailabilityRouteUnavailable:
                    sStringRepresentation = "AvailabilityRoute unavailable";
                    break;
                // The "Type" group mixes transmission types, protocol types and thread or role
                // types under one prefix with no space. The H.323 member's text has a dot the
                // member name cannot hold: eValueTypeH323 gives "TypeH.323". The E3-over-E1 and
                // E1-signalling members have a space in the value part.
                case EValue.eValueTypeDB2:
                    sStringRepresentation = "TypeDB2";
                    break;
                case EValue.eValueTypeStm1:
                    sStringRepresentation = "TypeStm1";
                    break;
                case EValue.eValueTypeE3:
                    sStringRepresentation = "TypeE3";
                    break;
                case EValue.eValueTypeE3E1:
                    sStringRepresentation = "TypeE3 E1";
                    break;
                case EValue.eValueTypeE1Signalling:
                    sStringRepresentation = "TypeE1 Signalling";
                    break;
                case EValue.eValueTypeSip:
                    sStringRepresentation = "TypeSip";
                    break;
                case EValue.eValueTypeH323:
                    sStringRepresentation = "TypeH.323";
                    break;
                case EValue.eValueTypeSnmpEngine:
                    sStringRepresentation = "TypeSnmpEngine";
                    break;
                case EValue.eValueTypeDbsStore:
                    sStringRepresentation = "TypeDbsStore";
                    break;
                case EValue.eValueTypeTrapProcessing:
                    sStringRepresentation = "TypeTrapProcessing";
                    break;
                case EValue.eValueTypeRunCommand:
                    sStringRepresentation = "TypeRunCommand";
                    break;
                case EValue.eValueTypeMailThread:
                    sStringRepresentation = "TypeMailThread";
                    break;
                case EValue.eValueTypeDbsUpdate:
                    sStringRepresentation = "TypeDbsUpdate";
                    break;
                case EValue.eValueTypeEventEngine:
                    sStringRepresentation = "TypeEventEngine";
                    break;
                case EValue.eValueTypeMaster:
                    sStringRepresentation = "TypeMaster";
                    break;
                case EValue.eValueTypeSlave:
                    sStringRepresentation = "TypeSlave";
                    break;
                case EValue.eValueTypeRecycler:
                    sStringRepresentation = "TypeRecycler";
                    break;
                // CPU-info texts reuse the value labels of the database-alias group, "Not present"
                // and "Not standby", after a different prefix. So eValueCpuInfoNotStandby gives
                // "Cpu infoNot standby" and eValueDbsAliasNotStandby gives "Dbs AliasNot standby".
                case EValue.eValueCpuInfoNotPresent:
                    sStringRepresentation = "Cpu infoNot present";
                    break;
                case EValue.eValueCpuInfoNotStandby:
                    sStringRepresentation = "Cpu infoNot standby";
                    break;
                // Port-error texts join "Port Error info" and a lower-case phrase, for example
                // "Port Error infoAdmin down". These six are separate from the port-type and
                // port-status groups above.
                case EValue.eValuePortErrorInfoAdminDown:
                    sStringRepresentation = "Port Error infoAdmin down";
                    break;
                case EValue.eValuePortErrorInfoAllCallsFail:
                    sStringRepresentation = "Port Error infoAll calls fail";
                    break;
                case EValue.eValuePortErrorInfoDeltaDroppedCBRCells:
                    sStringRepresentation = "Port Error infoDelta dropped CBR cells";
                    break;
                // The member name ends in "_s_", while the text has "(s)" in that place: "Port
                // Error infoDelta signal restart(s)". Parentheses cannot appear in an identifier,
                // so the member name and the text do not match character for character.
                case EValue.eValuePortErrorInfoDeltaSignalRestart_s_:
                    sStringRepresentation = "Port Error infoDelta signal restart(s)";
                    break;
                case EValue.eValuePortErrorInfoNoCarrierPresent:
                    sStringRepresentation = "Port Error infoNo carrier present";
                    break;
                case EValue.eValuePortErrorInfoSignalingDown:
                    sStringRepresentation = "Port Error infoSignaling down";
                    break;
                // Reason texts are "Reason" plus a phrase with no space, for example "ReasonNo
                // DbsName" and "ReasonIni file not found". The seven reasons cover missing files,
                // missing connection settings and a wrong port number.
                case EValue.eValueReasonFileNotFound:
                    sStringRepresentation = "ReasonFile not found";
                    break;
                case EValue.eValueReasonFileStillThere:
                    sStringRepresentation = "ReasonFile still there";
                    break;
                case EValue.eValueReasonNoDbsName:
                    sStringRepresentation = "ReasonNo DbsName";
                    break;
                case EValue.eValueReasonNoUserName:
                    sStringRepresentation = "ReasonNo UserName";
                    break;
                case EValue.eValueReasonNoPassword:
                    sStringRepresentation = "ReasonNo Password";
                    break;
                case EValue.eValueReasonIniFileNotFound:
                    sStringRepresentation = "ReasonIni file not found";
                    break;
                case EValue.eValueReasonWrongPortnumber:
                    sStringRepresentation = "ReasonWrong portnumber";
                    break;
                // Error-state texts put the operation straight after "Error State", for example
                // "Error StateCopy". The copy, delete and move operations here are separate from
                // the action group near the end, which gives "ActionCopy" for the same verb.
                case EValue.eValueErrorStateUnknown:
                    sStringRepresentation = "Error StateUnknown";
                    break;
                case EValue.eValueErrorStateClose:
                    sStringRepresentation = "Error StateClose";
                    break;
                case EValue.eValueErrorStateCopy:
                    sStringRepresentation = "Error StateCopy";
                    break;
                case EValue.eValueErrorStateDelete:
                    sStringRepresentation = "Error StateDelete";
                    break;
                case EValue.eValueErrorStateMove:
                    sStringRepresentation = "Error StateMove";
                    break;
                case EValue.eValueErrorStateOpen:
                    sStringRepresentation = "Error StateOpen";
                    break;
                case EValue.eValueErrorStateRead:
                    sStringRepresentation = "Error StateRead";
                    break;
                case EValue.eValueErrorStateStart:
                    sStringRepresentation = "Error StateStart";
                    break;
                case EValue.eValueErrorStateStop:
                    sStringRepresentation = "Error StateStop";
                    break;
                case EValue.eValueErrorStateValidate:
                    sStringRepresentation = "Error StateValidate";
                    break;
                case EValue.eValueErrorStateWrite:
                    sStringRepresentation = "Error StateWrite";
                    break;
                // Item-type texts cover unknown, file location, segment and server, each as "Item
                // Type" plus the label with no space, for example "Item TypeFilelocation".
                case EValue.eValueItemTypeUnknown:
                    sStringRepresentation = "Item TypeUnknown";
                    break;
                case EValue.eValueItemTypeFilelocation:
                    sStringRepresentation = "Item TypeFilelocation";
                    break;
                case EValue.eValueItemTypeSegment:
                    sStringRepresentation = "Item TypeSegment";
                    break;
                case EValue.eValueItemTypeServer:
                    sStringRepresentation = "Item TypeServer";
                    break;
                // Like the last-connection pair, this pair ends in lower-case "false" and "true"
                // after "Ignore release 34", so the texts are "Ignore release 34false" and "Ignore
                // release 34true".
                case EValue.eValueIgnoreRelease34false:
                    sStringRepresentation = "Ignore release 34false";
                    break;
                case EValue.eValueIgnoreRelease34true:
                    sStringRepresentation = "Ignore release 34true";
                    break;
                // These two texts put a space after "Type", giving "Type DeadNode", unlike the
                // earlier "Type" group, which has none ("TypeMaster"). The underscores in the
                // second member name become slashes: "Type DeadNode/Opc/Dpc".
                case EValue.eValueTypeDeadNode:
                    sStringRepresentation = "Type DeadNode";
                    break;
                case EValue.eValueTypeDeadNode_Opc_Dpc:
                    sStringRepresentation = "Type DeadNode/Opc/Dpc";
                    break;
                // The statistics texts start with "Type Statistics" and end their direction word
                // with a period, so this case gives "Type StatisticsConnected Calls Inb." A
                // comparison that trims trailing punctuation would not give back the stored text.
                // Each call kind has an inbound and an outbound member.
                case EValue.eValueTypeStatisticsConnectedCallsInb:
                    sStringRepresentation = "Type StatisticsConnected Calls Inb.";
                    break;
                case EValue.eValueTypeStatisticsConnectedCallsOutb:
                    sStringRepresentation = "Type StatisticsConnected Calls Outb.";
                    break;
                case EValue.eValueTypeStatisticsFailedCallsInb:
                    sStringRepresentation = "Type StatisticsFailed Calls Inb.";
                    break;
                case EValue.eValueTypeStatisticsFailedCallsOutb:
                    sStringRepresentation = "Type StatisticsFailed Calls Outb.";
                    break;
                case EValue.eValueTypeStatisticsGGDInb:
                    sStringRepresentation = "Type StatisticsGGD Inb.";
                    break;
                case EValue.eValueTypeStatisticsGGDOutb:
                    sStringRepresentation = "Type StatisticsGGD Outb.";
                    break;
                case EValue.eValueTypeStatisticsNocallsInb:
                    sStringRepresentation = "Type StatisticsNocalls Inb.";
                    break;
                case EValue.eValueTypeStatisticsNocallsOutb:
                    sStringRepresentation = "Type StatisticsNocalls Outb.";
                    break;
                case EValue.eValueTypeStatisticsRefusedCallsInb:
                    sStringRepresentation = "Type StatisticsRefused Calls Inb.";
                    break;
                case EValue.eValueTypeStatisticsRefusedCallsOutb:
                    sStringRepresentation = "Type StatisticsRefused Calls Outb.";
                    break;
                // This is the only statistics member without an inbound or outbound form and
                // without a trailing period: "Type StatisticsThresholds not found".
                case EValue.eValueTypeStatisticsThresholdsNotFound:
                    sStringRepresentation = "Type StatisticsThresholds not found";
                    break;
                // The two concerning-server members give "Concerning ServerServer1" and
                // "Concerning ServerServer2". The word Server appears twice because the label and
                // the value label both contain it.
                case EValue.eValueConcerningServerServer1:
                    sStringRepresentation = "Concerning ServerServer1";
                    break;
                case EValue.eValueConcerningServerServer2:
                    sStringRepresentation = "Concerning ServerServer2";
                    break;
                // Out-of-frame and loss-of-frame are two separate pairs; the loss-of-frame pair
                // comes much later, just before the result group. eValueOutOfFrameYes gives "Out
                // of FrameYes", while eValueLossOfFrameYes gives "Loss of FrameYes".
                case EValue.eValueOutOfFrameNo:
                    sStringRepresentation = "Out of FrameNo";
                    break;
                case EValue.eValueOutOfFrameYes:
                    sStringRepresentation = "Out of FrameYes";
                    break;
                case EValue.eValueLossOfSignalNo:
                    sStringRepresentation = "Loss of SignalNo";
                    break;
                case EValue.eValueLossOfSignalYes:
                    sStringRepresentation = "Loss of SignalYes";
                    break;
                case EValue.eValueLossOfMultiFrameNo:
                    sStringRepresentation = "Loss of MultiFrameNo";
                    break;
                case EValue.eValueLossOfMultiFrameYes:
                    sStringRepresentation = "Loss of MultiFrameYes";
                    break;
                // The multiplex-section, administrative-unit and higher-path alarm pairs begin
                // their texts with lower-case "ms", "au" or "hp" followed by a space. So
                // eValueMsRemoteDeflectIdentificationYes gives "ms Remote Deflect
                // IdentificationYes", which differs from the capitalised member-name prefix.
                case EValue.eValueMsRemoteDeflectIdentificationNo:
                    sStringRepresentation = "ms Remote Deflect IdentificationNo";
                    break;
                case EValue.eValueMsRemoteDeflectIdentificationYes:
                    sStringRepresentation = "ms Remote Deflect IdentificationYes";
                    break;
                case EValue.eValueAuLossOfPointerNo:
                    sStringRepresentation = "au Loss of PointerNo";
                    break;
                case EValue.eValueAuLossOfPointerYes:
                    sStringRepresentation = "au Loss of PointerYes";
                    break;
                case EValue.eValueHpUnequippedNo:
                    sStringRepresentation = "hp UnequippedNo";
                    break;
                case EValue.eValueHpUnequippedYes:
                    sStringRepresentation = "hp UnequippedYes";
                    break;
                case EValue.eValueHpRemoteDeflectIdentificationNo:
                    sStringRepresentation = "hp Remote Deflect IdentificationNo";
                    break;
                case EValue.eValueHpRemoteDeflectIdentificationYes:
                    sStringRepresentation = "hp Remote Deflect IdentificationYes";
                    break;
                case EValue.eValueMsAlarmIndicationSignalNo:
                    sStringRepresentation = "ms Alarm Indication SignalNo";
                    break;
                case EValue.eValueMsAlarmIndicationSignalYes:
                    sStringRepresentation = "ms Alarm Indication SignalYes";
                    break;
                case EValue.eValueAuAlarmIndicationSignalNo:
                    sStringRepresentation = "au Alarm Indication SignalNo";
                    break;
                case EValue.eValueAuAlarmIndicationSignalYes:
                    sStringRepresentation = "au Alarm Indication SignalYes";
                    break;
                // The network-side pair and the user-server-instance pair each hold two values,
                // Internet/Intranet and Incoming/Outgoing, joined to their labels with no space,
                // for example "Network SideIntranet".
                case EValue.eValueNetworkSideInternet:
                    sStringRepresentation = "Network SideInternet";
                    break;
                case EValue.eValueNetworkSideIntranet:
                    sStringRepresentation = "Network SideIntranet";
                    break;
                case EValue.eValueUserServerInstanceIncoming:
                    sStringRepresentation = "UserServer InstanceIncoming";
                    break;
                case EValue.eValueUserServerInstanceOutgoing:
                    sStringRepresentation = "UserServer InstanceOutgoing";
                    break;
                // The message-queue-type group has twenty-seven members, all "MessageQueue Type"
                // plus a name with no space, for example "MessageQueue TypeCallStats". Its prefix
                // has no space inside "MessageQueue", unlike the single "Message Queue Name"
                // member further down.
                case EValue.eValueMessageQueueTypeUserData:
                    sStringRepresentation = "MessageQueue TypeUserData";
                    break;
                case EValue.eValueMessageQueueTypeRegistrationData:
                    sStringRepresentation = "MessageQueue TypeRegistrationData";
                    break;
                case EValue.eValueMessageQueueTypeContactData:
                    sStringRepresentation = "MessageQueue TypeContactData";
                    break;
                case EValue.eValueMessageQueueTypeVersionStats:
                    sStringRepresentation = "MessageQueue TypeVersionStats";
                    break;
                case EValue.eValueMessageQueueTypeUserServerStats:
                    sStringRepresentation = "MessageQueue TypeUserServerStats";
                    break;
                case EValue.eValueMessageQueueTypeClientStats:
                    sStringRepresentation = "MessageQueue TypeClientStats";
                    break;
                case EValue.eValueMessageQueueTypeCallStats:
                    sStringRepresentation = "MessageQueue TypeCallStats";
                    break;
                case EValue.eValueMessageQueueTypePhoneNrData:
                    sStringRepresentation = "MessageQueue TypePhoneNrData";
                    break;
                case EValue.eValueMessageQueueTypeBandwidthStats:
                    sStringRepresentation = "MessageQueue TypeBandwidthStats";
                    break;
                case EValue.eValueMessageQueueTypeWordData:
                    sStringRepresentation = "MessageQueue TypeWordData";
                    break;
                case EValue.eValueMessageQueueTypeSmsSmsdr:
                    sStringRepresentation = "MessageQueue TypeSmsSmsdr";
                    break;
                case EValue.eValueMessageQueueTypeSmsdrStack:
                    sStringRepresentation = "MessageQueue TypeSmsdrStack";
                    break;
                case EValue.eValueMessageQueueTypeCumSms:
                    sStringRepresentation = "MessageQueue TypeCumSms";
                    break;
                case EValue.eValueMessageQueueTypeCommitment:
                    sStringRepresentation = "MessageQueue TypeCommitment";
                    break;
                case EValue.eValueMessageQueueTypeSmsVerifyStatistics:
                    sStringRepresentation = "MessageQueue TypeSmsVerifyStatistics";
                    break;
                case EValue.eValueMessageQueueTypeGmsData:
                    sStringRepresentation = "MessageQueue TypeGmsData";
                    break;
                case EValue.eValueMessageQueueTypeIpMacData:
                    sStringRepresentation = "MessageQueue TypeIpMacData";
                    break;
                case EValue.eValueMessageQueueTypeIpCumData:
                    sStringRepresentation = "MessageQueue TypeIpCumData";
                    break;
                case EValue.eValueMessageQueueTypePhoneVerifyStatistics:
                    sStringRepresentation = "MessageQueue TypePhoneVerifyStatistics";
                    break;
                case EValue.eValueMessageQueueTypeEmailVerified:
                    sStringRepresentation = "MessageQueue TypeEmailVerified";
                    break;
                case EValue.eValueMessageQueueTypeLastLoginData:
                    sStringRepresentation = "MessageQueue TypeLastLoginData";
                    break;
                case EValue.eValueMessageQueueTypeFlowEvents:
                    sStringRepresentation = "MessageQueue TypeFlowEvents";
                    break;
                case EValue.eValueMessageQueueTypePasswordData:
                    sStringRepresentation = "MessageQueue TypePasswordData";
                    break;
                case EValue.eValueMessageQueueTypeEmailAddressData:
                    sStringRepresentation = "MessageQueue TypeEmailAddressData";
                    break;
                case EValue.eValueMessageQueueTypePhoneByNarratorStatistics:
                    sStringRepresentation = "MessageQueue TypePhoneByNarratorStatistics";
                    break;
                case EValue.eValueMessageQueueTypeRuleStatistics:
                    sStringRepresentation = "MessageQueue TypeRuleStatistics";
                    break;
                case EValue.eValueMessageQueueTypeAccountStatusData:
                    sStringRepresentation = "MessageQueue TypeAccountStatusData";
                    break;
                case EValue.eValueMessageQueueTypeVerifyNotifications:
                    sStringRepresentation = "MessageQueue TypeVerifyNotifications";
                    break;
                // The input and output validity texts have no space at all: "InputValid",
                // "InputInvalid", "OutputValid" and "OutputInvalid". "InputValid" is a prefix of
                // no other text here, but "Input" alone begins both input texts.
                case EValue.eValueInputValid:
                    sStringRepresentation = "InputValid";
                    break;
                case EValue.eValueInputInvalid:
                    sStringRepresentation = "InputInvalid";
                    break;
                case EValue.eValueOutputValid:
                    sStringRepresentation = "OutputValid";
                    break;
                case EValue.eValueOutputInvalid:
                    sStringRepresentation = "OutputInvalid";
                    break;
                // The ping-time texts repeat the word Time for the timeout member: "Ping
                // TimeTimeOut". The slow member gives "Ping TimeSlow".
                case EValue.eValuePingTimeSlow:
                    sStringRepresentation = "Ping TimeSlow";
                    break;
                case EValue.eValuePingTimeTimeOut:
                    sStringRepresentation = "Ping TimeTimeOut";
                    break;
                // App-type texts are "App Type" plus one of six labels, including an unknown
                // member, for example "App TypeDataController".
                case EValue.eValueAppTypeUnknown:
                    sStringRepresentation = "App TypeUnknown";
                    break;
                case EValue.eValueAppTypeServer:
                    sStringRepresentation = "App TypeServer";
                    break;
                case EValue.eValueAppTypeNode:
                    sStringRepresentation = "App TypeNode";
                    break;
                case EValue.eValueAppTypeDataController:
                    sStringRepresentation = "App TypeDataController";
                    break;
                case EValue.eValueAppTypeClient:
                    sStringRepresentation = "App TypeClient";
                    break;
                case EValue.eValueAppTypeLibrary:
                    sStringRepresentation = "App TypeLibrary";
                    break;
                // The exception texts join "Exception" to an operation and an object, with a space
                // between those two. Capitals inside the object differ from member to member, so
                // eValueExceptionGetTopUpEvent gives "ExceptionGet TopUpEvent" and
                // eValueExceptionTopupEvent gives "ExceptionTopup Event".
                case EValue.eValueExceptionGetNotification:
                    sStringRepresentation = "ExceptionGet Notification";
                    break;
                case EValue.eValueExceptionClaimNotification:
                    sStringRepresentation = "ExceptionClaim Notification";
                    break;
                case EValue.eValueExceptionDeleteNotification:
                    sStringRepresentation = "ExceptionDelete Notification";
                    break;
                case EValue.eValueExceptionSubscriptionEvent:
                    sStringRepresentation = "ExceptionSubscription Event";
                    break;
                case EValue.eValueExceptionGetTopUpEvent:
                    sStringRepresentation = "ExceptionGet TopUpEvent";
                    break;
                case EValue.eValueExceptionClaimTopUpEvent:
                    sStringRepresentation = "ExceptionClaim TopUpEvent";
                    break;
                case EValue.eValueExceptionUnClaimTopUpEvent:
                    sStringRepresentation = "ExceptionUnClaim TopUpEvent";
                    break;
                case EValue.eValueExceptionTopupEvent:
                    sStringRepresentation = "ExceptionTopup Event";
                    break;
                case EValue.eValueExceptionProcessTopupEvent:
                    sStringRepresentation = "ExceptionProcess TopupEvent";
                    break;
                // The action texts have no space: "ActionCopy", "ActionRename" and the rest. They
                // are separate from the database actions above, which have the prefix "Dbs
                // Action".
                case EValue.eValueActionCopy:
                    sStringRepresentation = "ActionCopy";
                    break;
                case EValue.eValueActionDelete:
                    sStringRepresentation = "ActionDelete";
                    break;
                case EValue.eValueActionMove:
                    sStringRepresentation = "ActionMove";
                    break;
                case EValue.eValueActionChange:
                    sStringRepresentation = "ActionChange";
                    break;
                case EValue.eValueActionCreate:
                    sStringRepresentation = "ActionCreate";
                    break;
                case EValue.eValueActionRename:
                    sStringRepresentation = "ActionRename";
                    break;
                case EValue.eValueStateInfoActive:
                    sStringRepresentation = "State InfoActive";
                    break;
                case EValue.eValueStateInfoStandby:
                    sStringRepresentation = "State InfoStandby";
                    break;
                // The item-involved texts keep the value exactly as stored after "Item Involved",
                // including the underscores in "gci2_failoverqueue".
                case EValue.eValueItemInvolvedgci2_failoverqueue:
                    sStringRepresentation = "Item Involvedgci2_failoverqueue";
                    break;
                // The text for this member holds colons, an equals sign and dots, which no
                // identifier can hold. So the member name and the text differ beyond the prefix,
                // and only the enum value links them.
                case EValue.eValueItemInvolvedFormatName_DIRECT_TCP_10146654:
                    sStringRepresentation = "Item InvolvedFormatName:DIRECT=TCP:10.146.6.54";
                    break;
                // The coding-type pair gives "Coding TypeEncoding" and "Coding TypeDecoding". The
                // table pair that follows has no space at all: "TableGeoNumbers" and
                // "TableMobileForward".
                case EValue.eValueCodingTypeEncoding:
                    sStringRepresentation = "Coding TypeEncoding";
                    break;
                case EValue.eValueCodingTypeDecoding:
                    sStringRepresentation = "Coding TypeDecoding";
                    break;
                case EValue.eValueTableGeoNumbers:
                    sStringRepresentation = "TableGeoNumbers";
                    break;
                case EValue.eValueTableMobileForward:
                    sStringRepresentation = "TableMobileForward";
                    break;
                // The datasource texts and the data-action texts further down share the same three
                // value labels, but their prefixes differ: eValueDatasourceQryExecFailed gives
                // "DatasourceQryExecFailed" with no space, while eValueDataActionQryExecFailed
                // gives "Data ActionQryExecFailed".
                case EValue.eValueDatasourceQryExecFailed:
                    sStringRepresentation = "DatasourceQryExecFailed";
                    break;
                case EValue.eValueDatasourceNoConnectionAvailable:
                    sStringRepresentation = "DatasourceNoConnectionAvailable";
                    break;
                case EValue.eValueDatasourceQryOpenFailed:
                    sStringRepresentation = "DatasourceQryOpenFailed";
                    break;
                case EValue.eValueLossOfFrameNo:
                    sStringRepresentation = "Loss of FrameNo";
                    break;
                case EValue.eValueLossOfFrameYes:
                    sStringRepresentation = "Loss of FrameYes";
                    break;
                // The two result texts use a space-separated phrase after "Result", for example
                // "ResultDuplicate Query Id".
                case EValue.eValueResultDuplicateQueryId:
                    sStringRepresentation = "ResultDuplicate Query Id";
                    break;
                case EValue.eValueResultUnknownQueryType:
                    sStringRepresentation = "ResultUnknown Query type";
                    break;
                case EValue.eValueDataActionQryExecFailed:
                    sStringRepresentation = "Data ActionQryExecFailed";
                    break;
                case EValue.eValueDataActionNoConnectionAvailable:
                    sStringRepresentation = "Data ActionNoConnectionAvailable";
                    break;
                case EValue.eValueDataActionQryOpenFailed:
                    sStringRepresentation = "Data ActionQryOpenFailed";
                    break;
                // The verification-module texts are "Verification Module Type" plus a module name
                // with no space, giving for example "Verification Module TypeEmailModule". Four
                // modules are listed.
                case EValue.eValueVerificationModuleTypeSmsModule:
                    sStringRepresentation = "Verification Module TypeSmsModule";
                    break;
                case EValue.eValueVerificationModuleTypePhoneModule:
                    sStringRepresentation = "Verification Module TypePhoneModule";
                    break;
                case EValue.eValueVerificationModuleTypeEmailModule:
                    sStringRepresentation = "Verification Module TypeEmailModule";
                    break;
                case EValue.eValueVerificationModuleTypePhoneByNarratorModule:
                    sStringRepresentation = "Verification Module TypePhoneByNarratorModule";
                    break;
                // These two members share the value label "FlowEvents" under different labels. The
                // message-queue-name text has spaces ("Message Queue NameFlowEvents") and the
                // alarm-name text has none ("AlarmNameFlowEvents"). Both differ from the
                // message-queue-type member that gives "MessageQueue TypeFlowEvents".
                case EValue.eValueMessageQueueNameFlowEvents:
                    sStringRepresentation = "Message Queue NameFlowEvents";
                    break;
                case EValue.eValueAlarmNameFlowEvents:
                    sStringRepresentation = "AlarmNameFlowEvents";
                    break;
                // The queue-alarm texts join "Queue AlarmType" and a long label with no spaces,
                // for example "Queue AlarmTypeQueueSizeTooLarge". This group is separate from the
                // "Queue Type" group above.
                case EValue.eValueQueueAlarmTypeTotalQueueSizeTooLarge:
                    sStringRepresentation = "Queue AlarmTypeTotalQueueSizeTooLarge";
                    break;
                case EValue.eValueQueueAlarmTypeQueueSizeTooLarge:
                    sStringRepresentation = "Queue AlarmTypeQueueSizeTooLarge";
                    break;
                case EValue.eValueQueueAlarmTypeLocalQueueNotServiced:
                    sStringRepresentation = "Queue AlarmTypeLocalQueueNotServiced";
                    break;
                case EValue.eValueQueueAlarmTypeQueueContinuesGrowing:
                    sStringRepresentation = "Queue AlarmTypeQueueContinuesGrowing";
                    break;
                case EValue.eValueQueueAlarmTypeRemoteQueueNotAccesable:
                    sStringRepresentation = "Queue AlarmTypeRemoteQueueNotAccesable";
                    break;
                case EValue.eValueQueueAlarmTypeTransactionalDeadletterQueueNotEmpty:
                    sStringRepresentation = "Queue AlarmTypeTransactionalDeadletterQueueNotEmpty";
                    break;
                // This flag pair starts its texts in lower case and ends them in lower-case
                // "false" and "true", giving "isWCFServerfalse" and "isWCFServertrue".
                case EValue.eValueIsWCFServerfalse:
                    sStringRepresentation = "isWCFServerfalse";
                    break;
                case EValue.eValueIsWCFServertrue:
                    sStringRepresentation = "isWCFServertrue";
                    break;
                case EValue.eValueTransactionTypeVicOutboundCarrierCall:
                    sStringRepresentation = "TransactionTypeVicOutboundCarrierCall";
                    break;
                // The parent-type texts have no space and cover unknown, resource controller and
                // one abbreviated parent, for example "ParentTypeSPC".
                case EValue.eValueParentTypeUnknown:
                    sStringRepresentation = "ParentTypeUnknown";
                    break;
                case EValue.eValueParentTypeResourceController:
                    sStringRepresentation = "ParentTypeResourceController";
                    break;
                case EValue.eValueParentTypeSPC:
                    sStringRepresentation = "ParentTypeSPC";
                    break;
                // The underscore in this member name becomes "/" in the text, and the words are
                // lower case with spaces. The second action-required text is also a plain phrase
                // after "ActionRequired".
                case EValue.eValueActionRequiredInform_contactLanrelor:
                    sStringRepresentation = "ActionRequiredInform/contact lanrelor";
                    break;
                case EValue.eValueActionRequiredInvestigateProblemAndFixIt:
                    sStringRepresentation = "ActionRequiredInvestigate problem and fix it";
                    break;
                // These two texts are exactly the member names with the "eValue" prefix removed,
                // underscores included: "IpEngineControlLink_Main" and "IpEngineControlLink_Wan".
                case EValue.eValueIpEngineControlLink_Main:
                    sStringRepresentation = "IpEngineControlLink_Main";
                    break;
                case EValue.eValueIpEngineControlLink_Wan:
                    sStringRepresentation = "IpEngineControlLink_Wan";
                    break;
                // Any value without its own case above ends up here. That includes members of
                // EValue left out of this switch and integers cast to EValue that name no member
                // at all.
                default:
                    // The value is cast to int and formatted, so it shows as a number and not as a
                    // member name. For example (EValue)9999 gives "Unknown value 9999". The result
                    // is never empty, so callers can tell it apart from a missing text by the
                    // fixed "Unknown value " prefix.
                    sStringRepresentation = "Unknown value " + ((int)eValue).ToString();
                    break;
            }
            // Single exit point: the text assigned in whichever branch matched is returned
            // unchanged, with no trimming or case change.
            return sStringRepresentation;
        }
	}
}
