/*
 * Runs a single typed search for a client against a named Elastic instance, following the same
 * flow as the index request. SearchImplementation takes the instance reference from the Elastic
 * Start, creates a SearchInstance and starts it. The instance takes the client on the caller's
 * thread, runs the query on a pool thread, and hands the whole response or an error text to
 * IElasticSearch under the synchronization lock.
 */
using System;
using log4net.Layout;
using Nest;
using Newtonsoft.Json;
using Cynotor.Ng.Database.Elastic.Private;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.ThreadPool;

namespace Cynotor.Ng.Database.Elastic.Query.Private
{
    internal class SearchImplementation : Search
    {
        public static SearchImplementation Instance { get; } = new SearchImplementation();
        private SearchImplementation()
        { }

        public void Start<T>(Object systemReferenceElastic, IElasticSearch<T> itf, object clientReference, out Object systemReference, Func<SearchDescriptor<T>, ISearchRequest> request) where T : class
        {
            using (CLogTrace.FwFunctionEntry(Activity.Elastic))
            {
                var instance = new SearchInstance<T>((ElasticInstance)systemReferenceElastic, itf, clientReference, request);
                instance.Start();
                systemReference = instance;
            }
        }

        public void Cancel(object systemReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Elastic))
            {
                ((ISearchInstance)systemReference).Cancel();
            }
        }
    }

    internal class SearchInstance<T> : ISearchInstance
        where T : class
    {
        private ElasticInstance Parent;
        private IElasticSearch<T> Interface;
        private object ClientReference;
        /// <summary>
        /// Kept as a delegate; NEST applies it to a fresh SearchDescriptor when the search runs on
        /// the pool thread.
        /// </summary>
        Func<SearchDescriptor<T>, ISearchRequest> Request;

        public SearchInstance(ElasticInstance parent, IElasticSearch<T> itf, object clientReference, Func<SearchDescriptor<T>, ISearchRequest> request)
        {
            Parent = parent;
            Interface = itf;
            ClientReference = clientReference;
            Request = request;
        }

        public void Start()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Elastic, this))
            {

                Nest.ElasticClient client;
                try
                {
                    // GetClient throws when no configuration is set; catching it here turns that
                    // into a "Missing configuration" error callback on the pool thread.
                    client = Parent.GetClient();
                }
                catch (InvalidOperationException)
                {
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
                                    Interface.IElasticSearchError(this, ClientReference, "Missing configuration");
                                }
                            }
                        }
                        return;
                    }
                    // This call blocks the pool thread until the cluster answers. The lock is
                    // taken only afterwards, so other callbacks are not held up meanwhile.
                    var result = client.Search<T>(Request);
                    using (Synchronization.Lock())
                    {
                        if (Interface != null)
                        {
                            using (CLogTrace.FwFunctionEntry(Activity.Elastic, this))
                            {
                                // IsValid is false for both server errors and transport failures,
                                // so a failed query never reaches the success callback.
                                if (result.IsValid)
                                {
                                    // The whole response goes to the client, which reads hits,
                                    // totals and aggregations itself.
                                    Interface.IElasticSearchSuccess(this, ClientReference, result);
                                }
                                else
                                {
                                    Interface.IElasticSearchError(this, ClientReference, result.ServerError?.ToString() ?? result.OriginalException?.GetAllMessages() ?? "An unknown error occured");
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
                    // Clearing Interface under the lock lets a search still running finish, but
                    // its result is discarded.
                    Interface = null;
                }
            }
        }
    }
}
