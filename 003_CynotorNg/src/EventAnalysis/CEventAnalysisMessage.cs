namespace Messages
{
    using System;

    /// <summary>
    /// Event analysis message: one business event with its features, sent by
    /// cynotor.ng.eventanalysis.client.Send over UDP to an event analysis collector.
    /// </summary>
    public class CEventAnalysisMessage : Cynotor.Ng.Messaging.CMessage
    {
        /// <summary>
        /// Event type information element.
        /// </summary>
        public CEventAnalysisMessage.EventType ieEventType;

        /// <summary>
        /// Sequence number information element.
        /// </summary>
        public CEventAnalysisMessage.SequenceNumber ieSequenceNumber;

        /// <summary>
        /// Originator information element.
        /// </summary>
        public CEventAnalysisMessage.Originator ieOriginator;

        /// <summary>
        /// IE containing string based features
        /// </summary>
        public Cynotor.Ng.Messaging.CIEArray<CEventAnalysisMessage.StringFeatures> ieStringFeatures;

        /// <summary>
        /// IE containing int based features
        /// </summary>
        public Cynotor.Ng.Messaging.CIEArray<CEventAnalysisMessage.IntFeatures> ieIntFeatures;

        /// <summary>
        /// IE containing int64 based features
        /// </summary>
        public Cynotor.Ng.Messaging.CIEArray<CEventAnalysisMessage.Int64Features> ieInt64Features;

        /// <summary>
        /// IE containing uint based features
        /// </summary>
        public Cynotor.Ng.Messaging.CIEArray<CEventAnalysisMessage.UnsignedIntFeatures> ieUnsignedIntFeatures;

        /// <summary>
        /// IE containing ipaddr based features
        /// </summary>
        public Cynotor.Ng.Messaging.CIEArray<CEventAnalysisMessage.IPAddressFeatures> ieIPAddressFeatures;

        /// <summary>
        /// IE containing datetime based features
        /// </summary>
        public Cynotor.Ng.Messaging.CIEArray<CEventAnalysisMessage.DateTimeFeatures> ieDateTimeFeatures;

        /// <summary>
        /// Constructor
        /// </summary>
        public CEventAnalysisMessage()
        {
        }

        /// <summary>
        /// Event type
        /// </summary>
        public class EventType : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// The business event type
            /// </summary>
            public Cynotor.Ng.Messaging.CEnumField<Cynotor.Ng.EventAnalysis.EventType> eventType;
        }

        /// <summary>
        /// Sequence number, one higher for every event the sender sends
        /// </summary>
        public class SequenceNumber : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Sequence number
            /// </summary>
            public Cynotor.Ng.Messaging.CUIntField sequenceNumber;
        }

        /// <summary>
        /// Sending machine and application
        /// </summary>
        public class Originator : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// Machine name
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField machineName;

            /// <summary>
            /// Application name
            /// </summary>
            public Cynotor.Ng.Messaging.CStringField applicationName;

            /// <summary>
            /// Application instance number
            /// </summary>
            public Cynotor.Ng.Messaging.CIntField applicationInstance;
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
    }
}
