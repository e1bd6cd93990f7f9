/*
 * Numeric Kafka error codes mapped to names. NoError is zero, so a default value means no error,
 * and Unknown is the only negative value, at -1.
 */
namespace Cynotor.Ng.framework.Kafka.Common
{
    internal enum KafkaError
    {
        NoError = 0,
        Unknown = -1,
        OffsetOutOfRange = 1,
        InvalidMessage = 2,
        UnknownTopicOrPartition = 3,
        InvalidMessageSize = 4,
        LeaderNotAvailable = 5,
        NotLeaderForPartition = 6,
        RequestTimedOut = 7,
        BrokerNotAvailable = 8,
        ReplicaNotAvailable = 9,
        MessageSizeTooLarge = 10,
        StaleControllerEpochCode = 11,
        OffsetMetadataTooLargeCode = 12,
        /// <summary>
        /// Numbering skips 13, so a 13 cast to this enum matches no name and prints as the bare
        /// number.
        /// </summary>
        GroupLoadInProgressCode = 14,
        GroupCoordinatorNotAvailableCode = 15,
        NotCoordinatorForGroupCode = 16,
        InvalidTopicCode = 17,
        RecordListTooLargeCode = 18,
        NotEnoughReplicasCode = 19,
        NotEnoughReplicasAfterAppendCode = 20,
        InvalidRequiredAcksCode = 21,
        IllegalGenerationCode = 22,
        InconsistentGroupProtocolCode = 23,
        InvalidGroupIdCode = 24,
        UnknownMemberIdCode = 25,
        InvalidSessionTimeoutCode = 26,
        RebalanceInProgressCode = 27,
        InvalidCommitOffsetSizeCode = 28,
        TopicAuthorizationFailedCode = 29,
        GroupAuthorizationFailedCode = 30,
        ClusterAuthorizationFailedCode = 31,
    }
}
