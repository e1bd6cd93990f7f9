/*
 * Internal per-topic consumer handle with a start, pause/resume and cancel lifecycle; it reports
 * statistics and paused state and can switch topic and consumer group.
 */
using Kafka.Client.Consumers;

namespace Cynotor.Ng.Kafka.Consumer.Private
{
    internal interface IConsumerTopicInstance
    {
        string Name             { get; }
        string Topic            { get; }

        ConsumerStatistics Statistics   { get; }
        bool IsPaused           { get; }

        void Start();
        void SetTopic(string topic, string consumerGroup);
        void Cancel();
        void Pause();
        void Resume();

        void CommitOffsets();
    }
}
