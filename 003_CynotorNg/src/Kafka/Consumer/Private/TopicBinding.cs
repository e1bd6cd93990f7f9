/*
 * Holds a consumer binding's name, topic and consumer group, each tagged with a ConfigNameValue
 * key.
 */
using Cynotor.Ng.ConfigurationV2;

namespace Cynotor.Ng.Kafka.Consumer.Private
{
    internal class TopicBinding
    {
        [ConfigNameValue("name")]
        public string Name { get; private set; }

        [ConfigNameValue("topic")]
        public string Topic { get; private set; }

        [ConfigNameValue("consumergroup", DefaultValue = "")]
        public string ConsumerGroup { get; private set; }
    }
}
