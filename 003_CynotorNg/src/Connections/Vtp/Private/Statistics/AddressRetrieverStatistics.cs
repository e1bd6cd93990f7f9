/*
 * Collects up to 32 address retrieval outcomes in one shared instance. Each outcome is a success
 * or a failure with a type, an address, an optional description and its creation time. The
 * outcomes are copied into the address retriever statistics element of an outgoing
 * PasClientMessage. Each report goes through CreateAndAddNewStatsRecord, which counts it and drops
 * the oldest entry once more than 32 are held. AddAllStatsToMessageAndClearStats exports the batch
 * and empties it for the next period.
 */
using System;
using System.Collections.Generic;
using Cynotor.Ng.Connections.Vtp.messages;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.Private.Statistics
{
    /// <summary>
    /// Singleton structure collecting Address Retriever function statistics.
    /// </summary>
    /// 
    internal class AddressRetrieverStatistics
    {
        // -------
        // Helper class grouping all statistics
        // 
        private class Stats
        {
            public PasClientMessage.AddressRetrieverStatisticsRecord.EType Type { get; set; }
            public PasClientMessage.AddressRetrieverStatisticsRecord.EStatus Status { get; set; }
            public string Address { get; set; }
            public string Description { get; set; }
            public DateTime Timestamp { get; set; }

            /// <summary>
            /// Type and Status start as Unspecified and Timestamp holds the moment the record is
            /// created. Address and Description stay null until a report method fills them, so a
            /// success record exports a null Description.
            /// </summary>
            public Stats()
            {
                Type = PasClientMessage.AddressRetrieverStatisticsRecord.EType.Unspecified;
                Status = PasClientMessage.AddressRetrieverStatisticsRecord.EStatus.Unspecified;
                Timestamp = DateTime.Now;
            }
        }
        // -------
        private const int MAX_RECORDS = 32;

        // The singleton instance
        private static readonly AddressRetrieverStatistics _Instance = new AddressRetrieverStatistics();
        public static AddressRetrieverStatistics Instance { get { return _Instance; } }

        /// <summary>
        /// Holds at most MAX_RECORDS entries, oldest first; index 0 is the entry dropped when the
        /// limit is exceeded.
        /// </summary>
        private List<Stats> Statistics = new List<Stats>();
        private bool Truncated;
        /// <summary>
        /// Counts every report since the last Clear, dropped ones included, so it can exceed the
        /// list count; e.g. 40 reports leave 32 records and a size of 40.
        /// </summary>
        private uint UntruncatedSize;
        /// <summary>
        /// Time of the first report since the last Clear; it is only exported when at least one
        /// record exists.
        /// </summary>
        private DateTime Timestamp;

        // Make sure the AddressRetrieverStatistics record is empty before use by first Clear()
        private AddressRetrieverStatistics() {}		

        // Will clear any records in the AddressRetrieverStatistics record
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

        public void ReportSuccess(PasClientMessage.AddressRetrieverStatisticsRecord.EType Type, string Address)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, null))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Vtp, "Type   ", Type);
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Vtp, "Address", Address);

                Stats stats = CreateAndAddNewStatsRecord();
                stats.Type = Type;
                stats.Address = Address;
                stats.Status = PasClientMessage.AddressRetrieverStatisticsRecord.EStatus.Success;
            }
        }	

        /// <summary>
        /// Description is stored in the record but, unlike Type and Address, is not passed to the
        /// trace.
        /// </summary>
        public void ReportFailed(PasClientMessage.AddressRetrieverStatisticsRecord.EType Type, string Address, string Description)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, null))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Vtp, "Type   ", Type);
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Vtp, "Address", Address);

                Stats stats = CreateAndAddNewStatsRecord();
                stats.Type = Type;
                stats.Address = Address;
                stats.Description = Description;
                stats.Status = PasClientMessage.AddressRetrieverStatisticsRecord.EStatus.Failed;
            }
        }	

        /// <summary>
        /// RecordList is indexed directly, so it must have room for Statistics.Count entries, up to
        /// 32; entries beyond that count are left untouched.
        /// </summary>
        public void AddAllStatsToMessageAndClearStats(PasClientMessage Message)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, null))
            {
                if (Statistics.Count > 0)
                {
                    Message.ieAddressRetrieverStatistics.Present = true;
                    Message.ieAddressRetrieverStatistics.Truncated = Truncated;
                    Message.ieAddressRetrieverStatistics.UntruncatedSize = UntruncatedSize;
                    Message.ieAddressRetrieverStatistics.Timestamp = Timestamp;

                    for (int i = 0; i < Statistics.Count; i++)
                    {
                        Message.ieAddressRetrieverStatistics.RecordList[i].Present = true;
                        Message.ieAddressRetrieverStatistics.RecordList[i].Type = Statistics[i].Type;
                        Message.ieAddressRetrieverStatistics.RecordList[i].Status = Statistics[i].Status;
                        Message.ieAddressRetrieverStatistics.RecordList[i].Address = Statistics[i].Address;
                        Message.ieAddressRetrieverStatistics.RecordList[i].Description = Statistics[i].Description;
                        Message.ieAddressRetrieverStatistics.RecordList[i].Timestamp = Statistics[i].Timestamp;
                    }
                }
                // Clear runs even when nothing was exported, so each call starts a new collection
                // period and resets Truncated and UntruncatedSize.
                Clear();
            }
        }

        private Stats CreateAndAddNewStatsRecord()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, null))
            {
                UntruncatedSize++;
                Stats stats = new Stats();
                Statistics.Add(stats);
                // With 33 records the first is removed, leaving 32 and marking the batch
                // truncated. The count never returns to 1 without a Clear, so Timestamp keeps the
                // first report's time.
                if (Statistics.Count > MAX_RECORDS)
                {
                    Statistics.RemoveAt(0);
                    Truncated = true;
                }
                else if (Statistics.Count == 1)
                {
                    Timestamp = DateTime.Now;
                }
                return stats;
            }
        }
    }
}
