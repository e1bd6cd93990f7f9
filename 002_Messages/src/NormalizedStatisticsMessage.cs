/*
 * Declares the information elements of a statistics message: requests for a statistic over a
 * window of intervals ending at a given time, responses with data points, the covered range and
 * nested progress, a refresh over a begin/end span answered by a bare data point list, and a
 * cumulative update that sends batches of summed values per statistic and gets one result per
 * statistic back.
 */
using System;
using Cynotor.Ng.Messaging;

namespace Messages
{
    public class NormalizedStatisticsMessage:CMessage
    {
        /// <summary>
        /// Progress nests through childProgresses, so a tree of sub-tasks can each report their own
        /// percentage and text.
        /// </summary>
        public class Progress:CIE
        {
            public CUIntField percentageDone;
            public CStringField descriptionText;

            public CIEArray<NormalizedStatisticsMessage.Progress> childProgresses;

            public override string ToString()
            {
                // The child count reads -1 when childProgresses is null and 0 when the array
                // exists but is empty, so the log line tells an absent list from an empty one; the
                // array is cast to List only to read Count.
                return string.Format("Percentage done => {0} - DescriptionText => {1} - ChildProgressCount => {2}",
                                     percentageDone,
                                     descriptionText,
                                     childProgresses == null ? -1 : ((System.Collections.Generic.List<NormalizedStatisticsMessage.Progress>)childProgresses).Count);
            }
        }
        public class GetStatistics:CIE
        {
            public CInt64Field statisticsIdentifier;
            public CDateTimeField endTime;
            public CIntField windowInIntervals;
            public CIntField intervalInMinutes;

            public CBoolField slidingWindow; // On server for now only alligned on x-axis
            public CStringField externalReference;
            public CBoolField normalise;
            public CBoolField onlyFinalResult;

            public override string ToString()
            {
                try
                {
                    // Doubled braces print literal braces, so identifier 42 yields text starting
                    // "{42} {endTime:" and ending with "}". Each field is formatted through its
                    // own ToString, and any exception while formatting returns the base text
                    // instead of reaching the caller.
                    return string.Format("{{{0}}} {{endTime: {1} windowInIntervals: {2} intervalInMinutes: {3} slidingWindow: {4} externalReference: {5} normalise: {6} onlyFinalResult: {7}}}", statisticsIdentifier,
                                         endTime, windowInIntervals, intervalInMinutes, slidingWindow, externalReference, normalise, onlyFinalResult);
                }
                catch
                {
                    return base.ToString();
                }
            }
        }
        public class DataPoint:CIE
        {
            public CDateTimeField time;
            public CDecimalField value;

            public override string ToString()
            {
                try
                {
                    // The field is cast to DateTime and printed day-month-year with a 24-hour
                    // clock, and the value keeps five decimals, so 3.2 prints as 3.20000; if the
                    // cast or reading the value throws, the catch returns the base text.
                    DateTime dtTime = (DateTime)time;

                    return string.Format("[{0}/{1}]", dtTime.ToString("dd-MM-yyyy HH:mm:ss"), value.Value.ToString("0.00000"));
                }
                catch
                {
                    return base.ToString();
                }
            }
        }
        public class Range:CIE
        {
            public CDateTimeField beginTime;
            public CDateTimeField endTime;

            public override string ToString()
            {
                try
                {
                    // Both ends use the same format as DataPoint, joined by a spaced dash; a throw
                    // on either cast returns the base text.
                    DateTime dtBegin = (DateTime)beginTime;
                    DateTime dtEnd = (DateTime)endTime;

                    return string.Format("{0} - {1}", dtBegin.ToString("dd-MM-yyyy HH:mm:ss"), dtEnd.ToString("dd-MM-yyyy HH:mm:ss"));
                }
                catch
                {
                    return base.ToString();
                }
            }
        }
        public class GetStatisticsResponse:CIE
        {
            public CStringField externalReference;
            public CIEArray<NormalizedStatisticsMessage.DataPoint> dataPoints;
            public NormalizedStatisticsMessage.Range range;

            public NormalizedStatisticsMessage.Progress progress;
        }
        public class RefreshStatisticsRequest:CIE
        {
            public CInt64Field statisticsIdentifier;
            public CDateTimeField beginTime;
            public CDateTimeField endTime;
            public CBoolField replyUpdatedDataPoints;
        }
        public class CumulativeUpdate:CIE
        {
            public class Request:CIE
            {
                public class StatisticUpdate:CIE
                {
                    public class Data:CIE
                    {
                        /// <summary>
                        /// Static, so it belongs to the type and is not a field of each data entry;
                        /// -1 lies below any real count.
                        /// </summary>
                        public static long NoCountProvided = -1;
                        public CDateTimeField utcTime;
                        public CInt64Field sum;
                        public CInt64Field count;
                    }
                    public CInt64Field statisticsIdentifier;
                    /// <summary>
                    /// Each statistic update pairs one identifier with a list of timestamped sum
                    /// and count entries, and a request groups many such updates under one batch
                    /// reference.
                    /// </summary>
                    public CIEArray<NormalizedStatisticsMessage.CumulativeUpdate.Request.StatisticUpdate.Data> cumulativeData;
                }
                public CStringField externalUniqueBatchReference;
                public CIEArray<NormalizedStatisticsMessage.CumulativeUpdate.Request.StatisticUpdate> statisticsUpdates;
            }
            public class Response:CIE
            {
                public class BatchStatistic:CIE
                {
                    public CInt64Field statisticsIdentifier;
                    public CStringField externalUniqueBatchReference;
                    public CBoolField success;
                    public CStringField message;
                }
                /// <summary>
                /// Results come back per statistic, each with its identifier, the batch reference,
                /// a success flag and a message.
                /// </summary>
                public CIEArray<NormalizedStatisticsMessage.CumulativeUpdate.Response.BatchStatistic> batchStatisticsResults;
            }
            public NormalizedStatisticsMessage.CumulativeUpdate.Request request;
            public NormalizedStatisticsMessage.CumulativeUpdate.Response response;
        }

        public CIEArray<NormalizedStatisticsMessage.GetStatistics> ieGetStatisticsRequest;

        public CIEArray<NormalizedStatisticsMessage.GetStatisticsResponse> ieGetStatisticsResponse;

        public NormalizedStatisticsMessage.RefreshStatisticsRequest ieRefreshStatisticsRequest;

        /// <summary>
        /// A refresh is a single request but its answer is a plain list of data points, unlike
        /// GetStatistics, whose requests and responses are both arrays.
        /// </summary>
        public CIEArray<NormalizedStatisticsMessage.DataPoint> ieRefreshStatisticsResponse;

        public NormalizedStatisticsMessage.CumulativeUpdate cumulativeUpdate;
    }
}
