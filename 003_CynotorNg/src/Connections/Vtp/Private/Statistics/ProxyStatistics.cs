/*
 * Collects up to 32 proxy connection outcomes in one shared instance and copies them into the
 * proxy statistics element of an outgoing PasClientMessage. Each Report method appends a new
 * record through CreateAndAddNewStatsRecord, sets its connect status and fills only the fields
 * that outcome has. The remaining fields keep the defaults from Stats.Clear. Once more than 32
 * records exist the oldest is dropped and the batch is marked truncated, while UntruncatedSize
 * keeps counting every report. AddAllStatsToMessageAndClearStats exports the records in report
 * order and then clears the collection.
 */
using System;
using System.Collections.Generic;
using Cynotor.Ng.Connections.Vtp.messages;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.Private.Statistics
{
    /// <summary>
    /// Singleton structure collection Proxy function statistics.
    /// </summary>
    /// 
    internal class ProxyStatistics
    {
        // -------
        // Helper class grouping all statistics
        // 
        private class Stats
        {
            public string Proxy { get; set; }
            public string ServiceName { get; set; }
            public PasClientMessage.ProxyStatisticsRecord.EConnectStatus Status { get; set; }
            public string AdditionalInfo { get; set; }
            public int SocketError { get; set; }
            public int AppliedMaxRoundtripThresholdMs { get; set; }
            public int AppliedMaxDelayThresholdMs { get; set; }
            public int AppliedNrOfProbePackets { get; set; }
            public int AppliedPayloadSizeBytes { get; set; }
            public int MeasuredRoundtripMs { get; set; }
            public int MeasuredDelayMs { get; set; }
            public double AverageDelayMs { get; set; }
            public double StandardDeviation { get; set; }
            public DateTime Timestamp { get; set; }

            public Stats()
            {
                Clear();
            }

            /// <summary>
            /// Defaults mark fields an outcome does not supply: -1 for the applied thresholds,
            /// probe settings and measurements, and 0 for SocketError and the delay statistics.
            /// Text fields are empty strings and the status is NeverUsed. Timestamp is the record's
            /// creation time.
            /// </summary>
            public void Clear()
            {
                Proxy = "";
                ServiceName = "";
                Status = PasClientMessage.ProxyStatisticsRecord.EConnectStatus.NeverUsed;
                AdditionalInfo = "";
                SocketError = 0;
                AppliedMaxRoundtripThresholdMs = -1;
                AppliedMaxDelayThresholdMs = -1;
                AppliedNrOfProbePackets = -1;
                AppliedPayloadSizeBytes = -1;
                MeasuredRoundtripMs = -1;
                MeasuredDelayMs = -1;
                AverageDelayMs = 0;
                StandardDeviation = 0;
                Timestamp = DateTime.Now;
            }
        }
        // -------
        private const int MAX_RECORDS = 32;

        // The singleton instance
        private static readonly ProxyStatistics _Instance = new ProxyStatistics(); 
        /// <summary>
        /// Every caller shares this one instance and its collection until the next export or Clear.
        /// </summary>
        public static ProxyStatistics Instance { get { return _Instance; } }

        /// <summary>
        /// Oldest record first; at most MAX_RECORDS entries remain after each add.
        /// </summary>
        private List<Stats> Statistics = new List<Stats>();
        private bool Truncated;
        /// <summary>
        /// Number of reports since the last Clear, dropped ones included; e.g. 35 reports leave 32
        /// records, Truncated true and a size of 35.
        /// </summary>
        private uint UntruncatedSize;
        /// <summary>
        /// Set by Clear and again on the first record after it, so an exported batch carries the
        /// time of its first report.
        /// </summary>
        private DateTime Timestamp;

        // Make sure the ProxyStatistics record is empty before use by first Clear()
        private ProxyStatistics() { }

        // Will clear any records in the ProxyStatistics record.
        public void Clear()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, null))
            {
                Statistics.Clear();
                Truncated = false;
                UntruncatedSize = 0;
                Timestamp = DateTime.Now;
            }
        }

        /// <summary>
        /// RecordList is indexed directly, so it must hold at least Statistics.Count entries. With
        /// no records the message element is left as it was and only the collection is cleared.
        /// </summary>
        public void AddAllStatsToMessageAndClearStats(PasClientMessage Message)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, null))
            {
                if (Statistics.Count > 0)
                {
                    Message.ieProxyStatistics.Present = true;
                    Message.ieProxyStatistics.Truncated = Truncated;
                    Message.ieProxyStatistics.UntruncatedSize = UntruncatedSize;
                    Message.ieProxyStatistics.Timestamp = Timestamp;

                    for (int i = 0; i < Statistics.Count; i++) 
                    {
                        Message.ieProxyStatistics.RecordList[i].Present = true;
                        // The stored Proxy value goes into the record's Address field.
                        Message.ieProxyStatistics.RecordList[i].Address = Statistics[i].Proxy;
                        Message.ieProxyStatistics.RecordList[i].ServiceName = Statistics[i].ServiceName;
                        Message.ieProxyStatistics.RecordList[i].ConnectStatus = Statistics[i].Status;
                        Message.ieProxyStatistics.RecordList[i].AdditionalInfo = Statistics[i].AdditionalInfo;
                        Message.ieProxyStatistics.RecordList[i].SocketError = Statistics[i].SocketError;
                        Message.ieProxyStatistics.RecordList[i].AppliedMaxRoundtripThresholdMs = Statistics[i].AppliedMaxRoundtripThresholdMs;
                        Message.ieProxyStatistics.RecordList[i].AppliedMaxDelayThresholdMs = Statistics[i].AppliedMaxDelayThresholdMs;
                        Message.ieProxyStatistics.RecordList[i].AppliedNrOfProbePackets = Statistics[i].AppliedNrOfProbePackets;
                        Message.ieProxyStatistics.RecordList[i].AppliedPayloadSizeBytes = Statistics[i].AppliedPayloadSizeBytes;
                        Message.ieProxyStatistics.RecordList[i].MeasuredRoundtripMs = Statistics[i].MeasuredRoundtripMs;
                        Message.ieProxyStatistics.RecordList[i].MeasuredDelayMs = Statistics[i].MeasuredDelayMs;
                        // NaN is exported as Decimal.MinValue; any other value is converted to
                        // decimal. The explicit conversion throws OverflowException for values
                        // outside decimal's range, such as infinity. Records without probe data
                        // carry 0 here, not NaN.
                        Message.ieProxyStatistics.RecordList[i].AverageDelayMs.Value = double.IsNaN(Statistics[i].AverageDelayMs) ? Decimal.MinValue : (decimal)Statistics[i].AverageDelayMs;
                        Message.ieProxyStatistics.RecordList[i].DelayStdDeviation.Value = double.IsNaN(Statistics[i].StandardDeviation) ? Decimal.MinValue : (decimal)Statistics[i].StandardDeviation;
                        Message.ieProxyStatistics.RecordList[i].Timestamp = Statistics[i].Timestamp;
                    }
                }
                // Clearing here also resets Truncated and UntruncatedSize, so each export starts a
                // fresh period even when nothing was exported.
                Clear();
            }
        }

        /// <summary>
        /// Records status CannotConnect with the proxy, service and extra text only; SocketError
        /// stays 0 and all applied and measured values stay -1.
        /// </summary>
        public void ReportCannotConnect(string Proxy, string ServiceName, string AdditionalInfo)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, null))
            {
                Stats stats = CreateAndAddNewStatsRecord();
                stats.Status = PasClientMessage.ProxyStatisticsRecord.EConnectStatus.CannotConnect;
                stats.Proxy = Proxy;
                stats.ServiceName = ServiceName;
                stats.AdditionalInfo = AdditionalInfo;
            }
        }

        /// <summary>
        /// Like ReportCannotConnect, but with status ConnectError and the socket error code kept.
        /// </summary>
        public void ReportConnectionFailed(string Proxy, string ServiceName, string AdditionalInfo, int SocketError)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, null))
            {
                Stats stats = CreateAndAddNewStatsRecord();
                stats.Status = PasClientMessage.ProxyStatisticsRecord.EConnectStatus.ConnectError;
                stats.Proxy = Proxy;
                stats.ServiceName = ServiceName;
                stats.AdditionalInfo = AdditionalInfo;
                stats.SocketError = SocketError;
            }
        }

        /// <summary>
        /// Status DisconnectedByClient; it carries no socket error, which stays 0.
        /// </summary>
        public void ReportDisconnectedByClient(string Proxy, string ServiceName, string AdditionalInfo)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, null))
            {
                Stats stats = CreateAndAddNewStatsRecord();
                stats.Status = PasClientMessage.ProxyStatisticsRecord.EConnectStatus.DisconnectedByClient;
                stats.Proxy = Proxy;
                stats.ServiceName = ServiceName;
                stats.AdditionalInfo = AdditionalInfo;
            }
        }

        /// <summary>
        /// Status DisconnectedInPasSession; keeps the socket error, while probe settings and
        /// measurements stay -1.
        /// </summary>
        public void ReportDisconnectedInPasSession(string Proxy, string ServiceName, string AdditionalInfo, int SocketError)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, null))
            {
                Stats stats = CreateAndAddNewStatsRecord();
                stats.Status = PasClientMessage.ProxyStatisticsRecord.EConnectStatus.DisconnectedInPasSession;
                stats.Proxy = Proxy;
                stats.ServiceName = ServiceName;
                stats.AdditionalInfo = AdditionalInfo;
                stats.SocketError = SocketError;
            }
        }
		
        /// <summary>
        /// Status DisconnectedWhileProbing; stores the probe packet count, payload size and socket
        /// error. Thresholds and measurements are not supplied and stay -1.
        /// </summary>
        public void ReportDisconnectedWhileProbing(string Proxy, string ServiceName, string AdditionalInfo, int AppliedNrOfProbePackets, int AppliedPayloadSizeBytes, int SocketError)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, null))
            {
                Stats stats = CreateAndAddNewStatsRecord();
                stats.Status = PasClientMessage.ProxyStatisticsRecord.EConnectStatus.DisconnectedWhileProbing;
                stats.Proxy = Proxy;
                stats.ServiceName = ServiceName;
                stats.AdditionalInfo = AdditionalInfo;
                stats.AppliedNrOfProbePackets = AppliedNrOfProbePackets;
                stats.AppliedPayloadSizeBytes = AppliedPayloadSizeBytes;
                stats.SocketError = SocketError;
            }
        }

        /// <summary>
        /// Status ProbeFailed; fills all probe settings, thresholds and measurements, leaving
        /// AdditionalInfo empty and SocketError 0. ReportPassedProbe fills the same fields and
        /// differs only in status.
        /// </summary>
        public void ReportFailedProbe(string Proxy, string ServiceName, int AppliedNrOfProbePackets, int AppliedPayloadSizeBytes, int AppliedMaxRoundtripThresholdMs, int AppliedMaxDelayThresholdMs, int MeasuredRoundtripMs, int MeasuredDelayMs, double AverageDelay, double StandardDeviation)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, null))
            {
                Stats stats = CreateAndAddNewStatsRecord();
                stats.Status = PasClientMessage.ProxyStatisticsRecord.EConnectStatus.ProbeFailed;
                stats.Proxy = Proxy;
                stats.ServiceName = ServiceName;
                stats.AppliedNrOfProbePackets = AppliedNrOfProbePackets;
                stats.AppliedPayloadSizeBytes = AppliedPayloadSizeBytes;
                stats.AppliedMaxRoundtripThresholdMs = AppliedMaxRoundtripThresholdMs;
                stats.AppliedMaxDelayThresholdMs = AppliedMaxDelayThresholdMs;
                stats.MeasuredRoundtripMs = MeasuredRoundtripMs;
                stats.MeasuredDelayMs = MeasuredDelayMs;
                stats.AverageDelayMs = AverageDelay;
                stats.StandardDeviation = StandardDeviation;
            }
        }
        /// <summary>
        /// Status EmergencyConnect with the proxy and service only; every other field keeps its
        /// default.
        /// </summary>
        public void ReportConnectedEmergency(string Proxy, string ServiceName)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, null))
            {
                Stats stats = CreateAndAddNewStatsRecord();
                stats.Status = PasClientMessage.ProxyStatisticsRecord.EConnectStatus.EmergencyConnect;
                stats.Proxy = Proxy;
                stats.ServiceName = ServiceName;
            }
        }

        /// <summary>
        /// Status ProbedAndConnected; AverageDelay and StandardDeviation may be NaN, which the
        /// export maps to Decimal.MinValue.
        /// </summary>
        public void ReportPassedProbe(string Proxy, string ServiceName, int AppliedNrOfProbePackets, int AppliedPayloadSizeBytes, int AppliedMaxRoundtripThresholdMs, int AppliedMaxDelayThresholdMs, int MeasuredRoundtripMs, int MeasuredDelayMs, double AverageDelay, double StandardDeviation)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, null))
            {
                Stats stats = CreateAndAddNewStatsRecord();
                stats.Status = PasClientMessage.ProxyStatisticsRecord.EConnectStatus.ProbedAndConnected;
                stats.Proxy = Proxy;
                stats.ServiceName = ServiceName;
                stats.AppliedNrOfProbePackets = AppliedNrOfProbePackets;
                stats.AppliedPayloadSizeBytes = AppliedPayloadSizeBytes;
                stats.AppliedMaxRoundtripThresholdMs = AppliedMaxRoundtripThresholdMs;
                stats.AppliedMaxDelayThresholdMs = AppliedMaxDelayThresholdMs;
                stats.MeasuredRoundtripMs = MeasuredRoundtripMs;
                stats.MeasuredDelayMs = MeasuredDelayMs;
                stats.AverageDelayMs = AverageDelay;
                stats.StandardDeviation = StandardDeviation;
            }
        }

        /// <summary>
        /// Counts the report first, then appends it. Returns the new record, already in the list,
        /// so the caller fills it in place.
        /// </summary>
        private Stats CreateAndAddNewStatsRecord()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, null))
            {
                UntruncatedSize++;
                Stats stats = new Stats();
                Statistics.Add(stats);
                // The count exceeds the limit by at most one here, since every add is checked, so
                // a single RemoveAt(0) brings the list back to 32 and sets Truncated; e.g. the
                // 33rd record removes the first.
                if (Statistics.Count > MAX_RECORDS)
                {
                    Statistics.RemoveAt(0);
                    Truncated = true;
                }
                else if (Statistics.Count == 1)
                {
                    // The count reaches 1 only on the first add after a Clear, since truncation
                    // never lowers it below 32.
                    Timestamp = DateTime.Now;
                }
                return stats;
            }
        }
    }
}
