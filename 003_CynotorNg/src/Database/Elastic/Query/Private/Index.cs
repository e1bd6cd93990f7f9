/*
 * Runs a single document index request for a client against a named Elastic instance.
 * IndexImplementation is the shared entry point: it takes the instance reference returned by the
 * Elastic Start, creates an IndexInstance and starts it at once. The instance takes the client
 * synchronously, sends the request on a pool thread, and reports success or error through
 * IElasticIndex under the synchronization lock. Cancel only stops that report, not the request.
 */
using System;
using System.Linq;
using log4net.Layout;
using Nest;
using Newtonsoft.Json;
using Cynotor.Ng.Database.Elastic.Private;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.ThreadPool;

namespace Cynotor.Ng.Database.Elastic.Query.Private
{
    internal class IndexImplementation : Index
    {
        public static IndexImplementation Instance { get; } = new IndexImplementation();

        private IndexImplementation()
        { }

        public void Start<T>(Object systemReferenceElastic, IElasticIndex itf, object clientReference, out Object systemReference, T @object, Func<IndexDescriptor<T>, IIndexRequest<T>> selector) where T : class
        {
            using (CLogTrace.FwFunctionEntry(Activity.Elastic))
            {
                // The cast requires the system reference from ElasticImplementation.Start; any
                // other object throws InvalidCastException.
                var instance = new IndexInstance<T>((ElasticInstance)systemReferenceElastic, itf, clientReference, @object, selector);
                instance.Start();
                // The pool thread may call back before this assignment, passing the same instance
                // as sender.
                systemReference = instance;
            }
        }

        public void Cancel(object systemReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Elastic))
            {
                ((IIndexInstance)systemReference).Cancel();
            }
        }
    }

    internal class IndexInstance<T> : IIndexInstance
        where T : class
    {
        private ElasticInstance Parent;
        private IElasticIndex Interface;
        private object ClientReference;
        private T Object;
        Func<IndexDescriptor<T>, IIndexRequest<T>> Selector;

        public IndexInstance(ElasticInstance parent, IElasticIndex itf, object clientReference, T @object, Func<IndexDescriptor<T>, IIndexRequest<T>> selector)
        {
            Parent = parent;
            Interface = itf;
            ClientReference = clientReference;
            Object = @object;
            Selector = selector;
        }

        public void Start()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Elastic, this))
            {
                Nest.ElasticClient client;
                try
                {
                    // Fetching the client here, on the caller's thread, fixes which configuration
                    // the request uses at Start time.
                    client = Parent.GetClient();
                }
                catch (InvalidOperationException)
                {
                    // A missing configuration becomes a null client, reported below as an error
                    // callback instead of an exception.
                    client = null;
                }


                cynotor.ng.threadpool.StartThread("ElasticSearch", () =>
                {
                    if (client == null)
                    {
                        using (Synchronization.Lock())
                        {
                            if (Interface != null)
                            {
                                using (CLogTrace.FwFunctionEntry(Activity.Elastic, this))
                                {
                                    Interface.IElasticIndexError(this, ClientReference, "Missing configuration");
                                }
                            }
                        }
                        return;
                    }
                    var result = client.Index<T>(Object, Selector);
                    using (Synchronization.Lock())
                    {
                        if (Interface != null)
                        {
                            using (CLogTrace.FwFunctionEntry(Activity.Elastic, this))
                            {
                                // Only a newly created document counts as success; any other
                                // result, such as Updated for an existing id, goes to the error
                                // callback.
                                if (result.Result == Result.Created)
                                {
                                    Interface.IElasticIndexSuccess(this, ClientReference, result.Id);
                                }
                                else
                                {
                                    // The message prefers the server error, then the exception
                                    // messages, then a fixed text.
                                    Interface.IElasticIndexError(this, ClientReference, result.ServerError?.ToString() ?? result.OriginalException?.GetAllMessages() ?? "An unknown error occured");
                                }
                            }
                        }
                    }

                });
            }
        }

        public void Cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Elastic, this))
            {
                using (Synchronization.Lock())
                {
                    // A result arriving after this is dropped, because the callback checks
                    // Interface under the same lock.
                    Interface = null;
                }
            }
        }
    }
}
