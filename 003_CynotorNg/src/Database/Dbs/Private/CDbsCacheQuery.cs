/*
 * Runs a lookup against a cached DataTable and reports the outcome to a client callback instead of
 * returning it. A caller builds a subclass with the cache, an opaque client reference and an
 * ICacheQuery, configures it with SetValues or SetQueryString and SetSortString, then calls
 * QueueRequest to hand it to the cache. Execute receives the table to search and, under the shared
 * cynotor.ng.synchronization lock, fires exactly one of ICacheQueryData, ICacheQueryNoData or
 * ICacheQueryError. Whenever a setup or queue call returns false, LastError holds the reason.
 */
using System.Data;
using Cynotor.Ng.Fcr;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Database.Dbs.Private
{
    abstract class DbsCacheQuery
    {
        /// <summary>
        /// Passed back unchanged as the first argument of every callback.
        /// </summary>
        public object ClientReferenceCacheQuery { get; private set; }
        public ICacheQuery ICacheQuery { get; private set; }
        public IDbsCache Cache { get; private set; }
        protected string LastError { get; set; }
        public System.Diagnostics.Stopwatch Stopwatch { get; set; }

        public DbsCacheQuery(object FrameworkReferenceCache, object ClientReferenceCacheQuery, ICacheQuery ICacheQuery)
        {
            // The cast throws InvalidCastException if the framework reference is not an IDbsCache.
            this.Cache = (IDbsCache)FrameworkReferenceCache;
            this.ClientReferenceCacheQuery = ClientReferenceCacheQuery;
            this.ICacheQuery = ICacheQuery;
            // Starts empty rather than null, so GetLastError has a value before any failure.
            this.LastError = string.Empty;
        }

        /// <summary>
        /// Hands this query to the cache; if the cache refuses, its error text is copied into
        /// LastError and false is returned.
        /// </summary>
        public bool QueueRequest()
        {
            if (!this.Cache.QueueRequest(this))
            {
                this.LastError = this.Cache.GetLastError();
                return false;
            }
            return true;
        }

        public string GetLastError()
        {
            return this.LastError;
        }

        /// <summary>
        /// Implementations report results only through the ICacheQuery callbacks, never by return
        /// value.
        /// </summary>
        public abstract void Execute(DataTable DataTable);
    }

    class DbsCacheQueryByPrimaryKey : DbsCacheQuery
    {
        object[] Values { get; set; }

        public DbsCacheQueryByPrimaryKey(object FrameworkReferenceCache, object ClientReferenceCacheQuery, ICacheQuery ICacheQuery)
            : base(FrameworkReferenceCache, ClientReferenceCacheQuery, ICacheQuery)
        { }

        /// <summary>
        /// The value count must equal PrimaryKeyColumnCount, so a two-column key needs exactly two
        /// values. A null array, a wrong count or a cache without key columns returns false with
        /// the reason in LastError. The stored array is what Execute passes to Rows.Find.
        /// </summary>
        public bool SetValues(params object[] Values)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Database))
            {
                if (this.Cache.PrimaryKeyColumnCount > 0)
                {
                    if (Values != null && Values.Length == this.Cache.PrimaryKeyColumnCount)
                    {
                        this.Values = Values;
                        return true;
                    }

                    LastError = "Not enough values for this primary key";
                }
                else
                    LastError = "Impossible to query by PrimaryKey when no primary key columns are set.";
                return false;
            }
        }

        public override void Execute(DataTable DataTable)
        {
            DataRow DataRow = null;

            try
            {
                // Find throws if the table has no primary key or the values cannot be converted to
                // the key column types; the catch below turns that into an error callback.
                DataRow = DataTable.Rows.Find(Values);
            }
            catch (System.Exception Exception)
            {
                // The status message and error callback run inside the shared lock, and the return
                // below skips the data callbacks so only one callback fires.
                lock (cynotor.ng.synchronization)
                {
                    using (CLogTrace.FwFunctionEntry(Activity.Database))
                    {
                        {
                            StatusMessage StatusMessage = new StatusMessage(StatusInterfaceData.EErrorType.eRepeating, StatusInterfaceData.EError.eErrorQueryError);
                            StatusMessage.AddKeyField(StatusInterfaceData.EField.eFieldDestination, "Query error on cached table");
                            StatusMessage.AddKeyField(StatusInterfaceData.EField.eFieldCacheName, this.Cache.CacheName);
                            StatusMessage.AddKeyField(StatusInterfaceData.EField.eFieldDatasource, this.Cache.DataSource);
                            // GetBaseException reports the innermost exception's message rather
                            // than a wrapper's.
                            StatusMessage.AddField(StatusInterfaceData.EField.eFieldError, Exception.GetBaseException().Message);
                            cynotor.ng.fcr.Send(StatusMessage);
                        }
                        this.ICacheQuery.ICacheQueryError(ClientReferenceCacheQuery, this, Exception.GetBaseException().Message);
                    }
                }
                return;
            }

            // Find returns null when no row matches, which maps to NoData; a match is wrapped in a
            // one-element array so both subclasses deliver DataRow[].
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Database))
                    if (DataRow != null)
                        this.ICacheQuery.ICacheQueryData(ClientReferenceCacheQuery, this, new DataRow[]{DataRow});
                    else
                        this.ICacheQuery.ICacheQueryNoData(ClientReferenceCacheQuery, this);
            }
        }
    }

    class DbsCacheQueryByQueryString : DbsCacheQuery
    {
        string QueryString { get; set; }
        string SortString { get; set; }

        public DbsCacheQueryByQueryString(object FrameworkReferenceCache, object ClientReferenceCacheQuery, ICacheQuery ICacheQuery)
            : base(FrameworkReferenceCache, ClientReferenceCacheQuery, ICacheQuery)
        { }

        /// <summary>
        /// Builds the filter with composite formatting: "Id = {0}" with 5 gives "Id = 5". A format
        /// error, such as {1} with one value, is stored in LastError; a null string returns false
        /// without touching LastError.
        /// </summary>
        public bool SetQueryString(string QueryString, params object[] Values)
        {
            if (QueryString != null)
            {
                try
                {
                    this.QueryString = string.Format(QueryString, Values);
                    return true;
                }
                catch (System.Exception e)
                {
                    this.LastError = e.GetBaseException().Message;
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Optional; if never set successfully SortString stays null and Execute uses the
        /// single-argument Select.
        /// </summary>
        public bool SetSortString(string SortString, params object[] Values)
        {
            if (SortString != null)
            {
                try
                {
                    this.SortString = string.Format(SortString, Values);
                    return true;
                }
                catch (System.Exception e)
                {
                    this.LastError = e.GetBaseException().Message;
                }
            }
            return false;
        }

        public override void Execute(DataTable DataTable)
        {
            DataRow[] DataRows = null;
            try
            {
                if (this.SortString == null)
                    DataRows = DataTable.Select(this.QueryString);
                else
                    DataRows = DataTable.Select(this.QueryString, this.SortString);
            }
            catch (System.Exception Exception)
            {
                lock (cynotor.ng.synchronization)
                {
                    using (CLogTrace.FwFunctionEntry(Activity.Database))
                    {
                        {
                            StatusMessage StatusMessage = new StatusMessage(StatusInterfaceData.EErrorType.eRepeating, StatusInterfaceData.EError.eErrorQueryError);
                            StatusMessage.AddKeyField(StatusInterfaceData.EField.eFieldDestination, "Query error on cached table");
                            StatusMessage.AddKeyField(StatusInterfaceData.EField.eFieldCacheName, this.Cache.CacheName);
                            StatusMessage.AddKeyField(StatusInterfaceData.EField.eFieldDatasource, this.Cache.DataSource);
                            StatusMessage.AddField(StatusInterfaceData.EField.eFieldError, Exception.GetBaseException().Message);
                            cynotor.ng.fcr.Send(StatusMessage);
                        }
                        this.ICacheQuery.ICacheQueryError(ClientReferenceCacheQuery, this, Exception.GetBaseException().Message);
                    }
                }
                return;
            }

            // Select returns an empty array when nothing matches, so the length check routes that
            // case to NoData.
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Database))
                    if (DataRows != null && DataRows.Length > 0)
                        this.ICacheQuery.ICacheQueryData(ClientReferenceCacheQuery, this, DataRows);
                    else
                        this.ICacheQuery.ICacheQueryNoData(ClientReferenceCacheQuery, this);
            }
        }
    }
}
