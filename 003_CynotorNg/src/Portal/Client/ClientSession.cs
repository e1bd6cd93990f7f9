using System;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Portal.Client
{
    /// <summary>
    /// This is a client session object: A session to the portal. 
    /// You can send messages one ore more times and the response will come back to the client through the client interface. 
    /// The server session is stopped by calling stop.
    /// You can pass user data from here and it will come back from the client interface and is met with the callbacks.
    /// </summary>
    public class ClientSession
    {
        //
        // Interface pointer
        //
        private IClientSession _cItf;
        //
        // i64 variable to hold our reference
        //
        private long _i64Ref;
        //
        // Set to true if we are to repost the session upon disconnect
        //
        private bool _bAutoRepostLostConnection;
        //
        // Set to the hash value that was specified when the client session was
        // created
        //
        private long _i64HashValue;
        //
        // byte buffer for session start message
        //
        private byte[] _EncodedBuf;
        //
        // Create time
        //
        private DateTime _createTime;
        //
        // Complete time
        //
        private DateTime _completeTime;
        //
        // Connection that is using this session
        //
        private Private.Connection _connection;
        //
        // Incremented for each repost
        //
        private int _iRepostCount;
        //
        // Constructor
        //
        internal ClientSession(CMessage message, IClientSession clientItf, Object UserReference, bool bAutoRepostLostConnection, Int64 i64HashValue, Int64 i64Ref)
        {
            //
            // Members
            //
            _cItf = clientItf;
            _i64Ref = i64Ref;
            _i64HashValue = i64HashValue;
            _bAutoRepostLostConnection = bAutoRepostLostConnection;
            _createTime = DateTime.Now;
            _completeTime = DateTime.MaxValue;
            this.UserReference = UserReference;
            //
            // Deep copy byte buffer for our protocol reference
            //
            message.Encode();
            // The start message is encoded once here and copied, so later changes to or
            // re-encoding of the caller's message do not alter the buffer kept for the session.
            _EncodedBuf = new byte[message.EncodedBufferSize];
            Buffer.BlockCopy(message.EncodedBuffer, 0, _EncodedBuf, 0, message.EncodedBufferSize);
            // No connection is set yet, so Stop and Send do nothing and Send returns false until
            // SetUsedConnection is called.
            _connection = null;
            _iRepostCount = 0;
        }
        //
        // Clears out our interface pointer
        //
        internal void Clear()
        {
            // Dropping the callback interface and user reference stops further callbacks from
            // reaching the application through this session.
            _cItf = null;
            UserReference = null;
        }
        internal void SetCompletedTime()
        {
            // Once this is set, CompletedTime is no longer DateTime.MaxValue and ElapsedMs returns
            // a real value.
            _completeTime = System.DateTime.Now;
        }
        internal void SetUsedConnection(Private.Connection connection)
        {
            _connection = connection;
        }
        /// <summary>
        /// Every session has a user reference. It is sent back to the caller with every callback. 
        /// </summary>
        public object UserReference { get; set; }
        /// <summary>
        /// The time when the session was created.
        /// </summary>
        public DateTime CreateTime { get { return _createTime; } }
        /// <summary>
        /// The time the session was completed or DateTime.MaxValue if it is not completed.
        /// Sessions with a remaining time of DateTime.MaxValue are still active.
        /// </summary>
        public DateTime CompletedTime { get { return _completeTime; } }
        /// <summary>
        /// Returns the elapsed time of the session in milliseconds or -1 if the session is still active.
        /// </summary>
        public int ElapsedMs
        {
            get
            {
                // DateTime.MaxValue marks a session that has not completed, so -1 is returned in
                // place of a meaningless span.
                if (_completeTime == DateTime.MaxValue)
                {
                    return -1;
                }
                // Convert.ToInt32 rounds the fractional milliseconds, for example 1500.6 ms gives
                // 1501, and throws OverflowException for spans longer than about 24.8 days.
                return Convert.ToInt32((_completeTime - _createTime).TotalMilliseconds);
            }
        }
        //--------------------------------------------------------------------------------
        //
        // Summary:
        //     Stops the server side of the session. You need to call this or
        //     the middleware will not close its session.
        //
        // Remarks:
        //     Yuo should use the stop function instead messages if you know that
        //     you do not need to send information with your stop.
        //-------------------------------------------------------------------------------- 
        [Obsolete("Please use PortalV2")]
        public void Stop()
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Portal))
                {
                    // Without a connection the stop request is dropped silently, so the server
                    // side session is not told to close.
                    if (_connection != null)
                    {
                        _connection.SendSessionStop(_i64Ref, null);
                    }
                }
            }
        }
        //--------------------------------------------------------------------------------
        //
        // Summary:
        //      Used to stop the server side of the session and passing data to it too.
        //      Use it inside your ISessionResponse (%MessageType%Response).
        // 
        // Parameters:
        //    message:
        //      A data buffer that will be send to the server session.
        //--------------------------------------------------------------------------------
        [Obsolete("Please use PortalV2")]
        public void Stop(CMessage message)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Portal))
                {
                    if (_connection != null)
                    {
                        _connection.SendSessionStop(_i64Ref, message);
                    }
                }
            }
        }

        //--------------------------------------------------------------------------------
        //
        // Summary:
        //     Sends a message back to the server (if the session is still alive and still
        //     connected and the server session had it at least one time)
        //
        // Parameters:
        //    message:
        //      A CMessage object that will be send to the server session.
        //--------------------------------------------------------------------------------
        [Obsolete("Please use PortalV2")]
        public bool Send(CMessage message)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Portal))
                {
                    if (_connection != null)
                    {
                        // The message is encoded at send time, so changes made to it since the
                        // last send are included.
                        message.Encode();
                        return _connection.SendMessage(message.EncodedBuffer, message.EncodedBufferSize, _i64Ref);
                    }
                }
            }
            return false;
        }

        //--------------------------------------------------------------------------------
        //
        // Summary:
        //      The encoded buffer of the Session Start message. This buffer will be sent
        //      throughout the middleware and available on the server side. It will be 
        //      available on the client side again for the Response callback.
        //--------------------------------------------------------------------------------
        public byte[] SessionStartMessageEncodedBuffer { get { return _EncodedBuf; } }
        //
        // Information for the client registration
        //
        /// <summary>
        /// A reference to the session object. Can be used to identify the client session in functions of the PortalClient.
        /// </summary>
        public long RequestRef { get { return _i64Ref; } }
        /// <summary>
        /// The Hash value passed in the client session. 
        /// In the case of the NG Websever it would the be host header split in hashes. 
        /// </summary>
        public long HashValue { get { return _i64HashValue; } }
        //
        // Application tag and protocol flags
        //
        /// <summary>
        /// True if the client (and not the client application) will repost the session if the connection is lost.
        /// </summary>
        public bool AutoRepostOnDisconnect { get { return _bAutoRepostLostConnection; } }
        internal void IncrementRepostCount()
        {
            // Incremented by the code that reposts the session and never reset here, so it counts
            // all reposts over the session's lifetime.
            _iRepostCount++;
        }
        /// <summary>
        /// Returns the current repost count of this session.
        /// </summary>
        internal int RepostCount { get { return _iRepostCount; } }
        internal IClientSession Itf { get { return _cItf; } }
        //
        // Override to help with debugging
        //
        public override string ToString()
        {
            string sConnection = String.Empty;
            if (_connection != null)
            {
                // Doubled braces in the format string print literal braces around each value.
                sConnection = String.Format(" ServerEndpoint{{{0}}} ServerInstance{{{1}}}", _connection.RemoteEndpoint, _connection.Instance);
            }
            return String.Format(" ClientRequest Id {{{0}}} Hash{{{1}}} RepostCount{{{2}}}{3}", _i64Ref, _i64HashValue, _iRepostCount, sConnection); ;
        }
    }

}
