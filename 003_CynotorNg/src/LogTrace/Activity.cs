/*
 * Numeric tags for log and trace output: Activity names the subsystem an entry comes from, and
 * ApplicationPart the layer it belongs to.
 */
namespace Cynotor.Ng.LogTrace
{
    /// <summary>
    /// Values are explicit and not contiguous: 0 to 30, then 100 to 108 without 102, 112, 200, and
    /// 204 to 206. A new member needs an unused number, since C# accepts a duplicate value without
    /// error and turning that value back into a name yields only one of the members.
    /// </summary>
    public enum Activity
    {
        General                         = 0,
        Timers                          = 1,
        Udp                             = 2,
        TcpClient                       = 3,
        TcpConnection                   = 4,
        SslClient                       = 5,
        SslConnection                   = 6,
        Fcr                             = 7,
        Portal                          = 8,
        StreamDecoder                   = 9,
        Dependency                      = 10,
        ConnectionWatchdog              = 11,
        VersionServer                   = 12,
        Config                          = 13,
        Database                        = 14,
        MsMQ                            = 15,
        TcpServer                       = 16,
        SureStore                       = 17,
        SureStoreClient                 = 18,
        SureStoreServer                 = 19,
        StepControl                     = 20,
        Mirror                          = 21,
        MirrorDatabase                  = 22,
        Cache                           = 23,
        MirrorRecovery                  = 24,
        StepControlGetWork              = 25,
        Velocity                        = 26,
        HttpPost                        = 27,
        HttpGet                         = 28,
        HttpServer                      = 29,
        Vtp                             = 30,
        /// <summary>
        /// Jumps to 100, leaving 31 to 99 unassigned.
        /// </summary>
        ThreadPool                      = 100,
        Dns                             = 101,
        ConfiguredConnection            = 103,
        SslServer                       = 104,
        Synchronization                 = 105,
        EventAnalysis                   = 106,
        Encryption                      = 107,
        Kafka                           = 108,
        Elastic                         = 112,
        Couchbase                       = 200,
        ResourceController              = 204,
        AsyncResult                     = 205,
        UpdateControl                   = 206,
    }

    /// <summary>
    /// Starts at 1, so a default-initialised ApplicationPart, which is 0, matches no named member.
    /// </summary>
    public enum ApplicationPart
    {
        Application                     = 1,
        Framework                       = 2,
        /// <summary>
        /// Sockets is 3.
        /// </summary>
        Sockets                         = 3,
        /// <summary>
        /// SessionSockets is 4.
        /// </summary>
        SessionSockets                  = 4,
        FrameworkUtilities              = 5,
    }
}
