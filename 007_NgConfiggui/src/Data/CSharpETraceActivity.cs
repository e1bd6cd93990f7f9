/*
 * Public enum of trace activity categories whose values come partly from position: General through
 * Vtp number 0 to 30. After each explicit value the following members take the next integers.
 * ThreadPool is 100 and Dns 101. ConfiguredConnection through KafkaNet run 103 to 109. Couchbase
 * is 200, ResourceController 204, AsyncResult 205 and UpdateControl 206.
 */
namespace NgConfig.gui.Data
{
    public enum CSharpETraceActivity
    {
        General,
        Timers,
        Udp,
        TcpClient,
        TcpConnection,
        SslClient,
        SslConnection,
        Fcr,
        Portal,
        StreamDecoder,
        Dependency,
        ConnectionWatchdog,
        VersionServer,
        Config,
        Database,
        MsMQ,
        TcpServer,
        SureStore,
        SureStoreClient,
        SureStoreServer,
        StepControl,
        Mirror,
        MirrorDatabase,
        Cache,
        MirrorRecovery,
        StepControlGetWork,
        Velocity,
        HttpPost,
        HttpGet,
        HttpServer,
        Vtp,
        ThreadPool = 100,
        Dns,
        ConfiguredConnection = 103,
        SslServer,
        Synchronization,
        EventAnalysis,
        Encryption,
        Kafka,
        KafkaNet,
        Couchbase = 200,
        ResourceController = 204,
        AsyncResult,
        UpdateControl            
    }
}
