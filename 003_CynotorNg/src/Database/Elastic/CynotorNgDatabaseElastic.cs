/*
 * Declares an asynchronous Elasticsearch contract on top of the NEST client. The Elastic entry
 * point exposes index, search and bulk services. Each Start takes a callback interface and a
 * caller-chosen client reference, and returns an opaque system reference through an out parameter
 * for later Cancel calls. Results come back through the matching callback, with both references so
 * the caller can pair each reply with its request. The Index, Search and Bulk Start methods need
 * the system reference from Elastic.Start as their first argument, so that call comes first.
 */
using System;
using System.Collections.Generic;

using Cynotor.Ng.Database.Elastic.Query;
using Cynotor.Ng.Database.Elastic.Query.Private;

using Nest;
using Elasticsearch.Net;

namespace Cynotor.Ng.Database.Elastic
{
    public interface Elastic
    {
        Query.Index index { get; }
        Query.Search search { get; }
        Query.Bulk bulk { get; }

        /// <summary>
        /// mapDefaultTypes is an optional callback that fills a type-to-string map. It defaults to
        /// null.
        /// </summary>
        void Start(IElastic itf, object clientReference, out object systemReference, string name, Action<FluentDictionary<Type, string>> mapDefaultTypes = null);

        void Cancel(ref object systemReference);
    }

    public interface IElastic
    {
        void IElasticUp(object systemReference, object clientReference);
        void IElasticDown(object systemReference, object clientReference);
    }
}

namespace Cynotor.Ng.Database.Elastic.Query
{
    public interface Index
    {
        /// <summary>
        /// selector can shape the NEST IndexDescriptor request for the object. It defaults to null.
        /// </summary>
        void Start<T>(object systemReferenceElastic, IElasticIndex itf, object clientReference, out object systemReference, T @object, Func<IndexDescriptor<T>, IIndexRequest<T>> selector = null) where T : class;

        void Cancel(object systemReference);
    }

    public interface IElasticIndex
    {
        void IElasticIndexSuccess(object sytemReferenceElastic, object clientReference, string id);
        void IElasticIndexError(object systemReferenceElastic, object clientReference, string error);
    }

    public interface Search
    {
        void Start<T>(object systemReferenceElastic, IElasticSearch<T> itf, object clientReference, out object systemReference, Func<SearchDescriptor<T>, ISearchRequest> request) where T : class;

        void Cancel(object systemReference);
    }

    public interface IElasticSearch<T> where T : class
    {
        void IElasticSearchSuccess(object sytemReferenceElastic, object clientReference, ISearchResponse<T> response);
        void IElasticSearchError(object systemReferenceElastic, object clientReference, string error);
    }

    public interface Bulk
    {
        void Start(object systemReferenceElastic, IElasticBulk itf, object clientReference, out object systemReference, IEnumerable<IBulkOperation> operations);

        void Cancel(object systemReference);
    }

    public interface IElasticBulk
    {
        void IElasticBulkResponse(object systemReference, object clientReference, BulkResponse response);
    }
}

namespace Cynotor.Ng.Database.Elastic.Query.Private
{
    interface IIndexInstance
    {
        void Cancel();
    }
    interface ISearchInstance
    {
        void Cancel();
    }
}
