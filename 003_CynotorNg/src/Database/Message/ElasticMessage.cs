/*
 * Builds an Elasticsearch indexing message in the shared PrivateElasticMessage singleton and sends
 * it over the messaging queue. Every member reads or writes that one instance, so constructing a
 * new ElasticMessage wipes whatever an earlier one filled in. The intended sequence is: construct
 * (clear and stamp client identification), call AddElasticIndexMessage, set NotBulkable or
 * IgnoreDuplicate as needed, then Send.
 */
namespace Cynotor.Ng.Database.Message
{
    using LogTrace;
    using Messaging;

    /// <summary>
    /// Message for elastic database application communication.
    /// </summary>
    public class ElasticMessage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ElasticMessage()
        {
            // Clearing first removes the index, id and flag elements left over from a previous
            // message.
            Private.PrivateElasticMessage.Instance.Clear();
            Private.PrivateElasticMessage.Instance.ieClientIdentification.Present = true;
            // Produces "Name[Instance] @ Machine (Version)" from the application settings and the
            // host name.
            Private.PrivateElasticMessage.Instance.ieClientIdentification.sClientIdentification = string.Format("{0}[{1}] @ {2} ({3})", cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstance, System.Environment.MachineName, cynotor.ng.ApplicationVersion);
            Private.PrivateElasticMessage.Instance.ieClientIdentification.sClientProcessName = cynotor.ng.ApplicationName;
        }

        /// <summary>
        /// Get the message.
        /// </summary>
        public Private.PrivateElasticMessage GetMessage
        {
            get
            {
                // This is the shared singleton, so it also reflects changes made later through any
                // other ElasticMessage.
                return Private.PrivateElasticMessage.Instance;
            }
        }

        /// <summary>
        /// Add a index.
        /// </summary>
        public ElasticIndex AddElasticIndexMessage(string sJson, string sOperator, string sDefaultIndex, string sType, string sId = null)
        {
            // The returned object holds no data of its own: its constructor writes straight into
            // the singleton. A second call overwrites the first index.
            return new ElasticIndex(sJson, sOperator, sDefaultIndex, sType, sId);
        }

        /// <summary>
        /// Not Bulkable flag.
        /// </summary>
        public bool NotBulkable
        {
            get
            {
                // The flag is just the presence of an element with no fields.
                return Private.PrivateElasticMessage.Instance.ieNotBulkable.Present;
            }
            set
            {
                Private.PrivateElasticMessage.Instance.ieNotBulkable.Present = value;
            }
        }

        /// <summary>
        /// Ignore duplicate flag.
        /// </summary>
        public bool IgnoreDuplicate
        {
            get
            {
                return Private.PrivateElasticMessage.Instance.ieIgnoreDuplicate.Present;
            }
            set
            {
                Private.PrivateElasticMessage.Instance.ieIgnoreDuplicate.Present = value;
            }
        }


        /// <summary>
        /// Send the message.
        /// </summary>
        public void Send(string sMQDestination, string sDescription = "ElasticMessage", bool bTraceMessage = true)
        {
            using (CLogTrace.FwFunctionEntry(Activity.MsMQ))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.MsMQ, "MQ-Destination", sMQDestination);
                // Same pattern as the client identification, but sDescription takes the place of
                // the application version.
                string sLabel = string.Format("{0}[{1}] @ {2} ({3})", cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstance, System.Environment.MachineName, sDescription);
                // Sends the singleton's current contents, so whatever was filled since the last
                // constructor call goes out.
                cynotor.ng.msmq.Send(sMQDestination, Private.PrivateElasticMessage.Instance, sLabel, bTraceMessage);
            }
        }

        /// <summary>
        /// An index.
        /// </summary>
        public class ElasticIndex
        {
            internal ElasticIndex(string sJson, string sOperator, string sDefaultIndex, string sType, string sId)
            {
                Private.PrivateElasticMessage.Instance.ieElasticIndex.Present = true;
                Private.PrivateElasticMessage.Instance.ieElasticIndex.sJsonData = sJson;
                Private.PrivateElasticMessage.Instance.ieElasticIndex.sOperator = sOperator;
                Private.PrivateElasticMessage.Instance.ieElasticIndex.sDefaultIndex = sDefaultIndex;
                Private.PrivateElasticMessage.Instance.ieElasticIndex.sType = sType;
                // Without an id the id element keeps its current state, which is absent after the
                // constructor's Clear.
                if (sId != null)
                {
                    Private.PrivateElasticMessage.Instance.ieElasticIndexId.Present = true;
                    Private.PrivateElasticMessage.Instance.ieElasticIndexId.sId = sId;
                }
            }
        }
    }
}
