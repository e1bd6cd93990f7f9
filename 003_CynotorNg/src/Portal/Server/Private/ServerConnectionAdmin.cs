/*
 * Keeps a connection state, which starts at csDown, together with a dictionary of ServerSession
 * objects keyed by their Reference, and offers save, lookup, existence check, removal and snapshot
 * operations over it.
 */
using System.Collections.Generic;
using System.Linq;

using Cynotor.Ng.Messaging;
using Cynotor.Ng.LogTrace;

using Cynotor.Ng.Connections;

using Cynotor.Ng.Portal;
using Cynotor.Ng.Portal.Private;

namespace Cynotor.Ng.Portal.Server.Private
{
	internal class ServerConnectionAdmin
	{
		public enum EConnectionState
		{
			csUp = 1,
			csGoingDown = 2,
			csDown = 3
		}

		private EConnectionState				_eConnectionState;
		private Dictionary<long, ServerSession>	_dbsRequest;

		public ServerConnectionAdmin()
		{
			_eConnectionState = EConnectionState.csDown;
			_dbsRequest = new Dictionary<long, ServerSession>();
		}

		public EConnectionState State
		{	
			get {return _eConnectionState;}
			set {_eConnectionState = value;}
		}

		/// <summary>
		/// Indexer assignment overwrites an existing entry with the same Reference instead of
		/// throwing.
		/// </summary>
		public void SaveRequest(ServerSession request)
		{
			_dbsRequest[request.Reference] = request;
		}

		public int Count
		{
			get { return _dbsRequest.Count;}
		}

		public ServerSession FetchRequest(long i64Reference)
		{
			ServerSession sceRequest = null;
			_dbsRequest.TryGetValue(i64Reference, out sceRequest);
			return sceRequest;
		}

		public bool RemoveRequest(long i64Reference)
		{
			return _dbsRequest.Remove(i64Reference);
		}

		public bool RequestExists(long i64Reference)
		{
			return _dbsRequest.ContainsKey(i64Reference);
		}

		/// <summary>
		/// Returns null rather than an empty array when there are no requests, so callers must
		/// check for it. ToArray copies the values, so the dictionary can change while the returned
		/// array is used.
		/// </summary>
		public ServerSession[] FetchAllRequests()
		{
			if (_dbsRequest.Count == 0)
				return null;
			else
				return _dbsRequest.Values.ToArray<ServerSession>();
		}
	}
}
