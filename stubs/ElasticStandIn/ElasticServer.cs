// Stands in for an Elasticsearch 7.17 node, as far as the framework's Elastic client (NEST 7.17)
// talks to it: the product check (GET /), indexing one document (PUT|POST /{index}/_doc[/{id}]),
// bulk indexing (POST /_bulk; documents whose id is in Reject get a per-item error) and searching (POST|GET /{index}/_search, which returns every
// document of the index: queries are not evaluated). Documents are kept in memory. It listens on
// http://127.0.0.1:{port}/ only; use a static pool (sniffingpool = 0), as there is no sniffing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Cynotor.Stubs.ElasticStandIn
{
	/// <summary>
	/// Start begins listening on a free port (Port) or the one given; Stop ends it.
	/// </summary>
	public class ElasticServer : IDisposable
	{
		private readonly HttpListener _Listener = new HttpListener();
		private readonly Dictionary<string, Dictionary<string, JToken>> _Indices = new Dictionary<string, Dictionary<string, JToken>>();
		private int _NextId;

		public int Port { get; private set; }

		/// <summary>Ids of documents a bulk request answers with a per-item error instead of storing them.</summary>
		public HashSet<string> Reject { get; } = new HashSet<string>();

		public void Start(int port = 0)
		{
			if (port == 0)
			{
				var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			_Listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
			_Listener.Start();
			new Thread(Listen) { IsBackground = true, Name = "ElasticStandIn" }.Start();
		}

		public void Stop()
		{
			if (_Listener.IsListening)
				_Listener.Stop();
		}

		public void Dispose() { Stop(); }

		/// <summary>The stored documents of an index (empty if none).</summary>
		public IDictionary<string, JToken> Documents(string index)
		{
			lock (_Indices)
				return _Indices.TryGetValue(index, out var docs) ? new Dictionary<string, JToken>(docs) : new Dictionary<string, JToken>();
		}

		private void Listen()
		{
			while (_Listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = _Listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Answer(context);
				}
				catch (Exception e)
				{
					Reply(context, 500, new JObject { ["error"] = e.Message, ["status"] = 500 });
				}
			}
		}

		private void Answer(HttpListenerContext context)
		{
			string method = context.Request.HttpMethod;
			string path = context.Request.Url.AbsolutePath.TrimEnd('/');
			string body;
			using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				body = reader.ReadToEnd();
			string[] parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0)
				Reply(context, 200, new JObject
				{
					["name"] = "standin",
					["cluster_name"] = "standin",
					["cluster_uuid"] = "standin",
					["version"] = new JObject { ["number"] = "7.17.5", ["build_flavor"] = "default", ["lucene_version"] = "8.11.1" },
					["tagline"] = "You Know, for Search",
				});
			else if (parts[0] == "_bulk")
				Reply(context, 200, Bulk(body));
			else if (parts.Length >= 2 && parts[1] == "_doc" && (method == "PUT" || method == "POST"))
				Reply(context, 201, Index(parts[0], parts.Length > 2 ? Uri.UnescapeDataString(parts[2]) : null, JToken.Parse(body)));
			else if (parts.Length == 2 && parts[1] == "_search")
				Reply(context, 200, Search(parts[0]));
			else
				Reply(context, 404, new JObject { ["error"] = "not supported by the stand-in: " + method + " " + path, ["status"] = 404 });
		}

		private JObject Index(string index, string id, JToken document)
		{
			lock (_Indices)
			{
				if (!_Indices.TryGetValue(index, out var docs))
					_Indices[index] = docs = new Dictionary<string, JToken>();
				id = id ?? "standin" + (++_NextId);
				bool created = !docs.ContainsKey(id);
				docs[id] = document;
				return new JObject
				{
					["_index"] = index,
					["_type"] = "_doc",
					["_id"] = id,
					["_version"] = 1,
					["result"] = created ? "created" : "updated",
					["_shards"] = new JObject { ["total"] = 1, ["successful"] = 1, ["failed"] = 0 },
					["_seq_no"] = docs.Count - 1,
					["_primary_term"] = 1,
					["status"] = created ? 201 : 200,
				};
			}
		}

		/// <summary>Index and create actions only, each followed by its document line.</summary>
		private JObject Bulk(string body)
		{
			var items = new JArray();
			bool errors = false;
			string[] lines = body.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i + 1 < lines.Length; i += 2)
			{
				var action = (JProperty)JObject.Parse(lines[i]).First;
				var meta = (JObject)action.Value;
				if (Reject.Contains((string)meta["_id"]))
				{
					errors = true;
					items.Add(new JObject { [action.Name] = new JObject { ["_index"] = meta["_index"], ["_id"] = meta["_id"], ["status"] = 400,
						["error"] = new JObject { ["type"] = "mapper_parsing_exception", ["reason"] = "rejected by the stand-in" } } });
					continue;
				}
				items.Add(new JObject { [action.Name] = Index((string)meta["_index"], (string)meta["_id"], JToken.Parse(lines[i + 1])) });
			}
			return new JObject { ["took"] = 1, ["errors"] = errors, ["items"] = items };
		}

		private JObject Search(string index)
		{
			var hits = new JArray(Documents(index).Select(d => new JObject
			{
				["_index"] = index,
				["_type"] = "_doc",
				["_id"] = d.Key,
				["_score"] = 1.0,
				["_source"] = d.Value,
			}));
			return new JObject
			{
				["took"] = 1,
				["timed_out"] = false,
				["_shards"] = new JObject { ["total"] = 1, ["successful"] = 1, ["skipped"] = 0, ["failed"] = 0 },
				["hits"] = new JObject { ["total"] = new JObject { ["value"] = hits.Count, ["relation"] = "eq" }, ["max_score"] = 1.0, ["hits"] = hits },
			};
		}

		private static void Reply(HttpListenerContext context, int status, JObject answer)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString(Newtonsoft.Json.Formatting.None));
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json; charset=UTF-8";
			context.Response.Headers["X-Elastic-Product"] = "Elasticsearch";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
	}
}
