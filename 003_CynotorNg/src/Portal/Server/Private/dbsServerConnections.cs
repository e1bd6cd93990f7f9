/*
 * A plain list of server connections.
 */
using System.Collections.Generic;
using System.Net.Sockets;

namespace Cynotor.Ng.Portal.Server.Private
{
    internal class dbsServerConnections
    {
        List<ServerConnection> _dbs;

        public dbsServerConnections()
        {
	        _dbs = new List<ServerConnection>();
        }

        public void AddConnection(ServerConnection con)
        {
	        _dbs.Add(con);
        }

        public bool RemoveConnection(ServerConnection con)
        {
	        return _dbs.Remove(con);
        }

        /// <summary>
        /// Returns the live list itself, so callers that change it change this store.
        /// </summary>
        public List<ServerConnection> GetList { get { return _dbs; } }        
    }
}
