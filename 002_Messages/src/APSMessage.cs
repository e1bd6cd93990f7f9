/*
 * Defines the APS message as a CMessage subclass whose public fields each hold one nested CIE
 * element: alarm requests and alarm data, alarm state and settings notices, and requests and
 * responses for average data. Each element class groups typed field objects that are created
 * inline, so a fresh message already has every element object in place rather than null. Several
 * elements override ToString to give a readable summary of their fields. The two request types and
 * AverageData fall back to the base text if formatting throws. NullableDecimal pairs a decimal
 * field with the Present flag so that a missing value and zero can be told apart.
 */
using System;
using Cynotor.Ng.Messaging;

namespace Messages
{
    public class APSMessage : CMessage
    {
        public RequestForAllAlarms          ieRequestForAllAlarms = new RequestForAllAlarms();
        public RequestForAlarms             ieRequestForAlarms = new RequestForAlarms();
        public AlarmData                    ieAlarmData = new AlarmData();
        public AlarmState                   ieAlarmState = new AlarmState();
        public AlarmSettingsReloaded        ieAlarmSettingsReloaded = new AlarmSettingsReloaded();
        public UpdateAlarmSettings          ieUpdateAlarmSettings = new UpdateAlarmSettings();
        public RequestForAverageData        ieRequestForAverageData = new RequestForAverageData();
        public AverageDataResponse          ieAverageDataResponse = new AverageDataResponse();

        /// <summary>
        /// Declares no fields, so it carries nothing beyond the element itself.
        /// </summary>
        public class RequestForAllAlarms : CIE
        {
        }

        /// <summary>
        /// Carries the same five fields as RequestForAverageData, and its ToString output has the
        /// same layout.
        /// </summary>
        public class RequestForAlarms : CIE
        {
            public CInt64Field sourceId = new CInt64Field();
            public CIntField modelId = new CIntField();
            public CDateTimeField endTime = new CDateTimeField();
            public CIntField windowInMinutes = new CIntField();
            public CBoolField slidingWindow = new CBoolField();

            public override string ToString()
            {
                // Any exception while formatting is caught and answered with the base ToString
                // text instead of reaching the caller.
                try
                {
                    // Doubled braces are literal braces in string.Format, so the result reads like
                    // {sourceId => ..., modelId => ...}, {endTime => ..., windowInMinutes => ...,
                    // slidingWindow => ...}, with each field shown by its own ToString.
                    return string.Format(
                        "{{sourceId => {0}, modelId => {1}}}, {{endTime => {2}, windowInMinutes => {3}, slidingWindow => {4}}}",
                        this.sourceId, this.modelId, this.endTime, this.windowInMinutes, this.slidingWindow);
                }
                catch
                {
                    return base.ToString();
                }
            }
        }

        public class AlarmData : CIE
        {
            /// <summary>
            /// Values number from 0, so eNoAlarm is the enum's zero value and eHighAlarm is 2.
            /// </summary>
            public enum EState
            {
                eNoAlarm,
                eLowAlarm,
                eHighAlarm
            }

            /// <summary>
            /// Describes one alarm for a source and model: its state, a description, begin and end
            /// times and an ignore flag.
            /// </summary>
            public class AlarmEntity : CIE
            {
                public CInt64Field sourceId = new CInt64Field();
                public CStringField description = new CStringField();
                public CIntField modelId = new CIntField();
                public CEnumField<EState> state = new CEnumField<EState>();
                public CDateTimeField beginAlarmUtc = new CDateTimeField();
                public CDateTimeField endAlarmUtc = new CDateTimeField();
                public CBoolField ignore = new CBoolField();
                /// <summary>
                /// Unlike the request types there is no catch here, so an exception from formatting
                /// reaches the caller; the two times are given a dd-MM-yyyy HH:mm:ss format.
                /// </summary>
                public override string ToString()
                {
                    return string.Format("AlarmEntity: sourceId={0},description={1},modelId={2} => state= {3} (ignore= {4}) -> period={5:dd-MM-yyyy HH:mm:ss} to {6:dd-MM-yyyy HH:mm:ss}",
                        this.sourceId, this.description, this.modelId, this.state, this.ignore, this.beginAlarmUtc, this.endAlarmUtc);
                }
            }

            public CIEArray<AlarmEntity> ieAlarms = new CIEArray<AlarmEntity>();
        }

        public class AlarmState : CIE
        {
            public CBoolField isInAlarm = new CBoolField();
        }

