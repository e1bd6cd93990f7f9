/*
 * Represents one request session on a server connection, identified by its reference. Responses go
 * out through SendMessage. A last response clears the session, and so do Stop and Fail. A remote
 * end also clears it, after notifying the user's session interface. Clear drops the connection and
 * the user reference and marks the session cancelled, so any later send is only traced. Incoming
 * session messages go to the user's interface, or are discarded when none is set.
 */
using System;
using System.Linq;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.Portal.Server.Private;

namespace Cynotor.Ng.Portal.Server
{
    public class ServerSession
    {
        private long _i64RequestReference;
        private ServerConnection _cConnection;
        private PortalConnection _cPortalConnection;
        private bool _bCancelled;
        private IServerSession _Itf;

        internal ServerSession(ServerConnection connection, long i64Reference)
        {
            _i64RequestReference = i64Reference;
            _cConnection = connection;
            // The portal connection is captured here and is not cleared, so Connection and
            // ToString still work after the session has ended.
            _cPortalConnection = connection.PortalCon;
            _bCancelled = false;
            _Itf = null;
        }

        public IServerSession SessionInterface
        {
            get { return _Itf; }
            // Only the setter takes the shared lock; the getter reads the field without it.
            set
            {
                lock (cynotor.ng.synchronization)
                {
                    _Itf = value;
                }
            }
        }

        public PortalInfo PortalInfo
        {
            // Returns null once Clear has dropped the connection.
            get { if (_cConnection != null)
                return _cConnection.Info;
                else
                return null;
            }
        }

        [System.Obsolete("Please use PortalV2")]
        public void Stop()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                // A null message sent as the last response ends the session with no payload.
                SendMessage(null, false);
            }
        }

        [System.Obsolete("Please use PortalV2")]
        public void Stop(CMessage message)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                SendMessage(message, false);
            }
        }

        [System.Obsolete("Please use PortalV2")]
        public void Send(CMessage message)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                SendMessage(message, true);
            }
        }

        [System.Obsolete("Please use PortalV2")]
        public void Fail(string sFailedReason)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Portal))
                {
                    // After a Clear the connection is null, so no failed response goes out, and
                    // the following Stop is only traced.
                    if (_cConnection != null)
                        _cConnection.SendFailedResponse(sFailedReason, Reference);
                    Stop();
                }
            }
        }

        public long Reference
        {
            get { return _i64RequestReference; }
        }

        public PortalConnection Connection
        {
            get { return _cPortalConnection; }
        }

        public object UserReference { get; set; }

        internal void SendMessage(CMessage message, bool bNotLastResponse)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Portal))
                {
                    // Clear always sets this flag together with nulling the connection, so the
                    // connection is non-null whenever this branch runs.
                    if (!_bCancelled)
                    {
                        _cConnection.SendResponse(message, _i64RequestReference, bNotLastResponse);
                        if (!bNotLastResponse)
                        {
                            cynotor.ng.logtrace.FwTrace(Activity.Portal, "Last response, clear this session");
                            // After the last response the connection is dropped; any later send on
                            // this session is only traced.
                            Clear();
                        }
                    }
                    else
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Message not send because this session has been cancelled already", this);
                    }
                }
            }
        }

        internal void RemoteSessionEnd(CMessage message)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                // The user interface is called before the session is cleared, so the handler still
                // sees the user reference and the portal info.
                if (SessionInterface != null)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} User has set RemoteSessionStopInterface interface, so call it", this);
                    SessionInterface.SessionStopped(message);
                }
                else
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} No user RemoteSessionStopInterface set, so silently end session", this);
                }
                // Clear already sets the cancelled flag; the next line sets it again.
                Clear();
                _bCancelled = true;
            }
        }

        /// <summary>
        /// Without a session interface the incoming message is dropped and only traced.
        /// </summary>
        internal void SessionMessageReceived(CMessage message)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                if (SessionInterface != null)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Delivery of session message", this);
                    SessionInterface.Message(message);
                    return;
                }
                cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} No user SessionInterface set, discarded message", this);
            }
        }

        internal void Clear()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Cleared connection and userreference", this);
                //Make sure every reference is freed so we are _not_ a memory leak
                _cConnection = null;
                UserReference = null;
                // Setting the flag here makes SendMessage refuse any further response after a last
                // response, a Fail or a remote end.
                _bCancelled = true;
            }
        }

        public override string ToString()
        {
            // Uses the portal connection kept from construction, so the text stays the same after
            // Clear.
            return string.Format("ServerRequest {{{0}}} from {{{1}}}", _i64RequestReference, _cPortalConnection);
        }

    }
}
