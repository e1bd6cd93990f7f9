/*
 * Runs an Elasticsearch bulk request in the background and reports its result through an
 * IElasticBulk callback. BulkImplementation.Start wraps the caller's arguments in a BulkInstance,
 * starts it, and returns it as systemReference; Cancel later casts that same object back.
 * BulkInstance.Start fetches the client on the caller's thread, then hands the request and the
 * callback to a worker started through cynotor.ng.threadpool. The callback and Cancel share the
 * Interface field under Synchronization.Lock. Once Cancel has cleared it, the callback is skipped.
 */
namespace Cynotor.Ng.Database.Elastic.Query.Private
{
    using System;
    using LogTrace;
    using Nest;

    /// <summary>
    /// Common Implementation for the Elasticsearch bulk
    /// </summary>
    internal class BulkImplementation : Cynotor.Ng.Database.Elastic.Query.Bulk
    {
        /// <summary>
        /// A singleton instance.
        /// </summary>
        public static BulkImplementation Instance { get; } = new BulkImplementation();

        /// <summary>
        /// The constructor is private, so Instance is the only object of this class.
        /// </summary>
        private BulkImplementation()
        {
        }

        /// <summary>
        /// Start an Elasticsearch bulk request.
        /// </summary>
        /// <param name="operations">
        /// All the actions in a bulk 
        /// </param>
        /// <param name="clientReference">
        /// client reference.
        /// </param>
        public void Start(object systemReferenceElastic, IElasticBulk itf, object clientReference,
            out object systemReference, System.Collections.Generic.IEnumerable<IBulkOperation> operations)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Elastic))
            {
                // systemReferenceElastic must be an ElasticInstance, or the cast throws
                // InvalidCastException before anything starts.
                BulkInstance instance = new BulkInstance((Cynotor.Ng.Database.Elastic.Private.ElasticInstance)systemReferenceElastic, itf, clientReference, operations);
                instance.Start();
                // The reference is assigned only after Start has launched the work. The callback
                // identifies the request by passing the BulkInstance itself, which is this same
                // object.
                systemReference = instance;
            }
        }

        /// <summary>
        /// Cancel.
        /// </summary>
        public void Cancel(object systemReference)
        {
            // systemReference must be the object Start returned. Any other type makes the cast
            // throw.
            using (CLogTrace.FwFunctionEntry(Activity.Elastic))
            {
                ((BulkInstance)systemReference).Cancel();
            }
        }

    }

    /// <summary>
    /// A interface instance for multiple bulk operations on the elastic-search.
    /// </summary>
    internal class BulkInstance
    {
        private Cynotor.Ng.Database.Elastic.Private.ElasticInstance Parent;
        /// <summary>
        /// Set to null by Cancel. It is read and cleared only under Synchronization.Lock.
        /// </summary>
        private IElasticBulk Interface;
        private System.Object ClientReference;
        /// <summary>
        /// This is only copied into a List when the worker thread builds the request, so it is
        /// enumerated on that thread and not during Start.
        /// </summary>
        private System.Collections.Generic.IEnumerable<IBulkOperation> Operations;

        public BulkInstance(Cynotor.Ng.Database.Elastic.Private.ElasticInstance parent, IElasticBulk itf, System.Object clientReference, System.Collections.Generic.IEnumerable<IBulkOperation> operations)
        {
            this.Parent = parent;
            this.Interface = itf;
            this.ClientReference = clientReference;
            this.Operations = operations;
        }
        /// <summary>
        /// Start this index instance.
        /// </summary>
        public void Start()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Elastic, this))
            {
                Nest.ElasticClient ElasticClient;
                try
                {
                    // A missing client is reported through the callback with a null response
                    // instead of being thrown to the caller. Exceptions other than
                    // InvalidOperationException still leave Start.
                    ElasticClient = Parent.GetClient();
                }
                catch (InvalidOperationException)
                {
                    ElasticClient = null;
                }

                //threadpool that handles the bulk elastic search client.
                cynotor.ng.threadpool.StartThread("ElasticBulk", delegate
                {
                    // With no client there is nothing to send, so the caller is told right away.
                    if (ElasticClient == null)
                    {
                        // The lock makes the null check and the call atomic with respect to
                        // Cancel.
                        using (Synchronization.Lock())
                        {
                            if (Interface != null)
                            {
                                using (CLogTrace.FwFunctionEntry(Activity.Elastic, this))
                                {
                                    // A null response marks this no-client case. The failure path
                                    // below never passes null.
                                    Interface.IElasticBulkResponse(this, ClientReference, null);
                                }
                            }
                        }

                        return;
                    }

                    //refresh after the full bulk has been indexed. 
                    var bulkRequest = new BulkRequest
                    {
                        Refresh = Elasticsearch.Net.Refresh.True,
                        WaitForActiveShards = "1",
                        Operations = new System.Collections.Generic.List<IBulkOperation>(Operations)
                    };
                    BulkResponse bulkResult;
                    try
                    {
                        // The request is synchronous on the worker thread. Refresh=True and
                        // WaitForActiveShards="1" make Elasticsearch refresh after the whole bulk
                        // is indexed and wait for one active shard copy.
                        bulkResult = ElasticClient.Bulk(bulkRequest);
                    }
                    catch(Exception)
                    {
                        // Any exception becomes an empty BulkResponse, so callers get a non-null
                        // object whenever a client existed.
                        bulkResult = new BulkResponse();
                    }
                    
                    using (Synchronization.Lock())
                    {
                        // Interface is checked again because Cancel may have run while the request
                        // was in flight.
                        if (Interface != null)
                        {
                            using (CLogTrace.FwFunctionEntry(Activity.Elastic, this))
                            {
                                Interface.IElasticBulkResponse(this, ClientReference, bulkResult);
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Cancel this instance.
        /// </summary>
        public void Cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Elastic, this))
            {
                using (Synchronization.Lock())
                {
                    // Cancel does not abort a request already sent; it only stops the callback.
                    // Calling it more than once just sets null again.
                    Interface = null;
                }
            }
        }
    }
}