        public class AlarmSettingsReloaded : CIE
        {
            public CInt64Field sourceId = new CInt64Field();
        }

        public class UpdateAlarmSettings : CIE
        {
            public CBoolField updateIgnore = new CBoolField();
        }

        /// <summary>
        /// Same fields and ToString as RequestForAlarms, but a separate type, so each request has
        /// its own element in the message.
        /// </summary>
        public class RequestForAverageData : CIE
        {
            public CInt64Field sourceId = new CInt64Field();
            public CIntField modelId = new CIntField();
            public CDateTimeField endTime = new CDateTimeField();
            public CIntField windowInMinutes = new CIntField();
            public CBoolField slidingWindow = new CBoolField();

            public override string ToString()
            {
                try
                {
                    return string.Format(
                        "{{sourceId => {0}, modelId => {1}}}, {{endTime => {2}, windowInMinutes => {3}, slidingWindow => {4}}}",
                        this.sourceId, this.modelId, this.endTime, this.windowInMinutes, this.slidingWindow);
                }
                catch
                {
                    return base.ToString();
                }
            }
        }

        public class AverageDataResponse : CIE
        {
            /// <summary>
            /// One time point of the response; each of the four values is a NullableDecimal, so it
            /// can be absent without reading as zero.
            /// </summary>
            public class AverageData : CIE
            {
                public CDateTimeField time = new CDateTimeField();
                public NullableDecimal current = new NullableDecimal();
                public NullableDecimal historic = new NullableDecimal();
                public NullableDecimal low = new NullableDecimal();
                public NullableDecimal high = new NullableDecimal();
                public override string ToString()
                {
                    try
                    {
                        // Present values are written with four decimals, so 1.5 prints as 1.5000;
                        // an absent value passes null, which string.Format renders as empty text,
                        // giving for example current=, historic=1.5000.
                        return string.Format("AverageData: time={0:dd-MM-yyyy HH:mm:ss} => current={1}, historic={2}, low={3}, high={4}",
                            this.time,
                            this.current.Present ? this.current.DecimalValue.Value.ToString("0.0000") : (String)null,
                            this.historic.Present ? this.historic.DecimalValue.Value.ToString("0.0000") : (String)null,
                            this.low.Present ? this.low.DecimalValue.Value.ToString("0.0000") : (String)null,
                            this.high.Present ? this.high.DecimalValue.Value.ToString("0.0000") : (String)null);
                    }
                    catch
                    {
                        return base.ToString();
                    }
                }
            }

            public CInt64Field sourceId = new CInt64Field();
            public CIntField modelId = new CIntField();
            public CIEArray<AverageData> ieAverageData = new CIEArray<AverageData>();
            /// <summary>
            /// Reports only the number of data points, not the points themselves, so the summary's
            /// length does not grow with the response.
            /// </summary>
            public override string ToString()
            {
                return string.Format("source/model: {0}/{1} -> data: count={2}", this.sourceId, this.modelId, this.ieAverageData.Count);
            }
        }

        /// <summary>
        /// Wraps a CDecimalField together with the Present flag inherited from CIE, so absence and
        /// zero stay distinct; the implicit operators below convert in both directions.
        /// </summary>
        public class NullableDecimal : CIE
        {
            public CDecimalField DecimalValue = new CDecimalField();

            /// <summary>
            /// A null input gives Present false with DecimalValue set to zero; 2.5m gives Present
            /// true with DecimalValue 2.5.
            /// </summary>
            public static implicit operator NullableDecimal(decimal? value)
            {
                return new NullableDecimal { Present = value.HasValue, DecimalValue = value ?? decimal.Zero };
            }

            /// <summary>
            /// Works like the decimal? conversion but takes a double?; null again stores zero with
            /// Present false.
            /// </summary>
            public static implicit operator NullableDecimal(double? value)
            {
                return new NullableDecimal { Present = value.HasValue, DecimalValue = value ?? 0 };
            }

            /// <summary>
            /// Decides by Present, not by the stored number: a value built from null holds 0 yet
            /// converts back to null, not 0.
            /// </summary>
            public static implicit operator decimal?(NullableDecimal value)
            {
                if (value.Present == false)
                {
                    return null;
                }

                return value.DecimalValue;
            }

            public static implicit operator double?(NullableDecimal value)
            {
                if (value.Present == false)
                {
                    return null;
                }

                return Convert.ToDouble(value.DecimalValue);
            }
        }
    }
}
