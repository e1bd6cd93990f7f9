namespace Messages
{
    using System;

    /// <summary>
    /// Description of a DotNetCS Messaging message.
    /// </summary>
    public class StreamQueryMessage : Cynotor.Ng.Messaging.CMessage
    {
        /// <summary>
        /// Query information element.
        /// </summary>
        public StreamQueryMessage.Query ieQuery;

        /// <summary>
        /// Histogram information element.
        /// </summary>
        public StreamQueryMessage.Histogram ieHistogram;

        /// <summary>
        /// Configuration information element.
        /// </summary>
        public StreamQueryMessage.TypeConfiguration ieTypeConfiguration;

        /// <summary>
        /// User identity information element.
        /// </summary>
        public StreamQueryMessage.UserIdentity ieUserIdentity;

        /// <summary>
        /// Running statements information element.
        /// </summary>
        public Cynotor.Ng.Messaging.CIEArray<StreamQueryMessage.Running> ieRunningStatements;

        /// <summary>
        /// Monitored performances information element.
        /// </summary>
        public Cynotor.Ng.Messaging.CIEArray<StreamQueryMessage.Performance> ieMonitoredPerformances;

        /// <summary>
        /// Constructor
        /// </summary>
        public StreamQueryMessage()
        {
        }

        /// <summary>
        /// EPL statement
        /// </summary>
        public class EPLStatement : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Statement
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField statement;
        }

        /// <summary>
        /// String based feature type
        /// </summary>
        public class StringFeatures : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Feature name
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField name;

            /// <summary>
            /// Value
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField value;
        }

        /// <summary>
        /// Int based feature type
        /// </summary>
        public class IntFeatures : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Feature name
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField name;

            /// <summary>
            /// Value
            /// </summary>
            public Cynotor.Ng.Messaging.CIntField value;
        }

        /// <summary>
        /// Int64 based feature type
        /// </summary>
        public class Int64Features : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Feature name
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField name;

            /// <summary>
            /// Value
            /// </summary>
            public Cynotor.Ng.Messaging.CInt64Field value;
        }

        /// <summary>
        /// UInt based feature type
        /// </summary>
        public class UnsignedIntFeatures : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Feature name
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField name;

            /// <summary>
            /// Value
            /// </summary>
            public Cynotor.Ng.Messaging.CUIntField value;
        }

        /// <summary>
        /// IPAddress based feature type
        /// </summary>
        public class IPAddressFeatures : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Feature name
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField name;

            /// <summary>
            /// Value
            /// </summary>
            public Cynotor.Ng.Messaging.CIpAddressField value;
        }

        /// <summary>
        /// DateTime based feature type
        /// </summary>
        public class DateTimeFeatures : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Feature name
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField name;

            /// <summary>
            /// Value
            /// </summary>
            public Cynotor.Ng.Messaging.CDateTimeField value;
        }

        /// <summary>
        /// Decimal based feature type
        /// </summary>
        public class DecimalFeatures : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Feature name
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField name;

            /// <summary>
            /// Value
            /// </summary>
            public Cynotor.Ng.Messaging.CDecimalField value;
        }

        /// <summary>
        /// Event
        /// </summary>
        public class Event : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// IE containing string based features
            /// </summary>
            public Cynotor.Ng.Messaging.CIEArray<StreamQueryMessage.StringFeatures> ieStringFeatures;

            /// <summary>
            /// IE containing int based features
            /// </summary>
            public Cynotor.Ng.Messaging.CIEArray<StreamQueryMessage.IntFeatures> ieIntFeatures;

            /// <summary>
            /// IE containing int64 based features
            /// </summary>
            public Cynotor.Ng.Messaging.CIEArray<StreamQueryMessage.Int64Features> ieInt64Features;

            /// <summary>
            /// IE containing uint based features
            /// </summary>
            public Cynotor.Ng.Messaging.CIEArray<StreamQueryMessage.UnsignedIntFeatures> ieUnsignedIntFeatures;

            /// <summary>
            /// IE containing ipaddr based features
            /// </summary>
            public Cynotor.Ng.Messaging.CIEArray<StreamQueryMessage.IPAddressFeatures> ieIPAddressFeatures;

            /// <summary>
            /// IE containing datetime based features
            /// </summary>
            public Cynotor.Ng.Messaging.CIEArray<StreamQueryMessage.DateTimeFeatures> ieDateTimeFeatures;

            /// <summary>
            /// IE containing decimal based features
            /// </summary>
            public Cynotor.Ng.Messaging.CIEArray<StreamQueryMessage.DecimalFeatures> ieDecimalFeatures;
        }

        /// <summary>
        /// Query update
        /// </summary>
        public class QueryUpdate : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// New events
            /// </summary>
            public Cynotor.Ng.Messaging.CIEArray<StreamQueryMessage.Event> ieNewEvents;

            /// <summary>
            /// Old events
            /// </summary>
            public Cynotor.Ng.Messaging.CIEArray<StreamQueryMessage.Event> ieOldEvents;
        }

        /// <summary>
        /// Query
        /// </summary>
        public class Query : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// The request
            /// </summary>
            public StreamQueryMessage.EPLStatement request;

            /// <summary>
            /// The response
            /// </summary>
            public Cynotor.Ng.Messaging.CIEArray<StreamQueryMessage.QueryUpdate> response;
        }

        /// <summary>
        /// Aggregation information
        /// </summary>
        public class Aggregation : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Type of aggregation
            /// </summary>
            public enum Type
            {
                /// <summary>
                /// Count
                /// </summary>
                Count,

                /// <summary>
                /// Average
                /// </summary>
                Average,

                /// <summary>
                /// Sum
                /// </summary>
                Sum,

                /// <summary>
                /// Min
                /// </summary>
                Min,

                /// <summary>
                /// Max
                /// </summary>
                Max
            }

            /// <summary>
            /// Feature name
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField featureName;

            /// <summary>
            /// Aggregation type
            /// </summary>
            public Cynotor.Ng.Messaging.CEnumField<StreamQueryMessage.Aggregation.Type> type;
        }

        /// <summary>
        /// Sql filter information
        /// </summary>
        public class SqlFilter : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Sql for filter
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField sqlWhere;
        }

        /// <summary>
        /// Histogram criteria
        /// </summary>
        public class HistogramCriteria : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Aggregation information
            /// </summary>
            public StreamQueryMessage.Aggregation aggregation;

            /// <summary>
            /// Series
            /// </summary>
            public Cynotor.Ng.Messaging.CFieldArray<Cynotor.Ng.Messaging.CStringField> series;

            /// <summary>
            /// Sql filter
            /// </summary>
            public StreamQueryMessage.SqlFilter sqlFilter;
        }

        /// <summary>
        /// Histogram data
        /// </summary>
        public class HistogramData : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// UtcTime
            /// </summary>
            public Cynotor.Ng.Messaging.CDateTimeField utcTime;

            /// <summary>
            /// Value
            /// </summary>
            public Cynotor.Ng.Messaging.CDecimalField value;
        }

        /// <summary>
        /// Histogram serie
        /// </summary>
        public class HistogramSerie : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Serie name
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField serieName;

            /// <summary>
            /// Data
            /// </summary>
            public Cynotor.Ng.Messaging.CIEArray<StreamQueryMessage.HistogramData> data;
        }

        /// <summary>
        /// Histogram update
        /// </summary>
        public class HistogramUpdate : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Type of aggregation and update
            /// </summary>
            public enum Type
            {
                /// <summary>
                /// Live update
                /// </summary>
                Live,

                /// <summary>
                /// Minute aggregation
                /// </summary>
                Minute,

                /// <summary>
                /// Hour aggregation
                /// </summary>
                Hour,

                /// <summary>
                /// Day aggregation
                /// </summary>
                Day,

                /// <summary>
                /// Week aggregation
                /// </summary>
                Week,

                /// <summary>
                /// Year aggregation
                /// </summary>
                Year,

                /// <summary>
                /// Total aggregation
                /// </summary>
                Total
            }

            /// <summary>
            /// Type of update
            /// </summary>
            public Cynotor.Ng.Messaging.CEnumField<StreamQueryMessage.HistogramUpdate.Type> type;

            /// <summary>
            /// Histogram series
            /// </summary>
            public Cynotor.Ng.Messaging.CIEArray<StreamQueryMessage.HistogramSerie> series;
        }

        /// <summary>
        /// Histogram
        /// </summary>
        public class Histogram : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// The request
            /// </summary>
            public StreamQueryMessage.HistogramCriteria request;

            /// <summary>
            /// The response
            /// </summary>
            public Cynotor.Ng.Messaging.CIEArray<StreamQueryMessage.HistogramUpdate> response;
        }

        /// <summary>
        /// Configuration value type
        /// </summary>
        public class ValueType : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Value type enumeration
            /// </summary>
            public enum Type
            {
                /// <summary>
                /// String data
                /// </summary>
                String,

                /// <summary>
                /// Integer data
                /// </summary>
                Int,

                /// <summary>
                /// Integer 64bit data
                /// </summary>
                Int64,

                /// <summary>
                /// Unsigned integer data
                /// </summary>
                UInt,

                /// <summary>
                /// IP address data
                /// </summary>
                IPAddress,

                /// <summary>
                /// Date time data
                /// </summary>
                DateTime
            }

            /// <summary>
            /// Name of value
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField name;

            /// <summary>
            /// Type of value
            /// </summary>
            public Cynotor.Ng.Messaging.CEnumField<StreamQueryMessage.ValueType.Type> type;

            /// <summary>
            /// The size of the value
            /// </summary>
            public Cynotor.Ng.Messaging.CUIntField count;
        }

        /// <summary>
        /// Query configuration of event type
        /// </summary>
        public class EventTypeConfiguration : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Event type name
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField name;

            /// <summary>
            /// The number of values without nested arrays
            /// </summary>
            public Cynotor.Ng.Messaging.CUIntField count;

            /// <summary>
            /// Configuration of the values
            /// </summary>
            public Cynotor.Ng.Messaging.CIEArray<StreamQueryMessage.ValueType> ieValueTypes;
        }

        /// <summary>
        /// Event type name
        /// </summary>
        public class EventTypeName : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Event type name
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField name;
        }

        /// <summary>
        /// Versioned configuration of event names
        /// </summary>
        public class VersionedConfiguration : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Time when the configuration was loaded, obtained from the folder name
            /// </summary>
            public Cynotor.Ng.Messaging.CDateTimeField time;

            /// <summary>
            /// A new instance of the configuration is created each time the configuration is changed
            /// </summary>
            public Cynotor.Ng.Messaging.CUIntField version;

            /// <summary>
            /// Configuration of all event types
            /// </summary>
            public Cynotor.Ng.Messaging.CIEArray<StreamQueryMessage.EventTypeConfiguration> eventTypeConfigurations;
        }

        /// <summary>
        /// Configuration
        /// </summary>
        public class TypeConfiguration : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// The request
            /// </summary>
            public StreamQueryMessage.EventTypeName request;

            /// <summary>
            /// The response
            /// </summary>
            public StreamQueryMessage.VersionedConfiguration response;
        }

        /// <summary>
        /// Peaked memory size information
        /// </summary>
        public class PeakedMemorySize : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Current memory size
            /// </summary>
            public Cynotor.Ng.Messaging.CInt64Field Current;

            /// <summary>
            /// Peak measured memory size
            /// </summary>
            public Cynotor.Ng.Messaging.CInt64Field Peak;
        }

        /// <summary>
        /// System memory information
        /// </summary>
        public class SystemMemory : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Paged system memory
            /// </summary>
            public Cynotor.Ng.Messaging.CInt64Field Paged;

            /// <summary>
            /// Non Paged system memory
            /// </summary>
            public Cynotor.Ng.Messaging.CInt64Field NonPage;
        }

        /// <summary>
        /// CPU usage information
        /// </summary>
        public class CPUUsage : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Total process uptime in seconds
            /// </summary>
            public Cynotor.Ng.Messaging.CUIntField TotalProcessTimeInSeconds;

            /// <summary>
            /// Total accumulated CPU usage in per 10 thousand
            /// </summary>
            public Cynotor.Ng.Messaging.CDecimalField TotalUsage;

            /// <summary>
            /// Current moving average if CPU usage in per 10 thousand
            /// </summary>
            public Cynotor.Ng.Messaging.CDecimalField Current;
        }

        /// <summary>
        /// Performance information
        /// </summary>
        public class Performance : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Paged memory information
            /// </summary>
            public StreamQueryMessage.PeakedMemorySize Paged;

            /// <summary>
            /// Virtual memory information
            /// </summary>
            public StreamQueryMessage.PeakedMemorySize Virtual;

            /// <summary>
            /// Working set memory information
            /// </summary>
            public StreamQueryMessage.PeakedMemorySize WorkingSet;

            /// <summary>
            /// System memory information
            /// </summary>
            public StreamQueryMessage.SystemMemory SystemMemorySize;

            /// <summary>
            /// CPU usage information
            /// </summary>
            public StreamQueryMessage.CPUUsage CPU;

            /// <summary>
            /// Time of measurements
            /// </summary>
            public Cynotor.Ng.Messaging.CDateTimeField MeasureTime;
        }

        /// <summary>
        /// String user identity
        /// </summary>
        public class UserIdentity : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Uri of user
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField UserURI;

            /// <summary>
            /// Client id
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField ClientId;
        }

        /// <summary>
        /// Running statement
        /// </summary>
        public class RunningStatement : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// The statement
            /// </summary>
            public StreamQueryMessage.EPLStatement Statement;

            /// <summary>
            /// Start time
            /// </summary>
            public Cynotor.Ng.Messaging.CDateTimeField StartTime;
        }

        /// <summary>
        /// Running
        /// </summary>
        public class Running : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// The identity
            /// </summary>
            public StreamQueryMessage.UserIdentity Identity;

            /// <summary>
            /// The statement
            /// </summary>
            public Cynotor.Ng.Messaging.CIEArray<StreamQueryMessage.RunningStatement> Statements;
        }
    }
}
