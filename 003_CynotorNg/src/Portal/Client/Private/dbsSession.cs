/*
 * Keeps unanswered client requests keyed by their RequestRef, so storing a request whose reference
 * is already present replaces the earlier one. Removal and lookup go by reference number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Portal.Client.Private;

namespace Cynotor.Ng.Portal.Client.Private
{
  /// <summary>
  /// A database containing all client requests that are not answered yet
  /// </summary>
  class dbsSession
  {
    Dictionary<long, ClientSession> _dbs;

    public dbsSession()
    {
      _dbs = new Dictionary<long, ClientSession>();
    }

    public void Store(ClientSession request)
    {
      _dbs[request.RequestRef] = request;
    }

    public ClientSession[] FetchAll
    {
      get
      {
        // Gives null, not an empty array, when no request is pending.
        if (_dbs.Count == 0)
          return null;
        return _dbs.Values.ToArray<ClientSession>(); 
      }
    }

    public bool Remove(Int64 i64Ref)
    {
      return _dbs.Remove(i64Ref);
    }

    public ClientSession Fetch(Int64 i64Ref)
    {
      ClientSession tmp;
      _dbs.TryGetValue(i64Ref, out tmp);
      return tmp;
    }

    public bool Exists(ClientSession request)
    {
      // Matches by reference number only, so a different session object with the same RequestRef
      // counts as existing.
      return _dbs.ContainsKey(request.RequestRef);
    }

    public bool IsEmpty
    {
      get { return _dbs.Count == 0; }
    }
  }
}
