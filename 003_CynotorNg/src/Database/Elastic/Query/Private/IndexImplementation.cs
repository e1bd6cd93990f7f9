namespace Cynotor.Ng.Database.Elastic.Query.Private
{
    using LogTrace;
    using Nest;
    using System;
    /// <summary>
    /// Common implementation of the elastic search index.
    /// </summary>
    class IndexImplementation : Cynotor.Ng.Database.Elastic.Query.Index
    {
        /// <summary>
        /// A pre-allocated singleton.
        /// </summary>
        public static IndexImplementation Instance { get; } = new IndexImplementation();

        private IndexImplementation()
        {
        }

        /// <summary>
        /// Start a query for indexing a document.
        /// </summary>
        public void Start<T>(object systemReferenceElastic, IElasticIndex itf, object clientReference, out object systemReference, T obj, Func<IndexDescriptor<T>, IIndexRequest> selector = null)
            where T : class
        {
            using (CLogTrace.FwFunctionEntry(Activity.Elastic))
            {
                // The instance starts before systemReference is set, so a callback can arrive
                // before the caller holds the reference.
                IndexInstance<T> instance = new IndexInstance<T>((Cynotor.Ng.Database.Elastic.Private.ElasticInstance)systemReferenceElastic, itf, clientReference, obj, selector);
                instance.Start();
                systemReference = instance;
            }
        }
        /// <summary>
        /// Cancel a query for indexing a document.
        /// </summary>
        public void Cancel(object systemReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Elastic))
            {
                ((IIndexInstance)systemReference).Cancel();
            }
        }
    }
}
