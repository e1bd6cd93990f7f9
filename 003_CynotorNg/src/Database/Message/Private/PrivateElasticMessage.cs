namespace Cynotor.Ng.Database.Message.Private
{
    using System;
    using Messaging;

    /// <summary>
    /// Message for elastic database application communication.
    /// </summary>
    public class PrivateElasticMessage : CMessage
    {
        /// <summary>
        /// The pre-allocated message singleton.
        /// </summary>
        private static PrivateElasticMessage _instance = new PrivateElasticMessage();
        /// <summary>
        /// Index a message.
        /// </summary>
        public ElasticIndex ieElasticIndex;
        /// <summary>
        /// Index id.
        /// </summary>
        public ElasticIndexId ieElasticIndexId;
        /// <summary>
        /// Client ID.
        /// </summary>
        public ClientIdentification ieClientIdentification;
        /// <summary>
        /// Not Bulkable flag.
        /// </summary>
        public NotBulkable ieNotBulkable;
        /// <summary>
        /// Ignore duplicate flag.
        /// </summary>
        public IgnoreDuplicate ieIgnoreDuplicate;

        /// <summary>
        /// An index.
        /// </summary>
        public class ElasticIndex : CIE
        {
            /// <summary>
            /// Default index.
            /// </summary>
            public CStringField sDefaultIndex;
            /// <summary>
            /// Type.
            /// </summary>
            public CStringField sType;
            /// <summary>
            /// Operator. 
            /// </summary>
            public CStringField sOperator;
            /// <summary>
            /// Json Object.
            /// </summary>
            public CStringField sJsonData;
        }

        /// <summary>
        /// An indexid.
        /// </summary>
        public class ElasticIndexId : CIE
        {
            /// <summary>
            /// The Id.
            /// </summary>
            public CStringField sId;
        }
        /// <summary>
        /// An client identification.
        /// </summary>
        public class ClientIdentification : CIE
        {
            /// <summary>
            /// Client identification string.
            /// </summary>
            public CStringField sClientIdentification;
            /// <summary>
            /// Client application name.
            /// </summary>
            public CStringField sClientProcessName;
        }

        /// <summary>
        /// An NotBulkable flag.
        /// </summary>
        public class NotBulkable : CIE
        {
        }

        /// <summary>
        /// An IgnoreDuplicate flag.
        /// </summary>
        public class IgnoreDuplicate : CIE
        {
        }


        /// <summary>
        /// Access to the one and only instance.
        /// </summary>
        public static PrivateElasticMessage Instance
        {
            get
            {
                // Every caller gets this same object, so building two messages at the same time on
                // different threads mixes their fields.
                return _instance;
            }
        }
    }
}
