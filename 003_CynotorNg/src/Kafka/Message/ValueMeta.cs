/*
 * Holds per-value metadata serialized as "id", "time" and "type". Time defaults to the UTC
 * creation moment, and a null ID or Type is left out of the JSON.
 */
using System;
using Newtonsoft.Json;

namespace Cynotor.Ng.Kafka.Message
{
    public class ValueMeta
    {
        public ValueMeta()
        {
            Time = DateTime.UtcNow;
        }

        [JsonProperty(PropertyName = "id", NullValueHandling = NullValueHandling.Ignore)]
        public string ID { get; set; }
        [JsonProperty(PropertyName = "time")]
        public DateTime Time { get; set; }
        [JsonProperty(PropertyName = "type", NullValueHandling = NullValueHandling.Ignore)]
        public string Type { get; set; }
    }
}
