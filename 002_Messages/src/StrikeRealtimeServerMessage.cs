namespace Messages
{
    using System;

    /// <summary>
    /// Description of a DotNetCS Messaging message.
    /// </summary>
    public class StrikeRealtimeServerMessage : Cynotor.Ng.Messaging.CMessage
    {
        /// <summary>
        /// Feature extraction information element.
        /// </summary>
        public StrikeRealtimeServerMessage.FeatureExtraction ieFeatureExtraction;

        /// <summary>
        /// Empty constructor.
        /// </summary>
        public StrikeRealtimeServerMessage()
        {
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
        /// Feature extraction
        /// </summary>
        public class FeatureExtraction : Cynotor.Ng.Messaging.CIE
        {
            /// <summary>
            /// The request
            /// </summary>
            public StrikeRealtimeServerMessage.FeatureExtraction.Request ieRequest;

            /// <summary>
            /// The response
            /// </summary>
            public StrikeRealtimeServerMessage.FeatureExtraction.Response ieResponse;

            /// <summary>
            /// Feature extraction request
            /// </summary>
            public class Request : Cynotor.Ng.Messaging.CIE
            {
                /// <summary>
                /// User Name
                /// </summary>
                public Cynotor.Ng.Messaging.CStringField userName;
            }

            /// <summary>
            /// Feature extraction response
            /// </summary>
            public class Response : Cynotor.Ng.Messaging.CIE
            {
                /// <summary>
                /// IE containing string based features
                /// </summary>
                public Cynotor.Ng.Messaging.CIEArray<StrikeRealtimeServerMessage.StringFeatures> ieStringFeatures;

                /// <summary>
                /// IE containing int based features
                /// </summary>
                public Cynotor.Ng.Messaging.CIEArray<StrikeRealtimeServerMessage.IntFeatures> ieIntFeatures;

                /// <summary>
                /// IE containing int64 based features
                /// </summary>
                public Cynotor.Ng.Messaging.CIEArray<StrikeRealtimeServerMessage.Int64Features> ieInt64Features;

                /// <summary>
                /// IE containing uint based features
                /// </summary>
                public Cynotor.Ng.Messaging.CIEArray<StrikeRealtimeServerMessage.UnsignedIntFeatures> ieUnsignedIntFeatures;

                /// <summary>
                /// IE containing ipaddr based features
                /// </summary>
                public Cynotor.Ng.Messaging.CIEArray<StrikeRealtimeServerMessage.IPAddressFeatures> ieIPAddressFeatures;

                /// <summary>
                /// IE containing datetime based features
                /// </summary>
                public Cynotor.Ng.Messaging.CIEArray<StrikeRealtimeServerMessage.DateTimeFeatures> ieDateTimeFeatures;

                /// <summary>
                /// IE containing decimal based features
                /// </summary>
                public Cynotor.Ng.Messaging.CIEArray<StrikeRealtimeServerMessage.DecimalFeatures> ieDecimalFeatures;
            }
        }
    }
}
