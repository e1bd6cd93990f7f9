/*
 * Represents one named Elastic connection for a client. It stores the current configuration,
 * builds the NEST client from it only when a query first needs it, and tells the client through up
 * and down callbacks when a usable configuration appears or is withdrawn. SetConfiguration drops
 * the cached client each time, so the next GetClient rebuilds it from the newest nodes and
 * credentials. Callbacks run on pool threads under the shared synchronization lock, and clearing
 * Interface in Cancel silences any callbacks still queued.
 */
using System;
using System.Linq;
using Nest;
using Cynotor.Ng.Database.Elastic.Query;
using Cynotor.Ng.Database.Elastic.Query.Private;
using Cynotor.Ng.LogTrace;
using Index = Cynotor.Ng.Database.Elastic.Query.Index;

namespace Cynotor.Ng.Database.Elastic.Private
{
    internal class ElasticInstance
    {
        private ElasticConfiguration Configuration;
        private Nest.ElasticClient Client;
        private object ClientReference;
        private IElastic Interface;
        public string Name { get; }
        /// <summary>
        /// Tracks whether the last callback queued was up. It flips immediately on the calling
        /// thread, so repeated configurations while up queue no second up callback.
        /// </summary>
        private bool IsUp;
        private Action<FluentDictionary<Type, string>> MapDefaultTypes;

        public ElasticInstance(IElastic itf, object clientReference, string name, Action<FluentDictionary<Type, string>> mapDefaultTypes)
        {
            Interface = itf;
            ClientReference = clientReference;
            Name = name;
            MapDefaultTypes = mapDefaultTypes;
            IsUp = false;
        }

        /// <summary>
        /// Only traces; the up callback comes from SetConfiguration, not from here.
        /// </summary>
        public void Start()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Elastic, this))
            {
            }
        }

        public void Cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Elastic, this))
            {
                Interface = null;
                Configuration = null;
                Client = null;
                IsUp = false;
            }
        }

        internal void SetConfiguration(ElasticConfiguration configuration)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Elastic, this))
            {
                Configuration = configuration;
                Client = null;
                // Up is queued only on the step from no configuration to some, e.g. null then
                // config A. Going from A to B keeps IsUp true and only swaps the client.
                if (!IsUp && configuration != null)
                {
                    IsUp = true;
                    cynotor.ng.threadpool.StartThread($"Elastic-UP-Callback({Name})", () =>
                    {
                        lock (cynotor.ng.synchronization)
                        {
                            using (CLogTrace.FwFunctionEntry(Activity.Elastic, this))
                            {
                                // The null check matters because Cancel may have run between
                                // queueing and this thread taking the lock.
                                Interface?.IElasticUp(this, ClientReference);
                            }
                        }
                    });
                } else if (IsUp && configuration == null)
                {
                    IsUp = false;
                    cynotor.ng.threadpool.StartThread($"Elastic-DOWN-Callback({Name})", () =>
                    {
                        lock (cynotor.ng.synchronization)
                        {
                            using (CLogTrace.FwFunctionEntry(Activity.Elastic, this))
                            {
                                Interface?.IElasticDown(this, ClientReference);
                            }
                        }
                    });
                }
            }
        }


        internal Nest.ElasticClient GetClient()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Elastic, this))
            {
                if (Client == null)
                {
                    // The query classes catch this exception and report it as missing
                    // configuration.
                    if (Configuration == null)
                        throw new InvalidOperationException("Trying to use Elastic without configuration");

                    Elasticsearch.Net.IConnectionPool connectionPool;
                    if (Configuration.UseSniffingPool)
                        connectionPool = new Elasticsearch.Net.SniffingConnectionPool(Configuration.Nodes.Select((n) => n.Uri));
                    else
                        connectionPool = new Elasticsearch.Net.StaticConnectionPool(Configuration.Nodes.Select((n) => n.Uri));

                    var settings = new ConnectionSettings(connectionPool);
                    if (MapDefaultTypes != null)
                    {
                        // NEST 7 has no type names; the name given per type becomes its default index.
                        var map = new FluentDictionary<Type, string>();
                        MapDefaultTypes(map);
                        settings.DefaultMappingFor(map.Select((m) => new ClrTypeMapping(m.Key) { IndexName = m.Value }));
                    }

                    // Credentials default to empty strings, so basic authentication is added only
                    // when at least one of them was configured.
                    if (!string.IsNullOrEmpty(Configuration.Username) || !string.IsNullOrEmpty(Configuration.Password))
                        settings.BasicAuthentication(Configuration.Username, Configuration.Password);
                    Client = new Nest.ElasticClient(settings);
                }
                return Client;
            }
        }

    }
}
