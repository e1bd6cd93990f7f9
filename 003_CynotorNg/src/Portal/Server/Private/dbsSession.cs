/*
 * Maps session references to their ServerSession objects for lookup when messages for a session
 * arrive.
 */
using System.Collections.Generic;

namespace Cynotor.Ng.Portal.Server.Private
{
    internal class dbsSession
    {
        private Dictionary<long, ServerSession> _dbsSession;

        public dbsSession()
        {
            _dbsSession = new Dictionary<long, ServerSession>();
        }

        public void Clear()
        {
            _dbsSession.Clear();
        }

        public bool IsEmpty { get { return _dbsSession.Count == 0; } }

        public void Save(ServerSession req)
        {
            // Keyed by the session's Reference; saving a second session with the same reference
            // replaces the first.
            _dbsSession[req.Reference] = req;   
        }

        public bool Remove(long iReqRef)
        {
            return _dbsSession.Remove(iReqRef);
        }

        /// <summary>
        /// Returns null when no session has this reference.
        /// </summary>
        public ServerSession Fetch(long i64RequestId)
        {
            ServerSession req = null;
            _dbsSession.TryGetValue(i64RequestId, out req);
            return req;
        }
    }
}
