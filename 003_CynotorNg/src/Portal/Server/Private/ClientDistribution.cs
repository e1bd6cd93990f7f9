/*
 * Groups the server connections that serve one distribution slot and spreads client notifications
 * over them. The message id picks the connection, so the same id always reaches the same position
 * in the current list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Portal.Server.Private
{
    internal class ClientDistribution
    {
        List<ServerConnection> _connections;
        int _iMyDistribution;
      
        /// <summary>
        /// The list starts empty; connections are added and removed as they come and go.
        /// </summary>
        public ClientDistribution(int iDistribution)
        {
            _iMyDistribution = iDistribution;
	        _connections = new List<ServerConnection>();
        }

        public int Distribution { get { return _iMyDistribution; } }

        public void AddConnection(ServerConnection con)
        {
            _connections.Add(con);
        }

        public bool RemoveConnection(ServerConnection con)
        {
            return _connections.Remove(con);
        }

        public bool SendClientNotification(CMessage message, uint uiClientMessageId)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                int iSize = _connections.Count;
                if (iSize == 0)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} No connections on this distribution available", this);
                    return false;
                }
                // The id modulo the connection count picks the index. For example, id 7 with 3
                // connections gives index 1. When connections are added or removed, the same id
                // can map to a different connection.
                ServerConnection con = _connections[(int)Math.Abs(uiClientMessageId % (uint)iSize)];
                return con.SendClientNotify(message);
            }
        }

        public override string ToString()
        {
            return string.Format("ClientDistribution {{{0}}} with {{{1}}} connections", _iMyDistribution, _connections.Count);
        }
    }
}
