/*
 * Declares trace activity categories with explicit integer values in three groups: 1 to 15, 102 to
 * 111, and 201, 205 and 206. Having no access modifier, the enum is internal to its assembly.
 */
namespace NgConfig.gui.Data
{
    enum CPlusplusETraceActivity
    {
        Configuration = 1,
        Connections = 2,
        Itemoperations = 3,
        ResourceController = 4,
        ThreadPool = 5,
        ConditionTracing = 6,
        Fcr = 7,
        Dbs = 8,
        Portal = 9,
        SystemReference = 10,
        Dns = 11,
        VersionServer = 12,
        MQ = 13,
        MemQueue = 14,
        Mail = 15,
        Udp = 102,
        ConfiguredConnectionActivity = 103,
        TcpActivity = 104,
        Synchronization = 105,
        EventAnalysis = 106,
        Encryption = 107,
        KafkaActivity = 108,
        KafkaLibrary = 109,
        Message2KafkaActivity = 110,
        IpcLinkActivity = 111,
        Timers = 201,
        Async = 205,
        UpdateControl = 206    
    }
}
