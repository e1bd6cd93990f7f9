/*
 * Wraps one producer topic and turns each written object into a JSON envelope. The constructor
 * builds the root metadata once: the caller's meta plus a "source" block with the application
 * name, instance number and host name. Start opens the topic on the shared producer and keeps the
 * returned reference. Write uses that reference, so Start must come first. Cancel hands the
 * reference back by ref. Each Write produces {"meta": root, "values": [{"meta": value meta,
 * "value": message}]}, serialized without indentation.
 */
using Kafka.Client.Cfg;
using Kafka.Client.Producers;
using Kafka.Client.Producers.Async;
using Kafka.Client.Serializers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cynotor.Ng.Kafka.Message.Private
{
    class MessageInstance<Partitioner>: IMessageInstance, Producer.ITopic
        where Partitioner : IPartitioner
    {
        object _systemReferenceProducer;
        JsonSerializerSettings _jsonSettings;
        JObject _rootMeta;
        string _name;
        string _topic;

        public MessageInstance(string name, string topic, object meta)
        {
            _name = name;
            // A null topic falls back to the instance name.
            _topic = topic ?? name;
            _jsonSettings = new JsonSerializerSettings() {
                Formatting = Formatting.None,
                DateFormatHandling = DateFormatHandling.IsoDateFormat
            };
            
            _rootMeta = (meta != null) ? JObject.FromObject(meta) : new JObject();
            // This replaces any "source" key the caller's meta already had.
            _rootMeta["source"] = new JObject();
            _rootMeta["source"]["application"] = cynotor.ng.ApplicationName;
            _rootMeta["source"]["instance"] = cynotor.ng.ApplicationInstanceNumber;
            _rootMeta["source"]["hostname"] = cynotor.ng.HostName;
        }

        public void Start()
        {
            using(Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.Kafka, this))
            {
                cynotor.ng.kafka.producer.StartTopic<Partitioner>(this, null, out _systemReferenceProducer, _topic);
            }
        }

        public void Cancel()
        {
            using(Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.Kafka, this))
            {
                cynotor.ng.kafka.producer.CancelTopic(ref _systemReferenceProducer);
            }
        }

        public void Write(object message, ValueMeta meta, object partitionKey)
        {
            using(Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.Kafka, this))
            {
                // A null meta becomes a fresh ValueMeta stamped with the current UTC time.
                meta = meta ?? new ValueMeta();
                JObject body = new JObject();
                body["meta"] = _rootMeta;

                // The values array always holds exactly one entry per Write.
                var values = new JArray();
                JObject event1 = new JObject();
                event1["meta"] = JObject.FromObject(meta);
                event1["value"] = JToken.FromObject(message);
                values.Add(event1);

                body["values"] = values;

                var result = JsonConvert.SerializeObject(body, _jsonSettings);
                cynotor.ng.logtrace.FwTrace(Ng.LogTrace.Activity.Kafka, "Writing message: {0}", result);

                // Encoding.Unicode is UTF-16 little-endian, so each character becomes two bytes
                // and readers must decode with the same encoding.
                var data = System.Text.Encoding.Unicode.GetBytes(result);
                // _systemReferenceProducer is null until Start has run.
                cynotor.ng.kafka.producer.WriteTopic(_systemReferenceProducer, data, partitionKey);
            }
        }

        /// <summary>
        /// The started notification is only traced and triggers no further work.
        /// </summary>
        void Producer.ITopic.ITopicStarted(object systemReference, object clientReference, string topic)
        {
            using(Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.Kafka, this))
            {
            }
        }
    }
}
