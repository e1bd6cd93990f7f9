// Stands in for an Elasticsearch 7.17 node, as far as the framework's Elastic client (NEST 7.17)
// talks to it: the product check (GET /), indexing one document (PUT|POST /{index}/_doc[/{id}]),
// bulk indexing (POST /_bulk; index and create actions, a create of an existing id gets the per-item
// version conflict) and searching (POST|GET /{index}/_search). A search evaluates the query forms
// match_all, term, terms, match and bool (must, filter, should, must_not) as Elasticsearch does on
// dynamically mapped fields (strings are text, lowercased and split into words, with a .keyword
// field holding the whole value), honours from and size (default 10), and answers a missing index
// with 404 index_not_found_exception, another query form with 400 parsing_exception. Documents are
// kept in memory. It listens on http://127.0.0.1:{port}/ only; use a static pool (sniffingpool = 0),
// as there is no sniffing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Cynotor.Stubs.ElasticStandIn
{
	/// <summary>
	/// Start begins listening on a free port (Port) or the one given; Stop ends it.
	/// </summary>
	public class ElasticServer
	{
		private readonly HttpListener _Listener = new HttpListener();
		private readonly Dictionary<string, Dictionary<string, JToken>> _Indices = new Dictionary<string, Dictionary<string, JToken>>();
		private int _NextId;

		public int Port { get; private set; }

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
				Search(context, parts[0], body.Trim().Length == 0 ? new JObject() : JObject.Parse(body));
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
				bool exists;
				lock (_Indices)
					exists = _Indices.TryGetValue((string)meta["_index"], out var docs) && meta["_id"] != null && docs.ContainsKey((string)meta["_id"]);
				if (action.Name == "create" && exists)
				{
					errors = true;
					items.Add(new JObject { [action.Name] = new JObject { ["_index"] = meta["_index"], ["_type"] = "_doc", ["_id"] = meta["_id"], ["status"] = 409,
						["error"] = Error("version_conflict_engine_exception", "[" + meta["_id"] + "]: version conflict, document already exists (current version [1])") } });
					continue;
				}
				items.Add(new JObject { [action.Name] = Index((string)meta["_index"], (string)meta["_id"], JToken.Parse(lines[i + 1])) });
			}
			return new JObject { ["took"] = 1, ["errors"] = errors, ["items"] = items };
		}

		private void Search(HttpListenerContext context, string index, JObject request)
		{
			List<KeyValuePair<string, JToken>> found;
			lock (_Indices)
			{
				if (!_Indices.TryGetValue(index, out var docs))
				{
					JObject error = Error("index_not_found_exception", "no such index [" + index + "]");
					error["index"] = index;
					Reply(context, 404, new JObject { ["error"] = error, ["status"] = 404 });
					return;
				}
				try
				{
					found = docs.Where(d => Matches(request["query"] ?? new JObject { ["match_all"] = new JObject() }, d.Value)).ToList();
				}
				catch (NotSupportedException e)
				{
					Reply(context, 400, new JObject { ["error"] = Error("parsing_exception", e.Message), ["status"] = 400 });
					return;
				}
			}
			var hits = new JArray(found.Skip((int?)request["from"] ?? 0).Take((int?)request["size"] ?? 10).Select(d => new JObject
			{
				["_index"] = index,
				["_type"] = "_doc",
				["_id"] = d.Key,
				["_score"] = 1.0,
				["_source"] = d.Value,
			}));
			Reply(context, 200, new JObject
			{
				["took"] = 1,
				["timed_out"] = false,
				["_shards"] = new JObject { ["total"] = 1, ["successful"] = 1, ["skipped"] = 0, ["failed"] = 0 },
				["hits"] = new JObject { ["total"] = new JObject { ["value"] = found.Count, ["relation"] = "eq" }, ["max_score"] = found.Count > 0 ? 1.0 : (double?)null, ["hits"] = hits },
			});
		}

		/// <summary>Whether the document matches the query (one object naming one query form).</summary>
		private static bool Matches(JToken query, JToken document)
		{
			var form = ((JObject)query).Properties().Single();
			if (form.Name == "match_all")
				return true;
			if (form.Name == "bool")
			{
				Func<string, IEnumerable<JToken>> clauses = name => form.Value[name] is JArray list ? (IEnumerable<JToken>)list : form.Value[name] != null ? new[] { form.Value[name] } : new JToken[0];
				var should = clauses("should").ToList();
				int minimum = (int?)form.Value["minimum_should_match"] ?? (clauses("must").Any() || clauses("filter").Any() ? 0 : Math.Min(1, should.Count));
				return clauses("must").Concat(clauses("filter")).All(q => Matches(q, document)) && !clauses("must_not").Any(q => Matches(q, document))
					&& should.Count(q => Matches(q, document)) >= minimum;
			}
			if (form.Name != "term" && form.Name != "terms" && form.Name != "match")
				throw new NotSupportedException("unknown query [" + form.Name + "]");
			var field = ((JObject)form.Value).Properties().First(p => p.Name != "boost");
			JToken argument = field.Value is JObject options ? options[form.Name == "match" ? "query" : "value"] : field.Value;
			bool keyword = field.Name.EndsWith(".keyword");
			JToken value = document.SelectToken(keyword ? field.Name.Substring(0, field.Name.Length - 8) : field.Name);
			if (value == null)
				return false;
			// What the field holds in the index: the whole value for a keyword, number or boolean, the words of a text.
			var values = value is JArray array ? array.Children().ToList() : new List<JToken> { value };
			bool text = !keyword && values.Any(v => v.Type == JTokenType.String);
			var indexed = values.SelectMany(v => text ? Words(Text(v)) : new[] { Text(v) }).ToList();
			if (form.Name == "match")
			{
				var words = text ? Words(Text(argument)) : new[] { Text(argument) };
				return (string)(field.Value as JObject)?["operator"] == "and" ? words.All(indexed.Contains) : words.Any(indexed.Contains);
			}
			return (form.Name == "terms" ? argument.Children().ToArray() : new[] { argument }).Any(t => indexed.Contains(Text(t)));
		}

		private static string Text(JToken value)
		{
			return value.Type == JTokenType.String ? (string)value : value.ToString(Newtonsoft.Json.Formatting.None);
		}

		/// <summary>The standard analyzer: lowercased words of letters and digits.</summary>
		private static string[] Words(string text)
		{
			return Regex.Split(text.ToLowerInvariant(), @"[^\p{L}\p{Nd}]+").Where(w => w.Length > 0).ToArray();
		}

		private static JObject Error(string type, string reason)
		{
			return new JObject { ["root_cause"] = new JArray(new JObject { ["type"] = type, ["reason"] = reason }), ["type"] = type, ["reason"] = reason };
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
